/*
 * Models one folder or bookmark of a browser tree and links flat lists into that tree. A list that
 * holds only Path values becomes a tree when GetChildrenFrom is called on a root whose Path is
 * set. That call fills Parent, ParentID and Children, which GetPath and the parent walk in
 * BookmarkItems.Compare then rely on. ToChromeBookmarkItem converts one item without its children,
 * so callers must fill the children list themselves.
 */
using System;
using System.Collections.Generic;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    /// <summary>
    /// 书签项目（目录或书签）
    /// </summary>
    public class BookmarkItem
    {
        /// <summary>
        /// 空构造函数。
        /// 创建时间默认为当前时间（写入数据库时必须能转换为日期），备份ID为新的GUID。
        /// </summary>
        public BookmarkItem()
        {
            // Current local time in the format the CreateTime property documents;
            // ToChromeBookmarkItem later parses it back with Convert.ToDateTime.
            this.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // The "N" format gives 32 hex digits with no hyphens, so each new item gets a distinct
            // backup ID.
            this.ObjectID = Guid.NewGuid().ToString("N");
        }

        #region 属性
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }
        /// <summary>
        /// 父ID（0：根目录）
        /// </summary>
        public int ParentID { get; set; }
        /// <summary>
        /// 父目录名
        /// </summary>
        public string ParentName { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 修正前的名称（null：没有修正过）
        /// </summary>
        public string OriginalName { get; set; }
        /// <summary>
        /// 路径（目录：自己的路径；书签：所在目录的路径）
        /// </summary>
        public string Path { get; set; }
        /// <summary>
        /// URL
        /// </summary>
        public string Url { get; set; }
        /// <summary>
        /// 图标文件（IE）
        /// </summary>
        public string Icon { get; set; }
        /// <summary>
        /// 是否是目录
        /// </summary>
        public bool IsFolder { get; set; }
        /// <summary>
        /// E本收藏夹标志（0：普通；1：E本收藏夹中的项目；2：E本收藏夹本身）
        /// </summary>
        public int IsObnovikFav { get; set; }
        /// <summary>
        /// 创建时间（yyyy-MM-dd HH:mm:ss）
        /// </summary>
        public string CreateTime { get; set; }
        /// <summary>
        /// 更新时间（yyyy-MM-dd HH:mm:ss）
        /// </summary>
        public string UpdateTime { get; set; }
        /// <summary>
        /// 编辑类型
        /// </summary>
        public EditType EditType { get; set; }
        /// <summary>
        /// 父目录
        /// </summary>
        public BookmarkItem Parent { get; set; }
        /// <summary>
        /// 子项目列表
        /// </summary>
        public List<BookmarkItem> Children { get; set; }
        /// <summary>
        /// 位置
        /// </summary>
        public int Position { get; set; }
        /// <summary>
        /// 是否常用（360）
        /// </summary>
        public bool IsBest { get; set; }
        /// <summary>
        /// 备份中的ID
        /// </summary>
        public string ObjectID { get; set; }
        /// <summary>
        /// 处理中（防止递归重复处理）
        /// </summary>
        public bool Doing { get; set; }
        /// <summary>
        /// 是否可以编辑（Chrome的根目录不可以）
        /// </summary>
        public bool Editable { get; set; }
        /// <summary>
        /// Chrome的根目录类型（bookmark_bar, other）
        /// </summary>
        public string Type { get; set; }
        #endregion

        /// <summary>
        /// 由父目录计算路径。目录：父目录路径 + 名称；书签：父目录路径。
        /// 没有父目录也没有名称（E本收藏夹本身）时为"/"。
        /// </summary>
        public string GetPath()
        {
            if (this.Parent == null && this.Name == null)
            {
                return "/";
            }
            // Recurses up the Parent chain, so the cost grows with depth; a named item with no
            // parent is placed under "/".
            string parentPath = (this.Parent == null ? "/" : this.Parent.GetPath());
            if (this.IsFolder)
            {
                return FileUtil.CombinePath(parentPath, this.Name);
            }
            // A bookmark shares its folder's path, so two bookmarks in one folder get the same
            // result.
            return parentPath;
        }

        /// <summary>
        /// 按路径从列表中取得子项目（设置Children、Parent、ParentID），子目录递归。
        /// </summary>
        /// <param name="source">书签列表</param>
        public void GetChildrenFrom(List<BookmarkItem> source)
        {
            // Children is replaced on every call, so calling it again rebuilds the tree rather
            // than appending to it.
            this.Children = new List<BookmarkItem>();
            if (source == null)
            {
                return;
            }
            // Doing marks this folder and, through the recursion, every ancestor still inside its
            // loop; those are skipped below, so a folder is never added as a child of itself or of
            // one of its descendants.
            this.Doing = true;
            foreach (BookmarkItem item in source)
            {
                if (item.Doing)
                {
                    continue;
                }
                // The item's stored Path is compared with the path it would have under this
                // folder; Path values are read as stored, not recomputed with GetPath.
                string tmpPath = item.IsFolder ? FileUtil.CombinePath(this.Path, item.Name) : this.Path;
                // ComparePath ignores case and separator style, so "\Work" and "/work/" both match
                // a folder at "/Work".
                if (FileUtil.ComparePath(item.Path, tmpPath))
                {
                    item.Parent = this;
                    item.ParentID = this.ID;
                    this.Children.Add(item);
                    if (item.IsFolder)
                    {
                        // Source is scanned in full at every level, so the total work is roughly
                        // the number of folders times the list size.
                        item.GetChildrenFrom(source);
                    }
                }
            }
            this.Doing = false;
        }

        /// <summary>
        /// 转换为Chrome的书签项目
        /// </summary>
        public ChromeBookmarkItem ToChromeBookmarkItem()
        {
            ChromeBookmarkItem item = new ChromeBookmarkItem();
            item.id = this.ID.ToString();
            item.name = this.Name;
            item.type = this.IsFolder ? ChromeBookmarkItem.TYPE_FOLDER : ChromeBookmarkItem.TYPE_URL;
            if (this.IsFolder)
            {
                item.children = new List<ChromeBookmarkItem>();
            }
            else
            {
                item.url = this.Url;
            }
            // ToFileTime gives 100-nanosecond ticks in UTC; dividing by 10 yields microseconds, so
            // one second adds 1,000,000.
            item.date_added = (Convert.ToDateTime(this.CreateTime).ToFileTime() / 10).ToString();
            // date_modified stays unset when UpdateTime is null or empty.
            if (!String.IsNullOrEmpty(this.UpdateTime))
            {
                item.date_modified = (Convert.ToDateTime(this.UpdateTime).ToFileTime() / 10).ToString();
            }
            return item;
        }
    }
}
