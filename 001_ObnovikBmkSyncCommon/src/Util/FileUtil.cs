/*
 * Adds bookmark-sync file helpers to the plugin's FileUtil: comparing stored bookmark paths,
 * writing .url shortcut files, listing and locating favorites, and cleaning names for use on disk.
 * BookmarkItem.GetChildrenFrom uses ComparePath to rebuild trees, so its normalization decides
 * which items become children of which folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// 文件工具（书签同步用）
    /// </summary>
    public class FileUtil : Obnovik.PCPlugin.Util.FileUtil
    {
        /// <summary>
        /// 返回文件夹中的所有文件（含子文件夹），不含文件夹本身；空文件夹返回空列表
        /// </summary>
        public static new List<string> GetFileList(string directory)
        {
            // Directory.GetFiles throws when the directory is missing, and the exception is not
            // caught here.
            return new List<string>(Directory.GetFiles(directory, "*", SearchOption.AllDirectories));
        }

        /// <summary>
        /// 比较两个书签路径："\"与"/"相同，忽略首尾和重复的分隔符，null、""和"/"都是根，不区分大小写
        /// </summary>
        public static bool ComparePath(string path1, string path2)
        {
            return string.Equals(NormalizePath(path1), NormalizePath(path2), StringComparison.OrdinalIgnoreCase);
        }

        private static string NormalizePath(string path)
        {
            if (path == null)
            {
                return "";
            }
            // Splitting on both separators and dropping empty parts maps "\a\\b/" to "a/b", and
            // maps null, "" and "/" all to "".
            return string.Join("/", path.Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// 创建IE书签文件(.url)
        /// </summary>
        public static bool CreateUrlShortcut(string url, string path, string icon)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                // Lines end in CRLF, and the file is written as UTF-8 without a byte order mark,
                // replacing any existing file.
                sb.Append("[InternetShortcut]\r\n");
                sb.Append("URL=").Append(url).Append("\r\n");
                if (!string.IsNullOrEmpty(icon))
                {
                    sb.Append("IconFile=").Append(icon).Append("\r\n");
                }
                File.WriteAllText(path, sb.ToString(), new UTF8Encoding(false));
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("创建IE书签文件时发生错误.[" + path + "]", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// 创建IE书签文件(.url)并设置文件属性
        /// </summary>
        public static bool CreateUrlShortcut(string url, string path, string icon, FileAttributes attributes)
        {
            // Attributes are set only after the file has been written; if setting them fails, the
            // file stays on disk and false is returned.
            if (!CreateUrlShortcut(url, path, icon))
            {
                return false;
            }
            try
            {
                File.SetAttributes(path, attributes);
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("设置IE书签文件的属性时发生错误.[" + path + "]", ex);
                return false;
            }
            return true;
        }

        /// <summary>
        /// IE收藏夹中所有的文件夹和书签文件(.url)的全路径
        /// </summary>
        public static List<string> GetIEBookmarks()
        {
            List<string> list = new List<string>();
            string favorites = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            // Folders are listed first, then .url files; a missing Favorites folder makes this
            // method throw.
            list.AddRange(Directory.GetDirectories(favorites, "*", SearchOption.AllDirectories));
            foreach (string file in Directory.GetFiles(favorites, "*", SearchOption.AllDirectories))
            {
                if (IsBookmark(file))
                {
                    list.Add(file);
                }
            }
            return list;
        }

        /// <summary>
        /// 在root下（含子文件夹）查找包含该文件的文件夹，找不到时返回null
        /// </summary>
        public static string GetPath(string root, string fileName)
        {
            if (!Directory.Exists(root))
            {
                return null;
            }
            foreach (string dir in Directory.GetDirectories(root, "*", SearchOption.AllDirectories))
            {
                // When several folders hold the file, the first one in enumeration order wins.
                if (File.Exists(Path.Combine(dir, fileName)))
                {
                    return dir;
                }
            }
            return null;
        }

        /// <summary>
        /// 是否是IE书签文件(.url)，只看路径（文件可能已被删除）
        /// </summary>
        public static bool IsBookmark(string path)
        {
            // The extension check ignores case, so ".URL" also counts.
            return path != null && path.EndsWith(".url", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 去掉文件名中不允许的字符（\/:*?"&lt;&gt;| 和控制字符），可能返回""
        /// </summary>
        public static string RemoveInvalidFileNameChars(string name)
        {
            StringBuilder sb = new StringBuilder();
            if (name != null)
            {
                foreach (char c in name)
                {
                    // Characters below a space, such as tab or newline, are dropped, so "a\tb"
                    // becomes "ab".
                    if (c >= ' ' && FOLDER_ILLEGAL_CHARS.IndexOf(c) < 0)
                    {
                        sb.Append(c);
                    }
                }
            }
            return sb.ToString();
        }

        /// <summary>
        /// 路径的最后一段（忽略末尾的分隔符）
        /// </summary>
        public static string GetPathName(string path)
        {
            // For example, "a/b/" gives "b" and null gives "".
            string[] names = (path ?? "").Split(new char[] { '/', '\\' }, StringSplitOptions.RemoveEmptyEntries);
            return names.Length > 0 ? names[names.Length - 1] : "";
        }

        /// <summary>
        /// 新名称的起始序号：GetNewName给出的"(n)"中的n（名称以"(k)"或"（k）"结尾时为k+1，否则为2）
        /// </summary>
        public static int GetNewNameNum(string name)
        {
            if (String.IsNullOrEmpty(name))
            {
                return 2;
            }
            // GetNewName comes from the base class. The number is read between the last '(' and
            // the final character, so "abc(3)" gives pos 3 and the one-character substring "3".
            string newName = GetNewName(name);
            int pos = newName.LastIndexOf('(');
            // Int32.Parse throws if that text is not a number.
            return Int32.Parse(newName.Substring(pos + 1, newName.Length - (pos + 1) - 1));
        }
    }
}
