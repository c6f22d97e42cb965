/*
 * Holds one MIME part of an MHTML snapshot: its Content-Type, transfer encoding, Content-Location
 * and body, plus the parent and child links that MHtmlParser sets. The parsing constructor reads
 * the headers, takes the body after the first blank line, picks a text encoding and decodes
 * quoted-printable or base64 text in place. Save then writes the part to disk and saves its
 * children into a "files" folder under the shared BasePath. It also rewrites the page's references
 * so they point at those saved files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// MIME内容块
    /// </summary>
    public class MIMEContent
    {
        private const string CONTENT_FLAG_START = "\r\n\r\n";

        private MIMEContent _Parent;
        private string _ContentType;
        private string _ContentTransferEncoding;
        private string _ContentLocation;
        private string _Content;
        /// <summary>
        /// The lists start empty rather than null, so the parser can add to any part without
        /// checking.
        /// </summary>
        private List<MIMEContent> _ChildContents = new List<MIMEContent>();
        private List<MIMEContent> _FrameContents = new List<MIMEContent>();

        private string _SavedFilePath;
        private Encoding _SavedFileEncoding;
        private string _BasePath;// 存放此文件夹下的子文件

        public MIMEContent() { }

        /// <summary>
        /// 根据MIME内容块的文本构建MIME内容块对象
        /// </summary>
        /// <param name="source">MIME内容块的文本</param>
        public MIMEContent(string source):this(source,null) { }

        /// <summary>
        /// 根据MIME内容块的文本构建MIME内容块对象，提供文本编码的方式
        /// </summary>
        /// <param name="source">MIME内容块的文本</param>
        /// <param name="encoding">文本编码方式</param>
        public MIMEContent(string source, Encoding encoding)
        {
            // Each label includes a leading CRLF, so a header is only matched at a line start. A
            // piece cut by the boundary split begins with that CRLF, so its first header line is
            // still found.
            ContentType = StringUtil.GetTextContentTrim(source, "\r\nContent-Type:", "\r\n");
            ContentTransferEncoding = StringUtil.GetTextContentTrim(source, "\r\nContent-Transfer-Encoding:", "\r\n");
            ContentLocation = StringUtil.GetTextContentTrim(source, "\r\nContent-Location:", "\r\n");

            // The body is everything after the first blank line up to the end of the piece;
            // without a blank line Content stays null.
            int pos = source.IndexOf(CONTENT_FLAG_START);
            if (pos != -1)
            {
                pos += CONTENT_FLAG_START.Length;
                Content = source.Substring(pos, source.Length - pos);
            }
            try
            {
                // With no explicit encoding, the charset named in the part's own text is used. An
                // unknown name makes GetEncoding throw, which the empty catch absorbs so the UTF-8
                // fallback below applies.
                if (encoding == null)
                {
                    string code = HtmlUtil.GetAttributeFromSrc(source, "charset");
                    if (!string.IsNullOrEmpty(code))
                    {
                        SavedFileEncoding = Encoding.GetEncoding(code);
                    }
                }
                else
                {
                    SavedFileEncoding = encoding;
                }
            }
            catch 
            { }
            if (SavedFileEncoding == null)
            {
                SavedFileEncoding = Encoding.UTF8;
            }
            // 解码
            DecodeToFileContent();
        }

        /// <summary>
        /// 父节点
        /// </summary>
        public MIMEContent Parent
        {
            get { return _Parent; }
            set { _Parent = value; }
        }

        /// <summary>
        /// 内容类型
        /// </summary>
        public string ContentType
        {
            get { return _ContentType; }
            set { _ContentType = value; }
        }

        /// <summary>
        /// 编码方式
        /// </summary>
        public string ContentTransferEncoding
        {
            get { return _ContentTransferEncoding; }
            set { _ContentTransferEncoding = value; }
        }

        /// <summary>
        /// 原文件位置
        /// </summary>
        public string ContentLocation
        {
            get { return _ContentLocation; }
            set { _ContentLocation = value; }
        }

        /// <summary>
        /// 内容
        /// </summary>
        public string Content
        {
            get { return _Content; }
            set { _Content = value; }
        }

        /// <summary>
        /// 子内容块
        /// </summary>
        public List<MIMEContent> ChildContents
        {
            get { return _ChildContents; }
            set { _ChildContents = value; }
        }

        /// <summary>
        /// 页面（Frame）元素
        /// </summary>
        public List<MIMEContent> FrameContents
        {
            get { return _FrameContents; }
            set { _FrameContents = value; }
        }

        /// <summary>
        /// 保存的文件路径
        /// </summary>
        public string SavedFilePath
        {
            get { return _SavedFilePath; }
            set { _SavedFilePath = value; }
        }

        /// <summary>
        /// 保存文件编码方式
        /// </summary>
        public Encoding SavedFileEncoding
        {
            get { return _SavedFileEncoding; }
            set { _SavedFileEncoding = value; }
        }

        /// <summary>
        /// 基本路径
        /// </summary>
        public string BasePath
        {
            // The getter walks up through Parent, so the topmost ancestor with a BasePath wins.
            // Every part under a saved page therefore shares that page's directory, and its own
            // stored value is ignored.
            get 
            {
                if (Parent != null && Parent.BasePath != null) {
                    return Parent.BasePath;
                }
                return _BasePath;
            }
            set { _BasePath = value; }
        }

        private void DecodeToFileContent()
        {
            switch (ContentType)
            {
                case MHtmlParser.CONTENT_TYPE_TEXT_HTML:
                    switch (ContentTransferEncoding)
                    {
                        case MHtmlParser.CONTENT_TRANSFER_ENCODING_BIT8:
                            break;
                        case MHtmlParser.CONTENT_TRANSFER_ENCODING_QUOTED_PRINTABLE:
                            Content = StringUtil.DecodeQuotedPrintable(Content, SavedFileEncoding);
                            break;
                        case MHtmlParser.CONTENT_TRANSFER_ENCODING_BASE64:
                            Content = Base64.DecodeBase64(Content, SavedFileEncoding);
                            break;
                        default:
                            break;
                    }
                    break;
                default:
                    switch (ContentType.Split('/')[0])
                    {
                        case MHtmlParser.CONTENT_TYPE_IMAGE:
                            // 不做转换处理
                            break;
                        case MHtmlParser.CONTENT_TYPE_TEXT:
                            switch (ContentTransferEncoding)
                            {
                                case MHtmlParser.CONTENT_TRANSFER_ENCODING_BIT8:
                                    break;
                                case MHtmlParser.CONTENT_TRANSFER_ENCODING_QUOTED_PRINTABLE:
                                    Content = StringUtil.DecodeQuotedPrintable(Content, SavedFileEncoding);
                                    break;
                                case MHtmlParser.CONTENT_TRANSFER_ENCODING_BASE64:
                                    Content = Base64.DecodeBase64(Content, SavedFileEncoding);
                                    break;
                                default:
                                    break;
                            }
                            break;
                        default:
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// 保存到指定的文件目录
        /// </summary>
        /// <param name="basePath">目录位置</param>
        public void Save(string basePath)
        {
            // For a child the getter already returns the parent's path, so only the top part
            // stores the directory it was first saved to.
            if (BasePath == null)
            {
                BasePath = basePath;
            }
            if (!Directory.Exists(basePath))
            {
                Directory.CreateDirectory(basePath);
            }
            switch (ContentType)
            {
                case MHtmlParser.CONTENT_TYPE_TEXT_HTML:
                    // HTML goes to a file name derived from its location through FileUtil and is
                    // written as decoded text in SavedFileEncoding.
                    SavedFilePath = FileUtil.GetValidFileFullName(basePath, FileUtil.GetValidHtmlFileNameFromUrl(ContentLocation));
                    File.WriteAllText(SavedFilePath, Content, SavedFileEncoding);
                    break;
                default:
                    SavedFilePath = FileUtil.GetValidFileFullName(basePath, FileUtil.GetValidFileNameFromUrl(ContentLocation));
                    switch (ContentType.Split('/')[0])
                    {
                        case MHtmlParser.CONTENT_TYPE_IMAGE:
                            // Image bodies were left encoded by DecodeToFileContent and are handed
                            // to Base64.ConvertToImage along with the target path.
                            Base64.ConvertToImage(Content, SavedFilePath);
                            break;
                        case MHtmlParser.CONTENT_TYPE_TEXT:
                            File.WriteAllText(SavedFilePath, Content, SavedFileEncoding);
                            break;
                        default:
                            // Other media types (fonts, scripts) are not decoded above, so base64 is
                            // turned into the file's bytes here.
                            if (ContentTransferEncoding == MHtmlParser.CONTENT_TRANSFER_ENCODING_BASE64)
                            {
                                File.WriteAllBytes(SavedFilePath, Convert.FromBase64String(Content));
                                break;
                            }
                            File.WriteAllText(SavedFilePath, Content, SavedFileEncoding);
                            break;
                    }
                    break;
            }
            // Only parts with children rewrite their text; once the links point at the saved
            // files, the file written above is overwritten.
            if (ChildContents != null && ChildContents.Count > 0)
            {
                // Children are saved into "files" under the shared BasePath, not under the folder
                // this part went to. Saving a page to "C:\out" puts its resources in
                // "C:\out\files", and a frame saved there puts its own resources in that same
                // folder.
                string subBasePath = FileUtil.CombinePath(BasePath, "files");
                foreach (MIMEContent content in ChildContents)
                {
                    // A part linked to both the main page and a frame has already been saved under
                    // one of them, so it is not written a second time.
                    if (content.SavedFilePath == null)
                    {
                        content.Save(subBasePath);
                    }
                    // The replacement path is taken relative to basePath plus one separator: for
                    // example, a basePath of "C:\out" and a saved path of "C:\out\files\a.png"
                    // give "files\a.png".
                    // A part without a location has no link in this page to rewrite.
                    if (!string.IsNullOrEmpty(content.ContentLocation))
                    {
                        Content = Content.Replace(content.ContentLocation, content.SavedFilePath.Substring(basePath.Length + 1));
                    }
                }
                // Runs after every child is saved and every link replaced.
                File.WriteAllText(SavedFilePath, Content, SavedFileEncoding);
            }
        }
    }
}
