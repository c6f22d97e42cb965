using System.Text.RegularExpressions;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// HTML工具
    /// </summary>
    public class HtmlUtil
    {
        /// <summary>
        /// 取文本中某个属性的值，如 charset=gb2312
        /// </summary>
        public static string GetAttributeFromSrc(string text, string attr)
        {
            Match m = Regex.Match(text ?? "", Regex.Escape(attr) + "\\s*=\\s*[\"']?([^\"'\\s;>]+)", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : "";
        }
    }
}
