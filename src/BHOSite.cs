/*
 * Adds a panel to every page a browser loads and carries the panel's public/private choice from
 * page to page. SetSite hooks OnDocumentComplete to the browser. Each finished document gets the
 * embedded panel HTML appended to its body. Its hdnPublicOrPrivate field is set from the temp file
 * that SaveTempFile writes, and its clicks go to ClickEventHandler. RegisterBHO and UnregisterBHO
 * add or remove the class's CLSID key under the helper-object key.
 */
namespace DSAddOn
{
    using Microsoft.Win32;
    using mshtml;
    using SHDocVw;
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    [ComVisible(true)]
    [Guid("6C3A1B52-8E0D-4F7A-9B21-3D5E7C9A4F10")]
    [ClassInterface(ClassInterfaceType.None)]
    public partial class BHO
    {
        private const string BHOKeyName = @"Software\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects";
        private static readonly string TempFile = Path.Combine(Path.GetTempPath(), "DSAddOn.txt");
        private WebBrowser _webBrowser2;

        /// <summary>
        /// Unhooks the previous browser first, so setting the site again never doubles the handler;
        /// a null or non-WebBrowser site leaves the object detached.
        /// </summary>
        public int SetSite(object site)
        {
            if (this._webBrowser2 != null)
            {
                this._webBrowser2.DocumentComplete -= this.OnDocumentComplete;
            }
            this._webBrowser2 = site as WebBrowser;
            if (this._webBrowser2 != null)
            {
                this._webBrowser2.DocumentComplete += this.OnDocumentComplete;
            }
            return 0;
        }

        public int GetSite(ref Guid guid, out IntPtr ppvSite)
        {
            IntPtr punk = Marshal.GetIUnknownForObject(this._webBrowser2);
            int hr = Marshal.QueryInterface(punk, ref guid, out ppvSite);
            Marshal.Release(punk);
            return hr;
        }

        private void OnDocumentComplete(object pDisp, ref object URL)
        {
            HTMLDocument document = this._webBrowser2.Document;
            using (StreamReader panel = new StreamReader(typeof(BHO).Assembly.GetManifestResourceStream("DSAddOn.Panel.html")))
            {
                document.body.insertAdjacentHTML("beforeEnd", panel.ReadToEnd());
            }
            // Only a first field of "1" gives "public"; a missing file, other text or a file such
            // as "0,3" gives "private".
            bool wantPublic = File.Exists(TempFile) && File.ReadAllText(TempFile).Split(',')[0] == "1";
            document.getElementById("hdnPublicOrPrivate").setAttribute("value", wantPublic ? "public" : "private", 1);
            ((HTMLDocumentEvents2_Event)document).onclick += this.ClickEventHandler;
        }

        private void SaveTempFile(string publicOrPrivate, int userId, IHTMLElement hdnStatus)
        {
            File.WriteAllText(TempFile, publicOrPrivate + "," + userId);
            hdnStatus.setAttribute("value", "0", 1);
        }

        [ComRegisterFunction]
        public static void RegisterBHO(Type type)
        {
            Registry.LocalMachine.CreateSubKey(BHOKeyName + @"\" + type.GUID.ToString("B")).Close();
        }

        [ComUnregisterFunction]
        public static void UnregisterBHO(Type type)
        {
            // Passing false means no error when the key is already gone, so unregistering twice is
            // harmless.
            Registry.LocalMachine.DeleteSubKey(BHOKeyName + @"\" + type.GUID.ToString("B"), false);
        }
    }
}
