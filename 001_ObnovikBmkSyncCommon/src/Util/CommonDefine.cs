/*
 * Extends the plugin's shared CommonDefine with bookmark-sync settings, data locations and
 * environment checks. The settings are public static fields, so one process-wide value is read
 * everywhere and may be changed from anywhere. Every local data path is built from GetDataPath,
 * the only helper that creates a directory; the others just compose strings. The methods marked
 * new hide the base-class versions, so calls made through the base type still get the base paths.
 * For example, the 10-second backup watch reaches 24 hours after 8,640 ticks, and a 60-second sync
 * wait counted in 1-second steps takes 60 counts.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// 书签同步的公共定义：目录、同步开关、时间间隔和各种检查
    /// </summary>
    public class CommonDefine : Obnovik.PCPlugin.Util.CommonDefine
    {
        #region 同步开关
        /// <summary>是否同步IE书签（没有IE收藏夹时关闭）</summary>
        public static bool IsSyncIE = true;
        /// <summary>是否同步360书签（没有360收藏夹数据库时关闭）</summary>
        public static bool IsSync360 = true;
        /// <summary>是否同步Chrome书签（没有Chrome时关闭）</summary>
        public static bool IsSyncChrome = true;
        /// <summary>是否备份同步的书签文件</summary>
        public static bool IsSyncBackup = true;
        /// <summary>启动时是否同步一次</summary>
        public static bool IsSyncWhenStart = true;
        /// <summary>安全软件是否允许写入IE书签</summary>
        public static bool EnableSyncIE4Virus = true;
        /// <summary>安全软件是否允许写入360书签</summary>
        public static bool EnableSync3604Virus = true;
        /// <summary>安全软件是否允许写入Chrome书签</summary>
        public static bool EnableSyncChrome4Virus = true;
        /// <summary>是否同步E本收藏夹的书签</summary>
        public static bool EnableSyncObnovik = true;
        #endregion

        #region 时间间隔
        /// <summary>检查安全软件时的等待时间（秒）</summary>
        public static int CheckIEWaitTime = 10;
        /// <summary>同步E本书签的间隔（毫秒）</summary>
        public static int LoopSyncObnovikInterval = 5 * 1000;
        /// <summary>同步浏览器书签的间隔（毫秒）</summary>
        public static int LoopSyncPCInterval = 5 * 1000;
        /// <summary>各浏览器同步间隔的差（毫秒）</summary>
        public static int LoopSyncPCIntervalDiff = 1000;
        /// <summary>监视备份文件的间隔（毫秒），累计满24小时清理一次</summary>
        public static int LoopWatchBackInterval = 10 * 1000;
        /// <summary>监视浏览器打开状态的间隔（毫秒）</summary>
        public static int LoopWatchBrowserOpenStatusInterval = 1000;
        /// <summary>监视360浏览器版本的间隔（毫秒）</summary>
        public static int LoopWatchBrowser360VersionInterval = 5 * 1000;
        /// <summary>同步后继续锁定的时间（毫秒）</summary>
        public static int SyncLockTime = 1000;
        /// <summary>备份文件的保存天数</summary>
        public static int SyncBackupDays = 7;
        /// <summary>浏览器打开时，最后一次修改后等待同步的时间（毫秒）</summary>
        public static int SyncWaitTime = 60 * 1000;
        /// <summary>等待同步时的计时间隔（毫秒）</summary>
        public static int SyncWaitTimeInterval = 1000;
        #endregion

        #region 目录和文件
        /// <summary>
        /// 书签同步的数据目录：最近上传的书签文件和errors.txt
        /// </summary>
        public static new string GetDataPath()
        {
            // Combines the base-class root with a fixed folder name; CreateDirectory does nothing
            // when the folder exists, so running it on every call is harmless.
            string path = Path.Combine(GetDataRootPath(), "bmksync");
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>
        /// 临时目录
        /// </summary>
        public static new string GetDataTempPath()
        {
            // Only the path is returned; unlike its parent, the temp folder is not created here.
            return Path.Combine(GetDataPath(), "temp");
        }

        /// <summary>
        /// 上传到云端的书签文件的目录（发件箱）
        /// </summary>
        public static string GetPCDataPath()
        {
            return Path.Combine(GetDataPath(), "pc");
        }

        /// <summary>
        /// 从云端下载的书签文件的目录（收件箱）
        /// </summary>
        public static string GetObnovikDataPath()
        {
            return Path.Combine(GetDataPath(), "obnovik");
        }

        /// <summary>
        /// 备份目录（含备份数据库）
        /// </summary>
        public static string GetBackupPath()
        {
            // The backup databases open files in this folder, and SQLite does not create folders,
            // so it must exist before a DBAccessorSQLiteBackup is built.
            return Path.Combine(GetDataPath(), "backup");
        }

        /// <summary>
        /// 从云端下载的书签文件的备份目录
        /// </summary>
        public static string GetBackupObnovikPath()
        {
            return Path.Combine(GetBackupPath(), "obnovik");
        }

        /// <summary>
        /// 上传到云端的书签文件的备份目录
        /// </summary>
        public static string GetBackupPCPath()
        {
            return Path.Combine(GetBackupPath(), "pc");
        }

        /// <summary>
        /// 程序数据文件BmkSync.ini
        /// </summary>
        public static string GetProgramDataFilePath()
        {
            return Path.Combine(GetDataPath(), "BmkSync.ini");
        }

        /// <summary>
        /// IE收藏夹中默认的E本收藏夹
        /// </summary>
        public static string GetDefaultObnovikFavoritesInIE()
        {
            // Built from the user's Favorites special folder; the result is not checked or
            // created.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Favorites), "E本收藏");
        }

        /// <summary>
        /// Chrome的执行文件，相对路径以LocalApplicationData为基准
        /// </summary>
        public static new string GetChromeProgramFilePath()
        {
            // A null base value is passed through; Path.Combine returns the second part unchanged
            // when that part is already absolute.
            string file = Obnovik.PCPlugin.Util.CommonDefine.GetChromeProgramFilePath();
            return file == null ? null : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), file);
        }

        /// <summary>
        /// Chrome的用户数据目录（书签文件所在目录）
        /// </summary>
        public static string GetChromeBookmarkPath()
        {
            // Path.Combine and Windows file APIs accept forward slashes, so the mixed separators
            // still form a usable path.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Google/Chrome/User Data/Default");
        }

        /// <summary>
        /// Chrome的书签文件
        /// </summary>
        public static string GetChromeBookmarkFilePath()
        {
            return Path.Combine(GetChromeBookmarkPath(), "Bookmarks");
        }

        /// <summary>
        /// 360浏览器的数据目录
        /// </summary>
        public static string GetDBPath360()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "360se/data");
        }

        /// <summary>
        /// 360收藏夹的数据库文件
        /// </summary>
        public static string GetDBFile360()
        {
            return Path.Combine(GetDBPath360(), "360sefav.db");
        }

        /// <summary>
        /// 360收藏夹数据库的变更标记：每次提交后被删除的回滚日志
        /// </summary>
        public static string GetDBChangeFlag360()
        {
            // SQLite names its rollback journal by adding "-journal" to the database file name.
            return GetDBFile360() + "-journal";
        }
        #endregion

        #region 检查
        /// <summary>
        /// 智慧云客户端是否已登录
        /// </summary>
        public static bool HasLoginMindCloud()
        {
            return HasLoginMindCloudWinClient();
        }

        /// <summary>
        /// 进程所有者的用户名，进程已结束时为null
        /// </summary>
        public static string GetProcessUserName(int pid)
        {
            // GetProcessUid comes from the base class; a null uid never matches, so the loop runs
            // to the end and null is returned.
            string uid = GetProcessUid(pid);
            try
            {
                // Each passwd line is colon-separated, with the user name first and the numeric
                // uid third, so fields[2] is compared and fields[0] is returned.
                foreach (string line in File.ReadAllLines("/etc/passwd"))
                {
                    string[] fields = line.Split(':');
                    if (uid != null && fields.Length > 2 && fields[2] == uid)
                    {
                        return fields[0];
                    }
                }
            }
            catch (Exception)
            {
            }
            // Any read error, such as a missing passwd file, is swallowed and also gives null.
            return null;
        }

        /// <summary>
        /// 最后一次看到的360浏览器版本
        /// </summary>
        private static string _Browser360Version = null;

        /// <summary>
        /// 360浏览器的版本是否有变更（版本文件的内容）；第一次只记录当前版本
        /// </summary>
        public static bool CheckBrowser360Version()
        {
            // Starts as "", so a missing version file records an empty version instead of failing.
            string version = "";
            try
            {
                string file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "360se/version");
                if (File.Exists(file))
                {
                    version = File.ReadAllText(file).Trim();
                }
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Warn("读取360浏览器的版本时发生错误.", ex);
                // On a read error the stored version is left unchanged and no change is reported.
                return false;
            }
            // The first call only records, because _Browser360Version starts null. For example,
            // reads of "a", "a", "b" return false, false, true, and if the file is then deleted it
            // reads as "", which also counts as a change.
            bool changed = _Browser360Version != null && _Browser360Version != version;
            _Browser360Version = version;
            return changed;
        }

        /// <summary>
        /// 360安全浏览器6.0是否已安装，相对路径以ApplicationData为基准
        /// </summary>
        public static bool CheckBrowser360se6()
        {
            string file = Config.Get("browser360se6.program.file");
            // A missing config key gives false without touching the disk; the relative path is
            // resolved against ApplicationData.
            return file != null && File.Exists(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), file));
        }

        /// <summary>
        /// 360安全浏览器6.0的插件是否已安装（ToolbarSetup写入的注册表项）
        /// </summary>
        public static bool CheckBrowser360se6Plugin()
        {
            try
            {
                // The extension ID key is chosen by the bitness that GetOSBit reports.
                string key = @"Software\360se6\Extensions\" + Config.Get(GetOSBit() == 32 ? "chrome.extensions.id" : "chrome.extensions.id.x64");
                // LocalMachine is tried before CurrentUser, and the first key that exists answers
                // true; each opened key is closed by using.
                foreach (RegistryKey root in new RegistryKey[] { Registry.LocalMachine, Registry.CurrentUser })
                {
                    using (RegistryKey ext = root.OpenSubKey(key))
                    {
                        if (ext != null)
                        {
                            return true;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors such as denied registry access are logged and treated as not installed.
                Logger.GetRoot().Warn("检查360安全浏览器6.0插件时发生错误.", ex);
            }
            return false;
        }

        /// <summary>
        /// 当前用户是否有插件安装程序在运行
        /// </summary>
        public static bool ExistToolbarSetupInCurrentUser()
        {
            return ExistProcessInCurrentUser("ToolbarSetup");
        }

        /// <summary>
        /// 为360安全浏览器6.0安装插件
        /// </summary>
        public static void SetupPlugin4Browser360se6()
        {
            try
            {
                // The installer is started from the application's base directory with fixed
                // arguments and is not waited on, so this method returns before the install
                // finishes.
                Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToolbarSetup.exe"), "i 360se6");
                Logger.GetRoot().Info("启动了360安全浏览器6.0插件的安装程序。");
            }
            catch (Exception ex)
            {
                // A launch failure is only logged; the caller gets no result to check.
                Logger.GetRoot().Error("无法启动360安全浏览器6.0插件的安装程序。", ex);
            }
        }
        #endregion
    }
}
