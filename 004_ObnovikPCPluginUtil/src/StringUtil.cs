/*
 * Stateless static text helpers: cutting text between markers, decoding Quoted-Printable,
 * splitting a command line, matching strings by position, making a file-name-safe time stamp and
 * measuring display width. Only GetLength(string) calls another member.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// 字符串工具
    /// </summary>
    public class StringUtil
    {
        /// <summary>
        /// 取两个标记之间的文本并去掉空白，找不到时返回""
        /// </summary>
        public static string GetTextContentTrim(string src, string startMark, string endMark)
        {
            // A null source gives "", but a null marker still throws from IndexOf.
            if (src == null)
            {
                return "";
            }
            // Example: src "x[ab ]y" with marks "[" and "]" gives start 2 and end 5, and
            // Substring(2, 3) is "ab ", which trims to "ab".
            int start = src.IndexOf(startMark);
            if (start < 0)
            {
                return "";
            }
            start += startMark.Length;
            int end = src.IndexOf(endMark, start);
            if (end < 0)
            {
                // A missing end marker takes the rest of the string.
                end = src.Length;
            }
            return src.Substring(start, end - start).Trim();
        }

        /// <summary>
        /// 解码Quoted-Printable
        /// </summary>
        public static string DecodeQuotedPrintable(string input, Encoding encoding)
        {
            if (string.IsNullOrEmpty(input))
            {
                return input;
            }
            // 软换行
            input = input.Replace("=\r\n", "").Replace("=\n", "");
            MemoryStream bytes = new MemoryStream();
            for (int i = 0; i < input.Length; i++)
            {
                // An '=' is decoded only when two hex digits of either case follow it; otherwise
                // it is kept literally. For example, "a=3Db" gives the bytes a, 0x3D and b, so the
                // result is "a=b".
                if (input[i] == '=' && i + 2 < input.Length && Uri.IsHexDigit(input[i + 1]) && Uri.IsHexDigit(input[i + 2]))
                {
                    bytes.WriteByte(Convert.ToByte(input.Substring(i + 1, 2), 16));
                    i += 2;
                }
                else
                {
                    byte[] b = encoding.GetBytes(input[i].ToString());
                    bytes.Write(b, 0, b.Length);
                }
            }
            // Decoding all the bytes at once rebuilds multi-byte characters that were split over
            // several =XX escapes.
            return encoding.GetString(bytes.ToArray());
        }

        /// <summary>
        /// 把一个参数按命令行规则拆开（支持引号）
        /// </summary>
        public static string[] ParseArgs(string commandLine)
        {
            List<string> args = new List<string>();
            StringBuilder current = new StringBuilder();
            bool inQuotes = false;
            // hasArg marks an argument that has started, so a quoted empty pair "" still yields an
            // empty argument, while extra whitespace yields none.
            bool hasArg = false;
            for (int i = 0; i < commandLine.Length; i++)
            {
                char c = commandLine[i];
                if (c == '\\')
                {
                    int slashes = 0;
                    while (i < commandLine.Length && commandLine[i] == '\\')
                    {
                        slashes++;
                        i++;
                    }
                    // Before a quote, 2n backslashes give n backslashes and toggle quoting, while
                    // 2n+1 give n backslashes and a literal quote. Runs not followed by a quote
                    // are copied unchanged, and i-- lets the loop's i++ land on the character that
                    // ended the run.
                    if (i < commandLine.Length && commandLine[i] == '"')
                    {
                        current.Append('\\', slashes / 2);
                        if (slashes % 2 == 1)
                        {
                            current.Append('"');
                        }
                        else
                        {
                            inQuotes = !inQuotes;
                        }
                    }
                    else
                    {
                        current.Append('\\', slashes);
                        i--;
                    }
                    hasArg = true;
                }
                else if (c == '"')
                {
                    inQuotes = !inQuotes;
                    hasArg = true;
                }
                else if (char.IsWhiteSpace(c) && !inQuotes)
                {
                    // Whitespace inside quotes falls through to the last branch and is kept.
                    if (hasArg)
                    {
                        args.Add(current.ToString());
                        current.Clear();
                        hasArg = false;
                    }
                }
                else
                {
                    current.Append(c);
                    hasArg = true;
                }
            }
            if (hasArg)
            {
                args.Add(current.ToString());
            }
            return args.ToArray();
        }

        /// <summary>
        /// 字符串是否匹配
        /// </summary>
        public static bool IsMatch(string source, string value, MatchType matchType)
        {
            // Null on either side is never a match.
            if (source == null || value == null)
            {
                return false;
            }
            switch (matchType)
            {
                case MatchType.Left:
                    // StartsWith and EndsWith compare with the current culture, while Contains and
                    // == are ordinal. Any other MatchType value compares ordinally, ignoring case.
                    return source.StartsWith(value);
                case MatchType.Middle:
                    return source.Contains(value);
                case MatchType.Right:
                    return source.EndsWith(value);
                case MatchType.Full:
                    return source == value;
                default:
                    return string.Equals(source, value, StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// 当前时间的Base64字符串，可用于文件名
        /// </summary>
        public static string GetTimeStr4Base64()
        {
            string time = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            // The 17 ASCII digits of local time make 24 Base64 characters. Swapping '/' and '+'
            // and trimming the single '=' leaves 23 file-name-safe characters, and calls within
            // the same millisecond return the same string.
            return Convert.ToBase64String(Encoding.ASCII.GetBytes(time)).Replace('/', '_').Replace('+', '-').TrimEnd('=');
        }

        /// <summary>
        /// 显示长度，全角字符算2
        /// </summary>
        public static int GetLength(string text)
        {
            int length = 0;
            foreach (char c in text ?? "")
            {
                length += GetLength(c);
            }
            return length;
        }

        /// <summary>
        /// Each UTF-16 unit above 0xFF counts 2, so a Latin-1 letter counts 1, a CJK character 2
        /// and a surrogate pair 4. GetLength(string) gives 0 for null.
        /// </summary>
        public static int GetLength(char c)
        {
            return c > 0xFF ? 2 : 1;
        }
    }
}
