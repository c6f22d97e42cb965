/*
 * Reads and writes bookmark rows in a tb_fav table and turns each row into a BookmarkItem with
 * parent links, slash-separated Path strings and a mark for a special sync folder. Every query
 * goes through the DBAccessor property, which subclasses can override, and the class passes itself
 * as the row processor so that ProcessRow does the column mapping. SQL is built with string.Format
 * or StringBuilder, and single quotes in text values are doubled. Times live in the table as
 * Windows file time integers and in objects as "yyyy-MM-dd HH:mm:ss" strings. The sync folder is
 * found by a fixed flag string in its url column, and new ids and positions are taken as the
 * current maximum plus one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    public class BookmarksDAO360 : BookmarksDAO, DBResultSetProcessor
    {
        /// <summary>
        /// Backing field for the lazily created default accessor; subclasses that override the
        /// property keep their own field.
        /// </summary>
        private DBAccessor _DBAccessor;

        /// <summary>
        /// Counts rows with the given parent, title and folder flag; ExistBookmark treats any count
        /// above zero as present.
        /// </summary>
        protected string SQL_EXIST_BOOKMARK = "select count(id) from tb_fav where parent_id = {0} and title = '{1}' and is_folder = {2}";

        protected string SQL_SELECT_MAX_ID = "select max(id) from tb_fav";

        /// <summary>
        /// Highest pos among one parent's children, which callers raise by one to place a new item
        /// last.
        /// </summary>
        protected string SQL_SELECT_MAX_POS = "select max(pos) from tb_fav where parent_id = {0}";

        /// <summary>
        /// The select templates are protected and writable so that a subclass can swap them. Each
        /// joins a row to its parent to get parent_name, which is NULL when parent_id matches no
        /// row, and orders the results by pos.
        /// </summary>
        protected string SQL_SELECT_SUB = @"select a.id, a.parent_id, b.title as parent_name, a.is_folder, a.title, a.url, a.pos, a.create_time, a.last_modify_time, a.is_best, a.reserved
                                            from tb_fav a left join tb_fav b on a.parent_id = b.id where a.parent_id = {0} order by a.pos";

        /// <summary>
        /// Finds folders whose url equals the flag string passed as {0}; GetObnovikFavorites uses
        /// only the first one.
        /// </summary>
        protected string SQL_SELECT_OBNOVIK = @"select a.id, a.parent_id, b.title as parent_name, a.is_folder, a.title, a.url, a.pos, a.create_time, a.last_modify_time, a.is_best, a.reserved
                                            from tb_fav a left join tb_fav b on a.parent_id = b.id where a.is_folder = 1 and a.url = '{0}' order by a.pos";

        protected string SQL_SELECT = @"select a.id, a.parent_id, b.title as parent_name, a.is_folder, a.title, a.url, a.pos, a.create_time, a.last_modify_time, a.is_best, a.reserved
                                            from tb_fav a left join tb_fav b on a.parent_id = b.id where a.id = {0} order by a.pos";

        protected string SQL_SELECT_CHILD = @"select a.id, a.parent_id, b.title as parent_name, a.is_folder, a.title, a.url, a.pos, a.create_time, a.last_modify_time, a.is_best, a.reserved
                                            from tb_fav a left join tb_fav b on a.parent_id = b.id where a.parent_id = {0} and a.title = '{1}' and a.is_folder = {2} order by a.pos";

        /// <summary>
        /// {4} takes the url with its quotes already added, or the word null; reserved ({9}) always
        /// receives 0 from InsertBookmarkItem.
        /// </summary>
        protected string SQL_INSERT = @"insert into tb_fav(id, parent_id, is_folder, title, url, pos, create_time, last_modify_time, is_best, reserved)
                                            values({0}, {1}, {2}, '{3}', {4}, {5}, {6}, {7}, {8}, {9})";

        protected string SQL_DELETE = "delete from tb_fav where id = {0}";

        protected string SQL_DELETE_SUB = "delete from tb_fav where parent_id = {0}";

        protected string SQL_DELETE_ALL = "delete from tb_fav";

        public BookmarksDAO360()
        {
        }

        /// <summary>
        /// Created on the first get and kept for the life of this object; the setter lets another
        /// accessor be injected.
        /// </summary>
        protected override DBAccessor DBAccessor
        {
            get
            {
                if (_DBAccessor == null)
                {
                    _DBAccessor = new DBAccessorSQLite360();
                }
                return _DBAccessor;
            }
            set { _DBAccessor = value; }
        }

        /// <summary>
        /// Maps one result row; each NULL column leaves its property at the default. is_folder and
        /// is_best count as true only when their text is exactly "1". The two time columns hold
        /// file time ticks and are turned into local-time strings through DateTime.FromFileTime.
        /// Path and IsObnovikFav are not set here.
        /// </summary>
        public virtual object ProcessRow(DataRow row)
        {
            BookmarkItem item = new BookmarkItem();
            if (row["id"] != DBNull.Value)
            {
                item.ID = Convert.ToInt32(row["id"]);
            }
            if (row["parent_id"] != DBNull.Value)
            {
                item.ParentID = Convert.ToInt32(row["parent_id"]);
            }
            if (row["parent_name"] != DBNull.Value)
            {
                item.ParentName = row["parent_name"].ToString();
            }
            if (row["is_folder"] != DBNull.Value)
            {
                item.IsFolder = row["is_folder"].ToString() == "1";
            }
            if (row["title"] != DBNull.Value)
            {
                item.Name = row["title"].ToString();
            }
            if (row["url"] != DBNull.Value)
            {
                item.Url = row["url"].ToString();
            }
            if (row["pos"] != DBNull.Value)
            {
                item.Position = Convert.ToInt32(row["pos"]);
            }
            if (row["create_time"] != DBNull.Value)
            {
                item.CreateTime = DateTime.FromFileTime(Convert.ToInt64(row["create_time"])).ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (row["last_modify_time"] != DBNull.Value)
            {
                item.UpdateTime = DateTime.FromFileTime(Convert.ToInt64(row["last_modify_time"])).ToString("yyyy-MM-dd HH:mm:ss");
            }
            if (row["is_best"] != DBNull.Value)
            {
                item.IsBest = row["is_best"].ToString() == "1";
            }
            return item;

        }

        /// <summary>
        /// Runs a query and sets Path from the parent's Path, which is itself read by one query per
        /// item. A link's path ends with "/", and a folder's ends with its own name. A folder under
        /// the root (ParentID 0) gets "/" and its name; a link there keeps the Path the row mapping
        /// gave it.
        /// </summary>
        public override List<BookmarkItem> GetBookmarkItemsBySql(string sql)
        {
            List<BookmarkItem> items = DBAccessor.Query<BookmarkItem>(sql, this);
            if (items != null && items.Count > 0)
            {
                foreach (BookmarkItem itemTmp in items)
                {
                    if (itemTmp.ParentID != 0)
                    {
                        // GetBookmarkItem runs GetBookmarkItemsBySql on the parent, so paths are
                        // built by recursion up to the root, one query per level. Example: folder
                        // A at the root holds folder B, which holds link L. A gets "/A", B gets
                        // "/A/B" and L gets "/A/B/".
                        BookmarkItem parent = GetBookmarkItem(itemTmp.ParentID);
                        if (parent != null)
                        {
                            itemTmp.Path = parent.Path + "/";
                        }
                        else
                        {
                            // A parent id that matches no row is treated as the root.
                            itemTmp.Path = "/";
                        }
                        if (itemTmp.IsFolder)
                        {
                            itemTmp.Path += itemTmp.Name;
                        }
                    }
                    else if (itemTmp.IsFolder)
                    {
                        itemTmp.Path = "/" + itemTmp.Name;
                    }
                }
            }

            return items;
        }

        /// <summary>
        /// Returns the whole tree as one flat list, starting from the root's children (parent_id
        /// 0).
        /// </summary>
        public override List<BookmarkItem> GetBookmarkItems()
        {
            return GetSubBookmarkItems(0);
        }

        public override List<BookmarkItem> GetSubBookmarkItems(int parentID)
        {
            return GetSubBookmarkItems(parentID, false);
        }

        /// <summary>
        /// IsObnovikFav is 2 on the marked sync folder, 1 on anything inside it, and 0 elsewhere.
        /// isObnovikBmk tells the call that it is already inside that folder.
        /// </summary>
        public override List<BookmarkItem> GetSubBookmarkItems(int parentID, bool isObnovikBmk)
        {
            string sql = string.Format(SQL_SELECT_SUB, parentID);
            List<BookmarkItem> items = DBAccessor.Query<BookmarkItem>(sql, this);
            if (items != null)
            {
                // Returns the subtree as one flat list in depth-first order: the results of each
                // folder's own recursive call are inserted straight after that folder. Children
                // and Parent link only direct children, but every descendant is in the list.
                for (int i = 0; i < items.Count; i++)
                {
                    bool isCheckObnovik = false;
                    if (items[i].IsFolder)
                    {
                        // A folder's Path starts as just its own name; each caller above puts its
                        // own Path in front when merging, so the full path is built on the way
                        // back up.
                        items[i].Path = "/" + items[i].Name;

                        if (!isObnovikBmk)
                        {
                            // The flag is checked only outside a marked folder; a flagged folder
                            // inside one is simply marked 1 like its siblings.
                            isCheckObnovik = "obnovik.bmksync.favorites.path.flag.5453ojdfgu87345489`111..#$".Equals(items[i].Url);
                            items[i].IsObnovikFav = isCheckObnovik ? 2 : 0;
                        }
                        else
                        {
                            items[i].IsObnovikFav = 1;
                        }
                        // Passing true once the flag is found makes every descendant of the marked
                        // folder get 1.
                        List<BookmarkItem> subItems = GetSubBookmarkItems(items[i].ID, isCheckObnovik ? true : isObnovikBmk);
                        if (subItems != null && subItems.Count > 0)
                        {
                            items[i].Children = new List<BookmarkItem>();
                            for (int j = 0; j < subItems.Count; j++)
                            {
                                // subItems also holds grandchildren, flattened by the inner call,
                                // so only rows whose ParentID is this folder become its Children.
                                if (subItems[j].ParentID == items[i].ID)
                                {
                                    items[i].Children.Add(subItems[j]);
                                    subItems[j].Parent = items[i];
                                }
                                // Every descendant gets the prefix, not just direct children, so a
                                // path gains one level per level of recursion. Example: A holds B,
                                // which holds link L. B's call sets L.Path to "/B" plus L's own
                                // Path, then A's call turns B into "/A/B" and L into "/A/B" plus
                                // L's own Path.
                                subItems[j].Path = items[i].Path + subItems[j].Path;
                                // Inserting at i + j + 1 keeps the subtree in order directly after
                                // its folder.
                                items.Insert(i + j + 1, subItems[j]);
                            }
                            // Skips the inserted descendants so the loop doesn't query them again;
                            // the inner call has already expanded their subtrees.
                            i += subItems.Count;
                        }
                    }
                    else
                    {
                        // Links take the mark from the call: 1 inside a marked folder, otherwise
                        // 0.
                        items[i].IsObnovikFav = isObnovikBmk ? 1 : 0;
                    }
                }
            }

            return items;
        }

        public override BookmarkItem GetBookmarkItem(int id)
        {
            string sql = string.Format(SQL_SELECT, id);
            List<BookmarkItem> items = GetBookmarkItemsBySql(sql);
            if (items != null && items.Count > 0)
            {
                return items[0];
            }
            return null;
        }

        /// <summary>
        /// Looks up a child by parent, exact title and folder flag (1 or 0), and returns the first
        /// match by pos or null; name must not be null.
        /// </summary>
        public override BookmarkItem GetBookmarkItem(int parentID, string name, int isFolder)
        {
            string sql = string.Format(SQL_SELECT_CHILD, parentID, name.Replace("'", "''"), isFolder);
            List<BookmarkItem> items = GetBookmarkItemsBySql(sql);
            if (items != null && items.Count > 0)
            {
                return items[0];
            }
            return null;
        }

        public override int GetMaxID()
        {
            // Anything that doesn't parse as an int gives 0, so callers that add 1 then start
            // numbering at 1.
            object retVal = DBAccessor.QueryOneValue(SQL_SELECT_MAX_ID);
            int maxID;
            if (!int.TryParse(retVal.ToString(), out maxID))
            {
                maxID = 0;
            }
            return maxID;
        }

        /// <summary>
        /// These overloads default to a folder (isFolder 1) at the root (parentID 0); the full form
        /// below counts the matching rows.
        /// </summary>
        public override bool ExistBookmark(string name)
        {
            return ExistBookmark(name, 1);
        }

        public override bool ExistBookmark(string name, int isFolder)
        {
            return ExistBookmark(0, name, isFolder);
        }

        public override bool ExistBookmark(int parentID, string name)
        {
            return ExistBookmark(parentID, name, 1);
        }

        public override bool ExistBookmark(int parentID, string name, int isFolder)
        {
            object retVal = DBAccessor.QueryOneValue(string.Format(SQL_EXIST_BOOKMARK, parentID, name.Replace("'", "''"), isFolder));
            int exist;
            if (!int.TryParse(retVal.ToString(), out exist))
            {
                exist = 0;
            }
            return exist > 0;
        }

        /// <summary>
        /// Any result that doesn't parse as an int gives 0; callers add 1 to place a new item after
        /// the existing children.
        /// </summary>
        public override int GetMaxPosition(int parentID)
        {
            object retVal = DBAccessor.QueryOneValue(string.Format(SQL_SELECT_MAX_POS, parentID));
            int maxPos;
            if (!int.TryParse(retVal.ToString(), out maxPos))
            {
                maxPos = 0;
            }
            return maxPos;
        }

        public override BookmarkItem GetObnovikFavorites()
        {
            // Queries through DBAccessor.Query directly rather than GetBookmarkItemsBySql, then
            // builds the Path the same way for this one item; IsObnovikFav is not set here.
            List<BookmarkItem> items = DBAccessor.Query<BookmarkItem>(string.Format(SQL_SELECT_OBNOVIK, "obnovik.bmksync.favorites.path.flag.5453ojdfgu87345489`111..#$"), this);
            BookmarkItem result = null;
            if (items != null && items.Count > 0)
            {
                result = items[0];

                BookmarkItem parent = GetBookmarkItem(result.ParentID);
                if (parent != null)
                {
                    result.Path = parent.Path + "/";
                }
                else
                {
                    result.Path = "/";
                }
                if (result.IsFolder)
                {
                    result.Path += result.Name;
                }
            }

            return result;
        }

        public override BookmarkItem CreateObnovikFavorites()
        {
            return CreateObnovikFavorites("Fabrikam收藏");
        }

        /// <summary>
        /// On a name clash with a root folder, it retries with FileUtil.GetNewName(name), recursing
        /// until ExistBookmark is false. The new row is a root folder carrying the flag url, with
        /// id and position after the current maxima. Example: a max id of 40 and a highest root pos
        /// of 7 give id 41 and pos 8. InsertBookmarkItem is virtual, so a subclass's insert runs
        /// here.
        /// </summary>
        public override BookmarkItem CreateObnovikFavorites(string name)
        {
            if (ExistBookmark(name))
            {
                return CreateObnovikFavorites(FileUtil.GetNewName(name));
            }

            BookmarkItem item = new BookmarkItem();
            item.ID = GetMaxID() + 1;
            item.IsObnovikFav = 2;
            item.IsFolder = true;
            item.Name = name;
            item.Url = "obnovik.bmksync.favorites.path.flag.5453ojdfgu87345489`111..#$";
            item.ParentID = 0;
            item.Position = GetMaxPosition(item.ParentID) + 1;
            item.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            item.UpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            InsertBookmarkItem(item);

            return item;
        }

        /// <summary>
        /// Empties tb_fav and returns whatever DBAccessor.Execute reports.
        /// </summary>
        public override int DeleteBookmarkItems()
        {
            return DBAccessor.Execute(SQL_DELETE_ALL);
        }

        public override int DeleteSubBookmarkItems(int parentID)
        {
            int deleteCnt = 0;

            // This list is the whole flattened subtree, not only the direct children. Each entry
            // is deleted together with its own subtree, so when the loop reaches a descendant
            // already removed with its folder, the delete matches no row and its sub-list comes
            // back empty.
            List<BookmarkItem> items = GetSubBookmarkItems(parentID);
            if (items != null && items.Count > 0)
            {
                foreach (BookmarkItem item in items)
                {
                    deleteCnt += DeleteBookmarkItems(item.ID, true);
                }
            }

            return deleteCnt;
        }

        public override int DeleteBookmarkItems(int id)
        {
            return DeleteBookmarkItems(id, false);
        }

        /// <summary>
        /// Deletes the row first; its children are still found afterwards because their parent_id
        /// still names this id.
        /// </summary>
        public override int DeleteBookmarkItems(int id, bool deleteSubs)
        {
            int deleteCnt = DBAccessor.Execute(string.Format(SQL_DELETE, id));
            if (deleteSubs)
            {
                deleteCnt += DeleteSubBookmarkItems(id);
            }
            return deleteCnt;
        }

        /// <summary>
        /// url null becomes SQL null and an empty UpdateTime becomes null. CreateTime must parse as
        /// a date, Name must not be null, and reserved is written as 0.
        /// </summary>
        public override int InsertBookmarkItem(BookmarkItem bookmarkItem)
        {
            string sql = string.Format(SQL_INSERT,
                        bookmarkItem.ID,
                        bookmarkItem.ParentID,
                        bookmarkItem.IsFolder ? 1 : 0,
                        bookmarkItem.Name.Replace("'", "''"),
                        bookmarkItem.Url == null ? "null" : "'" + bookmarkItem.Url.Replace("'", "''") + "'",
                        bookmarkItem.Position,
                        Convert.ToDateTime(bookmarkItem.CreateTime).ToFileTime(),
                        string.IsNullOrEmpty(bookmarkItem.UpdateTime) ? "null" : Convert.ToDateTime(bookmarkItem.UpdateTime).ToFileTime().ToString(),
                        bookmarkItem.IsBest ? 1 : 0,
                        0);
            return DBAccessor.Execute(sql);
        }

        /// <summary>
        /// Matches by id, so it cannot change id, and it leaves reserved as it is.
        /// </summary>
        public override int UpdateBookmarkItem(BookmarkItem bookmarkItem)
        {
            StringBuilder sql = new StringBuilder("update tb_fav set ");
            sql.Append("parent_id = ").Append(bookmarkItem.ParentID).Append(", ");
            sql.Append("is_folder = ").Append(bookmarkItem.IsFolder ? 1 : 0).Append(", ");
            sql.Append("title = '").Append(bookmarkItem.Name.Replace("'", "''")).Append("', ");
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
            sql.Append("where id = ").Append(bookmarkItem.ID).Append(" ");
            return DBAccessor.Execute(sql.ToString());
        }

        /// <summary>
        /// Moves one row to a new id and parent and stamps last_modify_time with the current time;
        /// rows whose parent_id is oldID are not changed by this statement.
        /// </summary>
        public override int UpdateBookmarkItem(int oldID, int newID, int newParentID)
        {
            StringBuilder sql = new StringBuilder("update tb_fav set ");
            sql.Append("id = ").Append(newID).Append(", ");
            sql.Append("parent_id = ").Append(newParentID).Append(", ");
            sql.Append("last_modify_time = ").Append(DateTime.Now.ToFileTime()).Append(" ");
            sql.Append("where id = ").Append(oldID).Append(" ");
            return DBAccessor.Execute(sql.ToString());
        }

        /// <summary>
        /// Gives every item with IsObnovikFav 1, in list order, a new id above the current table
        /// maximum. For example, with max id 40 they get 41, 42 and so on. This changes the objects
        /// only, not the database.
        /// </summary>
        public override void SetObnovikBookmarkID(BookmarkItems items)
        {
            int maxID = GetMaxID() + 1;
            foreach (BookmarkItem tmp in items.List)
            {
                // The marked folder itself (2) and unmarked items (0) keep their ids.
                if (tmp.IsObnovikFav == 1)
                {
                    tmp.ID = maxID;
                    maxID++;
                }
            }
        }
    }
}
