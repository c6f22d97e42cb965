/*
 * Holds the address and title of a page together with several path strings, with no logic of its
 * own. Each property just stores what a caller assigns, and all start out null because the
 * constructor sets nothing.
 */
using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    /// <summary>
    /// 将要获取的内容
    /// </summary>
    public class HtmlInfo
    {
        private string _CurrentUrl;
        /// <summary>
        /// 地址
        /// </summary>
        public string CurrentUrl
        {
            get { return _CurrentUrl; }
            set { _CurrentUrl = value; }
        }
        private string _Title;
        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return _Title; }
            set { _Title = value; }
        }
        private string _HtmlFullName;
        
        public string HtmlFullName
        {
            get { return _HtmlFullName; }
            set { _HtmlFullName = value; }
        }
        private string _ResourcePath;
        public string ResourcePath
        {
            get { return _ResourcePath; }
            set { _ResourcePath = value; }
        }
        /// <summary>
        /// ResourcePath and ResourceFullPath are stored independently; nothing here derives one
        /// from the other, so a caller that changes one must set the other itself.
        /// </summary>
        private string _ResourceFullPath;
        public string ResourceFullPath
        {
            get { return _ResourceFullPath; }
            set { _ResourceFullPath = value; }
        }
        private string _ContentXmlFullName;
        public string ContentXmlFullName
        {
            get { return _ContentXmlFullName; }
            set { _ContentXmlFullName = value; }
        }

        /// <summary>
        /// 构造器
        /// </summary>
        public HtmlInfo()
        {
        }

    }
}
