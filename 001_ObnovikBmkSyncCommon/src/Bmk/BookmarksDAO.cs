/*
 * Defines the storage contract that each bookmark store implements: subclasses supply a DBAccessor
 * and the read, delete and write queries. The transaction calls only forward to that accessor.
 * Every query a subclass runs between BeginTransaction and Commit or Rollback therefore shares one
 * connection and commits or rolls back together.
 */
using System.Collections.Generic;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    /// <summary>
    /// 书签数据访问的基类。事务处理交给DBAccessor。
    /// </summary>
    public abstract class BookmarksDAO
    {
        /// <summary>
        /// 数据库访问对象
        /// </summary>
        protected abstract DBAccessor DBAccessor { get; set; }

        #region 事务处理
        /// <summary>
        /// 开始事务处理。
        /// </summary>
        public void BeginTransaction()
        {
            // Each BeginTransaction must be closed by Commit or Rollback, or the accessor keeps
            // its connection open.
            DBAccessor.BeginTransaction();
        }

        /// <summary>
        /// 提交事务。
        /// </summary>
        public void Commit()
        {
            // Commit needs an open transaction; the accessor closes the connection even when the
            // commit throws.
            DBAccessor.Commit();
        }

        /// <summary>
        /// 回滚事务。
        /// </summary>
        public void Rollback()
        {
            // Rollback does nothing when no transaction is open, so error handling can call it
            // without checking.
            DBAccessor.Rollback();
        }
        #endregion

        #region 读取
        public abstract List<BookmarkItem> GetBookmarkItemsBySql(string sql);
        public abstract List<BookmarkItem> GetBookmarkItems();
        public abstract List<BookmarkItem> GetSubBookmarkItems(int parentID);
        public abstract List<BookmarkItem> GetSubBookmarkItems(int parentID, bool isObnovikBmk);
        public abstract BookmarkItem GetBookmarkItem(int id);
        /// <summary>
        /// Folder flags are passed as int here, unlike the bool IsFolder on BookmarkItem.
        /// </summary>
        public abstract BookmarkItem GetBookmarkItem(int parentID, string name, int isFolder);
        public abstract int GetMaxID();
        public abstract bool ExistBookmark(string name);
        public abstract bool ExistBookmark(string name, int isFolder);
        public abstract bool ExistBookmark(int parentID, string name);
        public abstract bool ExistBookmark(int parentID, string name, int isFolder);
        public abstract int GetMaxPosition(int parentID);
        #endregion

        #region E本收藏夹
        public abstract BookmarkItem GetObnovikFavorites();
        public abstract BookmarkItem CreateObnovikFavorites();
        public abstract BookmarkItem CreateObnovikFavorites(string name);
        public abstract void SetObnovikBookmarkID(BookmarkItems items);
        #endregion

        #region 删除
        public abstract int DeleteBookmarkItems();
        public abstract int DeleteBookmarkItems(int id);
        public abstract int DeleteBookmarkItems(int id, bool deleteSubs);
        public abstract int DeleteSubBookmarkItems(int parentID);
        #endregion

        #region 添加、更新
        public abstract int InsertBookmarkItem(BookmarkItem bookmarkItem);
        public abstract int UpdateBookmarkItem(BookmarkItem bookmarkItem);
        public abstract int UpdateBookmarkItem(int oldID, int newID, int newParentID);
        #endregion
    }
}
