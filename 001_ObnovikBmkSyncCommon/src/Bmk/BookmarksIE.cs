/*
 * Syncs bookmarks with the Internet Explorer favorites on disk, where each folder is a directory
 * and each bookmark a .url file. ReadFromBrowser walks the paths from FileUtil.GetIEBookmarks and
 * sorts them into Items or, for paths under the dedicated favorites directory, ObnovikBookmarks.
 * It then assigns IDs and parents to both lists and compares them with the backup. WriteToBrowser
 * applies New, Update and Delete edits directly to the file system, using GetFullBookmarkPath to
 * redirect items whose path clashes with the dedicated directory, and then passes the renamed
 * items to UpdateBackupBookmarkPath.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    public class BookmarksIE : Bookmarks
    {
        /// <summary>
        /// Built lazily by the BookmarksBackupDAO property; setting it to null makes the next get
        /// build a new BookmarksBackupDAOIE.
        /// </summary>
        private BookmarksBackupDAO _BookmarksBackupDAO = null;

        /// <summary>
        /// IE浏览器中的收藏源
        /// </summary>
        public BookmarksIE()
            : base()
        {
            this.LastBookmarkFileName = "ie.bmk";
            Items.Source = "ie";
        }

        /// <summary>
        /// IE浏览器中的收藏源
        /// </summary>
        /// <param name="filename">书签文件名</param>
        public BookmarksIE(String filename)
            : base(filename)
        {
            // FixBookmarks runs on the list loaded by the base constructor; Items.Source is not
            // set here.
            this.FixBookmarks();
            this.LastBookmarkFileName = "ie.bmk";
        }

        /// <summary>
        /// 备份书签DAO
        /// </summary>
        public override BookmarksBackupDAO BookmarksBackupDAO
        {
            get
            {
                if (this._BookmarksBackupDAO == null)
                {
                    this._BookmarksBackupDAO = new BookmarksBackupDAOIE();
                }
                return this._BookmarksBackupDAO;
            }
            set { this._BookmarksBackupDAO = value; }
        }

        /// <summary>
        /// 是否能被同步程序同步
        /// </summary>
        public override bool EnableSync
        {
            get
            {
                return CommonDefine.EnableSyncIE4Virus;
            }
        }

        /// <summary>
        /// 从浏览器中读取收藏信息
        /// </summary>
        public override void ReadFromBrowser()
        {
            this.HeadInfo.Revision = ProgramData.GetNewIEBmkRevision();
            Items.Source = "ie";
            // ObnovikBookmarks must exist before the scan adds dedicated entries to it.
            InitObnovikBookmarks();

            var folderList = FileUtil.GetIEBookmarks();
            // The favorites root is stripped from regular entries to give paths relative to it.
            String favouritesPath = Environment.GetFolderPath(Environment.SpecialFolder.Favorites);
            String ObnovikFavInIE = BookmarkSyncUtil.GetObnovikFavoritesInIE();
            // The dedicated directory path is made to end in exactly one backslash: a trailing '/'
            // is swapped for one and a path with no separator gets one appended, e.g. 'C:\Fav\X/'
            // becomes 'C:\Fav\X\'. With the trailing backslash, the IndexOf prefix tests below
            // match only entries inside that directory, not a sibling such as 'C:\Fav\X2'.
            String c = ObnovikFavInIE.Substring(ObnovikFavInIE.Length - 1);
            if (c == "/")
            {
                ObnovikFavInIE = ObnovikFavInIE.Substring(0, ObnovikFavInIE.Length - 1) + "\\";
            }
            else if (c != "\\")
            {
                ObnovikFavInIE += "\\";
            }
            foreach (String fullPath in folderList)
            {
                BookmarkItem bmkItem = new BookmarkItem();
                try
                {
                    if (Directory.Exists(fullPath))
                    {
                        // 文件夹
                        if (BookmarkSyncUtil.IsObnovikFavoritesInIE(fullPath)) // 专用收藏夹本身
                        {
                            // The dedicated directory itself gets 2 and is added to neither list,
                            // since only the 0 and 1 branches below add entries.
                            bmkItem.IsObnovikFav = 2;
                        }
                        else
                        {
                            bmkItem.IsObnovikFav = (fullPath.IndexOf(ObnovikFavInIE) == 0) ? 1 : 0;
                        }
                        bmkItem.IsFolder = true;
                        DirectoryInfo dir = new DirectoryInfo(fullPath);
                        bmkItem.Name = dir.Name;
                        bmkItem.ParentName = dir.Parent.Name;
                        bmkItem.UpdateTime = dir.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
                        bmkItem.CreateTime = dir.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                        if (bmkItem.IsObnovikFav == 0)
                        {
                            // Path is the directory relative to the favorites root with forward
                            // slashes, e.g. root + '\Work\Tools' gives '/Work/Tools'.
                            bmkItem.Path = dir.FullName.Replace(favouritesPath, "").Replace("\\", "/");
                            Items.List.Add(bmkItem);
                        }
                        else if (bmkItem.IsObnovikFav == 1)
                        {
                            if (dir.FullName + "\\" != ObnovikFavInIE)
                            {
                                // Stripping the prefix that includes its trailing backslash gives
                                // a path with no leading slash, e.g. 'C:\Fav\X\Sub' gives 'Sub'.
                                bmkItem.Path = dir.FullName.Replace(ObnovikFavInIE, "").Replace("\\", "/");
                            }
                            ObnovikBookmarks.Items.List.Add(bmkItem);
                        }
                    }
                    else if (File.Exists(fullPath))
                    {
                        // 书签
                        bmkItem.IsObnovikFav = (fullPath.IndexOf(ObnovikFavInIE) == 0) ? 1 : 0;
                        bmkItem.IsFolder = false;
                        FileInfo file = new FileInfo(fullPath);
                        // The extension is cut from the display name, e.g. 'News.url' gives
                        // 'News'.
                        if (file.Extension != null && file.Extension != "")
                        {
                            bmkItem.Name = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
                        }
                        else
                        {
                            bmkItem.Name = file.Name;
                        }
                        bmkItem.ParentName = file.Directory.Name;
                        bmkItem.UpdateTime = file.LastWriteTime.ToString("yyyy-MM-dd HH:mm:ss");
                        bmkItem.CreateTime = file.CreationTime.ToString("yyyy-MM-dd HH:mm:ss");
                        // Url and icon are read from the shortcut file itself.
                        BookmarkHelper item = new BookmarkHelper(fullPath);
                        bmkItem.Url = item.ReadUrl();
                        bmkItem.Icon = item.ReadIconFile();
                        if (bmkItem.IsObnovikFav == 0)
                        {
                            bmkItem.Path = file.Directory.FullName.Replace(favouritesPath, "").Replace("\\", "/");
                            Items.List.Add(bmkItem);
                        }
                        else
                        {
                            // A bookmark lying directly in the dedicated directory gets no Path
                            // here.
                            if (file.Directory.FullName + "\\" != ObnovikFavInIE)
                            {
                                bmkItem.Path = file.Directory.FullName.Replace(ObnovikFavInIE, "").Replace("\\", "/");
                            }
                            ObnovikBookmarks.Items.List.Add(bmkItem);
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failing entry is logged and skipped, so the rest of the scan continues.
                    Logger.GetRoot().Error("从IE浏览器中读取失败的书签信息：" + fullPath, e);
                }
            }

            // 设置ID
            this.SetBookmarkID();
            // IDs are assigned to both lists before parents are set, because the parent step links
            // items by ID.
            this.ObnovikBookmarks.SetBookmarkID();
            // 设置父ID
            this.SetBookmarkParent();
            this.ObnovikBookmarks.SetBookmarkParent();

            // 比较备份
            this.CompareBackup();
        }

        public override void WriteToBrowser()
        {
            if (!CommonDefine.IsSyncIE)
            {
                return;
            }

            // Renamed items keyed by folder ID (or by ParentID for bookmarks) and shared across
            // all items, so every item under a clashing folder reuses the same new path.
            Hashtable newPathList = new Hashtable();
            for (int i = Items.List.Count - 1; i >= 0; i--)
            {
                BookmarkItem item = Items.List[i];

                String newIEFullPath = GetFullBookmarkPath(item, newPathList);
                String fullname = null;

                switch (item.EditType)
                {
                    case EditType.New:
                    case EditType.Update:
                        try
                        {
                            // For a folder, the item's own directory is created; for a bookmark,
                            // Path is its containing directory, which is created before the .url
                            // file is written.
                            if (!Directory.Exists(newIEFullPath))
                            {
                                Directory.CreateDirectory(newIEFullPath);
                                Logger.GetRoot().Info("新增了IE目录[" + newIEFullPath + "].");
                            }
                            if (!item.IsFolder)
                            {
                                fullname = FileUtil.CombinePath(newIEFullPath, item.Name) + ".url";
                                // An existing shortcut with the same Url ends the case without
                                // writing; otherwise the old file is deleted and recreated.
                                if (File.Exists(fullname))
                                {
                                    BookmarkHelper bmkhlpr = new BookmarkHelper(fullname);
                                    if (item.Url.Equals(bmkhlpr.ReadUrl()))
                                    {
                                        break;
                                    }
                                    File.Delete(fullname);
                                }
                                if (FileUtil.CreateUrlShortcut(item.Url, fullname, item.Icon))
                                {
                                    Logger.GetRoot().Info("更新了IE书签[" + fullname + "].");
                                }
                                else
                                {
                                    Logger.GetRoot().Info("无法更新IE书签[" + fullname + "].");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            if (!item.IsFolder)
                            {
                                Logger.GetRoot().Error("更新IE书签出错：" + FileUtil.CombinePath(newIEFullPath, item.Name), e);
                            }
                            else
                            {
                                Logger.GetRoot().Error("更新IE目录出错：" + newIEFullPath, e);
                            }
                        }
                        break;
                    case EditType.Delete:
                        // A Delete does nothing when the directory is already gone; for a bookmark
                        // only its .url file is deleted.
                        if (Directory.Exists(newIEFullPath))
                        {
                            if (!item.IsFolder)
                            {
                                fullname = FileUtil.CombinePath(newIEFullPath, item.Name) + ".url";
                                try
                                {
                                    File.Delete(fullname);
                                    Logger.GetRoot().Info("删除了IE书签[" + fullname + "].");
                                }
                                catch (Exception e)
                                {
                                    Logger.GetRoot().Error("无法删除IE书签：" + fullname, e);
                                }
                            }
                            else
                            {
                                // Folder deletion is recursive and tried at most twice: the first
                                // failure (e_index 1) logs a retry, the second (e_index 2) logs an
                                // error and gives up.
                                int e_index = 0;
                                while (true)
                                {
                                    try
                                    {
                                        Directory.Delete(newIEFullPath, true);
                                        Logger.GetRoot().Info("删除了IE目录[" + newIEFullPath + "].");
                                        break;
                                    }
                                    catch (Exception e)
                                    {
                                        e_index++;
                                        if (e_index <= 1)
                                        {
                                            Logger.GetRoot().Info("重试[" + e_index + "]删除IE目录[" + newIEFullPath + "].");
                                            continue;
                                        }
                                        Logger.GetRoot().Error("无法删除IE目录：" + newIEFullPath, e);
                                        break;
                                    }
                                }
                            }
                        }
                        break;
                    default:
                        // No Action
                        break;
                }
            }
            this.UpdateBackupBookmarkPath(newPathList);
        }

        /// <summary>
        /// Returns the absolute directory for an item, IERootFavoriesPath joined with item.Path,
        /// and redirects it when it equals the dedicated directory.
        /// </summary>
        private String GetFullBookmarkPath(BookmarkItem item, Hashtable newPathList)
        {
            String fullPath = FileUtil.CombinePath(IERootFavoriesPath, item.Path);
            // 避免与现有Efav冲突
            if (Items.Source != "obnovik" && FileUtil.ComparePath(fullPath, IEObnovikFavoriesPath)
            )
            {
                int parentID = 0;
                String newPath = null;
                if (item.IsFolder)
                {
                    // A folder is keyed by its own ID. On the first lookup RenamePath gives a new
                    // path, which is stored on the item and recorded along with its OriginalName;
                    // later lookups under that key reuse the stored path, and Add is only reached
                    // when the key is missing.
                    parentID = item.ID;
                    BookmarkItem newPathItem = newPathList[parentID] as BookmarkItem;
                    if (newPathItem != null)
                    {
                        newPath = newPathItem.Path;
                        if (newPathItem.OriginalName == null)
                        {
                            newPathItem.OriginalName = item.Name;
                        }
                    }
                    else
                    {
                        newPath = BookmarkSyncUtil.RenamePath(item.ParentID, item.Path, Items.List);
                        item.Path = newPath;
                        newPathList.Add(parentID, item);
                        if (item.OriginalName == null)
                        {
                            item.OriginalName = item.Name;
                        }
                    }
                }
                else
                {
                    // A bookmark is keyed by its ParentID, so all bookmarks in the clashing folder
                    // share one renamed path.
                    parentID = item.ParentID;
                    BookmarkItem newPathItem = newPathList[parentID] as BookmarkItem;
                    if (newPathItem != null)
                    {
                        newPath = newPathItem.Path;
                    }
                    else
                    {
                        newPath = BookmarkSyncUtil.RenamePath(item.ParentID, Items.List);
                        item.Path = newPath;
                        newPathList.Add(parentID, item);
                    }
                }
                // The full path is rebuilt from the renamed relative path.
                fullPath = FileUtil.CombinePath(IERootFavoriesPath, newPath);
            }
            return fullPath;
        }
    }
}
