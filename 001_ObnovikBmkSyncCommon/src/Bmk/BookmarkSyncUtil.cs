/*
 * Sets up and runs local bookmark sync for the IE, 360 and Chrome targets and for the program's
 * own Obnovik bookmark set, with helpers for the bookmark lists passed between them. InitSync
 * creates the working folders, turns off any browser whose favorites folder, database file or
 * executable is missing, probes whether bookmark writes survive, then prepares each enabled
 * browser's special folder and deletes its last uploaded .bmk file. The static IsSync* and
 * EnableSync*4Virus flags in CommonDefine are the shared state: the checks clear or set them and
 * the later steps read them, so the order of calls in InitSync matters. SavePCBookmark writes a
 * changed bookmark set into the PC and data folders through a temp file. The remaining helpers
 * assign IDs, build and rename folder paths, resolve duplicate names and search lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
   /// <summary>
   /// 书签同步操作辅助类
   /// </summary>
   public class BookmarkSyncUtil
   {
      /// <summary>
      /// These three flags are true only while CheckEnableSync4Virus is probing that browser, and
      /// all three are lowered together once the probes finish. They are public statics, so code
      /// outside this class can see which probe is running.
      /// </summary>
      public static bool TestBookmark360 = false;
      public static bool TestBookmarkIE = false;
      public static bool TestBookmarkChrome = false;

      public static bool IsUpdateObnovik = false;

      /// <summary>
      /// Guards CheckEnableSync4Virus so that two concurrent calls cannot run probes, or raise and
      /// lower the Test flags, at the same time.
      /// </summary>
      private static object _LockCheckSyncEnable = new object();

      /// <summary>
      /// 初始化书签同步
      /// </summary>
      public static void InitSync()
      {
         //初始化文件夹
         if (!Directory.Exists(CommonDefine.GetDataTempPath()))
         {
            // Directory.CreateDirectory also creates any missing parent folders, so none of these
            // four checks depends on another folder already existing.
            Directory.CreateDirectory(CommonDefine.GetDataTempPath());
         }
         if (!Directory.Exists(CommonDefine.GetObnovikDataPath()))
         {
            Directory.CreateDirectory(CommonDefine.GetObnovikDataPath());
         }
         if (!Directory.Exists(CommonDefine.GetPCDataPath()))
         {
            Directory.CreateDirectory(CommonDefine.GetPCDataPath());
         }
         if (!Directory.Exists(CommonDefine.GetBackupPath()))
         {
            Directory.CreateDirectory(CommonDefine.GetBackupPath());
         }
         // The backup subfolders exist only when backup is on. BackupObnovikFile and BackupPCFile
         // return early in the same case, so they never need these folders otherwise.
         if (CommonDefine.IsSyncBackup)
         {
            if (!Directory.Exists(CommonDefine.GetBackupObnovikPath()))
            {
               Directory.CreateDirectory(CommonDefine.GetBackupObnovikPath());
            }
            if (!Directory.Exists(CommonDefine.GetBackupPCPath()))
            {
               Directory.CreateDirectory(CommonDefine.GetBackupPCPath());
            }
         }
         //初始化程序配置文件
         InitProgramDataFile();
         //如果同步IE书签则检查IE是否可用
         CheckBrowserIE();
         //如果同步360书签则检查360是否可用
         CheckBrowser360();
         //如果同步Chrome书签则检查Chrome是否可用
         CheckBrowserChrome();
         //检查是否启用病毒保护
         CheckEnableSync4Virus();

         //初始化IE书签同步环境
         if (CommonDefine.IsSyncIE)
         {
            // These flags are read after the Check* calls, so a browser turned off for a missing
            // folder, database or executable is skipped here. A failed probe sets only the
            // EnableSync*4Virus flags and does not stop this initialisation.
            InitSyncIE();
         }
         //初始化360书签同步环境
         if (CommonDefine.IsSync360)
         {
            InitSync360();
         }
         //初始化Chrome书签同步环境
         if (CommonDefine.IsSyncChrome)
         {
            InitSyncChrome();
         }

         //初始化E本书签同步环境
         InitSyncObnovik();
      }

      /// <summary>
      /// 检查IE是否可用
      /// </summary>
      private static void CheckBrowserIE()
      {
         // Does nothing unless IE sync is requested. When the Favorites special folder is missing,
         // IE sync is turned off for the rest of the run, which also keeps IE out of the probe and
         // the folder setup that InitSync runs next.
         if (!CommonDefine.IsSyncIE)
         {
            return;
         }
         //检查IE收藏夹是否存在
         if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Favorites)))
         {
            CommonDefine.IsSyncIE = false;
            Logger.GetRoot().Error("IE收藏夹不存在，不进行IE书签同步。");
            return;
         }
      }
      /// <summary>
      /// 检查360是否可用
      /// </summary>
      private static void CheckBrowser360()
      {
         if (!CommonDefine.IsSync360)
         {
            return;
         }
         //检查360收藏夹数据库的文件是否存在
         try
         {
            // A null file name and a missing file are handled in the same way. Any exception
            // raised while locating the file is caught below and also turns 360 sync off rather
            // than stopping InitSync.
            String fileName = CommonDefine.GetDBFile360();
            if (fileName == null || !File.Exists(fileName))
            {
               CommonDefine.IsSync360 = false;
               Logger.GetRoot().Error("找不到360收藏夹的数据库的文件, 不进行360书签同步。[" + fileName + "]");
               return;
            }
         }
         catch (Exception ex)
         {
            CommonDefine.IsSync360 = false;
            Logger.GetRoot().Error("不进行360书签同步。", ex);
            return;
         }
      }
      /// <summary>
      /// 检查Chrome是否可用
      /// </summary>
      private static void CheckBrowserChrome()
      {
         if (!CommonDefine.IsSyncChrome)
         {
            return;
         }
         //检查Chrome执行文件是否存在
         if (!File.Exists(CommonDefine.GetChromeProgramFilePath()))
         {
            // The Chrome target is turned off when its executable path does not exist. This case
            // is logged as a warning, while the IE and 360 cases are logged as errors.
            CommonDefine.IsSyncChrome = false;
            Logger.GetRoot().Warn("Chrome未安装，不进行Chrome书签同步。");
            return;
         }
      }

      /// <summary>
      /// 检查是否启用病毒保护
      /// </summary>
      public static void CheckEnableSync4Virus()
      {
         // Probes at most one browser: the first of 360, IE and Chrome, in that order, whose sync
         // flag is on. Its result is copied forward to the later browsers. For example, with 360
         // and Chrome on, only 360 is probed, and Chrome's enable flag becomes 360's result
         // through EnableSyncIE4Virus. When 360 is off, the value EnableSync3604Virus already
         // holds is still copied into the IE flag before IE is considered. If no browser is on,
         // flag stays false and the method returns without showing a message.
         lock (_LockCheckSyncEnable)
         {
            bool flag = false;

            //如果同步360书签则检查360是否启用病毒保护
            if (CommonDefine.IsSync360 && !flag)
            {
               // The Test flag is raised before the probe writes anything. It stays raised through
               // the probe's wait and the short sleep below.
               TestBookmark360 = true;

               CommonDefine.EnableSync3604Virus = CheckEnableSync3604Virus();
               if (CommonDefine.IsSync360)
               {
                  //同步360书签，目的是只要有一个同步方式可用就停止检查。
                  flag = true;
               }
            }
            //如果是IE的病毒保护，则360的病毒保护也认为是IE的病毒保护已启用
            CommonDefine.EnableSyncIE4Virus = CommonDefine.EnableSync3604Virus;
            //如果同步IE书签则检查IE是否启用病毒保护
            if (CommonDefine.IsSyncIE && !flag)
            {
               TestBookmarkIE = true;

               CommonDefine.EnableSyncIE4Virus = CheckEnableSyncIE4Virus();
               if (CommonDefine.IsSyncIE)
               {
                  //同步IE书签，目的是只要有一个同步方式可用就停止检查。
                  flag = true;
               }
            }
            //如果是IE的病毒保护，则360的病毒保护也认为是Chrome的病毒保护已启用
            CommonDefine.EnableSyncChrome4Virus = CommonDefine.EnableSyncIE4Virus;
            //如果同步Chrome书签则检查Chrome是否启用病毒保护
            if (CommonDefine.IsSyncChrome && !flag)
            {
               TestBookmarkChrome = true;

               CommonDefine.EnableSyncChrome4Virus = CheckEnableSyncChrome4Virus();
               if (CommonDefine.IsSyncChrome)
               {
                  //同步Chrome书签，目的是只要有一个同步方式可用就停止检查。
                  flag = true;
               }
            }

            // Pauses 100 ms after the last probe before the three Test flags are lowered together.
            System.Threading.Thread.Sleep(100);

            TestBookmark360 = false;
            TestBookmarkIE = false;
            TestBookmarkChrome = false;

            //判断是否需要提示
            if (!flag)
            {
               //不需要提示
               return;
            }

            //需要提示

            string browsers = null;
            // Builds a comma-separated list of browsers that are enabled but whose enable flag is
            // false. With IE and 360 both failing the result is "IE,360". The list always follows
            // the order IE, 360, Chrome, whatever order the probes ran in. When the list is empty,
            // nothing is logged or shown.
            if (CommonDefine.IsSyncIE && !CommonDefine.EnableSyncIE4Virus)
            {
               browsers = "IE";
            }
            if (CommonDefine.IsSync360 && !CommonDefine.EnableSync3604Virus)
            {
               if (browsers != null)
               {
                  browsers += ",";
               }
               browsers += "360";
            }
            if (CommonDefine.IsSyncChrome && !CommonDefine.EnableSyncChrome4Virus)
            {
               if (browsers != null)
               {
                  browsers += ",";
               }
               browsers += "Chrome";
            }
            if (browsers != null)
            {
               // The browser list and the running program's friendly name are passed as arguments
               // to Config.Get for the "err.sync.enable" key. The same text is logged and then
               // shown in a modal error box, which blocks this thread until the user closes it,
               // while the lock is still held.
               String msg = Config.Get("err.sync.enable"
                  , browsers
                  , System.AppDomain.CurrentDomain.FriendlyName);
               Logger.GetRoot().Error(msg);
               System.Windows.Forms.MessageBox.Show(msg, Config.Get("system.name"),
                      System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Error);
            }
         }
      }

      /// <summary>
      /// 检查IE书签是否启用同步（主要检查安全软件是否启用IE书签保护）
      /// </summary>
      /// <returns></returns>
      private static bool CheckEnableSyncIE4Virus()
      {
         // Writes a hidden .url shortcut under a fresh name in the Favorites folder, sleeps for
         // CheckIEWaitTime seconds, and then returns true only if the file still exists, deleting
         // it at that point. A file that disappeared during the wait, or any exception, gives
         // false.
         Logger.GetRoot().Info("正在检查能否进行IE书签同步(会有10秒的等待时间)......");
         try
         {
            //创建测试收藏夹
            String fav = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            String favPath = FileUtil.GetValidFileFullName(fav, "obnovik.CheckEnableSyncIE4Virus.test", ".url");
            FileUtil.CreateUrlShortcut("http://www.baidu.com", favPath, "", System.IO.FileAttributes.Hidden);
            Logger.GetRoot().Info("生成了IE测试书签[" + favPath + "].");
            // The path is rebuilt through FileInfo.FullName, so the existence check and delete
            // after the wait use the absolute form of the name that was written.
            FileInfo fi = new FileInfo(favPath);
            favPath = fi.FullName;
            //等待若干秒
            System.Threading.Thread.Sleep(CommonDefine.CheckIEWaitTime * 1000);
            //判断测试收藏夹是否被删除
            if (System.IO.File.Exists(favPath))
            {
               //没有被病毒软件删除
               System.IO.File.Delete(favPath);
               Logger.GetRoot().Info("删除了IE测试书签[" + favPath + "].");
               Logger.GetRoot().Info("可以进行IE书签同步.");
            }
            else
            {
               // The shortcut disappeared during the wait, so bookmark writes to this folder are
               // treated as blocked.
               return false;
            }
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error(ex);
            return false;
         }

         return true;
      }
      /// <summary>
      /// 检查360书签是否启用同步（主要检查安全软件是否启用360书签保护）
      /// </summary>
      /// <returns></returns>
      private static bool CheckEnableSync3604Virus()
      {
         // Makes a real write to the 360 database. If a row with a positive ID exists, the row
         // with the highest ID is read and written back unchanged. Otherwise a test item is
         // inserted and then removed through DeleteBookmarkItems, the same call InitSync360 uses
         // with ID 0. Any exception gives false.
         Logger.GetRoot().Info("正在检查能否进行360书签同步......");
         try
         {
            //测试360数据库的读写
            BookmarksDAO360 bmkDAO = new BookmarksDAO360();
            int maxID = bmkDAO.GetMaxID();
            Logger.GetRoot().Debug("获取360书签最大ID值[" + maxID + "].");
            // When the highest-ID row cannot be read back, no write happens and the check still
            // reports success.
            if (maxID > 0)
            {
               //测试更新
               Logger.GetRoot().Debug("正在获取最大ID的360书签......");
               BookmarkItem bmk = bmkDAO.GetBookmarkItem(maxID);
               if (bmk == null)
               {
                  Logger.GetRoot().Debug("未找到最大ID的360书签.");
               }
               else
               {
                  Logger.GetRoot().Debug("正在更新最大ID的360书签......");
                  bmkDAO.UpdateBookmarkItem(bmk);
                  Logger.GetRoot().Debug("更新了最大ID的360书签.");
               }
            }
            else
            {
               //创建测试收藏夹
               BookmarkItem favItem = new BookmarkItem();
               // This branch runs only when no row has an ID above 0, so ID 1 cannot clash with an
               // existing positive ID. The same ID is then passed to the delete.
               favItem.ID = 1;
               favItem.ParentID = 0;
               favItem.IsFolder = false;
               favItem.Name = "test";
               favItem.CreateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
               favItem.Url = "http://www.baidu.com/";
               bmkDAO.InsertBookmarkItem(favItem);
               Logger.GetRoot().Debug("新增了360的测试书签.");

               //删除测试收藏夹
               bmkDAO.DeleteBookmarkItems(favItem.ID);
               Logger.GetRoot().Debug("删除了360的测试书签.");
            }
            Logger.GetRoot().Info("可以进行360书签同步.");
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error(ex);
            return false;
         }

         return true;
      }
      /// <summary>
      /// 检查Chrome书签是否启用同步（主要检查安全软件是否启用Chrome书签保护）
      /// </summary>
      /// <returns></returns>
      private static bool CheckEnableSyncChrome4Virus()
      {
         // Either creates the Chrome special folder or stamps its UpdateTime with the current time
         // at one-second precision. It then waits CheckIEWaitTime seconds and reads the folder
         // again. The check passes if the folder is still there and, when it was stamped, still
         // carries that exact stamp.
         Logger.GetRoot().Info("正在检查能否进行Chrome书签同步(会有10秒的等待时间)......");
         try
         {
            BookmarksDAOChrome bmkDAO = new BookmarksDAOChrome();
            BookmarkItem obnovikFavoritesItem = bmkDAO.GetObnovikFavorites();
            String oldUpdateTime = null;
            if (obnovikFavoritesItem == null)
            {
               obnovikFavoritesItem = bmkDAO.CreateObnovikFavorites();
               Logger.GetRoot().Info("生成了Chrome的E本收藏夹[" + obnovikFavoritesItem.Name + "].(检查用)");
            }
            else
            {
               oldUpdateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
               obnovikFavoritesItem.UpdateTime = oldUpdateTime;
               bmkDAO.UpdateChromeBookmark(obnovikFavoritesItem);
               Logger.GetRoot().Info("更新了Chrome的E本收藏夹[" + obnovikFavoritesItem.Name + "].(检查用)");
            }

            System.Threading.Thread.Sleep(CommonDefine.CheckIEWaitTime * 1000);

            // The second read goes through a new DAO instance after the wait, and its result is
            // compared with the stamp kept in oldUpdateTime.
            bmkDAO = new BookmarksDAOChrome();
            obnovikFavoritesItem = bmkDAO.GetObnovikFavorites();
            // oldUpdateTime is null only when the folder was just created, and then its presence
            // alone is enough. Otherwise a missing folder or a different UpdateTime, for example
            // one reset by other software, returns false.
            if (obnovikFavoritesItem != null
               && (oldUpdateTime == null || (oldUpdateTime != null && oldUpdateTime.Equals(obnovikFavoritesItem.UpdateTime))))
            {
               Logger.GetRoot().Info("可以进行Chrome书签同步.");
            }
            else
            {
               return false;
            }
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error(ex);
            return false;
         }

         return true;
      }

      /// <summary>
      /// 初始化程序配置文件
      /// </summary>
      public static void InitProgramDataFile()
      {
         // Creates an empty program data file if it is missing and leaves an existing file
         // untouched. Dispose closes the stream that File.Create returns, so the file is not left
         // open.
         if (File.Exists(CommonDefine.GetProgramDataFilePath()))
         {
            return;
         }
         //创建文件
         File.Create(CommonDefine.GetProgramDataFilePath()).Dispose();
      }

      /// <summary>
      /// 初始化IE书签同步环境
      /// </summary>
      public static void InitSyncIE()
      {
         //初始化E本收藏夹（ie）
         try
         {
            // If the special folder cannot be set up, the method returns before the data-folder
            // ie.bmk is deleted. FirstSyncIEBookmark looks for that same ie.bmk.
            Logger.GetRoot().Info("正在初始化IE的E本收藏夹...");
            InitObnovikFavoritesInIE();
            Logger.GetRoot().Info("初始化IE的E本收藏夹完成.");
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error("初始化IE的E本收藏夹时发生错误，无法进行IE同步.", ex);
            return;
         }
         try
         {
            String fileName = FileUtil.CombinePath(CommonDefine.GetDataPath(), "ie.bmk");
            //判断文件是否存在
            if (File.Exists(fileName))
            {
               File.Delete(fileName);
               Logger.GetRoot().Info("删除了最近上传的IE书签更新文件：" + fileName);
            }
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error("删除最近上传的IE书签更新文件时发生错误.", ex);
         }
      }
      /// <summary>
      /// 初始化IE的E本收藏夹
      /// </summary>
      /// <returns></returns>
      public static void InitObnovikFavoritesInIE()
      {
         // The path returned by CreateObnovikFavoritesInIE is discarded here. A found or newly
         // created folder is recorded only through the ProgramData write inside that method.
         String obnovikFavFolder = CommonDefine.GetDefaultObnovikFavoritesInIE();
         //创建E本收藏夹
         CreateObnovikFavoritesInIE(obnovikFavFolder);
      }
      /// <summary>
      /// 是否是E本收藏夹
      /// </summary>
      /// <returns></returns>
      public static bool IsObnovikFavoritesInIE(String obnovikFav)
      {
         // The folder counts as the E-book folder only if this marker file exists inside it. The
         // same marker name must be used by FindObnovikFavoritesInIE and CreateObnovikFavoritesInIE,
         // or the folder will no longer be recognised.
         return File.Exists(Path.Combine(obnovikFav, "obnovik.bmksync.favorites.path.flag.5453ojdfgu87345489`111..#$"));
      }
      /// <summary>
      /// 查找E本收藏夹
      /// </summary>
      /// <returns></returns>
      public static String FindObnovikFavoritesInIE()
      {
         // Searches under the Favorites special folder for the marker file name and returns what
         // FileUtil.GetPath gives. Callers treat a null or empty result as not found.
         return FileUtil.GetPath(Environment.GetFolderPath(Environment.SpecialFolder.Favorites), "obnovik.bmksync.favorites.path.flag.5453ojdfgu87345489`111..#$");
      }

      /// <summary>
      /// 初始化360书签同步环境
      /// </summary>
      public static void InitSync360()
      {
         try
         {
            // Rows with ID 0 are removed first, and the count that DeleteBookmarkItems returns is
            // logged. A failure here is only logged, so the folder setup below still runs. A
            // failure in the folder setup returns before 360se.bmk is deleted.
            Logger.GetRoot().Info("正在删除360的无效(ID值为0)书签...");
            BookmarksDAO bmkDAO = new BookmarksDAO360();
            int ret = bmkDAO.DeleteBookmarkItems(0);
            Logger.GetRoot().Info("删除了360的无效(ID值为0)书签.[" + ret + "]");
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error("删除360的无效(ID值为0)书签时发生错误.", ex);
         }
         //初始化E本收藏夹（360）
         try
         {
            Logger.GetRoot().Info("正在初始化360的E本收藏夹...");
            InitObnovikFavoritesIn360();
            Logger.GetRoot().Info("初始化360的E本收藏夹完成.");
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error("初始化360的E本收藏夹时发生错误，无法进行360同步.", ex);
            return;
         }
         try
         {
            String fileName = FileUtil.CombinePath(CommonDefine.GetDataPath(), "360se.bmk");
            //判断文件是否存在
            if (File.Exists(fileName))
            {
               File.Delete(fileName);
               Logger.GetRoot().Info("删除了最近上传的360书签更新文件：" + fileName);
            }
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error("删除最近上传的360书签更新文件时发生错误.", ex);
         }
      }
      /// <summary>
      /// 初始化360的E本收藏夹
      /// </summary>
      /// <returns></returns>
      public static void InitObnovikFavoritesIn360()
      {
         // The special folder is created only when the lookup returns null. Exceptions are not
         // caught here and reach the catch in InitSync360.
         BookmarksDAO bmkDAO = new BookmarksDAO360();
         BookmarkItem obnovikFavoritesItem = bmkDAO.GetObnovikFavorites();
         if (obnovikFavoritesItem == null)
         {
            //创建E本收藏夹
            bmkDAO.CreateObnovikFavorites();
         }
      }

      /// <summary>
      /// 初始化Chrome书签同步环境
      /// </summary>
      public static void InitSyncChrome()
      {
         //初始化E本收藏夹（Chrome）
         try
         {
            // Follows the same steps as InitSync360 without the ID-0 cleanup. It makes sure the
            // special folder exists, and if that throws it returns before chrome.bmk is deleted.
            Logger.GetRoot().Info("正在初始化Chrome的E本收藏夹...");
            //创建E本收藏夹
            BookmarksDAOChrome bmkDAO = new BookmarksDAOChrome();
            BookmarkItem obnovikFavoritesItem = bmkDAO.GetObnovikFavorites();
            if (obnovikFavoritesItem == null)
            {
               obnovikFavoritesItem = bmkDAO.CreateObnovikFavorites();
            }
            Logger.GetRoot().Info("初始化Chrome的E本收藏夹完成.");
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error("初始化Chrome的E本收藏夹时发生错误，无法进行Chrome同步.", ex);
            return;
         }
         try
         {
            String fileName = FileUtil.CombinePath(CommonDefine.GetDataPath(), "chrome.bmk");
            //判断文件是否存在
            if (File.Exists(fileName))
            {
               File.Delete(fileName);
               Logger.GetRoot().Info("删除了最近上传的Chrome书签更新文件：" + fileName);
            }
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error("删除最近上传的Chrome书签更新文件时发生错误.", ex);
         }
      }

      /// <summary>
      /// 初始化E本书签同步环境
      /// </summary>
      public static void InitSyncObnovik()
      {
         try
         {
            // Unlike the browser initialisers, this runs whatever the sync flags are. A failed
            // delete is logged and not rethrown.
            String fileName = FileUtil.CombinePath(CommonDefine.GetDataPath(), "obnovik.bmk");
            //判断文件是否存在
            if (File.Exists(fileName))
            {
               File.Delete(fileName);
               Logger.GetRoot().Info("删除了最近上传的E本收藏书签更新文件：" + fileName);
            }
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error("删除最近上传的E本收藏书签更新文件时发生错误.", ex);
         }
      }

      /// <summary>
      /// 第一次同步IE书签
      /// </summary>
      public static bool FirstSyncIEBookmark()
      {
         // Returns true when the data-folder ie.bmk does not exist. Otherwise it reads the current
         // IE bookmarks and passes them to SavePCBookmark, and returns false whatever
         // SavePCBookmark reports.
         bool isSeBackup = false;
         String obnovik2IE = Path.Combine(CommonDefine.GetDataPath(), "ie.bmk");
         //判断文件是否存在
         if (File.Exists(obnovik2IE))
         {
            // Both objects are built from the same file path, and only the second one has
            // ReadFromBrowser called on it.
            Bookmarks bmkObnovik2IE = new BookmarksIE(obnovik2IE);
            Bookmarks bmkPC2IE = new BookmarksIE(obnovik2IE);
            bmkPC2IE.ReadFromBrowser();
            //比较书签如果不相同则更新
            if (!bmkObnovik2IE.Items.Equals(bmkPC2IE))
            {
               // Arguments: the PC-folder ie.bmk is the update file, the temp-folder
               // ie.bmk.pc.temp is the scratch file, and the data-folder ie.bmk is the last-sync
               // copy.
               BookmarkSyncUtil.SavePCBookmark(
                  bmkPC2IE,
                  Path.Combine(CommonDefine.GetPCDataPath(), "ie.bmk"),
                  Path.Combine(CommonDefine.GetDataTempPath(), "ie.bmk.pc.temp"),
                  obnovik2IE);
            }
         }
         else
         {
            isSeBackup = true;
         }
         return isSeBackup;
      }

      /// <summary>
      /// Shortcut that lets the other overload create and read a new MindCloudProperty.
      /// </summary>
      public static bool CheckEnableSync4Obnovik()
      {
         return CheckEnableSync4Obnovik(null);
      }

      /// <summary>
      /// 检查Eben是否启用同步书签
      /// </summary>
      /// <returns></returns>
      public static bool CheckEnableSync4Obnovik(Common.MindCloud.MindCloudProperty pro)
      {
         // A property object passed in by the caller is reused, but Read is always called on it,
         // so its values are refreshed either way. The result is true only when EnableBookmark is
         // set after that read. A read failure returns false.
         Logger.GetRoot().Debug("正在检查E本端是否启用同步书签......");

         try
         {
            //检查书签是否启用同步
            if (pro == null)
            {
               pro = new Common.MindCloud.MindCloudProperty();
            }

            pro.Read();

            if (pro.EnableBookmark)
            {
               Logger.GetRoot().Debug("E本端启用了同步书签，可以进行书签同步.");
            }
            else
            {
               Logger.GetRoot().Info("E本端未启用同步书签，不进行书签同步.");
               return false;
            }
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error("检查E本端是否启用同步书签时发生错误，不能进行进行书签同步.", ex);
            return false;
         }
         return true;
      }

      /// <summary>
      /// Runs two independent stages, first the browser's bookmarks and then the Obnovik subset,
      /// and skips a stage whose CompareResult is Nothing. Each stage backs up first, and a failed
      /// backup returns false before any file is written. It then saves to the temp path, copies
      /// that file over lastSyncPath, backs it up, deletes syncPath and moves the temp file into
      /// its place. File.Delete ignores a missing file, and File.Move fails if the target exists,
      /// which is why the delete comes first. A false result leaves earlier steps done: a failure
      /// in the second stage keeps the first stage's files.
      /// </summary>
      public static bool SavePCBookmark(Bookmarks bookmarks, String syncPath, String tempSyncPath, String lastSyncPath)
      {
         //写入书签
         if (bookmarks.Items.CompareResult == EditType.Nothing)
         {
            Logger.GetRoot().Info("[" + bookmarks.Items.Source + "]书签没有改变，不需写入到更新文件中。");
         }
         else
         {
            Logger.GetRoot().Info("正在备份[" + bookmarks.Items.Source + "]浏览器书签......");
            try
            {
               bookmarks.Backup();
               Logger.GetRoot().Info("备份[" + bookmarks.Items.Source + "]浏览器书签成功。");
            }
            catch (Exception ex)
            {
               Logger.GetRoot().Error("备份[" + bookmarks.Items.Source + "]浏览器书签时发生错误.", ex);
               return false;
            }

            Logger.GetRoot().Info("正在把[" + bookmarks.Items.Source + "]浏览器书签写入到更新文件中......");
            try
            {
               //把新的书签保存在临时文件
               bookmarks.Save(tempSyncPath);
               //把临时文件的书签保存在当前浏览器的最后同步文件中
               System.IO.File.Copy(tempSyncPath, lastSyncPath, true);
               //备份文件到PC端
               BackupPCFile(tempSyncPath);
               //删除最近的同步的文件
               System.IO.File.Delete(syncPath);
               //把临时文件重命名
               System.IO.File.Move(tempSyncPath, syncPath);
               Logger.GetRoot().Info("把[" + bookmarks.Items.Source + "]浏览器书签写入到更新文件成功。");
            }
            catch (Exception ex)
            {
               Logger.GetRoot().Error("把[" + bookmarks.Items.Source + "]浏览器书签写入到更新文件时发生错误.", ex);
               return false;
            }
         }

         //写入Eben的收藏夹的书签
         if (bookmarks.ObnovikBookmarks == null || bookmarks.ObnovikBookmarks.Items.CompareResult == EditType.Nothing)
         {
            Logger.GetRoot().Info("Eben收藏夹书签没有改变，不需写入到更新文件中。");
         }
         else
         {
            Logger.GetRoot().Info("正在备份Eben收藏夹书签......");
            try
            {
               bookmarks.ObnovikBookmarks.Backup();
               Logger.GetRoot().Info("备份Eben收藏夹书签成功。");
            }
            catch (Exception ex)
            {
               Logger.GetRoot().Error("备份Eben收藏夹书签时发生错误.", ex);
               return false;
            }

            Logger.GetRoot().Info("正在同步其它浏览器的Eben收藏夹书签......");
            try
            {
               bookmarks.ObnovikBookmarks.WriteToBrowser();
               Logger.GetRoot().Info("同步其它浏览器的Eben收藏夹书签成功。");
            }
            catch (Exception ex)
            {
               Logger.GetRoot().Error("同步其它浏览器的Eben收藏夹书签时发生错误.", ex);
               return false;
            }

            Logger.GetRoot().Info("正在把[" + bookmarks.Items.Source + "]的Eben收藏夹书签写入到更新文件中......");
            try
            {
               //Eben收藏夹书签的最近同步文件名
               String syncPath1 = Path.Combine(CommonDefine.GetPCDataPath(), "obnovik.bmk");
               //Eben收藏夹书签最近的同步的文件名
               String lastSyncPath1 = Path.Combine(CommonDefine.GetDataPath(), "obnovik.bmk");
               //Eben收藏夹书签的临时文件名
               String tempSyncPath1 = Path.Combine(CommonDefine.GetDataTempPath(), "obnovik.bmk.pc.temp");

               //把新的书签保存在临时文件
               bookmarks.ObnovikBookmarks.Save(tempSyncPath1);
               //把临时文件的书签保存在当前浏览器的最后同步文件中
               System.IO.File.Copy(tempSyncPath1, lastSyncPath1, true);
               //备份文件到PC端
               BackupPCFile(tempSyncPath1);
               //删除最近的同步的文件
               System.IO.File.Delete(syncPath1);
               //把临时文件重命名
               System.IO.File.Move(tempSyncPath1, syncPath1);

               Logger.GetRoot().Info("把[" + bookmarks.Items.Source + "]的Eben收藏夹书签写入到更新文件成功。");
            }
            catch (Exception ex)
            {
               Logger.GetRoot().Error("把[" + bookmarks.Items.Source + "]的Eben收藏夹书签写入到更新文件时发生错误.", ex);
               return false;
            }
         }

         return true;
      }
      /// <summary>
      /// 获取IE的E本收藏夹
      /// </summary>
      /// <returns></returns>
      public static String GetObnovikFavoritesInIE()
      {
         //0、从程序配置文件中读取
         String obnovikFav = ProgramData.ReadObnovikFavoritesPathInIE();
         // Lookup order: the path stored in the program data file, or the default path if none is
         // stored, used only if it holds the marker file. Next, a search of Favorites for the
         // marker. Last, CreateObnovikFavoritesInIE with the default path. For example, if the
         // stored folder was renamed, its marker is found by the search and that path is returned,
         // but it is not written back here.
         if (obnovikFav == null || obnovikFav == "")
         {
            obnovikFav = CommonDefine.GetDefaultObnovikFavoritesInIE();
         }
         if (IsObnovikFavoritesInIE(obnovikFav))
         {
            return obnovikFav;
         }
         //1、从IE收藏夹路径中查找
         obnovikFav = FindObnovikFavoritesInIE();
         if (!String.IsNullOrEmpty(obnovikFav))
         {
            return obnovikFav;
         }
         //2、创建
         return CreateObnovikFavoritesInIE(CommonDefine.GetDefaultObnovikFavoritesInIE());
      }
      /// <summary>
      /// 创建IE的E本收藏夹
      /// </summary>
      /// <returns></returns>
      public static String CreateObnovikFavoritesInIE(String obnovikFav)
      {
         //判断目录是否存在
         if (Directory.Exists(obnovikFav))
         {
            // Three cases. An existing folder with the marker is returned as it is. An existing
            // folder without the marker triggers a search for a marked folder, which is recorded
            // and returned if found; otherwise FileUtil.GetNewName derives a new name and the
            // method recurses, and this repeats for as long as each new name is an existing
            // unmarked folder. A missing folder is also searched for first, and is created with
            // its marker only when the search finds nothing.
            if (!IsObnovikFavoritesInIE(obnovikFav))
            {
               //查找
               String findFav = FindObnovikFavoritesInIE();
               if (!String.IsNullOrEmpty(findFav))
               {
                  //把找到的路径写入到程序配置文件
                  ProgramData.WriteObnovikFavoritesPathInIE(findFav);
                  return findFav;
               }
               //创建新目录名称
               obnovikFav = FileUtil.GetNewName(obnovikFav);
               return CreateObnovikFavoritesInIE(obnovikFav);
            }
            return obnovikFav;
         }
         //查找
         String findFav2 = FindObnovikFavoritesInIE();
         if (!String.IsNullOrEmpty(findFav2))
         {
            //把找到的路径写入到程序配置文件
            ProgramData.WriteObnovikFavoritesPathInIE(findFav2);
            return findFav2;
         }

         //创建目录
         Directory.CreateDirectory(obnovikFav);
         //创建标志文件
         String flagFile = Path.Combine(obnovikFav, "obnovik.bmksync.favorites.path.flag.5453ojdfgu87345489`111..#$");
         // The writer is closed straight away, leaving the marker empty. IsObnovikFavoritesInIE
         // checks only that the file exists. The read-only, hidden and system attributes are
         // applied after the file is closed.
         TextWriter tw = File.CreateText(flagFile);
         tw.Close();
         tw.Dispose();
         File.SetAttributes(flagFile, FileAttributes.ReadOnly | FileAttributes.Hidden | FileAttributes.System);
         //将创建的ie的收藏夹写入到program.data
         ProgramData.WriteObnovikFavoritesPathInIE(obnovikFav);
         return obnovikFav;
      }

      /// <summary>
      /// 创建书签
      /// </summary>
      /// <param name="filename"></param>
      /// <returns></returns>
      public static Bookmarks CreateBookmarks(String filename)
      {
         // Picks the bookmark type from a case-insensitive substring of the file name, checked in
         // the order IE, 360, Chrome, Obnovik. A temp name such as "...\ie.bmk.pc.temp" also
         // matches IE. IndexOf must be above 0, so a bare "ie.bmk" with nothing before it gives 0
         // and ends in the unsupported-name exception. A match for a browser whose sync is off
         // throws instead of returning.
         if (filename.IndexOf("ie.bmk", StringComparison.OrdinalIgnoreCase) > 0)
         {
            if (!CommonDefine.IsSyncIE)
            {
               throw new Exception("不同步书签的浏览器：IE");
            }
            return new BookmarksIE(filename);
         }
         else if (filename.IndexOf("360se.bmk", StringComparison.OrdinalIgnoreCase) > 0)
         {
            if (!CommonDefine.IsSync360)
            {
               throw new Exception("不同步书签的浏览器：360");
            }
            return new Bookmarks360(filename);
         }
         else if (filename.IndexOf("chrome.bmk", StringComparison.OrdinalIgnoreCase) > 0)
         {
            if (!CommonDefine.IsSyncChrome)
            {
               throw new Exception("不同步书签的浏览器：Chrome");
            }
            return new BookmarksChrome(filename);
         }
         else if (filename.IndexOf("obnovik.bmk", StringComparison.OrdinalIgnoreCase) > 0)
         {
            return new BookmarksObnovik(filename);
         }
         else
         {
            throw new Exception("不支持的文件名。");
         }
      }


      public static void SetBookmarkParent(List<BookmarkItem> list, int parentID, String parentPath)
      {
         // Builds a temporary folder item with the given ID and path and calls GetChildrenFrom on
         // the list. The item itself is not returned, so any effect comes through what
         // GetChildrenFrom does with the list items.
         BookmarkItem bmk = new BookmarkItem();
         bmk.ID = parentID;
         bmk.Path = parentPath;
         bmk.IsFolder = true;
         bmk.GetChildrenFrom(list);
      }

      /// <summary>
      /// Fills Path for the items of one parent and recurses into folders. A folder gets
      /// CombinePath(parentPath, Name) and a link gets its parent's path. For example, folder A (ID
      /// 5, parent 0) gets CombinePath(parentPath, "A"), and a link with parent 5 then gets A's
      /// path. The recursive call scans from startIndex + 1, not from the folder's own position. A
      /// null list does nothing.
      /// </summary>
      public static void SetBookmarkPath(List<BookmarkItem> list, int startIndex, int parentID, String parentPath)
      {
         if (list == null)
         {
            return;
         }
         for (int i = startIndex; i < list.Count; i++)
         {
            BookmarkItem fav = list[i];
            if (fav.ParentID == parentID)
            {
               if (fav.IsFolder)
               {
                  fav.Path = Util.FileUtil.CombinePath(parentPath, fav.Name);
                  SetBookmarkPath(list, startIndex + 1, fav.ID, fav.Path);
               }
               else
               {
                  fav.Path = parentPath;
               }
            }
         }
      }
      /// <summary>
      /// 更新子书签的路径
      /// </summary>
      /// <param name="parent"></param>
      public static void UpdateChildrenBookmarkPath(BookmarkItem parent)
      {
         // Works depth first, recomputing each descendant's Path with GetPath. The parent's own
         // Path is not touched, so it must already be correct. Null or empty Children does
         // nothing.
         if (parent.Children != null && parent.Children.Count > 0)
         {
            foreach (BookmarkItem bmk in parent.Children)
            {
               bmk.Path = bmk.GetPath();
               if (bmk.IsFolder)
               {
                  UpdateChildrenBookmarkPath(bmk);
               }
            }
         }
      }
      /// <summary>
      /// Only items whose ParentID equals oldID are changed, so only direct children are moved.
      /// Their own IDs stay the same.
      /// </summary>
      public static void ReplaceBookmarkParentID(List<BookmarkItem> list, int oldID, int newID)
      {
         //替换书签的父ID
         foreach (BookmarkItem item in list)
         {
            if (item.ParentID == oldID)
            {
               item.ParentID = newID;
            }
         }
      }

      /// <summary>
      /// 设置书签的ID
      /// </summary>
      /// <param name="list"></param>
      public static void SetBookmarkID(List<BookmarkItem> list)
      {
         // Renumbers the items 1 to n in list order, overwriting the old IDs. ParentID values are
         // not changed, so parent links still hold the old numbers until they are remapped, for
         // example with ReplaceBookmarkParentID.
         if (list == null)
         {
            return;
         }
         int index = 1;
         foreach (BookmarkItem item in list)
         {
            item.ID = index;
            index++;
         }
      }
      /// <summary>
      /// 获取最大的ID值
      /// </summary>
      /// <returns></returns>
      public static int GetMaxBookmarkID()
      {
         // Takes the largest GetMaxID result over several stores. The Obnovik backup store is
         // always checked. The IE backup store is checked only when IE sync is on, and the live
         // and backup stores of 360 and Chrome only when those are on. The result starts at 0 and
         // so is never negative. For example, results of 12, 40 and 7 give 40.
         int maxChangeCount = 0;
         int maxTmp = 0;

         //eben收藏夹
         //IE收藏夹
         //360收藏夹
         //360收藏夹备份
         //Chrome收藏夹
         //Chrome收藏夹备份

         //eben收藏夹
         BookmarksDAO dao = new BookmarksBackupDAOObnovik();
         maxTmp = dao.GetMaxID();
         if (maxTmp > maxChangeCount)
         {
            maxChangeCount = maxTmp;
         }
         //bak文件的ChangeCount不仅仅是用于IE，还用于其他浏览器
         if (CommonDefine.IsSyncIE)
         {
            //IE收藏夹
            dao = new BookmarksBackupDAOIE();
            maxTmp = dao.GetMaxID();
            if (maxTmp > maxChangeCount)
            {
               maxChangeCount = maxTmp;
            }
         }
         if (CommonDefine.IsSync360)
         {
            //360收藏夹
            dao = new BookmarksDAO360();
            maxTmp = dao.GetMaxID();
            if (maxTmp > maxChangeCount)
            {
               maxChangeCount = maxTmp;
            }
            //360收藏夹备份
            dao = new BookmarksBackupDAO360();
            maxTmp = dao.GetMaxID();
            if (maxTmp > maxChangeCount)
            {
               maxChangeCount = maxTmp;
            }
         }
         if (CommonDefine.IsSyncChrome)
         {
            //Chrome收藏夹
            BookmarksDAOChrome chromeDao = new BookmarksDAOChrome();
            maxTmp = chromeDao.GetMaxID();
            if (maxTmp > maxChangeCount)
            {
               maxChangeCount = maxTmp;
            }
            //Chrome收藏夹备份
            dao = new BookmarksBackupDAOChrome();
            maxTmp = dao.GetMaxID();
            if (maxTmp > maxChangeCount)
            {
               maxChangeCount = maxTmp;
            }
         }

         return maxChangeCount;
      }
      /// <summary>
      /// 获取E本收藏夹名
      /// </summary>
      /// <param name="path"></param>
      /// <returns></returns>
      public static String GetObnovikFolderName(String path)
      {
         // Returns the first path segment, keeping a leading separator. For example,
         // "/Obnovik/a/b" gives "/Obnovik". Null or empty input gives "".
         String ret = "";
         if (!String.IsNullOrEmpty(path))
         {
            String f = path.Substring(0, 1);
            if (f == "/" || f == "\\")
            {
               ret += f;
            }
            for (int i = 1; i < path.Length; i++)
            {
               if (path[i] == '/' || path[i] == '\\')
               {
                  break;
               }
               ret += path[i];
            }
         }
         return ret;
      }
      /// <summary>
      /// 更新书签名为空的情况
      /// </summary>
      /// <param name="item"></param>
      public static void UpdateBookmarkEmptyName(BookmarkItem item)
      {
         // An empty name becomes the default text. Then, while a sibling of the same kind has the
         // same name, GetNewName is applied again, each time to the previous result. Without a
         // Parent, ExistNameInSiblings returns false and no rename happens.
         if (String.IsNullOrEmpty(item.Name))
         {
            item.Name = "收藏";
         }
         if (ExistNameInSiblings(item))
         {
            item.Name = FileUtil.GetNewName(item.Name);
            UpdateBookmarkEmptyName(item);
         }
      }

      /// <summary>
      /// 重命名路径，由于收藏夹中不能存在重复名的文件夹，则循环重命名直到没有重复名为止
      /// </summary>
      /// <param name="item"></param>
      public static void RenamePath(BookmarkItem item)
      {
         // OriginalName is set only on the first call, so repeated renames keep the first name.
         // The item is always renamed at least once, even with no clash. Once a free name is
         // found, its Path and the paths of all its descendants are recomputed.
         if (item.OriginalName == null)
         {
            item.OriginalName = item.Name;
         }
         item.Name = FileUtil.GetNewName(item.Name);
         if (ExistNameInSiblings(item))
         {
            RenamePath(item);
         }
         else
         {
            item.Path = item.GetPath();
            UpdateChildrenBookmarkPath(item);
         }
      }
      /// <summary>
      /// 重命名路径，由于收藏夹中不能存在重复名的文件夹，则循环重命名直到没有重复名为止
      /// </summary>
      /// <param name="id"></param>
      /// <param name="list"></param>
      /// <returns></returns>
      public static String RenamePath(int id, List<BookmarkItem> list)
      {
         // Uses the first item whose ID matches. It returns null when there is no such item or its
         // Path is null, and otherwise renames using that item's ParentID and Path.
         int parentID = 0;
         String path = null;
         foreach (BookmarkItem item in list)
         {
            if (item.ID == id)
            {
               parentID = item.ParentID;
               path = item.Path;
               break;
            }
         }
         if (path == null)
         {
            return null;
         }
         return RenamePath(parentID, path, list);
      }
      /// <summary>
      /// 重命名路径，由于收藏夹中不能存在重复名的文件夹，则循环重命名直到没有重复名为止
      /// </summary>
      /// <param name="parentID"></param>
      /// <param name="oldPath"></param>
      /// <param name="list"></param>
      /// <returns></returns>
      public static String RenamePath(int parentID, String oldPath, List<BookmarkItem> list)
      {
         // Strips one trailing separator and applies GetNewName to the whole path. If a
         // non-deleted item with the same ParentID already has that path under
         // FileUtil.ComparePath, it recurses on the new name. For example, "/A/" becomes "/A",
         // then GetNewName("/A") is tried against its siblings.
         String f = oldPath.Substring(oldPath.Length - 1);
         if (f == "/" || f == "\\")
         {
            oldPath = oldPath.Substring(0, oldPath.Length - 1);
         }
         String newName = FileUtil.GetNewName(oldPath);
         foreach (BookmarkItem item in list)
         {
            if (parentID == item.ParentID && item.EditType != EditType.Delete && FileUtil.ComparePath(newName, item.Path))
            {
               return RenamePath(parentID, newName, list);
            }
         }
         return newName;
      }

      /// <summary>
      /// 把项目转换为原始名
      /// </summary>
      /// <param name="list"></param>
      /// <returns></returns>
      public static List<BookmarkItem> UpdateOriginalName(List<BookmarkItem> list)
      {
         // For each non-deleted folder that has an OriginalName, the trailing Name in Path is
         // replaced by OriginalName followed by "/". For example, Path "/Fav/B(1)/" with Name
         // "B(1)" gives index 10 - 4 = 6, then 5 after the trailing "/", so the result is "/Fav/"
         // + "B" + "/" = "/Fav/B/". Descendants are then rebuilt, and Doing marks the folder so
         // that the helper skips it. The returned list holds the folders rewritten to their
         // original names.
         List<BookmarkItem> retList = new List<BookmarkItem>();
         foreach (BookmarkItem item in list)
         {
            if (item.EditType == EditType.Delete || !item.IsFolder || String.IsNullOrEmpty(item.OriginalName))
            {
               continue;
            }
            retList.Add(item);
            String path = item.Path;
            int index = item.Path.Length - item.Name.Length;
            String f = item.Path.Substring(item.Path.Length - 1);
            if (f == "/" || f == "\\")
            {
               index--;
            }
            item.Path = item.Path.Substring(0, index) + item.OriginalName + "/";
            Logger.GetRoot().Info("把路径转换为原始路径: " + path + " -> " + item.Path);
            item.Doing = true;
            retList.AddRange(UpdateOriginalName(item.ID, item.OriginalName, item.Path, list));
            item.Doing = false;
         }
         return retList;
      }
      private static List<BookmarkItem> UpdateOriginalName(int parentID, String parentName, String parentPath, List<BookmarkItem> list)
      {
         List<BookmarkItem> retList = new List<BookmarkItem>();
         foreach (BookmarkItem item in list)
         {
            if (item.EditType == EditType.Delete)
            {
               continue;
            }

            // Handles direct children of parentID that are not deleted and not already being
            // processed. A folder with an OriginalName takes that name, is added to the result and
            // is descended into. A folder without one keeps its Name and is not descended into. A
            // link takes the parent's new path. Every handled child also gets ParentName set.
            if (parentID != item.ID && parentID == item.ParentID && !item.Doing)
            {
               String oldpath = item.Path;

               if (item.IsFolder)
               {
                  if (!String.IsNullOrEmpty(item.OriginalName))
                  {
                     retList.Add(item);
                     item.Path = FileUtil.CombinePath(parentPath, item.OriginalName) + "/";
                     item.Doing = true;
                     retList.AddRange(UpdateOriginalName(item.ID, item.OriginalName, item.Path, list));
                     item.Doing = false;
                  }
                  else
                  {
                     item.Path = FileUtil.CombinePath(parentPath, item.Name) + "/";
                  }
               }
               else
               {
                  item.Path = parentPath;
               }

               item.ParentName = parentName;

               Logger.GetRoot().Info("把路径转换为原始路径: " + oldpath + " -> " + item.Path);
            }
         }
         return retList;
      }

      /// <summary>
      /// 备份E本书签文件
      /// </summary>
      /// <param name="filePath"></param>
      public static void BackupObnovikFile(String filePath)
      {
         // Does nothing when backup is off. Otherwise it copies the file into the Obnovik backup
         // folder under its own name followed by "." and a 17-digit yyyyMMddHHmmssfff stamp, so
         // copies made in different milliseconds do not collide. Failures are logged and not
         // rethrown.
         if (!CommonDefine.IsSyncBackup)
         {
            return;
         }
         try
         {
            String backFileName = Path.Combine(CommonDefine.GetBackupObnovikPath()
               , (new FileInfo(filePath)).Name + "." + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            System.IO.File.Copy(filePath, backFileName, true);
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error("备份E本书签文件失败：" + filePath, ex);
         }
      }
      /// <summary>
      /// 备份PC书签文件
      /// </summary>
      /// <param name="filePath"></param>
      public static void BackupPCFile(String filePath)
      {
         // Same as BackupObnovikFile, but into the PC backup folder. SavePCBookmark passes its
         // temp path, so these backups are named after the temp file, such as "ie.bmk.pc.temp."
         // followed by the stamp.
         if (!CommonDefine.IsSyncBackup)
         {
            return;
         }
         try
         {
            String backFileName = Path.Combine(CommonDefine.GetBackupPCPath()
               , (new FileInfo(filePath)).Name + "." + DateTime.Now.ToString("yyyyMMddHHmmssfff"));
            System.IO.File.Copy(filePath, backFileName, true);
         }
         catch (Exception ex)
         {
            Logger.GetRoot().Error("备份PC书签文件失败：" + filePath, ex);
         }
      }
      /// <summary>
      /// 获取各书签项的全名
      /// </summary>
      /// <param name="item"></param>
      /// <param name="list"></param>
      /// <param name="isUpdateObnovik"></param>
      /// <returns></returns>
      public static String GetFullBookmarkPath(String rootFav, String obnovikFav, BookmarkItem item, List<BookmarkItem> items, bool isUpdateObnovik, System.Collections.Hashtable newPathList)
      {
         // Joins rootFav and the item's Path. If the result equals obnovikFav and the Obnovik
         // folder is not being updated, the item is redirected to a renamed path. The rename is
         // cached in newPathList under the folder's ID, or under the parent ID for a link, so
         // later items of the same folder reuse it instead of renaming again. The first folder hit
         // renames its own path and records OriginalName. A later hit copies this item's Name into
         // the cached item's OriginalName. A link's rename goes through RenamePath(id, list) on
         // its parent's ID.
         String fullPath = FileUtil.CombinePath(rootFav, item.Path);
         if (!isUpdateObnovik && FileUtil.ComparePath(fullPath, obnovikFav))
         {
            //如果是E本收藏夹，并且不是更新E本收藏夹则需要重命名E本收藏夹
            int id = 0;
            String path = null;
            if (item.IsFolder)
            {
               id = item.ID;
               BookmarkItem p = newPathList[id] as BookmarkItem;
               if (p != null)
               {
                  path = p.Path;
                  p.OriginalName = item.Name;
               }
               else
               {
                  path = BookmarkSyncUtil.RenamePath(item.ParentID, item.Path, items);
                  item.Path = path;
                  newPathList.Add(id, item);
                  item.OriginalName = item.Name;
               }
            }
            else
            {
               id = item.ParentID;
               BookmarkItem p = newPathList[id] as BookmarkItem;
               if (p != null)
               {
                  path = p.Path;
               }
               else
               {
                  path = BookmarkSyncUtil.RenamePath(item.ParentID, items);
                  item.Path = path;
                  newPathList.Add(id, item);
               }
            }
            fullPath = FileUtil.CombinePath(rootFav, path);
         }
         return fullPath;
      }
      /// <summary>
      /// 名称是否与兄弟节点重复
      /// </summary>
      /// <param name="item"></param>
      /// <returns></returns>
      public static bool ExistNameInSiblings(BookmarkItem item)
      {
         // Compares only siblings of the same kind, folder or link, with an exactly equal Name,
         // skipping any sibling whose ID equals the item's ID. An item with no Parent or no
         // Children always gives false.
         if (item.Parent != null && item.Parent.Children != null && item.Parent.Children.Count > 0)
         {
            foreach (BookmarkItem tmp in item.Parent.Children)
            {
               if (item.ID != tmp.ID && tmp.IsFolder == item.IsFolder && tmp.Name == item.Name)
               {
                  return true;
               }
            }
         }
         return false;
      }

      /// <summary>
      /// 取得路径下名称相同的书签的索引
      /// </summary>
      /// <param name="source"></param>
      /// <param name="path"></param>
      /// <param name="name"></param>
      /// <param name="isFolder"></param>
      /// <returns></returns>
      public static int GetBookmarkIndex(List<BookmarkItem> source, String path, String name, bool isFolder)
      {
         // Returns the position of the first match in source, or -1 when nothing matches or source
         // is null.
         int index;
         GetBookmark(source, path, name, isFolder, out index);
         return index;
      }
      /// <summary>
      /// 取得路径下名称相同的书签
      /// </summary>
      /// <param name="source"></param>
      /// <param name="path"></param>
      /// <param name="name"></param>
      /// <param name="isFolder"></param>
      /// <returns></returns>
      public static BookmarkItem GetBookmark(List<BookmarkItem> source, String path, String name, bool isFolder)
      {
         int index;
         return GetBookmark(source, path, name, isFolder, out index);
      }
      /// <summary>
      /// 取得路径下名称相同的书签
      /// </summary>
      /// <param name="source"></param>
      /// <param name="path"></param>
      /// <param name="name"></param>
      /// <param name="isFolder"></param>
      /// <returns></returns>
      public static BookmarkItem GetBookmark(List<BookmarkItem> source, String path, String name, bool isFolder, out int index)
      {
         // index counts every item visited, so on a match it is that item's position in source. It
         // is set back to -1 when nothing matches. Paths are compared with FileUtil.ComparePath,
         // and names with an exact ==.
         index = -1;
         if (source != null)
         {
            foreach (BookmarkItem item in source)
            {
               index++;
               if (FileUtil.ComparePath(item.Path, path) && item.Name == name && item.IsFolder == isFolder)
               {
                  return item;
               }
            }
         }
         index = -1;
         return null;
      }
      /// <summary>
      /// 取得名称相同的书签
      /// </summary>
      /// <param name="source"></param>
      /// <param name="name"></param>
      /// <param name="isFolder"></param>
      /// <returns></returns>
      public static BookmarkItem GetBookmarkByName(List<BookmarkItem> source, String name, bool isFolder)
      {
         // Returns the first item with the same Name and kind anywhere in the list, whatever its
         // path. It returns null for a null list or when nothing matches.
         if (source != null)
         {
            foreach (BookmarkItem item in source)
            {
               if (item.Name == name && item.IsFolder == isFolder)
               {
                  return item;
               }
            }
         }
         return null;
      }
   }
}
