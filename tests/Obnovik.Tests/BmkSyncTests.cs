/*
 * Checks bookmark sync from end to end. WithBrowsers builds a signed-in environment with a Chrome
 * bookmark JSON file and a 360 SQLite table, then runs InitSync the way the daemon does. The
 * PC-side syncs read a browser and write an outbox .bmk to the PC data folder, keep a copy in the
 * data folder as the last upload, and save a backup. ObnovikBookmarkSync reads inbox .bmk files
 * from ObnovikDataPath, applies them to the browsers, and moves them to backup. ChromeNames,
 * Titles360 and BmkNames read the results back. Later tests start the daemon as a process and
 * check its log, then check .bmk round trips, change detection against the backup, and name
 * fixing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using Newtonsoft.Json.Linq;
using Obnovik.BmkSync.Common.Bmk;
using Obnovik.BmkSync.Common.MindCloud;
using Obnovik.BmkSync.Util;
using Xunit;

namespace Obnovik.Tests
{
    /// <summary>
    /// 001 BmkDaemon的同步：Chrome/360与云端双向、E本收藏夹、360版本变更的恢复、Chrome插件的端口、
    /// 360se6插件安装、备份清理，以及它们所依赖的规则
    /// </summary>
    [Collection("DataRoot")]
    public class BmkSyncTests
    {
        /// <summary>
        /// This is the url that the special folder row carries in the 360 table, as the tests
        /// assert.
        /// </summary>
        private const string MARKER = "obnovik.bmksync.favorites.path.flag.5453ojdfgu87345489`111..#$";

        private static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "obnovik-bmks-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// ApplicationData/LocalApplicationData (Mono: XDG_CONFIG_HOME/XDG_DATA_HOME) in a scratch folder, signed in,
        /// a Chrome with these bar children and a 360 DB with these rows, then InitSync as the daemon does
        /// </summary>
        private static void WithBrowsers(string chromeBar, string[] rows360, Action action)
        {
            string root = NewTempDir();
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            try
            {
                string property = CommonDefine.GetMindCloudPropertyFile();
                Directory.CreateDirectory(Path.GetDirectoryName(property));
                // Besides the user, ebookmark=1 and ebmkdata=1 are set, and the tests that use the
                // special folder need them.
                File.WriteAllText(property, "[LoginOn]\r\nuser=alice\r\n[Sources]\r\nebookmark=1\r\nebmkdata=1\r\n");
                Directory.CreateDirectory(Path.GetDirectoryName(CommonDefine.GetChromeProgramFilePath()));
                File.WriteAllText(CommonDefine.GetChromeProgramFilePath(), "");
                Directory.CreateDirectory(CommonDefine.GetChromeBookmarkPath());
                File.WriteAllText(CommonDefine.GetChromeBookmarkFilePath(), ChromeJson(chromeBar));
                Directory.CreateDirectory(CommonDefine.GetDBPath360());
                Db360(rows360);
                CommonDefine.IsSyncIE = CommonDefine.IsSync360 = CommonDefine.IsSyncChrome = true;
                // CheckIEWaitTime is static and is left at 0 after the test.
                CommonDefine.CheckIEWaitTime = 0;
                // InitSync runs after the browser files exist, so Chrome and 360 stay on and the
                // special folder is added to both.
                BookmarkSyncUtil.InitSync();
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            }
        }

        private static string ChromeJson(string barChildren)
        {
            // The bar has id 1 and the given children. The "other" root (id 90) always holds Docs,
            // so every Chrome export also lists 其他书签 and Docs.
            return "{\"checksum\":\"0\",\"version\":1,\"roots\":{\"bookmark_bar\":{\"id\":\"1\",\"name\":\"书签栏\",\"type\":\"folder\",\"children\":[" + barChildren + "]},"
                + "\"other\":{\"id\":\"90\",\"name\":\"其他书签\",\"type\":\"folder\",\"children\":[{\"id\":\"91\",\"name\":\"Docs\",\"type\":\"url\",\"url\":\"http://docs/\"}]}}}";
        }

        private static string Link(int id, string name)
        {
            return "{\"id\":\"" + id + "\",\"name\":\"" + name + "\",\"type\":\"url\",\"url\":\"http://" + name.ToLower() + "/\"}";
        }

        private static string Folder(int id, string name, params string[] children)
        {
            return "{\"id\":\"" + id + "\",\"name\":\"" + name + "\",\"type\":\"folder\",\"children\":[" + string.Join(",", children) + "]}";
        }

        /// <summary>
        /// 360的数据库：每行"id, parent_id, is_folder, title, url"，位置为id
        /// </summary>
        private static DBAccessor Db360(params string[] rows)
        {
            DBAccessor db = new DBAccessor("Data Source=" + CommonDefine.GetDBFile360());
            db.Execute("create table if not exists tb_fav(id INTEGER, parent_id INTEGER, is_folder INTEGER, title TEXT, url TEXT, pos INTEGER, create_time INTEGER, last_modify_time INTEGER, is_best INTEGER, reserved INTEGER)");
            foreach (string row in rows)
            {
                db.Execute("insert into tb_fav values(" + row + ", " + row.Split(',')[0] + ", 133000000000000000, null, 0, 0)");
            }
            return db;
        }

        private static List<string> Titles360(string where)
        {
            // The where text is inserted as it stands. Ordering by id makes the list follow the
            // row ids.
            return new DBAccessor("Data Source=" + CommonDefine.GetDBFile360()).Query<string>("select title from tb_fav " + where + " order by id", new TitleReader());
        }

        private class TitleReader : DBResultSetProcessor
        {
            public object ProcessRow(System.Data.DataRow row)
            {
                return row["title"].ToString();
            }
        }

        /// <summary>
        /// Chrome的书签：文件夹之下的所有名称（深度优先）
        /// </summary>
        private static List<string> ChromeNames(string folder)
        {
            JObject json = JObject.Parse(File.ReadAllText(CommonDefine.GetChromeBookmarkFilePath()));
            // The search starts at the bar itself, so ChromeNames("书签栏") works, and it takes the
            // first object with that name.
            JObject start = ((JObject)json["roots"]["bookmark_bar"]).DescendantsAndSelf().OfType<JObject>().First(o => (string)o["name"] == folder);
            // Each child and its whole subtree are flattened depth-first, so a folder's name comes
            // right before the names of its contents.
            return start["children"].SelectMany(c => ((JContainer)c).DescendantsAndSelf().OfType<JObject>()).Select(o => (string)o["name"]).ToList();
        }

        private static List<string> BmkNames(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // Names are returned in document order, with folders and links mixed.
            return doc.SelectNodes("//BookmarkItem/@name").Cast<XmlNode>().Select(n => n.Value).ToList();
        }

        /// <summary>
        /// 云端的书签文件：最近上传的文件改变版本，再追加、改名、删除
        /// </summary>
        private static void ToInbox(string lastUpload, string add, string addPath, int addParent, string rename, string newName, string delete)
        {
            // The last upload is loaded from the data folder and its revision set to 99. A link
            // with id 900 is added, the first item with the rename name is renamed, and the item
            // with the delete name is removed. The result goes to the inbox. A name that is not
            // found throws.
            XmlDocument doc = new XmlDocument();
            doc.Load(Path.Combine(CommonDefine.GetDataPath(), lastUpload));
            doc.SelectSingleNode("//HeadInfo/revision").InnerText = "99";
            XmlElement items = (XmlElement)doc.SelectSingleNode("//BookmarkItems");
            XmlElement item = doc.CreateElement("BookmarkItem");
            item.SetAttribute("id", "900");
            item.SetAttribute("parentId", addParent.ToString());
            item.SetAttribute("name", add);
            item.SetAttribute("path", addPath);
            item.SetAttribute("url", "http://" + add.ToLower() + "/");
            item.SetAttribute("isFolder", "0");
            items.AppendChild(item);
            ((XmlElement)items.SelectSingleNode("BookmarkItem[@name='" + rename + "']")).SetAttribute("name", newName);
            items.RemoveChild(items.SelectSingleNode("BookmarkItem[@name='" + delete + "']"));
            doc.Save(Path.Combine(CommonDefine.GetObnovikDataPath(), lastUpload));
        }

        private static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            // The condition is polled every 100 ms, at most seconds×10 times. The final assert
            // checks it once more, so a timeout fails the test.
            for (int i = 0; i < seconds * 10 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(condition());
        }

        [Fact]
        public void ChromeToCloud_ABookmarksFileRenamedOverTheOldIsUploaded_AnUnchangedOneIsNot()
        {
            WithBrowsers(Link(2, "Example"), new string[0], () =>
            {
                BookmarkChromeWatcher watcher = new BookmarkChromeWatcher();
                // The watcher must be started and enabled before the file changes, or the replace
                // goes unseen.
                watcher.Start();
                watcher.Enabled = true;
                try
                {
                    string tmp = CommonDefine.GetChromeBookmarkFilePath() + ".tmp";
                    // Daily gets a date_added by rewriting its closing brace.
                    File.WriteAllText(tmp, ChromeJson(Link(2, "Example") + "," + Folder(3, "News", Link(4, "Daily").Replace("}", ",\"date_added\":\"13348540800000000\"}"))));
                    // The new content is written to a .tmp file and renamed over the bookmark
                    // file, so the file is replaced rather than edited in place.
                    File.Replace(tmp, CommonDefine.GetChromeBookmarkFilePath(), null);
                    WaitFor(() => watcher.CanUpdate);
                }
                finally
                {
                    watcher.End();
                }
                // The sync runs after the watcher ends and reads the current Chrome file.
                new PCBookmarkChromeSync(new MindCloudProperty()).Sync();

                string outbox = Path.Combine(CommonDefine.GetPCDataPath(), "chrome.bmk");
                // The outbox holds both roots with their contents but not the special folder. That
                // folder goes to obnovik.bmk instead.
                Assert.Equal(new[] { "书签栏", "Example", "News", "Daily", "其他书签", "Docs" }, BmkNames(outbox));
                // The data-folder copy is the last-upload record, and it equals the outbox.
                Assert.Equal(File.ReadAllText(outbox), File.ReadAllText(Path.Combine(CommonDefine.GetDataPath(), "chrome.bmk")));
                XmlDocument upload = new XmlDocument();
                upload.Load(outbox);
                // Chrome's date_added becomes createTime as local time in "yyyy-MM-dd HH:mm:ss"
                // form.
                Assert.Equal(Jan2024, upload.SelectSingleNode("//BookmarkItem[@name='Daily']/@createTime").Value);
                Assert.Single(Directory.GetFiles(CommonDefine.GetBackupPCPath(), "chrome.bmk.pc.temp.*"));
                // The Chrome backup now holds the same six items as the outbox.
                Assert.Equal(6, new BookmarksChrome().BookmarksBackupDAO.GetBookmarkItems().Count);

                // With Chrome unchanged since the backup, a second sync writes no outbox.
                File.Delete(outbox);
                new PCBookmarkChromeSync(new MindCloudProperty()).Sync();
                Assert.False(File.Exists(outbox));
            });
        }

        /// <summary>
        /// 2024-01-01 00:00 UTC本地时间，Chrome的书签文件里为13348540800000000（1601年起的微秒）
        /// </summary>
        private static readonly string Jan2024 = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc).ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss");

        [Fact]
        public void ChromeDAO_EditsOutsideATransactionReachTheFile_RollbackUndoes_AndIDsFollowTheRenumbering()
        {
            WithBrowsers(Link(2, "Example") + "," + Link(3, "Old"), new string[0], () =>
            {
                BookmarksDAOChrome dao = new BookmarksDAOChrome();
                // Outside a transaction each edit reaches the file at once. An item is matched by
                // Path plus Name, and CreateTime is written back as date_added.
                dao.UpdateBookmark(new BookmarkItem { Path = "/书签栏/", Name = "Example", Url = "http://example.org/", CreateTime = Jan2024 });
                dao.DeleteBookmark(new BookmarkItem { Path = "/书签栏/", Name = "Old" });
                JObject example = (JObject)JObject.Parse(File.ReadAllText(CommonDefine.GetChromeBookmarkFilePath()))["roots"]["bookmark_bar"]["children"][0];
                Assert.Equal(new[] { "http://example.org/", "13348540800000000" }, new[] { (string)example["url"], (string)example["date_added"] });
                Assert.Equal(new[] { "Example", "E本收藏" }, ChromeNames("书签栏"));

                // A rollback discards the insert, so Temp never appears.
                dao.BeginTransaction();
                dao.InsertBookmarkItem(new BookmarkItem { ID = 100, ParentID = 1, Name = "Temp", Url = "http://temp/" });
                dao.Rollback();
                // IDs come from GetMaxID()+1. The folder's ID is then read back from
                // GetBookmarkItems because the file's ids are renumbered after an insert.
                dao.InsertBookmarkItem(new BookmarkItem { ID = dao.GetMaxID() + 1, ParentID = 1, Name = "Work", IsFolder = true });
                int work = dao.GetBookmarkItems().First(i => i.Name == "Work").ID;
                // An insert returns 1 when its parent exists. With an unknown parent it returns 0
                // and adds nothing.
                Assert.Equal(1, dao.InsertBookmarkItem(new BookmarkItem { ID = dao.GetMaxID() + 1, ParentID = work, Name = "Wiki", Url = "http://wiki/" }));
                Assert.Equal(0, dao.InsertBookmarkItem(new BookmarkItem { ID = 200, ParentID = 999, Name = "Lost", Url = "http://lost/" }));
                Assert.Equal(new[] { "Example", "E本收藏", "Work", "Wiki" }, ChromeNames("书签栏"));
            });
        }

        [Fact]
        public void ThreeSixtyToCloud_ACommitThatDeletesTheJournalUploads360se()
        {
            WithBrowsers("", new[] { "1, 0, 0, 'Portal', 'http://portal/'", "2, 0, 1, 'Work', null", "3, 2, 0, 'Wiki', 'http://wiki/'" }, () =>
            {
                // The 360 version check runs before the watcher starts. Inserting a row below is
                // the DB commit that the watcher must report as BookmarkChanged.
                CommonDefine.CheckBrowser360Version();
                Bookmark360Watcher watcher = new Bookmark360Watcher();
                watcher.Start();
                watcher.Enabled = true;
                try
                {
                    Db360("10, 2, 0, 'Mail', 'http://mail/'");
                    WaitFor(() => watcher.IsUpdated);
                    Assert.Equal(BookmarkChangeType.BookmarkChanged, watcher.ChangeType);
                }
                finally
                {
                    watcher.End();
                }
                new PCBookmark360Sync(new MindCloudProperty()).Sync();

                string outbox = Path.Combine(CommonDefine.GetPCDataPath(), "360se.bmk");
                // The outbox lists the 360 rows in tree order, including the new Mail. The special
                // folder is not listed.
                Assert.Equal(new[] { "Portal", "Work", "Wiki", "Mail" }, BmkNames(outbox));
                Assert.True(File.Exists(Path.Combine(CommonDefine.GetDataPath(), "360se.bmk")));
                Assert.Equal(4, new Bookmarks360().BookmarksBackupDAO.GetBookmarkItems().Count);
            });
        }

        [Fact]
        public void CloudToBrowsers_AddsRenamesAndDeletes_AndSkipsAFileEqualToTheLastUpload()
        {
            WithBrowsers(Link(2, "Example") + "," + Folder(3, "News", Link(4, "Daily")),
                new[] { "1, 0, 0, 'Portal', 'http://portal/'", "2, 0, 1, 'Work', null", "3, 2, 0, 'Wiki', 'http://wiki/'", "4, 2, 0, 'Mail', 'http://mail/'" }, () =>
            {
                // Both PC syncs run first so that last uploads exist for ToInbox to edit.
                new PCBookmarkChromeSync(new MindCloudProperty()).Sync();
                new PCBookmark360Sync(new MindCloudProperty()).Sync();
                // For Chrome: Cloud is added under News (id 3), Example is renamed, and Docs is
                // deleted. For 360: Cloud is added under Work (id 2), Mail is renamed, and Portal
                // is deleted.
                ToInbox("chrome.bmk", "Cloud", "/书签栏/News/", 3, "Example", "Example Site", "Docs");
                ToInbox("360se.bmk", "Cloud", "/Work", 2, "Mail", "Mailbox", "Portal");

                new ObnovikBookmarkSync(new MindCloudProperty()).Sync();

                // Both inbox files were used up and moved to the backup folder.
                Assert.Empty(Directory.GetFiles(CommonDefine.GetObnovikDataPath()));
                Assert.Equal(2, Directory.GetFiles(CommonDefine.GetBackupObnovikPath()).Length);
                // The renamed item moves to the end of the bar, after the special folder, and
                // Cloud sits inside News.
                Assert.Equal(new[] { "News", "Daily", "Cloud", "E本收藏", "Example Site" }, ChromeNames("书签栏"));
                // Ordered by id, Mailbox comes after the special folder, so the renamed row got a
                // new, higher id.
                Assert.Equal(new[] { "Work", "Wiki", "Fabrikam收藏", "Mailbox", "Cloud" }, Titles360(""));
                // The browser backups now match the cloud files and hold no special folder.
                Assert.Equal(new[] { "Cloud", "Mailbox", "Wiki", "Work" },
                    new Bookmarks360().BookmarksBackupDAO.GetBookmarkItems().Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal));
                Assert.Equal(new[] { "Cloud", "Daily", "Example Site", "News", "书签栏", "其他书签" },
                    new BookmarksChrome().BookmarksBackupDAO.GetBookmarkItems().Select(i => i.Name).OrderBy(n => n, StringComparer.Ordinal));

                // An inbox file equal to the last upload is skipped, and the Chrome file stays
                // exactly the same.
                string chrome = File.ReadAllText(CommonDefine.GetChromeBookmarkFilePath());
                File.Copy(Path.Combine(CommonDefine.GetDataPath(), "chrome.bmk"), Path.Combine(CommonDefine.GetObnovikDataPath(), "chrome.bmk"));
                new ObnovikBookmarkSync(new MindCloudProperty()).Sync();
                Assert.Equal(chrome, File.ReadAllText(CommonDefine.GetChromeBookmarkFilePath()));
            });
        }

        [Fact]
        public void EbenFolder_ChromeEditsReach360AndObnovikBmk_AnObnovikBmkFromTheCloudReachesEveryBrowser()
        {
            WithBrowsers(Folder(2, "E本收藏", Link(3, "Reading"), Folder(4, "Topics", Link(5, "Deep")), Link(6, "Old")), new[] { "1, 0, 0, 'Portal', 'http://portal/'" }, () =>
            {
                // The Chrome sync writes the special folder's contents to obnovik.bmk and copies
                // them into 360 under that folder. That folder is id 2, so the copied rows have
                // ids above 2.
                new PCBookmarkChromeSync(new MindCloudProperty()).Sync();

                Assert.Equal(new[] { "Reading", "Topics", "Deep", "Old" }, BmkNames(Path.Combine(CommonDefine.GetPCDataPath(), "obnovik.bmk")));
                Assert.Equal(new[] { "Reading", "Topics", "Deep", "Old" }, Titles360("where id > 2"));

                // a top-level "Deep" beside Topics/Deep
                ToInbox("obnovik.bmk", "Deep", "/", 0, "Reading", "Reading List", "Old");
                new ObnovikBookmarkSync(new MindCloudProperty()).Sync();

                // The renamed item follows Topics and its nested Deep. The new top-level Deep
                // comes last and stays apart from Topics/Deep.
                Assert.Equal(new[] { "Topics", "Deep", "Reading List", "Deep" }, ChromeNames("E本收藏"));
                // In 360, Reading List and the new Deep sit directly in the special folder (id 2),
                // while the older Deep stays under Topics (id 4).
                Assert.Equal(new[] { "Topics", "Reading List", "Deep" }, Titles360("where parent_id = 2"));
                Assert.Equal(new[] { "Deep" }, Titles360("where parent_id = 4"));
            });
        }

        [Fact]
        public void ThreeSixtyVersionChange_RestoresTheNewDBFromTheBackups()
        {
            // The interval is static and is put back in the finally block.
            int interval = CommonDefine.LoopWatchBrowser360VersionInterval;
            WithBrowsers("", new[] { "1, 0, 0, 'Portal', 'http://portal/'" }, () =>
            {
                // Eben goes under row 2, the special folder that InitSync added. The first Sync
                // writes the backups that the restore later uses.
                Db360("3, 2, 0, 'Eben', 'http://eben/'");
                PCBookmark360Sync sync = new PCBookmark360Sync(new MindCloudProperty());
                sync.Sync();
                CommonDefine.CheckBrowser360Version();
                CommonDefine.LoopWatchBrowser360VersionInterval = 100;
                Bookmark360Watcher watcher = new Bookmark360Watcher();
                watcher.Start();
                watcher.Enabled = true;
                try
                {
                    // The DB is replaced with new default content, and a "version" file with a new
                    // value is written beside the DB folder. The watcher must report
                    // BrowserChanged and be ready to update.
                    File.Delete(CommonDefine.GetDBFile360());
                    Db360("1, 0, 0, 'NewDefault', 'http://default/'");
                    File.WriteAllText(Path.Combine(Path.GetDirectoryName(CommonDefine.GetDBPath360()), "version"), "10.0");
                    WaitFor(() => watcher.ChangeType == BookmarkChangeType.BrowserChanged && watcher.CanUpdate);
                    // Passing the change type makes the sync rebuild the new DB from the backups.
                    sync.Sync(watcher.ChangeType);
                }
                finally
                {
                    watcher.End();
                    CommonDefine.LoopWatchBrowser360VersionInterval = interval;
                }

                // NewDefault is gone. Portal, the special folder and Eben came back from the
                // backups.
                Assert.Equal(new[] { "Portal", "Fabrikam收藏", "Eben" }, Titles360(""));
                Assert.Equal(MARKER, new DBAccessor("Data Source=" + CommonDefine.GetDBFile360()).QueryOneValue(
                    "select a.url from tb_fav a, tb_fav b where b.title = 'Eben' and b.parent_id = a.id"));
            });
        }

        [Fact]
        public void ChromePlugin_TheWatcherPublishesItsPort_AndALineFromThePluginCallsForASync()
        {
            WithBrowsers("", new string[0], () =>
            {
                // pluginStarted is set before Start, and the watcher writes its socket port under
                // the chrome section.
                new IniHelper(CommonDefine.GetProgramDataFilePath()).Write("chrome", "pluginStarted", "1");
                BookmarkChromeWatcher watcher = new BookmarkChromeWatcher();
                watcher.Start();
                watcher.Enabled = true;
                try
                {
                    int port = int.Parse(new IniHelper(CommonDefine.GetProgramDataFilePath()).Read("chrome", "port"));
                    using (TcpClient client = new TcpClient("127.0.0.1", port))
                    {
                        // One newline-terminated line from the plugin is enough to make the
                        // watcher ready to update.
                        byte[] line = Encoding.UTF8.GetBytes("1001\",\"42\n");
                        client.GetStream().Write(line, 0, line.Length);
                    }
                    WaitFor(() => watcher.CanUpdate);
                }
                finally
                {
                    watcher.End();
                }
            });
        }

        private static Process StartDaemon(string home)
        {
            // The signed-in property file is written under home/.config, where the daemon looks
            // once HOME is moved. MONO_REGISTRY_PATH keeps Mono's registry store inside the
            // scratch home.
            string property = Path.Combine(home, ".config/MindCloud/property.ini");
            Directory.CreateDirectory(Path.GetDirectoryName(property));
            File.WriteAllText(property, "[LoginOn]\r\nuser=alice\r\n[Sources]\r\nebookmark=1\r\nebmkdata=1\r\n");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BmkDaemon.exe") + "\"");
            psi.UseShellExecute = false;
            psi.WorkingDirectory = home;
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(home, "registry");
            return Process.Start(psi);
        }

        private static void WithDaemon(string home, Func<string, bool> logDone)
        {
            Process daemon = StartDaemon(home);
            string log = Path.Combine(home, ".config/Obnovik/logs/obnovik.log");
            try
            {
                WaitFor(() => File.Exists(log) && logDone(File.ReadAllText(log)), 40);
            }
            finally
            {
                daemon.Kill();
                daemon.WaitForExit();
            }
        }

        [Fact]
        public void PluginWatcher_Starts360se6PluginSetupOnce_ThenOnlyLogs()
        {
            string home = NewTempDir();
            // An empty file at this path stands for an installed 360se6 browser.
            string browser = Path.Combine(home, ".config/360se6/Application/360se.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(browser));
            File.WriteAllText(browser, "");

            WithDaemon(home, log => log.Contains("360安全浏览器6.0插件已经安装。"));

            string text = File.ReadAllText(Path.Combine(home, ".config/Obnovik/logs/obnovik.log"));
            // Only one line may say that the setup was started, which shows it runs once.
            Assert.Single(text.Split('\n').Where(l => l.Contains("启动了360安全浏览器6.0插件的安装程序。")));
        }

        [Fact]
        public void BackupCleanup_AtStartDeletesBackupsOlderThanSyncBackupDays()
        {
            string home = NewTempDir();
            string backup = Path.Combine(home, ".config/Obnovik/bmksync/backup");
            string[] old = { Path.Combine(backup, "pc/chrome.bmk.pc.temp.20200101000000000"), Path.Combine(backup, "obnovik/360se.bmk.obnovik.temp.20200101000000000") };
            string recent = Path.Combine(backup, "pc/chrome.bmk.pc.temp.20990101000000000");
            foreach (string file in old.Concat(new[] { recent }))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllText(file, "");
            }
            foreach (string file in old)
            {
                // A last write time exactly SyncBackupDays ago counts as old and is deleted. One
                // day newer is kept.
                File.SetLastWriteTime(file, DateTime.Now.AddDays(-CommonDefine.SyncBackupDays));
            }
            File.SetLastWriteTime(recent, DateTime.Now.AddDays(1 - CommonDefine.SyncBackupDays));

            // The wait also requires the old files to be gone, so the check that recent still
            // exists does not run before cleanup.
            WithDaemon(home, log => log.Contains("开始监视同步更新的书签备份文件") && !old.Any(File.Exists));

            Assert.True(File.Exists(recent));
        }

        [Fact]
        public void Bmk_SavedByBookmarksLoadsBack_WithParentsAndTheOriginalNameWhenAsked()
        {
            WithBrowsers("", new string[0], () =>
            {
                Bookmarks360 saved = new Bookmarks360();
                BookmarkItem folder = new BookmarkItem { ID = 2, Name = "Work", Path = "/Work", IsFolder = true, Position = 3, Type = "bookmark_bar", UpdateTime = "2026-01-02 03:04:05" };
                // The url contains &, < and >, which must survive XML escaping. OriginalName, Icon
                // and IsObnovikFav must also round-trip.
                BookmarkItem link = new BookmarkItem { ID = 7, ParentID = 2, Name = "Wiki", OriginalName = "Wiki:long", Path = "/Work", Url = "http://wiki/?a=1&b=<2>", Icon = "wiki.ico", IsObnovikFav = 1 };
                saved.Items.List.AddRange(new[] { folder, link });
                string file = Path.Combine(NewTempDir(), "360se.bmk");
                saved.Save(file, false);

                // Loading gives Source "360se", keeps SyncTime and CreateTime, and links Parent to
                // the loaded folder object.
                Bookmarks360 loaded = new Bookmarks360(file);
                Assert.Equal("360se", loaded.Items.Source);
                Assert.Equal(saved.HeadInfo.SyncTime, loaded.HeadInfo.SyncTime);
                BookmarkItem f = loaded.Items.List[0], l = loaded.Items.List[1];
                Assert.Equal(new object[] { 2, "Work", "/Work", true, 3, "bookmark_bar", folder.CreateTime, "2026-01-02 03:04:05" },
                             new object[] { f.ID, f.Name, f.Path, f.IsFolder, f.Position, f.Type, f.CreateTime, f.UpdateTime });
                Assert.Equal(new object[] { 7, "Wiki", "Wiki:long", "http://wiki/?a=1&b=<2>", "wiki.ico", 1, f },
                             new object[] { l.ID, l.Name, l.OriginalName, l.Url, l.Icon, l.IsObnovikFav, l.Parent });

                saved.Save(file);
                Assert.Equal(new[] { "Work", "Wiki:long" }, BmkNames(file));
            });
        }

        [Fact]
        public void CompareBackup_MarksAddedChangedAndTheirFoldersAdd_AppendsDeletes_AndFindsNothingWhenUnchanged()
        {
            WithBrowsers("", new[] { "1, 0, 0, 'Portal', 'http://portal/'", "2, 0, 1, 'Work', null", "3, 2, 0, 'Wiki', 'http://wiki/'", "4, 2, 0, 'Mail', 'http://mail/'" }, () =>
            {
                Bookmarks360 first = new Bookmarks360();
                // The first read is compared against an empty backup, so a change is found. Backup
                // then stores the result.
                first.ReadFromBrowser();
                Assert.NotEqual(EditType.Nothing, first.Items.CompareResult);
                first.Backup();

                // Cal is added under Work, Wiki's url changes, and Portal is deleted.
                DBAccessor db = Db360("10, 2, 0, 'Cal', 'http://cal/'");
                db.Execute("update tb_fav set url = 'http://wiki2/' where id = 3");
                db.Execute("delete from tb_fav where id = 1");
                Bookmarks360 second = new Bookmarks360();
                second.ReadFromBrowser();
                // Changed and new items are marked Add, and so is their folder Work. Unchanged
                // Mail is Nothing, and the deleted Portal is added at the end as Delete.
                Assert.Equal(new[] { "Work:Add", "Wiki:Add", "Mail:Nothing", "Cal:Add", "Portal:Delete" },
                    second.Items.List.Select(i => i.Name + ":" + (i.EditType == EditType.Add ? "Add" : i.EditType == EditType.Nothing ? "Nothing" : i.EditType == EditType.Delete ? "Delete" : "?")));
                Assert.Equal(EditType.Update, second.Items.CompareResult);
                second.Backup();

                Bookmarks360 third = new Bookmarks360();
                third.ReadFromBrowser();
                // After the second backup, reading again finds no change.
                Assert.Equal(EditType.Nothing, third.Items.CompareResult);
            });
        }

        [Fact]
        public void FixBookmarks_ANameClashingUpToNine_GetsTheSuffixTen()
        {
            WithBrowsers("", new string[0], () =>
            {
                BookmarksObnovik obnovik = new BookmarksObnovik();
                // The odd name IEObnovikFavoriesPath is used as it stands and gives the root path.
                obnovik.IEObnovikFavoriesPath = "/r";
                string a241 = new string('a', 241);
                // The list holds names of 242 to 244 a's, a241 itself, and a241 with (2) to (9).
                List<string> names = new List<string> { a241 + "a", a241 + "aa", a241 + "aaa", a241 };
                for (int n = 2; n <= 9; n++)
                {
                    names.Add(a241 + "(" + n + ")");
                }
                names.Add(new string('a', 250));
                for (int i = 0; i < names.Count; i++)
                {
                    obnovik.Items.List.Add(new BookmarkItem { ID = i + 1, Name = names[i], Path = "/" + names[i], IsFolder = true });
                }
                obnovik.SetBookmarkParent();

                // The 250-character name ends up as 240 a's plus "(10)", 244 characters in all,
                // because suffixes (2) to (9) are already taken.
                obnovik.FixBookmarks();

                Assert.Equal(new string('a', 240) + "(10)", obnovik.Items.List.Last().Name);
            });
        }
    }
}
