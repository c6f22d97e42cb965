/*
 * Loads the content rule file and chooses which rules apply to a page. Each website element
 * becomes a WebsiteRule: those with a site address go into Rules in file order, and one without
 * becomes the global NormalRule. SearchContent tries the first site rule whose address matches the
 * page, then fills from NormalRule whichever of text and image is still empty.
 */
using System.Collections.Generic;
using mshtml;
using System.Xml;
using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    /// <summary>
    /// 表示获取网页文档中正文的规则。
    /// </summary>
    public class ContentRuler : ContentResult
    {
        /// <summary>
        /// 初始化ContentRuler类的新实例。
        /// </summary>
        public ContentRuler() { }
        /// <summary>
        /// 使用指定的配置文件路径初始化ContentRuler类的新实例。
        /// </summary>
        /// <param name="filename">配置文件的全路径。</param>
        public ContentRuler(string filename)
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external DTDs and entities referenced by the file are not fetched.
            doc.XmlResolver = null;
            doc.Load(filename);
            #region websites
            // website elements are found at any depth in the file, in document order.
            XmlNodeList listWebsite = doc.GetElementsByTagName("website");
            if (listWebsite != null && listWebsite.Count > 0)
            {
                foreach (XmlNode xn in listWebsite)
                {
                    if (xn.NodeType == XmlNodeType.Element)
                    {
                        WebsiteRule tmp = new WebsiteRule((XmlElement)xn);

                        // With several elements that have no url or an empty one, the last one
                        // read becomes NormalRule.
                        if (tmp.Website == "")
                        {
                            NormalRule = tmp;
                        }
                        else
                        {
                            if (Rules == null)
                            {
                                // Created lazily, so Rules stays null when the file holds only a
                                // global rule.
                                Rules = new List<WebsiteRule>();
                            }

                            Rules.Add(tmp);
                        }
                    }
                }
            }
            #endregion
        }

        private List<WebsiteRule> _Rules;
        /// <summary>
        /// 获取或设置指定网站中查找正文内容的规则。
        /// 该规则不包括搜索正文内容的全局规则。
        /// </summary>
        public List<WebsiteRule> Rules
        {
            get { return _Rules; }
            set { _Rules = value; }
        }

        private WebsiteRule _NormalRule;
        /// <summary>
        /// 获取或设置搜索正文内容的全局规则。
        /// </summary>
        public WebsiteRule NormalRule
        {
            get { return _NormalRule; }
            set { _NormalRule = value; }
        }

        /// <summary>
        /// 从指定的HTMLDocument对象中搜索正文内容。
        /// </summary>
        /// <param name="doc">要搜索的HTMLDocument对象。</param>
        public void SearchContent(HTMLDocument doc)
        {
            // 清除上一个文档的结果
            _ContentText = null;
            _ContentImageUrl = null;
            // A page without a matching site rule goes straight to the global fallbacks.
            WebsiteRule rule = GetWebsiteRules(doc.url);
            if (rule != null)
            {
                rule.SearchContent(doc);
                _ContentText = rule.ContentText;
                _ContentImageUrl = rule.ContentImageUrl;
            }

            // 当未能找到
            if (string.IsNullOrEmpty(_ContentText) && NormalRule != null)
            {
                NormalRule.SearchContentText(doc);
                _ContentText = NormalRule.ContentText;
            }

            // Text and image fall back independently: a site rule that found text but no image
            // still takes its image address from NormalRule.
            if (string.IsNullOrEmpty(_ContentImageUrl) && NormalRule != null)
            {
                NormalRule.SearchContentImageUrl(doc);
                _ContentImageUrl = NormalRule.ContentImageUrl;
            }
        }
        /// <summary>
        /// 找到指定站点的查找正文内容的规则集合。
        /// </summary>
        /// <param name="url">指定站点。</param>
        /// <returns>正文内容的查找规则集合。</returns>
        private WebsiteRule GetWebsiteRules(string url)
        {
            // Rules are tried in file order and the first domain match wins, so a broader pattern
            // listed earlier shadows a narrower one listed later.
            if (Rules != null && url != null)
            {
                foreach (WebsiteRule wr in Rules)
                {
                    if (HtmlUtil.IsMatchDomain(url, wr.Website, wr.MatchType))
                    {
                        return wr;
                    }
                }
            }
            return null;
        }
    }
}
