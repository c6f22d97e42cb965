/*
 * Represents the Obnovik favourites collection: it supplies its own backup DAO, takes its sync
 * switch from CommonDefine, and writes its items into each enabled browser by handing them to that
 * browser's class. When loaded from a file, it fixes over-long or invalid names right after the
 * base class reads the XML.
 */
using System;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    /// <summary>
    /// Eben收藏夹目录及书签类
    /// </summary>
    public class BookmarksObnovik : Bookmarks
    {
        /// <summary>
        /// 备份管理
        /// </summary>
        private BookmarksBackupDAO _BookmarksBackupDAO;

        /// <summary>
        /// 空构造函数
        /// </summary>
        public BookmarksObnovik()
        {
            // EqualsWithLastPCSync looks for "obnovik.bmk" in the data folder. Setting the source
            // to "obnovik" makes the length checks measure against the Obnovik folder.
            this.LastBookmarkFileName = "obnovik.bmk";
            this.Items.Source = "obnovik";
        }
        /// <summary>
        /// 通过xml从文件加载Eben
        /// </summary>
        /// <param name="filename"></param>
        public BookmarksObnovik(string filename)
            : base(filename)
        {
            // The source is not set in this constructor, so the value read from the file decides
            // which root FixBookmarks measures against. Names are fixed before any caller sees the
            // list.
            this.FixBookmarks();
            this.LastBookmarkFileName = "obnovik.bmk";
        }

        /// <summary>
        /// 备份文件管理对象
        /// </summary>
        public override BookmarksBackupDAO BookmarksBackupDAO
        {
            get
            {
                // Created on demand, so after a base method clears the DAO, the next access gets a
                // new BookmarksBackupDAOObnovik.
                if (this._BookmarksBackupDAO == null)
                {
                    this._BookmarksBackupDAO = new BookmarksBackupDAOObnovik();
                }
                return this._BookmarksBackupDAO;
            }
            set { this._BookmarksBackupDAO = value; }
        }


        /// <summary>
        /// Eben是否启用了同步
        /// </summary>
        public override bool EnableSync
        {
            get
            {
                return CommonDefine.EnableSyncObnovik;
            }
        }
        /// <summary>
        /// 将本对象写入浏览器
        /// </summary>
        public override void WriteToBrowser()
        {
            // The flag stays raised while Obnovik items are written into each browser. If a
            // browser write fails, its exception is caught and logged, so the flag is always
            // cleared at the end.
            BookmarkSyncUtil.IsUpdateObnovik = true;
            // A browser is written only when both of its CommonDefine flags are on.
            if (CommonDefine.IsSyncIE && CommonDefine.EnableSyncIE4Virus)
            {
                // Parent is the browser collection that created this one through
                // InitObnovikBookmarks, and that browser is skipped. With no Parent, every enabled
                // browser is written.
                if (this.Parent == null || this.Parent.Items.Source != "ie")
                {
                    Util.Logger.GetRoot().Info("正在更新[ie]的Eben收藏夹书签......");
                    try
                    {
                        Bookmarks iebmk = new BookmarksIE();
                        // The browser object is given this collection's Items, so its own
                        // WriteToBrowser writes the Obnovik list.
                        iebmk.Items = this.Items;
                        iebmk.WriteToBrowser();
                        Util.Logger.GetRoot().Info("更新[ie]的Eben收藏夹书签成功。");
                    }
                    catch (Exception err)
                    {
                        Util.Logger.GetRoot().Error("更新[ie]的Eben收藏夹书签时发生错误.", err);
                    }
                }
            }
            if (CommonDefine.IsSync360 && CommonDefine.EnableSync3604Virus)
            {
                if (this.Parent == null || this.Parent.Items.Source != "360se")
                {
                    Util.Logger.GetRoot().Info("正在更新[360se]的Eben收藏夹书签......");
                    try
                    {
                        Bookmarks o360bmk = new Bookmarks360();
                        o360bmk.Items = this.Items;
                        o360bmk.WriteToBrowser();
                        Util.Logger.GetRoot().Info("更新[360se]的Eben收藏夹书签成功。");
                    }
                    catch (Exception err)
                    {
                        Util.Logger.GetRoot().Error("更新[360se]的Eben收藏夹书签时发生错误.", err);
                    }
                }
            }
            if (CommonDefine.IsSyncChrome && CommonDefine.EnableSyncChrome4Virus)
            {
                if (this.Parent == null || this.Parent.Items.Source != "chrome")
                {
                    Util.Logger.GetRoot().Info("正在更新[chrome]的Eben收藏夹书签......");
                    try
                    {
                        Bookmarks chromebmk = new BookmarksChrome();
                        chromebmk.Items = this.Items;
                        chromebmk.WriteToBrowser();
                        Util.Logger.GetRoot().Info("更新[chrome]的Eben收藏夹书签成功。");
                    }
                    catch (Exception err)
                    {
                        Util.Logger.GetRoot().Error("更新[chrome]的Eben收藏夹书签时发生错误.", err);
                    }
                }
            }
            BookmarkSyncUtil.IsUpdateObnovik = false;
        }
    }
}
