/*
 * Holds Chrome's bookmark JSON file in memory as a ChromeBookmarks tree and offers lookup, insert,
 * update and delete over a flattened BookmarkItem list built from that tree. The constructor reads
 * the file, or creates a new one that holds an "E本收藏" folder. It then merges duplicate "E本收藏"
 * folders under the bookmark bar into the first one. Insert changes both the tree and the cached
 * list. Update and delete change the tree only outside a transaction. Unless BeginTransaction was
 * called, each change writes the file at once. Each write renumbers IDs when a renumbering is
 * pending and drops the cache, so the next GetBookmarkItems rebuilds the list from the tree.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using Obnovik.BmkSync.Util;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Obnovik.BmkSync.Common.Bmk
{
    public class BookmarksDAOChrome
    {
        /// <summary>
        /// The whole deserialized file; every lookup and every write goes through this object.
        /// </summary>
        private ChromeBookmarks _ChromeBookmarks = null;
        /// <summary>
        /// Cached flattened list; null means GetBookmarkItems must rebuild it from the tree.
        /// WriteBookmarks and Rollback reset it to null.
        /// </summary>
        private List<BookmarkItem> _BookmarkItems = null;
        /// <summary>
        /// First "E本收藏" folder node under the bookmark bar. Its id is passed to ToSyncBookmarks
        /// when the list is flattened.
        /// </summary>
        private ChromeBookmarkItem _ObnovikFav = null;
        /// <summary>
        /// While true, Insert, Update, Delete and UpdateChromeBookmark skip writing the file and
        /// leave that to Commit.
        /// </summary>
        private bool _IsTransaction = false;
        /// <summary>
        /// Set by InsertBookmarkItem. WriteBookmarks clears it and renumbers all IDs before
        /// serializing.
        /// </summary>
        private bool _NeedResetID = false;

        /// <summary>
        /// Can throw, because ReadBookmarkItems throws when neither the bookmark file nor the
        /// Chrome program file exists.
        /// </summary>
        public BookmarksDAOChrome()
        {
            this.ReadBookmarkItems();

            List<ChromeBookmarkItem> _ObnovikFavs = GetObnovikChromeBookmarkItems();
            // Merging happens only when more than one folder exists. For example, with three
            // folders, the children of the second and third are appended to the first, and those
            // two folders are removed from the bookmark bar.
            if (_ObnovikFavs.Count > 0)
            {
                _ObnovikFav = _ObnovikFavs[0];
                if (_ObnovikFavs.Count > 1)
                {
                    for (int i = 1; i < _ObnovikFavs.Count; i++)
                    {
                        foreach (ChromeBookmarkItem _ChromeBookmarkItem in _ObnovikFavs[i].children)
                        {
                            _ObnovikFav.children.Add(_ChromeBookmarkItem);
                        }
                        this.ChromeBookmarks.roots.bookmark_bar.children.Remove(_ObnovikFavs[i]);
                    }
                    // After the merge the whole tree is renumbered and written at once.
                    // _NeedResetID is not involved here, so the write does not renumber a second
                    // time.
                    this.ResetAllBookmarkID();
                    this.WriteBookmarks();
                }
            }
        }

        public ChromeBookmarks ChromeBookmarks
        {
            get { return _ChromeBookmarks; }
            set { _ChromeBookmarks = value; }
        }

        #region 事务处理
        #region 开始事务
        /// <summary>
        /// 开始事务处理。
        /// </summary>
        public virtual void BeginTransaction()
        {
            // Only raises the flag; no copy of the tree is taken. Rollback relies on the file
            // still holding the state from before the transaction.
            _IsTransaction = true;
        }
        #endregion
        #region 提交事务
        /// <summary>
        /// 提交事务。
        /// </summary>
        public virtual void Commit()
        {
            // Writes the tree, including any pending renumbering. If the write throws, the flag
            // stays set.
            this.WriteBookmarks();
            _IsTransaction = false;
        }
        #endregion
        #region 回滚事务
        /// <summary>
        /// 回滚事务。
        /// </summary>
        public virtual void Rollback()
        {
            // Nothing reached disk since BeginTransaction, so the file is read again and the
            // changes made to the in-memory tree and cache are dropped.
            _IsTransaction = false;
            // Cleared so that the renumbering requested by an insert that was rolled back is not
            // applied to the tree that is read again.
            _NeedResetID = false;
            _BookmarkItems = null;
            this.ReadBookmarkItems();
            List<ChromeBookmarkItem> _ObnovikFavs = GetObnovikChromeBookmarkItems();
            // _ObnovikFav must point into the newly read tree, because the old node belonged to
            // the tree that was just discarded.
            _ObnovikFav = _ObnovikFavs.Count > 0 ? _ObnovikFavs[0] : null;
        }
        #endregion
        #endregion

        #region 读取书签文件
        /// <summary>
        /// Fills ChromeBookmarks either from the file or, when the file is missing but Chrome is
        /// installed, from a default tree that is written out at once. It never touches
        /// _BookmarkItems.
        /// </summary>
        private void ReadBookmarkItems()
        {
            string bookmarkFile = CommonDefine.GetChromeBookmarkFilePath();
            ChromeBookmarkItem bookmarkItem = null;
            if (!File.Exists(bookmarkFile))
            {
                if (!File.Exists(CommonDefine.GetChromeProgramFilePath()))
                {
                    CommonDefine.IsSyncChrome = false;
                    // Before throwing, IsSyncChrome is switched off so that other code sees Chrome
                    // sync as disabled.
                    throw new Exception("Chrome未安装，不进行Chrome书签同步。");
                }
                else if (!CommonDefine.IsSyncChrome)
                {
                    CommonDefine.IsSyncChrome = true;
                }
                //创建初始数据
                this.ChromeBookmarks = new ChromeBookmarks();
                // A fixed checksum string is stored with the initial tree; it is not computed from
                // the content here.
                this.ChromeBookmarks.checksum = "d2baaea40086d72a035f1e32c23738d0";
                this.ChromeBookmarks.roots = new ChromeBookmarkRoots();
                //bookmark_bar
                this.ChromeBookmarks.roots.bookmark_bar = new ChromeBookmarkItem();
                // The default tree uses fixed IDs: bookmark_bar 1, "E本收藏" 2, other 3 and synced 4.
                this.ChromeBookmarks.roots.bookmark_bar.id = "1";
                this.ChromeBookmarks.roots.bookmark_bar.name = "bookmark_bar";
                this.ChromeBookmarks.roots.bookmark_bar.type = "folder";
                // ToFileTime counts 100-nanosecond ticks since the Windows file-time epoch, so
                // dividing by 10 gives microseconds.
                this.ChromeBookmarks.roots.bookmark_bar.date_added = (DateTime.Now.ToFileTime() / 10).ToString();
                this.ChromeBookmarks.roots.bookmark_bar.children = new List<ChromeBookmarkItem>();
                //E本收藏  
                bookmarkItem = new ChromeBookmarkItem();
                bookmarkItem.id = "2";
                bookmarkItem.name = "E本收藏";
                bookmarkItem.type = "folder";
                bookmarkItem.date_added = (DateTime.Now.ToFileTime() / 10).ToString();
                bookmarkItem.children = new List<ChromeBookmarkItem>();
                this.ChromeBookmarks.roots.bookmark_bar.children.Add(bookmarkItem);

                //other
                this.ChromeBookmarks.roots.other = new ChromeBookmarkItem();
                this.ChromeBookmarks.roots.other.id = "3";
                this.ChromeBookmarks.roots.other.name = "other";
                this.ChromeBookmarks.roots.other.type = "folder";
                this.ChromeBookmarks.roots.other.date_added = (DateTime.Now.ToFileTime() / 10).ToString();
                this.ChromeBookmarks.roots.other.children = new List<ChromeBookmarkItem>();
                //synced
                this.ChromeBookmarks.roots.synced = new ChromeBookmarkItem();
                this.ChromeBookmarks.roots.synced.id = "4";
                this.ChromeBookmarks.roots.synced.name = "synced";
                this.ChromeBookmarks.roots.synced.type = "folder";
                this.ChromeBookmarks.roots.synced.date_added = (DateTime.Now.ToFileTime() / 10).ToString();
                this.ChromeBookmarks.roots.synced.children = new List<ChromeBookmarkItem>();

                //version
                this.ChromeBookmarks.version = ChromeBookmarks.DEFAULT_VERSION;

                // Writes the default tree so the file exists from now on. No renumbering happens
                // here, because _NeedResetID is false on every path that reaches this point.
                WriteBookmarks();
                return;
            }
            string bookmarkInfo = File.ReadAllText(bookmarkFile);
            // Parses into a JObject first; content that is not a JSON object makes the cast throw.
            JObject chromeBookmarksObject = (JObject)JsonConvert.DeserializeObject(bookmarkInfo);
            this.ChromeBookmarks = chromeBookmarksObject.ToObject<ChromeBookmarks>();
        }
        #endregion
        /// <summary>
        /// The flattened list is built once and cached; later calls return the same list, including
        /// any changes made through Insert, Update, Delete or SetBookmarks, until the next write,
        /// after which it is built again from the written tree.
        /// </summary>
        public List<BookmarkItem> GetBookmarkItems()
        {
            if (_BookmarkItems == null)
            {
                // Stays -1 when no "E本收藏" folder is known. If the folder's id is not numeric,
                // int.TryParse sets it to 0 instead.
                int obnovikFavID = -1;
                if (_ObnovikFav != null)
                {
                    int.TryParse(_ObnovikFav.id, out obnovikFavID);
                }
                _BookmarkItems = this.ChromeBookmarks.roots.bookmark_bar.ToSyncBookmarks(obnovikFavID);
                // Only the first entry of each flattened list is tagged with the name of its root.
                _BookmarkItems[0].Type = "bookmark_bar";
                if (this.ChromeBookmarks.roots.other != null)
                {
                    // The synced root is left out of this list; only GetMaxID looks at it.
                    List<BookmarkItem> otherBookmarkItems = this.ChromeBookmarks.roots.other.ToSyncBookmarks(obnovikFavID);
                    otherBookmarkItems[0].Type = "other";
                    _BookmarkItems.AddRange(otherBookmarkItems);
                }
            }
            return _BookmarkItems;
        }

        /// <summary>
        /// Searches bookmark_bar first, then other; synced is not searched. Returns null when no
        /// node has the id.
        /// </summary>
        public ChromeBookmarkItem GetChromeBookmarkItem(string id)
        {
            ChromeBookmarkItem _ChromeBookmarkItem = null;
            _ChromeBookmarkItem = GetChromeBookmarkItem(this.ChromeBookmarks.roots.bookmark_bar, id);
            if (_ChromeBookmarkItem == null && this.ChromeBookmarks.roots.other != null)
            {
                _ChromeBookmarkItem = GetChromeBookmarkItem(this.ChromeBookmarks.roots.other, id);
            }
            return _ChromeBookmarkItem;
        }

        /// <summary>
        /// 递归查找节点项。
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        private ChromeBookmarkItem GetChromeBookmarkItem(ChromeBookmarkItem source, string id)
        {
            // Depth-first in pre-order, so the first match wins; the node passed in is checked
            // before its children.
            if (source.id == id)
            {
                return source;
            }
            ChromeBookmarkItem _ChromeBookmarkItem = null;
            if (source.children != null)
            {
                foreach (ChromeBookmarkItem child in source.children)
                {
                    _ChromeBookmarkItem = GetChromeBookmarkItem(child, id);
                    if (_ChromeBookmarkItem != null)
                    {
                        return _ChromeBookmarkItem;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// 最大的节点ID
        /// </summary>
        /// <returns></returns>
        public int GetMaxID()
        {
            int maxID = 0;
            #region 获取书签项
            // Makes sure _BookmarkItems is built, because the field is read directly below.
            GetBookmarkItems();
            List<BookmarkItem> syncListItems = null;
            if (this.ChromeBookmarks.roots.synced != null)
            {
                syncListItems = this.ChromeBookmarks.roots.synced.ToSyncBookmarks();
            }
            // Takes the largest ID over bookmark_bar, other and synced. For example, if the cached
            // list tops out at 57 and synced at 60, the result is 60; if all are empty, it is 0.
            int maxID2 = GetMaxID(_BookmarkItems);
            if (maxID < maxID2)
            {
                maxID = maxID2;
            }
            maxID2 = GetMaxID(syncListItems);
            if (maxID < maxID2)
            {
                maxID = maxID2;
            }
            #endregion
            return maxID;
        }

        private int GetMaxID(List<BookmarkItem> bookmarkItems)
        {
            // Returns 0 for null or empty input. Because the running maximum starts at 0, negative
            // IDs never lower the result below 0.
            if (bookmarkItems == null || bookmarkItems.Count == 0)
            {
                return 0;
            }
            int maxID = 0;
            foreach (BookmarkItem _BookmarkItem in bookmarkItems)
            {
                if (maxID < _BookmarkItem.ID)
                {
                    maxID = _BookmarkItem.ID;
                }
            }
            return maxID;
        }
        /// <summary>
        /// 判断指定的ID是否存。
        /// </summary>
        /// <param name="name">名称</param> 
        public bool ExistBookmark(string name)
        {
            return ExistBookmark(name, true);
        }

        public bool ExistBookmark(string name, bool isFolder)
        {
            // The parent is always the bookmark bar; int.Parse throws if its id is not numeric.
            return ExistBookmark(int.Parse(this.ChromeBookmarks.roots.bookmark_bar.id), name, isFolder);
        }
        public bool ExistBookmark(int parentID, string name)
        {
            return ExistBookmark(parentID, name, true);
        }

        public bool ExistBookmark(int parentID, string name, bool isFolder)
        {
            GetBookmarkItems();
            if (_BookmarkItems != null)
            {
                foreach (BookmarkItem _BookmarkItem in _BookmarkItems)
                {
                    // Linear scan with exact, case-sensitive name equality; the parent and the
                    // folder flag must both match as well.
                    if (_BookmarkItem.ParentID == parentID && _BookmarkItem.Name == name && _BookmarkItem.IsFolder == isFolder)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        private int GetBookmarkIndex(string path, string name, bool isFolder)
        {
            // Searches the cached list by path, name and folder flag. Callers treat a negative
            // result as not found.
            return BookmarkSyncUtil.GetBookmarkIndex(_BookmarkItems, path, name, isFolder);
        }

        private List<ChromeBookmarkItem> GetObnovikChromeBookmarkItems()
        {
            List<ChromeBookmarkItem> obnovikFavs = new List<ChromeBookmarkItem>();
            if (this.ChromeBookmarks.roots.bookmark_bar.children != null)
            {
                foreach (ChromeBookmarkItem _ChromeBookmarkItem in this.ChromeBookmarks.roots.bookmark_bar.children)
                {
                    // Only direct children of the bookmark bar qualify, and only when both the
                    // type and the name match exactly, collected in child order.
                    if (_ChromeBookmarkItem.type == "folder" && _ChromeBookmarkItem.name == "E本收藏")
                    {
                        obnovikFavs.Add(_ChromeBookmarkItem);
                    }
                }
            }
            return obnovikFavs;
        }

        #region 得到E本收藏文件夹
        /// <summary>
        /// 得到E本收藏文件夹。
        /// </summary>
        /// <returns></returns>
        public BookmarkItem GetObnovikFavorites()
        {
            // Returns null when the cache is empty or when no item carries the folder marker.
            GetBookmarkItems();
            if (_BookmarkItems == null || _BookmarkItems.Count == 0)
            {
                return null;
            }
            else
            {
                foreach (BookmarkItem item in _BookmarkItems)
                {
                    // The value 2 marks the "E本收藏" folder; CreateObnovikFavorites sets the same
                    // value.
                    if (item.IsObnovikFav == 2)
                    {
                        return item;
                    }
                }
            }
            return null;
        }
        #endregion

        #region 建立E本收藏文件夹
        /// <summary>
        /// 建立E本收藏文件夹。
        /// </summary>
        /// <returns></returns>
        public BookmarkItem CreateObnovikFavorites()
        {
            #region 添加对应的书签
            GetBookmarkItems();
            BookmarkItem bookmarkItem = new BookmarkItem();
            // The new ID is one above every existing ID; for example, a maximum of 57 gives 58.
            bookmarkItem.ID = GetMaxID() + 1;
            bookmarkItem.IsObnovikFav = 2;
            bookmarkItem.IsFolder = true;
            bookmarkItem.Name = "E本收藏";
            bookmarkItem.ParentID = int.Parse(this.ChromeBookmarks.roots.bookmark_bar.id);
            // Places the folder one past the bar's current child count; with 4 children the
            // position is 5.
            bookmarkItem.Position = this.ChromeBookmarks.roots.bookmark_bar.children.Count + 1;
            bookmarkItem.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            bookmarkItem.UpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Outside a transaction this insert writes the file, and that write renumbers IDs, so
            // the ID in the returned object may differ from the one in the file.
            this.InsertBookmarkItem(bookmarkItem);
            if (_ObnovikFav == null)
            {
                // Keeps the tree node of the new folder so that later flattening passes its id to
                // ToSyncBookmarks.
                _ObnovikFav = GetObnovikChromeBookmarkItems()[0];
            }
            #endregion
            return bookmarkItem;
        }
        #endregion
        #region 添加
        public int InsertBookmarkItem(BookmarkItem bookmarkItem)
        {
            GetBookmarkItems();
            #region 添加到CMBookmarkItems中
            ChromeBookmarkItem addItem = bookmarkItem.ToChromeBookmarkItem();
            // The parent is looked up by the numeric ParentID written as a string; if it exists in
            // neither root, nothing is inserted and 0 is returned.
            ChromeBookmarkItem parentItem = GetChromeBookmarkItem(this.ChromeBookmarks.roots.bookmark_bar, "" + bookmarkItem.ParentID);
            if (parentItem == null && this.ChromeBookmarks.roots.other != null)
            {
                parentItem = GetChromeBookmarkItem(this.ChromeBookmarks.roots.other, "" + bookmarkItem.ParentID);
            }
            if (parentItem == null)
            {
                return 0;
            }
            // A parent whose children list is null receives a new list before the child is added.
            if (parentItem.children == null)
            {
                parentItem.children = new List<ChromeBookmarkItem>();
            }
            parentItem.children.Add(addItem);
            #endregion
            #region 添加到书签用的缓存中
            if (_BookmarkItems == null)
            {
                _BookmarkItems = new List<BookmarkItem>();
            }
            // The item is added to the cache as given, with the caller's ID, until the next write
            // drops the cache.
            _BookmarkItems.Add(bookmarkItem);
            #endregion
            // Renumbering is deferred to the next write, which also drops the cache so that it is
            // built again with the file's IDs.
            this._NeedResetID = true;

            // Outside a transaction the write follows at once. Because it drops the cache, the
            // entry just added is rebuilt from the tree with its new ID.
            if (!_IsTransaction)
            {
                this.WriteBookmarks();
            }
            return 1;
        }
        #endregion
        #region 更新

        public int UpdateBookmark(BookmarkItem bookmarkItem)
        {
            GetBookmarkItems();
            // Inside a transaction this only changes the flattened cache, from which the caller
            // rebuilds the tree; outside one the tree node found there is replaced too, so the
            // write below holds the new data.
            int index = this.GetBookmarkIndex(bookmarkItem.Path, bookmarkItem.Name, bookmarkItem.IsFolder);
            if (index < 0)
            {
                // An item that is not found is only appended to the cache; the tree gains nothing
                // even outside a transaction, yet the file is still written.
                _BookmarkItems.Add(bookmarkItem);
            }
            else
            {
                if (!_IsTransaction)
                {
                    ChromeBookmarkItem replaceItem = bookmarkItem.ToChromeBookmarkItem();
                    // The replacement node takes the ID of the cached entry, so that
                    // ReplaceChromeChildItem can find the existing node by id.
                    replaceItem.id = _BookmarkItems[index].ID.ToString();
                    if (!ReplaceChromeChildItem(this.ChromeBookmarks.roots.bookmark_bar, replaceItem) && this.ChromeBookmarks.roots.other != null)
                    {
                        ReplaceChromeChildItem(this.ChromeBookmarks.roots.other, replaceItem);
                    }
                }
                // The cache slot now holds the caller's object.
                _BookmarkItems[index] = bookmarkItem;
            }

            if (!_IsTransaction)
            {
                this.WriteBookmarks();
            }
            return 1;
        }
        #endregion


        #region 删除
        public int DeleteBookmark(BookmarkItem bookmarkItem)
        {
            GetBookmarkItems();
            int effectCount = 0;
            // Like update, inside a transaction this only touches the cached list; outside one the
            // node is also removed from the Chrome tree.
            int index = this.GetBookmarkIndex(bookmarkItem.Path, bookmarkItem.Name, bookmarkItem.IsFolder);
            if (index >= 0)
            {
                // The parent is found in the tree by the cached ParentID, and the child to remove
                // is found by its cached ID.
                ChromeBookmarkItem parentItem = _IsTransaction ? null : GetChromeBookmarkItem("" + _BookmarkItems[index].ParentID);
                if (parentItem != null && parentItem.children != null)
                {
                    parentItem.children.Remove(GetChromeBookmarkItem("" + _BookmarkItems[index].ID));
                }
                // Returns 1 when the item was found and 0 otherwise. Outside a transaction the
                // file is written in both cases.
                _BookmarkItems.RemoveAt(index);
                effectCount++;
            }

            if (!_IsTransaction)
            {
                this.WriteBookmarks();
            }
            return effectCount;
        }
        #endregion

        /// <summary>
        /// Unlike UpdateBookmark, this matches the node by the item's own ID and never edits the
        /// cache; the write that follows outside a transaction drops the cache anyway. Returns 1
        /// when a node was replaced, 0 otherwise.
        /// </summary>
        public int UpdateChromeBookmark(BookmarkItem bookmarkItem)
        {
            GetBookmarkItems();
            ChromeBookmarkItem replaceItem = bookmarkItem.ToChromeBookmarkItem();
            bool result = false;
            // The return value is 0 when no node with the id was found and nothing was replaced.
            result = ReplaceChromeChildItem(this.ChromeBookmarks.roots.bookmark_bar, replaceItem);
            if (!result && this.ChromeBookmarks.roots.other != null)
            {
                result = ReplaceChromeChildItem(this.ChromeBookmarks.roots.other, replaceItem);
            }

            if (!_IsTransaction)
            {
                this.WriteBookmarks();
            }
            return result ? 1 : 0;
        }



        /// <summary>
        /// Depth-first over descendants only, so the root passed in is never compared and cannot
        /// itself be replaced.
        /// </summary>
        private bool ReplaceChromeChildItem(ChromeBookmarkItem root, ChromeBookmarkItem replace)
        {
            if (root.children != null)
            {
                for (int i = 0; i < root.children.Count; i++)
                {
                    ChromeBookmarkItem _ChromeBookmarkItem = root.children[i];
                    if (_ChromeBookmarkItem.id == replace.id)
                    {
                        // The replacement inherits the old node's children, so replacing a folder
                        // keeps its subtree.
                        replace.children = _ChromeBookmarkItem.children;
                        root.children[i] = replace;
                        return true;
                    }
                    bool result = ReplaceChromeChildItem(_ChromeBookmarkItem, replace);
                    if (result)
                    {
                        return result;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Stores the caller's list reference as the cache. GetBookmarkItems returns it until the
        /// next write or Rollback sets the cache back to null.
        /// </summary>
        public void SetBookmarks(List<BookmarkItem> bookmarks)
        {
            _BookmarkItems = bookmarks;
        }

        /// <summary>
        /// The IDs are renumbered before serializing so that the file always holds the new
        /// numbering, and the cache is dropped so that it is built again from the written tree.
        /// Null properties are omitted from the JSON.
        /// </summary>
        private void WriteBookmarks()
        {
            if (_NeedResetID)
            {
                // The flag is cleared before renumbering, so each insert causes at most one
                // renumbering.
                _NeedResetID = false;
                ResetAllBookmarkID();
            }
            //serialize
            JsonSerializerSettings settings = new JsonSerializerSettings();
            settings.NullValueHandling = NullValueHandling.Ignore;
            string bookmarkInfo = JsonConvert.SerializeObject(this.ChromeBookmarks, Formatting.Indented, settings);
            // The full JSON is logged at debug level on every write.
            Logger.GetRoot().Debug("Bookmarks json string:\r\n" + bookmarkInfo);
            string bookmarkFile = CommonDefine.GetChromeBookmarkFilePath();
            // The whole file is overwritten with the text after it passes through
            // StringUtil.Encode4Unicode.
            File.WriteAllText(bookmarkFile, StringUtil.Encode4Unicode(bookmarkInfo));
            // The cache is dropped so that the next read is rebuilt from the tree as just written.
            _BookmarkItems = null;
        }

        public void ResetAllBookmarkID()
        {
            // One counter is passed by ref through bookmark_bar, then other, then synced.
            // Numbering therefore continues across the three roots instead of restarting in each.
            int id = 0;
            this.ChromeBookmarks.roots.bookmark_bar.ResetID(ref id);
            if (this.ChromeBookmarks.roots.other != null)
            {
                this.ChromeBookmarks.roots.other.ResetID(ref id);
            }
            if (this.ChromeBookmarks.roots.synced != null)
            {
                this.ChromeBookmarks.roots.synced.ResetID(ref id);
            }
        }
    }
}
