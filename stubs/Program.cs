// Stand-in for Internet Explorer and regasm: registers the add-on (/u unregisters it), creates the classes listed
// under the Browser Helper Objects key, hands them its WebBrowser, opens the page file, then reads
// "type ID TEXT", "click ID", "show ID" and "go FILE" lines from standard input.
namespace iexplore
{
    using Microsoft.Win32;
    using SHDocVw;
    using System;
    using System.Reflection;
    using System.Runtime.InteropServices;

    public static class Program
    {
        private const string BHOKeyName = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects";

        public static void Main(string[] args)
        {
            bool unregister = args[0] == "/u";
            Assembly addOn = Assembly.LoadFrom(args[unregister ? 1 : 0]);
            Register(addOn, unregister);
            if (unregister)
            {
                return;
            }
            WebBrowser browser = Start(addOn);
            browser.Navigate(args[1]);
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                string[] words = line.Split(new[] { ' ' }, 3);
                try
                {
                    switch (words[0])
                    {
                        case "type": browser.Document.getElementById(words[1]).setAttribute("value", words.Length > 2 ? words[2] : ""); break;
                        case "click": browser.Document.getElementById(words[1]).click(); break;
                        case "show": Console.WriteLine(browser.Document.getElementById(words[1]).Dom.OuterHtml); break;
                        case "go": browser.Navigate(words[1]); break;
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
            }
        }

        /// <summary>
        /// Only invokes the methods marked with the attribute; regasm also writes the COM class
        /// registration, which this stub leaves out.
        /// </summary>
        public static void Register(Assembly addOn, bool unregister)
        {
            Type attribute = unregister ? typeof(ComUnregisterFunctionAttribute) : typeof(ComRegisterFunctionAttribute);
            foreach (Type type in addOn.GetExportedTypes())
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static))
                {
                    if (method.IsDefined(attribute))
                    {
                        method.Invoke(null, new object[] { type });
                    }
                }
            }
        }

        /// <summary>
        /// Creates matching types by reflection from this one assembly and calls SetSite on them,
        /// whereas Internet Explorer creates each listed CLSID through COM.
        /// </summary>
        public static WebBrowser Start(Assembly addOn)
        {
            WebBrowser browser = new WebBrowser();
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(BHOKeyName))
            {
                foreach (string clsid in key.GetSubKeyNames())
                {
                    foreach (Type type in addOn.GetExportedTypes())
                    {
                        if (type.GUID == new Guid(clsid))
                        {
                            type.GetInterface("IObjectWithSite").GetMethod("SetSite").Invoke(Activator.CreateInstance(type), new object[] { browser });
                        }
                    }
                }
            }
            return browser;
        }
    }
}
