/*
 * Handles open types "3" and "4", where the page content arrives as files named in the arguments
 * rather than from a live browser window. InitArgs reads the saved page path, the charset and, for
 * type "3", an image stream path. InitHtmlDocument loads the page file's text into an HtmlDoc and,
 * for type "4", marks it as a selection. Only type "3" produces screenshot images, decoded from
 * the image stream file. Close also deletes these input files and the MHTML parser's working
 * folder.
 */
using System;
using System.Drawing;
using System.IO;
using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    public class WebParserChrome : WebParser
    {
        private string _ImageStreamFilePath;

        /// <summary>
        /// Argument layout: [1] URL, [2] title, [3] page file path; type "3" adds [4] image stream
        /// path and [5] charset, and type "4" has [4] charset. No browser handle is read.
        /// </summary>
        protected override void InitArgs()
        {
            _Url = "http://www.google.com.hk/";
            if (_Args != null && _Args.Length > 1)
            {
                _Url = _Args[1].ToString();
                if (HtmlUtil.CheckURL(_Url) != CommonDefine.Result.OK)
                {
                    // Returning here leaves MHtmlFilePath null, so the later File.ReadAllText
                    // throws and is caught, with IsFailed already set.
                    _IsFailed = true;
                    return;
                }
                if (_Args.Length > 2)
                {
                    _Title = _Args[2].ToString();
                }
            }

            MHtmlFilePath = _Args[3];

            if (OpenType == "3")
            {
                _ImageStreamFilePath = _Args[4];
                _Charset = _Args[5];
            }
            else if (OpenType == "4")
            {
                _Charset = _Args[4];
            }

            Logger.GetRoot().Debug("Url: " + _Url + "; Title: " + _Title + "; MHtmlFilePath: " + MHtmlFilePath + "; ImageStreamFilePath: " + _ImageStreamFilePath + "; Charset: " + _Charset);
        }

        /// <summary>
        /// No browser window or handle is involved; the document is built only from the page file's
        /// text and the charset argument.
        /// </summary>
        protected override void InitHtmlDocument()
        {
            try
            {
                if (OpenType == "3")
                {
                    // Other open types leave _HtmlDoc null and IsFailed unchanged.
                    _HtmlDoc = new HtmlDoc();
                    _HtmlDoc.CharSet = _Charset;
                    _HtmlDoc.HtmlCode = File.ReadAllText(MHtmlFilePath);
                }
                else if (OpenType == "4")
                {
                    _HtmlDoc = new HtmlDoc();
                    _HtmlDoc.CharSet = _Charset;
                    _HtmlDoc.HtmlCode = File.ReadAllText(MHtmlFilePath);
                    // Marking the document as selected makes IsSelected report true for type "4".
                    _HtmlDoc.IsSelected = true;
                }
            }
            catch (Exception e)
            {
                _IsFailed = true;
                Logger.GetRoot().Error("初始化HTML文档对象出错。", e);
            }
        }

        public override void CaptureWebScreen()
        {
            try
            {
                // Only type "3" carries an image stream, so other types produce no screenshot
                // files.
                if (OpenType != "3")
                {
                    return;
                }

                Size previewSize = new Size(PREVIEW_THUMBNAIL_WIDTH, PREVIEW_THUMBNAIL_HEIGHT);
                Size previewBigSize = new Size(PREVIEW_THUMBNAIL_BIG_WIDTH, PREVIEW_THUMBNAIL_BIG_HEIGHT);
                string picFullName = _ImageStreamFilePath + ".jpg";
                // The stream is decoded to a temp JPEG beside it (for example "img.bin" becomes
                // "img.bin.jpg"). That file is scaled into the big image and deleted, and the
                // small image is then scaled from the big one.
                MHtmlUtil.SaveImageFromBinary(_ImageStreamFilePath, picFullName);
                FileUtil.SaveThumbnailImage(picFullName, _PictureFullNameBig, previewBigSize);
                File.Delete(picFullName);
                FileUtil.SaveThumbnailImage(_PictureFullNameBig, _PictureFullName, previewSize);
                Logger.GetRoot().Info("抓图成功了。[" + _PictureFullName + "]");
            }
            catch (Exception e)
            {
                Logger.GetRoot().Error("抓图失败了。[" + _PictureFullName + "]", e);
            }
        }

        /// <summary>
        /// Also removes the saved page file, the image stream file with its temporary JPEG and the
        /// MHTML parser's working folder. Each removal has its own try block so one failure does
        /// not stop the rest.
        /// </summary>
        public override void Close()
        {
            // The base Close runs first to remove the shared temp images and the preview HTML.
            base.Close();

            try
            {
                if (MHtmlFilePath != null)
                {
                    File.Delete(MHtmlFilePath);
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Warn(MHtmlFilePath + "文件删除出错。", e);
            }
            try
            {
                if (_ImageStreamFilePath != null)
                {
                    File.Delete(_ImageStreamFilePath);
                    // The temp JPEG is deleted here too, in case capture stopped before it was
                    // removed.
                    File.Delete(_ImageStreamFilePath + ".jpg");
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Warn(_ImageStreamFilePath + "文件删除出错。", e);
            }

            // The parser is fetched outside the try so the catch block can report the folder path.
            MHtmlParser mparser = MHtmlParser.GetParser();
            try
            {
                // Each link of the chain is checked, so a missing parser or content skips the
                // deletion silently.
                if (mparser != null && mparser.MainContent != null && mparser.MainContent.BasePath != null && Directory.Exists(mparser.MainContent.BasePath))
                {
                    Directory.Delete(mparser.MainContent.BasePath, true);
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Warn("删除解析mhtml文件的临时目录[" + mparser.MainContent.BasePath + "]出错。", e);
            }
        }
    }
}
