// 替身：Internet Explorer 的 mshtml 互操作类型（Microsoft.mshtml.dll）。本机没有 IE，这里只提供代码用到的
// 接口和成员，背后是 HtmlAgilityPack 解析的 HTML 文本：
//   HTMLDocumentClass(html, url)       由 HTML 文本和地址建立文档（相当于 IE 已加载完成的页面）
//   HTMLDocumentClass.SelectElementById(id)  把该元素的内容标记为当前选择，selection.type / createRange() 随之改变
// 不渲染、不执行脚本；iframe 的文档取自 srcdoc 属性或本地文件（file:），其他地址的 iframe 没有文档。
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;

namespace mshtml
{
    public interface IHTMLElement
    {
        string tagName { get; }
        string id { get; }
        string outerHTML { get; }
        string innerText { get; }
        IHTMLElement parentElement { get; }
        /// <summary>子元素（IHTMLElementCollection）</summary>
        object children { get; }
        /// <summary>全部后代元素（IHTMLElementCollection）</summary>
        object all { get; }
        /// <summary>属性值，按书写原样；没有该属性时为 null</summary>
        object getAttribute(string strAttributeName, int lFlags = 0);
    }

    public interface IHTMLElementCollection : IEnumerable
    {
        int length { get; }
    }

    public interface IHTMLTxtRange
    {
        string htmlText { get; }
        string text { get; }
    }

    public interface IHTMLSelectionObject
    {
        /// <summary>"None"：只有光标；"Text"：选择了内容</summary>
        string type { get; }
        object createRange();
    }

    /// <summary>文档类型声明节点（IE9 的 document.doctype）</summary>
    public interface DispDOMDocumentType
    {
        string name { get; }
        string publicId { get; }
        string systemId { get; }
    }

    public interface IHTMLDocument2
    {
        string title { get; set; }
        string url { get; set; }
        string readyState { get; }
        string charset { get; set; }
        IHTMLSelectionObject selection { get; }
        IHTMLElement body { get; }
        IHTMLElementCollection all { get; }
    }

    public interface IHTMLWindow2
    {
        IHTMLDocument2 document { get; }
    }

    public interface DispHTMLDocument : IHTMLDocument2
    {
        IHTMLElement documentElement { get; }
        /// <summary>DispDOMDocumentType，没有声明时为 null</summary>
        object doctype { get; }
        IHTMLElement getElementById(string v);
        IHTMLElementCollection getElementsByName(string v);
        IHTMLElementCollection getElementsByTagName(string v);
    }

    public interface HTMLDocument : DispHTMLDocument
    {
    }

    public interface DispHTMLIFrame
    {
        string src { get; set; }
        string id { get; }
        IHTMLWindow2 contentWindow { get; }
    }

    public interface HTMLIFrame : DispHTMLIFrame
    {
    }

    /// <summary>
    /// 由 HTML 文本建立的文档。
    /// </summary>
    public class HTMLDocumentClass : HTMLDocument
    {
        private readonly HtmlDocument _Doc = new HtmlDocument();
        private readonly Dictionary<HtmlNode, HTMLElementClass> _Elements = new Dictionary<HtmlNode, HTMLElementClass>();
        private string _Url;
        private string _Title;
        private string _Charset;
        private HTMLElementClass _Selected;

        /// <param name="html">页面的 HTML 文本；没有 html 元素的片段会像 IE 一样放进 html/head/body</param>
        /// <param name="url">页面地址（document.url）</param>
        public HTMLDocumentClass(string html, string url)
        {
            html = html ?? "";
            _Doc.LoadHtml(html);
            if (FindFirst("html") == null)
            {
                _Doc.LoadHtml("<html><head></head><body>" + html + "</body></html>");
            }
            _Url = url;
        }

        /// <summary>
        /// 把 id 为该值的元素标记为当前选择（null 取消选择）。找不到元素时返回 false，选择不变。
        /// </summary>
        public bool SelectElementById(string id)
        {
            if (id == null)
            {
                _Selected = null;
                return true;
            }
            HTMLElementClass e = getElementById(id) as HTMLElementClass;
            if (e == null)
            {
                return false;
            }
            _Selected = e;
            return true;
        }

        /// <summary>当前选择的元素，没有选择时为 null</summary>
        public IHTMLElement SelectedElement
        {
            get { return _Selected; }
        }

        public string title
        {
            get
            {
                if (_Title != null)
                {
                    return _Title;
                }
                HtmlNode t = FindFirst("title");
                return t == null ? "" : HtmlEntity.DeEntitize(t.InnerText).Trim();
            }
            // Setting title only changes what this getter returns; the title element and its text
            // stay as parsed, whereas IE rewrites the title element.
            set { _Title = value; }
        }

        public string url
        {
            get { return _Url; }
            // Setting url only stores the string, whereas IE navigates the document to the new
            // address.
            set { _Url = value; }
        }

        public string readyState
        {
            // Always "complete", never the loading states IE reports while a page loads.
            get { return "complete"; }
        }

        public string charset
        {
            get
            {
                if (!string.IsNullOrEmpty(_Charset))
                {
                    return _Charset;
                }
                foreach (HtmlNode meta in _Doc.DocumentNode.Descendants("meta"))
                {
                    string cs = meta.GetAttributeValue("charset", null);
                    if (string.IsNullOrEmpty(cs))
                    {
                        Match m = Regex.Match(meta.GetAttributeValue("content", ""), "charset\\s*=\\s*([^\\s;\"']+)", RegexOptions.IgnoreCase);
                        cs = m.Success ? m.Groups[1].Value : null;
                    }
                    if (!string.IsNullOrEmpty(cs))
                    {
                        return cs.ToLowerInvariant();
                    }
                }
                return "utf-8";
            }
            set { _Charset = value; }
        }

        public IHTMLSelectionObject selection
        {
            get { return new HTMLSelectionObjectClass(this); }
        }

        public IHTMLElement documentElement
        {
            get { return Wrap(FindFirst("html")); }
        }

        public IHTMLElement body
        {
            get { return Wrap(FindFirst("body")); }
        }

        public object doctype
        {
            get
            {
                foreach (HtmlNode n in _Doc.DocumentNode.ChildNodes)
                {
                    if (n.NodeType != HtmlNodeType.Comment)
                    {
                        continue;
                    }
                    Match m = Regex.Match(n.OuterHtml, "^<!DOCTYPE\\s+([^\\s>]+)(?:\\s+PUBLIC\\s+\"([^\"]*)\")?(?:\\s+(?:SYSTEM\\s+)?\"([^\"]*)\")?", RegexOptions.IgnoreCase);
                    if (m.Success)
                    {
                        return new DOMDocumentTypeClass(m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value);
                    }
                }
                return null;
            }
        }

        public IHTMLElementCollection all
        {
            get { return Collect(_Doc.DocumentNode, true, null); }
        }

        public IHTMLElement getElementById(string v)
        {
            foreach (HtmlNode n in _Doc.DocumentNode.Descendants())
            {
                if (n.NodeType == HtmlNodeType.Element && n.GetAttributeValue("id", null) == v)
                {
                    return Wrap(n);
                }
            }
            return null;
        }

        public IHTMLElementCollection getElementsByName(string v)
        {
            List<object> list = new List<object>();
            foreach (HtmlNode n in _Doc.DocumentNode.Descendants())
            {
                if (n.NodeType == HtmlNodeType.Element && n.GetAttributeValue("name", null) == v)
                {
                    list.Add(Wrap(n));
                }
            }
            return new HTMLElementCollectionClass(list);
        }

        public IHTMLElementCollection getElementsByTagName(string v)
        {
            return Collect(_Doc.DocumentNode, true, v == "*" ? null : v);
        }

        private HtmlNode FindFirst(string tag)
        {
            foreach (HtmlNode n in _Doc.DocumentNode.Descendants(tag))
            {
                return n;
            }
            return null;
        }

        /// <summary>同一个节点总是得到同一个元素对象</summary>
        internal HTMLElementClass Wrap(HtmlNode node)
        {
            if (node == null)
            {
                return null;
            }
            HTMLElementClass e;
            if (!_Elements.TryGetValue(node, out e))
            {
                e = node.Name == "iframe" ? new HTMLIFrameClass(this, node) : new HTMLElementClass(this, node);
                _Elements[node] = e;
            }
            return e;
        }

        internal HTMLElementCollectionClass Collect(HtmlNode root, bool deep, string tag)
        {
            List<object> list = new List<object>();
            foreach (HtmlNode n in deep ? root.Descendants() : root.ChildNodes)
            {
                if (n.NodeType == HtmlNodeType.Element && (tag == null || string.Equals(n.Name, tag, StringComparison.OrdinalIgnoreCase)))
                {
                    list.Add(Wrap(n));
                }
            }
            return new HTMLElementCollectionClass(list);
        }
    }

    public class HTMLElementClass : IHTMLElement
    {
        private static readonly HashSet<string> BLOCKS = new HashSet<string>(new string[] {
            "address", "article", "aside", "blockquote", "dd", "div", "dl", "dt", "fieldset", "footer", "form",
            "h1", "h2", "h3", "h4", "h5", "h6", "header", "hr", "li", "main", "nav", "ol", "p", "pre", "section",
            "table", "tr", "ul", "title", "caption" });
        private static readonly HashSet<string> SKIPS = new HashSet<string>(new string[] {
            "script", "style", "noscript", "template", "head", "meta", "link" });

        private readonly HTMLDocumentClass _Owner;
        private readonly HtmlNode _Node;

        internal HTMLElementClass(HTMLDocumentClass owner, HtmlNode node)
        {
            _Owner = owner;
            _Node = node;
        }

        internal HTMLDocumentClass Owner
        {
            get { return _Owner; }
        }

        public string tagName
        {
            get { return _Node.Name.ToUpperInvariant(); }
        }

        public string id
        {
            get { return _Node.GetAttributeValue("id", ""); }
        }

        public string outerHTML
        {
            get { return _Node.OuterHtml; }
        }

        /// <summary>
        /// 像 IE 一样：不含脚本和样式，实体已解码，空白合并，块元素分行（\r\n），段落之间空一行，单元格用制表符隔开。
        /// </summary>
        public string innerText
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                AppendText(_Node, sb, true);
                string text = Regex.Replace(sb.ToString(), " *[\n\u0002][\n\u0002 ]*",
                    m => m.Value.IndexOf('\u0002') >= 0 ? "\r\n\r\n" : "\r\n");
                return text.Trim('\r', '\n', ' ');
            }
        }

        private static void AppendText(HtmlNode node, StringBuilder sb, bool isRoot)
        {
            if (node.NodeType == HtmlNodeType.Text)
            {
                sb.Append(Regex.Replace(HtmlEntity.DeEntitize(node.InnerText), "[ \\t\\r\\n]+", " ").Replace('\u00a0', ' '));
                return;
            }
            if (node.NodeType != HtmlNodeType.Element)
            {
                return;
            }
            string name = node.Name.ToLowerInvariant();
            if (!isRoot && SKIPS.Contains(name))
            {
                return;
            }
            if (name == "br")
            {
                sb.Append('\n');
                return;
            }
            // 段落前后是空行（\u0002），其他块元素前后换行
            char brk = name == "p" ? '\u0002' : '\n';
            bool block = BLOCKS.Contains(name);
            if (block)
            {
                sb.Append(brk);
            }
            foreach (HtmlNode child in node.ChildNodes)
            {
                AppendText(child, sb, false);
            }
            if (block)
            {
                sb.Append(brk);
            }
            else if (name == "td" || name == "th")
            {
                sb.Append('\t');
            }
        }

        public IHTMLElement parentElement
        {
            get
            {
                HtmlNode p = _Node.ParentNode;
                return p == null || p.NodeType != HtmlNodeType.Element ? null : _Owner.Wrap(p);
            }
        }

        public object children
        {
            get { return _Owner.Collect(_Node, false, null); }
        }

        public object all
        {
            get { return _Owner.Collect(_Node, true, null); }
        }

        /// <summary>
        /// lFlags is ignored, so the value is always the attribute text with entities decoded,
        /// whereas IE uses the flags to choose case sensitivity and the form of the returned value.
        /// </summary>
        public object getAttribute(string strAttributeName, int lFlags = 0)
        {
            HtmlAttribute a = _Node.Attributes[strAttributeName];
            return a == null ? null : HtmlEntity.DeEntitize(a.Value);
        }
    }

    public class HTMLIFrameClass : HTMLElementClass, HTMLIFrame
    {
        private HTMLWindow2Class _Window;

        internal HTMLIFrameClass(HTMLDocumentClass owner, HtmlNode node) : base(owner, node)
        {
        }

        public string src
        {
            get { return (string)getAttribute("src"); }
            // Setting src throws here, while in IE it loads the new address into the frame.
            set { throw new NotSupportedException("只读的替身"); }
        }

        /// <summary>
        /// 框架的窗口。文档来自 srcdoc，或 src（相对于页面地址）指向的存在的本地文件；否则 document 为 null。
        /// </summary>
        public IHTMLWindow2 contentWindow
        {
            get
            {
                if (_Window == null)
                {
                    HTMLDocumentClass doc = null;
                    string srcdoc = (string)getAttribute("srcdoc");
                    try
                    {
                        Uri uri;
                        if (srcdoc != null)
                        {
                            doc = new HTMLDocumentClass(srcdoc, "about:srcdoc");
                        }
                        else if (!string.IsNullOrEmpty(src) && Owner.url != null
                            && Uri.TryCreate(new Uri(Owner.url), src, out uri) && uri.IsFile && File.Exists(uri.LocalPath))
                        {
                            doc = new HTMLDocumentClass(File.ReadAllText(uri.LocalPath), uri.AbsoluteUri);
                        }
                    }
                    catch (UriFormatException)
                    {
                    }
                    _Window = new HTMLWindow2Class(doc);
                }
                return _Window;
            }
        }
    }

    public class HTMLWindow2Class : IHTMLWindow2
    {
        private readonly IHTMLDocument2 _Document;

        public HTMLWindow2Class(IHTMLDocument2 document)
        {
            _Document = document;
        }

        public IHTMLDocument2 document
        {
            get { return _Document; }
        }
    }

    public class HTMLElementCollectionClass : IHTMLElementCollection
    {
        private readonly List<object> _Items;

        internal HTMLElementCollectionClass(List<object> items)
        {
            _Items = items;
        }

        public int length
        {
            get { return _Items.Count; }
        }

        public IEnumerator GetEnumerator()
        {
            return _Items.GetEnumerator();
        }
    }

    public class HTMLSelectionObjectClass : IHTMLSelectionObject
    {
        private readonly HTMLDocumentClass _Document;

        internal HTMLSelectionObjectClass(HTMLDocumentClass document)
        {
            _Document = document;
        }

        public string type
        {
            // Only "None" or "Text"; the "Control" type IE gives for selected controls never
            // occurs.
            get { return _Document.SelectedElement == null ? "None" : "Text"; }
        }

        /// <summary>选择的范围；没有选择时是光标处的空范围</summary>
        public object createRange()
        {
            return new HTMLTxtRangeClass(_Document.SelectedElement);
        }
    }

    public class HTMLTxtRangeClass : IHTMLTxtRange
    {
        private readonly IHTMLElement _Element;

        internal HTMLTxtRangeClass(IHTMLElement element)
        {
            _Element = element;
        }

        /// <summary>选择整个元素时 IE 给出包含该元素的 HTML</summary>
        public string htmlText
        {
            get { return _Element == null ? "" : _Element.outerHTML; }
        }

        public string text
        {
            get { return _Element == null ? "" : _Element.innerText; }
        }
    }

    public class DOMDocumentTypeClass : DispDOMDocumentType
    {
        internal DOMDocumentTypeClass(string name, string publicId, string systemId)
        {
            this.name = name;
            this.publicId = publicId;
            this.systemId = systemId;
        }

        public string name { get; private set; }
        public string publicId { get; private set; }
        public string systemId { get; private set; }
    }
}
