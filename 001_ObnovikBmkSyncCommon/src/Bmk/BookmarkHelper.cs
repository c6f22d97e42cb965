/*
 * Reads the URL and icon entries of an INI-formatted Internet Shortcut (.url) file. The
 * constructor opens an IniHelper on the path, and each read method looks up one key through it.
 */
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    /// <summary>
    /// IE书签文件(.url)的读取。
    /// 格式：[InternetShortcut] URL=..., IconFile=...
    /// </summary>
    public class BookmarkHelper
    {
        /// <summary>
        /// Both read methods look up their keys only under this section name.
        /// </summary>
        private const string SECTION_SHORTCUT = "InternetShortcut";

        private IniHelper _IniHelper;

        /// <summary>
        /// IE书签文件
        /// </summary>
        /// <param name="urlFilePath">.url文件的路径</param>
        public BookmarkHelper(string urlFilePath)
        {
            // The helper is built once per path, so every read queries that same file.
            _IniHelper = new IniHelper(urlFilePath);
        }

        /// <summary>
        /// 读取书签的URL（没有时为""）
        /// </summary>
        public string ReadUrl()
        {
            return _IniHelper.Read(SECTION_SHORTCUT, "URL");
        }

        /// <summary>
        /// 读取书签的图标文件（没有时为""）
        /// </summary>
        public string ReadIconFile()
        {
            return _IniHelper.Read(SECTION_SHORTCUT, "IconFile");
        }
    }
}
