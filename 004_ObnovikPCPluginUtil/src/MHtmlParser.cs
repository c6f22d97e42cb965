/*
 * Parses an MHTML snapshot supplied as a "data:type;base64,payload" string into a tree of
 * MIMEContent parts and keeps the result in one static slot. The static Parse or ParseFromFile
 * methods construct the object, and GetParser returns the latest one. Construction first splits
 * the data header into StreamType, StreamEncoding and a raw MainContent; the multipart work runs
 * only when that type is empty. It then decodes the payload, reads From, Subject, Date and the
 * boundary, and cuts the parts. Each resource part is linked to the main page, or to the HTML
 * frame whose text mentions its Content-Location.
 */
using System.Collections.Generic;
using System.Data;
using System.Text;
using System;
using System.IO;
using System.Web;
namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// MHTML邮件解析器（单例模式）
    /// </summary>
    public class MHtmlParser
    {
        /// <summary>
        /// Bit 7，SMTP主机能识别的标准的7bit ASCII。
        /// 缺省值
        /// </summary>
        public const string CONTENT_TRANSFER_ENCODING_BIT7 = "7bit";

        /// <summary>
        /// Bit 8，SMTP主机不能识别的非标准ASCII码，但编码仍满足SMTP的的行结束格式
        /// 依赖于1993年发表的RFC1652（MIME body part internet message format）允许 8-bit 文本传输
        /// </summary>
        public const string CONTENT_TRANSFER_ENCODING_BIT8 = "8bit";

        /// <summary>
        /// 二进制内容：不仅仅是非ASCII码，还可违犯其它SMTP限制。
        /// 没有明确的标准
        /// </summary>
        public const string CONTENT_TRANSFER_ENCODING_BINARY = "binary";

        /// <summary>
        /// 可打印的内鸽
        /// 在RFC 2045中定义
        /// </summary>
        public const string CONTENT_TRANSFER_ENCODING_QUOTED_PRINTABLE = "quoted-printable";

        /// <summary>
        /// 8-bit内容表示为64个ACSII码字符集的内码。
        /// 在RFC 2045中定义。
        /// </summary>
        public const string CONTENT_TRANSFER_ENCODING_BASE64 = "base64";

        /// <summary>
        /// HTML
        /// </summary>
        public const string CONTENT_TYPE_TEXT_HTML = "text/html";

        /// <summary>
        /// TEXT
        /// </summary>
        public const string CONTENT_TYPE_TEXT_PLAIN = "text/plain";

        /// <summary>
        /// text
        /// </summary>
        public const string CONTENT_TYPE_TEXT = "text";

        /// <summary>
        /// IMAGE
        /// </summary>
        public const string CONTENT_TYPE_IMAGE = "image";

        /// <summary>
        /// 分界符修饰
        /// </summary>
        public const string BOUNDARY_FIX = "--";

        private string _StreamType;

        private string _StreamEncoding;

        private string _From;

        private string _Subject;

        private string _Date;

        private MIMEHeader _Header;

        private MIMEContent _MainContent;

        private List<MIMEContent> _FrameContents;

        /// <summary>
        /// Holds the parser made by the latest successful Parse call. It stays null until then, and
        /// a constructor that throws leaves the previous parser in place.
        /// </summary>
        private static MHtmlParser _Parser;

        public DataTable MailTable = new DataTable();

        /// <summary>
        /// Only objects built through this constructor get the three columns; the parsing
        /// constructors do not chain to it.
        /// </summary>
        protected MHtmlParser()
        {
            MailTable.Columns.Add("Type", typeof (string));
            MailTable.Columns.Add("Text", typeof (object));
            MailTable.Columns.Add("Name", typeof (string));
        }

        /// <summary>
        /// 根据MHTML文本构建MHTML解析对象
        /// </summary>
        /// <param name="mhtmlStream">MHTML文本</param>
        protected MHtmlParser(string mhtmlStream):this(mhtmlStream,null)
        {
        }

        protected MHtmlParser(string mhtmlStream, Encoding encoding)
        {
            //解析数据信息
            ParseMHTMLStream(mhtmlStream);
            // Any non-empty type from the data header ends construction here, leaving only the raw
            // MainContent set by ParseMHTMLStream. For example,
            // "data:multipart/related;base64,..." gives StreamType "multipart/related" and
            // returns.
            if (StreamType.Length > 0)
            {
                return;
            }
            // The payload is decoded with the "utf-8" name whatever encoding was passed; that
            // argument only reaches the main page part below.
            string fileContent = Base64.DecodeBase64(MainContent.Content, "utf-8");
            // Each header value is read between its label and the next CRLF.
            From = StringUtil.GetTextContentTrim(fileContent,"From:","\r\n");
            Subject = StringUtil.GetTextContentTrim(fileContent,"Subject:","\r\n");
            Date = StringUtil.GetTextContentTrim(fileContent,"Date:","\r\n");
            Header = new MIMEHeader(fileContent);
            // Without a boundary there is nothing to split the parts on, so construction stops
            // here.
            if (Header.Boundary.Length == 0)
            {
                throw new Exception("No boundary information!");
            }
            // Splitting on "--" plus the boundary, with empty pieces dropped, leaves the preamble
            // holding the headers at index 0, the main page at index 1 and resource parts after
            // it.
            string[] contents = fileContent.Split(new string[]{BOUNDARY_FIX+Header.Boundary,BOUNDARY_FIX + Header.Boundary + BOUNDARY_FIX }, StringSplitOptions.RemoveEmptyEntries);
            if(contents.Length<2)
            {
                throw new Exception("No content!");
            }
            // The main page replaces the raw MainContent and is the only part built with the
            // caller's encoding; the other parts take their own charset or UTF-8.
            MainContent = new MIMEContent(contents[1],encoding);
            List<MIMEContent> contentList = new List<MIMEContent>();
            FrameContents = new List<MIMEContent>();
            for (int i = 2; i < contents.Length; i++)
            {
                MIMEContent content = new MIMEContent(contents[i]);
                // A part with no blank line after its headers has no body and is left out of every
                // list.
                if (content.Content == null || content.Content.Length == 0) {
                    continue;
                }
                // 校验ContentLocation是否是当前MIMEContent的子元素
                bool hasContentLocation = MainContent.Content.IndexOf(content.ContentLocation) > -1;
                if (!hasContentLocation) { // Key必须要encode的
                    // Pages may hold the HTML-encoded form of a URL, so "a.gif?x=1&y=2" is also
                    // looked for as "a.gif?x=1&amp;y=2". When that matches, the location is
                    // rewritten so the later link replacement in MIMEContent.Save finds it.
                    string key = HttpUtility.HtmlEncode(content.ContentLocation);
                    hasContentLocation = MainContent.Content.IndexOf(key) > -1;
                    if (hasContentLocation)
                    {
                        content.ContentLocation = key;
                    }
                }
                if (content.ContentType == MHtmlParser.CONTENT_TYPE_TEXT_HTML)
                {// 如果是HTML，可能是Frame
                    // Every non-empty HTML part is listed as a frame even if the main page does
                    // not mention it, so the second pass still looks for resources inside it.
                    FrameContents.Add(content);
                    if (hasContentLocation)
                    {// 当前是帧元素
                        MainContent.FrameContents.Add(content);
                        // 设定父元素
                        content.Parent = MainContent;
                        // 只添加Frame元素
                        MainContent.ChildContents.Add(content);
                    }
                }
                else if (hasContentLocation)
                {// 当前是帧的元素
                    content.Parent = MainContent;
                    MainContent.ChildContents.Add(content);
                }
                // contentList keeps every non-empty part, HTML ones included, as candidates for
                // the frame pass.
                contentList.Add(content);
            }
            // In the second pass, each frame claims the other parts whose location appears in its
            // text. A part already linked to the main page gets the frame as its Parent but stays
            // in the main page's ChildContents. With several matching frames, the last one becomes
            // its Parent.
            foreach (MIMEContent frame in FrameContents)
            {
                foreach (MIMEContent child in contentList)
                {
                    // Reference comparison keeps a frame from being linked as its own child.
                    if(frame==child)
                    {
                        continue;
                    }
                    bool hasContentLocation = frame.Content.IndexOf(child.ContentLocation) > -1;
                    if (!hasContentLocation)
                    {
                        string key = HttpUtility.HtmlEncode(child.ContentLocation);
                        hasContentLocation = frame.Content.IndexOf(key) > -1;
                        if (hasContentLocation)
                        {
                            child.ContentLocation = key;
                        }
                    }
                    if (hasContentLocation)
                    {
                        child.Parent = frame;
                        if (child.ContentType == MHtmlParser.CONTENT_TYPE_TEXT_HTML)
                        {
                            frame.FrameContents.Add(child);
                        }
                        frame.ChildContents.Add(child);
                    }
                }
            }
        }

        /// <summary>
        /// 数据类型
        /// </summary>
        public string StreamType
        {
            get { return _StreamType; }
            set { _StreamType = value; }
        }

        /// <summary>
        /// 数据编码方式
        /// </summary>
        public string StreamEncoding
        {
            get { return _StreamEncoding; }
            set { _StreamEncoding = value; }
        }

        /// <summary>
        /// 邮件来源
        /// </summary>
        public string From
        {
            get { return _From; }
            set { _From = value; }
        }

        /// <summary>
        /// 主题
        /// </summary>
        public string Subject
        {
            get { return _Subject; }
            set { _Subject = value; }
        }

        /// <summary>
        /// 邮件日期
        /// </summary>
        public string Date
        {
            get { return _Date; }
            set { _Date = value; }
        }

        /// <summary>
        /// 邮件头
        /// </summary>
        public MIMEHeader Header
        {
            get { return _Header; }
            set { _Header = value; }
        }

        /// <summary>
        /// 邮件主内容
        /// </summary>
        public MIMEContent MainContent
        {
            get { return _MainContent; }
            set { _MainContent = value; }
        }

        /// <summary>
        /// 页面列表
        /// </summary>
        public List<MIMEContent> FrameContents
        {
            get { return _FrameContents; }
            set { _FrameContents = value; }
        }

        /// <summary>
        /// 获取邮件解释器对象
        /// </summary>
        /// <returns></returns>
        public static MHtmlParser GetParser()
        {
            // Returns null until a parse has succeeded; each Parse call that succeeds replaces the
            // shared instance.
            return _Parser;
        }

        /// <summary>
        /// Expects exactly one comma and one colon: "data:text/html;base64,PGh0bWw+" splits into
        /// "data:text/html;base64" and the payload, then into "text/html" and "base64". A payload
        /// containing a comma, or an encoding other than base64 (case ignored), throws.
        /// </summary>
        private void ParseMHTMLStream(string mhtmlStream)
        {
            string[] datas = mhtmlStream.Split(',');
            if (datas.Length != 2)
            {
                throw new Exception("Data format is invalid.");
            }
            string[] datainfos = datas[0].Split(':');
            if (datainfos.Length != 2)
            {
                throw new Exception("Data information format is invalid: " + datas[0]);
            }
            datainfos = datainfos[1].Split(';');
            if (datainfos.Length != 2)
            {
                throw new Exception("Data information format is invalid: " + datas[0]);
            }
            StreamType = datainfos[0];
            StreamEncoding = datainfos[1];
            if (!CONTENT_TRANSFER_ENCODING_BASE64.Equals(StreamEncoding, StringComparison.OrdinalIgnoreCase))
            {
                throw new Exception("Data decode must be base64: " + StreamEncoding);
            }
            // MainContent briefly holds the still-encoded payload, which the constructor decodes
            // and then replaces with the first real part.
            MainContent = new MIMEContent();
            MainContent.ContentType = StreamType;
            MainContent.ContentTransferEncoding = StreamEncoding;
            MainContent.Content = datas[1];
        }

        /// <summary>
        /// 解析MHTML文本
        /// </summary>
        /// <param name="mhtmlStream">mhtml文本</param>
        public static void Parse(string mhtmlStream)
        {
            _Parser = new MHtmlParser(mhtmlStream);
        }

        /// <summary>
        /// 解析MHTML文本
        /// </summary>
        /// <param name="mhtmlStream">mhtml文本</param>
        public static void Parse(string mhtmlStream, Encoding encoding)
        {
            _Parser = new MHtmlParser(mhtmlStream,encoding);
        }

        /// <summary>
        /// 读取文件作为文本解析MHTML
        /// </summary>
        /// <param name="path">文件路径</param>
        public static void ParseFromFile(string path)
        {
            // Defaults the file encoding to UTF-8.
            ParseFromFile(path,"utf-8");
        }
        /// <summary>
        /// 读取文件作为文本解析MHTML
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="codeType">文件编码方式</param>
        public static void ParseFromFile(string path, string codeType)
        {
            // Encoding.GetEncoding throws for a name it does not know.
            ParseFromFile(path, Encoding.GetEncoding(codeType));
        }
        /// <summary>
        /// 读取文件作为文本解析MHTML
        /// </summary>
        /// <param name="path">文件路径</param>
        /// <param name="encoding">文件编码方式</param>
        public static void ParseFromFile(string path, Encoding encoding)
        {
            // The same encoding reads the file and then decodes the main page part.
            string mhtmlStream = File.ReadAllText(path, encoding);
            Parse(mhtmlStream,encoding);
        }
    }
}
