/*
 * Saves the page held by the shared WebParser as a zipped .clip package. The constructor fixes the
 * final package path. Save checks the URL, then builds a temporary folder and zips it to the final
 * location. That folder holds an eclip folder (HTML copy, content XML, resource files, page text
 * and config), preview thumbnails and a document file. WebParser must already hold the page being
 * clipped. Clean removes the temporary folder and is never called by Save.
 */
namespace Obnovik.PCPlugin.Common.CaptureWeb
{
	using System;
	using System.IO;
    using System.Text;

    using Obnovik.PCPlugin.Util;

    public class WebCatcher
	{
		/// <summary>
		/// Data and temp roots are read once, when the object is created.
		/// </summary>
		private string _DefaultSavePath = CommonDefine.GetDataPath();
		private string _DefaultSaveTempPath = CommonDefine.GetDataTempPath();
		private string _PreviewThumbnailPath;
		private string _ClipPathName;

		private string _ClipFullPath = "";
		private string _ClipTempFullPath = "";
		private string _EclipFullPath="";
		private string _ResourceFullPath = "";
		private string _HtmlFullName = "";
		private string _ContentXmlFullName = "";

		private string _Url = "";
		private string _Title = "";
		private string _Tags = "";

		public WebCatcher(string url, string title, string tags)
		{
			_Url = url;
			_Title = title;
			_Tags = tags;

			this.InitClipPath();
		}

        private String SortTag(String[] tags)
        {
            var list = new System.Collections.ArrayList();
            list.AddRange(tags);
            list.Sort();
            String ret = list[0].ToString();
            for (int i = 1; i < list.Count; i++)
            {
                ret = ret + ";" + list[i];
            }

            return ret;
        }

		private void InitClipPath()
		{
            Logger.GetRoot().Debug("初始化clip文件夹");
            
			// The package name is a time string, a space, the title cleaned by
			// FileUtil.GetValidFileName with backslashes turned into spaces, and '.clip'.
			_ClipPathName = StringUtil.GetTimeStr4Base64() + " " + FileUtil.GetValidFileName(_Title).Replace('\\', ' ') + ".clip";
			
		    // The package goes under '<data>\<tags>\', or straight under the data folder when tags
		    // is empty.
		    _ClipFullPath = _DefaultSavePath + @"\" + (_Tags != "" ? _Tags + @"\" : "") + _ClipPathName;


            Logger.GetRoot().Debug("初始化clip文件夹: " + _ClipPathName);
		}

		/// <summary>
		/// Returns WEB_ERROR only when the URL check fails. After that, the first failing step
		/// stops the run with CLIP_ERROR and leaves the temporary folder for Clean. CreateDir must
		/// run first because it sets every path the later steps use.
		/// </summary>
		public CommonDefine.Result Save()
		{
			CommonDefine.Result result = CommonDefine.Result.WEB_ERROR;
			if (CommonDefine.Result.SUCCESS == HtmlUtil.CheckURL(_Url))
			{
				if (!this.CreateDir()) return CommonDefine.Result.CLIP_ERROR;
				if (!this.SaveWebScreen()) return CommonDefine.Result.CLIP_ERROR;
				if (!this.CreateHtmlFile()) return CommonDefine.Result.CLIP_ERROR;
				if (!this.WriteContentTxt()) return CommonDefine.Result.CLIP_ERROR;
                if (!this.WriteDocumentXml()) return CommonDefine.Result.CLIP_ERROR;
                if (!this.WriteConfigXml()) return CommonDefine.Result.CLIP_ERROR;
				if (!CommonDefine.IsDebug)
				{
					// Outside debug mode the HTML copy and resource folder are dropped before
					// zipping, so the package keeps resources only as Base64 data in the content
					// XML.
					this.DeleteNoNeedFiles();
				}
				if (!this.CompressFile()) return CommonDefine.Result.CLIP_ERROR;

                result = CommonDefine.Result.SUCCESS;
			}
			return result;
		}

		/// <summary>
		/// 创建相关目录
		/// </summary>
		/// <returns>bool 执行是否成功</returns>
		private bool CreateDir()
		{
            Logger.GetRoot().Info("正在创建相关目录......");
			bool succ = true;
			try
			{
                if (!Directory.Exists(_DefaultSavePath))
                {
                    Logger.GetRoot().Debug("创建data目录: [" + _DefaultSavePath + "].");
                    Directory.CreateDirectory(_DefaultSavePath);
                }

                // The tag folder is created here, but the package is placed in it only by
                // CompressFile.
                string tagDir = FileUtil.CombinePath(_DefaultSavePath, _Tags);

                if (!Directory.Exists(tagDir))
                {
                    Directory.CreateDirectory(tagDir);
                    Logger.GetRoot().Debug("创建了分类文件夹：" + tagDir);
                }

				// The temp folder reuses the package name, so it also ends in '.clip'.
				_ClipTempFullPath = _DefaultSaveTempPath + @"\" + _ClipPathName;
				Logger.GetRoot().Debug("创建临时保存当前html的clip目录: [" + _ClipTempFullPath + "].");
				Directory.CreateDirectory(_ClipTempFullPath);
                
                _EclipFullPath = _ClipTempFullPath + @"\eclip";
				Logger.GetRoot().Debug("创建保存当前html的eclip目录: [" + _EclipFullPath + "].");
				Directory.CreateDirectory(_EclipFullPath);

				_ResourceFullPath = _EclipFullPath + @"\files";
				Logger.GetRoot().Debug("创建保存资源文件的目录(files): [" + _ResourceFullPath + "].");
				Directory.CreateDirectory(_ResourceFullPath);

				_PreviewThumbnailPath = Path.Combine(_ClipTempFullPath, "preview");
				Logger.GetRoot().Debug("创建保存缩略图的preview目录: [" + _PreviewThumbnailPath + "].");
				Directory.CreateDirectory(_PreviewThumbnailPath);

				_HtmlFullName = _EclipFullPath + @"\content.html";
				_ContentXmlFullName = _EclipFullPath + @"\content.xml";

                Logger.GetRoot().Info("创建相关目录成功。");
			}
			catch (Exception ex)
			{
				succ=false;
				Logger.GetRoot().Error("创建相关目录失败。", ex);
			}
			return succ;
		}

        private bool CreateHtmlFile()
		{
            Logger.GetRoot().Info("正在生成html文件(content.xml)......");
			HtmlInfo htmlInfo = new HtmlInfo();

			htmlInfo.CurrentUrl = _Url;
			htmlInfo.Title = _Title;

			htmlInfo.HtmlFullName = _HtmlFullName;
			// The relative path 'files' matches the folder made in CreateDir, so rewritten links
			// in the HTML copy read 'files\<name>'.
			htmlInfo.ResourcePath = "files";
			htmlInfo.ResourceFullPath = _ResourceFullPath;

			htmlInfo.ContentXmlFullName = _ContentXmlFullName;

			try
			{
                CaptureWeb.ContentXML.Archive archive = new CaptureWeb.ContentXML.Archive(htmlInfo, WebParser.GetWebParser().HtmlDoc);
                archive.Save();
                // FormatXMl must follow Save, which finishes writing the content XML.
                archive.FormatXMl();
				Logger.GetRoot().Info("生成html文件(content.xml)完成.");
                return true;
			}
			catch (Exception ex)
			{
				Logger.GetRoot().Error("生成html文件(content.xml)失败.", ex);
                return false;
			}
		}

		#region 保存页面缩略图
		/// <summary>
		/// 保存Web网页首页的缩略图
		/// </summary>
		/// <returns>bool 执行是否成功</returns>
		private bool SaveWebScreen()
		{
			return WebParser.GetWebParser().SaveWebScreen(this.GetPreviewThumbnailFullName(), this.GetBigPreviewThumbnailFullName());
		}
		/// <summary>
		/// Thumbnail file names come from configuration keys.
		/// </summary>
		private string GetPreviewThumbnailFullName()
		{
			return Path.Combine(_PreviewThumbnailPath, Config.Get("clip.preview.thumbnail"));
		}

		private string GetBigPreviewThumbnailFullName()
		{
			return Path.Combine(_PreviewThumbnailPath, Config.Get("clip.preview.big_thumbnail"));
		}
		#endregion

		/// <summary>
		/// 保存document.xml文件
		/// </summary>
		/// <returns>bool 执行是否成功</returns>
		private bool WriteDocumentXml()
		{
			Logger.GetRoot().Info("正在保存document.xml......");
			bool succ=true;
			try
			{
                ClipDocument clipDocument = new ClipDocument(_Title);
                clipDocument.Save(this._ClipTempFullPath);
			    Logger.GetRoot().Info("保存document.xml成功。");
			}
			catch (Exception ex)
			{
				succ=false;
				Logger.GetRoot().Error("保存document.xml失败。", ex);
			}
			return succ;
		}

		private bool WriteConfigXml()
		{
            Logger.GetRoot().Info("正在保存config.xml......");
			bool succ=true;
			try
			{
                // Author is left empty; source type and scale take the EclipConfig defaults.
                var config = new EclipConfig("", _Url, WebParser.GetWebParser().GetHtmlTextSpeedup());
                config.Save(this._EclipFullPath);
			    Logger.GetRoot().Info("保存config.xml成功。");
			}
			catch (Exception ex)
			{
				succ=false;
				Logger.GetRoot().Error("保存config.xml失败。", ex);
			}
			return succ;
		}

		/// <summary>
		/// 把整个页面所有的文本都记录到content.txt文件中
		/// </summary>
		/// <returns>bool 执行是否成功</returns>
		private bool WriteContentTxt()
		{
            Logger.GetRoot().Info("正在保存网页文本(content.txt)......");
			bool succ=true;
			try
			{
                // The page text is saved in the page's own charset.
                EclipContentTxt eclipContentTxt = new EclipContentTxt(WebParser.GetWebParser().GetHtmlText(), Encoding.GetEncoding(WebParser.GetWebParser().GetCharset()));
                eclipContentTxt.Save(_EclipFullPath);
			    Logger.GetRoot().Info("保存网页文本(content.txt)成功。");
			}
			catch (Exception ex)
			{
				succ=false;
				Logger.GetRoot().Error("保存网页文本(content.txt)失败。", ex);
			}
			return succ;
		}

		/// <summary>
		/// 把超文本文件压缩成zip格式的文件
		/// </summary>
		/// <returns>bool 执行是否成功</returns>
		private bool CompressFile()
		{
			Logger.GetRoot().Info("正在压缩成Zip格式的文件......");
			bool succ=true;
			try
			{
                // Zips to a sibling '.bak' file, then moves it to the final path. File.Move fails
                // if a package already exists at that path, which Save reports as CLIP_ERROR.
                FileUtil.CompressZip(_ClipTempFullPath, _ClipTempFullPath + ".bak");
				File.Move(_ClipTempFullPath + ".bak", _ClipFullPath);
                Logger.GetRoot().Info("压缩成功。");
			}
			catch (Exception ex)
			{
				succ=false;
				Logger.GetRoot().Error("压缩失败。" , ex);
			}

			return succ;
		}
		
		/// <summary>
		/// 删除非必须的临时文件
		/// </summary>
		private void DeleteNoNeedFiles()
		{
			// Removes the resource folder, including frame subfolders, and the HTML copy; the
			// content XML stays.
			if (Directory.Exists(_ResourceFullPath))
			{
				Directory.Delete(_ResourceFullPath, true);
			}
			if (File.Exists(_HtmlFullName))
			{
				File.Delete(_HtmlFullName);
			}
		}

		public void Clean()
		{
			try
			{
				// In debug mode the temporary folder is kept; a failed delete is logged, not
				// thrown.
				if (Directory.Exists(_ClipTempFullPath)
					&& !CommonDefine.IsDebug)
				{
					Directory.Delete(_ClipTempFullPath, true);
				}
			}
			catch (Exception ex)
			{
				Logger.GetRoot().Error("文件删除失败", ex);
			}
		}
	}
}
