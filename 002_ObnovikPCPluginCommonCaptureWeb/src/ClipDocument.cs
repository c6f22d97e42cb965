using System;
using Obnovik.PCPlugin.Util;
using System.IO;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    /// <summary>
    /// 剪辑的临时目录中的document.xml文件的结构
    /// </summary>
    public class ClipDocument
    {
        public const string TAG_VERSION = "1.0";
        public const string TAG_AUTHOR = "Author";
        public const string TAG_TITLE = "Title";
        /// <summary>
        /// 创建时间
        /// </summary>
        public const string TAG_DATECREATED = "DateCreated";
        /// <summary>
        /// 修改时间
        /// </summary>
        public const string TAG_DATEMODIFIED = "DateModified";
        public const string TAG_DOCUMENT = "DocumentProperties";
        public const string TAG_CONFIG = "ConfigProperties";


        /// <summary>
        /// 日期格式
        /// </summary>
        public const string DATE_FORMAT = "yyyy-MM-dd'T'HH:mm:ss";
        public const string FILE_NAME = "document.xml";

        /// <summary>
        /// 输出描述网页信息的xml格式
        /// </summary>
        private const string CONFIG_HEAD = "<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n<DocumentProperties />";
        private const string CONFIG_ROOT = "/DocumentProperties";
        private const string CONFIG_XMLNS = "http://schemas.webclip.example/handwriting/2012/05/eclip/DocumentInfo/1.0";
        private const string ATTR_XMLNS = "xmlns";


        /// <summary>
        /// 当前剪辑的网页标题
        /// </summary>
        private string _Title;
        /// <summary>
        /// 当前剪辑的创建时间，需要使用DATE_FORMAT格式化
        /// </summary>
        private string _DateCreated;
        /// <summary>
        /// 当前剪辑的最后修改时间，需要使用DATE_FORMAT格式化
        /// </summary>
        private string _DateModified;

        /// <summary>
        /// 初始化类的新实例。
        /// </summary>
        public ClipDocument()
        { }
        /// <summary>
        /// 初始化类的新实例。
        /// </summary>
        /// <param name="title">网页标题</param>
        public ClipDocument(string title)
        {
            // The four-argument-free constructor stamps both dates with the current local time, so
            // a new clip starts with created equal to modified.
            _Title = title;
            DateTime dt = DateTime.Now;
            // The "s" sortable pattern yields e.g. 2012-05-01T09:30:00, the same shape as
            // DATE_FORMAT, with no time zone suffix.
            string dtString = dt.GetDateTimeFormats('s')[0];
            _DateCreated = dtString;
            _DateModified = dtString;
        }
        /// <summary>
        /// 初始化类的新实例。
        /// </summary>
        /// <param name="title">网页标题</param>
        /// <param name="dateCreated">创建时间</param>
        /// <param name="dateModified">修改时间</param>
        public ClipDocument(string title, string dateCreated, string dateModified)
        {
            _Title = title;
            _DateCreated = dateCreated;
            _DateModified = dateModified;
        }
        /// <summary>
        /// 网页标题
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        /// <summary>
        /// 创建时间，格式为yyyy-MM-ddTHH:mm:ss
        /// </summary>
        public string DateCreated
        {
            get { return _DateCreated; }
            set { _DateCreated = value; }
        }
        /// <summary>
        /// 修改时间，格式为yyyy-MM-ddTHH:mm:ss
        /// </summary>
        public string DateModified
        {
            get { return _DateModified; }
            set { _DateModified = value; }
        }
        /// <summary>
        /// 把当前文档的标题、创建时间、修改时间信息保存到指定目录的document.xml文件中
        /// </summary>
        /// <param name="path">指定目录路径</param>
        public void Save(string path)
        {
            // The file name is fixed, so each clip directory holds at most one metadata file.
            string fName = System.IO.Path.Combine(path, FILE_NAME);
            // The file must exist with its root element before the inserts below, which address
            // nodes under /DocumentProperties.
            CreateDocumentXML(fName);
            // Inserts add child elements to the root that CreateDocumentXML has just written.
            XmlHelper.Insert(fName, CONFIG_ROOT, TAG_TITLE, "", Title);
            XmlHelper.Insert(fName, CONFIG_ROOT, TAG_DATECREATED, "", DateCreated);
            XmlHelper.Insert(fName, CONFIG_ROOT, TAG_DATEMODIFIED, "", DateModified);
            // The namespace is set as a plain attribute after the children are added, so the XPath
            // lookups above run against an unqualified root.
            XmlHelper.Update(fName, CONFIG_ROOT, ATTR_XMLNS, CONFIG_XMLNS);
        }
        private void CreateDocumentXML(string filename)
        {
            // A file from an earlier save is removed, so the inserts start from the bare root again.
            File.Delete(filename);
            if (!File.Exists(filename))
            {
                // StreamWriter without an encoding writes UTF-8, which matches the encoding named
                // in CONFIG_HEAD.
                StreamWriter sw = new StreamWriter(filename);
                sw.WriteLine(CONFIG_HEAD);
                sw.Close();
            }
        }
    }
}
