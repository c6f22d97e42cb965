/*
 * Runs one bookmark sync pass as a fixed sequence of steps that subclasses fill in: an enable
 * check, an update check, ReadBefore, Read, Write and WriteAfter. Any step that returns false ends
 * the pass. IsSyncing is true from just before reading until the write finishes or a step fails.
 * PCBookmarkSync supplies the shared Write and cleanup, so each browser subclass only sets its
 * file paths and sync type in the constructor and fills the protected _Bookmarks field in Read.
 * ChangeType steers both Read and Write, and WriteAfter resets it after a successful write.
 */
using System;
using System.IO;
using Obnovik.BmkSync.Common.MindCloud;
using Obnovik.BmkSync.Util;
using System.Threading;

namespace Obnovik.BmkSync.Common.Bmk
{
    /// <summary>
    /// Instances keep ChangeType between passes, so a pass started with the parameterless Sync uses
    /// whatever value the last pass or caller left.
    /// </summary>
    public abstract class BookmarkSync
    {
        /// <summary>
        /// SyncPath and TempSyncPath are set by the subclass constructors and handed, together with
        /// LastSyncPath, to SavePCBookmark.
        /// </summary>
        private string _SyncPath;
        private string _TempSyncPath;
        private MindCloudProperty _MindCloudProperty;
        private bool _IsSyncing;
        private BookmarkSyncType _SyncType;
        private BookmarkChangeType _ChangeType;

        public string SyncPath
        {
            get { return _SyncPath; }
            set { _SyncPath = value; }
        }
        public string TempSyncPath
        {
            get { return _TempSyncPath; }
            set { _TempSyncPath = value; }
        }
        public MindCloudProperty MindCloudProperty
        {
            get { return _MindCloudProperty; }
        }
        public bool IsSyncing
        {
            get { return _IsSyncing; }
            set { _IsSyncing = value; }
        }
        public BookmarkSyncType SyncType
        {
            get { return _SyncType; }
            set { _SyncType = value; }
        }
        public BookmarkChangeType ChangeType
        {
            get { return _ChangeType; }
            set { _ChangeType = value; }
        }

        public BookmarkSync(MindCloudProperty mindCloudProperty)
        {
            _MindCloudProperty = mindCloudProperty;
        }

        protected bool CheckSyncEnable()
        {
            return BookmarkSyncUtil.CheckEnableSync4Obnovik();
        }

        protected abstract bool CheckUpdate();

        protected virtual bool ReadBefore()
        {
            return true;
        }

        protected abstract bool Read();

        protected abstract bool Write();

        protected virtual bool WriteAfter()
        {
            return true;
        }

        /// <summary>
        /// Stores the change type before running the pass, because the Read and Write overrides in
        /// the PC subclasses branch on ChangeType.
        /// </summary>
        public void Sync(BookmarkChangeType changeType)
        {
            ChangeType = changeType;
            Sync();
        }

        /// <summary>
        /// Each step runs only if the one before it returned true. IsSyncing is cleared on every
        /// exit after it was set, and WriteAfter runs only after a successful Write.
        /// </summary>
        public void Sync()
        {
            // 判断是否需要同步
            if (!CheckSyncEnable())
            {
                return;
            }

            // 检查是否有更新
            if (!CheckUpdate())
            {
                return;
            }

            // A ReadBefore failure happens before IsSyncing is set, so no reset is needed on this
            // exit.
            if (!ReadBefore())
            {
                return;
            }

            // Set before the pause, so code that checks IsSyncing sees the pass as running during
            // the wait.
            IsSyncing = true;

            Thread.Sleep(200);

            // 读取书签
            if (!Read())
            {
                IsSyncing = false;
                return;
            }

            BookmarkSyncUtil.CheckEnableSync4Virus();

            // 保存书签
            if (!Write())
            {
                IsSyncing = false;
                return;
            }

            IsSyncing = false;

            // The return value is ignored; this cleanup step is reached only on the success path.
            WriteAfter();
        }
    }

    /// <summary>
    /// CheckUpdate, ReadBefore and Read here always return true, so a pass is decided by the
    /// subclass Read and by this Write.
    /// </summary>
    public abstract class PCBookmarkSync : BookmarkSync
    {
        private string _LastSyncPath;

        /// <summary>
        /// Filled by the subclass Read and used by Write and WriteAfter. It is null again after a
        /// successful pass, so Write must always follow a fresh Read.
        /// </summary>
        protected Bookmarks _Bookmarks;

        public PCBookmarkSync(MindCloudProperty mindCloudProperty) : base(mindCloudProperty)
        {
            
        }

        public string LastSyncPath
        {
            get { return _LastSyncPath; }
            set { _LastSyncPath = value; }
        }

        protected override bool CheckUpdate()
        {
            return true;
        }

        protected override bool ReadBefore()
        {
            return true;
        }

        protected override bool Read()
        {
            return true;
        }

        /// <summary>
        /// Takes one of two routes. With BrowserChanged, the backup is written into the browser;
        /// otherwise the read bookmarks are saved through SavePCBookmark with the three paths, and
        /// its result becomes this method's result.
        /// </summary>
        protected override bool Write()
        {
            // Returning false here skips WriteAfter, so _Bookmarks and ChangeType keep their
            // current values.
            if (!_Bookmarks.EnableSync)
            {
                Logger.GetRoot().Warn("无法进行[" + _Bookmarks.Items.Source + "]书签同步。");

                return false;
            }
            

            // 【备份】->【浏览器】
            if (ChangeType == BookmarkChangeType.BrowserChanged)
            {
                Logger.GetRoot().Info("正在把备份书签写入到[" + _Bookmarks.Items.Source + "]浏览器中......");
                try
                {
                    _Bookmarks.WriteToBrowserFromBackup();
                    Logger.GetRoot().Info("把备份书签写入到[" + _Bookmarks.Items.Source + "]浏览器完成。");
                    return true;
                }
                catch (Exception ex)
                {
                    // An exception from the backup write is logged and turned into false, which
                    // also skips WriteAfter.
                    Logger.GetRoot().Error("把备份书签写入到[" + _Bookmarks.Items.Source + "]浏览器时发生错误.", ex);
                    return false;
                }
            }

            return BookmarkSyncUtil.SavePCBookmark(_Bookmarks, SyncPath, TempSyncPath, LastSyncPath);
        }

        /// <summary>
        /// Prepares for the next pass by dropping the bookmarks and setting ChangeType back to
        /// BookmarkChanged, so a later parameterless Sync does a normal save.
        /// </summary>
        protected override bool WriteAfter()
        {
            _Bookmarks = null;
            ChangeType = BookmarkChangeType.BookmarkChanged;
            return true;
        }
    }

    public class PCBookmarkIESync : PCBookmarkSync
    {
        /// <summary>
        /// SyncPath sits under the PC data directory and LastSyncPath uses the same file name under
        /// the data directory. TempSyncPath sits under the temp directory with a .pc.temp suffix.
        /// </summary>
        public PCBookmarkIESync(MindCloudProperty mindCloudProperty) : base(mindCloudProperty)
        {
            SyncPath = Path.Combine(CommonDefine.GetPCDataPath(), "ie.bmk");
            LastSyncPath= Path.Combine(CommonDefine.GetDataPath(), "ie.bmk");
            TempSyncPath = Path.Combine(CommonDefine.GetDataTempPath(), "ie.bmk.pc.temp");
            SyncType = BookmarkSyncType.SyncIE;
        }

        /// <summary>
        /// Reads the IE bookmarks whatever ChangeType is. A read error is logged and fails the pass
        /// before any write.
        /// </summary>
        protected override bool Read()
        {
            Logger.GetRoot().Info("正在从IE浏览器读取书签......");
            try
            {
                _Bookmarks = new BookmarksIE();
                _Bookmarks.ReadFromBrowser();

                Logger.GetRoot().Info("从IE浏览器读取书签成功。");

                return true;
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("从IE浏览器读取书签时发生错误.", ex);
                return false;
            }
        }

        protected override bool WriteAfter()
        {
            // The revision must be taken before base.WriteAfter runs, because that call sets
            // _Bookmarks to null.
            ProgramData.WriteIEBmkRevision(_Bookmarks.HeadInfo.Revision);
            return base.WriteAfter();
        }
    }

    public class PCBookmark360Sync : PCBookmarkSync
    {
        public PCBookmark360Sync(MindCloudProperty mindCloudProperty) : base(mindCloudProperty)
        {
            SyncPath = Path.Combine(CommonDefine.GetPCDataPath(), "360se.bmk");
            LastSyncPath = Path.Combine(CommonDefine.GetDataPath(), "360se.bmk");
            TempSyncPath = Path.Combine(CommonDefine.GetDataTempPath(), "360se.bmk.pc.temp");
            SyncType = BookmarkSyncType.Sync360;
        }

        protected override bool Read()
        {
            // With BrowserChanged, Write only calls WriteToBrowserFromBackup, so an empty
            // Bookmarks360 of the right type is enough and the browser is not read.
            if (ChangeType == BookmarkChangeType.BrowserChanged)
            {
                // 浏览器的改变只要保证书签类型正确就可以了
                _Bookmarks = new Bookmarks360();
                return true;
            }

            Logger.GetRoot().Info("正在从360浏览器读取书签......");
            try
            {
                _Bookmarks = new Bookmarks360();
                _Bookmarks.ReadFromBrowser();

                Logger.GetRoot().Info("从360浏览器读取书签成功。");

                return true;
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("从360浏览器读取书签时发生错误.", ex);
                return false;
            }
        }

        protected override bool WriteAfter()
        {
            ProgramData.Write360BmkRevision(_Bookmarks.HeadInfo.Revision);
            return base.WriteAfter();
        }
    }

    public class PCBookmarkChromeSync : PCBookmarkSync
    {
        public PCBookmarkChromeSync(MindCloudProperty mindCloudProperty) : base(mindCloudProperty)
        {
            SyncPath = Path.Combine(CommonDefine.GetPCDataPath(), "chrome.bmk");
            LastSyncPath = Path.Combine(CommonDefine.GetDataPath(), "chrome.bmk");
            TempSyncPath = Path.Combine(CommonDefine.GetDataTempPath(), "chrome.bmk.pc.temp");
            SyncType = BookmarkSyncType.SyncChrome;
        }

        protected override bool Read()
        {
            Logger.GetRoot().Info("正在从Chrome浏览器读取书签......");
            try
            {
                _Bookmarks = new BookmarksChrome();
                _Bookmarks.ReadFromBrowser();

                Logger.GetRoot().Info("从Chrome浏览器读取书签成功。");

                return true;
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("从Chrome浏览器读取书签时发生错误.", ex);
                return false;
            }
        }

        /// <summary>
        /// Follows the same order as the other subclasses: store the revision from _Bookmarks
        /// first, then let the base clear it.
        /// </summary>
        protected override bool WriteAfter()
        {
            ProgramData.WriteChromeBmkRevision(_Bookmarks.HeadInfo.Revision);
            return base.WriteAfter();
        }
    }
}
