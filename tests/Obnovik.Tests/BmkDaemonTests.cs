/*
 * Starts the daemon and checks what it relies on. Two tests run BmkDaemon.exe under mono as
 * separate processes with a scratch HOME, to check that only one instance runs and that it waits
 * for a login. The other tests run in this process and check the login check, the folder and
 * browser setup done by InitSync, the way a cloud file merges beside the special 360 folder, and
 * the helpers FileUtil, TimeCounter and SocketServer. In-process tests go through WithDataHome,
 * which points XDG_CONFIG_HOME and XDG_DATA_HOME at a temp folder so that every CommonDefine path
 * lands there. The "DataRoot" collection keeps these tests from running at the same time as other
 * classes that share those variables and CommonDefine's static flags.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using Obnovik.BmkSync.Common;
using Obnovik.BmkSync.Common.Bmk;
using Obnovik.BmkSync.Common.MindCloud;
using Obnovik.BmkSync.Util;
using Xunit;

namespace Obnovik.Tests
{
    /// <summary>
    /// 001 BmkDaemon的启动：单实例、登录等待、初始化、退出登录，以及它们所依赖的工具
    /// </summary>
    [Collection("DataRoot")]
    public class BmkDaemonTests
    {
        /// <summary>
        /// Each call makes a new folder whose name holds a GUID in "N" format (32 hex digits, no
        /// dashes), so runs never collide. The folders are never deleted.
        /// </summary>
        private static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "obnovik-bmkd-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// ApplicationData and LocalApplicationData (Mono: XDG_CONFIG_HOME, XDG_DATA_HOME) in a scratch folder,
        /// every browser switched on again as at start
        /// </summary>
        private static void WithDataHome(Action action)
        {
            string root = NewTempDir();
            // The old values are kept so the finally block can put them back. An unset variable
            // reads as null, and setting null removes it again.
            string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(root, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(root, "data"));
            // These flags are static, and InitSync switches off the ones for browsers it cannot
            // find. Every test therefore starts with all three on. The finally block does not
            // restore them.
            CommonDefine.IsSyncIE = CommonDefine.IsSync360 = CommonDefine.IsSyncChrome = true;
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            }
        }

        /// <summary>
        /// HOME points at the scratch folder and both XDG variables are removed, so the daemon's
        /// application-data paths resolve under home/.config. That is where the test reads
        /// errors.txt and the log. The exe path is quoted so spaces survive. MONO_IOMAP=all makes
        /// Mono match file paths case-insensitively.
        /// </summary>
        private static Process StartDaemon(string home)
        {
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "BmkDaemon.exe") + "\"");
            // EnvironmentVariables can only be changed when UseShellExecute is false.
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            psi.EnvironmentVariables.Remove("XDG_DATA_HOME");
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }

        [Fact]
        public void Daemon_ASecondInstanceExitsWith1_AndWithoutLoginTheFirstGivesUpAfterItsWait()
        {
            string home = NewTempDir();
            Process first = StartDaemon(home);
            try
            {
                // The pause gives the first instance time to claim the single-instance hold.
                // Without it, the second process could start first and win the race.
                Thread.Sleep(1000);
                Process second = StartDaemon(home);
                // The second instance must leave within 30 s with exit code 1. The last thing it
                // writes to errors.txt is the running message.
                Assert.True(second.WaitForExit(30000));
                Assert.Equal(1, second.ExitCode);
                Assert.EndsWith("程序运行中.", File.ReadAllText(Path.Combine(home, ".config/Obnovik/bmksync/errors.txt")).Trim());
                // While no login exists, the first instance stays alive and waits.
                Assert.False(first.HasExited);

                // The scratch home has no property file, so the first instance gives up on its own
                // and exits with 0. It must do so within 30 s, and it logs that the user is not
                // logged in.
                Assert.True(first.WaitForExit(30000));
                Assert.Equal(0, first.ExitCode);
                Assert.Contains("用户未登录，退出书签同步系统。", File.ReadAllText(Path.Combine(home, ".config/Obnovik/logs/obnovik.log")));
            }
            finally
            {
                // On failure the daemon is killed, so that it cannot keep the single-instance hold
                // during later tests.
                if (!first.HasExited)
                {
                    first.Kill();
                }
            }
        }

        [Fact]
        public void Login_FollowsTheCloudPropertyFile_SoClearingTheUserStopsTheDaemon()
        {
            WithDataHome(() =>
            {
                string file = CommonDefine.GetMindCloudPropertyFile();
                Assert.False(CommonDefine.HasLoginMindCloud());

                Directory.CreateDirectory(Path.GetDirectoryName(file));
                // Login follows the user key under [LoginOn] when it is not empty. EnableBookmark
                // follows ebookmark under [Sources].
                File.WriteAllText(file, "[LoginOn]\r\nuser=alice\r\n[Sources]\r\nebookmark=1\r\n");
                MindCloudProperty property = new MindCloudProperty();
                property.Read();
                // The file is rewritten and checked again below, and the answer changes. This
                // shows the login check follows the file's current content.
                Assert.True(CommonDefine.HasLoginMindCloud());
                Assert.True(property.EnableBookmark);

                // An empty user value counts as logged out, and ebookmark=0 turns EnableBookmark
                // off.
                File.WriteAllText(file, "[LoginOn]\r\nuser=\r\n[Sources]\r\nebookmark=0\r\n");
                property.Read();
                Assert.False(CommonDefine.HasLoginMindCloud());
                Assert.False(property.EnableBookmark);
            });
        }

        [Fact]
        public void InitSync_MakesTheFoldersAndIni_AndAnEbenFolderIn360AndChrome()
        {
            WithDataHome(() =>
            {
                Directory.CreateDirectory(CommonDefine.GetDBPath360());
                DBAccessor db360 = new DBAccessor("Data Source=" + CommonDefine.GetDBFile360());
                db360.Execute("create table tb_fav(id INTEGER, parent_id INTEGER, is_folder INTEGER, title TEXT, url TEXT, pos INTEGER, create_time INTEGER, last_modify_time INTEGER, is_best INTEGER, reserved INTEGER)");
                db360.Execute("insert into tb_fav values(0, 0, 0, 'bad', 'http://bad/', 1, 0, null, 0, 0)");
                // An empty file at the Chrome program path is enough for Chrome to count as
                // installed. The bookmark file has an empty bar and an empty "other" root.
                Directory.CreateDirectory(Path.GetDirectoryName(CommonDefine.GetChromeProgramFilePath()));
                File.WriteAllText(CommonDefine.GetChromeProgramFilePath(), "");
                Directory.CreateDirectory(CommonDefine.GetChromeBookmarkPath());
                File.WriteAllText(CommonDefine.GetChromeBookmarkFilePath(),
                    "{\"checksum\":\"0\",\"version\":1,\"roots\":{\"bookmark_bar\":{\"id\":\"1\",\"name\":\"书签栏\",\"type\":\"folder\",\"children\":[]},"
                    + "\"other\":{\"id\":\"2\",\"name\":\"其他书签\",\"type\":\"folder\",\"children\":[]}}}");
                // A leftover last-upload chrome.bmk in the data folder must be deleted by
                // InitSync.
                string lastUpload = Path.Combine(CommonDefine.GetDataPath(), "chrome.bmk");
                File.WriteAllText(lastUpload, "");

                BookmarkSyncUtil.InitSync();

                // No IE data is prepared, so IE is switched off, while 360 and Chrome stay on
                // because their files exist.
                Assert.False(CommonDefine.IsSyncIE);
                Assert.True(CommonDefine.IsSync360 && CommonDefine.IsSyncChrome);
                foreach (string dir in new[] { CommonDefine.GetDataTempPath(), CommonDefine.GetObnovikDataPath(), CommonDefine.GetPCDataPath(),
                                               CommonDefine.GetBackupObnovikPath(), CommonDefine.GetBackupPCPath() })
                {
                    Assert.True(Directory.Exists(dir), dir);
                }
                Assert.True(File.Exists(CommonDefine.GetProgramDataFilePath()));
                // InitSync writes the program data ini with Chrome's bookmark revision set to 1.
                Assert.Equal(1, ProgramData.GetNewChromeBmkRevision());
                Assert.False(File.Exists(lastUpload));
                Assert.Equal(0L, db360.QueryOneValue("select count(*) from tb_fav where id = 0"));
                // In 360 the special folder is a folder row whose url is the marker string. In
                // Chrome it is a bookmark_bar folder named E本收藏.
                Assert.Equal("Fabrikam收藏", db360.QueryOneValue("select title from tb_fav where is_folder = 1"));
                Assert.Equal("obnovik.bmksync.favorites.path.flag.5453ojdfgu87345489`111..#$", db360.QueryOneValue("select url from tb_fav where is_folder = 1"));
                JToken bar = JObject.Parse(File.ReadAllText(CommonDefine.GetChromeBookmarkFilePath()))["roots"]["bookmark_bar"];
                Assert.Contains(bar["children"], c => (string)c["name"] == "E本收藏" && (string)c["type"] == "folder");
            });
        }

        [Fact]
        public void InitSync_TurnsOffTheSyncOfAMissing360OrChrome()
        {
            WithDataHome(() =>
            {
                // Nothing is prepared here, so both browsers are switched off. The data folders
                // are still created.
                BookmarkSyncUtil.InitSync();

                Assert.False(CommonDefine.IsSync360);
                Assert.False(CommonDefine.IsSyncChrome);
                Assert.True(Directory.Exists(CommonDefine.GetObnovikDataPath()));
            });
        }

        [Fact]
        public void CloudTo360_AFolderNamedLikeTheEbenFolderInsideARootFolderStaysApartFromIt()
        {
            WithDataHome(() =>
            {
                // The 360 table gets the bar root (id 1), the special folder (id 2, with the
                // marker url) under it, and the link Eben under that folder.
                Directory.CreateDirectory(CommonDefine.GetDBPath360());
                DBAccessor db360 = new DBAccessor("Data Source=" + CommonDefine.GetDBFile360());
                db360.Execute("create table tb_fav(id INTEGER, parent_id INTEGER, is_folder INTEGER, title TEXT, url TEXT, pos INTEGER, create_time INTEGER, last_modify_time INTEGER, is_best INTEGER, reserved INTEGER)");
                db360.Execute("insert into tb_fav values(1, 0, 1, '收藏栏', null, 1, 133000000000000000, null, 0, 0)");
                db360.Execute("insert into tb_fav values(2, 1, 1, 'Fabrikam收藏', 'obnovik.bmksync.favorites.path.flag.5453ojdfgu87345489`111..#$', 2, 133000000000000000, null, 0, 0)");
                db360.Execute("insert into tb_fav values(3, 2, 0, 'Eben', 'http://eben/', 3, 133000000000000000, null, 0, 0)");
                Directory.CreateDirectory(Path.GetDirectoryName(CommonDefine.GetMindCloudPropertyFile()));
                File.WriteAllText(CommonDefine.GetMindCloudPropertyFile(), "[LoginOn]\r\nuser=alice\r\n[Sources]\r\nebookmark=1\r\n");
                BookmarkSyncUtil.InitSync();

                // from another PC: 收藏栏 holding an ordinary folder of the E本 folder's name
                Bookmarks360 cloud = new Bookmarks360();
                // Item 12 has the special folder's name but no marker url, so it is a plain
                // folder. Item 13's Path is the folder holding it.
                cloud.Items.List.AddRange(new[] {
                    new BookmarkItem { ID = 11, Name = "收藏栏", Path = "/收藏栏", IsFolder = true },
                    new BookmarkItem { ID = 12, ParentID = 11, Name = "Fabrikam收藏", Path = "/收藏栏/Fabrikam收藏", IsFolder = true },
                    new BookmarkItem { ID = 13, ParentID = 12, Name = "Other", Path = "/收藏栏/Fabrikam收藏", Url = "http://other/" } });
                // 360se.bmk in ObnovikDataPath is the inbox file that ObnovikBookmarkSync reads.
                cloud.Save(Path.Combine(CommonDefine.GetObnovikDataPath(), "360se.bmk"));
                new ObnovikBookmarkSync(new MindCloudProperty()).Sync();

                // group_concat joins the titles with commas. Only "Eben" means nothing from the
                // cloud entered the real special folder.
                Assert.Equal("Eben", db360.QueryOneValue("select group_concat(title) from tb_fav where parent_id = 2"));
                Assert.Equal("obnovik.bmksync.favorites.path.flag.5453ojdfgu87345489`111..#$", db360.QueryOneValue("select url from tb_fav where id = 2"));
                // "Other" ends up in a separate folder whose parent is root 1.
                Assert.Equal(1L, db360.QueryOneValue("select b.parent_id from tb_fav a, tb_fav b where a.title = 'Other' and a.parent_id = b.id"));
            });
        }

        [Fact]
        public void GetFileList_GivesTheFilesOfEveryLevel_AndNothingForAnEmptyFolder()
        {
            string dir = NewTempDir();
            // A folder with no files gives an empty list.
            Assert.Empty(FileUtil.GetFileList(dir));

            // The "sub/empty" folder adds nothing. Files at every level are listed by full path.
            // The order is not fixed, so the list is sorted ordinally before comparing.
            Directory.CreateDirectory(Path.Combine(dir, "sub", "empty"));
            File.WriteAllText(Path.Combine(dir, "a.bmk"), "");
            File.WriteAllText(Path.Combine(dir, "sub", "b.bmk"), "");
            List<string> files = FileUtil.GetFileList(dir);
            files.Sort(StringComparer.Ordinal);
            Assert.Equal(new[] { Path.Combine(dir, "a.bmk"), Path.Combine(dir, "sub", "b.bmk") }, files);
        }

        [Fact]
        public void ComparePath_IgnoresSeparatorKindEndsAndCase()
        {
            // ComparePath ignores leading and trailing separators, "\" versus "/", letter case and
            // doubled separators. Null, "" and "/" all count as the root. It does not match
            // prefixes, and "/AB" differs from "/A/B".
            Assert.True(FileUtil.ComparePath("/书签栏/A/", FileUtil.CombinePath("书签栏", "A")));
            Assert.True(FileUtil.ComparePath(@"\News\Tech", "/news/tech"));
            Assert.True(FileUtil.ComparePath(null, "/"));
            Assert.True(FileUtil.ComparePath("", null));
            Assert.True(FileUtil.ComparePath("/A//B", "A/B"));
            Assert.False(FileUtil.ComparePath("/A", "/A/B"));
            Assert.False(FileUtil.ComparePath("/AB", "/A/B"));
        }

        [Fact]
        public void GetNewNameNum_ContinuesTheNumberInBrackets()
        {
            // With no bracketed number the result is 2. "(n)" gives n+1, and full-width brackets
            // work too. A bracket that holds no number counts as no suffix, so "News(x)" gives 2.
            Assert.Equal(2, FileUtil.GetNewNameNum("News"));
            Assert.Equal(4, FileUtil.GetNewNameNum("News(3)"));
            Assert.Equal(10, FileUtil.GetNewNameNum("News（9）"));
            Assert.Equal(2, FileUtil.GetNewNameNum("News(x)"));
        }

        [Fact]
        public void TimeCounter_FinishesAfterTheWait_StartRestartsIt_CloseStopsIt()
        {
            // With these arguments the counter is not finished before Start, nor 100 ms after it,
            // but is finished 700 ms after it.
            TimeCounter counter = new TimeCounter(300, 50);
            Assert.False(counter.IsFinish);
            counter.Start();
            Thread.Sleep(100);
            Assert.False(counter.IsFinish);
            Thread.Sleep(600);
            Assert.True(counter.IsFinish);

            // A new Start clears the finished state. After Close the counter never finishes, even
            // after 600 ms.
            counter.Start();
            Assert.False(counter.IsFinish);
            counter.Close();
            Thread.Sleep(600);
            Assert.False(counter.IsFinish);
        }

        [Fact]
        public void SocketServer_HandsEachLineToTheCallbackWhileRunning()
        {
            List<string> messages = new List<string>();
            // The callback runs on the server's own thread, so the list is locked both here and in
            // the assertion.
            SocketServer server = new SocketServer(msg => { lock (messages) { messages.Add(msg); } });
            // The port is already assigned when the server is built, before Start.
            Assert.True(server.Port > 0);
            server.Start();
            try
            {
                // One write holds two lines. Each newline-terminated line becomes one callback.
                // The first line loses its leading [" and trailing "], so both arrive as 1001","42
                // and 1003","7.
                Send(server.Port, "[\"1001\",\"42\"]\n1003\",\"7\n");
                // A line sent while the server is suspended is dropped, not queued. "1000" never
                // appears. After Resume, lines are delivered again.
                server.Suspend();
                Send(server.Port, "1000\",\"9\n");
                server.Resume();
                Send(server.Port, "1002\",\"5\n");
                // The wait gives the last line time to reach the callback before the list is read.
                Thread.Sleep(300);
                lock (messages)
                {
                    Assert.Equal(new[] { "1001\",\"42", "1003\",\"7", "1002\",\"5" }, messages);
                }
            }
            finally
            {
                server.Close();
            }
            // After Close the server reports Closed.
            Assert.Equal(SocketServerState.Closed, server.State);
        }

        private static void Send(int port, string text)
        {
            using (TcpClient client = new TcpClient("127.0.0.1", port))
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                client.GetStream().Write(data, 0, data.Length);
            }
            Thread.Sleep(200);
        }
    }
}
