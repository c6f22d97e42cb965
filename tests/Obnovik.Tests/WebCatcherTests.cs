/*
 * Drives page capture in modes 3 and 4, where the browser extension passes the page or selection,
 * a screenshot and the charset as files, chaining the parser, the HTML editor and the catcher in
 * the order the capture form uses. Other tests run the capture form itself on an STA thread: once
 * with an empty title, typing one and pressing save, and once while signed out, where it must
 * start the client and close. The rest check that one URL check serves the parser, form and
 * catcher alike, and that Archive writes content.xml with embedded resources, rewritten references
 * and the page's own text encoding. Each test redirects XDG_CONFIG_HOME into its own temp folder,
 * and Dispose restores it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Obnovik.CaptureWeb;
using Obnovik.PCPlugin.Common.CaptureWeb;
using Obnovik.PCPlugin.Common.CaptureWeb.ContentXML;
using Obnovik.PCPlugin.Controls;
using Obnovik.PCPlugin.Util;
using Xunit;

namespace Obnovik.Tests
{
    /// <summary>
    /// WebCatcher 打开方式 3（Chrome 整页）和 4（Chrome 选择）：像 Capture 那样串起 WebParser、HtmlEditor 和
    /// WebCatcher；未登录时的 Capture 窗口；以及这些工作所依赖的地址检查和 content.xml 的写法。
    /// </summary>
    [Collection("DataRoot")]
    public class WebCatcherTests : IDisposable
    {
        private const string URL = "http://news.example.com/a.html";
        /// <summary>
        /// The script element checks that script text is left out of content.txt, which must hold
        /// only the heading and the paragraph.
        /// </summary>
        private const string PAGE = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>Bridge</title></head>"
            + "<body><h1>Bridge</h1><p>Bridge reopens on Monday.</p><script>var x;</script></body></html>";

        /// <summary>
        /// A GUID-named folder per test; Dispose restores the variable but does not delete the
        /// folder.
        /// </summary>
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "obnovik-wc-" + Guid.NewGuid().ToString("N"));
        private readonly string _OldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public WebCatcherTests()
        {
            Directory.CreateDirectory(_Dir);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_Dir, "config"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _OldConfig);
        }

        /// <summary>
        /// Saves text under the test folder and returns the full path, used for pages, selections
        /// and screenshots.
        /// </summary>
        private string Write(string name, string text)
        {
            string file = Path.Combine(_Dir, name);
            File.WriteAllText(file, text);
            return file;
        }

        /// <summary>
        /// A LoginOn section with a user makes the capture treat the user as signed in; the
        /// signed-out test skips this.
        /// </summary>
        private static void SignIn()
        {
            string property = CommonDefine.GetMindCloudPropertyFile();
            Directory.CreateDirectory(Path.GetDirectoryName(property));
            File.WriteAllText(property, "[LoginOn]\r\nuser=alice\r\n");
        }

        /// <summary>Chrome 扩展传来的截图：一个 data URI</summary>
        private string WriteShot()
        {
            // The extension's screenshot arrives as a text file holding a PNG data URI, here of a
            // blank 64×48 bitmap.
            using (Bitmap bmp = new Bitmap(64, 48))
            using (MemoryStream png = new MemoryStream())
            {
                bmp.Save(png, ImageFormat.Png);
                return Write("shot.txt", "data:image/png;base64," + Convert.ToBase64String(png.ToArray()));
            }
        }

        /// <summary>
        /// Names are sorted ordinally so the comparison does not depend on the order the archive
        /// stores entries in.
        /// </summary>
        private static List<string> Entries(string clip)
        {
            List<string> names = new List<string>();
            using (ZipFile zip = new ZipFile(clip))
            {
                foreach (ZipEntry e in zip)
                {
                    names.Add(e.Name);
                }
            }
            names.Sort(StringComparer.Ordinal);
            return names;
        }

        /// <summary>
        /// The main resource's data element holds the page HTML as base64 of UTF-8 bytes; this
        /// decodes it back to a string.
        /// </summary>
        private static string MainResourceHtml(string contentXml)
        {
            XmlDocument xml = new XmlDocument();
            xml.Load(contentXml);
            string data = xml.SelectSingleNode("/Archive/mainResource/ArchiveResource/data").InnerText;
            return Encoding.UTF8.GetString(Convert.FromBase64String(data));
        }

        [Fact]
        public void Type3_PackedArgument_SavesTheClipIntoTheCategoryAndCleansUp()
        {
            SignIn();
            // The category folder is created beforehand; the clip goes there because the catcher
            // is given its name.
            Directory.CreateDirectory(Path.Combine(CommonDefine.GetDataPath(), "工作"));
            string page = Write("page.html", PAGE);
            string shot = WriteShot();

            // All arguments arrive packed into one string: mode, quoted URL, quoted title with a
            // space, page file, screenshot file and charset; the quotes must keep "Bridge news"
            // whole.
            WebParser.InitArgs(new[] { "3 \"" + URL + "\" \"Bridge news\" " + page + " " + shot + " utf-8" });
            // GetWebParser is called before InitData here, so the instance it returns is the one
            // InitData later fills.
            WebParser parser = WebParser.GetWebParser();
            WebParser.InitData();
            parser.CaptureWebScreen();
            // Capture.InitDataForChrome: the page goes through the editor's DOM before the save
            HtmlEditor editor = new HtmlEditor();
            editor.Encoding = parser.GetCharset();
            editor.HtmlCode = parser.HtmlDoc.HtmlCode;
            parser.SetHtmlDocument(editor.Document.DomDocument);
            WebCatcher catcher = new WebCatcher(parser.GetUrl(), parser.GetTitle(), "工作");
            Assert.Equal(CommonDefine.Result.SUCCESS, catcher.Save());
            // Clean and Close must remove the temp files and the input files that the last two
            // assertions check.
            catcher.Clean();
            parser.Close();

            string clip = Assert.Single(Directory.GetFiles(Path.Combine(CommonDefine.GetDataPath(), "工作"), "*.clip"));
            // The file name ends with a space and the title from the packed argument.
            Assert.EndsWith(" Bridge news.clip", clip);
            Assert.Equal(new[] { "document.xml", "eclip/config.xml", "eclip/content.txt", "eclip/content.xml",
                "preview/big_thumbnail.jpg", "preview/thumbnail.jpg" }, Entries(clip));
            string dir = Path.Combine(_Dir, "clip");
            new FastZip().ExtractZip(clip, dir, null);
            // Heading and paragraph are separated by a blank line with CRLF breaks, and the script
            // text is absent.
            Assert.Equal("Bridge\r\n\r\nBridge reopens on Monday.", File.ReadAllText(Path.Combine(dir, "eclip", "content.txt")).Trim());
            using (Bitmap big = new Bitmap(Path.Combine(dir, "preview", "big_thumbnail.jpg")))
            {
                Assert.Equal(800, big.Width);
            }
            // The data temp folder must still exist and be empty; GetFileSystemEntries throws if
            // the folder is missing.
            Assert.Empty(Directory.GetFileSystemEntries(CommonDefine.GetDataTempPath()));
            Assert.False(File.Exists(page) || File.Exists(shot));
        }

        [Fact]
        public void Type4_SavesTheSelectionAsEditedInTheEditor()
        {
            SignIn();
            string selection = Write("sel.html", "<p>Selected <b>part</b></p>");

            // Mode 4 passes the selection as a separate HTML file, so IsSelected must be true.
            WebParser.InitArgs(new[] { "4", URL, "Part", selection, "utf-8" });
            WebParser parser = WebParser.GetWebParser();
            WebParser.InitData();
            Assert.True(parser.IsSelected);
            HtmlEditor editor = new HtmlEditor();
            // The size is set before WebScreenRectangle is read for the screenshot area.
            editor.Size = new Size(320, 240);
            editor.Encoding = parser.GetCharset();
            editor.HtmlCode = parser.HtmlDoc.HtmlCode;
            // The appended paragraph is an edit made in the editor; the saved HTML must include
            // it.
            editor.HtmlCode += "<p>Added</p>";
            // Capture.btCapture_Click with a selection
            parser.CaptureWebScreen(editor.WebScreenRectangle);
            // The edited HTML replaces the parser's document before the catcher reads it.
            parser.HtmlDoc.HtmlCode = editor.HtmlCode;
            WebCatcher catcher = new WebCatcher(parser.GetUrl(), parser.GetTitle(), "");
            Assert.Equal(CommonDefine.Result.SUCCESS, catcher.Save());
            catcher.Clean();

            string clip = Assert.Single(Directory.GetFiles(CommonDefine.GetDataPath(), "*.clip"));
            string dir = Path.Combine(_Dir, "clip");
            new FastZip().ExtractZip(clip, dir, null);
            // The main resource is exactly the selection followed by the added paragraph, with no
            // page wrapper.
            Assert.Equal("<p>Selected <b>part</b></p><p>Added</p>", MainResourceHtml(Path.Combine(dir, "eclip", "content.xml")));
        }

        [Fact]
        public void Type3_EmptyTitle_OpensTheDialogAndSavesOnceATitleIsTyped()
        {
            SignIn();
            // An empty title makes the form show its dialog instead of saving at once.
            WebParser.InitArgs(new[] { "3", URL, "", Write("page.html", "<html><body><p>Untitled</p></body></html>"), WriteShot(), "utf-8" });
            Capture capture = null;
            // capture is assigned on the UI thread and read by the test thread only after the
            // preview appears, by which time the form exists.
            Thread ui = new Thread(() =>
            {
                capture = new Capture("", URL);
                Application.Run(capture);
            });
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // 对话框再次显示时先拍预览图（Capture.ShowOrClose）；解析失败则直接关闭
            string temp = CommonDefine.GetDataTempPath();
            // Waits until a .jpg appears in the data temp folder or the UI thread ends.
            while (ui.IsAlive && !(Directory.Exists(temp) && Directory.GetFiles(temp, "*.jpg").Length > 0))
            {
                Thread.Sleep(100);
            }
            // A finished thread here means the form closed instead of showing the dialog.
            Assert.True(ui.IsAlive);
            Button save = (Button)capture.Controls.Find("btCapture", true)[0];
            Control title = capture.Controls.Find("txtTitle", true)[0];
            // 提示窗口的结束消息由工作线程的 End 发出，也要在界面线程上写入
            Form bar = (Form)typeof(Capture).GetField("_ProgressBar", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(capture);
            List<Thread> writers = new List<Thread>();
            // Invoke runs the block on the UI thread, where controls may be touched, and waits for
            // it to finish.
            capture.Invoke(new MethodInvoker(() =>
            {
                // While the title is still empty the save button is disabled.
                Assert.False(save.Enabled);
                // Each change of the tooltip text records the thread that made it.
                bar.Controls.Find("lbTooltip", true)[0].TextChanged += (s, e) => writers.Add(Thread.CurrentThread);
                title.Text = "Typed";
                save.PerformClick();
            }));
            Assert.True(ui.Join(60000));
            // Exactly two tooltip writes are expected, and Assert.Same checks that each came from
            // the UI thread object itself.
            Assert.Equal(2, writers.Count);
            Assert.All(writers, t => Assert.Same(ui, t));

            string clip = Assert.Single(Directory.GetFiles(CommonDefine.GetDataPath(), "*.clip"));
            // The clip is named after the typed title.
            Assert.EndsWith(" Typed.clip", clip);
        }

        [Fact]
        public void NotSignedIn_CaptureStartsTheClientClosesAndSavesNothing()
        {
            // The loop climbs from the test binaries' folder through parent folders until one
            // contains the client directory; TrimEnd drops a trailing slash, since
            // GetDirectoryName of a path ending in a slash returns that same folder.
            string stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(stubs, "stubs", "mindcloud-client")))
            {
                stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
            }
            string path = Environment.GetEnvironmentVariable("PATH");
            // The client folder is put first on PATH, with the Unix ':' separator, so that is the
            // client the form starts when it finds no sign-in.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs", "mindcloud-client") + ":" + path);
            string selection = Write("sel.html", "<p>Selected</p>");
            Exception error = null;
            try
            {
                WebParser.InitArgs(new[] { "4", URL, "Part", selection, "utf-8" });
                Thread ui = new Thread(() =>
                {
                    // An exception on the UI thread is kept so the test thread can assert that
                    // none occurred.
                    try { Application.Run(new Capture("Part", URL)); }
                    catch (Exception e) { error = e; }
                });
                ui.SetApartmentState(ApartmentState.STA);
                ui.Start();
                Assert.True(ui.Join(60000));
            }
            finally
            {
                // PATH is restored in finally so later tests do not find the client folder first.
                Environment.SetEnvironmentVariable("PATH", path);
            }

            Assert.Null(error);
            // The client is expected to leave started.log beside the property file; it starts
            // separately, so the loop waits up to 5 seconds (50 × 100 ms).
            string started = Path.Combine(Path.GetDirectoryName(CommonDefine.GetMindCloudPropertyFile()), "started.log");
            for (int i = 0; i < 50 && !File.Exists(started); i++)
            {
                Thread.Sleep(100);
            }
            Assert.True(File.Exists(started));
            Assert.False(Directory.Exists(CommonDefine.GetDataPath()) && Directory.GetFiles(CommonDefine.GetDataPath(), "*.clip").Length > 0);
            // The selection file passed in is deleted even though nothing was saved.
            Assert.False(File.Exists(selection));
        }

        /// <summary>
        /// Valid cases are an http URL and a file URL; empty or blank strings give URL_EMPTY; a URL
        /// without a scheme, a bare path and an ftp URL give URL_INVALID.
        /// </summary>
        [Theory]
        [InlineData(URL, CommonDefine.Result.OK)]
        [InlineData("file:///tmp/page.html", CommonDefine.Result.OK)]
        [InlineData("", CommonDefine.Result.URL_EMPTY)]
        [InlineData("  ", CommonDefine.Result.URL_EMPTY)]
        [InlineData("news.example.com/a.html", CommonDefine.Result.URL_INVALID)]
        [InlineData("/tmp/page.html", CommonDefine.Result.URL_INVALID)]
        [InlineData("ftp://news.example.com/a.html", CommonDefine.Result.URL_INVALID)]
        public void UrlCheck_OneResultServesParserCaptureAndSave(string url, CommonDefine.Result expected)
        {
            // Mode 4 gets a real selection file, so a failed parse can only come from the URL.
            string selection = Write("sel.html", "<p>x</p>");

            Assert.Equal(expected, HtmlUtil.CheckURL(url));
            // WebParser compares with OK, Capture with SUCCEED, WebCatcher with SUCCESS
            WebParser.InitArgs(new[] { "4", url, "T", selection, "utf-8" });
            Assert.Equal(expected != CommonDefine.Result.OK, WebParser.GetWebParser().IsFailed);
            // For a valid URL, CheckURL's OK must compare equal to SUCCEED, so the parser's test
            // against OK and the form's test against SUCCEED agree.
            Assert.Equal(expected == CommonDefine.Result.OK, HtmlUtil.CheckURL(url) == CommonDefine.Result.SUCCEED);
            if (expected != CommonDefine.Result.OK)
            {
                // For any rejected URL the catcher refuses to save and reports WEB_ERROR.
                Assert.Equal(CommonDefine.Result.WEB_ERROR, new WebCatcher(url, "T", "").Save());
            }
        }

        /// <summary>像 WebCatcher 那样把页面存进 eclip 文件夹</summary>
        private HtmlInfo EclipInfo(string page)
        {
            // The layout matches the catcher's: content.html and content.xml in an eclip folder,
            // with resources in a files subfolder referred to by the relative name files.
            string eclip = Path.Combine(_Dir, "eclip");
            Directory.CreateDirectory(eclip);
            HtmlInfo info = new HtmlInfo();
            // CurrentUrl is the page's file URL, so relative references such as s.css and p.png
            // resolve to files beside it in the test folder.
            info.CurrentUrl = new Uri(page).AbsoluteUri;
            info.HtmlFullName = Path.Combine(eclip, "content.html");
            info.ResourcePath = "files";
            info.ResourceFullPath = Path.Combine(eclip, "files");
            info.ContentXmlFullName = Path.Combine(eclip, "content.xml");
            return info;
        }

        [Fact]
        public void Archive_EmbedsLocalCssAndImagesAndRewritesTheirReferences()
        {
            string html = "<html><head><link rel=\"stylesheet\" href=\"s.css\"></head><body><img src=\"p.png\"></body></html>";
            string page = Write("page.html", html);
            Write("s.css", "body{color:red}");
            using (Bitmap bmp = new Bitmap(8, 8))
            {
                bmp.Save(Path.Combine(_Dir, "p.png"), ImageFormat.Png);
            }
            HtmlInfo info = EclipInfo(page);
            HtmlDoc doc = new HtmlDoc(new mshtml.HTMLDocumentClass(html, info.CurrentUrl));

            Archive archive = new Archive(info, doc);
            // Save writes the HTML and content.xml; FormatXMl then rewrites the XML so that the
            // file has exactly two lines.
            archive.Save();
            archive.FormatXMl();

            Assert.Equal(2, File.ReadAllLines(info.ContentXmlFullName).Length);
            // The main resource holds the HTML exactly as HtmlDoc reports it.
            Assert.Equal(doc.HtmlCode, MainResourceHtml(info.ContentXmlFullName));
            XmlDocument xml = new XmlDocument();
            xml.Load(info.ContentXmlFullName);
            XmlNodeList subs = xml.SelectNodes("/Archive/subresources/ArchiveResource");
            Assert.Equal(2, subs.Count);
            Func<XmlNode, string, string> text = (n, tag) => Encoding.UTF8.GetString(Convert.FromBase64String(n.SelectSingleNode(tag).InnerText));
            // Subresources come in document order, stylesheet then image; every field is base64,
            // and the stylesheet's MIME type is application/css.
            Assert.Equal(new[] { "s.css", "application/css", "body{color:red}" },
                new[] { text(subs[0], "url"), text(subs[0], "mimeType"), text(subs[0], "data") });
            Assert.Equal(new[] { "p.png", "image/png" }, new[] { text(subs[1], "url"), text(subs[1], "mimeType") });
            // For the image, the data is only checked to be present.
            Assert.NotEmpty(subs[1].SelectSingleNode("data").InnerText);
            string rewritten = File.ReadAllText(info.HtmlFullName);
            // In the rewritten HTML, references point into the files folder with a backslash
            // separator.
            Assert.Contains("href=\"files\\s.css\"", rewritten);
            Assert.Contains("src=\"files\\p.png\"", rewritten);
        }

        [Fact]
        public void Archive_KeepsTheEncodingOfAWindows1252PageAndItsCss()
        {
            // windows-1252 的 BodyName 是 iso-8859-1，其中没有 €
            Encoding cp1252 = Encoding.GetEncoding("windows-1252");
            // The page declares windows-1252 and contains the euro sign, a single byte in that
            // encoding; the stylesheet is written in the same encoding.
            string html = "<html><head><meta charset=\"windows-1252\"><link rel=\"stylesheet\" href=\"s.css\"></head><body><p>5 \u20ac</p></body></html>";
            string page = Path.Combine(_Dir, "page.html");
            File.WriteAllText(page, html, cp1252);
            File.WriteAllText(Path.Combine(_Dir, "s.css"), "p:after{content:\"\u20ac\"}", cp1252);
            HtmlInfo info = EclipInfo(page);
            HtmlDoc doc = new HtmlDoc(new mshtml.HTMLDocumentClass(html, info.CurrentUrl));

            new Archive(info, doc).Save();

            XmlDocument xml = new XmlDocument();
            xml.Load(info.ContentXmlFullName);
            // The union selects the main resource and every subresource, so both the page and its
            // stylesheet are checked.
            foreach (XmlNode res in xml.SelectNodes("/Archive/mainResource/ArchiveResource | /Archive/subresources/ArchiveResource"))
            {
                Func<string, byte[]> field = tag => Convert.FromBase64String(res.SelectSingleNode(tag).InnerText);
                // textEncoding holds the encoding name as base64; it must resolve to windows-1252
                // itself, and decoding data with it must give back the euro sign.
                Encoding named = Encoding.GetEncoding(cp1252.GetString(field("textEncoding")));
                Assert.Equal(cp1252.WebName, named.WebName);
                Assert.Contains("\u20ac", named.GetString(field("data")));
            }
        }
    }
}
