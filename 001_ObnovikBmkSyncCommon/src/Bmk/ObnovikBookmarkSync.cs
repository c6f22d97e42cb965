/*
 * Moves bookmark files that arrived in the synced data folder into a temporary folder, parses
 * them, and writes the changed ones into the matching browser. CheckUpdate fills _FileList from
 * SyncPath, Read consumes that list and fills _BookmarksList, and Write consumes _BookmarksList,
 * so the three must run in that order. Read and Write each set the list they consumed to null. A
 * failure on one file or one browser is logged and skipped, so the others still go through.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obnovik.BmkSync.Common.MindCloud;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    /// <summary>
    /// E本浏览器书签同步。
    /// </summary>
    public class ObnovikBookmarkSync : BookmarkSync
    {
        /// <summary>
        /// Parsed bookmarks that differ from the last upload; filled by Read and used by Write.
        /// </summary>
        private List<Bookmarks> _BookmarksList;
        /// <summary>
        /// Paths found by CheckUpdate; Read replaces each entry with its temporary path, or with
        /// null when moving it failed.
        /// </summary>
        private string[] _FileList;

        public ObnovikBookmarkSync(MindCloudProperty mindCloudProperty)
            : base(mindCloudProperty)
        {
            this.SyncPath = CommonDefine.GetObnovikDataPath();
            this.TempSyncPath = CommonDefine.GetDataTempPath();
        }

        /// <summary>
        /// 检查云端是否有更新。
        /// </summary>
        /// <returns>true: 有更新；false: 没有更新。</returns>
        protected override bool CheckUpdate()
        {
            Logger.GetRoot().Debug("正在检查E本浏览器书签是否有更新......");

            try
            {
                this._FileList = FileUtil.GetFileList(this.SyncPath).ToArray();
                // An empty folder gives false, meaning there is nothing to read.
                bool ret = (this._FileList != null)
                           && (this._FileList.Length > 0);

                if (!ret)
                {
                    Logger.GetRoot().Debug("E本浏览器书签没有更新.");
                }

                return ret;
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("检查E本浏览器书签是否有更新时发生错误.", ex);
                // Errors are logged and reported as no update rather than thrown.
                return false;
            }
        }

        /// <summary>
        /// 读取云端数据。
        /// </summary>
        /// <returns>true: 读取成功；false: 读取失败。</returns>
        protected override bool Read()
        {
            // 为了避免读取出错，先从云端同步过来的目录转移到临时的目录中。

            bool isMove = false;

            for (int i = 0; i < this._FileList.Length; i++)
            {
                try
                {
                    // Keeps the source file name so each file gets its own temp name, e.g. "a.xml"
                    // becomes "a.xml.obnovik.temp" inside TempSyncPath.
                    string tempFile = Path.Combine(this.TempSyncPath, new FileInfo(this._FileList[i]).Name + ".obnovik.temp");
                    
                    // File.Move throws if the destination exists, so a leftover from an earlier
                    // run is deleted first; File.Delete does nothing when the file is absent.
                    File.Delete(tempFile);
                    File.Move(this._FileList[i], tempFile);

                    BookmarkSyncUtil.BackupObnovikFile(tempFile);

                    // Later steps read from the temporary copy, not from the sync folder.
                    this._FileList[i] = tempFile;

                    if (!isMove) isMove = true;
                }
                catch (Exception ex)
                {
                    Logger.GetRoot().Error("把E本云端的书签文件移到临时目录时发生错误.", ex);
                    // Null marks the file as failed so the reading loop skips it.
                    this._FileList[i] = null;
                }
            }

            if (isMove)
            {
                Logger.GetRoot().Info("把E本云端的书签文件移到了临时目录.");
            }
            else
            {
                Logger.GetRoot().Error("把E本云端的书签文件移到临时目录失败了.");
                // Returns false only when every move failed; files that did move are still read.
                return false;
            }
            
            // 从临时目录读取数据。
            this._BookmarksList = new List<Bookmarks>();
            Bookmarks bmk;

            foreach (var f in this._FileList)
            {
                if (f == null) continue;

                Logger.GetRoot().Info("正在读取E本云端的书签文件[" + f + "]......");

                try
                {
                    bmk = BookmarkSyncUtil.CreateBookmarks(f);

                    // 和上次从书签文件读取到数据进行比较。
                    if (bmk.EqualsWithLastPCSync())
                    {
                        Logger.GetRoot().Info("E本云端[" + bmk.Items.Source + "]书签和最近上传书签一致，不需要再更新。");
                        continue; // 一致，不需要再更新了。
                    }

                    // 和本地备份数据进行比较。
                    bmk.CompareBackupSelf();

                    // Only bookmarks that differ from the last upload are kept for writing.
                    this._BookmarksList.Add(bmk);
                    Logger.GetRoot().Info("读取E本云端的书签文件[" + f + "]成功。");
                }
                catch (Exception ex)
                {
                    Logger.GetRoot().Error("读取E本云端的书签文件[" + f + "]时发生错误.", ex);
                    continue; // 下一个
                }
            }

            Logger.GetRoot().Info("读取E本云端的书签文件完成.[" + this._BookmarksList.Count + "]");
            this._FileList = null;

            // False when every file failed to parse or matched the last upload.
            return this._BookmarksList.Count > 0;
        }

        /// <summary>
        /// 把数据写入本地。
        /// </summary>
        /// <returns>true: 写入成功。false: 写入失败。</returns>
        protected override bool Write()
        {
            EditType result;

            foreach (Bookmarks bmk in this._BookmarksList)
            {
                if (!bmk.EnableSync)
                {
                    Logger.GetRoot().Warn("无法进行[" + bmk.Items.Source + "]书签同步。");
                    continue;
                }

                result = bmk.Items.CompareResult;
                // When the cloud data equals the local backup, every item is marked AddToBrowser,
                // so the browser is rewritten to match it anyway.
                if (result == EditType.NoEdit)
                {
                    Logger.GetRoot().Info("E本云端[" + bmk.Items.Source + "]书签和本地备份书签一致，为保证和本地书签也一致，准备更新本地书签。");

                    foreach (BookmarkItem item in bmk.Items.List)
                    {
                        item.EditType = EditType.AddToBrowser;
                    }
                }

                Logger.GetRoot().Info("正在备份[" + bmk.Items.Source + "]书签......");

                // 1. 备份浏览器中书签。
                try
                {
                    // The browser's bookmarks are backed up before they are overwritten; if the
                    // backup fails, nothing is written for this source.
                    bmk.Backup();
                    
                    Logger.GetRoot().Info("备份[" + bmk.Items.Source + "]书签成功。");
                }
                catch (Exception ex)
                {
                    Logger.GetRoot().Error("备份[" + bmk.Items.Source + "]书签时发生错误.", ex);
                    continue;
                }

                Logger.GetRoot().Info("正在把[" + bmk.Items.Source + "]书签写入到浏览器中......");

                // 2. 写入到浏览器中。
                try
                {
                    bmk.WriteToBrowser();

                    Logger.GetRoot().Info("把[" + bmk.Items.Source + "]书签写入到浏览器成功。");
                }
                catch (Exception ex)
                {
                    Logger.GetRoot().Error("把[" + bmk.Items.Source + "]书签写入到浏览器时发生错误.", ex);
                    // A failed source does not stop the remaining ones.
                    continue;
                }
            }

            Logger.GetRoot().Info("把书签写入到相应的浏览器完成.");
            this._BookmarksList = null;
            // Returns true even when every source was skipped or failed.
            return true;
        }
    }
}
