using System.Text;

namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// 字符串工具
    /// </summary>
    public class StringUtil : Obnovik.PCPlugin.Util.StringUtil
    {
        /// <summary>
        /// 把非ASCII字符转为\uXXXX（写入Chrome的书签文件用）
        /// </summary>
        public static string Encode4Unicode(string json)
        {
            StringBuilder sb = new StringBuilder(json.Length);
            foreach (char c in json)
            {
                if (c > 0x7F)
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4"));
                }
                else
                {
                    sb.Append(c);
                }
            }
            return sb.ToString();
        }
    }
}
