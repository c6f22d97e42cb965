/*
 * Watches the current user's Favorites folder and its subfolders for IE bookmark changes. Start
 * creates the watcher with events off, and the Enabled setter turns them on or off. The four
 * handlers share the same first guards, IgnoreChanged and the IE test flag, and call NoticeUpdate
 * only for paths that FileUtil.IsBookmark accepts. The folder recognised by IsObnovikFavoritesInIE
 * is treated specially: its creation or change is not reported, deleting it clears the saved path
 * and reinitialises it, and renaming it saves the new path without a notice.
 */
using System;
using System.IO;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk {

    /// <summary>
    /// IE书签监视器。
    /// </summary>
    public class BookmarkIEWatcher : BookmarkWatcher {

        /// <summary>
        /// 文件系统监视器。
        /// </summary>
        private FileSystemWatcher _FileSystemWatcher;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public BookmarkIEWatcher() {

            _BrowserProcessName = "iexplore";
            _BrowserName = "IE";
        }

        /// <summary>
        /// 允许。
        /// </summary>
        public override bool Enabled {

            get { return base.Enabled; }
            set {

                base.Enabled = value;

                // The null check allows Enabled to be set before Start has created the watcher.
                if (_FileSystemWatcher != null && _FileSystemWatcher.EnableRaisingEvents != value) {
                    _FileSystemWatcher.EnableRaisingEvents = value;
                }
            }
        }

        /// <summary>
        /// 通知E本有更新。
        /// </summary>
        protected override void NoticeUpdate() {

            base.NoticeUpdate();
            // After the base notice, the IE bookmark update flag is also written as true.
            ProgramData.WriteIEBmkUpdateFlag(true);
        }

        /// <summary>
        /// 启动监视。
        /// </summary>
        public override void Start() {

            base.Start();

            _FileSystemWatcher = new FileSystemWatcher();
            _FileSystemWatcher.Path = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            _FileSystemWatcher.EnableRaisingEvents = false;

            //注册事件。
            _FileSystemWatcher.Created += FavoritesWatcherIE_Created;
            _FileSystemWatcher.Changed += FileSystemWatcher_Changed;
            _FileSystemWatcher.Deleted += FavoritesWatcherIE_Deleted;
            _FileSystemWatcher.Renamed += FavoritesWatcherIE_Renamed;
            // Subdirectories are included so bookmarks in nested folders are seen; events stay off
            // until Enabled turns them on.
            _FileSystemWatcher.IncludeSubdirectories = true;
        }

        /// <summary>
        /// 新增事件的处理。
        /// </summary>
        /// <param name="sender">事件的来源。</param>
        /// <param name="e">事件相关的数据。</param>
        private void FavoritesWatcherIE_Created(object sender, FileSystemEventArgs e) {

            if (IgnoreChanged) {
                Logger.GetRoot().Debug("忽略新增：" + e.FullPath);
                return;
            }

            //书签测试时，忽略双向同步。
            if (BookmarkSyncUtil.TestBookmarkIE) {
                Logger.GetRoot().Debug("书签测试中，忽略新增：" + e.FullPath);
                return;
            }

            Logger.GetRoot().Debug("刚刚新增：" + e.FullPath);

            //E本收藏夹本身的新增不通知。
            if (!BookmarkSyncUtil.IsObnovikFavoritesInIE(e.FullPath)) {

                // Paths that FileUtil.IsBookmark rejects end here without a notice.
                if (!FileUtil.IsBookmark(e.FullPath)) {
                    return;
                }

                Logger.GetRoot().Info("通知E本，IE浏览器书签有新增.");
                NoticeUpdate();
            }
        }

        /// <summary>
        /// 改变事件的处理。
        /// </summary>
        /// <param name="sender">事件的来源。</param>
        /// <param name="e">事件相关的数据。</param>
        private void FileSystemWatcher_Changed(object sender, FileSystemEventArgs e) {

            if (IgnoreChanged) {
                Logger.GetRoot().Debug("忽略改变：" + e.FullPath);
                return;
            }

            //书签测试时，忽略双向同步。
            if (BookmarkSyncUtil.TestBookmarkIE) {
                Logger.GetRoot().Debug("书签测试中，忽略改变：" + e.FullPath);
                return;
            }

            Logger.GetRoot().Debug("刚刚改变：" + e.FullPath);

            //E本收藏夹本身的改变不通知。
            if (!BookmarkSyncUtil.IsObnovikFavoritesInIE(e.FullPath)) {

                if (!FileUtil.IsBookmark(e.FullPath)) {
                    return;
                }

                Logger.GetRoot().Info("通知E本，IE浏览器书签有改变.");
                NoticeUpdate();
            }
        }

        /// <summary>
        /// 删除事件的处理。
        /// </summary>
        /// <param name="sender">事件的来源。</param>
        /// <param name="e">事件相关的数据。</param>
        private void FavoritesWatcherIE_Deleted(object sender, FileSystemEventArgs e) {

            if (IgnoreChanged) {
                Logger.GetRoot().Debug("忽略删除：" + e.FullPath);
                return;
            }

            //书签测试时，忽略双向同步。
            if (BookmarkSyncUtil.TestBookmarkIE) {
                Logger.GetRoot().Debug("书签测试中，忽略删除：" + e.FullPath);
                return;
            }

            Logger.GetRoot().Debug("刚刚删除：" + e.FullPath);

            //判断是否删除了E本收藏夹。
            string obnovikFavorites = BookmarkSyncUtil.GetObnovikFavoritesInIE();

            // The deleted path must equal the saved path exactly; unlike the other handlers, this
            // one compares against GetObnovikFavoritesInIE instead of calling
            // IsObnovikFavoritesInIE.
            if (obnovikFavorites == e.FullPath) {

                Logger.GetRoot().Info("E本收藏夹被删除了：" + e.FullPath);

                //清除保存的E本收藏夹，并重新初始化。
                Logger.GetRoot().Info("清除系统数据中保存的E本收藏夹.");
                // The saved path is cleared before reinitialising, so that
                // InitObnovikFavoritesInIE does not reuse the deleted location.
                ProgramData.WriteObnovikFavoritesPathInIE("");
                BookmarkSyncUtil.InitObnovikFavoritesInIE();
            }

            // Execution continues after reinitialising, so the deleted folder's own path still
            // raises a notice if IsBookmark accepts it.
            if (!FileUtil.IsBookmark(e.FullPath)) {
                return;
            }

            Logger.GetRoot().Info("通知E本，IE浏览器书签有删除.");
            NoticeUpdate();
        }

        /// <summary>
        /// 更名事件的处理。
        /// </summary>
        /// <param name="sender">事件的来源。</param>
        /// <param name="e">事件相关的数据。</param>
        private void FavoritesWatcherIE_Renamed(object sender, RenamedEventArgs e) {

            if (IgnoreChanged) {
                Logger.GetRoot().Debug("忽略更名：" + e.FullPath);
                return;
            }

            //书签测试时，忽略双向同步。
            if (BookmarkSyncUtil.TestBookmarkIE) {
                Logger.GetRoot().Debug("书签测试中，忽略更名：" + e.FullPath);
                return;
            }

            Logger.GetRoot().Debug("刚刚更名：" + e.FullPath);

            // The new path is checked; on a match, the new location is saved and the method
            // returns before NoticeUpdate, so renaming this folder is not reported as a bookmark
            // change.
            if (BookmarkSyncUtil.IsObnovikFavoritesInIE(e.FullPath)) {

                Logger.GetRoot().Info("E本收藏夹[" + e.OldName + "]被更名了：" + e.Name);

                //重写保存的E本收藏夹。
                Logger.GetRoot().Info("重写系统数据中保存的E本收藏夹.");
                ProgramData.WriteObnovikFavoritesPathInIE(e.FullPath);
                return;
            }

            // For other renames, only the new path is tested with IsBookmark; the old name is not
            // examined.
            if (!FileUtil.IsBookmark(e.FullPath)) {
                return;
            }

            Logger.GetRoot().Info("通知E本，IE浏览器书签有更名.");
            NoticeUpdate();
        }
    }
}
