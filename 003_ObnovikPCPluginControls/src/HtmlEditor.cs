/*
 * Shows page HTML as plain editable text in a docked multiline TextBox. On demand, it parses the
 * current text into an mshtml document wrapped in HtmlEditorDocument. The parsed document is
 * cached in _Document and dropped whenever the text or Encoding changes, so the next Document read
 * parses again. Edits made through the DOM never flow back into HtmlCode.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Obnovik.PCPlugin.Controls
{
    /// <summary>
    /// 网页选取内容的编辑控件：显示并编辑HTML代码（文本视图，不渲染）。
    /// Document.DomDocument是由当前HTML代码建立的mshtml.HTMLDocument。
    /// </summary>
    public class HtmlEditor : UserControl
    {
        /// <summary>
        /// 编辑控件中文档的地址（同IE中用DocumentText加载的页面）
        /// </summary>
        private const string DOCUMENT_URL = "about:blank";

        private TextBox txtHtml;
        private string _Encoding = "";
        private bool _ScriptErrorsSuppressed;
        private HtmlEditorDocument _Document;

        public HtmlEditor()
        {
            txtHtml = new TextBox();
            txtHtml.Multiline = true;
            txtHtml.ScrollBars = ScrollBars.Both;
            txtHtml.WordWrap = true;
            txtHtml.AcceptsReturn = true;
            txtHtml.AcceptsTab = true;
            // 0 removes the TextBox length limit, so large pages are not cut off.
            txtHtml.MaxLength = 0;
            txtHtml.Dock = DockStyle.Fill;
            txtHtml.TextChanged += new EventHandler(txtHtml_TextChanged);
            Controls.Add(txtHtml);
        }

        /// <summary>
        /// 网页的字符编码名称
        /// </summary>
        [DefaultValue("")]
        public string Encoding
        {
            get { return _Encoding; }
            set
            {
                _Encoding = value;
                // The charset is applied only when the document is built, so the cache is dropped
                // to force a rebuild.
                _Document = null;
            }
        }

        /// <summary>
        /// 网页的HTML代码，取值时包含用户的修改
        /// </summary>
        public string HtmlCode
        {
            get { return txtHtml.Text; }
            set { txtHtml.Text = value; }
        }

        [DefaultValue(false)]
        public bool ScriptErrorsSuppressed
        {
            get { return _ScriptErrorsSuppressed; }
            set { _ScriptErrorsSuppressed = value; }
        }

        /// <summary>
        /// 视图的滚动位置（像素）
        /// </summary>
        public int WebScrollTop
        {
            get
            {
                // The character at client point (1,1) belongs to the first visible line; that line
                // number times the font height gives a pixel offset.
                int index = txtHtml.GetCharIndexFromPosition(new Point(1, 1));
                return txtHtml.GetLineFromCharIndex(index) * txtHtml.Font.Height;
            }
            set
            {
                int index = txtHtml.GetFirstCharIndexFromLine(Math.Max(0, value / txtHtml.Font.Height));
                txtHtml.SelectionStart = index < 0 ? txtHtml.TextLength : index;
                txtHtml.SelectionLength = 0;
                txtHtml.ScrollToCaret();
            }
        }

        /// <summary>
        /// 网页区域的屏幕坐标
        /// </summary>
        [Browsable(false)]
        public Rectangle WebScreenRectangle
        {
            // The text box fills the control, so this is the whole client area in screen
            // coordinates.
            get { return RectangleToScreen(ClientRectangle); }
        }

        /// <summary>
        /// 当前HTML代码的文档，设置HtmlCode后立即可用
        /// </summary>
        [Browsable(false)]
        public HtmlEditorDocument Document
        {
            get
            {
                // Built lazily from the current text with about:blank as its address; an empty
                // Encoding leaves charset unset.
                if (_Document == null)
                {
                    mshtml.HTMLDocumentClass doc = new mshtml.HTMLDocumentClass(HtmlCode, DOCUMENT_URL);
                    if (!string.IsNullOrEmpty(_Encoding))
                    {
                        doc.charset = _Encoding;
                    }
                    _Document = new HtmlEditorDocument(doc);
                }
                return _Document;
            }
        }

        private void txtHtml_TextChanged(object sender, EventArgs e)
        {
            // Any keystroke or HtmlCode assignment invalidates the parsed document.
            _Document = null;
        }
    }

    /// <summary>
    /// HtmlEditor的文档
    /// </summary>
    public class HtmlEditorDocument
    {
        private readonly mshtml.HTMLDocument _DomDocument;

        public HtmlEditorDocument(mshtml.HTMLDocument domDocument)
        {
            _DomDocument = domDocument;
        }

        /// <summary>
        /// mshtml.HTMLDocument
        /// </summary>
        public object DomDocument
        {
            get { return _DomDocument; }
        }
    }
}
