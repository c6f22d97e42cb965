/*
 * Finds an open Internet Explorer window through ShellWindows. It then uses that window to copy
 * the current selection to the clipboard as CF_HTML, or to capture the window area to a JPEG. The
 * found window is kept in the static _Browser. GetHTMLDocument or GetHTMLDocumentFromIE must
 * therefore run before GetBrowserDocumentHwnd or the browser overload of CaptureWindow. Each
 * lookup replaces the previous result, including with null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Text;
using System.Windows.Forms;
using mshtml;
using SHDocVw;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// 从浏览器窗口抓取网页文档、选择内容及屏幕截图。
    /// </summary>
    public class CatcherUtil
    {
        /// <summary>
        /// 最近一次找到的浏览器窗口。
        /// </summary>
        private static IWebBrowser2 _Browser;

        #region 获取网页文档
        /// <summary>
        /// 取得指定浏览器窗口（先按句柄，再按网址）；找不到时返回null。
        /// </summary>
        public static IWebBrowser2 GetHTMLDocument(int browserHwnd, string url, ref CatchSource source)
        {
            IWebBrowser2 browser = GetHTMLDocumentFromIE(browserHwnd, url, ref source);
            if (browser == null)
            {
                Logger.GetRoot().Warn("当前未打开任何浏览器。[HWND=" + browserHwnd + "] [" + url + "]");
            }
            return browser;
        }

        /// <summary>
        /// 在打开的IE窗口（ShellWindows）中查找：句柄相同者优先，其次是网址相同的第一个窗口。
        /// </summary>
        public static IWebBrowser2 GetHTMLDocumentFromIE(int browserHwnd, string url, ref CatchSource source)
        {
            // Cleared first, so a failed lookup never leaves the previous window in place.
            _Browser = null;
            IWebBrowser2 urlBrowser = null;
            foreach (IWebBrowser2 ie in new ShellWindows())
            {
                // A handle match wins at once. A URL match is only remembered, since a later
                // window may still match the handle.
                if (ie.HWND == browserHwnd)
                {
                    _Browser = ie;
                    break;
                }
                if (urlBrowser == null && string.Equals(ie.LocationURL, url, StringComparison.OrdinalIgnoreCase))
                {
                    urlBrowser = ie;
                }
            }
            if (_Browser == null)
            {
                _Browser = urlBrowser;
            }
            if (_Browser != null)
            {
                // source is written only on success; on failure the caller's value stays as it
                // was.
                source = CatchSource.IE;
                Logger.GetRoot().Info("找到IE窗口。[HWND=" + _Browser.HWND + "] [" + _Browser.LocationURL + "]");
            }
            return _Browser;
        }

        /// <summary>
        /// 找到的浏览器窗口的文档句柄；没有时为IntPtr.Zero。
        /// </summary>
        public static IntPtr GetBrowserDocumentHwnd(int browserHwnd, CatchSource source)
        {
            if (_Browser == null)
            {
                return IntPtr.Zero;
            }
            return new IntPtr(_Browser.HWND);
        }
        #endregion

        #region 剪贴板
        /// <summary>
        /// 把浏览器中选择的内容以HTML格式放到剪贴板。
        /// </summary>
        public static void CopySelectionToClipboard(IWebBrowser2 browser)
        {
            HTMLDocument doc = browser.Document as HTMLDocument;
            IHTMLTxtRange range = doc.selection.createRange() as IHTMLTxtRange;
            // Clipboard calls need an STA thread. The fragment is wrapped in a CF_HTML envelope
            // first.
            Clipboard.SetData(DataFormats.Html, GetClipboardHtml(range.htmlText));
        }

        /// <summary>
        /// 清除复制选择内容时放到剪贴板的数据。
        /// </summary>
        public static void ResetClipboard()
        {
            // Clears the whole clipboard, whatever was put there.
            Clipboard.Clear();
        }

        /// <summary>
        /// 剪贴板HTML格式（CF_HTML）：描述头中的位置是UTF-8字节数。
        /// </summary>
        private static string GetClipboardHtml(string fragment)
        {
            const string header = "Version:0.9\r\nStartHTML:{0:D10}\r\nEndHTML:{1:D10}\r\nStartFragment:{2:D10}\r\nEndFragment:{3:D10}\r\n";
            string pre = "<html><body>\r\n<!--StartFragment-->";
            string post = "<!--EndFragment-->\r\n</body></html>";
            // D10 pads every offset to ten digits, so the header length is fixed and can be
            // measured with zeros before the real offsets are known.
            int headerLength = string.Format(header, 0, 0, 0, 0).Length;
            int startFragment = headerLength + Encoding.UTF8.GetByteCount(pre);
            int endFragment = startFragment + Encoding.UTF8.GetByteCount(fragment);
            int endHtml = endFragment + Encoding.UTF8.GetByteCount(post);
            // Example: the header is 105 bytes and pre is 34. A fragment of <b>中</b> is 10 bytes,
            // because 中 takes 3. With post at 34, this gives StartFragment 139, EndFragment 149
            // and EndHTML 183.
            return string.Format(header, headerLength, endHtml, startFragment, endFragment) + pre + fragment + post;
        }
        #endregion

        #region 截图
        /// <summary>
        /// 截取浏览器文档窗口所在的屏幕区域。
        /// </summary>
        public static void CaptureWindow(HTMLDocument doc, IntPtr docHwnd, string file, Size size)
        {
            IWebBrowser2 browser = _Browser;
            if (browser == null)
            {
                Logger.GetRoot().Error("无法获取浏览器窗口。[HWND=" + docHwnd + "]");
                return;
            }
            // Uses the browser's Left, Top, Width and Height, so the whole window is captured,
            // frame included, not only the page area.
            CaptureWindow(new Rectangle(browser.Left, browser.Top, browser.Width, browser.Height), size, file);
        }

        /// <summary>
        /// 截取屏幕区域，缩放为指定大小，保存为JPEG文件。
        /// </summary>
        public static void CaptureWindow(Rectangle screenRect, Size size, string file)
        {
            // A zero or negative width or height makes the Bitmap constructor throw.
            using (Bitmap screen = new Bitmap(screenRect.Width, screenRect.Height))
            {
                using (Graphics g = Graphics.FromImage(screen))
                {
                    g.CopyFromScreen(screenRect.Location, Point.Empty, screenRect.Size);
                }
                using (Image image = FileUtil.GetThumbnailImage(screen, size))
                {
                    image.Save(file, ImageFormat.Jpeg);
                }
            }
        }
        #endregion
    }
}
