/*
 * Holds the options of a key's filter element: the comparison mode used by IsMatch and GetElement,
 * and an optional trim setting read from a trim child.
 */
using Obnovik.PCPlugin.Util;
using System.Xml;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    /// <summary>
    /// 筛选条件
    /// </summary>
    internal class ContentRuleFilter
    {
        public ContentRuleFilter()
        {
        }
        public ContentRuleFilter(XmlElement ele)
        {
            int itmp;
            // A missing or non-numeric matchType keeps IgnoreCase; any number is cast to the enum
            // unchecked.
            if (ele.Attributes["matchType"] != null && int.TryParse(ele.Attributes["matchType"].Value, out itmp))
            {
                MatchType = (MatchType)itmp;
            }

            if (ele.ChildNodes != null)
            {
                // Every trim child is parsed, and the last one read replaces earlier ones in
                // Trimer.
                foreach (XmlNode xn in ele.ChildNodes)
                {
                    if (xn.NodeType == XmlNodeType.Element)
                    {
                        switch (xn.Name)
                        {
                            case "trim":
                                Trimer = new ContentRuleTrimer((XmlElement)xn);
                                break;
                        }
                    }
                }
            }
        }

        private ContentRuleTrimer _Trimer;
        internal ContentRuleTrimer Trimer
        {
            get { return _Trimer; }
            set { _Trimer = value; }
        }

        private MatchType _MatchType = MatchType.IgnoreCase;
        /// <summary>
        /// 获取或设置匹配类型，默认为不区分大小写。
        /// </summary>
        public MatchType MatchType
        {
            get { return _MatchType; }
            set { _MatchType = value; }
        }
    }
}
