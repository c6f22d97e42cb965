/*
 * Captures an MSHTML page for clipping: its HTML with doctype, its plain text, character set and
 * address, and the same for each readable iframe, recursively. Setting Document or using the
 * constructor resets the state and runs Parse, which also detects a text selection in the page or
 * in any frame. A caller may then call Reset to replace the captured HTML and text with the
 * selection, SearchContent to narrow the text to the main content by the rule file, and Save to
 * write the HTML in the page's own encoding.
 */
using System;
using System.Collections.Generic;
using System.Text;
using mshtml;
using System.IO;
using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    /// <summary>
    /// 表示网页的对象，包含文档及iframe列表对象
    /// </summary>
    public class HtmlDoc
    {
        /// <summary>
        /// 主文档对象。
        /// </summary>
        private HTMLDocument _Document;
        /// <summary>
        /// 选择的文档对象。
        /// </summary>
        private HTMLDocument _SelectedDocument;
        /// <summary>
        /// 在页面顶部文档类型声明的字符串。
        /// </summary>
        private string _DocTypeHtml;
        /// <summary>
        /// IFRAME集合。
        /// </summary>
        private List<HtmlIFrame> _IFrames = new List<HtmlIFrame>();
        /// <summary>
        /// Html代码。
        /// </summary>
        private string _HtmlCode = "";
        /// <summary>
        /// Html文本。
        /// </summary>
        private string _HtmlText = "";
        /// <summary>
        /// 网页定义的字符编码。
        /// </summary>
        private string _CharSet = "";
        /// <summary>
        /// 判断文档中是否选择了内容。
        /// </summary>
        private bool _IsSelected;
        /// <summary>
        /// 网页地址。
        /// </summary>
        private Uri _Uri;
        /// <summary>
        /// 正文图片地址。
        /// </summary>
        private string _ContentImageUrl;

        /// <summary>
        /// 初始化HtmlDoc类的新实例。
        /// </summary>
        public HtmlDoc()
        {
        }
        /// <summary>
        /// 使用指定的HTMLDocument对象来初始化HtmlDoc类的新实例。
        /// </summary>
        /// <param name="document">HTMLDocument对象。</param>
        public HtmlDoc(HTMLDocument document)
        {
            Init(document);
        }
        /// <summary>
        /// 主文档对象。
        /// </summary>
        public HTMLDocument Document
        {
            get { return _Document; }
            // Assigning a document reinitializes the whole object, including parsing the page and
            // its frames.
            set { Init(value); }
        }
        /// <summary>
        /// 选择的文档对象。
        /// </summary>
        public HTMLDocument SelectedDocument
        {
            get { return _SelectedDocument; }
            set { _SelectedDocument = value; }
        }
        /// <summary>
        /// IFRAME集合 。
        /// </summary>
        public List<HtmlIFrame> IFrames
        {
            get { return _IFrames; }
            set { _IFrames = value; }
        }
        /// <summary>
        /// 在Html代码中定义的文档类型声明。
        /// </summary>
        public string DocTypeHtml
        {
            get { return _DocTypeHtml; }
        }
        /// <summary>
        /// 网页定义的字符编码。
        /// </summary>
        public string CharSet
        {
            get { return _CharSet; }
            set { _CharSet = value; }
        }
        /// <summary>
        /// Html代码。
        /// </summary>
        public string HtmlCode
        {
            get { return _HtmlCode; }
            set { _HtmlCode = value; }
        }
        /// <summary>
        /// Html文本。
        /// </summary>
        public string HtmlText
        {
            get { return _HtmlText; }
        }
        /// <summary>
        /// 判断本文档中是否设置了选择内容。
        /// </summary>
        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; }
        }
        /// <summary>
        /// 本文档地址。
        /// </summary>
        public Uri Uri
        {
            get { return _Uri; }
            set { _Uri = value; }
        }
        /// <summary>
        /// 本文档的主站点地址。
        /// </summary>
        public string MainUrl
        {
            // Derived on each read from Uri, which points at the selected frame when the selection
            // is inside a frame.
            get { return HtmlUtil.GetMainUrl(Uri); }
        }
        public string ContentImageUrl
        {
            get { return _ContentImageUrl; }
            set { _ContentImageUrl = value; }
        }
        /// <summary>
        /// The selection and the IFrames list of any earlier parse are reset first.
        /// </summary>
        private void Init(HTMLDocument document)
        {
            _Document = document;
            _IsSelected = false;
            _SelectedDocument = null;
            // A new list rather than Clear, so a list handed out earlier through IFrames keeps its
            // old entries.
            _IFrames = new List<HtmlIFrame>();
            Parse();
        }
        /// <summary>
        /// 解析，并把文档对象转换为Html代码及文字
        /// </summary>
        public void Parse()
        {
            if (_Document != null)
            {
                // Doctype and charset come from this document even when the selection turns out to
                // be in a frame; Reset later takes them from the selected document.
                _DocTypeHtml = HtmlUtil.GetDocTypeHtml(_Document);
                _CharSet = HtmlUtil.GetCharSet(Document);

                // A selection counts only if its range is a text range with non-blank HTML; a
                // range that is not an IHTMLTxtRange leaves the page unselected.
                if (Document.selection != null && Document.selection.type != "None")
                {
                    IHTMLTxtRange range = Document.selection.createRange() as IHTMLTxtRange;
                    if (range != null && range.htmlText != null && range.htmlText.Trim() != "")
                    {
                        Logger.GetRoot().Info("选择了网页内容。");
                        _IsSelected = true;
                        _SelectedDocument = Document;
                    }
                }

                // The full page HTML and text are captured only when this document has no
                // selection; selected content is read later by Reset. For example, a page with a
                // doctype gives HtmlCode as the doctype, CRLF, then the outerHTML of the root
                // element.
                if (!_IsSelected)
                {
                    _HtmlCode = Document.documentElement.outerHTML;
                    if (_DocTypeHtml != null)
                    {
                        _HtmlCode = _DocTypeHtml + "\r\n" + _HtmlCode;
                    }
                    // When there is no body, the text of the root element is used instead.
                    if (Document.body == null)
                    {
                        _HtmlText = Document.documentElement.innerText;
                    }
                    else
                    {
                        _HtmlText = Document.body.innerText;
                    }
                }

                if (IsSelected)
                {
                    // A selection found in a frame below sets the URI again to that frame's.
                    _Uri = new Uri(SelectedDocument.url);
                }
                else
                {
                    // A url that Uri cannot parse throws out of Parse, and the frames are then not
                    // collected.
                    _Uri = new Uri(Document.url);
                }

                // 取iframe, 形成iframe文档列表
                IHTMLElementCollection iframeList = _Document.getElementsByTagName("IFRAME");
                // Each iframe found in this document is visited here; frames inside those frames
                // are reached because each new HtmlDoc parses its own.
                if (iframeList != null && iframeList.length > 0)
                {
                    foreach (HTMLIFrame f in iframeList)
                    {
                        // An error in one frame is logged and that frame is left out, so the
                        // remaining frames are still collected.
                        try
                        {
                            // Frames without a src, and those whose content document cannot be
                            // read, are skipped.
                            if (f == null || f.src == null || f.src == "")
                            {
                                continue;
                            }

                            if (f.contentWindow == null || f.contentWindow.document == null)
                            {
                                continue;
                            }

                            HTMLDocument doc = f.contentWindow.document as HTMLDocument;
                            if (doc == null)
                            {
                                continue;
                            }

                            HtmlIFrame hif = new HtmlIFrame();
                            hif.IFrame = f;
                            // Constructing the nested HtmlDoc parses that frame fully, including
                            // its own frames.
                            hif.HtmlDoc = new HtmlDoc(doc);
                            // A selection in the frame marks this page selected and points
                            // SelectedDocument and Uri at the frame, and with several selected
                            // frames the last one visited wins. HtmlCode and HtmlText keep the
                            // whole-page values until Reset.
                            if (hif.HtmlDoc.IsSelected)
                            {
                                this._IsSelected = true;
                                SelectedDocument = hif.HtmlDoc.SelectedDocument;
                                _Uri = hif.HtmlDoc.Uri;
                            }
                            IFrames.Add(hif);
                        }
                        catch (Exception ex) { Logger.GetRoot().Error(ex); }
                    }
                }
            }
        }
        /// <summary>
        /// 使用精确筛选法从正文页面中进行获取正文内容。
        /// </summary>
        public void SearchContent()
        {
            try
            {
                // The rule file is loaded anew on every call.
                ContentRuler ruler = new ContentRuler(CommonDefine.GetContentRulesFilePath());
                ruler.SearchContent(Document);
                // A failed or empty search leaves HtmlText and ContentImageUrl as they were; the
                // HTML code is never changed here.
                if (!string.IsNullOrEmpty(ruler.ContentText))
                {
                    _HtmlText = ruler.ContentText;
                }
                if (!string.IsNullOrEmpty(ruler.ContentImageUrl))
                {
                    ContentImageUrl = ruler.ContentImageUrl;
                }
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("根据配置文件(ContentRules.xml)读取网页正文时出错。", ex);
            }
        }
        /// <summary>
        /// 重设框选的内容。
        /// </summary>
        public void Reset()
        {
            // 当有框选内容时，使用选择的HTML
            if (SelectedDocument != null)
            {
                // All content fields are replaced from the selected document, which may be a
                // frame; a failure is logged and keeps whatever had been assigned so far.
                try
                {
                    IHTMLTxtRange range = SelectedDocument.selection.createRange() as IHTMLTxtRange;
                    // HtmlUtil.GetSelectedHtml is tried first, and the range's own HTML is the
                    // fallback when it returns nothing.
                    _HtmlCode = HtmlUtil.GetSelectedHtml();
                    if (string.IsNullOrEmpty(_HtmlCode))
                    {
                        _HtmlCode = range.htmlText;
                    }

                    // GetCssHtml's output for the selected document is put in front of the
                    // fragment.
                    _HtmlCode = HtmlUtil.GetCssHtml(SelectedDocument) + _HtmlCode;
                    _HtmlText = range.text;
                    _DocTypeHtml = HtmlUtil.GetDocTypeHtml(SelectedDocument);
                    _CharSet = HtmlUtil.GetCharSet(SelectedDocument);
                }
                catch (Exception ex)
                {
                    Logger.GetRoot().Error("无法读取选择的网页内容.", ex);
                }
            }
        }
        /// <summary>
        /// 把网页存储在本地文件。
        /// </summary>
        /// <param name="filename">要存储的网页文件的全路径。</param>
        public void Save(string filename)
        {
            Logger.GetRoot().Info("正在把html代码保存到文件[" + filename + "]......");
            StreamWriter writer = null;
            try
            {
                // CharSet names the encoding; a name Encoding.GetEncoding does not know throws,
                // the error is logged and no file is written. An existing file is overwritten.
                writer = new StreamWriter(filename, false, System.Text.Encoding.GetEncoding(CharSet));
                if (writer != null)
                {
                    writer.WriteLine(HtmlCode);
                }

                Logger.GetRoot().Info("把html代码保存到文件成功: [" + filename + "].");
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("把html代码保存到文件失败: [" + filename + "].", ex);
            }
            finally
            {
                if (writer != null)
                {
                    writer.Close();
                    writer.Dispose();
                }
            }
        }
        /// <summary>
        /// 复制htmlDoc的内容信息到当前对象。
        /// </summary>
        /// <param name="htmlDoc">要获取内容的对象。</param>
        public void CopyContentFrom(HtmlDoc htmlDoc)
        {
            // Only content fields are copied; Document, SelectedDocument, IFrames, Uri and
            // ContentImageUrl keep this object's own values.
            _DocTypeHtml = htmlDoc.DocTypeHtml;
            _HtmlCode = htmlDoc.HtmlCode;
            _HtmlText = htmlDoc.HtmlText;
            _CharSet = htmlDoc.CharSet;
            _IsSelected = htmlDoc.IsSelected;
        }
    }
}
