/*
 * Models Chrome's bookmark file (checksum, roots, version) and converts its nodes to and from two
 * other forms. One is the program's flat BookmarkItem lists; the other is a directory tree in
 * which each folder is a directory holding properties.ini and each URL is a .url INI file.
 * ToSyncBookmarks flattens a node and its descendants into BookmarkItems, and the GetChildrenFrom
 * and GetChildrenByParentID methods rebuild a node's children from such a list or from a
 * directory. ConvetToFiles writes the tree out and GetChildrenFrom(String) reads it back, keeping
 * sibling order in a position key. ResetID renumbers a subtree.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    public class ChromeBookmarks
    {
        public const int DEFAULT_VERSION = 1;

        public string checksum { get; set; }
        public ChromeBookmarkRoots roots { get; set; }
        public int version { get; set; }

    }

 
    public class ChromeBookmarkRoots
    {
        public ChromeBookmarkItem bookmark_bar { get; set; }
        public ChromeBookmarkItem other { get; set; }
        public ChromeBookmarkItem synced { get; set; }

        /// <summary>
        /// Only bookmark_bar and other are rebuilt; synced is left as it is. Both use the same
        /// list, and items placed under the bar keep their Doing flag, so the rebuild of other
        /// skips them.
        /// </summary>
        public void GetChildrenFrom(List<BookmarkItem> source)
        {
            if (bookmark_bar != null) {
                bookmark_bar.GetChildrenFrom(source);
            }
            if (other != null) {
                other.GetChildrenFrom(source);
            }
        }

        /// <summary>
        /// Each root reads the subdirectory of sourcePath named after it.
        /// </summary>
        public void GetChildrenFrom(String sourcePath)
        {
            if (bookmark_bar != null) {
                bookmark_bar.GetChildrenFrom(FileUtil.CombinePath(sourcePath, bookmark_bar.name));
            }
            if (other != null) {
                other.GetChildrenFrom(FileUtil.CombinePath(sourcePath, other.name));
            }
        }

        /// <summary>
        /// Returns the number of nodes written for both roots; synced is not written.
        /// </summary>
        public int ConvetToFiles(String rootPath)
        {
            int ret = 0;

            if (bookmark_bar != null)
            {
                ret += bookmark_bar.ConvetToFiles(rootPath);
            }

            if (other != null)
            {
                ret += other.ConvetToFiles(rootPath);
            }

            return ret;
        }
    }

    public class ChromeBookmarkItem
    {
        public const string TYPE_FOLDER = "folder";
        public const string TYPE_URL = "url";

        public const string FOLDER_PROPERTY_FILE = "properties.ini";

        public const string SECTION_PROPERTY = "property";
        public const string PROPERTY_ID = "id";
        public const string PROPERTY_NAME = "name";
        public const string PROPERTY_URL = "url";
        public const string PROPERTY_TYPE = "type";
        public const string PROPERTY_POSITION = "position";
        public const string PROPERTY_DATE_ADDED = "date_added";
        public const string PROPERTY_DATE_MODIFIED = "date_modified";

        public string id {get;set;}
        public string name { get; set; }
        public string type { get; set; }
        public string url { get; set; }
        public IList<ChromeBookmarkItem> children { get; set; }
        public string date_added { get; set; }
        public string date_modified { get; set; }

        public List<BookmarkItem> ToSyncBookmarks()
        {
            return ToSyncBookmarks(0, @"/", @"/", 0, false, true);
        }

        public List<BookmarkItem> ToSyncBookmarksExcludeSelf()
        {
            return ToSyncBookmarks(0, @"/", @"/", 0, false, false);
        }

        public List<BookmarkItem> ToSyncBookmarks(int obnovikFavID)
        {
            _ObnovikFavID = obnovikFavID;
            return ToSyncBookmarks(0, @"/", @"/", 0, false, true);
        }

        /// <summary>
        /// Static, so every instance shares it, and once ToSyncBookmarks(int) sets it, later calls
        /// of the other overloads use it too. _Postion is filled only when reading from files,
        /// where it orders siblings.
        /// </summary>
        static int _ObnovikFavID;
        int _Postion = 0;
        /// <summary>
        /// Returns this node, unless includeSelf is false, followed by all its descendants in
        /// depth-first order. Each has ParentID, ParentName, Path and Position set, and direct
        /// children are linked through Parent and Children. int.Parse makes a non-numeric id throw.
        /// </summary>
        private List<BookmarkItem> ToSyncBookmarks(Int32 parentID, String parentName, String path, int position, bool isObnovikFav, bool includeSelf)
        {
            var ret = new List<BookmarkItem>();

            var bookmarkItem = new BookmarkItem();
            bookmarkItem.ID = int.Parse(this.id);
            bookmarkItem.ParentID = parentID;
            bookmarkItem.ParentName = parentName;
            bookmarkItem.Path = path;
            bookmarkItem.IsFolder = this.type == TYPE_FOLDER;
            bookmarkItem.Name = this.name;
            bookmarkItem.Url = this.url;
            bookmarkItem.Position = position;

            if (!String.IsNullOrEmpty(this.date_added))
            {
                // Chrome's values are microseconds since 1601, read as Windows file times (x10) in
                // local time; a non-numeric value throws.
                bookmarkItem.CreateTime = DateTime.FromFileTime(Convert.ToInt64(this.date_added) * 10).ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (!String.IsNullOrEmpty(this.date_modified))
            {
                bookmarkItem.UpdateTime = DateTime.FromFileTime(Convert.ToInt64(this.date_modified) * 10).ToString("yyyy-MM-dd HH:mm:ss");
            }
            // With includeSelf false, the node is left out and its direct children get path "/"
            // below. They come out as top-level items that still carry this node's ID as ParentID.
            if (includeSelf)
            {
                ret.Add(bookmarkItem);
            }
            
            // The node the walk starts from, and any node whose parent id is 0, is marked not
            // editable.
            if (parentID == 0)
            {
                bookmarkItem.Editable = false;
            }

            // The node whose ID matches _ObnovikFavID gets 2, and the flag passed down gives each
            // of its descendants 1.
            if (isObnovikFav)
            {
                bookmarkItem.IsObnovikFav = 1;
            }
            else if (_ObnovikFavID == bookmarkItem.ID)
            {
                bookmarkItem.IsObnovikFav = 2;
                isObnovikFav = true;
            }

            if (bookmarkItem.IsFolder)
            {
                // A folder's Path includes its own name, while a URL's Path is its folder's path.
                // Parent "/" and folder "Bar" give "/Bar/", and a URL inside it also gets "/Bar/".
                bookmarkItem.Path = bookmarkItem.Path + bookmarkItem.Name + "/";
                if (includeSelf)
                {
                    Logger.GetRoot().Debug(bookmarkItem.Path);
                }
            }
            else if (includeSelf)
            {
                Logger.GetRoot().Debug(FileUtil.CombinePath(bookmarkItem.Path, bookmarkItem.Name));
            }

            if (this.children != null)
            {
                var list = new List<BookmarkItem>();
                bookmarkItem.Children = new List<BookmarkItem>();
                // Position is the child's index among its siblings, starting at 0.
                int index = 0;
                foreach (ChromeBookmarkItem child in this.children)
                {
                    if (includeSelf)
                    {
                        list = child.ToSyncBookmarks(bookmarkItem.ID, bookmarkItem.Name, bookmarkItem.Path, index, isObnovikFav, true);
                    }
                    else
                    {
                        list = child.ToSyncBookmarks(bookmarkItem.ID, bookmarkItem.Name, "/", index, isObnovikFav, true);
                    }
                    foreach (var bi in list)
                    {
                        // Deeper descendants go into the flat result but are linked only to their
                        // own parents.
                        if (bi.ParentID == bookmarkItem.ID)
                        {
                            bi.Parent = bookmarkItem;
                            bookmarkItem.Children.Add(bi);
                        }
                        ret.Add(bi);
                    }
                    index++;
                }
            }

            return ret;
        }

        /// <summary>
        /// Rebuilds children from a flat list by matching each item's ParentID to this node's id
        /// string, recursing into folders. A null or empty list, or a URL node, returns with
        /// children unchanged; otherwise existing children are replaced.
        /// </summary>
        public void GetChildrenByParentID(List<BookmarkItem> source)
        {
            if (source == null || source.Count == 0 || this.type == "url") {
                return;
            }
            this.children = new List<ChromeBookmarkItem>();

            foreach (var bookmarkItem in source) {
                // Doing marks an item whose branch is being built. It is skipped if met again
                // lower down and is cleared once its branch is done.
                if (bookmarkItem.Doing) {
                    continue;
                }

                if (bookmarkItem.ParentID.ToString() == this.id) {
                    bookmarkItem.Doing = true;
                    var child = bookmarkItem.ToChromeBookmarkItem();

                    if (bookmarkItem.IsFolder) {
                        child.GetChildrenByParentID(source);
                    }

                    this.children.Add(child);
                    bookmarkItem.Doing = false;
                }
            }
        }

        public void GetChildrenFrom(List<BookmarkItem> source)
        {
            GetChildrenFrom(source, this.name);
        }

        /// <summary>
        /// Matches by path rather than id. A folder belongs here when its Path equals parentPath
        /// joined with its name, and a URL when its Path equals parentPath. Doing stays set after
        /// an item is attached, so a later call over the same list skips it.
        /// </summary>
        public void GetChildrenFrom(List<BookmarkItem> source, String parentPath)
        {
            if (source == null || source.Count == 0 || this.type == "url") {
                return;
            }
            this.children = new List<ChromeBookmarkItem>();

            foreach (var bookmarkItem in source) {
                if (bookmarkItem.Doing) {
                    continue;
                }

                String tmpPath = null;
                if (bookmarkItem.IsFolder) {
                    tmpPath = FileUtil.CombinePath(parentPath, bookmarkItem.Name);
                }
                else {
                    tmpPath = parentPath;
                }

                if (FileUtil.ComparePath(bookmarkItem.Path, tmpPath)) {
                    bookmarkItem.Doing = true;
                    var child = bookmarkItem.ToChromeBookmarkItem();

                    if (bookmarkItem.IsFolder) {
                        Logger.GetRoot().Debug("获取子目录：" + bookmarkItem.Path);
                    }
                    else {
                        Logger.GetRoot().Debug("获取子书签：" + FileUtil.CombinePath(bookmarkItem.Path, bookmarkItem.Name));
                    }

                    if (bookmarkItem.IsFolder) {
                        child.GetChildrenFrom(source, bookmarkItem.Path);
                    }

                    this.children.Add(child);
                }
            }

        }
        

        
        /// <summary>
        /// Reads a directory written by ConvetToFiles. Files whose path ends in "url" are loaded as
        /// URLs, then each subdirectory is loaded as a folder from its properties.ini and read
        /// recursively. Files and folders share one position key space, and a taken position is
        /// bumped upward until free, so two entries at 2 become 2 and 3. Children come out in key
        /// order, and a missing directory makes GetFiles throw.
        /// </summary>
        public void GetChildrenFrom(String sourcePath)
        {
            String[] files;

            files = System.IO.Directory.GetFiles(sourcePath);

            SortedList<int, ChromeBookmarkItem> sortedList = new SortedList<int, ChromeBookmarkItem>();
            foreach (var subfilepath in files) {
                if (subfilepath.Substring(subfilepath.Length - "url".Length) != "url") {
                    continue;
                }
                var di = GetFromFile(subfilepath);
                while (sortedList.ContainsKey(di._Postion)) {
                    di._Postion++;
                }
                sortedList.Add(di._Postion, di);
            }
            foreach (var subdir in System.IO.Directory.GetDirectories(sourcePath)) {
                var di = GetFromFile(FileUtil.CombinePath(subdir, FOLDER_PROPERTY_FILE));
                while (sortedList.ContainsKey(di._Postion)) {
                    di._Postion++;
                }
                sortedList.Add(di._Postion, di);
                di.GetChildrenFrom(subdir);
            }
            this.children = sortedList.Values;
            if (this.children == null && this.type == TYPE_FOLDER) {
                this.children = new List<ChromeBookmarkItem>();
            }
        }

        static private ChromeBookmarkItem GetFromFile(String file)
        {
            var ret = new ChromeBookmarkItem();
            // Without the file, a folder is built from the directory's name, with id "0", position
            // 0, and date_added set to now in Chrome's microsecond units (file time / 10).
            if (!File.Exists(file)) {
                ret.id = "0";
                ret.name = new FileInfo(file).Directory.Name;
                ret.type = TYPE_FOLDER;
                ret.date_added = (DateTime.Now.ToFileTime() / 10).ToString();
            }
            else {
                var ihUrl = new IniHelper(file);
                ret.id = ihUrl.Read(ChromeBookmarkItem.SECTION_PROPERTY, ChromeBookmarkItem.PROPERTY_ID);
                ret.name = ihUrl.Read(ChromeBookmarkItem.SECTION_PROPERTY, ChromeBookmarkItem.PROPERTY_NAME);
                ret.type = ihUrl.Read(ChromeBookmarkItem.SECTION_PROPERTY, ChromeBookmarkItem.PROPERTY_TYPE);
                if (ret.type == TYPE_URL) {
                    ret.url = ihUrl.Read(ChromeBookmarkItem.SECTION_PROPERTY, ChromeBookmarkItem.PROPERTY_URL);
                }
                // A non-numeric position makes int.Parse throw. An empty date_modified becomes
                // null, so SaveFile leaves it out.
                ret._Postion = int.Parse(ihUrl.Read(ChromeBookmarkItem.SECTION_PROPERTY, ChromeBookmarkItem.PROPERTY_POSITION));
                ret.date_added = ihUrl.Read(ChromeBookmarkItem.SECTION_PROPERTY, ChromeBookmarkItem.PROPERTY_DATE_ADDED);
                ret.date_modified = ihUrl.Read(ChromeBookmarkItem.SECTION_PROPERTY, ChromeBookmarkItem.PROPERTY_DATE_MODIFIED);
                if (ret.date_modified == "") ret.date_modified = null;
            }

            return ret;
        }

        /// <summary>
        /// Creates rootPath when it is missing and returns how many nodes were written.
        /// </summary>
        public int ConvetToFiles(string rootPath)
        {
            if (!System.IO.Directory.Exists(rootPath)) {
                System.IO.Directory.CreateDirectory(rootPath);
            }
            return ConvetToFiles(rootPath, 0);
        }

        /// <summary>
        /// Each node counts 1 plus its children's counts, so a folder with two URLs gives 3. If
        /// writing a node fails, the error is logged and the node counts 0, with none of its
        /// children written. Folder names go through CombineChildPath; URL names lose invalid
        /// file-name characters and get ".url".
        /// </summary>
        private int ConvetToFiles(String parentPath, int position)
        {
            int ret = 1;
            String file = null;
            try {
                if (this.type == TYPE_FOLDER) {
                    String newParentPath = CombineChildPath(parentPath, this.name);
                    System.IO.Directory.CreateDirectory(newParentPath);
                    file = FileUtil.CombinePath(newParentPath, FOLDER_PROPERTY_FILE);
                }
                else {
                    file = FileUtil.CombinePath(parentPath, FileUtil.RemoveInvalidFileNameChars(this.name) + ".url");
                }
                ChromeBookmarkItem.SaveFile(file, this, position);
            }
            catch (Exception e) {
                if (this.type == TYPE_FOLDER) {
                    Logger.GetRoot().Error("创建文件夹出错：" + FileUtil.CombinePath(parentPath, this.name), e);
                }
                else {
                    Logger.GetRoot().Error("创建文件出错：" + file, e);
                }
                return 0;
            }

            if (this.children != null) {
                var i = 0;
                foreach (ChromeBookmarkItem child in this.children) {
                    // Children are written into this folder's directory with positions 0, 1, 2 in
                    // list order.
                    ret += child.ConvetToFiles(FileUtil.CombinePath(parentPath, this.name), i++);
                }
            }

            return ret;
        }

        /// <summary>
        /// Resolves both paths and throws IOException when the joined path is neither parentPath
        /// nor inside it, for example a name of ".." that resolves to the parent's parent. Trailing
        /// separators are trimmed and case is ignored. ConvetToFiles catches the exception and
        /// skips that folder.
        /// </summary>
        private static String CombineChildPath(String parentPath, String name)
        {
            String combined = FileUtil.CombinePath(parentPath, name);
            String fullParent = Path.GetFullPath(parentPath).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            String fullCombined = Path.GetFullPath(combined).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!String.Equals(fullCombined, fullParent, StringComparison.OrdinalIgnoreCase)
                && !fullCombined.StartsWith(fullParent + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase)) {
                throw new IOException("Folder name points outside its parent directory: " + name);
            }
            return combined;
        }

        public static void SaveFile(String file, ChromeBookmarkItem item)
        {
            SaveFile(file, item, 0);
        }

		/// <summary>
		/// Replaces any existing file with one [property] INI section of CRLF lines in the order
		/// id, name, type, position, url, date_added, date_modified. url and date_modified are left
		/// out when null, and values are written verbatim in Encoding.Default. GetFromFile reads
		/// this format back.
		/// </summary>
		public static void SaveFile(String file, ChromeBookmarkItem item, int postion) {
			if (File.Exists(file)) {
				File.Delete(file);
            }

			StringBuilder sb = new StringBuilder();
			sb.Append("[").Append(SECTION_PROPERTY).Append("]\r\n");
			sb.Append(PROPERTY_ID).Append("=").Append(item.id).Append("\r\n");
			sb.Append(PROPERTY_NAME).Append("=").Append(item.name).Append("\r\n");
			sb.Append(PROPERTY_TYPE).Append("=").Append(item.type).Append("\r\n");
			sb.Append(PROPERTY_POSITION).Append("=").Append(postion).Append("\r\n");
			if (item.url != null) {
				sb.Append(PROPERTY_URL).Append("=").Append(item.url).Append("\r\n");
			}
			sb.Append(PROPERTY_DATE_ADDED).Append("=").Append(item.date_added).Append("\r\n");
			if (item.date_modified != null) {
				sb.Append(PROPERTY_DATE_MODIFIED).Append("=").Append(item.date_modified).Append("\r\n");
			}

			File.WriteAllText(file, sb.ToString(), Encoding.Default);
		}

        /// <summary>
        /// Renumbers depth-first in pre-order, starting at maxID + 1 and leaving maxID at the last
        /// id given. maxID 10 and a folder with two children give 11, 12 and 13, ending at 13.
        /// </summary>
        public void ResetID(ref int maxID)
        {
            maxID++;
            this.id = maxID.ToString();

            if (this.children != null) {
                foreach (ChromeBookmarkItem child in this.children) {
                    child.ResetID(ref maxID);
                }
            }
        }
    }

}
