/*
 * Reads the top-level headers of the decoded MHTML text, each taken between a label and a closing
 * marker. Content-Type stops at the first ";". The type and boundary values are read only when
 * quoted on a continuation line that starts with CRLF and a tab, so '\r\n\tboundary="abc"' gives
 * "abc". MHtmlParser refuses input whose Boundary comes out empty.
 */
using System;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// MIME头信息
    /// </summary>
    public class MIMEHeader
    {
        private string _MIMEVersion;
        private string _ContentType;
        private string _Type;
        private string _Boundary;

        public MIMEHeader() { }

        /// <summary>
        /// 根据MIME头信息文本构建MIME头信息对象
        /// </summary>
        /// <param name="source"></param>
        public MIMEHeader(string source)
        {
            MIMEVersion = StringUtil.GetTextContentTrim(source, "\r\nMIME-Version:", "\r\n");
            ContentType = StringUtil.GetTextContentTrim(source, "\r\nContent-Type:", ";");
            Type = StringUtil.GetTextContentTrim(source, "\r\n\ttype=\"", "\"");
            Boundary = StringUtil.GetTextContentTrim(source, "\r\n\tboundary=\"", "\"");
        }

        /// <summary>
        /// MIME版本号
        /// </summary>
        public string MIMEVersion
        {
            get { return _MIMEVersion; }
            set { _MIMEVersion = value; }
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
        /// 内容类型
        /// </summary>
        public string Type
        {
            get { return _Type; }
            set { _Type = value; }
        }

        /// <summary>
        /// 边界字符串
        /// </summary>
        public string Boundary
        {
            get { return _Boundary; }
            set { _Boundary = value; }
        }

    }
}
