/*
 * Drives page capture in modes 1 and 2, where the page is found through a list of open browser
 * windows rather than passed as files. The constructor writes two pages and a window list and
 * points XDG_CONFIG_HOME and IESTUB_WINDOWS at this test's folder; xUnit creates a fresh instance
 * for every test and calls Dispose afterwards, which restores both variables and deletes the
 * folder. CaptureAndSave runs the parser and catcher in the order the capture form uses and
 * returns the unpacked clip for the tests to inspect. The last tests build ContentRuler objects
 * from small rule files and check which element's text and image each rule picks.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using ICSharpCode.SharpZipLib.Zip;
using Obnovik.CaptureWeb;
using Obnovik.PCPlugin.Common.CaptureWeb;
using Obnovik.PCPlugin.Util;
using Xunit;

namespace Obnovik.Tests
{
    /// <summary>
    /// WebCatcher 打开方式 1（工具栏）和 2（右键菜单）：从 IE 替身的窗口列表读取网页，
    /// 像 Capture 那样串起 WebParser 和 WebCatcher；以及这些工作所依赖的正文规则分支。
    /// </summary>
    [Collection("DataRoot")]
    public class WebCatcherIETests : IDisposable
    {
        /// <summary>
        /// The blockquote with id quote is the element window 1003 reports as selected, so its HTML
        /// and text are what the selection test expects in the clip.
        /// </summary>
        private const string PAGE = "<html><head><title>Bridge</title></head><body><p>Bridge reopens on Monday.</p>"
            + "<blockquote id=\"quote\"><p>Traffic <b>returns</b> soon.</p></blockquote></body></html>";

        /// <summary>
        /// A GUID in the name gives every test its own folder, which Dispose deletes recursively.
        /// </summary>
        private readonly string _Dir = Path.Combine(Path.GetTempPath(), "obnovik-ie-" + Guid.NewGuid().ToString("N"));
        private readonly string _OldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        private readonly string _OldList = Environment.GetEnvironmentVariable("IESTUB_WINDOWS");

        public WebCatcherIETests()
        {
            Directory.CreateDirectory(_Dir);
            File.WriteAllText(Path.Combine(_Dir, "a.html"), PAGE);
            File.WriteAllText(Path.Combine(_Dir, "b.html"), "<html><head><title>Other</title></head><body>x</body></html>");
            // Each line gives a window number, its URL and the page file; 1002 and 1003 show the
            // same page, with "-" for no selected element and "quote" for the blockquote.
            File.WriteAllText(Path.Combine(_Dir, "windows.txt"),
                "1001 http://news.example.com/b.html b.html\n"
                + "1002 http://news.example.com/a.html a.html - 0,0,320,240\n"
                + "1003 http://news.example.com/a.html a.html quote 0,0,320,240\n");
            // Both variables are process-wide, which is why the class sits in the DataRoot
            // collection and Dispose puts back the values saved by the field initialisers.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_Dir, "config"));
            Environment.SetEnvironmentVariable("IESTUB_WINDOWS", Path.Combine(_Dir, "windows.txt"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _OldConfig);
            Environment.SetEnvironmentVariable("IESTUB_WINDOWS", _OldList);
            Directory.Delete(_Dir, true);
        }

        /// <summary>
        /// Capture 的两步：解析（SAVE_WEB）并截图，然后保存（FOLLOW_ALERT）；返回解压后的网摘目录。
        /// </summary>
        private string CaptureAndSave(params string[] args)
        {
            // InitArgs must run before InitData, which reads the page of the window named in the
            // arguments; GetWebParser then returns the parsed result.
            WebParser.InitArgs(args);
            WebParser.InitData();
            WebParser parser = WebParser.GetWebParser();
            // IsFailed is true when the window cannot be found, and then there would be nothing to
            // save.
            Assert.False(parser.IsFailed);
            parser.CaptureWebScreen();
            // An empty category makes the clip land directly in the data path.
            Assert.Equal(CommonDefine.Result.SUCCESS, new WebCatcher(parser.GetUrl(), parser.GetTitle(), "").Save());

            // The first .clip file in the data path is taken, so each test relies on a single
            // save.
            string clip = Directory.GetFileSystemEntries(CommonDefine.GetDataPath(), "*.clip")[0];
            string dir = Path.Combine(_Dir, "unzipped");
            // A clip is a zip archive; FastZip unpacks all of it, with no file filter, into the
            // unzipped folder.
            new FastZip().ExtractZip(clip, dir, null);
            return dir;
        }

        [Fact]
        public void Type1_WithoutSelection_SavesPageTextAndScreenshotPreviews()
        {
            string clip = CaptureAndSave("1", "http://news.example.com/a.html", "Bridge", "1002");

            Assert.False(WebParser.GetWebParser().IsSelected);
            // Without a selection the saved text must equal the innerText of the whole body as
            // mshtml computes it for the same markup and URL; TrimEnd ignores whitespace after the
            // text.
            Assert.Equal(new mshtml.HTMLDocumentClass(PAGE, "http://news.example.com/a.html").body.innerText,
                File.ReadAllText(Path.Combine(clip, "eclip", "content.txt")).TrimEnd());
            // The thumbnail's file name and width both come from configuration keys, so the check
            // follows those settings.
            using (Bitmap small = new Bitmap(Path.Combine(clip, "preview", Config.Get("clip.preview.thumbnail"))))
            {
                Assert.Equal(int.Parse(Config.Get("clip.preview.thumbnail.width")), small.Width);
            }
        }

        [Fact]
        public void Type1_WithSelectedElement_SavesTheSelectionHtml()
        {
            string clip = CaptureAndSave("1", "http://news.example.com/a.html", "Bridge", "1003");

            Assert.True(WebParser.GetWebParser().IsSelected);
            XmlDocument xml = new XmlDocument();
            xml.Load(Path.Combine(clip, "eclip", "content.xml"));
            // The main resource's data field holds the saved HTML as base64 of UTF-8 bytes; with a
            // selection it is exactly the selected element's outer HTML.
            string data = xml.SelectSingleNode("/Archive/mainResource/ArchiveResource/data").InnerText;
            Assert.Equal("<blockquote id=\"quote\"><p>Traffic <b>returns</b> soon.</p></blockquote>",
                Encoding.UTF8.GetString(Convert.FromBase64String(data)));
            // The text file holds only the selection's text, with the inline b tag flattened.
            Assert.Equal("Traffic returns soon.", File.ReadAllText(Path.Combine(clip, "eclip", "content.txt")).TrimEnd());
        }

        [Fact]
        public void Type1_NamesFromTheTitleAndFromResourceUrlsStayInTheirFolders()
        {
            using (Bitmap bmp = new Bitmap(8, 8))
            {
                bmp.Save(Path.Combine(_Dir, "p.png"), ImageFormat.Png);
            }
            // The page sits two folders below the test folder, so the image path, which climbs
            // three levels from x/y/img, would reach p.png in the test folder if followed as
            // written.
            string page = Path.Combine(_Dir, "x", "y", "c.html");
            Directory.CreateDirectory(Path.GetDirectoryName(page));
            // 标题里的反斜杠；图片地址最后一个“/”之后的“..\”
            File.WriteAllText(page, "<html><head><title>AC\\DC</title></head><body><img src=\"img/..\\..\\..\\p.png\"></body></html>");
            // A new window 1004 showing this page is appended to the list, keyed by the page's
            // file URL.
            File.AppendAllText(Path.Combine(_Dir, "windows.txt"), "1004 " + new Uri(page).AbsoluteUri + " x/y/c.html\n");

            CaptureAndSave("1", new Uri(page).AbsoluteUri, "AC\\DC", "1004");

            // The backslash in the title "AC\DC" must become a space in the clip's file name, and
            // only one clip may exist.
            Assert.EndsWith(" AC DC.clip", Assert.Single(Directory.GetFiles(CommonDefine.GetDataPath(), "*.clip")));
            // The resource name taken from the image URL must not put p.png at the top of the data
            // temp folder.
            Assert.False(File.Exists(Path.Combine(CommonDefine.GetDataTempPath(), "p.png")));
        }

        [Fact]
        public void Type2_FindsTheWindowByUrl()
        {
            // Mode 2 passes only a URL and an empty title, with no window number, so the parser
            // must find the window by URL.
            WebParser.InitArgs(new[] { "2", "http://news.example.com/a.html", "" });
            WebParser.InitData();

            Assert.False(WebParser.GetWebParser().IsFailed);
            // The title comes from the page the matching window shows, since the arguments give
            // none.
            Assert.Equal("Bridge", WebParser.GetWebParser().GetTitle());
        }

        [Fact]
        public void UrlThatNoWindowShows_CaptureClosesWithoutDialogAndSavesNothing()
        {
            // A LoginOn section with a user makes the capture count as signed in, so the test
            // reaches the window lookup.
            string property = CommonDefine.GetMindCloudPropertyFile();
            Directory.CreateDirectory(Path.GetDirectoryName(property));
            File.WriteAllText(property, "[LoginOn]\r\nuser=alice\r\n");
            // Window 4242 is not in the list, so parsing fails.
            WebParser.InitArgs(new[] { "1", "http://news.example.com/gone.html", "Gone", "4242" });

            // Capture 自己关闭（Application.Run 返回），即没有打开对话框
            Thread ui = new Thread(() => Application.Run(new Capture("Gone", "http://news.example.com/gone.html")));
            // Windows Forms needs a single-threaded apartment, so the form runs its own message
            // loop on a new STA thread.
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            // Join returning true within 60 seconds shows the form closed itself; a dialog waiting
            // for input would keep the loop running past the timeout.
            Assert.True(ui.Join(60000));
            Assert.True(WebParser.GetWebParser().IsFailed);
            // Either the data path was never created or it holds no .clip file.
            Assert.False(Directory.Exists(CommonDefine.GetDataPath()) && Directory.GetFiles(CommonDefine.GetDataPath(), "*.clip").Length > 0);
        }

        /// <summary>
        /// Each call overwrites ContentRules.xml with the given website elements inside a rules
        /// root and loads a new ruler from it.
        /// </summary>
        private ContentRuler Rules(string websites)
        {
            string file = Path.Combine(_Dir, "ContentRules.xml");
            File.WriteAllText(file, "<rules>" + websites + "</rules>");
            return new ContentRuler(file);
        }

        /// <summary>
        /// The page offers a candidate for each rule kind: ids nav, main and pic, the name summary,
        /// a plain paragraph and one with class lead; the pic block holds an image and a caption.
        /// </summary>
        private const string RULE_PAGE = "<html><body><div id=\"nav\">Menu</div><div id=\"main\">Main text.</div>"
            + "<div name=\"summary\">Summary text.</div><p>Plain.</p><p class=\"lead\">Lead text.</p>"
            + "<div id=\"pic\"><img src=\"img/p.png\"><p>Caption.</p></div></body></html>";

        /// <summary>
        /// Rules match by id, by name, by tag with a class key, and by a chain of keys starting
        /// from the nav element; the class key value LEAD still matches class lead, so that
        /// comparison ignores case.
        /// </summary>
        [Theory]
        [InlineData("<textrule id=\"main\"/>", "Main text.")]
        [InlineData("<textrule name=\"summary\"><key attrName=\"{div}\" attrValue=\"0\"/></textrule>", "Summary text.")]
        [InlineData("<textrule tagName=\"p\"><key attrName=\"class\" attrValue=\"LEAD\"/></textrule>", "Lead text.")]
        [InlineData("<textrule id=\"nav\" findType=\"3\"><key attrName=\"{div}\" attrValue=\"3\" findType=\"4\">"
            + "<key attrName=\"{p}\" attrValue=\"0\"/></key></textrule>", "Caption.")]
        public void ContentRule_FindsTextByIdNameOrTag(string rule, string text)
        {
            ContentRuler ruler = Rules("<website>" + rule + "</website>");
            // A website element without a url applies to every page; here it is the only rule set.
            ruler.SearchContent(new mshtml.HTMLDocumentClass(RULE_PAGE, "http://news.example.com/a.html"));

            Assert.Equal(text, ruler.ContentText);
        }

        [Fact]
        public void ContentRule_SiteRuleComesFirstAndTheGlobalRuleFillsTheRest()
        {
            // The first website has no url and applies everywhere, giving the nav text and the pic
            // image; the second applies only to news.example.com and gives the main text.
            string websites = "<website><textrule id=\"nav\"/><imagerule id=\"pic\"/></website>"
                + "<website url=\"http://news.example.com\"><textrule id=\"main\"/></website>";

            ContentRuler news = Rules(websites);
            news.SearchContent(new mshtml.HTMLDocumentClass(RULE_PAGE, "http://news.example.com/a.html"));
            ContentRuler other = Rules(websites);
            // The blog page matches no site rule, so only the global rule applies and the text
            // comes from nav.
            other.SearchContent(new mshtml.HTMLDocumentClass(RULE_PAGE, "http://blog.example.org/a.html"));

            Assert.Equal("Main text.", news.ContentText);
            Assert.Equal("http://news.example.com/img/p.png", news.ContentImageUrl);
            Assert.Equal("Menu", other.ContentText);
            // 同一个 ruler 再搜索别的网页，不留上一页的结果
            news.SearchContent(new mshtml.HTMLDocumentClass(RULE_PAGE, "http://blog.example.org/a.html"));
            Assert.Equal("Menu", news.ContentText);
            // A page with an empty body matches no rule, and both results must be null rather than
            // kept from the previous search.
            news.SearchContent(new mshtml.HTMLDocumentClass("<html><body></body></html>", "http://blog.example.org/b.html"));
            Assert.Null(news.ContentText);
            Assert.Null(news.ContentImageUrl);
        }
    }
}
