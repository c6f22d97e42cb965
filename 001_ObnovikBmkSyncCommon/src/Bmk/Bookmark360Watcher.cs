/*
 * Watches the 360 browser's bookmark database folder and reports changes through NoticeUpdate.
 * Start runs the base start, builds a FileSystemWatcher on the database path with events off, and
 * starts a thread that polls for a browser version change. The Enabled setter turns events on or
 * off on whichever watcher currently exists. Deleting the change-flag file triggers a notice. When
 * a new browser version is found, the thread waits for the new database file, sets ChangeType to
 * BrowserChanged, rebuilds the watcher on the new path with events on, and sends a notice.
 */
using System;
using System.IO;
using System.Threading;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk {

    /// <summary>
    /// 360书签监视器。
    /// </summary>
    public class Bookmark360Watcher : BookmarkWatcher {

        /// <summary>
        /// 文件系统监视器。
        /// </summary>
        private FileSystemWatcher _FileSystemWatcher;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public Bookmark360Watcher() {

            _BrowserProcessName = "360se";
            _BrowserName = "360";
        }

        /// <summary>
        /// 允许。
        /// </summary>
        public override bool Enabled {

            get { return base.Enabled; }
            set {

                base.Enabled = value;

                // The null check allows Enabled to be set before Start has created a watcher; in
                // that case the value is only stored in the base class.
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
            ProgramData.WriteIEBmkUpdateFlag(true);
        }

        /// <summary>
        /// 启动监视。
        /// </summary>
        public override void Start() {

            base.Start();

            //初始化监听的文件。
            InitFileSystemWatcher();

            //启动监视浏览器版本变更的线程。

            Thread thd_BrowserVersionWatcher = new Thread(WatchBrowserVersion);
            // The polling loop runs on its own thread so that Start returns at once; the loop
            // keeps going while IsRunning is true.
            thd_BrowserVersionWatcher.Start();

            Logger.GetRoot().Info($"启动了监视{BrowserName}浏览器版本变更的线程。");
        }

        /// <summary>
        /// 初始化监听文件。
        /// </summary>
        private void InitFileSystemWatcher() {

            if (_FileSystemWatcher != null) {
                // The old watcher is switched off and released before it is replaced, so it raises
                // no further events from the earlier database path.
                _FileSystemWatcher.EnableRaisingEvents = false;
                _FileSystemWatcher.Dispose();
            }

            _FileSystemWatcher = new FileSystemWatcher();
            _FileSystemWatcher.Path = CommonDefine.GetDBPath360();
            // Events stay off here; they are turned on by the Enabled setter or, after a version
            // change, by WatchBrowserVersion.
            _FileSystemWatcher.EnableRaisingEvents = false;

            //注册事件。
            _FileSystemWatcher.Deleted += FavoritesWatcher360_Deleted;
        }

        /// <summary>
        /// 删除事件的处理。
        /// </summary>
        /// <param name="sender">事件的来源。</param>
        /// <param name="e">事件相关的数据。</param>
        private void FavoritesWatcher360_Deleted(object sender, FileSystemEventArgs e) {

            if (IgnoreChanged) {
                Logger.GetRoot().Debug("忽略删除：" + e.FullPath);
                return;
            }

            //书签测试时，忽略双向同步。
            if (BookmarkSyncUtil.TestBookmark360) {
                Logger.GetRoot().Debug("书签测试中，忽略删除：" + e.FullPath);
                return;
            }

            Logger.GetRoot().Debug("刚刚删除：" + e.FullPath);

            //判断是否是数据库的变更标记文件。
            if (CommonDefine.GetDBChangeFlag360() == e.FullPath) {

                Logger.GetRoot().Info("通知E本，360浏览器书签有更新.");

                //通知E本。
                NoticeUpdate();
            }
        }

        /// <summary>
        /// 监视浏览器版本更新。
        /// </summary>
        private void WatchBrowserVersion() {

            try {

                while (IsRunning) {

                    //定时检查是否是新版本，如果发现是新版本，则进行浏览器版本通知更新。
                    if (Enabled && ChangeType != BookmarkChangeType.BrowserChanged) {

                        if (CommonDefine.CheckBrowser360Version()) {

                            Logger.GetRoot().Info("通知PC，360浏览器版本有变更.");

                            string dbfile360 = CommonDefine.GetDBFile360();

                            // Waits in 500 ms steps until the new version's database file exists;
                            // the wait also ends when IsRunning turns false.
                            while (IsRunning && !File.Exists(dbfile360)) {

                                Logger.GetRoot().Info("等待新版本360收藏夹的数据库文件的生成......[" + dbfile360 + "]");
                                Thread.Sleep(500);
                            }

                            //变化类型为浏览器变化。
                            ChangeType = BookmarkChangeType.BrowserChanged;

                            //重新启动新版本360浏览器的数据库文件监视。
                            InitFileSystemWatcher();
                            // Events are switched on directly because InitFileSystemWatcher always
                            // leaves them off; Enabled was true at the check above.
                            _FileSystemWatcher.EnableRaisingEvents = true;

                            //通知E本。
                            NoticeUpdate();
                        }
                    }

                    //等待下一次检查。
                    Thread.Sleep(CommonDefine.LoopWatchBrowser360VersionInterval);
                }

            } catch (Exception ex) {

                // Any exception ends the loop for good: it is logged and the thread exits without
                // restarting.
                Logger.GetRoot().Error($"监视浏览器版本变更时出现错误，停止监视。", ex);
            }
        }
    }
}
