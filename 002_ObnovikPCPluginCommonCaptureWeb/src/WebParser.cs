/*
 * Collects a web page for clipping. A static factory parses the command-line arguments, chooses
 * this class or the Chrome subclass by open type, and keeps the one instance it creates. InitArgs
 * sets up temp file names and reads the URL, title and browser window handle. InitData then gets
 * the page's DOM through COM, wraps it in HtmlDoc, and derives the title and charset.
 * CaptureWebScreen renders big and small JPEGs in the temp folder, SaveWebScreen moves them to
 * their final names, and Close deletes whatever temp files remain.
 */
using System;
using Obnovik.PCPlugin.Util;
using mshtml;
using Microsoft.Win32;
using System.IO;
using System.Runtime.InteropServices;
using SHDocVw;
using System.Threading;
using System.Drawing;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    public class WebParser
    {
        //预览图片拆分大小。
        protected static readonly int PREVIEW_THUMBNAIL_WIDTH = int.Parse(Obnovik.PCPlugin.Util.Config.Get("clip.preview.thumbnail.width"));

        protected static readonly int PREVIEW_THUMBNAIL_HEIGHT = int.Parse(Obnovik.PCPlugin.Util.Config.Get("clip.preview.thumbnail.height"));

        //网页预览图片大小。
        protected static readonly int PREVIEW_THUMBNAIL_BIG_WIDTH = int.Parse(Obnovik.PCPlugin.Util.Config.Get("clip.preview.big_thumbnail.width"));

        protected static readonly int PREVIEW_THUMBNAIL_BIG_HEIGHT = int.Parse(Obnovik.PCPlugin.Util.Config.Get("clip.preview.big_thumbnail.height"));

        /// <summary>
        /// The shared instance created by the static InitArgs; it is null until InitArgs has run.
        /// </summary>
        private static WebParser _WebParser = null;

        protected string[] _Args;
        protected string _Url = "";
        private string _OpenType;
        protected string _Title = "";
        protected string _Charset;
        private int _BrowserHWND;
        protected string _PictureFullName;
        protected string _PictureFullNameBig;
        private string _PreviewHtmlFullName;
        protected HtmlDoc _HtmlDoc;
        /// <summary>
        /// Window handle of the browser's document control, used for window capture; IntPtr.Zero
        /// means it was not found.
        /// </summary>
        private IntPtr _DocHwnd = IntPtr.Zero;
        protected bool _IsFailed;

        private string _MHtmlFilePath;
        /// <summary>
        /// Set by InitData after InitHtmlDocument even when that step failed, so it means
        /// "attempted", not "succeeded".
        /// </summary>
        private bool _IsFinishInit;

        protected WebParser()
        { }

        public virtual string OpenType
        {
            get { return _OpenType; }
            set { _OpenType = value; }
        }

        public string MHtmlFilePath
        {
            get { return _MHtmlFilePath; }
            set { _MHtmlFilePath = value; }
        }

        public bool IsFinishInit
        {
            get { return _IsFinishInit; }
            set { _IsFinishInit = value; }
        }

        public static WebParser GetWebParser()
        {
            return _WebParser;
        }

        public static void InitArgs(string[] args)
        {
            Logger.GetRoot().Info("Arguments count: " + (args == null ? 0 : args.Length));
            string openType = "1";
            // A single argument is treated as a whole command line and split into separate
            // arguments by StringUtil.ParseArgs.
            if (args.Length == 1)
            {
                Logger.GetRoot().Info("Args: " + args[0]);
                args = StringUtil.ParseArgs(args[0]);
            }
            if (args != null && args.Length > 0)
            {
                // The first argument selects the open type; with no arguments the type stays "1".
                openType = args[0];
                Logger.GetRoot().Info("Open type: " + openType);
            }
            // Types "1" and "2" use this class and "3" and "4" use WebParserChrome. Any other
            // value creates no parser and leaves _WebParser as it was.
            switch (openType)
            { 
                case "1":
                case "2":
                    _WebParser = new WebParser();
                    break;
                case "3":
                case "4":
                    _WebParser = new WebParserChrome();
                    break;
            }
            _WebParser._OpenType = openType;
            _WebParser._Args = args;

            // InitArgsBefore runs first so the temp file paths exist even when the virtual
            // InitArgs returns early on a bad URL.
            _WebParser.InitArgsBefore();
            _WebParser.InitArgs();
        }

        private void InitArgsBefore()
        {
            string path = CommonDefine.GetDataTempPath();
            // If the temp directory cannot be created, the application's base directory is used
            // instead.
            if (!Directory.Exists(path))
            {
                try{ Directory.CreateDirectory(path); }
                catch (Exception e)
                {
                    Logger.GetRoot().Warn("无法生成临时目录：" + path, e);
                    path = AppDomain.CurrentDomain.BaseDirectory;
                }
            }
            // A millisecond timestamp gives three temp files one shared stem: stem.jpg,
            // stem_big.jpg and stem_preview.html.
            string fileName = DateTime.Now.ToString("yyyyMMddHHmmssfff");

            _PictureFullName = Path.Combine(path, fileName + ".jpg");
            _PictureFullNameBig = Path.Combine(path, fileName + "_big.jpg");

            _PreviewHtmlFullName = Path.Combine(path, fileName + "_preview.html");
        }

        protected virtual void InitArgs()
        {
            // Defaults used when the arguments do not supply a URL or handle.
            _BrowserHWND = 328558;
            _Url = "http://www.google.com.hk/";
            // Argument layout: [0] open type, [1] URL, [2] title, [3] browser window handle (open
            // type "1" only).
            if (_Args != null && _Args.Length > 1)
            {
                _Url = _Args[1].ToString();
                if (HtmlUtil.CheckURL(_Url) != CommonDefine.Result.OK)
                {
                    // Returning here skips the handle setup, so _BrowserHWND keeps its default.
                    _IsFailed = true;
                    return;
                }
                if (_Args.Length > 2)
                {
                    _Title = _Args[2].ToString();
                }
            }
            if (_OpenType == "1")
            {
                if (_Args != null && _Args.Length > 3)
                {
                    _BrowserHWND = int.Parse(_Args[3]);
                }
                else
                {
                    Logger.GetRoot().Warn("浏览器句柄参数不存在，取当前焦点窗口的句柄。");
                    _BrowserHWND = Win32API.GetForegroundWindow().ToInt32();
                }
            }
            else if (_OpenType == "2")
            {
                // Open type "2" always uses the foreground window and ignores any handle argument.
                _BrowserHWND = Win32API.GetForegroundWindow().ToInt32();
            }

            Logger.GetRoot().Debug("Url: " + _Url + "; Title: " + _Title + "; Browser HWND: " + _BrowserHWND);
        }

        public static void InitData()
        {
            // InitHtmlDocument runs first, then the finished flag is set, and title and charset
            // are derived only when the document was obtained.
            _WebParser.InitHtmlDocument();
            _WebParser.IsFinishInit = true;
            if (_WebParser.IsFailed)
            {
                return;
            }
            try
            {
                _WebParser.InitTitle();
                _WebParser.InitCharset();
            }
            catch (Exception error)
            {
                Logger.GetRoot().Error("根据HTMLDocument（_HtmlDoc）初始化相关数据出错。", error);
                _WebParser._IsFailed = true;
            }
        }

        protected virtual void InitHtmlDocument()
        {
            // Passed by ref so CatcherUtil reports which browser supplied the document; that value
            // drives the handle lookup and the IE retry below.
            CatchSource HtmlDocSource = CatchSource.Unknown;
            try
            {
                Logger.GetRoot().Info("正在获取HTML文档对象......");

                IWebBrowser2 browserCom = CatcherUtil.GetHTMLDocument(_BrowserHWND, _Url, ref HtmlDocSource);

                /* 获取浏览器HTMLDocument对象并保存 */
                if (browserCom == null) throw new Exception("当前未打开任何浏览器");

                mshtml.HTMLDocument domDocument = browserCom.Document as mshtml.HTMLDocument;

                if (domDocument == null) throw new Exception("当前未打开任何浏览器");

                Logger.GetRoot().Info("获取浏览器文档控件的句柄");
                _DocHwnd = CatcherUtil.GetBrowserDocumentHwnd(_BrowserHWND, HtmlDocSource);
                
                // When an IE document gives no control handle, the document is fetched again
                // directly from IE and the handle lookup is repeated once.
                if (_DocHwnd == IntPtr.Zero && HtmlDocSource == CatchSource.IE)
                {
                    Logger.GetRoot().Info("重新从IE获取HTML文档对象");
                    browserCom = CatcherUtil.GetHTMLDocumentFromIE(_BrowserHWND, _Url, ref HtmlDocSource);

                    /* 获取浏览器HTMLDocument对象并保存 */
                    if (browserCom == null) throw new Exception("当前未打开任何浏览器");

                    domDocument = browserCom.Document as mshtml.HTMLDocument;

                    if (domDocument == null) throw new Exception("当前未打开任何IE浏览器");
                    
                    Logger.GetRoot().Info("重新获取浏览器文档控件的句柄");
                    _DocHwnd = CatcherUtil.GetBrowserDocumentHwnd(_BrowserHWND, HtmlDocSource);
                }

                // Capture depends on this handle, so a missing handle counts as a failure even
                // when a document was found.
                if (_DocHwnd == IntPtr.Zero)
                {
                    throw new Exception("无法获取浏览器文档控件的句柄");    
                }

                if (domDocument != null)
                {
                    _IsFailed = false;
                    Logger.GetRoot().Debug("获取了HTMLDocument。");
                    _HtmlDoc = new HtmlDoc(domDocument);

                    // With a selection, the selection is copied to the clipboard and HtmlDoc.Reset
                    // is called while that copy is still on the clipboard. The clipboard is then
                    // reset and the document saved to the preview HTML path. Without a selection,
                    // SearchContent runs instead.
                    if (_HtmlDoc.IsSelected)
                    {
                        CatcherUtil.CopySelectionToClipboard(browserCom);
                        _HtmlDoc.Reset();
                        CatcherUtil.ResetClipboard();
                        _HtmlDoc.Save(_PreviewHtmlFullName);
                    }
                    else
                    {
                        _HtmlDoc.SearchContent();
                    }
                }
                else
                {
                    _IsFailed = true;
                    Logger.GetRoot().Error("无法获取HTMLDocument。");
                }
            }
            catch (Exception error)
            {
                Logger.GetRoot().Error("初始化HTML文档对象出错。", error);
                _IsFailed = true;
            }
        }

        protected virtual void InitTitle()
        {
            if (_HtmlDoc != null && _HtmlDoc.Document != null)
            {
                // The document's title and URL replace the argument values when the title equals
                // the URL, is empty, or differs from the page title. For example, an empty title
                // argument becomes the page's title.
                if (_Url == _Title || _Title == "" || _Title != _HtmlDoc.Document.title)
                {
                    _Title = _HtmlDoc.Document.title;
                    _Url = _HtmlDoc.Document.url;
                }
            }

            // Runs even when no document was obtained, so the argument title is still made valid.
            _Title = FileUtil.GetValidTitle(_Title);
        }

        protected virtual void InitCharset()
        {
            if (_HtmlDoc == null || _HtmlDoc.Document == null)
            {
                return;
            }
            // GetCharset returns this value only when _HtmlDoc is null; otherwise it prefers
            // HtmlDoc.CharSet.
            _Charset = HtmlUtil.GetCharSet(_HtmlDoc.Document);
        }

        public virtual void CaptureWebScreen()
        {
            // Rectangle.Empty selects capture of the document window rather than a screen area.
            CaptureWebScreen(Rectangle.Empty);
        }

        public virtual void CaptureWebScreen(Rectangle screenRect)
        {
            try
            {
                Size previewSize = new Size(PREVIEW_THUMBNAIL_WIDTH, PREVIEW_THUMBNAIL_HEIGHT);
                Size previewBigSize = new Size(PREVIEW_THUMBNAIL_BIG_WIDTH, PREVIEW_THUMBNAIL_BIG_HEIGHT);
                if (_OpenType == "1")
                {
                    Logger.GetRoot().Info("从工具栏打开, 抓图中...[" + _Url + "] [Browser HWND=" + _BrowserHWND + "]");
                    
                }
                else
                {
                    Logger.GetRoot().Info("从右键打开, 抓图中...[" + _Url + "] [Browser HWND=" + _BrowserHWND + "]");
                }
                // Either path writes the big image first; the small thumbnail is always derived
                // from the big one afterwards.
                if (screenRect.Equals(Rectangle.Empty))
                {
                    Obnovik.PCPlugin.Util.CatcherUtil.CaptureWindow(_HtmlDoc.Document, _DocHwnd, _PictureFullNameBig, previewBigSize);
                }
                else
                {
                    CatcherUtil.CaptureWindow(screenRect, previewBigSize, _PictureFullNameBig);
                }
                FileUtil.SaveThumbnailImage(_PictureFullNameBig, _PictureFullName, previewSize);
                Logger.GetRoot().Info("抓图成功了。[" + _PictureFullName + "]");
            }
            catch (Exception e)
            {
                Logger.GetRoot().Error("抓图失败了。[" + _PictureFullName + "]", e);
            }
        }

        public bool SaveWebScreen(string smallFullName, string bigFullName)
        {
            try
            {
                // The small image must already exist from an earlier capture; otherwise nothing is
                // moved.
                if (!File.Exists(_PictureFullName))
                {
                    Logger.GetRoot().Error("抓图失败了。");
                    return false;
                }

                // When HtmlDoc names a content image, it is downloaded over the small file. The
                // big image is regenerated from it, and then the small image is regenerated from
                // the big one.
                if (HtmlDoc != null && !string.IsNullOrEmpty(HtmlDoc.ContentImageUrl))
                {
                    Obnovik.PCPlugin.Util.HtmlUtil.SaveUrlToFile(HtmlDoc.ContentImageUrl, _PictureFullName);
                    
                    Size previewBigSize = new Size(PREVIEW_THUMBNAIL_BIG_WIDTH, PREVIEW_THUMBNAIL_BIG_HEIGHT);
                    FileUtil.SaveThumbnailImage(_PictureFullName, _PictureFullNameBig, previewBigSize);

                    Size previewSize = new Size(PREVIEW_THUMBNAIL_WIDTH, PREVIEW_THUMBNAIL_HEIGHT);
                    FileUtil.SaveThumbnailImage(_PictureFullNameBig, _PictureFullName, previewSize);
                }

                Logger.GetRoot().Info("正在保存抓图...[" + _PictureFullName + ", " + _PictureFullNameBig + "]");
                // File.Move throws if a destination already exists; that is caught and reported as
                // false. After a successful move, Close finds neither image to delete.
                File.Move(_PictureFullName, smallFullName);
                File.Move(_PictureFullNameBig, bigFullName);
                Logger.GetRoot().Info("保存抓图成功了。");
            }
            catch (Exception e)
            {
                Logger.GetRoot().Error("保存抓图失败了。[" + _Url + "]", e);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes the three temp files. Each deletion has its own try block, so one failure does
        /// not stop the others.
        /// </summary>
        public virtual void Close()
        {
            try
            {
                if (File.Exists(_PictureFullName))
                {
                    File.Delete(_PictureFullName);
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Warn(_PictureFullName + "文件删除出错。", e);
            }
            try
            {
                if (File.Exists(_PictureFullNameBig))
                {
                    File.Delete(_PictureFullNameBig);
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Warn(_PictureFullNameBig + "文件删除出错。", e);
            }
            try
            {
                if (File.Exists(_PreviewHtmlFullName))
                {
                    File.Delete(_PreviewHtmlFullName);
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Warn(_PreviewHtmlFullName + "文件删除出错。", e);
            }
        }

        public HtmlDoc HtmlDoc
        {
            get
            {
                return _HtmlDoc;
            }
            set
            {
                _HtmlDoc = value;
            }
        }

        public virtual string GetUrl()
        {
            return _Url;
        }
        public virtual string GetTitle()
        {
            return _Title;
        }

        public virtual string RegainTitle()
        {
            // Polls readyState every 50 ms for at most 60000 ms (1200 polls), then reinitialises
            // whether or not loading completed.
            int maxWaitTime = 60000;
            int waitTime = 0;
            while (!"complete".Equals(_HtmlDoc.Document.readyState) && waitTime< maxWaitTime)
            {
                Thread.Sleep(50);
                waitTime += 50;
                Logger.GetRoot().Debug("等待Html加载的时间：" + waitTime + "ms");
            }
            // InitData is static and works on the shared instance created by InitArgs.
            InitData();
            return _Title;
        }
        public virtual string GetHtmlText()
        {
            if (_HtmlDoc == null)
                return "";
            return _HtmlDoc.HtmlText;
        }
        public virtual string GetHtmlTextSpeedup()
        {
            // Returns at most the first 80 characters; a 200-character page gives 80, a
            // 50-character page gives all 50.
            string html = GetHtmlText();
            if (html != null)
            {
                if (html.Length > 80)
                {
                    return html.Substring(0, 80);
                }
                else
                {
                    return html;
                }
            }
            return "";
        }
        public virtual string GetCharset()
        {
            // The HtmlDoc charset takes precedence over the one stored by InitCharset or passed in
            // arguments.
            if (_HtmlDoc != null)
            {
                return _HtmlDoc.CharSet;
            }
            return _Charset;
        }
        public bool IsFailed
        {
            get { return _IsFailed; }
        }

        public bool IsSelected
        {
            get
            {
                return _HtmlDoc != null && _HtmlDoc.IsSelected;
            }
        }

        public string GetPreviewHtmlFullName()
        {
            return _PreviewHtmlFullName;
        }

        public void SetHtmlDocument(object domDocument)
        {
            // Stays marked failed unless the object is an mshtml HTMLDocument. In that case
            // _HtmlDoc and _DocHwnd are left unchanged.
            _IsFailed = true;
            mshtml.HTMLDocument doc = domDocument as mshtml.HTMLDocument;
            if (doc == null)
            {
                Logger.GetRoot().Warn("当前未打开任何浏览器");
                return;
            }
            _HtmlDoc = new HtmlDoc(doc);
            // No selection check is made here; SearchContent always runs on the new document.
            _HtmlDoc.SearchContent();
            _IsFailed = false;
            Logger.GetRoot().Debug("获取了HTMLDocument。");
       
        }
    }
}
