using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Obnovik.PCPlugin.Util;
using Xunit;

namespace Obnovik.Tests
{
    /// <summary>
    /// 004 的服务：配置INI、网摘压缩、截图data URI、日志
    /// </summary>
    [Collection("DataRoot")]
    public class UtilTests
    {
        private static string NewTempDir()
        {
            string dir = Path.Combine(Path.GetTempPath(), "obnovik-util-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void IniHelper_RoundTripsSettingsThroughARealIniFile()
        {
            string file = Path.Combine(NewTempDir(), "BmkSync.ini");
            IniHelper ini = new IniHelper(file);
            ini.Write("chrome", "port", "8765");
            ini.Write("LoginOn", "user", "张三");
            ini.Write("Chrome", "Port", "9000");

            IniHelper again = new IniHelper(file);
            Assert.Equal("9000", again.Read("chrome", "port"));
            Assert.Equal("张三", again.Read("loginon", "USER"));
            Assert.Equal("", again.Read("chrome", "revision"));
        }

        [Fact]
        public void CompressZip_ZipsAClipFolderWithRelativeEntries()
        {
            string clip = Path.Combine(NewTempDir(), "clip");
            Directory.CreateDirectory(Path.Combine(clip, "sub"));
            Directory.CreateDirectory(Path.Combine(clip, "empty"));
            File.WriteAllText(Path.Combine(clip, "a.txt"), "a");
            File.WriteAllText(Path.Combine(clip, "sub", "b.txt"), "b");

            FileUtil.CompressZip(clip, clip + ".bak");

            using (ZipFile zip = new ZipFile(clip + ".bak"))
            {
                Assert.Equal(new[] { "a.txt", "empty/", "sub/b.txt" },
                    zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [Fact]
        public void SaveImageFromBinary_TurnsAScreenshotDataUriFileIntoAnImage()
        {
            string dir = NewTempDir();
            string src = Path.Combine(dir, "screen");
            using (Bitmap bmp = new Bitmap(40, 30))
            using (MemoryStream ms = new MemoryStream())
            {
                bmp.Save(ms, ImageFormat.Png);
                File.WriteAllText(src, "data:image/png;base64," + Convert.ToBase64String(ms.ToArray()));
            }

            MHtmlUtil.SaveImageFromBinary(src, src + ".jpg");

            using (Bitmap img = new Bitmap(src + ".jpg"))
            {
                Assert.Equal(new Size(40, 30), img.Size);
            }
            File.WriteAllText(src, "data:text/html;base64,PGI+PC9iPg==");
            Assert.Throws<Exception>(() => MHtmlUtil.SaveImageFromBinary(src, src + ".jpg"));
        }

        [Fact]
        public void LoggerInit_WritesTheLogUnderTheDataRoot()
        {
            string config = NewTempDir();
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            try
            {
                Logger.Init();
                Logger.GetRoot().Info("日志测试");
                string log = Path.Combine(config, "Obnovik", "logs", "obnovik.log");
                Assert.Contains("日志测试", File.ReadAllText(log));
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            }
        }
    }
}
