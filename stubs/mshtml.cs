// Stand-in for Internet Explorer's mshtml type library: only the members that src/ calls.
// The DOM is the AngleSharp package's; click() raises the document's onclick.
namespace mshtml
{
    using AngleSharp.Dom;
    using System;

    public delegate bool HTMLDocumentEvents2_onclickEventHandler(IHTMLEventObj pEvtObj);

    public interface HTMLDocumentEvents2_Event
    {
        event HTMLDocumentEvents2_onclickEventHandler onclick;
    }

    public class HTMLDocument : HTMLDocumentEvents2_Event
    {
        private readonly IDocument dom;

        public HTMLDocument(IDocument dom, string url)
        {
            this.dom = dom;
            this.url = url;
        }

        public event HTMLDocumentEvents2_onclickEventHandler onclick;

        public string url { get; }

        public IHTMLElement body => IHTMLElement.For(this, dom.Body);

        public IHTMLElement getElementById(string v) => IHTMLElement.For(this, dom.GetElementById(v));

        internal void Click(IHTMLElement element) => onclick?.Invoke(new IHTMLEventObj { srcElement = element });
    }

    public class IHTMLEventObj
    {
        public IHTMLElement srcElement { get; internal set; }
    }

    public class IHTMLElement
    {
        private readonly HTMLDocument document;
        internal readonly IElement Dom;

        private IHTMLElement(HTMLDocument document, IElement dom)
        {
            this.document = document;
            Dom = dom;
        }

        internal static IHTMLElement For(HTMLDocument document, IElement dom) => dom == null ? null : new IHTMLElement(document, dom);

        public string id => Dom.Id ?? "";

        public IHTMLStyle style => new IHTMLStyle(Dom);

        public string innerHTML { set => Dom.InnerHtml = value; }

        public dynamic getAttribute(string strAttributeName, int lFlags = 0) => Dom.GetAttribute(strAttributeName);

        /// <summary>
        /// lFlags is ignored in this stub; in mshtml it chooses case-sensitive matching of the
        /// attribute name.
        /// </summary>
        public void setAttribute(string strAttributeName, object AttributeValue, int lFlags = 1) => Dom.SetAttribute(strAttributeName, Convert.ToString(AttributeValue));

        public void insertAdjacentHTML(string where, string html) => Dom.Insert((AdjacentPosition)Enum.Parse(typeof(AdjacentPosition), where, true), html);

        public void click() => document.Click(this);
    }

    public class IHTMLStyle
    {
        private readonly IElement dom;

        internal IHTMLStyle(IElement dom)
        {
            this.dom = dom;
        }

        /// <summary>
        /// Replaces the whole style attribute with one display declaration, unlike mshtml, which
        /// changes only the display property and keeps the element's other styles.
        /// </summary>
        public string display { set => dom.SetAttribute("style", "display: " + value); }
    }
}
