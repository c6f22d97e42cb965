/*
 * Runs the bookmark sync daemon. Main exits if another instance runs for the current user, then
 * waits up to about ten seconds for a MindCloud login. It initializes sync, clears leftover temp
 * folders, starts the worker threads and returns. The cloud sync thread, one watcher thread per
 * enabled browser, a backup cleanup thread and a 360 plugin-install thread share the static
 * _IsStop flag, which ends every loop. They also share _IsPCSyncing, guarded by _LockPCSync, so
 * that only one browser sync or the cloud sync runs at a time.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.IO;
using Obnovik.BmkSync.Common.Bmk;
using Obnovik.BmkSync.Common.MindCloud;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.BmkDaemon
{
    class Program
    {
        /// <summary>
        /// Set to true when a loop sees the user logged out; every loop checks it on each pass.
        /// </summary>
        private static bool _IsStop = false;
        /// <summary>
        /// True while a browser sync, including its SyncLockTime pause, holds the right to sync.
        /// </summary>
        private static bool _IsPCSyncing = false;
        private static MindCloudProperty _MindCloudProperty = new MindCloudProperty();
        /// <summary>
        /// Assigned only once the cloud sync thread starts, so browser threads check it for null.
        /// </summary>
        private static BookmarkSync _ObnovikBmkSync = null;
        private static BookmarkSync _PCBookmarkIESync = null;
        private static BookmarkSync _PCBookmark360Sync = null;
        private static BookmarkSync _PCBookmarkChromeSync = null;
        private static object _LockPCSync = new object();
        /// <summary>
        /// Total login wait in milliseconds.
        /// </summary>
        private static readonly int MAX_WAIT_TIME = 10000;

        static void Main(string[] args)
        {
            try
            {
                // When another instance is running, a note is written to errors.txt in the data
                // path, replacing that file, and the process exits with code 1. Any exception
                // during this check returns silently, because the logger is not yet initialized.
                if (CommonDefine.ExistProgramInCurrentUser())
                {
                    using (TextWriter tw = File.CreateText(FileUtil.CombinePath(CommonDefine.GetDataPath(), "errors.txt")))
                    {
                        tw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " 程序运行中.");
                        tw.Close();
                    }
                    Environment.Exit(1);
                    return;
                }
            }
            catch
            {
                return;
            }

            Logger.Init();
            Logger.GetRoot().Info("系统启动中......");
            Logger.GetRoot().Info("初始化了Log.");
            bool logined = false;
            // Polls every 100 ms for time = 100, 200 … 10000, that is 100 tries, about ten seconds
            // in total.
            for (int time = 100; time <= MAX_WAIT_TIME; time += 100)
            {
                Thread.Sleep(100);
                logined = CommonDefine.HasLoginMindCloud();
                if (logined)
                {
                    Logger.GetRoot().Info("用户已经登录。");
                    break;
                }
            }
            if (!logined)
            {
                Logger.GetRoot().Info("用户未登录，退出书签同步系统。");
                return;
            }
            Logger.GetRoot().Info("书签同步初始化......");
            try
            {
                BookmarkSyncUtil.InitSync();
                Logger.GetRoot().Info("书签同步初始化完成.");
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("书签同步初始化时发生错误，退出系统.", ex);
                return;
            }
            Logger.GetRoot().Info("正在清除遗留的临时文件......");
            try
            {
                int delCount = 0;
                // Deletes only top-level "bmk*" folders under the temp path, recursively. The
                // first failure stops the remaining deletions and is logged only as a warning.
                foreach (string path in Directory.GetDirectories(CommonDefine.GetDataTempPath(), "bmk*"))
                {
                    Directory.Delete(path, true);
                    delCount++;
                }
                Logger.GetRoot().Info("清除遗留的临时文件完成.[" + delCount + "]");
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Warn("清除遗留的临时文件时发生错误.", ex);
            }
            #region 监视各个浏览记的插件的安装情况的线程
            // The plugin thread and the cloud sync thread always start; each browser thread starts
            // only when its sync flag is set.
            Thread pluginBrowserThread = new Thread(WatchPluginBrowserSetup);
            pluginBrowserThread.Start();
            Logger.GetRoot().Info("启动了监视各个浏览器插件的安装情况的线程。");
            #endregion

            #region 同步E本浏览器更新了的书签的线程
            Thread obnovikThread = new Thread(SyncObnovikBookmark);
            obnovikThread.Start();
            Logger.GetRoot().Info("启动了同步在E本浏览器更新了的书签的线程。");
            #endregion

            #region 监视web浏览器的书签变化的线程
            if (CommonDefine.IsSyncIE)
            {
                Thread ieBookmarkThread = new Thread(WatchIEBookmark);
                ieBookmarkThread.Start();
                Logger.GetRoot().Info("启动了监视IE书签变化的线程。");
            }
            if (CommonDefine.IsSync360)
            {
                Thread x360BookmarkThread = new Thread(Watch360Bookmark);
                x360BookmarkThread.Start();
                Logger.GetRoot().Info("启动了监视360书签变化的线程。");
            }
            if (CommonDefine.IsSyncChrome)
            {
                Thread chromeBookmarkThread = new Thread(WatchChromeBookmark);
                chromeBookmarkThread.Start();
                Logger.GetRoot().Info("启动了监视Chrome书签变化的线程。");
            }
            #endregion

            #region 同步更新的书签备份文件
            if (CommonDefine.IsSyncBackup)
            {
                Thread watchBackFileThread = new Thread(WatchBackFile);
                watchBackFileThread.Start();
                Logger.GetRoot().Info("启动了监视同步更新的书签备份文件的线程。");
            }
            #endregion
            // Main returns here, but the threads are foreground threads by default, so the process
            // keeps running until they end.
            Logger.GetRoot().Info("系统启动完成.");
        }

        #region 监视E本的书签变化
        /// <summary>
        /// 监视E本书签变化的线程。
        /// </summary>
        private static void SyncObnovikBookmark()
        {
            _ObnovikBmkSync = new ObnovikBookmarkSync(_MindCloudProperty);
            while (!_IsStop)
            {
                // Sleeps first and then checks the login, so the first sync comes one interval
                // after start.
                Thread.Sleep(CommonDefine.LoopSyncObnovikInterval);
                bool result = CommonDefine.HasLoginMindCloud();
                if (result)
                {
                    Logger.GetRoot().Debug("用户已经登录.");
                }
                else
                {
                    Logger.GetRoot().Info("用户未登录,退出书签同步系统.");
                    // Leaving the loop sets _IsStop, which stops every other thread as well.
                    break;
                }
                // Cloud sync waits while any browser sync is running, and holds the lock until it
                // ends, so no browser thread can claim the flag in between.
                lock (_LockPCSync)
                {
                    // Waits while holding the lock until the running browser sync clears its flag,
                    // which is done outside the lock.
                    while (_IsPCSyncing)
                    {
                        if (_IsStop)
                        {
                            return;
                        }
                        Thread.Sleep(50);
                    }
                    // The sync runs inside the lock, so browser threads block at their own lock
                    // until it finishes.
                    _ObnovikBmkSync.Sync();
                }
            }
            _IsStop = true;
        }
        #endregion

        #region 监视浏览器的书签变化
        /// <summary>
        /// 监视IE书签变化的线程。
        /// </summary>
        private static void WatchIEBookmark()
        {
            _PCBookmarkIESync = new PCBookmarkIESync(_MindCloudProperty);
            // Intervals are staggered: IE uses the base, 360 adds one difference and Chrome adds
            // two. With a base of 5000 and a difference of 1000 that gives 5000, 6000 and 7000 ms.
            WatchBookmark(new BookmarkIEWatcher(), _PCBookmarkIESync, CommonDefine.LoopSyncPCInterval);
        }
        /// <summary>
        /// 监视360书签变化的线程。
        /// </summary>
        private static void Watch360Bookmark()
        {
            _PCBookmark360Sync = new PCBookmark360Sync(_MindCloudProperty);
            WatchBookmark(new Bookmark360Watcher(), _PCBookmark360Sync, CommonDefine.LoopSyncPCInterval + CommonDefine.LoopSyncPCIntervalDiff);
        }
        /// <summary>
        /// 监视Chrome书签变化的线程。
        /// </summary>
        private static void WatchChromeBookmark()
        {
            _PCBookmarkChromeSync = new PCBookmarkChromeSync(_MindCloudProperty);
            WatchBookmark(new BookmarkChromeWatcher(), _PCBookmarkChromeSync, CommonDefine.LoopSyncPCInterval + CommonDefine.LoopSyncPCIntervalDiff * 2);
        }

        /// <summary>
        /// Loop run by each browser thread: wait for the cloud sync, switch the watcher on or off
        /// as sync is allowed, and sync when there is a change or a pending startup sync.
        /// </summary>
        private static void WatchBookmark(BookmarkWatcher bmkWatcher, BookmarkSync pcBmkSync, int loopInterval)
        {
            Logger.GetRoot().Info("准备监视" + bmkWatcher.BrowserName + "书签的变化......");
            // When set, one sync is forced on the first pass on which sync is allowed, even if the
            // watcher saw no change.
            bool needFirstSync = CommonDefine.IsSyncWhenStart;
            // Whether this thread holds the shared flag, so that an error releases only its own claim.
            bool isPCSyncing = false;
            try
            {
                bmkWatcher.Start();
                while (!_IsStop)
                {
                    Thread.Sleep(loopInterval);
                    bool result = CommonDefine.HasLoginMindCloud();
                    if (result)
                    {
                        Logger.GetRoot().Debug("用户已经登录。");
                    }
                    else
                    {
                        Logger.GetRoot().Info("用户未登录，退出监视" + bmkWatcher.BrowserName + "书签的变化，退出书签同步系统。");
                        _IsStop = true;
                        break;
                    }
                    // IgnoreChanged is set only while waiting for the cloud sync to finish and is
                    // cleared once it has.
                    bmkWatcher.IgnoreChanged = true;
                    while (_ObnovikBmkSync != null && _ObnovikBmkSync.IsSyncing)
                    {
                        if (_IsStop)
                        {
                            bmkWatcher.End();
                            return;
                        }
                        Thread.Sleep(50);
                    }
                    bmkWatcher.IgnoreChanged = false;

                    // While sync is not allowed the watcher is disabled and the pass skipped; it
                    // is enabled again on a later pass once the check succeeds.
                    if (BookmarkSyncUtil.CheckEnableSync4Obnovik())
                    {
                        if (!bmkWatcher.Enabled)
                        {
                            Logger.GetRoot().Info("正在监视" + bmkWatcher.BrowserName + "书签的变化......");
                            bmkWatcher.Enabled = true;
                        }
                    }
                    else
                    {
                        if (bmkWatcher.Enabled)
                        {
                            Logger.GetRoot().Info("中止监视" + bmkWatcher.BrowserName + "书签的变化。");
                            bmkWatcher.Enabled = false;
                        }
                        continue;
                    }
                    if (needFirstSync || bmkWatcher.CanUpdate)
                    {
                        if (needFirstSync)
                        {
                            needFirstSync = false;
                        }
                        // Waits until neither another browser nor the cloud sync is running, then
                        // claims the shared flag. Check and set run under one lock.
                        lock (_LockPCSync)
                        {
                            while (_IsPCSyncing || (_ObnovikBmkSync != null && _ObnovikBmkSync.IsSyncing))
                            {
                                if (_IsStop)
                                {
                                    bmkWatcher.End();
                                    return;
                                }
                                Thread.Sleep(50);
                            }
                            // Sets both the shared flag and this thread's own record of holding
                            // it.
                            _IsPCSyncing = isPCSyncing = true;
                        }
                        Logger.GetRoot().Info("暂停监视" + bmkWatcher.BrowserName + "书签的变化。");
                        // The watcher is paused by WaitSync before the sync and resumed after it.
                        // The change type the watcher saw decides what Sync does.
                        bmkWatcher.WaitSync();
                        pcBmkSync.Sync(bmkWatcher.ChangeType);
                        Logger.GetRoot().Info("重新开始监视" + bmkWatcher.BrowserName + "书签的变化......");
                        bmkWatcher.Resume();
                        // The flag stays set for SyncLockTime after resuming, which keeps the
                        // other syncs off during that time.
                        Thread.Sleep(CommonDefine.SyncLockTime);
                        _IsPCSyncing = isPCSyncing = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("监视" + bmkWatcher.BrowserName + "书签的变化发生错误，退出监视。", ex);
                // The shared flag is released only if this thread holds it, so another browser's
                // claim is left alone.
                if (isPCSyncing)
                {
                    _IsPCSyncing = false;
                }
            }
            // Reached after a normal loop exit or after an error; the early returns above call End
            // themselves.
            bmkWatcher.End();
        }
        #endregion

        #region 同步更新的书签备份文件
        /// <summary>
        /// 监视同步更新的书签备份文件的线程。
        /// </summary>
        private static void WatchBackFile()
        {
            // Milliseconds elapsed since the last cleanup; 0 means a cleanup is due on this pass.
            int interval = 0;

            Logger.GetRoot().Info("开始监视同步更新的书签备份文件。");
            while (!_IsStop)
            {
                if (interval == 0)
                {
                    // The cutoff is today's midnight minus (SyncBackupDays - 1) days. With 7 it is
                    // the start of the day six days ago, so a file created seven days ago is
                    // deleted and one created six days ago is kept.
                    DateTime oldDate = DateTime.Now.Date.AddDays(1 - CommonDefine.SyncBackupDays);
                    DeleteBackupFiles(FileUtil.GetFileList(CommonDefine.GetBackupObnovikPath()), oldDate);
                    DeleteBackupFiles(FileUtil.GetFileList(CommonDefine.GetBackupPCPath()), oldDate);
                }
                Thread.Sleep(CommonDefine.LoopWatchBackInterval);
                interval += CommonDefine.LoopWatchBackInterval;
                // 86,400,000 ms is 24 hours, so cleanup runs at start and then about once a day.
                // The counter resets to 0 once the sum reaches or passes that value.
                if (interval >= 60 * 60 * 1000 * 24)
                {
                    interval = 0;
                }
            }
            _IsStop = true;
            Logger.GetRoot().Info("结束监视同步更新的书签备份文件。");
        }

        private static void DeleteBackupFiles(List<string> files, DateTime lastDate)
        {
            if (files != null && files.Count > 0)
            {
                foreach (string file in files)
                {
                    // Uses the creation time, not the modification time. A file that fails to
                    // delete is logged and the loop continues with the rest.
                    if (File.GetCreationTime(file) <= lastDate)
                    {
                        try
                        {
                            File.Delete(file);
                            Logger.GetRoot().Info("删除了备份文件：" + file);
                        }
                        catch (Exception ex)
                        {
                            Logger.GetRoot().Error("无法删除备份文件：" + file, ex);
                        }
                    }
                }
            }
        }
        #endregion

        #region 监视浏览器插件的安装情况
        /// <summary>
        /// 监视各个浏览器插件的安装情况的线程。
        /// </summary>
        private static void WatchPluginBrowserSetup()
        {
            // Checks every two seconds.
            int interval = 2 * 1000;

            Logger.GetRoot().Info("开始监视各个浏览器插件的安装情况。");
            while (!_IsStop)
            {
                Thread.Sleep(interval);
                //360
                Logger.GetRoot().Debug("检查360安全浏览器6.0插件的安装情况。");
                // Only the 360 browser is handled. Setup starts when the browser is present, its
                // plugin is missing and no toolbar setup is already running for the current user.
                if (CommonDefine.CheckBrowser360se6())
                {
                    if (CommonDefine.CheckBrowser360se6Plugin())
                    {
                        Logger.GetRoot().Debug("360安全浏览器6.0插件已经安装。");
                    }
                    else if (CommonDefine.ExistToolbarSetupInCurrentUser())
                    {
                        Logger.GetRoot().Info("360安全浏览器6.0插件安装中, 等待完成......");
                    }
                    else
                    {
                        CommonDefine.SetupPlugin4Browser360se6();
                    }
                }
                else
                {
                    Logger.GetRoot().Debug("360安全浏览器6.0未安装。");
                }
            }
            Logger.GetRoot().Info("结束监视各个浏览器插件的安装情况。");
        }
        #endregion
    }
}
