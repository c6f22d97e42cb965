/*
 * Captures one HTML document into a shared content XML file and a rewritten local HTML copy. Save
 * first adds this archive's element to the XML and stores the page source as a Base64 main
 * resource. It then collects CSS, images, scripts and iframes. Each captured resource is copied or
 * downloaded into the resource folder and recorded as a Base64 sub-resource, and its URL in the
 * working HTML copy is replaced by a local relative path. Each iframe gets a child Archive. The
 * rewritten HTML is written last, and FormatXMl compacts the XML afterwards.
 */
namespace Obnovik.PCPlugin.Common.CaptureWeb.ContentXML
{
	using System;
	using System.Text;
    using System.IO;
    using System.Xml;

    using Obnovik.PCPlugin.Util;

	/// <summary>
	/// NodeName, FileName, ID, ParentNode and ParentNodePath come from ContentNode; FileName is the
	/// content XML file shared by the page and all of its frames.
	/// </summary>
	public class Archive : ContentNode
	{
        /// <summary>
        /// MIME prefixes: image types are completed from HtmlUtil.ImgReco, script types from
        /// HtmlUtil.PhpJsReco.
        /// </summary>
        private const string HTML_TYPE_IMAGE = "image/";
        private const string HTML_TYPE_APP = "application/";

        private HtmlDoc _HtmlDoc;
        private Encoding _HtmlEncoding;
        private HtmlInfo _HtmlInfo;
        private MainResource _MainResource;
        private SubResource _SubResource;
        private SubFrames _SubFrames;

		public Archive(HtmlInfo htmlinfo, HtmlDoc htmlDoc)
			: this(htmlinfo, htmlDoc, "")
        {
           
        }

        /// <summary>
        /// Working copy of the page source, loaded in Save and rewritten by every successful
        /// resource or frame capture before it is written to disk.
        /// </summary>
        private string _HtmlCode = "";
		/// <summary>
		/// Frame id stored as the main resource's FrameName; empty for the top page.
		/// </summary>
		private string _ParentFrameName = "";
		/// <summary>
		/// Creates the resource directory up front so later copies and downloads can write into it;
		/// a null htmlinfo skips this. The encoding comes from the document's declared charset and
		/// is used both for the output HTML file and as the label for every Base64 encoding.
		/// </summary>
		public Archive(HtmlInfo htmlinfo, HtmlDoc htmlDoc, string parentFrameName)
		{
			this.NodeName = ARCHIVE_NOTE_NAME;

			if (htmlinfo != null)
			{
                if(htmlinfo.ContentXmlFullName!=null)
					this.FileName = htmlinfo.ContentXmlFullName;

    			this._HtmlInfo = htmlinfo;

                if (!Directory.Exists(this._HtmlInfo.ResourceFullPath))
                {
                    Directory.CreateDirectory(this._HtmlInfo.ResourceFullPath);
                }
            }
           
			this._HtmlDoc = htmlDoc;
			this._ParentFrameName = parentFrameName;
            
            // Encoding.GetEncoding throws for a charset name it does not know, so construction
            // fails for such a page.
            this._HtmlEncoding = Encoding.GetEncoding(HtmlUtil.GetCharSet(htmlDoc.Document)); ;
		}

		public MainResource MainResource
		{
			get
			{
				return this._MainResource;
			}

			set
			{
				this._MainResource = value;
			}
		}

		public SubResource SubResource
		{
			get
			{
				return this._SubResource;
			}

			set
			{
				this._SubResource = value;
			}
		}

		public SubFrames SubFrames
		{
			get
			{
				return this._SubFrames;
			}
			set
			{
				this._SubFrames = value;
			}
		}

        /// <summary>
        /// Order matters: the main resource is encoded before the resource passes run, so it holds
        /// the original source, while the file written at the end holds the rewritten one.
        /// </summary>
        public override void Save()
		{
		    // Reloads the source from the document, so any rewrites from an earlier call are
		    // discarded.
		    this._HtmlCode = this._HtmlDoc.HtmlCode;
			
			this.WriteNodeName();
			this.WriteMainResource();

			// An empty page source skips all resource and frame capture, but an empty HTML file is
			// still written.
			if (this._HtmlCode != "")
			{
				this.SaveCss();
				this.SaveImage();
				//脚本
				this.SaveScript();
				//框架
				this.SaveHtmlFrame();
			}

			Logger.GetRoot().Info("正在生成html文件[" + this._HtmlInfo.HtmlFullName + "]......");

			// The HTML file is overwritten; write errors are logged, not rethrown.
			StreamWriter sw = null;
			try
			{
				sw = new StreamWriter(this._HtmlInfo.HtmlFullName, false, this._HtmlEncoding);
				if (sw != null)
					sw.WriteLine(this._HtmlCode);
				Logger.GetRoot().Info("生成html文件成功: [" + this._HtmlInfo.HtmlFullName + "].");
			}
			catch (Exception e)
			{
				Logger.GetRoot().Error("生成html文件失败: [" + this._HtmlInfo.HtmlFullName + "].", e);
			}
			finally
			{
				if (sw != null)
				{
					sw.Close();
					sw.Dispose();
				}
			}
		}

		/// <summary>
		/// Appends this archive's element, carrying its ID, under the parent node in the content
		/// XML. When the file does not exist yet, only a bare root Archive element is written, so
		/// the first archive saved is the root itself.
		/// </summary>
		private void WriteNodeName()
		{
			if (!File.Exists(this.FileName))
			{
				StreamWriter sw = new StreamWriter(this.FileName);
				sw.WriteLine("<?xml version=\"1.0\"?>\n<Archive />");
				sw.Close();
				return;
			}

            XmlDocument docXML = new XmlDocument();
            // With no resolver, loading does not fetch external DTDs or entities.
            docXML.XmlResolver = null;
			docXML.Load(this.FileName);

			XmlNode parentNode = null;
			// Without a parent ID the parent is found by ParentNodePath. Otherwise it is found by
			// the parent's element name and ID attribute anywhere in the document, e.g. the
			// SubFrames element whose ID is a1_f.
			if (this.ParentNode.ID == null || this.ParentNode.ID == "")
                parentNode = docXML.SelectSingleNode(this.ParentNodePath);
			else
                parentNode = docXML.SelectSingleNode(string.Format(@"descendant::{0}[@{1}='{2}']", this.ParentNode.NodeName, ATTR_ID, this.ParentNode.ID));

            XmlNode node = docXML.CreateElement(this.NodeName);
            parentNode.AppendChild(node);

            XmlAttribute attrid = docXML.CreateAttribute(ATTR_ID);
            attrid.Value = this.ID;
            node.Attributes.Append(attrid);

			docXML.Save(this.FileName);
		}

        /// <summary>
        /// Every field, including MIME type, frame name and encoding label, is Base64-encoded with
        /// the page encoding; Data holds the whole page source.
        /// </summary>
        private void WriteMainResource()
		{
			//编码HTML页面
            String code = Base64.EncodeBase64(this._HtmlEncoding.WebName, this._HtmlCode);

			ArchiveResource ar = new ArchiveResource();
			ar.Url = Base64.EncodeBase64(this._HtmlEncoding.WebName,this._HtmlInfo.CurrentUrl);
			ar.MimeType = Base64.EncodeBase64(this._HtmlEncoding.WebName, "text/html");
			ar.FrameName = Base64.EncodeBase64(this._HtmlEncoding.WebName, this._ParentFrameName);
			ar.TextEncoding = Base64.EncodeBase64(this._HtmlEncoding.WebName, this._HtmlEncoding.WebName);
			ar.Data = code;

			this.MainResource = new MainResource(ar);
			this.MainResource.SaveTo(this);
		}

		/// <summary>
		/// Images whose type ImgReco cannot recognise are skipped. Recognised ones get the MIME
		/// type image/&lt;type&gt; and are first taken from the buffer, falling back to SaveFile.
		/// </summary>
		private bool SaveImage()
		{
			Logger.GetRoot().Info("正在保存图片......");
			bool succ=true;
			try
			{
				string[] arrImg=HtmlUtil.GetHtmlImg(this._HtmlCode);

				for(int i=0;i<arrImg.Length;i++)
				{
					string imgType = HtmlUtil.ImgReco(arrImg[i]);
					if (imgType != "")
					{
						string type=HTML_TYPE_IMAGE+imgType;
						if (!this.SaveFileFromBuffer(arrImg[i], type))//MIME类型
						{
							this.SaveFile(arrImg[i], type);  
						}
					}
				}

				Logger.GetRoot().Info("保存图片完成。");
			}
			catch (Exception ex)
			{
				Logger.GetRoot().Error("保存图片失败。", ex);
			}

			return succ;
		}

		private bool SaveScript()
		{
            Logger.GetRoot().Info("正在保存脚本文件......");
			bool succ=true;
			try
			{
				string[] arrJS=HtmlUtil.GetHtmlJsAndPhp(this._HtmlCode);
				for(int i=0;i<arrJS.Length;i++)
				{
					string type = HTML_TYPE_APP + HtmlUtil.PhpJsReco(arrJS[i]);
					if (!this.SaveFileFromBuffer(arrJS[i], type))
					{
						// Falls back to a download only when the URL ends exactly in .js or .php,
						// ignoring case. 'lib/app.js' (length 10, index 7, 7 + 3 = 10) qualifies,
						// 'app.js?v=2' does not, and index 0 excludes a bare '.js'.
						int jsIndex = arrJS[i].ToLower().LastIndexOf(".js");
						int phpIndex = arrJS[i].ToLower().LastIndexOf(".php");
						int urlLength = arrJS[i].Length;

						if ((jsIndex > 0 && jsIndex + 3 == urlLength) ||
							(phpIndex > 0 && phpIndex + 4 == urlLength))
						{
						    this.SaveFile(arrJS[i], type);
						}
					}
				}
                Logger.GetRoot().Info("保存脚本文件完成.");
			}
			catch (Exception ex)
			{
				Logger.GetRoot().Error("保存脚本文件失败.", ex);
			}

			return succ;
		}

		private bool SaveCss()
		{
            Logger.GetRoot().Info("正在保存CSS文件......");
			bool succ=true;
			try
			{
				string[] arrCss=HtmlUtil.GethtmlCss(this._HtmlCode);
                Logger.GetRoot().Debug("Get css succes!\n ");
				for(int i=0;i<arrCss.Length;i++)
				{
					string type="application/css";

				    if (!this.SaveFileFromBuffer(arrCss[i], type))
				    {
                        Logger.GetRoot().Debug("QueryHttp:" + arrCss[i] + "\n");
                        // Unlike the script check this is case-sensitive: 'a.css' gives index 1,
                        // and 1 + 4 = 5 = length, so it is downloaded, while 'a.CSS' or 'a.css?x'
                        // is not.
                        int cssIndex = arrCss[i].LastIndexOf(".css");
                        int urlLength = arrCss[i].Length;

                        if (cssIndex > 0 && cssIndex + 4 == urlLength)
                        {
                            this.SaveFile(arrCss[i], type);
                        }
                    }
				}
                Logger.GetRoot().Info("保存CSS文件完成.");
			}
			catch (Exception ex)
			{
				Logger.GetRoot().Error("保存CSS文件失败.",ex);
			}
			return succ;
		}

		/// <summary>
		/// Looks the URL up with QueryData.Query and, on a hit, copies the returned file into the
		/// resource folder, rewrites the URL in the working HTML and records a sub-resource.
		/// Returns false for null or empty input, for a result shorter than 12 characters, or on
		/// any exception; callers take false as the cue to download instead.
		/// </summary>
		public bool SaveFileFromBuffer(string strSrc, string type)
		{
			bool bResult= false;
			string path = "";
			if (strSrc != "" && strSrc != null)
			{
				try
				{
					path = QueryData.Query(strSrc);

					if (path.Length >= 12)
					{
						Logger.GetRoot().Debug("Query result" + path);						

                        // Only the part after the last backslash of the returned path is kept, so
                        // 'C:\cache\x.png' becomes '<ResourceFullPath>\x.png' and the relative
                        // '<ResourcePath>\x.png'.
                        string fileFullName = this._HtmlInfo.ResourceFullPath + @"\" + path.Substring(path.LastIndexOf(@"\") + 1);
						string fileRalativeName = this._HtmlInfo.ResourcePath + @"\" + path.Substring(path.LastIndexOf(@"\") + 1);

						// An existing copy is kept, but the URL is still rewritten and a
						// sub-resource is still recorded.
						if (!File.Exists(fileFullName))
						{
							File.Copy(path, fileFullName, true);
						}

						// Replace rewrites every occurrence of the URL text, including occurrences
						// inside longer URLs that contain it.
						this._HtmlCode = this._HtmlCode.Replace(strSrc, fileRalativeName);

						ArchiveResource ar = new ArchiveResource();
						ar.Url = Base64.EncodeBase64(this._HtmlEncoding.WebName, strSrc);
						ar.MimeType = Base64.EncodeBase64(this._HtmlEncoding.WebName, type);
						ar.FrameName = Base64.EncodeBase64(this._HtmlEncoding.WebName, "");
						// Image data is stored only if HtmlUtil.IsImage accepts the copied file,
						// otherwise it is left empty; other types are read as text in the page
						// encoding.
						if (type.IndexOf("image") != -1)
						{
							if (HtmlUtil.IsImage(fileFullName))
							{
								ar.Data = Base64.ImgToBase64String(fileFullName);
							}
							else
							{
								ar.Data = "";
							}

							ar.TextEncoding = "";
						}
						else
						{
                            ar.Data = Base64.FileToBase64String(fileFullName, this._HtmlEncoding);
							ar.TextEncoding = Base64.EncodeBase64(this._HtmlEncoding.WebName, this._HtmlEncoding.WebName);
						}

						this.SubResource = new SubResource(ar);
						this.SubResource.SaveTo(this);

						bResult = true;
					}
				}
				catch (Exception e)
				{
					Logger.GetRoot().Error("QueryHttp Error!", e);
				}
			}

			return bResult;
		}

		/// <summary>
		/// Fallback that copies a local file or downloads a remote one into the resource folder,
		/// then rewrites the HTML and records a sub-resource the same way SaveFileFromBuffer does.
		/// </summary>
		private void SaveFile(string resourceUrl, string type)
		{
			if (string.IsNullOrEmpty(resourceUrl)) return;

			// The file name is whatever follows the later of the last '/' and the last backslash;
			// e.g. 'img/a.png' gives 'a.png'.
			int index = resourceUrl.LastIndexOf("/");
            if(index < resourceUrl.LastIndexOf(@"\"))
                index = resourceUrl.LastIndexOf(@"\");

			string fileName = resourceUrl.Substring(index + 1);
			string fileFullName = this._HtmlInfo.ResourceFullPath + @"\" + fileName;
			string fileRalativeName = this._HtmlInfo.ResourcePath + @"\" + fileName;

			bool succ = false;

			// If a file of that name already exists nothing happens, so a second resource with the
			// same file name is neither fetched nor rewritten in the HTML.
			if (File.Exists(fileFullName)) return;
			Logger.GetRoot().Info("正在保存文件: " + resourceUrl + "......");
            // A page that is not itself a file URI may not pull in local files, whether they are
            // named directly or reached by resolving a relative URL.
            bool localPage = IsLocalLocation(this._HtmlDoc.MainUrl);
            //如果是本地文件信息
            if (File.Exists(resourceUrl))
            {
                if (!localPage)
                {
                    Logger.GetRoot().Warn("忽略非本地页面引用的本地文件: " + resourceUrl + ".");
                    return;
                }
                try
                {
                    File.Copy(resourceUrl, fileFullName, true);
                    succ = true;
                }
                catch (Exception ex)
                {
                    Logger.GetRoot().Error("保存文件失败: " + resourceUrl + ".", ex);
                }
            }
            //如果是远程文件信息
            else
            {
                string url = resourceUrl;
                // Relative URLs are combined with the page's MainUrl before the local check and
                // the download.
                if (!HtmlUtil.IsAbsoluteUrl(resourceUrl))
                {
                    url = FileUtil.CombinePath(this._HtmlDoc.MainUrl, resourceUrl);
                }

                if (!localPage && IsLocalLocation(url))
                {
                    Logger.GetRoot().Warn("忽略非本地页面引用的本地文件: " + resourceUrl + ".");
                    return;
                }

                succ = HtmlUtil.SaveUrlToFile(url, fileFullName);
                if (!succ)
                {
                    Logger.GetRoot().Error("保存文件失败: " + resourceUrl + ".");
                }
            }

			if (succ)
			{
				Logger.GetRoot().Info("保存文件成功: " + resourceUrl + ".");
				this._HtmlCode = this._HtmlCode.Replace(resourceUrl, fileRalativeName);
				ArchiveResource ar =new ArchiveResource();
				ar.Url = Base64.EncodeBase64(this._HtmlEncoding.WebName, resourceUrl);
				ar.MimeType = Base64.EncodeBase64(this._HtmlEncoding.WebName, type);
				ar.FrameName = Base64.EncodeBase64(this._HtmlEncoding.WebName, "");
				if (type.IndexOf(HTML_TYPE_IMAGE) == 0)
				{
					ar.TextEncoding = Base64.EncodeBase64(this._HtmlEncoding.WebName, "");
					if (HtmlUtil.IsImage(fileFullName))
					{
						ar.Data = Base64.ImgToBase64String(fileFullName);
					}
					else
					{
						ar.Data = "";
					}
				}
				else
				{
					ar.TextEncoding = Base64.EncodeBase64(this._HtmlEncoding.WebName, this._HtmlEncoding.WebName);
                    ar.Data = Base64.FileToBase64String(fileFullName, this._HtmlEncoding);
				}

				this.SubResource = new SubResource(ar);
				this.SubResource.SaveTo(this);
			}
		}

		private static bool IsLocalLocation(string location)
		{
			Uri uri;
			return !string.IsNullOrEmpty(location)
				&& Uri.TryCreate(location, UriKind.Absolute, out uri)
				&& uri.IsFile;
		}

		/// <summary>
		/// For each iframe with a non-empty src and a loaded document, builds a child Archive. Its
		/// HTML goes into this archive's resource folder and its own resources go into a subfolder
		/// beneath it. The iframe src in the working HTML is then pointed at the new file. Nothing
		/// happens when the document is marked selected or has no iframes.
		/// </summary>
		private void SaveHtmlFrame()
		{
			Logger.GetRoot().Info("正在保存Html页面中的Frame......[" 
				+ (null==this._HtmlDoc.IFrames?0:this._HtmlDoc.IFrames.Count)+ "]");

		    if (!this._HtmlDoc.IsSelected && this._HtmlDoc.IFrames != null && this._HtmlDoc.IFrames.Count > 0)
		    {
		        // The SubFrames node gets the ID '<this ID>_f' and is saved before any child
		        // archive is appended.
		        this.SubFrames = new SubFrames();
		        this.SubFrames.ID = this.ID + "_f";
		        this.SubFrames.SaveTo(this);

		        mshtml.DispHTMLIFrame iFrame;
		        for (int i = 0; i < this._HtmlDoc.IFrames.Count; i++)
		        {
		            HtmlIFrame htmlIFrame = this._HtmlDoc.IFrames[i];

		            if (htmlIFrame.IFrame == null
		                || htmlIFrame.IFrame.src == null
		                || htmlIFrame.IFrame.src == "")
		                continue;
		            iFrame = htmlIFrame.IFrame;

		            Logger.GetRoot().Debug("Frame src: " + iFrame.src);

		            // IDs follow the loop index, so skipped frames leave gaps: ID 'a1' gives
		            // 'a1_f_a0' then 'a1_f_a2' if frame 1 is skipped. File names carry that ID as
		            // a prefix, so frames with the same URL get distinct files.
		            string frameID = this.SubFrames.ID + "_a" + i;
		            string frameName = iFrame.id;
		            string frameSrc = iFrame.src;

		            string frameHtmlFileName = frameID + "_" + FileUtil.GetValidHtmlFileNameFromUrl(frameSrc);

		            string frameHtmlFileFullName = this._HtmlInfo.ResourceFullPath + @"\" + frameHtmlFileName;

		            try
		            {
		                if (null == htmlIFrame.HtmlDoc || null == htmlIFrame.HtmlDoc.Document)
		                    continue;
		                Logger.GetRoot().Info("正在保存Frame: id=[" + frameName + "] src=[" + frameSrc + "].");
		                HtmlInfo frameHtmlInfo = new HtmlInfo();

		                frameHtmlInfo.CurrentUrl = frameSrc;
		                frameHtmlInfo.Title = htmlIFrame.HtmlDoc.Document.title;

		                frameHtmlInfo.HtmlFullName = frameHtmlFileFullName;
		                // The child resource folder is '<frame file name>_files', nested in this
		                // archive's resource folder. Its relative path resolves from the frame
		                // file, which sits in that same folder.
		                frameHtmlInfo.ResourcePath = FileUtil.GetValidTitle(frameHtmlFileName) + "_files";
		                frameHtmlInfo.ResourceFullPath = Path.Combine(this._HtmlInfo.ResourceFullPath, frameHtmlInfo.ResourcePath);

		                // All frames write into the parent's content XML file.
		                frameHtmlInfo.ContentXmlFullName = this._HtmlInfo.ContentXmlFullName;

		                Archive xmlArchive = new Archive(frameHtmlInfo, htmlIFrame.HtmlDoc, frameName);
		                xmlArchive.ID = frameID;
		                this.SubFrames.AppendChild(xmlArchive);

		                Logger.GetRoot().Info("完成保存Frame: id=[" + frameName + "] src=[" + frameSrc + "].");

		                string newSrc = this._HtmlInfo.ResourcePath + @"\" + frameHtmlFileName;
		                this._HtmlCode = this._HtmlCode.Replace(frameSrc, newSrc);
		                Logger.GetRoot().Info("把源代码的URL替换为文件路径: " + newSrc);
		            }
		            catch (Exception e)
		            {
		                Logger.GetRoot().Warn(e.Message);
		            }
		        }
		    }

		    Logger.GetRoot().Info("保存Html页面中的Frame完成.");
		}

		/// <summary>
		/// Compacts the content XML after Save. The first line is kept and followed by one newline;
		/// every later line is trimmed and joined with no separator. The result goes to
		/// '&lt;name&gt;.bak', which then replaces the original, so line breaks inside text content
		/// are removed too.
		/// </summary>
		public void FormatXMl()
		{
			Logger.GetRoot().Info("正在格式化content.xml文件以便能在java中显示......");
			StreamReader sr = new StreamReader(this._HtmlInfo.ContentXmlFullName);

			String s0 = sr.ReadLine();
			StreamWriter sw = new StreamWriter(this._HtmlInfo.ContentXmlFullName + ".bak", false);
			sw.Write(s0);
			sw.Write("\n");
			while (!sr.EndOfStream)
			{
				sw.Write(sr.ReadLine().Trim());
			}
			sr.Close();
			sw.Close();
			File.Delete(this._HtmlInfo.ContentXmlFullName);
			File.Move(this._HtmlInfo.ContentXmlFullName + ".bak", this._HtmlInfo.ContentXmlFullName);
			Logger.GetRoot().Info("格式化content.xml文件以便能在java中显示完成.");
		}
    }
}
