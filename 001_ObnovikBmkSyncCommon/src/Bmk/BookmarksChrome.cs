/*
 * Reads Chrome's bookmarks into this bookmark set and writes edited items back to Chrome, keeping
 * the Obnovik favorites folder apart from the rest. ReadFromBrowser loads every Chrome item
 * through BookmarksDAOChrome and sends items inside that folder to ObnovikBookmarks and the rest
 * to Items. When FixBookmarks reports fixed items, it rewrites the folder's contents in a
 * transaction, then calls CompareBackup. WriteToBrowser opens a transaction, applies the deletions
 * at the end of Items and then the updates before them, rebuilds Chrome's tree from the DAO's item
 * list, renumbers ids and commits. The filename constructor renames a loaded set's two root
 * folders to Chrome's current root names and rewrites paths to match.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    public class BookmarksChrome : Bookmarks
    {
        public BookmarksChrome()
        {
            LastBookmarkFileName = "chrome.bmk";
            Items.Source = "chrome";
        }

        /// <summary>
        /// After the base load, items with a non-empty Type are roots: a "bookmark_bar" item takes
        /// Chrome's current bar name, and any other typed item takes the current "other" name. If a
        /// root already has its current name, the constructor returns at once and leaves all paths
        /// as they are. Paths are rewritten only when both roots were renamed.
        /// </summary>
        public BookmarksChrome(String filename)
            : base(filename)
        {
            LastBookmarkFileName = "chrome.bmk";
            String originalName = null;
            String name = null;
            String originalName2 = null;
            String name2 = null;
            BookmarksDAOChrome bookmarksDAOChrome = new BookmarksDAOChrome();
            foreach (var di in Items.List) {

                if (!String.IsNullOrEmpty(di.Type)) {
                    if (di.Type == "bookmark_bar") {
                        // 在BookmarksBackup中单独已经解析为当前名称
                        if (bookmarksDAOChrome.ChromeBookmarks.roots.bookmark_bar.name == di.Name) {
                            return;
                        }
                        originalName = di.Name;
                        name = bookmarksDAOChrome.ChromeBookmarks.roots.bookmark_bar.name;
                        di.Name = name;
                    }
                    else {
                        // 在BookmarksBackup中单独已经解析为当前名称
                        if (bookmarksDAOChrome.ChromeBookmarks.roots.other.name == di.Name) {
                            return;
                        }
                        originalName2 = di.Name;
                        name2 = bookmarksDAOChrome.ChromeBookmarks.roots.other.name;
                        di.Name = name2;
                    }
                }
                if (name != null && name2 != null) {
                    break;
                }
            }
            if (name != null && name2 != null) {
                // 在已经解析的BookmarksBackup中，修正路径
                originalName += "/";
                name += "/";
                originalName2 += "/";
                name2 += "/";

                foreach (var di in Items.List) {
                    // The old root prefix must start at index 0 or 1, so paths with or without a
                    // leading slash both match. Example: old "Bar/", new "Top/" and Path
                    // "/Bar/news/" give index 1, so the path becomes "/" + "Top/" + "news/" =
                    // "/Top/news/". IndexOf finds only the first occurrence.
                    var index = di.Path.IndexOf(originalName);
                    if (index == 0 || index == 1) {
                        di.Path = "/" + name + di.Path.Substring(index + originalName.Length);
                    }
                    else {
                        index = di.Path.IndexOf(originalName2);
                        if (index == 0 || index == 1) {
                            di.Path = "/" + name2 + di.Path.Substring(index + originalName2.Length);
                        }
                    }
                }
            }
        }

        private BookmarksBackupDAO _BookmarksBackupDAO = null;
        /// <summary>
        /// Created lazily as the Chrome backup DAO; assigning null makes the next read create a
        /// fresh one.
        /// </summary>
        public override BookmarksBackupDAO BookmarksBackupDAO {
            get {
                if (_BookmarksBackupDAO == null) {
                    _BookmarksBackupDAO = new BookmarksBackupDAOChrome();
                }
                return _BookmarksBackupDAO;
            }
            set { _BookmarksBackupDAO = value; }
        }

        public override bool EnableSync {
            get {
                return CommonDefine.EnableSyncChrome4Virus;
            }
        }

        /// <summary>
        /// A negative stored value means the maximum is not yet computed. The getter then scans
        /// Items and stores the highest ID, so -1 with IDs 3, 7 and 5 becomes 7. With an empty list
        /// the value stays negative and the scan repeats on the next read.
        /// </summary>
        public override int MaxID {
            get {
                if (base.MaxID < 0) {
                    foreach (BookmarkItem di in Items.List) {
                        if (base.MaxID < di.ID) {
                            base.MaxID = di.ID;
                        }
                    }
                }
                return base.MaxID;
            }
            set {
                base.MaxID = value;
            }
        }

        public override void ReadFromBrowser()
        {
            // Each call takes a new revision number from ProgramData before anything is read.
            HeadInfo.Revision = ProgramData.GetNewChromeBmkRevision();
            Items.Source = "chrome";

            InitObnovikBookmarks();

            BookmarksDAOChrome bookmarksDAO = new BookmarksDAOChrome();
            List<BookmarkItem> bookmarkItems = bookmarksDAO.GetBookmarkItems();

            int originalObnovikFavID = 0;
            // IsObnovikFav 1 marks items inside the Obnovik folder, and 2 marks the folder itself.
            // Only the folder's ID is kept, and the folder joins neither list.
            foreach (BookmarkItem bookmarkItem in bookmarkItems) {
                if (bookmarkItem.IsObnovikFav == 1) {
                    ObnovikBookmarks.Items.List.Add(bookmarkItem);
                }
                else if (bookmarkItem.IsObnovikFav == 2) {
                    originalObnovikFavID = bookmarkItem.ID;
                    bookmarkItem.Name = null;
                    bookmarkItem.Parent = null;
                    bookmarkItem.Path = bookmarkItem.GetPath();
                }
                else {
                    Items.List.Add(bookmarkItem);
                }
            }
            // Direct children of the folder get ParentID 0, which makes them top-level items of
            // ObnovikBookmarks. Paths are recomputed after this re-parenting.
            foreach (BookmarkItem bookmarkItem in ObnovikBookmarks.Items.List) {
                if (bookmarkItem.ParentID == originalObnovikFavID) {
                    bookmarkItem.ParentID = 0;
                }
                bookmarkItem.Path = bookmarkItem.GetPath();
            }

            if (ObnovikBookmarks.Items.List.Count > 0) {
                Logger.GetRoot().Info("正在修正" + Items.Source + "的E本收藏......");
                ObnovikBookmarks.FixBookmarks();
                Logger.GetRoot().Info(Items.Source + "的E本收藏修正完成。[" + ObnovikBookmarks.FixedBookmarks.Count + "]");
                if (ObnovikBookmarks.FixedBookmarks != null && ObnovikBookmarks.FixedBookmarks.Count > 0) {
                    Logger.GetRoot().Info("正在更新" + Items.Source + "的E本收藏的修正......");
                    try {
                        bookmarksDAO.BeginTransaction();
                        ChromeBookmarkItem originalParant = bookmarksDAO.GetChromeBookmarkItem(originalObnovikFavID.ToString());
                        // The folder's id is "0" only while its children are rebuilt, so
                        // GetChildrenByParentID matches the items re-parented to 0 above. The real
                        // id is restored before the commit so Chrome's data keeps it.
                        originalParant.id = "0";
                        originalParant.GetChildrenByParentID(ObnovikBookmarks.Items.List);
                        originalParant.id = originalObnovikFavID.ToString();
                        bookmarksDAO.Commit();
                        // OriginalName is cleared only after a successful commit.
                        foreach (BookmarkItem bookmarkItem in ObnovikBookmarks.FixedBookmarks.Values) {
                            bookmarkItem.OriginalName = null;
                        }
                        Logger.GetRoot().Info(Items.Source + "的E本收藏修正更新完成。");
                    }
                    catch (Exception e) {
                        bookmarksDAO.Rollback();
                        Logger.GetRoot().Error("更新" + Items.Source + "的E本收藏的修正的时候出现错误。", e);
                    }
                }
            }
            CompareBackup();
        }

        public override void WriteToBrowser()
        {
            if (!CommonDefine.IsSyncChrome) {
                return;
            }

            // Collects folders renamed below, keyed by ID. A duplicate ID makes Hashtable.Add
            // throw, which rolls back the whole write.
            Hashtable pathChangedBookmarks = new Hashtable();

            BookmarksDAOChrome bookmarksDAO = null;
            try {
                bookmarksDAO = new BookmarksDAOChrome();
                bookmarksDAO.BeginTransaction();

                BookmarkItem obnovikFavorites = bookmarksDAO.GetObnovikFavorites();
                // If the Obnovik folder is missing, it is created and MaxID is set to its ID.
                if (obnovikFavorites == null) {
                    obnovikFavorites = bookmarksDAO.CreateObnovikFavorites();
                    Logger.GetRoot().Info(String.Format("新增了Chrome的E本收藏夹[ID={0}, Name={1}].", obnovikFavorites.ID, obnovikFavorites.Name));
                    MaxID = obnovikFavorites.ID;
                }
                String obnovikFavPath = obnovikFavorites.Path;

                int position = -1;

                ChromeBookmarkItem obnovikBookmarks = null;
                bool isOnlyUpdateObnovikFav = false;
                // For a set whose Source is "obnovik", only the folder's contents are written. The
                // DAO's item list is replaced by the folder's descendants, with its direct
                // children at path "/", and folder renames are skipped.
                if (Items.Source == "obnovik") {
                    obnovikBookmarks = bookmarksDAO.GetChromeBookmarkItem(obnovikFavorites.ID.ToString());
                    isOnlyUpdateObnovikFav = true;
                    bookmarksDAO.SetBookmarks(obnovikBookmarks.ToSyncBookmarksExcludeSelf());
                }

                // Deletions are expected at the tail of Items. This loop walks backwards and stops
                // at the first item not marked DELETE, which leaves position at the last other
                // item, or -1 if every item is a deletion.
                position = Items.List.Count - 1;

                for (; position >= 0; position--) {
                    BookmarkItem bookmarkItem = Items.List[position];

                    if (bookmarkItem.EditType != EditType.DELETE) {
                        break;
                    }

                    // In a full write, a folder whose path equals the Obnovik folder's path is
                    // renamed with RenamePath before it is handled.
                    if (!isOnlyUpdateObnovikFav && bookmarkItem.IsFolder && FileUtil.ComparePath(bookmarkItem.Path, obnovikFavPath)) {
                        BookmarkSyncUtil.RenamePath(bookmarkItem);
                    }

                    switch (bookmarkItem.EditType) {
                        case EditType.DELETE:
                            try {
                                // A failure on one item is logged and the loop moves on. A
                                // deletion is logged only when DeleteBookmark returns a positive
                                // count.
                                if (bookmarksDAO.DeleteBookmark(bookmarkItem) > 0) {
                                    if (!bookmarkItem.IsFolder) {
                                        Logger.GetRoot().Info("删除了Chrome书签[" + FileUtil.CombinePath(bookmarkItem.Path, bookmarkItem.Name) + "].");
                                    }
                                    else {
                                        Logger.GetRoot().Info("删除了Chrome目录[" + bookmarkItem.Path + "].");
                                    }
                                }
                            }
                            catch (Exception e) {
                                if (!bookmarkItem.IsFolder) {
                                    Logger.GetRoot().Error("删除Chrome书签出错：" + FileUtil.CombinePath(bookmarkItem.Path, bookmarkItem.Name), e);
                                }
                                else {
                                    Logger.GetRoot().Error("删除Chrome目录出错：" + bookmarkItem.Path, e);
                                }
                            }
                            break;
                    }
                }

                // Items 0 through position are checked for UPDATE and UPDATE4DELETE, and other
                // edit types are left alone. A failing update is logged without stopping the loop.
                for (int index = 0; index <= position; index++) {
                    BookmarkItem bookmarkItem = Items.List[index];

                    if (!isOnlyUpdateObnovikFav && bookmarkItem.IsFolder && FileUtil.ComparePath(bookmarkItem.Path, obnovikFavPath)) {
                        // Recorded so the backup's paths can be updated after a successful commit.
                        pathChangedBookmarks.Add(bookmarkItem.ID, bookmarkItem);
                        BookmarkSyncUtil.RenamePath(bookmarkItem);
                    }

                    switch (bookmarkItem.EditType) {
                        case EditType.UPDATE:
                        case EditType.UPDATE4DELETE:
                            try {
                                bookmarksDAO.UpdateBookmark(bookmarkItem);
                                if (!bookmarkItem.IsFolder) {
                                    Logger.GetRoot().Info("更新了Chrome书签[" + FileUtil.CombinePath(bookmarkItem.Path, bookmarkItem.Name) + "].");
                                }
                                else {
                                    Logger.GetRoot().Info("更新了Chrome目录[" + bookmarkItem.Path + "].");
                                }
                            }
                            catch (Exception e) {
                                if (!bookmarkItem.IsFolder) {
                                    Logger.GetRoot().Error("更新Chrome书签出错：" + FileUtil.CombinePath(bookmarkItem.Path, bookmarkItem.Name), e);
                                }
                                else {
                                    Logger.GetRoot().Error("更新Chrome目录出错：" + bookmarkItem.Path, e);
                                }
                            }
                            break;
                    }
                }

                // Chrome's tree is rebuilt from the DAO's item list after the edits. In the
                // partial case only the Obnovik folder's children are rebuilt, from root path "/";
                // otherwise both roots are rebuilt by path.
                if (isOnlyUpdateObnovikFav) {
                    obnovikBookmarks.GetChildrenFrom(bookmarksDAO.GetBookmarkItems(), "/");
                }
                else {
                    bookmarksDAO.ChromeBookmarks.roots.GetChildrenFrom(bookmarksDAO.GetBookmarkItems());
                }

                bookmarksDAO.ResetAllBookmarkID();

                bookmarksDAO.Commit();
            }
            catch (Exception e) {
                if (bookmarksDAO != null) {
                    bookmarksDAO.Rollback();
                }

                throw e;
            }
            finally {
                bookmarksDAO = null;
            }

            UpdateBackupBookmarkPath(pathChangedBookmarks);
        }

    }
}
