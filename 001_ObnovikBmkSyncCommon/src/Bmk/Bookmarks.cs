/*
 * Holds one bookmark collection (its header and item list), loads and saves it as XML, mirrors it
 * into a backup store through the subclass's DAO, and renames items so every favourites path stays
 * within the length limits. Subclasses supply the DAO and the browser read and write methods; the
 * base class supplies the backup transactions and the name fixing. FixBookmarks walks the list and
 * calls FixBookmarkFolder or FixBookmarkFile. These shorten a name with SubBookmarkName, add a
 * numeric suffix with GetNewBookmarkName, or hand the problem to the parent through
 * FixBookmarkByParent, which calls them again. Fixed items keep their first name in OriginalName
 * and are recorded once per ID in FixedBookmarks.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.IO;
using System.Collections;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    /// <summary>
    /// 浏览器Eben收藏夹目录及书签的基类。
    /// </summary>
    public abstract class Bookmarks
    {
        /// <summary>
        /// Eben收藏夹目录
        /// </summary>
        private Bookmarks _ObnovikBookmarks;
        /// <summary>
        /// 父目录
        /// </summary>
        private Bookmarks _Parent;
        /// <summary>
        /// 书签备份管理
        /// </summary>
        public abstract BookmarksBackupDAO BookmarksBackupDAO { get; set; }

        /// <summary>
        /// 书签文件头部信息
        /// </summary>
        private BookmarkHeadInfo _HeadInfo = new BookmarkHeadInfo();
        /// <summary>
        /// 书签列表
        /// </summary>
        private BookmarkItems _Items = new BookmarkItems();
        /// <summary>
        /// 书签文件头部信息
        /// </summary>
        public BookmarkHeadInfo HeadInfo
        {
            get { return _HeadInfo; }
            set { _HeadInfo = value; }
        }
        /// <summary>
        /// 书签列表
        /// </summary>
        public BookmarkItems Items
        {
            get { return _Items; }
            set { _Items = value; }
        }
        /// <summary>
        /// Eben收藏夹目录
        /// </summary>
        public Bookmarks ObnovikBookmarks
        {
            get { return _ObnovikBookmarks; }
            set { _ObnovikBookmarks = value; }
        }
        /// <summary>
        /// 父目录
        /// </summary>
        public Bookmarks Parent
        {
            get { return _Parent; }
        }
        /// <summary>
        /// 是否启用同步
        /// </summary>
        public virtual bool EnableSync
        {
            get { return true; }
        }

        /// <summary>
        /// 当前Items.List中最大的ID值
        /// </summary>
        private int _MaxID = -1;
        /// <summary>
        /// 当前Items.List中最大的ID值。
        /// -1：未设置过
        /// </summary>
        public virtual int MaxID
        {
            get { return _MaxID; }
            set { _MaxID = value; }
        }

        /// <summary>
        /// 被修正的书签(名称被截短的书签)列表。
        /// KEY: ID, Value: 被修正的书签 。
        /// </summary>
        private Hashtable _FixedBookmarks = new Hashtable();
        /// <summary>
        /// 被修正的书签(名称被截短的书签)列表。
        /// KEY: ID, Value: 被修正的书签 。
        /// </summary>
        public Hashtable FixedBookmarks
        {
            get { return _FixedBookmarks; }
            set { _FixedBookmarks = value; }
        }

        /// <summary>
        /// 空构造函数
        /// </summary>
        public Bookmarks()
        {
            // Fills the header of a new, empty collection: the logged-in account, the
            // operating-system user, a fixed creator string, and the local time formatted as
            // "yyyy-MM-dd HH:mm:ss".
            this.HeadInfo.MindCloudAccount = MindCloud.MindCloudProperty.LoginUser;
            this.HeadInfo.BrowserUser = Environment.UserName;
            this.HeadInfo.Creater = "winBM";
            this.HeadInfo.SyncTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }

        /// <summary>
        /// 通过xml从文件加载书签
        /// </summary>
        /// <param name="filename"></param>
        public Bookmarks(string filename)
        {
            XmlDocument doc = new XmlDocument();
            // With a null resolver, Load does not fetch external DTDs or entities that the file
            // refers to.
            doc.XmlResolver = null;
            doc.Load(filename);
            // Parent links are set only after both sections are read, because they are computed
            // from the loaded Items list.
            if (doc.ChildNodes != null && doc.ChildNodes.Count > 0)
            {
                foreach (XmlNode nd in doc.ChildNodes)
                {
                    // Only top-level elements named Bookmarks are read. Inside them only HeadInfo
                    // and BookmarkItems are used, other elements are ignored, and a repeated
                    // section replaces the one read before it.
                    if (nd.NodeType == XmlNodeType.Element && nd.Name == "Bookmarks"
                        && nd.ChildNodes != null && nd.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode cnd in nd.ChildNodes)
                        {
                            if (cnd.NodeType == XmlNodeType.Element)
                            {
                                switch (cnd.Name)
                                {
                                    case "HeadInfo":
                                        this.HeadInfo = new BookmarkHeadInfo(cnd as XmlElement);
                                        break;
                                    case "BookmarkItems":
                                        this.Items = new BookmarkItems(cnd as XmlElement);
                                        break;
                                }
                            }
                        }
                    }
                }
                //设置书签Parent
                this.SetBookmarkParent();
            }
        }

        #region ***** Favorites 根目录 *****
        /// <summary>
        /// eben收藏夹中的根目录路径。
        /// 备注：eben收藏夹与浏览器其他收藏夹结构一样，因此统一此处定义
        /// </summary>
        private string _IEObnovikFavoriesPath;
        /// <summary>
        /// 浏览器收藏夹的根目录路径。
        /// 备注：在浏览器收藏夹中进行扫描，必须入参于此目录下。
        /// 重载该方法是因为浏览器新建eben文件夹，必须在收藏夹中
        /// </summary>
        public string IERootFavoriesPath
        {
            get
            {
                // Picks the root that the length checks add in front of each item path. A
                // collection whose Items source is "obnovik" uses the Obnovik folder; any other
                // source, or a null Items, uses the user's Favorites special folder.
                if (this.Items != null && this.Items.Source == "obnovik")
                {
                    return this.IEObnovikFavoriesPath;
                }
                else
                {
                    return Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
                }
            }
        }
        /// <summary>
        /// eben收藏夹中的根目录路径。
        /// </summary>
        public string IEObnovikFavoriesPath
        {
            get
            {
                // The path is computed once and cached, and the setter can replace the cached
                // value. BookmarkSyncUtil locates the folder and then creates it. One trailing "/"
                // is removed, so "D:/Fav/Obnovik/" is cached as "D:/Fav/Obnovik".
                if (_IEObnovikFavoriesPath == null)
                {
                    _IEObnovikFavoriesPath = BookmarkSyncUtil.GetObnovikFavoritesInIE();
                    _IEObnovikFavoriesPath = BookmarkSyncUtil.CreateObnovikFavoritesInIE(_IEObnovikFavoriesPath);
                    if (_IEObnovikFavoriesPath.Substring(_IEObnovikFavoriesPath.Length - 1) == "/")
                    {
                        _IEObnovikFavoriesPath = _IEObnovikFavoriesPath.Substring(0, _IEObnovikFavoriesPath.Length - 1);
                    }
                }
                return _IEObnovikFavoriesPath;
            }
            set
            {
                _IEObnovikFavoriesPath = value;
            }
        }

        #endregion

        #region ***** LastBookmarkFileName-最近上传的收藏夹文件名 *****
        /// <summary>
        /// 最近上传的收藏夹文件名
        /// </summary>
        private string _LastBookmarkFileName;
        /// <summary>
        /// 最近上传的收藏夹文件名
        /// </summary>
        public string LastBookmarkFileName
        {
            get { return _LastBookmarkFileName; }
            set { _LastBookmarkFileName = value; }
        }
        #endregion

        /// <summary>
        /// 通过xml保存书签
        /// </summary>
        /// <param name="filename"></param>
        public void Save(string filename)
        {
            //默认保存源名称
            this.Save(filename, true);
        }
        /// <summary>
        /// 通过xml保存书签
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="saveOriginal"></param>
        public void Save(string filename, bool saveOriginal)
        {
            XmlDocument doc = new XmlDocument();
            XmlDeclaration global = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            doc.AppendChild(global);

            XmlElement root = doc.CreateElement("Bookmarks");
            doc.AppendChild(root);

            this.HeadInfo.WriteTo(root);
            // When saveOriginal is true, UpdateOriginalName works on the list before it is
            // written, and the items it returns are the ones whose names must also change in the
            // backup.
            List<BookmarkItem> resetNames = null;
            if (saveOriginal)
            {
                //还原名称
                resetNames = BookmarkSyncUtil.UpdateOriginalName(this.Items.List);
            }
            // The XML file is written before the backup is touched, so a later backup failure
            // leaves the file already saved.
            this.Items.WriteTo(root, saveOriginal);
            doc.Save(filename);

            // A transaction opens only when at least one name was restored; otherwise the DAO is
            // left as it is.
            if (resetNames != null)
            {
                //如果有名称进行过还原，则应该同步修改本地保存的数据。
                if(resetNames.Count > 0)
                {
                    this.BookmarksBackupDAO.BeginTransaction();
                    try
                    {
                        foreach (BookmarkItem item in resetNames)
                        {
                            // Each backup row is updated by ID with the item's OriginalName and
                            // its current Name.
                            this.BookmarksBackupDAO.UpdateBookmarkItemName(item.ID, item.OriginalName, item.Name);
                            Util.Logger.GetRoot().Info("更新了备份文件中的目录: title = " + item.Name + ", original_title = " + item.OriginalName + " where id = " + item.ID);
                        }
                        //提交数据库更新
                        this.BookmarksBackupDAO.Commit();
                    }
                    catch (Exception ex)
                    {
                        // If any update fails, all of them are rolled back and the exception
                        // reaches the caller.
                        this.BookmarksBackupDAO.Rollback();
                        throw ex;
                    }
                    finally
                    {
                        // Every transactional method drops its DAO afterwards; subclasses such as
                        // BookmarksObnovik create a new one on next access.
                        this.BookmarksBackupDAO = null;
                    }
                }
            }
        }

        /// <summary>
        /// 从浏览器中读取书签(抽象)
        /// </summary>
        public virtual void ReadFromBrowser()
        {
        }

        /// <summary>
        /// 将本对象写入浏览器(抽象)
        /// </summary>
        public virtual void WriteToBrowser()
        {
        }

        /// <summary>
        /// 备份书签
        /// </summary>
        public virtual void Backup()
        {
            // Rebuilds the backup from scratch in one transaction: every row is deleted, then the
            // current list is inserted again.
            this.BookmarksBackupDAO.BeginTransaction();
            try
            {
                // The source name appears only in log text; it is an empty string when Items is
                // null.
                string brokerName = (this.Items != null ? this.Items.Source : "");
                //删除全部数据
                this.BookmarksBackupDAO.DeleteBookmarkItems();
                //由末尾向前插入(避免索引重复导致保存错误)
                for (int i = Items.List.Count - 1; i >= 0; i--)
                {
                    BookmarkItem item = Items.List[i];
                    string bmkName = null;
                    // Name used in the log: a folder's Path already names it, while a bookmark
                    // joins its Path and Name.
                    if (item.IsFolder)
                    {
                        bmkName = item.Path;
                    }
                    else
                    {
                        bmkName = FileUtil.CombinePath(item.Path, item.Name);
                    }
                    // Only Add, NoEdit and SoftDeleted items are inserted. Items with any other
                    // edit type are left out of the rebuilt backup.
                    switch (item.EditType)
                    {
                        case EditType.Add:
                        case EditType.NoEdit://由于已经全部删除了，就应该当新增处理，因为后面需要按照新增比较的方式进行插入。
                        case EditType.SoftDeleted://当某些只存备份的软件版专属书签将会是这种状态:不是不常用的书签,也不是新增书签.
                            // A failed insert is only logged and the loop goes on, so the commit
                            // still keeps the other rows.
                            try
                            {
                                this.BookmarksBackupDAO.InsertBookmarkItem(item);
                                Util.Logger.GetRoot().Info("更新了" + brokerName + "备份书签[" + bmkName + "]. [" + item.EditType.ToString() + "]");
                            }
                            catch (Exception err)
                            {
                                Util.Logger.GetRoot().Error("更新" + brokerName + "备份书签出错：" + bmkName + ". [" + item.EditType.ToString() + "]", err);
                            }
                            break;
                    }
                }
                this.BookmarksBackupDAO.Commit();
            }
            catch (Exception ex)
            {
                // A failure outside the per-item inserts, such as in the delete or the commit,
                // rolls back everything, including the delete.
                this.BookmarksBackupDAO.Rollback();
                throw ex;
            }
            finally
            {
                this.BookmarksBackupDAO = null;
            }
        }
        /// <summary>
        /// 初始化Eben收藏夹
        /// </summary>
        protected void InitObnovikBookmarks()
        {
            this.ObnovikBookmarks = new BookmarksObnovik();
            // The Obnovik collection's Parent points back to this browser, so its WriteToBrowser
            // can skip the browser it came from.
            this.ObnovikBookmarks._Parent = this;
            // The Obnovik collection takes this collection's revision. Its source "obnovik" makes
            // its IERootFavoriesPath point at the Obnovik folder rather than at the Favorites
            // folder.
            this.ObnovikBookmarks.HeadInfo.Revision = this.HeadInfo.Revision;
            this.ObnovikBookmarks.Items.Source = "obnovik";
        }
        /// <summary>
        /// 读取浏览器书签文件后，先进行备份，然后进行比较
        /// </summary>
        public virtual void CompareBackup()
        {
            // Requires ObnovikBookmarks to be set, for example by InitObnovikBookmarks; this
            // collection is compared with its own backup first.
            this.CompareBackupSelf();//自己的备份
            // The Obnovik list is compared against its own backup, which its DAO reads
            // independently of this browser's DAO.
            List<BookmarkItem> ebenbakList = this.ObnovikBookmarks.BookmarksBackupDAO.GetBookmarkItems();//eben的备份
            this.ObnovikBookmarks.Items.Compare(ebenbakList);//自己和eben比较
        }
        /// <summary>
        /// 读取浏览器书签文件后，先进行备份，然后进行比较(自己备份)
        /// </summary>
        public virtual void CompareBackupSelf()
        {
            // The backup is read in full and handed to Items.Compare. No transaction is opened and
            // the DAO is not cleared, so a later transactional call reuses the same instance.
            List<BookmarkItem> bakList = this.BookmarksBackupDAO.GetBookmarkItems();
            this.Items.Compare(bakList);
        }

        /// <summary>
        /// 设置所有的书签ID。eben同步时必须都调一次！！
        /// </summary>
        public virtual void SetBookmarkID()
        {
            // Numbering is delegated to BookmarkSyncUtil. ResetBackupBookmarkID runs the same call
            // on the backup rows so that both sides end up with matching IDs.
            BookmarkSyncUtil.SetBookmarkID(this.Items.List);
        }
        /// <summary>
        /// 设置所有的书签Paernt。eben同步时必须都调一次！！
        /// </summary>
        public virtual void SetBookmarkParent()
        {
            // Parent links are built from 0 with the root abbreviation that GetShortFavorites
            // returns; subclasses override that abbreviation.
            BookmarkSyncUtil.SetBookmarkParent(this.Items.List, 0, GetShortFavorites());
        }
        /// <summary>
        /// Favorites根目录在xml文件以及云端存储中的缩写。各个浏览器Override覆盖此方法。
        /// 而且也只有Eben的Items会调用到此方法
        /// </summary>
        /// <returns></returns>
        public virtual string GetShortFavorites()
        {
            return "/";
        }
        /// <summary>
        /// 重置备份文件中的ID和Parent。
        /// 备注：由于存储的数据ID是按列表顺序递增的数字，因此将来如果减少软件版专属书签，将导致书签顺序变化，
        /// 因此必须按此方法重置备份中的ID和Parent，以保证备份中的ID与书签列表中的ID保持一致。
        /// </summary>
        public virtual void ResetBackupBookmarkID()
        {
            // The backup rows are read before the transaction and renumbered in memory with the
            // same helpers as the live list. Every row is then written back inside one
            // transaction.
            List<BookmarkItem> bookmarkItems = this.BookmarksBackupDAO.GetBookmarkItems();
            //设置书签ID
            BookmarkSyncUtil.SetBookmarkID(bookmarkItems);
            //设置书签Parent
            BookmarkSyncUtil.SetBookmarkParent(bookmarkItems, 0, GetShortFavorites());

            //开始更新
            this.BookmarksBackupDAO.BeginTransaction();
            try
            {
                foreach (BookmarkItem item in bookmarkItems)
                {
                    //更新
                    this.BookmarksBackupDAO.UpdateBookmarkItem(item);
                }
                //提交
                this.BookmarksBackupDAO.Commit();
            }
            catch (Exception ex)
            {
                this.BookmarksBackupDAO.Rollback();
                throw ex;
            }
            finally
            {
                this.BookmarksBackupDAO = null;
            }
        }
        /// <summary>
        /// 根据同步后的Items的Path更新备份路径(同步后) - 覆盖信息四
        /// </summary>
        /// <param name="newPathList">同步后，需要在备份文件中更新的路径ID列表</param>
        public virtual void UpdateBackupBookmarkPath(Hashtable newPathList)
        {
            // An empty table opens no transaction and leaves the DAO in place.
            if (newPathList.Count > 0)
            {
                this.BookmarksBackupDAO.BeginTransaction();
                try
                {
                    IDictionaryEnumerator etor = newPathList.GetEnumerator();
                    while (etor.MoveNext())
                    {
                        // The key is parsed through ToString, so a boxed int and a numeric string
                        // both work. A non-numeric key throws inside the try, which rolls back the
                        // whole update.
                        int id = int.Parse(etor.Key.ToString());
                        BookmarkItem item = etor.Value as BookmarkItem;
                        // An entry whose value is not a BookmarkItem, or has no OriginalName, is
                        // skipped with a warning instead of failing the batch.
                        if (item == null)
                        {
                            Util.Logger.GetRoot().Warn("无效的新路径ID：" + id);
                            continue;
                        }
                        if (item.OriginalName == null)
                        {
                            Util.Logger.GetRoot().Warn("无效的新路径ID：" + id + ", Name: " + item.Name);
                            continue;
                        }
                        // The stored name is taken from the item's Path through
                        // FileUtil.GetPathName, not from item.Name.
                        this.BookmarksBackupDAO.UpdateBookmarkItemName(id, item.OriginalName, FileUtil.GetPathName(item.Path));
                    }
                    //提交数据库更新
                    this.BookmarksBackupDAO.Commit();
                }
                catch (Exception ex)
                {
                    this.BookmarksBackupDAO.Rollback();
                    throw ex;
                }
                finally
                {
                    this.BookmarksBackupDAO = null;
                }
            }
        }
        /// <summary>
        /// 根据同步后的Items的Path更新备份路径(同步后)
        /// </summary>
        /// <param name="newPathList">同步后，需要在备份文件中更新的路径ID列表</param>
        public virtual void UpdateBackupBookmarkPath(List<BookmarkItem> newPathList)
        {
            if (newPathList.Count > 0)
            {
                this.BookmarksBackupDAO.BeginTransaction();
                try
                {
                    foreach (BookmarkItem item in newPathList)
                    {
                        // Unlike the Hashtable overload, this one skips both null and empty
                        // OriginalName values, and it stores item.Name directly.
                        if (!string.IsNullOrEmpty(item.OriginalName))
                        {
                            this.BookmarksBackupDAO.UpdateBookmarkItemName(item.ID, item.OriginalName, item.Name);
                        }
                    }
                    //提交数据库更新
                    this.BookmarksBackupDAO.Commit();
                }
                catch (Exception ex)
                {
                    this.BookmarksBackupDAO.Rollback();
                    throw ex;
                }
                finally
                {
                    this.BookmarksBackupDAO = null;
                }
            }
        }

        /// <summary>
        /// 修正浏览器书签(只有自己的书签列表，不能修正其他书签)。
        /// 方案：
        ///     1.超过长度限制的书签将会被重命名，目录不会改名
        ///     1.1获取完整路径太长的书签列表。
        ///         目录改名的缩短长度和书签一样，因为目录可能存在多个子书签影响重新生成名称。
        ///     1.2对每个书签，取消末尾1-3字符直至满足长度要求，可能涉及遍历所有书签列表；如果名字已存在，则最后加上ID(必须有ID，必须保证唯一)。
        ///     1.3修正是允许的，因为修正只能对Favorites的Items进行，而不能对其他书签操作。
        /// </summary>
        public void FixBookmarks()
        {
            if (this.Items == null)
            {
                return;
            }
            // Each item is handled in its own try block, so a failure is logged and the rest of
            // the list is still fixed.
            foreach (BookmarkItem item in Items.List)
            {
                try
                {
                    if (item.IsFolder)
                    {
                        FixBookmarkFolder(item);
                    }
                    else
                    {
                        //文件名中是否有不能用的字符
                        string newName = FileUtil.RemoveInvalidFileNameChars(item.Name);
                        // Only a name that RemoveInvalidFileNameChars changed is touched.
                        // OriginalName is set only while it is still null, so repeated fixes keep
                        // the very first name.
                        if (newName != item.Name)
                        {
                            //原始名字不等于空表示名字运行过修正
                            if(item.OriginalName == null)
                            {
                                item.OriginalName = item.Name;
                            }
                            item.Name = newName;
                            // Removing invalid characters can leave nothing, for a name made only
                            // of such characters; UpdateBookmarkEmptyName then gives the item a
                            // name.
                            if (item.Name == "")
                            {
                                //名字为空，改名
                                BookmarkSyncUtil.UpdateBookmarkEmptyName(item);
                            }
                            //修正列表增加
                            BookmarkItem old = _FixedBookmarks[item.ID] as BookmarkItem;
                            // The Hashtable indexer returns null for a missing key, and Add throws
                            // for a key that already exists, so each ID is added only once.
                            if (old == null)
                            {
                                _FixedBookmarks.Add(item.ID, item);
                            }
                            Util.Logger.GetRoot().Warn("修正了" + this.Items.Source + "书签：" + FileUtil.CombinePath(item.Path, item.OriginalName) + " -> " + item.Name);
                        }
                        // The length check runs for every bookmark, whether or not its characters
                        // were changed.
                        FixBookmarkFile(item);
                    }
                }
                catch (Exception err)
                {
                    if (!item.IsFolder)
                    {
                        Util.Logger.GetRoot().Error("修正" + this.Items.Source + "书签出错：" + Util.FileUtil.CombinePath(item.Path, item.Name), err);
                    }
                    else
                    {
                        Util.Logger.GetRoot().Error("修正" + this.Items.Source + "目录出错：" + item.Path, err);
                    }
                }
            }
        }
        /// <summary>
        /// 修正没有进入到书签名称的文件，因为Hashtable是集合遍历,上面的FixBookmarks()方法内部修正了文件夹名称，并且文件夹修改后有可能就进入文件名称检测；
        /// 因此再次调用此方法进行文件名称检测，但是检测之前需要先让当前文件的父书签不越界
        /// </summary>
        /// <param name="item">书签文件</param>
        /// <returns>true：修正成功；false：修正失败</returns>
        protected bool FixBookmarkFile(BookmarkItem item)
        {
            // The parent folder is fixed first, because the bookmark's full path includes it. A
            // parent whose Name is null is not fixed.
            if(item.Parent != null && item.Parent.Name != null)
            {
                if (!FixBookmarkFolder(item.Parent))
                {
                    Util.Logger.GetRoot().Error("因为修正父目录失败，无法修正书签：" + FileUtil.CombinePath(item.Path, item.Name));
                    return false;
                }
            }
            Util.Logger.GetRoot().Debug("正在修正" + this.Items.Source + "书签：" + Util.FileUtil.CombinePath(item.Path, item.Name) + "......");
            bool ok = true;
            // Full path is the favourites root, then the item's Path, then its Name.
            string path = FileUtil.CombinePath(FileUtil.CombinePath(IERootFavoriesPath, item.Path), item.Name);
            string ext = ".url";
            // Works out how far the path runs over 259 characters once the ".url" extension is
            // added. A 262-character path gives 262 + 4 - 259 = 7, so seven characters are cut
            // from the end of the name.
            int delLen = path.Length + ext.Length - 259;
            if (delLen > 0)
            {
                if(item.OriginalName == null)
                {
                    item.OriginalName = item.Name;
                }
                item.Name = item.Name.Substring(0, item.Name.Length - delLen);
                //名称修正后，在不同目录下，如果名称已存在，需要继续修正名字 Added on 2013-3-15 
                if (BookmarkSyncUtil.ExistNameInSiblings(item))
                {
                    //首先进行末尾删除名字方式修正
                    if (!SubBookmarkName(item, 3))
                    {
                        //如果末尾删除方式无法修正，则需在名称末尾添加"(1、2、3、4……)"后缀，直至满足条件
                        if(item.Name.Length <= 3)
                        {
                            //名字长度太小了 无法继续往下添加，所以直接失败
                            ok = false;
                        }
                        else
                        {
                            // The numeric suffix is tried only when more than three characters
                            // remain; at three or fewer the fix fails.
                            ok = GetNewBookmarkName(item);
                        }
                    }
                }
                // Only a successful fix is recorded. On failure, the shortened Name and the
                // OriginalName stay set on the item.
                if (ok)
                {
                    //修正列表增加
                    BookmarkItem old = _FixedBookmarks[item.ID] as BookmarkItem;
                    if (old == null)
                    {
                        _FixedBookmarks.Add(item.ID, item);
                    }
                    //多目录名称重复需要修正的也只会进行一次日志打印
                    Util.Logger.GetRoot().Warn("修正了书签：" + FileUtil.CombinePath(item.Path, item.OriginalName) + " -> " + item.Name);
                }
                else
                {
                    Util.Logger.GetRoot().Warn("无法修正书签：" + FileUtil.CombinePath(item.Path, item.Name));
                }
            }
            return ok;
        }
        /// <summary>
        /// 修正没有进入到书签名称的书签目录,因为Hashtable是集合遍历
        /// </summary>
        /// <param name="item">书签目录</param>
        /// <returns>true：修正成功；false：修正失败</returns>
        protected bool FixBookmarkFolder(BookmarkItem item)
        {
            // Room left for folder names under the root within a 247-character folder limit, minus
            // one for the separator. A root that leaves no room throws, and the exception reaches
            // the caller.
            int fixLen = 247 - IERootFavoriesPath.Length - 1;
            if (fixLen <= 0)
            {
                throw new Exception("根目录太长，无法保存书签：" + IERootFavoriesPath);
            }
            bool ok = true;
            // An item with ID 0 is never renamed and counts as fixed.
            if (item.ID == 0)
            {
                return ok;
            }
            Util.Logger.GetRoot().Debug("正在修正" + this.Items.Source + "目录：" + item.Path + "......");
            string path = item.Path;
            // A trailing "/" on Path is dropped before the root is added, so it is not counted in
            // the length.
            if (path.Substring(path.Length - 1) == "/")
            {
                path = path.Substring(0, path.Length - 1);
            }
            path = FileUtil.CombinePath(IERootFavoriesPath, path);
            if (path.Length > 247)
            {
                //最大的目录名
                string maxDir = path.Substring(0, 247);
                string[] paths = maxDir.Split(new string[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
                string[] paths2 = path.Split(new string[] { "/", "\\" }, StringSplitOptions.RemoveEmptyEntries);
                //如果截取后的目录层数不一致，由父目录进行修正
                if (paths.Length != paths2.Length)
                {
                    return FixBookmarkByParent(item);
                }
                string newname = paths[paths.Length - 1];  //最大名字
                if (item.OriginalName == null)
                {
                    item.OriginalName = item.Name;
                }
                item.Name = newname;
                //如果父目录子级为空、或者当前目录改名后无重名，直接修正目录成功(只有父目录为空不能判断根目录，而且父目录一定有至少一级子目录)
                if (item.Parent == null || item.Parent.Children == null || item.Parent.Children.Count == 0
                    || !BookmarkSyncUtil.ExistNameInSiblings(item))
                {
                    //改了目录名，当初始化时，记录了目录没有更新最新的
                    item.Path = item.GetPath();
                }
                else
                {
                    //截取不够长名字至法定长度
                    if (!SubBookmarkName(item, 3))
                    {
                        //如果末尾删除方式无法修正，则需在名称末尾添加"(1、2、3、4……)"后缀，直至满足条件
                        if (item.Name.Length <= 3)
                        {
                            //名字长度太小了 无法继续往下添加，所以直接失败
                            ok = false;
                        }
                        else
                        {
                            // Same fallback as for bookmarks: up to three trailing characters are
                            // cut, then a numeric suffix is tried if more than three characters
                            // remain.
                            ok = GetNewBookmarkName(item);
                        }
                    }
                }
                // On success, the stored paths of the children are rebuilt under the new folder
                // name before the folder is recorded.
                if (ok)
                {
                    //递归名称过程中已经进行路径更新了，最后需要更新子列表的路径
                    BookmarkSyncUtil.UpdateChildrenBookmarkPath(item);
                    //修正列表增加
                    BookmarkItem old = _FixedBookmarks[item.ID] as BookmarkItem;
                    if (old == null)
                    {
                        _FixedBookmarks.Add(item.ID, item);
                    }
                    Util.Logger.GetRoot().Warn("修正了目录：" + item.Path + " <- " + item.OriginalName);
                }
                else
                {
                    Util.Logger.GetRoot().Warn("无法修正目录：" + item.Path);
                }
            }
            return ok;
        }
        /// <summary>
        /// 从名称的末尾删除字段，直至满足名称全路径的长度限制
        /// 不允许删除子目录以及文件名超过3个字符以下(都有报错，VISTA还有路径无效字符串，)
        /// </summary>
        /// <param name="item">源目录</param>
        /// <param name="maxSubLen">最大允许删除多少字段[1,N]</param>
        /// <returns>true:修正成功；false:修正失败</returns>
        private bool SubBookmarkName(BookmarkItem item, int maxSubLen)
        {
            // Keeps the starting name and tries cutting 1, 2, and so on up to maxSubLen characters
            // from it, checking each try against the siblings. For example, "Reports" with
            // maxSubLen 3 tries "Report", then "Repor", then "Repo". The first free name wins, and
            // false is returned if all of them clash.
            string bookmarkName = item.Name;
            //从名称的末尾删除字段，直至满足名称全路径的长度限制
            //不允许删除子目录以及文件名超过3个字符以下(都有报错，VISTA还有路径无效字符串，)
            for (int i = 1; i <= maxSubLen; i++)
            {
                //如果名称长度小于等于0(0不行，因为String.Substring(0, 0)会出错，而且名称为""无意义)，可以确认父书签没有越界，但是名字没有找到合适的name,所以递归回父书签
                if(bookmarkName.Length - i <= 0)
                {
                    //再次检测父书签的名字合法性
                    item.Name = bookmarkName;
                    // When the next cut would leave an empty name, the starting name is put back
                    // and its parent is shortened instead; the result of that retry is returned.
                    item.Path = item.GetPath();
                    return FixBookmarkByParent(item);
                }
                item.Name = bookmarkName.Substring(0, bookmarkName.Length - i);
                //名称修正后，在不同目录下，如果名称已存在，需要继续修正名字 Added on 2013-3-15 
                if (!BookmarkSyncUtil.ExistNameInSiblings(item))
                {
                    //如果是目录，还需解析子目录的路径
                    if(item.IsFolder)
                    {
                        // A renamed folder also needs its own Path and its children's paths
                        // rebuilt; a bookmark needs no path change.
                        item.Path = item.GetPath();
                        BookmarkSyncUtil.UpdateChildrenBookmarkPath(item);
                    }
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// 修正后缀是否添加"(1、2、3、4……)"后缀，直至满足条件(不允许删除子目录和书签名称长度超过3个字符以下)
        /// </summary>
        /// <param name="item">带修正目录/书签</param>
        /// <returns>true:修正成功</returns>
        private bool GetNewBookmarkName(BookmarkItem item)
        {
            //修正的原始名称
            string bookmarkName = item.Name;
            // The first suffix number comes from FileUtil.GetNewNameNum on the current name; each
            // clash moves on to the next number.
            int startNum = FileUtil.GetNewNameNum(bookmarkName);
            do
            {
                // A suffix with n digits trims n - 1 characters from the base name. For example,
                // "News" with 12 has two digits, so 4 - 1 = 3 characters are kept, giving
                // "New(12)"; with 5 the result is "News(5)".
                int addStrLen = startNum.ToString().Length;
                //如果数字长度大于1，则需要再次削减原始名称，以保证满足长度限制
                if (addStrLen > 1)
                {
                    int subLen = bookmarkName.Length - (addStrLen - 1);
                    // If trimming would leave no base name, the original is restored and the
                    // parent is shortened instead.
                    if (subLen <= 0)
                    {
                        //如果原始截取长度小于等于0(0不行，因为String.Substring(0, 0)会出错)，只能继续往下递归了
                        item.Name = bookmarkName;
                        item.Path = item.GetPath();
                        return FixBookmarkByParent(item);
                    }
                    else
                    {
                        item.Name = bookmarkName.Substring(0, subLen) + "(" + startNum + ")";
                    }
                }
                else
                {
                    item.Name = bookmarkName + "(" + startNum + ")";
                }
                //名称修正后，在不同目录下，如果名称已存在，需要继续修正名字 Added on 2013-3-15 
                if (!BookmarkSyncUtil.ExistNameInSiblings(item))
                {
                    //如果是目录，还需解析子目录的路径
                    if (item.IsFolder)
                    {
                        item.Path = item.GetPath();
                        BookmarkSyncUtil.UpdateChildrenBookmarkPath(item);
                    }
                    return true;
                }
                // This loop ends when a free name is found or the item is passed to its parent;
                // each pass tries the next number.
                startNum++;
            } while (true);
        }
        /// <summary>
        /// 当前修正的名字已经无法继续往下显示了，已经比父目录的最大长度还小3，所以需要回调到父目录对父目录进行名称修正，再修改名称之后，该目录的子目录从父目录获取最新
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        private bool FixBookmarkByParent(BookmarkItem item)
        {
            // The parent's name may be cut down to one character, far more than the three tries
            // used elsewhere. After a successful cut the item is fixed again from the start, so
            // the file fix, the folder fix and this method can call one another until a name fits
            // or a step fails.
            if(item.Parent != null && item.Parent.Name != null)
            {
                //从父目录的末尾进行名字缩短
                if (SubBookmarkName(item.Parent, item.Parent.Name.Length - 1))
                {
                    //重名的时候重进一次
                    if (item.IsFolder)
                    {
                        return FixBookmarkFolder(item);
                    }
                    else
                    {
                        return FixBookmarkFile(item);
                    }
                }
            }else 
            {
                // With no named parent there is nothing left to shorten, so the fix fails.
                Util.Logger.GetRoot().Error("父书签不存在，无法修正书签：" + item.Name);
            }
            
            return false;
        }

        /// <summary>
        /// 是否与浏览器最近上传到云端的书签一致(eben由于有过期策略，会清空自己的数据，即使再次获取云端的数据也不会与%TEMP%的一致)。
        /// 备注：如果有错误，一律返回false。
        /// </summary>
        /// <returns>true:一致;false:不一致</returns>
        public virtual bool EqualsWithLastPCSync()
        {
            try
            {
                // The last uploaded file is looked up in the data folder under
                // LastBookmarkFileName; if the file does not exist the result is false.
                string lastUploadFile = Path.Combine(CommonDefine.GetDataPath(), this.LastBookmarkFileName);
                if (File.Exists(lastUploadFile))
                {
                    XmlDocument xdoc = new XmlDocument();
                    xdoc.XmlResolver = null;
                    xdoc.Load(lastUploadFile);
                    // Only the header is needed, so both loops stop at the first HeadInfo element
                    // and the item list is never parsed.
                    BookmarkHeadInfo headInfo = null;
                    if (xdoc.ChildNodes != null && xdoc.ChildNodes.Count > 0)
                    {
                        foreach (XmlNode nd in xdoc.ChildNodes)
                        {
                            if (nd.NodeType == XmlNodeType.Element && nd.Name == "Bookmarks")
                            {
                                if (nd.ChildNodes != null && nd.ChildNodes.Count > 0)
                                {
                                    foreach (XmlNode cnd in nd.ChildNodes)
                                    {
                                        if (cnd.NodeType == XmlNodeType.Element)
                                        {
                                            switch (cnd.Name)
                                            {
                                                case "HeadInfo":
                                                    headInfo = new BookmarkHeadInfo(cnd as XmlElement);
                                                    break;
                                            }
                                            if (headInfo != null)
                                            {
                                                break;
                                            }
                                        }
                                    }
                                }
                                if (headInfo != null)
                                {
                                    break;
                                }
                            }
                        }
                    }
                    // The comparison goes through BookmarkHeadInfo.Equals; if the file had no
                    // HeadInfo element, the argument is null.
                    return this.HeadInfo.Equals(headInfo);
                }
            }
            catch (Exception ex)
            {
                // Any error while loading or comparing is logged and treated as a mismatch.
                Util.Logger.GetRoot().Error("比较是否与最近上传的书签一致时出现错误。", ex);
            }
            return false;
        }

        /// <summary>
        /// 从备份文件中把各个浏览器中的书签更新回去
        /// </summary>
        public virtual void WriteToBrowserFromBackup()
        {
        }
    }
}
