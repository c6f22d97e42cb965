/*
 * Syncs this browser's bookmarks, reached through a BookmarksDAO360 store, with the program's item
 * list, and keeps a second list, ObnovikBookmarks, for entries inside the dedicated folder.
 * ReadFromBrowser loads every row, moves the dedicated-folder entries into ObnovikBookmarks,
 * writes any name fixes back to the store and then compares the result with the backup.
 * WriteToBrowser and WriteToBrowserFromBackup change the store inside one DAO transaction.
 * ResetBackupBookmarkID renumbers all rows and rewrites the store and both backup stores together.
 * After their transactions these methods set BookmarksDAO to null, so the next access builds a
 * fresh DAO through the lazy getter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    /// <summary>
    /// 360安全浏览器中的书签
    /// </summary>
    public class Bookmarks360 : Bookmarks
    {
        /// <summary>
        /// Built lazily by the BookmarksDAO property; setting the property to null discards it so
        /// the next get creates a new BookmarksDAO360.
        /// </summary>
        private BookmarksDAO _BookmarksDAO = null;
        /// <summary>
        /// Built lazily by the BookmarksBackupDAO property; ResetBackupBookmarkID nulls it after
        /// its transaction.
        /// </summary>
        private BookmarksBackupDAO _BookmarksBackupDAO = null;

        /// <summary>
        /// 360安全浏览器中的书签
        /// </summary>
        public Bookmarks360()
            : base()
        {
            // Only this constructor sets Items.Source; the filename constructor leaves it as the
            // base constructor set it until ReadFromBrowser assigns it.
            this.LastBookmarkFileName = "360se.bmk";
            Items.Source = "360se";
        }

        /// <summary>
        /// 360安全浏览器中的书签
        /// </summary>
        /// <param name="filename">书签文件名</param>
        public Bookmarks360(String filename)
            : base(filename)
        {
            this.LastBookmarkFileName = "360se.bmk";
        }

        /// <summary>
        /// 书签DAO
        /// </summary>
        protected BookmarksDAO BookmarksDAO
        {
            get
            {
                if (this._BookmarksDAO == null)
                {
                    this._BookmarksDAO = new BookmarksDAO360();
                }
                return _BookmarksDAO;
            }
            set { this._BookmarksDAO = value; }
        }

        /// <summary>
        /// 备份书签DAO
        /// </summary>
        public override BookmarksBackupDAO BookmarksBackupDAO
        {
            get
            {
                if (this._BookmarksBackupDAO == null)
                {
                    this._BookmarksBackupDAO = new BookmarksBackupDAO360();
                }
                return this._BookmarksBackupDAO;
            }
            set { this._BookmarksBackupDAO = value; }
        }

        /// <summary>
        /// 是否能被同步程序同步
        /// </summary>
        public override bool EnableSync
        {
            get
            {
                return CommonDefine.EnableSync3604Virus;
            }
        }

        /// <summary>
        /// 从浏览器中读取收藏信息
        /// </summary>
        public override void ReadFromBrowser()
        {
            // A new revision is taken before reading, so the loaded list carries a revision
            // distinct from earlier reads.
            this.HeadInfo.Revision = ProgramData.GetNew360BmkRevision();
            Items.Source = "360se";

            // ObnovikBookmarks must exist before the loop below adds entries to its list.
            this.InitObnovikBookmarks();

            Items.List = this.BookmarksDAO.GetBookmarkItems();

            int obnovikFavID = 0;
            // Walking backwards lets RemoveAt(i) drop entries without shifting the indices still
            // to visit. IsObnovikFav 1 entries move to ObnovikBookmarks; an entry with 2 (the
            // dedicated folder row) is removed and its ID kept in obnovikFavID; entries with 0
            // stay in Items.
            for (int i = Items.List.Count - 1; i >= 0; i--)
            {
                BookmarkItem item = Items.List[i];
                if (item.IsObnovikFav == 1)
                {
                    ObnovikBookmarks.Items.List.Add(item);
                    Items.List.RemoveAt(i);
                }
                else if (item.IsObnovikFav == 2)
                {
                    obnovikFavID = item.ID;
                    item.Name = null;
                    item.Parent = null;
                    item.Path = item.GetPath();
                    Items.List.RemoveAt(i);
                }
            }
            foreach (BookmarkItem item in ObnovikBookmarks.Items.List)
            {
                if (item.ParentID == obnovikFavID)
                {
                    // Direct children of the dedicated folder are re-rooted to 0, so inside
                    // ObnovikBookmarks the folder acts as the root.
                    item.ParentID = 0;
                }
                // Path is recomputed for every dedicated entry after its ParentID may have been
                // changed above.
                item.Path = item.GetPath();
            }

            // 修正专用收藏夹
            if (ObnovikBookmarks.Items.List.Count > 0)
            {
                Logger.GetRoot().Info("正在修正" + Items.Source + "的云书收藏......");
                // FixBookmarks fills FixedBookmarks, and only those entries are written back to
                // the store below.
                ObnovikBookmarks.FixBookmarks();
                Logger.GetRoot().Info(Items.Source + "的云书收藏修正完成。[" + ObnovikBookmarks.FixedBookmarks.Count + "]");
                if (ObnovikBookmarks.FixedBookmarks != null && ObnovikBookmarks.FixedBookmarks.Count > 0)
                {
                    this.BookmarksDAO.BeginTransaction();
                    Logger.GetRoot().Info("正在更新" + Items.Source + "的云书收藏的修正......");
                    try
                    {
                        foreach (BookmarkItem item in ObnovikBookmarks.FixedBookmarks.Values)
                        {
                            // Entries re-rooted to 0 get obnovikFavID back only for the database
                            // write, then 0 is restored so the in-memory list keeps the folder as
                            // root. Example: a child of folder 57 holds ParentID 0, is written
                            // with 57, then reset to 0. The value -1 means no swap took place.
                            int oldParentID = -1;
                            if (item.ParentID == 0)
                            {
                                oldParentID = item.ParentID;
                                item.ParentID = obnovikFavID;
                            }
                            this.BookmarksDAO.UpdateBookmarkItem(item);
                            if (oldParentID != -1)
                            {
                                item.ParentID = oldParentID;
                            }
                            item.OriginalName = null;
                        }
                        this.BookmarksDAO.Commit();
                        Logger.GetRoot().Info(Items.Source + "的云书收藏修正更新完成。");
                    }
                    catch (Exception e)
                    {
                        // A failed write is rolled back and logged but not rethrown, so
                        // CompareBackup still runs on the in-memory lists.
                        this.BookmarksDAO.Rollback();
                        Logger.GetRoot().Error("更新" + Items.Source + "的云书收藏的修正的时候出现错误。", e);
                    }
                    finally
                    {
                        // The DAO is dropped here only when fixes were written; otherwise the same
                        // instance stays for later calls.
                        this.BookmarksDAO = null;
                    }
                }
            }

            // 比较备份
            this.CompareBackup();
        }

        public override void WriteToBrowser()
        {
            // Nothing is written unless syncing to this browser is switched on.
            if (!CommonDefine.IsSync360)
            {
                return;
            }

            // Collects folders that UpdateBookmark renamed to avoid clashing with the dedicated
            // folder's path; passed to UpdateBackupBookmarkPath only after a successful commit.
            List<BookmarkItem> newPathList = new List<BookmarkItem>();
            this.BookmarksDAO.BeginTransaction();
            try
            {
                // The dedicated folder is fetched or created first because both the
                // source-dependent query and the ParentID remapping need its ID.
                BookmarkItem obnovikFav = this.BookmarksDAO.GetObnovikFavorites();
                if (obnovikFav == null)
                {
                    obnovikFav = this.BookmarksDAO.CreateObnovikFavorites();
                }
                List<BookmarkItem> bookmarks;
                // For the "obnovik" source the existing rows are those under the dedicated folder;
                // for other sources they are the rows returned for parent 0.
                if (Items.Source == "obnovik")
                {
                    bookmarks = this.BookmarksDAO.GetSubBookmarkItems(obnovikFav.ID);
                }
                else
                {
                    bookmarks = this.BookmarksDAO.GetSubBookmarkItems(0);
                }

                // Only a trailing run of Delete items is handled here, before the existing rows
                // are filtered to the top level; the loop stops at the first non-Delete item and
                // leaves i at its index. Example: 10 items whose last 3 are Delete process indices
                // 9, 8, 7 and leave i at 6.
                int i = Items.List.Count - 1;
                for ( ; i >= 0; i--)
                {
                    BookmarkItem item = Items.List[i];
                    if (item.EditType != EditType.Delete)
                    {
                        break;
                    }
                    this.UpdateBookmark(item, bookmarks, obnovikFav, newPathList);
                }
                // MaxID is read after the deletes; UpdateBookmark increments it once for each
                // inserted row.
                this.MaxID = this.BookmarksDAO.GetMaxID();
                // Only top-level database entries are kept (for the dedicated source, the direct
                // children of its folder), so name matching happens one level at a time. Deeper
                // levels are matched through oldItem.Children.
                int topParentID = (Items.Source == "obnovik" ? obnovikFav.ID : 0);
                for (int i2 = bookmarks.Count - 1; i2 >= 0; i2--)
                {
                    if (bookmarks[i2].ParentID != topParentID)
                    {
                        bookmarks.RemoveAt(i2);
                    }
                }
                // Items 0 to i are visited, but only top-level ones (ParentID 0) are passed in;
                // UpdateBookmark recurses into Children, so nested items are reached through their
                // folders.
                for (int i3 = 0; i3 <= i; i3++)
                {
                    BookmarkItem item = Items.List[i3];
                    if (item.ParentID == 0)
                    {
                        this.UpdateBookmark(item, bookmarks, obnovikFav, newPathList);
                    }
                }
                this.BookmarksDAO.Commit();
            }
            catch (Exception e)
            {
                // Any failure rolls back the whole write and is rethrown, so the backup paths
                // below are not updated.
                this.BookmarksDAO.Rollback();
                throw e;
            }
            finally
            {
                this.BookmarksDAO = null;
            }
            this.UpdateBackupBookmarkPath(newPathList);
        }

        /// <summary>
        /// Writes one item, and for a folder its whole subtree, by matching it against oldList, the
        /// existing rows at the same level.
        /// </summary>
        private void UpdateBookmark(BookmarkItem item, List<BookmarkItem> oldList, BookmarkItem obnovikFav,
            List<BookmarkItem> newPathList)
        {
            // For sources other than "obnovik", a folder whose path equals the dedicated folder's
            // path is renamed before matching and recorded in newPathList, so it is not merged
            // into that folder.
            if (
                Items.Source != "obnovik"
                && item.IsFolder
                && obnovikFav.Path == item.Path
            )
            {
                BookmarkSyncUtil.RenamePath(item);
                newPathList.Add(item);
            }
            BookmarkItem oldItem = null;
            // path is used only in log messages.
            String path;
            if (item.IsFolder)
            {
                path = item.Path;
            }
            else
            {
                path = FileUtil.CombinePath(item.Path, item.Name);
            }
            switch (item.EditType)
            {
                case EditType.Update:
                case EditType.New:
                case EditType.Original:
                    // The item's own IDs are saved because database IDs are written onto it below;
                    // they are restored after the subtree is handled.
                    int itemID = item.ID;
                    int itemParentID = item.ParentID;
                    // Matching is by name and folder flag within oldList only.
                    oldItem = BookmarkSyncUtil.GetBookmarkByName(oldList, item.Name, item.IsFolder);
                    if (oldItem == null)
                    {
                        // No existing row: the next free ID is assigned, e.g. MaxID 120 gives the
                        // item ID 121.
                        this.MaxID++;
                        item.ID = this.MaxID;
                        // Top-level items of the "obnovik" source go under the dedicated folder;
                        // other items take their parent's current ID, which is the parent's new
                        // database ID because the parent's IDs are restored only after its
                        // children are processed.
                        if (Items.Source == "obnovik" && item.ParentID == 0)
                        {
                            item.ParentID = obnovikFav.ID;
                        }
                        else if (item.Parent != null && item.Parent.ID != item.ParentID) {
                            item.ParentID = item.Parent.ID;
                        }
                        try
                        {
                            this.BookmarksDAO.InsertBookmarkItem(item);
                            Logger.GetRoot().Info("添加了" + Items.Source + "书签[" + path + "].");
                        }
                        catch (Exception e)
                        {
                            Logger.GetRoot().Error("添加" + Items.Source + "书签出错：" + path, e);
                            // A failed insert is rethrown so WriteToBrowser rolls back the
                            // transaction; failed updates and deletes below are only logged.
                            throw;
                        }
                    }
                    else
                    {
                        // Existing row found: its IDs are adopted, and the row is updated only
                        // when these differ from the item's saved IDs or, for a bookmark, the Url
                        // changed.
                        item.ID = oldItem.ID;
                        item.ParentID = oldItem.ParentID;
                        try
                        {
                            if (item.ID != itemID
                                || item.ParentID != itemParentID
                                || !item.IsFolder && item.Url != oldItem.Url
                            )
                            {
                                this.BookmarksDAO.UpdateBookmarkItem(item);
                                Logger.GetRoot().Info("更新了" + Items.Source + "书签[" + path + "].");
                            }
                            else
                            {
                                Logger.GetRoot().Info(Items.Source + "书签[" + path + "]没有变更，不需要更新.");
                            }
                        }
                        catch (Exception e)
                        {
                            Logger.GetRoot().Error("更新" + Items.Source + "书签出错：" + path, e);
                        }
                    }
                    if (item.IsFolder)
                    {
                        // Children are matched against the existing row's Children; when there was
                        // no existing row, null is passed as their oldList.
                        this.UpdateBookmarks(item.Children, oldItem == null ? null : oldItem.Children, obnovikFav, newPathList);
                    }
                    item.ID = itemID;
                    item.ParentID = itemParentID;
                    break;
                case EditType.Delete:
                    int index;
                    // Deletes match by path, name and folder flag, and also return the row's index
                    // in oldList for the removal below.
                    oldItem = BookmarkSyncUtil.GetBookmark(oldList, item.Path, item.Name, item.IsFolder, out index);
                    try
                    {
                        if (oldItem == null)
                        {
                            Logger.GetRoot().Info("书签[" + path + "]已经不存在，不需要删除.");
                        }
                        else
                        {
                            int effects = BookmarksDAO.DeleteBookmarkItems(oldItem.ID, true);
                            Logger.GetRoot().Info("删除了" + Items.Source + "书签[" + path + "]. [" + effects + "]");
                            // The item is removed from its parent's Children when it has a parent
                            // with a child list. In either case it is always removed from oldList
                            // at the matching index.
                            if (oldItem.Parent != null && oldItem.Parent.Children != null)
                            {
                                oldItem.Parent.Children.Remove(oldItem);
                            }
                            oldList.RemoveAt(index);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed delete is logged and the remaining items are still processed.
                        Logger.GetRoot().Error("删除" + Items.Source + "书签出错：" + path, e);
                    }
                    break;
                default:
                    // No Action
                    break;
            }
        }

        private void UpdateBookmarks(List<BookmarkItem> newList, List<BookmarkItem> oldList, BookmarkItem obnovikFav, List<BookmarkItem> newPathList)
        {
            // A null child list does nothing.
            if (newList != null)
            {
                foreach (BookmarkItem item in newList)
                {
                    this.UpdateBookmark(item, oldList, obnovikFav, newPathList);
                }
            }
        }

        /// <summary>
        /// 把备份的书签写入到浏览器中
        /// </summary>
        public override void WriteToBrowserFromBackup()
        {
            if (!CommonDefine.IsSync360)
            {
                return;
            }

            // The whole store is emptied and refilled from the backups in one transaction, so a
            // failure rolls back to the previous contents and is rethrown.
            this.BookmarksDAO.BeginTransaction();
            try
            {
                Logger.GetRoot().Info("删除所有书签信息......");
                this.BookmarksDAO.DeleteBookmarkItems();
                List<BookmarkItem> newItems = this.BookmarksBackupDAO.GetBookmarkItems();
                if (newItems != null && newItems.Count > 0)
                {
                    foreach (BookmarkItem newItem in newItems)
                    {
                        Logger.GetRoot().Info("添加书签：" + (newItem.IsFolder ? newItem.Path : FileUtil.CombinePath(newItem.Path, newItem.Name)) + "......");
                        // Regular backup rows are inserted with the IDs stored in the backup.
                        this.BookmarksDAO.InsertBookmarkItem(newItem);
                    }
                }

                // The dedicated folder is created after the regular rows, and its ID is the base
                // for numbering the dedicated entries below.
                BookmarkItem obnovikFav = this.BookmarksDAO.CreateObnovikFavorites();
                Logger.GetRoot().Info("添加了云书收藏夹：" + obnovikFav.Path);

                // ObnovikBookmarks is created if needed only to reach its backup DAO; it is
                // cleared again in finally.
                if (this.ObnovikBookmarks == null)
                {
                    this.ObnovikBookmarks = new BookmarksObnovik();
                }
                List<BookmarkItem> newObnovikItems = this.ObnovikBookmarks.BookmarksBackupDAO.GetBookmarkItems();
                if (newObnovikItems != null && newObnovikItems.Count > 0)
                {
                    // Dedicated entries get consecutive IDs after the folder's ID in list order,
                    // e.g. folder 200 gives 201, 202, 203. When an entry's ID changes, its
                    // children's ParentID is pointed at the new ID, and top-level entries
                    // (ParentID 0) are placed under the folder.
                    int ibmkid = obnovikFav.ID;

                    foreach (BookmarkItem newItem in newObnovikItems)
                    {
                        ibmkid++;
                        if (newItem.ID != ibmkid)
                        {
                            newItem.ID = ibmkid;

                            if (newItem.Children != null && newItem.Children.Count > 0)
                            {
                                foreach (BookmarkItem childItem in newItem.Children)
                                {
                                    childItem.ParentID = newItem.ID;
                                }
                            }
                        }
                        if (newItem.ParentID == 0)
                        {
                            newItem.ParentID = obnovikFav.ID;
                        }

                        Logger.GetRoot().Info("添加云书收藏夹书签：" + (newItem.IsFolder ? newItem.Path : FileUtil.CombinePath(newItem.Path, newItem.Name)) + "......");
                        this.BookmarksDAO.InsertBookmarkItem(newItem);
                    }
                }

                this.BookmarksDAO.Commit();
            }
            catch (Exception e)
            {
                Logger.GetRoot().Error("把备份书签写入到[" + Items.Source + "]浏览器时发生错误，取消更新。");
                this.BookmarksDAO.Rollback();
                throw e;
            }
            finally
            {
                this.ObnovikBookmarks = null;
                this.BookmarksDAO = null;
			}
        }

        /// <summary>
        /// 重新调整备份书签的ID
        /// </summary>
        public override void ResetBackupBookmarkID()
        {
            Logger.GetRoot().Info("取得360所有标签");
            // All rows are read and renumbered with SetBookmarkID, and their parent links are
            // rebuilt from root 0 with SetBookmarkParent before anything is written.
            List<BookmarkItem> items = this.BookmarksDAO.GetBookmarkItems();

            Logger.GetRoot().Info("设置各个ID");
            BookmarkSyncUtil.SetBookmarkID(items);
            Logger.GetRoot().Info("设置各个父ID");
            BookmarkSyncUtil.SetBookmarkParent(items, 0, this.GetShortFavorites());

            // Three transactions are opened together: the browser store, the regular backup and
            // the dedicated backup. On failure all three roll back and the error is rethrown.
            BookmarksBackupDAO ObnovikBookmarksBackupDAO = new BookmarksBackupDAOObnovik();
            ObnovikBookmarksBackupDAO.BeginTransaction();
            this.BookmarksDAO.BeginTransaction();
            this.BookmarksBackupDAO.BeginTransaction();
            try
            {
                Logger.GetRoot().Info("把原数据全部清空");
                this.BookmarksDAO.DeleteBookmarkItems();
                this.BookmarksBackupDAO.DeleteBookmarkItems();
                ObnovikBookmarksBackupDAO.DeleteBookmarkItems();
                Logger.GetRoot().Info("把书签数据写入到浏览器中");
                // efavID holds the ID of the dedicated folder row once the loop has reached it
                // (IsObnovikFav 2); until then it is 0.
                int efavID = 0;
                foreach (BookmarkItem item in items)
                {
                    // Every row goes to the browser store first, before any ParentID change below,
                    // so the store keeps real parent IDs.
                    this.BookmarksDAO.InsertBookmarkItem(item);
                    switch (item.IsObnovikFav)
                    {
                        case 0:
                            // Rows with 0 go to the regular backup, rows with 1 to the dedicated
                            // backup with direct children of the folder re-rooted to 0, and the
                            // folder row with 2 is kept only in the browser store.
                            this.BookmarksBackupDAO.InsertBookmarkItem(item);
                            break;
                        case 1:
                            if (item.ParentID == efavID)
                            {
                                item.ParentID = 0;
                            }
                            ObnovikBookmarksBackupDAO.InsertBookmarkItem(item);
                            break;
                        case 2:
                            efavID = item.ID;
                            break;
                    }
                }
                Logger.GetRoot().Info("把书签数据写入到浏览器中完成");
                this.BookmarksDAO.Commit();
                this.BookmarksBackupDAO.Commit();
                ObnovikBookmarksBackupDAO.Commit();
            }
            catch (Exception e)
            {
                this.BookmarksDAO.Rollback();
                this.BookmarksBackupDAO.Rollback();
                ObnovikBookmarksBackupDAO.Rollback();
                throw e;
            }
            finally
            {
                this.BookmarksDAO = null;
                this.BookmarksBackupDAO = null;
                ObnovikBookmarksBackupDAO = null;
            }
        }
    }
}
