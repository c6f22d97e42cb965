/*
 * Holds one source's flat bookmark list, reads and writes it as a BookmarkItems XML element, and
 * diffs it against a backup list. A typical path is to build the items, link them with
 * BookmarkItem.GetChildrenFrom, call Compare to mark each EditType, then call WriteTo to save.
 * Compare changes both this list and the backup items it appends, and CompareResult keeps only the
 * outcome of the last call.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace Obnovik.BmkSync.Common.Bmk
{
    /// <summary>
    /// 书签列表（.bmk文件中的BookmarkItems）
    /// </summary>
    public class BookmarkItems
    {
        /// <summary>
        /// 书签来源（ie, 360se, chrome, obnovik）
        /// </summary>
        private string _Source;
        /// <summary>
        /// 书签列表
        /// </summary>
        private List<BookmarkItem> _List = new List<BookmarkItem>();
        /// <summary>
        /// 最近一次和备份比较的结果
        /// </summary>
        private EditType _CompareResult;

        /// <summary>
        /// 空构造函数
        /// </summary>
        public BookmarkItems()
        {
        }

        /// <summary>
        /// 从xml读取书签列表（WriteTo写入的格式）
        /// </summary>
        /// <param name="ele">BookmarkItems元素</param>
        public BookmarkItems(XmlElement ele)
        {
            // Missing attributes come back as null through GetAttribute, which matches WriteTo
            // omitting null values.
            this.Source = GetAttribute(ele, "source");
            foreach (XmlNode nd in ele.ChildNodes)
            {
                // Text, comments and elements with any other name are ignored.
                if (nd.NodeType != XmlNodeType.Element || nd.Name != "BookmarkItem")
                {
                    continue;
                }
                XmlElement child = nd as XmlElement;
                BookmarkItem item = new BookmarkItem();
                // ToInt turns a missing or non-numeric value into 0, so ID, ParentID, Position and
                // IsObnovikFav default to 0.
                item.ID = ToInt(GetAttribute(child, "id"));
                item.ParentID = ToInt(GetAttribute(child, "parentId"));
                item.Name = GetAttribute(child, "name");
                item.OriginalName = GetAttribute(child, "originalName");
                item.Path = GetAttribute(child, "path");
                item.Url = GetAttribute(child, "url");
                item.Icon = GetAttribute(child, "icon");
                // Only the exact string "1" marks a folder; anything else, including a missing
                // attribute, gives a bookmark.
                item.IsFolder = GetAttribute(child, "isFolder") == "1";
                item.Position = ToInt(GetAttribute(child, "position"));
                string createTime = GetAttribute(child, "createTime");
                // An absent or empty createTime keeps the constructor's current time, so
                // CreateTime stays parseable.
                if (!String.IsNullOrEmpty(createTime))
                {
                    item.CreateTime = createTime;
                }
                item.UpdateTime = GetAttribute(child, "updateTime");
                item.Type = GetAttribute(child, "type");
                item.IsObnovikFav = ToInt(GetAttribute(child, "isObnovikFav"));
                // ObjectID, IsBest, EditType and the tree links are not stored, so each item read
                // here has a fresh GUID and no Parent.
                this.List.Add(item);
            }
        }

        #region 属性
        /// <summary>
        /// 书签来源（ie, 360se, chrome, obnovik）
        /// </summary>
        public string Source
        {
            get { return _Source; }
            set { _Source = value; }
        }
        /// <summary>
        /// 书签列表
        /// </summary>
        public List<BookmarkItem> List
        {
            get { return _List; }
            set { _List = value; }
        }
        /// <summary>
        /// 最近一次和备份比较的结果（Nothing：没有改变）
        /// </summary>
        public EditType CompareResult
        {
            get { return _CompareResult; }
        }
        #endregion

        /// <summary>
        /// 和备份比较，设置每个书签的编辑类型。
        /// 按路径、名称、是否目录查找备份：找不到或URL不同为Add(=Update)，其所在的目录也为Add；相同为NoEdit；
        /// 只在备份中的书签作为Delete添加到列表的末尾。
        /// </summary>
        /// <param name="backup">备份的书签列表</param>
        /// <returns>比较结果</returns>
        public EditType Compare(List<BookmarkItem> backup)
        {
            _CompareResult = EditType.Nothing;
            // A copy is used so that matched entries can be removed without changing the caller's
            // list; a null backup counts as empty, which makes every item an addition.
            List<BookmarkItem> rest = (backup == null ? new List<BookmarkItem>() : new List<BookmarkItem>(backup));
            List<BookmarkItem> changed = new List<BookmarkItem>();
            foreach (BookmarkItem item in this.List)
            {
                int index;
                // Matching uses path, name and the folder flag; index locates the match in rest so
                // it can be removed.
                BookmarkItem old = BookmarkSyncUtil.GetBookmark(rest, item.Path, item.Name, item.IsFolder, out index);
                if (old == null)
                {
                    changed.Add(item);
                }
                else
                {
                    // Removing the match pairs backup entries one to one, so two identical items
                    // need two backup entries before both count as unchanged.
                    rest.RemoveAt(index);
                    // A folder only needs to be found; for a bookmark only the URL is compared, so
                    // a renamed bookmark shows up as one Add plus one Delete.
                    if (!item.IsFolder && item.Url != old.Url)
                    {
                        changed.Add(item);
                    }
                    else
                    {
                        item.EditType = EditType.NoEdit;
                    }
                }
            }
            foreach (BookmarkItem item in changed)
            {
                // The parent walk stops at the first ancestor already marked Add and assumes that
                // ancestor's own ancestors are marked too. It follows Parent links, so items never
                // linked by GetChildrenFrom mark only themselves. For example, a bookmark in /A/B
                // with a new URL makes the bookmark, B and A all Add.
                item.EditType = EditType.Add;
                //改变了的书签的上级目录也要更新
                for (BookmarkItem tmp = item.Parent; tmp != null && tmp.EditType != EditType.Add; tmp = tmp.Parent)
                {
                    tmp.EditType = EditType.Add;
                }
                _CompareResult = EditType.Update;
            }
            // Unmatched backup items are the deleted ones. They are appended as the same objects,
            // so their EditType also changes inside the backup list, and WriteTo later skips them.
            foreach (BookmarkItem item in rest)
            {
                item.EditType = EditType.Delete;
                this.List.Add(item);
                _CompareResult = EditType.Update;
            }
            return _CompareResult;
        }

        /// <summary>
        /// 把书签列表写入xml（删除的书签不写入）
        /// </summary>
        /// <param name="parent">父元素</param>
        /// <param name="saveOriginal">true：修正过的书签保存源名称</param>
        public void WriteTo(XmlElement parent, bool saveOriginal)
        {
            XmlElement itemsEle = parent.OwnerDocument.CreateElement("BookmarkItems");
            parent.AppendChild(itemsEle);
            SetAttribute(itemsEle, "source", this.Source);
            foreach (BookmarkItem item in this.List)
            {
                // Items that Compare marked Delete are left out, so the saved list holds only
                // current items.
                if (item.EditType == EditType.Delete)
                {
                    continue;
                }
                XmlElement itemEle = parent.OwnerDocument.CreateElement("BookmarkItem");
                itemsEle.AppendChild(itemEle);
                SetAttribute(itemEle, "id", item.ID.ToString());
                SetAttribute(itemEle, "parentId", item.ParentID.ToString());
                // With saveOriginal, a corrected item is saved under its OriginalName and no
                // originalName attribute is written, so reading it back gives OriginalName null.
                if (saveOriginal && !String.IsNullOrEmpty(item.OriginalName))
                {
                    SetAttribute(itemEle, "name", item.OriginalName);
                }
                else
                {
                    SetAttribute(itemEle, "name", item.Name);
                    SetAttribute(itemEle, "originalName", item.OriginalName);
                }
                SetAttribute(itemEle, "path", item.Path);
                SetAttribute(itemEle, "url", item.Url);
                SetAttribute(itemEle, "icon", item.Icon);
                SetAttribute(itemEle, "isFolder", item.IsFolder ? "1" : "0");
                SetAttribute(itemEle, "position", item.Position.ToString());
                SetAttribute(itemEle, "createTime", item.CreateTime);
                SetAttribute(itemEle, "updateTime", item.UpdateTime);
                SetAttribute(itemEle, "type", item.Type);
                SetAttribute(itemEle, "isObnovikFav", item.IsObnovikFav.ToString());
            }
        }

        /// <summary>
        /// 属性值为null时不写入
        /// </summary>
        private static void SetAttribute(XmlElement ele, string name, string value)
        {
            if (value != null)
            {
                ele.SetAttribute(name, value);
            }
        }

        /// <summary>
        /// 没有该属性时为null
        /// </summary>
        private static string GetAttribute(XmlElement ele, string name)
        {
            return ele.HasAttribute(name) ? ele.GetAttribute(name) : null;
        }

        private static int ToInt(string value)
        {
            int ret;
            // TryParse sets ret to 0 on failure, for example for null or "abc", and its success
            // flag is ignored.
            int.TryParse(value, out ret);
            return ret;
        }
    }
}
