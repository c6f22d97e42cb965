/*
 * Provides text and DOM helpers for captured pages. They cover regex extraction of tag attributes
 * and charset values from raw HTML, URL validation, base-address derivation and downloads to file.
 * They also recover the doctype and stylesheets from an mshtml document and read the CF_HTML
 * selection that CatcherUtil puts on the clipboard. Indexed and attribute-based element lookup
 * works over direct children or all descendants. All methods are static and keep no state; the
 * regex helpers work on text as written, so relative URLs and duplicates come back unchanged.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using mshtml;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// HTML工具
    /// </summary>
    public class HtmlUtil
    {
        /// <summary>
        /// 没有文档时使用的字符编码
        /// </summary>
        private const string DEFAULT_CHARSET = "utf-8";

        /// <summary>
        /// 取文本中某个属性的值，如 charset=gb2312
        /// </summary>
        public static string GetAttributeFromSrc(string text, string attr)
        {
            // Case-insensitive, first occurrence only. The value may be quoted and stops at a
            // quote, whitespace, semicolon or '>'. Example: content="text/html; charset=gb2312"
            // with attr charset gives gb2312. A null text gives "".
            Match m = Regex.Match(text ?? "", Regex.Escape(attr) + "\\s*=\\s*[\"']?([^\"'\\s;>]+)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : "";
        }

        #region 地址
        /// <summary>
        /// 检查网页地址：空为URL_EMPTY，不是http/https/file的绝对地址为URL_INVALID，否则为OK
        /// </summary>
        public static CommonDefine.Result CheckURL(string url)
        {
            // Whitespace-only input counts as empty.
            if (url == null || url.Trim() == "")
            {
                return CommonDefine.Result.URL_EMPTY;
            }
            Uri uri;
            // The address is trimmed before checking. An address without a scheme, or an ftp
            // address, gives URL_INVALID; http, https and file addresses give OK.
            if (!IsAbsoluteUrl(url.Trim()) || !Uri.TryCreate(url.Trim(), UriKind.Absolute, out uri)
                || (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeFile))
            {
                return CommonDefine.Result.URL_INVALID;
            }
            return CommonDefine.Result.OK;
        }

        /// <summary>
        /// 是否是带协议的绝对地址（"/a.png"、"a.png"、"//host/a.png"都不是）
        /// </summary>
        public static bool IsAbsoluteUrl(string url)
        {
            Uri uri;
            // The regex needs a letter plus at least one more scheme character before the colon. A
            // drive path like C:\a.png is therefore rejected, even though Uri alone would accept
            // it.
            return !string.IsNullOrEmpty(url)
                && Regex.IsMatch(url, "^[a-zA-Z][a-zA-Z0-9+.-]+:")
                && Uri.TryCreate(url, UriKind.Absolute, out uri);
        }

        /// <summary>
        /// 站点的主地址，用于拼接相对地址：http(s)为协议+域名，本地文件为所在目录的file:地址；没有地址时为null
        /// </summary>
        public static string GetMainUrl(Uri uri)
        {
            if (uri == null || !uri.IsAbsoluteUri)
            {
                return null;
            }
            if (uri.IsFile)
            {
                // For a file, the path is cut at its last slash, so the folder holding the page
                // becomes the base.
                string path = uri.GetLeftPart(UriPartial.Path);
                return path.Substring(0, path.LastIndexOf('/'));
            }
            // Otherwise keeps only scheme, host and port, dropping path, query and fragment.
            return uri.GetLeftPart(UriPartial.Authority);
        }

        public static string GetMainUrl(string url)
        {
            Uri uri;
            // Anything IsAbsoluteUrl rejects, such as a relative or protocol-relative path, gives
            // null.
            if (!IsAbsoluteUrl(url) || !Uri.TryCreate(url, UriKind.Absolute, out uri))
            {
                return null;
            }
            return GetMainUrl(uri);
        }

        /// <summary>
        /// 网址是否属于规则中的网站。HasProtocolDomain：协议和域名相同；其他匹配方式比较整个地址
        /// </summary>
        public static bool IsMatchDomain(string url, string website, MatchType matchType)
        {
            if (matchType != MatchType.HasProtocolDomain)
            {
                return StringUtil.IsMatch(url, website, matchType);
            }
            Uri u1, u2;
            // Both sides must parse as absolute, and port and path are ignored. An http page never
            // matches an https website.
            return Uri.TryCreate(url, UriKind.Absolute, out u1) && Uri.TryCreate(website, UriKind.Absolute, out u2)
                && string.Equals(u1.Scheme, u2.Scheme, StringComparison.OrdinalIgnoreCase)
                && string.Equals(u1.Host, u2.Host, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 把地址（http/https/file）的内容保存到文件，成功返回true
        /// </summary>
        public static bool SaveUrlToFile(string url, string file)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                // Allows 30000 ms to get the response; FileMode.Create overwrites an existing
                // file.
                request.Timeout = 30000;
                using (WebResponse response = request.GetResponse())
                using (Stream input = response.GetResponseStream())
                using (FileStream output = new FileStream(file, FileMode.Create))
                {
                    input.CopyTo(output);
                }
                return true;
            }
            catch (Exception e)
            {
                // Every failure, whether network or file, is logged and reported as false rather
                // than thrown.
                Logger.GetRoot().Warn("下载文件失败：" + url, e);
                return false;
            }
        }
        #endregion 地址

        #region 文档
        /// <summary>
        /// 文档的字符编码；没有文档时（Chrome传来的网页）返回默认编码
        /// </summary>
        public static string GetCharSet(HTMLDocument document)
        {
            // A real document with an empty charset also falls back to utf-8.
            if (document == null || string.IsNullOrEmpty(document.charset))
            {
                return DEFAULT_CHARSET;
            }
            return document.charset;
        }

        /// <summary>
        /// 文档类型声明，如&lt;!DOCTYPE html&gt;；没有时返回null
        /// </summary>
        public static string GetDocTypeHtml(HTMLDocument document)
        {
            DispDOMDocumentType type = document == null ? null : document.doctype as DispDOMDocumentType;
            if (type == null)
            {
                return null;
            }
            // Examples: a name alone gives <!DOCTYPE html>. With public and system ids it gives
            // <!DOCTYPE html PUBLIC "p" "s">. With only a system id, SYSTEM "s" follows the name.
            string html = "<!DOCTYPE " + type.name;
            if (!string.IsNullOrEmpty(type.publicId))
            {
                html += " PUBLIC \"" + type.publicId + "\"";
            }
            if (!string.IsNullOrEmpty(type.systemId))
            {
                html += (string.IsNullOrEmpty(type.publicId) ? " SYSTEM \"" : " \"") + type.systemId + "\"";
            }
            return html + ">";
        }

        /// <summary>
        /// 剪贴板中HTML格式的选择内容（CatcherUtil.CopySelectionToClipboard放入的），没有时返回""
        /// </summary>
        public static string GetSelectedHtml()
        {
            try
            {
                string html = Clipboard.GetData(DataFormats.Html) as string;
                if (string.IsNullOrEmpty(html))
                {
                    return "";
                }
                int start = html.IndexOf("<!--StartFragment-->");
                int end = html.IndexOf("<!--EndFragment-->");
                // If the markers are missing or out of order, the whole clipboard text is
                // returned, CF_HTML header included.
                if (start >= 0 && end > start)
                {
                    start += "<!--StartFragment-->".Length;
                    return html.Substring(start, end - start);
                }
                return html;
            }
            catch (Exception e)
            {
                // Clipboard access can fail, for example off an STA thread or while another
                // program holds the clipboard; that case yields "".
                Logger.GetRoot().Warn("读取剪贴板中的HTML出错。", e);
                return "";
            }
        }

        /// <summary>
        /// 文档中的样式（style和样式表link），放在框选内容之前
        /// </summary>
        public static string GetCssHtml(HTMLDocument document)
        {
            StringBuilder css = new StringBuilder();
            // All style blocks come first, then stylesheet links, so the original interleaving of
            // the two is not kept.
            foreach (IHTMLElement e in document.getElementsByTagName("style"))
            {
                css.Append(e.outerHTML);
            }
            foreach (IHTMLElement e in document.getElementsByTagName("link"))
            {
                object rel = e.getAttribute("rel", 0);
                // Contains after lowercasing also accepts values such as alternate stylesheet.
                if (rel != null && rel.ToString().ToLower().Contains("stylesheet"))
                {
                    css.Append(e.outerHTML);
                }
            }
            return css.ToString();
        }
        #endregion 文档

        #region 资源
        /// <summary>
        /// 所有img的src，按书写原样
        /// </summary>
        public static string[] GetHtmlImg(string html)
        {
            return GetAttributeOfTags(html, "img", "src", null);
        }

        /// <summary>
        /// 图片的MIME子类型（jpeg、gif、png、bmp、x-icon），不认识的返回""（不保存）
        /// </summary>
        public static string ImgReco(string url)
        {
            // Example: a/b.JPG?x=1 gives .jpg and so jpeg; a path without an extension, or with
            // .webp, gives "".
            switch (GetExtension(url))
            {
                case ".jpg":
                case ".jpeg":
                    return "jpeg";
                case ".gif":
                    return "gif";
                case ".png":
                    return "png";
                case ".bmp":
                    return "bmp";
                case ".ico":
                    return "x-icon";
            }
            return "";
        }

        /// <summary>
        /// 所有script的src，按书写原样
        /// </summary>
        public static string[] GetHtmlJsAndPhp(string html)
        {
            return GetAttributeOfTags(html, "script", "src", null);
        }

        /// <summary>
        /// 脚本的MIME子类型（application/之后的部分）
        /// </summary>
        public static string PhpJsReco(string url)
        {
            // Any other extension, or none, is treated as JavaScript.
            return GetExtension(url) == ".php" ? "x-php" : "x-javascript";
        }

        /// <summary>
        /// 所有样式表link的href，按书写原样
        /// </summary>
        public static string[] GethtmlCss(string html)
        {
            // Unlike GetCssHtml, rel must equal stylesheet as its first token, so alternate
            // stylesheet links are not returned.
            return GetAttributeOfTags(html, "link", "href", "stylesheet");
        }

        /// <summary>
        /// 文件是否是能打开的图片（经文件流读取，Mono下反斜杠路径也能找到）
        /// </summary>
        public static bool IsImage(string file)
        {
            try
            {
                // Image.FromStream decodes the stream, so a missing file and a non-image file both
                // give false.
                using (FileStream stream = File.OpenRead(file))
                using (Image image = Image.FromStream(stream))
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 图片元素的src，不是图片时取其中第一个图片的src
        /// </summary>
        public static string GetImageUrl(IHTMLElement element)
        {
            if (element == null)
            {
                return null;
            }
            if (element.tagName == "IMG")
            {
                object src = element.getAttribute("src", 0);
                return src == null ? null : src.ToString();
            }
            // Otherwise the first descendant img is looked up, and its src is read by this same
            // method.
            IHTMLElement img = GetDescendantElement(element, "img", 0);
            return img == null ? null : GetImageUrl(img);
        }

        private static string GetExtension(string url)
        {
            // Query and fragment are cut first. The dot must follow the last slash, so a path
            // whose only dot is in the host gives "" and x/y.tar.gz gives .gz.
            string path = (url ?? "").Split('?', '#')[0];
            int slash = path.LastIndexOf('/');
            int dot = path.LastIndexOf('.');
            return dot > slash ? path.Substring(dot).ToLower() : "";
        }

        /// <summary>
        /// 取标签的属性值（不去重，按出现顺序）；rel不为null时只取rel中含有该值的标签
        /// </summary>
        private static string[] GetAttributeOfTags(string html, string tag, string attr, string rel)
        {
            List<string> list = new List<string>();
            // \b keeps longer tag names out, so img does not match <imgx. The tag name is inserted
            // into the pattern unescaped.
            foreach (Match m in Regex.Matches(html ?? "", "<" + tag + "\\b[^>]*>", RegexOptions.IgnoreCase))
            {
                // Example: rel="alternate stylesheet" yields alternate here, so the tag is
                // skipped.
                if (rel != null && GetAttributeFromSrc(m.Value, "rel").ToLower() != rel)
                {
                    continue;
                }
                // The leading \s stops matches inside other names, so data-src is not read as src.
                // Values may be double-quoted, single-quoted, or bare up to whitespace or '>'.
                Match v = Regex.Match(m.Value, "\\s" + attr + "\\s*=\\s*(?:\"([^\"]*)\"|'([^']*)'|([^\\s>]+))", RegexOptions.IgnoreCase);
                if (v.Success)
                {
                    string value = v.Groups[1].Success ? v.Groups[1].Value : v.Groups[2].Success ? v.Groups[2].Value : v.Groups[3].Value;
                    // Empty values such as src="" are dropped.
                    if (value != "")
                    {
                        list.Add(value);
                    }
                }
            }
            return list.ToArray();
        }
        #endregion 资源

        #region 元素查找
        /// <summary>
        /// 第index个子元素
        /// </summary>
        public static IHTMLElement GetChildElement(IHTMLElement element, int index)
        {
            // children holds direct children only; the descendant overloads use the all
            // collection, which spans every nested element.
            return GetElement(element.children, null, index);
        }

        /// <summary>
        /// 标签为tagName的第index个子元素
        /// </summary>
        public static IHTMLElement GetChildElement(IHTMLElement element, string tagName, int index)
        {
            // The zero-based index counts only elements with that tag.
            return GetElement(element.children, tagName, index);
        }

        /// <summary>
        /// 属性值匹配的第一个子元素
        /// </summary>
        public static IHTMLElement GetChildElement(IHTMLElement element, string attrName, string attrValue, MatchType matchType)
        {
            return GetElement(element.children, attrName, attrValue, matchType);
        }

        /// <summary>
        /// 第index个后代元素
        /// </summary>
        public static IHTMLElement GetDescendantElement(IHTMLElement element, int index)
        {
            return GetElement(element.all, null, index);
        }

        /// <summary>
        /// 标签为tagName的第index个后代元素
        /// </summary>
        public static IHTMLElement GetDescendantElement(IHTMLElement element, string tagName, int index)
        {
            return GetElement(element.all, tagName, index);
        }

        /// <summary>
        /// 属性值匹配的第一个后代元素
        /// </summary>
        public static IHTMLElement GetDescendantElement(IHTMLElement element, string attrName, string attrValue, MatchType matchType)
        {
            return GetElement(element.all, attrName, attrValue, matchType);
        }

        /// <summary>
        /// 元素是否有匹配的属性值
        /// </summary>
        public static bool ExistAttributeValue(IHTMLElement element, string attrName, string attrValue, MatchType matchType)
        {
            object value = element.getAttribute(attrName, 0);
            // A missing attribute gives false without calling IsMatch.
            return value != null && StringUtil.IsMatch(value.ToString(), attrValue, matchType);
        }

        private static IHTMLElement GetElement(object elements, string tagName, int index)
        {
            IHTMLElementCollection list = elements as IHTMLElementCollection;
            // A collection of another type, or null, gives null.
            if (list == null)
            {
                return null;
            }
            foreach (IHTMLElement e in list)
            {
                // A null tagName counts every element; tag names are compared case-insensitively.
                if (tagName == null || string.Equals(e.tagName, tagName, StringComparison.OrdinalIgnoreCase))
                {
                    // index drops once per matching element, so 0 returns the first match and 2
                    // skips two. A negative index, or too few matches, gives null.
                    if (index-- == 0)
                    {
                        return e;
                    }
                }
            }
            return null;
        }

        private static IHTMLElement GetElement(object elements, string attrName, string attrValue, MatchType matchType)
        {
            IHTMLElementCollection list = elements as IHTMLElementCollection;
            if (list == null)
            {
                return null;
            }
            foreach (IHTMLElement e in list)
            {
                // Returns the first match in collection order, the same order the index overloads
                // count in.
                if (ExistAttributeValue(e, attrName, attrValue, matchType))
                {
                    return e;
                }
            }
            return null;
        }
        #endregion 元素查找
    }
}
