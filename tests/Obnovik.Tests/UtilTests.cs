/*
 * Exercises the plugin's helper services against real files in fresh temporary folders: INI
 * settings, zip packing and unpacking, directory copying, image stacking, Base64 and data-URI
 * conversion, MHTML part saving and logging. Each test builds its own input, calls one helper and
 * checks the bytes, names or sizes it leaves on disk. The class is in the DataRoot collection with
 * the capture tests, so xUnit never runs them in parallel with each other, which matters because
 * some of them change process-wide environment variables.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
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
        /// <summary>
        /// Each call returns a new, empty folder under the system temp path with a GUID in its
        /// name, so tests never share files; nothing deletes it afterwards.
        /// </summary>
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
            // The same setting is written twice in different letter case, 8765 and then 9000;
            // reading back 9000 through a second helper on the same file shows that section and
            // key names match regardless of case and that the later write replaces the earlier
            // one.
            ini.Write("chrome", "port", "8765");
            ini.Write("LoginOn", "user", "张三");
            ini.Write("Chrome", "Port", "9000");

            IniHelper again = new IniHelper(file);
            Assert.Equal("9000", again.Read("chrome", "port"));
            Assert.Equal("张三", again.Read("loginon", "USER"));
            // A key that was never written reads as an empty string rather than null.
            Assert.Equal("", again.Read("chrome", "revision"));
        }

        [Fact]
        public void CompressZip_ZipsAClipFolderWithRelativeEntries()
        {
            string clip = Path.Combine(NewTempDir(), "clip");
            Directory.CreateDirectory(Path.Combine(clip, "sub"));
            // The empty folder checks that a directory with no files still gets its own entry in
            // the archive.
            Directory.CreateDirectory(Path.Combine(clip, "empty"));
            File.WriteAllText(Path.Combine(clip, "a.txt"), "a");
            File.WriteAllText(Path.Combine(clip, "sub", "b.txt"), "b");
            // 相对路径：从当前目录回到根目录
            string relative = string.Concat(Enumerable.Repeat("../", Environment.CurrentDirectory.Split('/').Length)) + clip.TrimStart('/');

            // The three calls cover an absolute folder path, the same folder reached through a
            // relative path, and a single file; the first two must give identical entry lists.
            FileUtil.CompressZip(clip, clip + ".bak");
            FileUtil.CompressZip(relative, clip + ".rel");
            FileUtil.CompressZip(Path.Combine(relative, "a.txt"), clip + ".one");

            foreach (string file in new[] { clip + ".bak", clip + ".rel" })
            {
                using (ZipFile zip = new ZipFile(file))
                {
                    // Entry names are relative to the zipped folder and use forward slashes;
                    // sorted ordinally they are a.txt, empty/ and sub/b.txt.
                    Assert.Equal(new[] { "a.txt", "empty/", "sub/b.txt" },
                        zip.Cast<ZipEntry>().Select(e => e.Name).OrderBy(n => n, StringComparer.Ordinal));
                }
            }
            using (ZipFile zip = new ZipFile(clip + ".one"))
            {
                // Zipping a single file stores it under its bare name, with no folder part.
                Assert.Equal("a.txt", zip[0].Name);
            }
            // 压缩包里没有 sub/ 目录项
            FileUtil.UncompressZip(clip + ".bak", clip + ".out");
            // Unpacking must create the sub folder from the file entry's path alone.
            Assert.Equal("b", File.ReadAllText(Path.Combine(clip + ".out", "sub", "b.txt")));
        }

        [Fact]
        public void CopyDirectory_CopiesToASiblingWhoseNameStartsWithTheSourceName()
        {
            string dir = NewTempDir();
            Directory.CreateDirectory(Path.Combine(dir, "a"));
            File.WriteAllText(Path.Combine(dir, "a", "f.txt"), "f");

            // The target "ab" begins with the source name "a" but is a sibling, so it must be
            // copied normally and not taken as lying inside the source.
            FileUtil.CopyDirectory(Path.Combine(dir, "a"), Path.Combine(dir, "ab"));

            Assert.Equal("f", File.ReadAllText(Path.Combine(dir, "ab", "f.txt")));
            // Copying a folder into a folder inside itself must throw exactly System.Exception,
            // because Assert.Throws does not accept derived exception types.
            Assert.Throws<Exception>(() => FileUtil.CopyDirectory(Path.Combine(dir, "a"), Path.Combine(dir, "a", "sub")));
        }

        [Fact]
        public void MergeImages_StacksImagesOnACanvasAsWideAsTheWidest()
        {
            Bitmap wide = new Bitmap(20, 5);
            using (Graphics g = Graphics.FromImage(wide))
            {
                g.Clear(Color.Red);
            }

            // Images of 10×5 and 20×5 are stacked top to bottom, so the canvas is 20 wide (the
            // widest) and 10 high (the sum); pixel (15, 7) lies in the second, red image, in a
            // column the first image does not reach.
            using (Bitmap merged = (Bitmap)FileUtil.MergeImages(new List<Image> { new Bitmap(10, 5), wide }))
            {
                Assert.Equal(new Size(20, 10), merged.Size);
                Assert.Equal(Color.Red.ToArgb(), merged.GetPixel(15, 7).ToArgb());
            }
        }

        [Fact]
        public void FileToBase64String_EncodesTheFileInItsOwnEncoding()
        {
            string file = Path.Combine(NewTempDir(), "style.css");
            // In windows-1252 the euro sign and curly quotes are single bytes that UTF-8 would
            // encode differently, so the round trip only matches if the helper encodes the text
            // with the encoding it is given.
            Encoding ansi = Encoding.GetEncoding("windows-1252");
            File.WriteAllText(file, "price € “q”", ansi);

            Assert.Equal(File.ReadAllBytes(file), Convert.FromBase64String(Base64.FileToBase64String(file, ansi)));
        }

        [Fact]
        public void MIMEContentSave_WritesBinaryPartsAndPartsWithoutLocation()
        {
            string dir = NewTempDir();
            // The MHTML holds three parts under boundary "b": an HTML page with a
            // Content-Location, a base64 font with one, and a CSS part without one.
            string mhtml = "From: <Saved>\r\nMIME-Version: 1.0\r\nContent-Type: multipart/related;\r\n\ttype=\"text/html\";\r\n\tboundary=\"b\"\r\n\r\n"
                + "--b\r\nContent-Type: text/html\r\nContent-Transfer-Encoding: 8bit\r\nContent-Location: http://x/a.html\r\n\r\n<link href=\"http://x/f.woff\">\r\n"
                + "--b\r\nContent-Type: application/font-woff\r\nContent-Transfer-Encoding: base64\r\nContent-Location: http://x/f.woff\r\n\r\nAAEC/w==\r\n"
                + "--b\r\nContent-Type: text/css\r\nContent-Transfer-Encoding: 8bit\r\n\r\nb{}\r\n--b--\r\n";
            // Parse takes the whole archive as a base64 data URI and keeps the result for
            // GetParser to return, so it must run first.
            MHtmlParser.Parse("data:;base64," + Convert.ToBase64String(Encoding.UTF8.GetBytes(mhtml)));

            MHtmlParser.GetParser().MainContent.Save(dir);

            // The base64 part is written decoded, as raw bytes, into a files subfolder under the
            // last segment of its location.
            Assert.Equal(new byte[] { 0, 1, 2, 255 }, File.ReadAllBytes(Path.Combine(dir, "files", "f.woff")));
            // The page is saved under its own location's file name, with the font reference
            // rewritten to the relative path of the saved font.
            Assert.Contains("href=\"files/f.woff\"", File.ReadAllText(Path.Combine(dir, "a.html")));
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
                // The source file holds text, a PNG data URI, rather than image bytes.
                File.WriteAllText(src, "data:image/png;base64," + Convert.ToBase64String(ms.ToArray()));
            }

            MHtmlUtil.SaveImageFromBinary(src, src + ".jpg");

            using (Bitmap img = new Bitmap(src + ".jpg"))
            {
                // The converted JPEG keeps the 40×30 size of the encoded bitmap.
                Assert.Equal(new Size(40, 30), img.Size);
            }
            // A data URI whose media type is not an image must make the helper throw
            // System.Exception.
            File.WriteAllText(src, "data:text/html;base64,PGI+PC9iPg==");
            Assert.Throws<Exception>(() => MHtmlUtil.SaveImageFromBinary(src, src + ".jpg"));
        }

        [Fact]
        public void LoggerInit_WritesTheLogUnderTheDataRoot()
        {
            string config = NewTempDir();
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            // The log location is derived from XDG_CONFIG_HOME, so pointing it at a new temp
            // folder lets the test find the log at Obnovik/logs/obnovik.log inside it.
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
                // Restoring the variable in finally keeps later tests off this temporary folder
                // even when an assertion fails.
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            }
        }
    }
}
