/*
 * Runs the installers for the IE toolbar and context menu and for the browser extensions against a
 * Mono registry redirected into temporary folders, checking what Install writes and Uninstall
 * removes. The static constructor points HKLM and HKCU at a scratch folder before any registry
 * access, and all in-process tests share that registry. Other tests start ToolbarSetup.exe under
 * mono with their own HOME and registry path. Placing a plain file where a key's folder would go
 * makes writes to that key fail. This drives the fallback paths: starting the admin program,
 * registering the Chrome extension per user, and the single-instance exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Microsoft.Win32;
using Obnovik.PCPlugin.Util;
using ToolbarSetup;
using Xunit;

namespace Obnovik.Tests
{
    /// <summary>
    /// 005 的安装和卸载：IE工具栏、右键菜单、Chrome和360se6扩展，对一个临时注册表
    /// </summary>
    [Collection("DataRoot")]
    public class ToolbarSetupTests
    {
        /// <summary>
        /// The "B" format gives the braced GUID string, which the tests use as a registry key and
        /// value name.
        /// </summary>
        private static readonly string Guid_ = typeof(Toolbar.Toolbar).GUID.ToString("B");
        /// <summary>
        /// Chooses the x64 id on a 64-bit OS; the registry paths for both browser extensions are
        /// built from it.
        /// </summary>
        private static readonly string Id = Config.Get(Environment.Is64BitOperatingSystem ? "chrome.extensions.id.x64" : "chrome.extensions.id");
        /// <summary>
        /// Static field initializers run before the static constructor body, so this folder already
        /// exists when the constructor uses it.
        /// </summary>
        private static readonly string Scratch = NewTempDir();

        /// <summary>
        /// Mono keeps HKLM under $MONO_REGISTRY_PATH and HKCU under $HOME/.mono/registry, both fixed when the
        /// registry is first touched; point them at a scratch folder before that.
        /// </summary>
        static ToolbarSetupTests()
        {
            // Only set when unset, so an outer value wins; the Chrome test later reads this
            // variable back to find the LocalMachine folder.
            if (Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH") == null)
            {
                Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Scratch, "reg"));
            }
            string home = Environment.GetEnvironmentVariable("HOME");
            // HOME is swapped only around the first registry access below, whose result is
            // discarded. It is restored afterwards so other code sees the real HOME.
            Environment.SetEnvironmentVariable("HOME", Scratch);
            try
            {
                Registry.CurrentUser.OpenSubKey("Software");
            }
            finally
            {
                Environment.SetEnvironmentVariable("HOME", home);
            }
        }

        private static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "obnovik-toolbar-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>
        /// Returns null for a missing key instead of throwing, and disposes the key it opened.
        /// </summary>
        private static object Value(RegistryKey root, string key, string name)
        {
            using (RegistryKey rk = root.OpenSubKey(key))
            {
                return rk == null ? null : rk.GetValue(name);
            }
        }

        [Fact]
        public void Install_RegistersTheIEToolbarTheContextMenuAndItsScript()
        {
            new ToolbarInstaller().Install(null);

            Assert.Equal("Toolbar.Toolbar", Value(Registry.CurrentUser, @"Software\Classes\CLSID\" + Guid_ + @"\InprocServer32", "Class"));
            Assert.Equal("云帆网摘", Value(Registry.LocalMachine, @"SOFTWARE\Microsoft\Internet Explorer\Toolbar", Guid_));
            // The policy is stored as an integer, so it is compared with a boxed int 3 rather than
            // a string.
            Assert.Equal(3, Value(Registry.CurrentUser, @"SOFTWARE\Microsoft\Internet Explorer\Low Rights\ElevationPolicy\" + Guid_, "Policy"));
            // The unnamed default value of the menu key holds the path of the script file.
            string script = (string)Value(Registry.CurrentUser, @"Software\Microsoft\Internet Explorer\MenuExt\添加到云帆网摘", "");
            Assert.Equal(Toolbar.CommonDefine.GetPluginPath() + "geturl.htm", script);
            // The script must start WebCatcher.exe from the plugin path with argument 2 and the
            // page location and title. Quotes are written doubled, as they appear in the script
            // text.
            Assert.Contains("shell.Exec \"\"\"" + Toolbar.CommonDefine.GetPluginPath() + "WebCatcher.exe\"\" 2 \"\"\" & srcLocation & \"\"\" \"\"\" & srcTitle", File.ReadAllText(script));
        }

        [Fact]
        public void Install_WhenHKLMCannotBeWritten_StartsToolbarSetupAdmin()
        {
            // HKLM里放一个文件挡住IE的键：安装程序和它启动的管理员程序都写不进去
            string dir = NewTempDir();
            // Lower-case folder names match how Mono stores keys on disk, the same form as the
            // path checked at the end of this test.
            Directory.CreateDirectory(Path.Combine(dir, "reg", "LocalMachine", "software", "microsoft"));
            File.WriteAllText(Path.Combine(dir, "reg", "LocalMachine", "software", "microsoft", "internet explorer"), "");
            // Standard error is redirected so the stack trace of the admin program can be
            // inspected.
            Process setup = StartToolbarSetup(dir, true);
            // Waits up to 20 seconds; a hung process is killed so the run does not stall, and the
            // assertion then fails.
            bool exited = setup.WaitForExit(20000);
            if (!exited)
            {
                setup.Kill();
            }

            Assert.True(exited);
            // A stack frame from ToolbarSetupAdmin.Program.Main shows the installer started the
            // admin program and that it failed as well.
            Assert.Contains("at ToolbarSetupAdmin.Program.Main", setup.StandardError.ReadToEnd());
            // The per-user menu key is still written under the child's HOME even though HKLM
            // failed.
            Assert.True(File.Exists(Path.Combine(dir, ".mono", "registry", "CurrentUser", "software", "microsoft", "internet explorer", "menuext", "添加到云帆网摘", "values.xml")));
        }

        [Fact]
        public void Uninstall_RemovesTheKeysAndTheDataRoot()
        {
            // A fresh config root means Uninstall's removal of the data root deletes only this
            // temporary folder.
            string config = NewTempDir();
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            try
            {
                new ToolbarInstaller().Install(null);
                // A subfolder makes the data root non-empty, so Uninstall must remove it with its
                // contents.
                Directory.CreateDirectory(Path.Combine(CommonDefine.GetDataRootPath(), "logs"));

                new ToolbarInstaller().Uninstall(null);

                // The whole CLSID key must be gone, not just its InprocServer32 subkey.
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Classes\CLSID\" + Guid_));
                Assert.Null(Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Internet Explorer\MenuExt\添加到云帆网摘"));
                Assert.False(Directory.Exists(Path.Combine(config, "Obnovik")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            }
        }

        [Fact]
        public void Chrome_RegistersTheExternalExtensionAndUninstallRemovesIt()
        {
            string key = @"Software\Google\Chrome\Extensions\" + Id;
            new ToolbarInstallerChrome().Install(null);

            // The extension file name carries an "_x64" suffix only on a 64-bit OS.
            Assert.EndsWith(@"chrome\obnovik_clipper" + (Environment.Is64BitOperatingSystem ? "_x64" : "") + ".crx", (string)Value(Registry.LocalMachine, key, "path"));
            Assert.Equal("1.2.0.3", Value(Registry.LocalMachine, key, "version"));
            new ToolbarInstallerChrome().Uninstall(null);
            Assert.Null(Registry.LocalMachine.OpenSubKey(key));

            // HKLM里放一个文件挡住扩展的键：安装改为注册到CurrentUser，卸载也要删掉它
            string block = Path.Combine(Environment.GetEnvironmentVariable("MONO_REGISTRY_PATH"), "LocalMachine", "software", "google", "chrome", "extensions", Id);
            File.WriteAllText(block, "");
            try
            {
                new ToolbarInstallerChrome().Install(null);
                Assert.Equal("1.2.0.3", Value(Registry.CurrentUser, key, "version"));
                new ToolbarInstallerChrome().Uninstall(null);
                Assert.Null(Registry.CurrentUser.OpenSubKey(key));
            }
            finally
            {
                // Removed so later tests can write this key again.
                File.Delete(block);
            }
        }

        [Fact]
        public void Browser360se6_RegistersTheExtensionWithItsKeyAndUninstallRemovesIt()
        {
            string key = @"Software\360se6\Extensions\" + Id;
            new ToolbarInstaller360se6().Install(null);

            Assert.Equal("1.2.0.3", Value(Registry.LocalMachine, key, "version"));
            // The stored key must equal the config entry for the same bitness as the id.
            Assert.Equal(Config.Get(Environment.Is64BitOperatingSystem ? "chrome.extensions.key.x64" : "chrome.extensions.key"), Value(Registry.LocalMachine, key, "key"));
            new ToolbarInstaller360se6().Uninstall(null);
            Assert.Null(Registry.LocalMachine.OpenSubKey(key));
        }

        [Fact]
        public void SecondInstanceForTheSameUser_ExitsWithCode1()
        {
            // 第一个实例：HKLM是一个文件，IE工具栏注册失败后停在错误提示框上
            string dir = NewTempDir();
            // A file named "reg" makes the whole LocalMachine store unwritable for this child.
            File.WriteAllText(Path.Combine(dir, "reg"), "");
            Process first = StartToolbarSetup(dir);
            Process second = null;
            try
            {
                // Polls for at most 200 × 100 ms = 20 seconds until the first instance has written
                // its per-user CLSID folder, so it is running before the second starts.
                for (int i = 0; i < 200 && !Directory.Exists(Path.Combine(dir, ".mono", "registry", "CurrentUser", "clsid")); i++)
                {
                    Thread.Sleep(100);
                }
                second = StartToolbarSetup(dir);
                Assert.True(second.WaitForExit(20000));
                // Exit code 1 is the refusal expected from a second instance for the same user.
                Assert.Equal(1, second.ExitCode);
            }
            finally
            {
                // The first instance otherwise stays open on its error dialog, so both are killed
                // if still running.
                foreach (Process p in new[] { first, second })
                {
                    if (p != null && !p.HasExited)
                    {
                        p.Kill();
                    }
                }
            }
        }

        private static Process StartToolbarSetup(string dir, bool readErrors = false)
        {
            // The assembly path is quoted so a base directory containing spaces stays one
            // argument; "i" is passed as the command.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ToolbarSetup.exe") + "\" i");
            // Shell execute must be off for stream redirection and per-process environment
            // variables to take effect.
            psi.UseShellExecute = false;
            psi.RedirectStandardError = readErrors;
            // Each child gets its own HOME and registry path, so its HKCU and HKLM stay apart from
            // this process's scratch registry.
            psi.EnvironmentVariables["HOME"] = dir;
            psi.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
            // MONO_IOMAP=all makes Mono map paths without regard to case or separator style.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(psi);
        }
    }
}
