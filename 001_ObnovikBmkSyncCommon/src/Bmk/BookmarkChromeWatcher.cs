/*
 * Detects Chrome bookmark changes in one of two ways. The first is a local socket server that
 * receives event messages, used when ProgramData.StartedChromePlugin is set and the server starts.
 * The second is a FileSystemWatcher on the Chrome bookmark folder that reacts to renames of the
 * bookmark file. Start picks the method. While no server exists, each Enabled set retries the
 * server and drops the file watcher if the server comes up. Enabled also suspends or resumes the
 * server to match its value. Server messages carry an event code and an id; each of the four known
 * codes calls NoticeUpdate, and End closes the server.
 */
using System;
using System.IO;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk {

    /// <summary>
    /// Chrome书签监视器。
    /// </summary>
    public class BookmarkChromeWatcher : BookmarkWatcher {

        /// <summary>
        /// 本地监视服务器。
        /// </summary>
        SocketServer _WatchServer;

        /// <summary>
        /// 文件系统监视器。
        /// </summary>
        FileSystemWatcher _FileSystemWatcher;

        /// <summary>
        /// 构造函数。
        /// </summary>
        public BookmarkChromeWatcher() {

            _BrowserProcessName = "chrome";
            _BrowserName = "Chrome";
        }

        /// <summary>
        /// 允许。
        /// </summary>
        public override bool Enabled {

            get { return base.Enabled; }
            set {

                base.Enabled = value;

                // While no server exists, every Enabled set tries again to start one if the plugin
                // flag is set; success switches from file watching to the server.
                if (_WatchServer == null) {

                    bool useFileSystemWatcher = true;

                    if (ProgramData.StartedChromePlugin) {
                        useFileSystemWatcher = !StartWatchServer();
                    }

                    if (!useFileSystemWatcher) {

                        if (_FileSystemWatcher != null) {
                            // Events are switched off before the reference is dropped, so the old
                            // watcher raises nothing more.
                            _FileSystemWatcher.EnableRaisingEvents = false;
                            _FileSystemWatcher = null;
                            Logger.GetRoot().Info("为Chrome停止了书签文件监视器。");
                        }

                    } else {
                        if (_FileSystemWatcher != null && _FileSystemWatcher.EnableRaisingEvents != value) {
                            _FileSystemWatcher.EnableRaisingEvents = value;
                        }
                    }
                }

                if (_WatchServer != null) {

                    // The server is suspended only from Running and resumed only from Bebreak; in
                    // any other state nothing changes, so setting the same value twice does
                    // nothing.
                    if (!value && _WatchServer.State == SocketServerState.Running) {
                        _WatchServer.Suspend();
                    } else if (value && _WatchServer.State == SocketServerState.Bebreak) {
                        _WatchServer.Resume();
                    }
                }
            }
        }

        /// <summary>
        /// 通知E本有更新。
        /// </summary>
        protected override void NoticeUpdate() {

            base.NoticeUpdate();
        }

        /// <summary>
        /// These codes arrive as the first field of each server message and are matched in
        /// WatchServer_Changed.
        /// </summary>
        public const string EVENT_TYPE_ONCHANGED = "1000";
        public const string EVENT_TYPE_ONCREATED = "1001";
        public const string EVENT_TYPE_ONMOVED = "1002";
        public const string EVENT_TYPE_ONREMOVED = "1003";

        /// <summary>
        /// 启动监视。
        /// </summary>
        public override void Start() {

            base.Start();

            bool useFileSystemWatcher = true;

            if (ProgramData.StartedChromePlugin) {
                useFileSystemWatcher = !StartWatchServer();
            }

            if (useFileSystemWatcher) {
                _FileSystemWatcher = new FileSystemWatcher();
                _FileSystemWatcher.Path = CommonDefine.GetChromeBookmarkPath();
                // Events start off and are switched on by the Enabled setter.
                _FileSystemWatcher.EnableRaisingEvents = false;

                // Only Renamed is handled; the handler sends a notice when the new path equals the
                // bookmark file path.
                _FileSystemWatcher.Renamed += FavoritesWatcher_Renamed;
                _FileSystemWatcher.IncludeSubdirectories = false;

                Logger.GetRoot().Info("为Chrome启动了书签文件监视器。");
            }
        }

        /// <summary>
        /// 启动监视服务器。
        /// </summary>
        /// <returns>启动是否成功。</returns>
        private bool StartWatchServer() {

            try {

                // WatchServer_Changed is passed in as the callback that receives each message
                // string.
                _WatchServer = new SocketServer(WatchServer_Changed);

                //获取服务器端口，并写入临时文件。
                ProgramData.WriteChromeServerPort(_WatchServer.Port);

                _WatchServer.Start();
                Logger.GetRoot().Info("为Chrome启动了书签监视服务器。");
                return true;

            } catch (Exception ex) {

                Logger.GetRoot().Error("无法为Chrome启动书签监视服务器", ex);
                //关闭未能启动的服务器，改用书签文件监视器。
                if (_WatchServer != null) {
                    _WatchServer.Close();
                    _WatchServer = null;
                }
                return false;
            }
        }

        /// <summary>
        /// 修改事件的处理。
        /// </summary>
        /// <param name="msg">消息。</param>
        private void WatchServer_Changed(string msg) {

            if (IgnoreChanged) {
                Logger.GetRoot().Debug("忽略变化：" + msg);
                return;
            }

            //书签测试时，忽略双向同步。
            if (BookmarkSyncUtil.TestBookmarkChrome) {
                Logger.GetRoot().Debug("书签测试中，忽略变化：" + msg);
                return;
            }

            // The message is split on the three-character separator quote-comma-quote. For
            // example, 1000","abc becomes ["1000", "abc"], which is read as code 1000 with id abc.
            string[] fvtInfo = msg.Split(new string[] { "\",\"" }, StringSplitOptions.None);

            // A code that matches no case is ignored without logging.
            switch (fvtInfo[0]) {

                case EVENT_TYPE_ONCHANGED:
                    Logger.GetRoot().Info("通知E本，Chrome书签有更改.【id=" + fvtInfo[1] + "】");
                    NoticeUpdate();
                    break;

                case EVENT_TYPE_ONCREATED:
                    Logger.GetRoot().Info("通知E本，Chrome书签有添加.【id=" + fvtInfo[1] + "】");
                    NoticeUpdate();
                    break;

                case EVENT_TYPE_ONMOVED:
                    Logger.GetRoot().Info("通知E本，Chrome书签有移动.【id=" + fvtInfo[1] + "】");
                    NoticeUpdate();
                    break;

                case EVENT_TYPE_ONREMOVED:
                    Logger.GetRoot().Info("通知E本，Chrome书签有删除.【id=" + fvtInfo[1] + "】");
                    NoticeUpdate();
                    break;
            }
        }

        /// <summary>
        /// 更名事件的处理。
        /// </summary>
        /// <param name="sender">事件的来源。</param>
        /// <param name="e">事件相关的数据。</param>
        private void FavoritesWatcher_Renamed(object sender, RenamedEventArgs e) {

            if (IgnoreChanged) {
                Logger.GetRoot().Debug("忽略更名：" + e.FullPath);
                return;
            }

            //书签测试时，忽略双向同步。
            if (BookmarkSyncUtil.TestBookmarkChrome) {
                Logger.GetRoot().Debug("书签测试中，忽略更名：" + e.FullPath);
                return;
            }

            Logger.GetRoot().Debug("刚刚更名：" + e.FullPath);

            //判断是否是收藏夹文件。
            if (CommonDefine.GetChromeBookmarkFilePath() == e.FullPath) {
                Logger.GetRoot().Info("通知E本，Chrome书签文件有修改.");
                NoticeUpdate();
            }
        }

        /// <summary>
        /// 主动结束收藏夹监听时调用。
        /// 用于关闭监视服务器。
        /// </summary>
        public override void End() {

            base.End();

            // Closes the server only if one was started; file-watcher mode has nothing to close
            // here.
            if (_WatchServer != null) {
                _WatchServer.Close();
            }
        }
    }
}
