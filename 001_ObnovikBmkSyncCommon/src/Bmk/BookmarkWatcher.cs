/*
 * Tracks, for one browser, whether a bookmark sync may run. Start launches two background threads:
 * one polls for the first-sync flag, the other checks whether the browser has processes open under
 * the current user. The protected NoticeUpdate marks a pending change and starts a wait timer, and
 * CanUpdate combines all of these into one answer. WaitSync and Resume bracket a sync by disabling
 * and re-enabling the watcher, and End stops both polling loops through IsRunning.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Obnovik.BmkSync.Common.MindCloud;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    public abstract class BookmarkWatcher
    {
        private bool _IsRunning;
        private bool _Enabled;
        private bool _IsUpdated;
        private bool _IsFirstSync;
        private BrowserOpenStatus _BrowserOpenStatus;
        private bool _IgnoreChanged;
        private TimeCounter _TimeCounter;
        private BookmarkChangeType _ChangeType;

        protected string _BrowserProcessName;
        protected string _BrowserName;

        public bool IsRunning
        {
            get { return _IsRunning; }
            set { _IsRunning = value; }
        }
        /// <summary>
        /// Disabling clears the pending-update mark and closes the timer. Enabling restores
        /// neither, so a new NoticeUpdate is needed before the timed branch of CanUpdate can hold
        /// again.
        /// </summary>
        public virtual bool Enabled
        {
            get { return _Enabled; }
            set {
                _Enabled = value;
                if (!Enabled)
                {
                    _IsUpdated = false;
                    if (_TimeCounter != null)
                    {
                        _TimeCounter.Close();
                    }
                }
            }
        }
        public bool CanUpdate
        {
            get
            {
                // Reads as (IsUpdated and (browser Close or timer finished)) or BrowserChanged or
                // IsFirstSync. Example: IsUpdated true, status Opened, timer running, ChangeType
                // BookmarkChanged and not a first sync gives false; once the timer finishes it
                // gives true.
                if (IsUpdated &&
                    (BrowserOpenStatus == BrowserOpenStatus.Close ||
                    (_TimeCounter != null && _TimeCounter.IsFinish))
                    ||
                    ChangeType == BookmarkChangeType.BrowserChanged
                    ||
                    IsFirstSync)
                {
                    return true;
                }

                return false;
            }
        }
        public bool IsUpdated
        {
            get { return _IsUpdated; }
        }
        public bool IsFirstSync
        {
            get { return _IsFirstSync; }
            set { _IsFirstSync = value; }
        }
        public BrowserOpenStatus BrowserOpenStatus
        {
            get { return _BrowserOpenStatus; }
            set { _BrowserOpenStatus = value; }
        }
        public bool IgnoreChanged
        {
            // True if this watcher's own flag or the global BookmarkSyncUtil.IsUpdateObnovik is
            // set, so setting this property to false cannot override the global one.
            get { return (_IgnoreChanged || BookmarkSyncUtil.IsUpdateObnovik); }
            set { _IgnoreChanged = value; }
        }
        public BookmarkChangeType ChangeType
        {
            get { return _ChangeType; }
            set { _ChangeType = value; }
        }
        public string BrowserName
        {
            get { return _BrowserName; }
        }

        private List<int> _BrowserList = new List<int>();

        public BookmarkWatcher()
        {

        }

        /// <summary>
        /// Polls every 50 ms until the flag is non-blank: "0" means first sync and any other value
        /// means not. Null, blank and exceptions keep it polling; it exits after one answer or once
        /// IsRunning turns false.
        /// </summary>
        private void WatchFirstSync()
        {
            Logger.GetRoot().Info("正在监视是否初次同步" + BrowserName + "书签......");
            while (IsRunning)
            {
                System.Threading.Thread.Sleep(50);
                try
                {
                    string syncBefore = MindCloudProperty.ReadFirstSyncFlag();
                    if (syncBefore == null || syncBefore.Trim() == "")
                    {
                        continue;
                    }
                    IsFirstSync = (syncBefore == "0");

                    Logger.GetRoot().Info("得到是否初次同步" + BrowserName + "书签[" + _IsFirstSync + "]。");
                    break;
                }
                catch (Exception ex)
                {
                    Logger.GetRoot().Error("监视是否初次同步" + BrowserName + "书签时发生错误，继续监视。", ex);
                    continue;
                }
            }

            Logger.GetRoot().Info("监视是否初次同步" + BrowserName + "书签退出。");
        }

        public virtual void Start()
        {
            IsRunning = true;

            // Both threads loop on IsRunning, which must already be true or they would exit at
            // once.
            System.Threading.Thread firstSyncTh = new System.Threading.Thread(WatchFirstSync);
            firstSyncTh.Start();
            Logger.GetRoot().Info("启动了监视是否初次同步" + BrowserName + "书签的线程。");

            System.Threading.Thread openTh = new System.Threading.Thread(WatchBrowserOpenStatus);
            openTh.Start();
            Logger.GetRoot().Info("启动了监视" + BrowserName + "浏览器的打开状态的线程。");
        }

        /// <summary>
        /// Setting IsRunning to false lets both loops exit on their next check; the threads are not
        /// joined.
        /// </summary>
        public virtual void End()
        {
            IsRunning = false;
            if (Enabled)
            {
                Enabled = false;
            }
        }

        /// <summary>
        /// Runs before a sync. It clears the first-sync case, and if an update was waiting on a
        /// closed browser it moves the status to Opening. The Close branch of CanUpdate then stops
        /// holding until the browser is seen open and closed again.
        /// </summary>
        public virtual void WaitSync()
        {
            if (IsFirstSync)
            {
                IsFirstSync = false;
            }
            if (IsUpdated && BrowserOpenStatus == BrowserOpenStatus.Close)
            {
                BrowserOpenStatus = BrowserOpenStatus.Opening;
            }

            Enabled = false;
        }
        /// <summary>
        /// Runs after a sync. A BrowserChanged request is turned back into BookmarkChanged so it
        /// stops forcing CanUpdate to true.
        /// </summary>
        public virtual void Resume()
        {
            if (ChangeType == BookmarkChangeType.BrowserChanged)
            {
                ChangeType = BookmarkChangeType.BookmarkChanged;
            }

            Enabled = true;
        }

        /// <summary>
        /// The timer is created once, lazily, and reused; each notice calls Start on it again.
        /// </summary>
        protected virtual void NoticeUpdate()
        {
            _IsUpdated = true;
            if (_TimeCounter == null)
            {
                _TimeCounter = new TimeCounter(
                                    CommonDefine.SyncWaitTime,
                                    CommonDefine.SyncWaitTimeInterval);
            }
            _TimeCounter.Start();
        }

        /// <summary>
        /// Each pass collects the ids of processes whose lower-cased name equals
        /// _BrowserProcessName and whose owner is the current user, so _BrowserProcessName must be
        /// lower case to match. Status becomes Close only when the previous pass saw processes and
        /// this one sees none. It becomes Opened whenever any are running, and an Opening status
        /// with no browser running is left as it is.
        /// </summary>
        protected virtual void WatchBrowserOpenStatus()
        {
            while (IsRunning)
            {
                List<int> runningBrowserList = new List<int>();

                Process[] processlist = Process.GetProcessesByName(_BrowserProcessName);
                foreach (Process process in processlist)
                {
                    if (process.ProcessName.ToLower() == _BrowserProcessName &&
                        CommonDefine.GetProcessUserName(process.Id) == System.Environment.UserName)
                    {
                        runningBrowserList.Add(process.Id);
                    }
                    // Every returned Process is disposed, whether it matched or not.
                    process.Dispose();
                }

                // 以前有打开的，现在关了
                if (_BrowserList.Count > 0 && runningBrowserList.Count == 0)
                {
                    BrowserOpenStatus = BrowserOpenStatus.Close;
                }

                // 现在有在开启的
                if (runningBrowserList.Count > 0 && BrowserOpenStatus != BrowserOpenStatus.Opened)
                {
                    BrowserOpenStatus = BrowserOpenStatus.Opened;
                }
                
                _BrowserList = runningBrowserList;

                System.Threading.Thread.Sleep(CommonDefine.LoopWatchBrowserOpenStatusInterval);
            }
        }
    }
}
