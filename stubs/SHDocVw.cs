// Stand-in for Internet Explorer's SHDocVw type library (its WebBrowser): only the members that src/ calls,
// and Navigate, which opens a page file.
namespace SHDocVw
{
    using AngleSharp.Html.Parser;
    using mshtml;
    using System;
    using System.IO;

    public delegate void DWebBrowserEvents2_DocumentCompleteEventHandler(object pDisp, ref object URL);

    public class WebBrowser
    {
        public HTMLDocument Document { get; private set; }

        public event DWebBrowserEvents2_DocumentCompleteEventHandler DocumentComplete;

        public void Navigate(string URL)
        {
            object url = new Uri(Path.GetFullPath(URL)).AbsoluteUri;
            Document = new HTMLDocument(new HtmlParser().ParseDocument(File.ReadAllText(URL)), (string)url);
            DocumentComplete?.Invoke(this, ref url);
        }
    }
}
