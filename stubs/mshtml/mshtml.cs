// Stand-in for mshtml, Internet Explorer's HTML document object model, which does not exist here.
// Only the members that Dalvotra.Smtp_mailer calls; the parsing is handed on to HtmlAgilityPack.
// Setting an attribute changes the document, so outerHTML shows the new value.
using System.Collections;
using HtmlAgilityPack;

namespace mshtml
{
    public class HTMLDocument
    {
        private readonly HtmlDocument _doc = new HtmlDocument();

        public void write(string html) { _doc.LoadHtml(html); }

        /// <summary>
        /// Does nothing, since write parses at once. In mshtml, close ends a document that was
        /// opened for writing.
        /// </summary>
        public void close() { }

        /// <summary>
        /// When the HTML has no html element, the document node itself is given; mshtml always
        /// builds an html element.
        /// </summary>
        public HTMLElement documentElement { get { return new HTMLElement(_doc.DocumentNode.SelectSingleNode("/html") ?? _doc.DocumentNode); } }

        public object body
        {
            get
            {
                HtmlNode node = _doc.DocumentNode.SelectSingleNode("//body");
                return node == null ? null : new HTMLBody(node);
            }
        }

        public IEnumerable images { get { return Select("//img", n => new HTMLImg(n)); } }
        public IEnumerable links { get { return Select("//a[@href]|//area[@href]", n => new HTMLAnchorElement(n)); } }
        public IEnumerable forms { get { return Select("//form", n => new HTMLFormElement(n)); } }
        public IEnumerable scripts { get { return Select("//script", n => new HTMLScriptElement(n)); } }
        /// <summary>
        /// Only link elements whose rel is stylesheet are listed. mshtml's styleSheets also holds
        /// the sheets of style elements.
        /// </summary>
        public IEnumerable styleSheets { get { return Select("//link[@href]", n => n.GetAttributeValue("rel", "").ToLower() == "stylesheet" ? new HTMLStyleSheet(n) : null); } }
        public FramesCollection frames { get { return new FramesCollection(Select("//frame|//iframe", n => new HTMLWindow2Class(n))); } }

        private ArrayList Select(string xpath, System.Func<HtmlNode, object> wrap)
        {
            ArrayList list = new ArrayList();
            HtmlNodeCollection nodes = _doc.DocumentNode.SelectNodes(xpath);
            if (nodes != null)
                foreach (HtmlNode node in nodes)
                {
                    object element = wrap(node);
                    if (element != null) list.Add(element);
                }
            return list;
        }
    }

    public class HTMLElement
    {
        protected readonly HtmlNode Node;

        internal HTMLElement(HtmlNode node) { Node = node; }

        public string outerHTML { get { return Node.OuterHtml; } }

        protected string Get(string name) { return HtmlEntity.DeEntitize(Node.GetAttributeValue(name, "")); }

        protected void Set(string name, string value) { Node.SetAttributeValue(name, value); }
    }

    public interface IHTMLBodyElement
    {
        string background { get; set; }
    }

    public interface IHTMLStyleSheet
    {
        string href { get; set; }
    }

    public class HTMLBody : HTMLElement, IHTMLBodyElement
    {
        internal HTMLBody(HtmlNode node) : base(node) { }
        public string background { get { return Get("background"); } set { Set("background", value); } }
    }

    public class HTMLImg : HTMLElement
    {
        internal HTMLImg(HtmlNode node) : base(node) { }
        public string src { get { return Get("src"); } set { Set("src", value); } }
    }

    public class HTMLScriptElement : HTMLElement
    {
        internal HTMLScriptElement(HtmlNode node) : base(node) { }
        public string src { get { return Get("src"); } set { Set("src", value); } }
    }

    public class HTMLAnchorElement : HTMLElement
    {
        internal HTMLAnchorElement(HtmlNode node) : base(node) { }
        public string href { get { return Get("href"); } set { Set("href", value); } }
    }

    public class HTMLFormElement : HTMLElement
    {
        internal HTMLFormElement(HtmlNode node) : base(node) { }
        public string action { get { return Get("action"); } set { Set("action", value); } }
    }

    public class HTMLStyleSheet : HTMLElement, IHTMLStyleSheet
    {
        internal HTMLStyleSheet(HtmlNode node) : base(node) { }
        public string href { get { return Get("href"); } set { Set("href", value); } }
    }

    public class FramesCollection
    {
        private readonly ArrayList _frames;

        internal FramesCollection(ArrayList frames) { _frames = frames; }

        public int length { get { return _frames.Count; } }

        /// <summary>
        /// Only an integer position works here; the mshtml collection also takes a frame's name.
        /// </summary>
        public object item(ref object index) { return _frames[(int)index]; }
    }

    /// <summary>A frame of the document; its location is the frame's src.</summary>
    public class HTMLWindow2Class
    {
        private readonly HtmlNode _node;

        internal HTMLWindow2Class(HtmlNode node) { _node = node; }

        public Location location { get { return new Location(_node); } }

        /// <summary>The frame's own page is not loaded, as no browser runs here.</summary>
        public object document { get { return null; } }
    }

    public class Location : HTMLElement
    {
        internal Location(HtmlNode node) : base(node) { }
        public string href { get { return Get("src"); } set { Set("src", value); } }
    }
}
