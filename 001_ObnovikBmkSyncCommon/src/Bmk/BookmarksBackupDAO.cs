/*
 * Maps bookmark rows that also carry obj_id and original_title columns onto BookmarkItem objects,
 * reusing the tree, path and id logic of BookmarksDAO360. The constructor swaps the inherited
 * select and insert templates for versions with those two columns, and ProcessRow adds them on top
 * of the base mapping. Items can be looked up, deleted and updated by the string obj_id as well as
 * by numeric id. Lookups by obj_id resolve the row first and then hand its numeric id to the
 * inherited id-based methods. The three subclasses differ only in the database accessor they
 * create lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    public class BookmarksBackupDAO : BookmarksDAO360
    {
        /// <summary>
        /// Selects the row whose obj_id equals {0} and joins in the parent's title as parent_name;
        /// {0} sits inside quotes, so the caller doubles any single quote in the value.
        /// </summary>
        protected string SQL_SELECT_OBJECT = @"select a.obj_id, a.id, a.parent_id, b.title as parent_name, a.is_folder, a.title, a.original_title, a.url, a.pos, a.create_time, a.last_modify_time, a.is_best, a.reserved
                                            from tb_fav a left join tb_fav b on a.parent_id = b.id where a.obj_id = '{0}' order by a.pos";

        /// <summary>
        /// Runs after the base field initializers, so these assignments replace the inherited
        /// templates for every base method that uses them. Each one adds obj_id and original_title,
        /// because ProcessRow here reads both and the DataRow indexer throws for a column the
        /// result set lacks. The count, max and delete templates stay as they are because their
        /// results don't go through ProcessRow.
        /// </summary>
        public BookmarksBackupDAO()
        {
            SQL_SELECT_SUB = @"select a.obj_id, a.id, a.parent_id, b.title as parent_name, a.is_folder, a.title, a.original_title, a.url, a.pos, a.create_time, a.last_modify_time, a.is_best, a.reserved
                                            from tb_fav a left join tb_fav b on a.parent_id = b.id where a.parent_id = {0} order by a.pos";
            SQL_SELECT_OBNOVIK = @"select a.obj_id, a.id, a.parent_id, b.title as parent_name, a.is_folder, a.title, a.original_title, a.url, a.pos, a.create_time, a.last_modify_time, a.is_best, a.reserved
                                            from tb_fav a left join tb_fav b on a.parent_id = b.id where a.is_folder = 1 and a.url = '{0}' order by a.pos";
            SQL_SELECT = @"select a.obj_id, a.id, a.parent_id, b.title as parent_name, a.is_folder, a.title, a.original_title, a.url, a.pos, a.create_time, a.last_modify_time, a.is_best, a.reserved
                                            from tb_fav a left join tb_fav b on a.parent_id = b.id where a.id = {0} order by a.pos";
            SQL_SELECT_CHILD = @"select a.obj_id, a.id, a.parent_id, b.title as parent_name, a.is_folder, a.title, a.original_title, a.url, a.pos, a.create_time, a.last_modify_time, a.is_best, a.reserved
                                            from tb_fav a left join tb_fav b on a.parent_id = b.id where a.parent_id = {0} and a.title = '{1}' and a.is_folder = {2} order by a.pos";
            // Compared with the base insert, obj_id comes first in quotes and original_title is
            // appended as {11}; {5} and {11} have no quotes because the caller supplies either a
            // quoted literal or the word null.
            SQL_INSERT = @"insert into tb_fav(obj_id, id, parent_id, is_folder, title, url, pos, create_time, last_modify_time, is_best, reserved, original_title)
                                            values('{0}', {1}, {2}, {3}, '{4}', {5}, {6}, {7}, {8}, {9}, {10}, {11})";
        }

        /// <summary>
        /// Builds the base item first, then fills ObjectID and OriginalName; a NULL column leaves
        /// that property at the BookmarkItem default.
        /// </summary>
        public override object ProcessRow(DataRow row)
        {
            BookmarkItem item = (BookmarkItem)base.ProcessRow(row);
            if (row["obj_id"] != DBNull.Value)
            {
                item.ObjectID = row["obj_id"].ToString();
            }
            if (row["original_title"] != DBNull.Value)
            {
                item.OriginalName = row["original_title"].ToString();
            }
            return item;

        }

        /// <summary>
        /// Goes through GetBookmarkItemsBySql, so the item returned also has its Path rebuilt from
        /// its parents; returns the first match or null.
        /// </summary>
        public virtual BookmarkItem GetBookmarkItem(string objID)
        {
            string sql = string.Format(SQL_SELECT_OBJECT, objID == null ? null : objID.Replace("'", "''"));
            List<BookmarkItem> items = GetBookmarkItemsBySql(sql);
            if (items != null && items.Count > 0)
            {
                return items[0];
            }
            return null;
        }

        public virtual int DeleteBookmarkItems(string objID)
        {
            return DeleteBookmarkItems(objID, false);
        }

        /// <summary>
        /// Resolves the obj_id to the numeric id, then deletes by id, and deleteSubs also removes
        /// the folder's descendants. Returns 0 without running any delete when no row has this
        /// obj_id.
        /// </summary>
        public virtual int DeleteBookmarkItems(string objID, bool deleteSubs)
        {
            BookmarkItem item = GetBookmarkItem(objID);
            if (item == null)
            {
                return 0;
            }

            return DeleteBookmarkItems(item.ID, deleteSubs);
        }

        /// <summary>
        /// Times are stored as Windows file time integers, so CreateTime must be a string that
        /// Convert.ToDateTime can parse, and an empty UpdateTime becomes SQL null. Name must not be
        /// null because its quotes are doubled. reserved is written as 0 on every insert.
        /// </summary>
        public override int InsertBookmarkItem(BookmarkItem bookmarkItem)
        {
            string sql = string.Format(SQL_INSERT,
                        bookmarkItem.ObjectID == null ? null : bookmarkItem.ObjectID.Replace("'", "''"),
                        bookmarkItem.ID,
                        bookmarkItem.ParentID,
                        bookmarkItem.IsFolder ? 1 : 0,
                        bookmarkItem.Name.Replace("'", "''"),
                        bookmarkItem.Url == null ? "null" : "'" + bookmarkItem.Url.Replace("'", "''") + "'",
                        bookmarkItem.Position,
                        Convert.ToDateTime(bookmarkItem.CreateTime).ToFileTime(),
                        string.IsNullOrEmpty(bookmarkItem.UpdateTime) ? "null" : Convert.ToDateTime(bookmarkItem.UpdateTime).ToFileTime().ToString(),
                        bookmarkItem.IsBest ? 1 : 0,
                        0,
                        bookmarkItem.OriginalName == null ? "null" : "'" + bookmarkItem.OriginalName.Replace("'", "''") + "'");
            return DBAccessor.Execute(sql);
        }

        /// <summary>
        /// Matches the row by obj_id instead of id, so this update can also renumber id; obj_id and
        /// reserved are left unchanged. A null OriginalName or Url is written as SQL null rather
        /// than as quoted text.
        /// </summary>
        public override int UpdateBookmarkItem(BookmarkItem bookmarkItem)
        {
            StringBuilder sql = new StringBuilder("update tb_fav set ");
            sql.Append("id = ").Append(bookmarkItem.ID).Append(", ");
            sql.Append("parent_id = ").Append(bookmarkItem.ParentID).Append(", ");
            sql.Append("is_folder = ").Append(bookmarkItem.IsFolder ? 1 : 0).Append(", ");
            sql.Append("title = '").Append(bookmarkItem.Name.Replace("'", "''")).Append("', ");
            if (bookmarkItem.OriginalName == null)
            {
                sql.Append("original_title = null, ");
            }
            else
            {
                sql.Append("original_title = '").Append(bookmarkItem.OriginalName.Replace("'", "''")).Append("', ");
            }
            if (bookmarkItem.Url == null)
            {
                sql.Append("url = null, ");
            }
            else
            {
                sql.Append("url = '").Append(bookmarkItem.Url.Replace("'", "''")).Append("', ");
            }
            sql.Append("pos = ").Append(bookmarkItem.Position).Append(", ");
            sql.Append("create_time = ").Append(Convert.ToDateTime(bookmarkItem.CreateTime).ToFileTime()).Append(", ");
            sql.Append("last_modify_time = ").Append(string.IsNullOrEmpty(bookmarkItem.UpdateTime) ? "null" : Convert.ToDateTime(bookmarkItem.UpdateTime).ToFileTime().ToString()).Append(", ");
            sql.Append("is_best = ").Append(bookmarkItem.IsBest ? 1 : 0).Append(" ");
            sql.Append("where obj_id = '").Append(bookmarkItem.ObjectID == null ? null : bookmarkItem.ObjectID.Replace("'", "''")).Append("' ");
            return DBAccessor.Execute(sql.ToString());
        }

        /// <summary>
        /// Writes newName into title and keeps oldName in original_title for the row with this
        /// numeric id; neither name may be null.
        /// </summary>
        public virtual int UpdateBookmarkItemName(int id, string oldName, string newName)
        {
            StringBuilder sql = new StringBuilder("update tb_fav set ");
            sql.Append("title = '").Append(newName.Replace("'", "''")).Append("', ");
            sql.Append("original_title = '").Append(oldName.Replace("'", "''")).Append("' ");
            sql.Append("where id = ").Append(id).Append(" ");
            return DBAccessor.Execute(sql.ToString());
        }

    }

    /// <summary>
    /// Differs from the base class only in which backup accessor runs every inherited query.
    /// </summary>
    public class BookmarksBackupDAOIE : BookmarksBackupDAO
    {
        /// <summary>
        /// This class keeps its own accessor, separate from the private field in BookmarksDAO360;
        /// because the property is overridden, all inherited methods run against this one.
        /// </summary>
        private DBAccessor _DBAccessor;

        public BookmarksBackupDAOIE()
        {
        }

        /// <summary>
        /// Creates the accessor on first use and reuses it afterwards. The setter replaces it, and
        /// setting null makes the next get create a fresh one.
        /// </summary>
        protected override DBAccessor DBAccessor
        {
            get
            {
                if (_DBAccessor == null)
                {
                    _DBAccessor = new DBAccessorSQLiteBackupIE();

                }
                return _DBAccessor;
            }
            set { _DBAccessor = value; }
        }
    }

    /// <summary>
    /// Follows the same lazy accessor pattern as BookmarksBackupDAOIE, with its own accessor type.
    /// </summary>
    public class BookmarksBackupDAO360 : BookmarksBackupDAO
    {
        private DBAccessor _DBAccessor;

        public BookmarksBackupDAO360()
        {
        }

        protected override DBAccessor DBAccessor
        {
            get
            {
                if (_DBAccessor == null)
                {
                    _DBAccessor = new DBAccessorSQLiteBackup360();

                }
                return _DBAccessor;
            }
            set { _DBAccessor = value; }
        }
    }

    /// <summary>
    /// Follows the same lazy accessor pattern as its two siblings, with its own accessor type.
    /// </summary>
    public class BookmarksBackupDAOChrome : BookmarksBackupDAO
    {
        private DBAccessor _DBAccessor;

        public BookmarksBackupDAOChrome()
        {
        }

        protected override DBAccessor DBAccessor
        {
            get
            {
                if (_DBAccessor == null)
                {
                    _DBAccessor = new DBAccessorSQLiteBackupChrome();

                }
                return _DBAccessor;
            }
            set { _DBAccessor = value; }
        }
    }
}
