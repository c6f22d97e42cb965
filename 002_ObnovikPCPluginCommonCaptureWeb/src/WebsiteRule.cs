/*
 * Groups the text and image rules that apply to one site, read from a website element of the rule
 * file. The url attribute and MatchType decide, in ContentRuler, whether the rule fits a page.
 * SearchContent then runs the text rules and the image rules in file order and keeps the first
 * non-empty result of each in the inherited fields.
 */
using System.Xml;
using System.Collections.Generic;
using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    /// <summary>
    /// 网站的正文查找规则
    /// </summary>
    public class WebsiteRule : ContentResult
    {
        /// <summary>
        /// 标识普通文本规则的字符串。
        /// </summary>
        public const string WEBSITE_NORMAL = "";

        /// <summary>
        /// 初始化ContentWebsite的新实例。
        /// </summary>
        public WebsiteRule() { }
        /// <summary>
        /// 使用指定的XmlElement初始化ContentWebsite的新实例。
        /// </summary>
        /// <param name="ele"></param>
        public WebsiteRule(XmlElement ele)
        {
            if (ele.Attributes["url"] != null)
            {
                Website = ele.Attributes["url"].Value;
            }

            int itmp;
            // matchType must be numeric; otherwise HasProtocolDomain stays.
            if (ele.Attributes["matchType"] != null && int.TryParse(ele.Attributes["matchType"].Value, out itmp))
            {
                MatchType = (MatchType)itmp;
            }

            if (ele.ChildNodes != null)
            {
                foreach (XmlNode xn in ele.ChildNodes)
                {
                    if (xn.NodeType == XmlNodeType.Element)
                    {
                        // Child elements are sorted by tag: imagerule goes to ImageRules, textrule
                        // goes to TextRules, and any other tag is ignored. Each list is created
                        // only when its first rule appears, so a site without image rules keeps
                        // ImageRules null.
                        switch (xn.Name)
                        {
                            case ContentImageRule.XML_TAG:
                                if (ImageRules == null)
                                {
                                    ImageRules = new List<ContentRule>();
                                }
                                ImageRules.Add(new ContentImageRule((XmlElement)xn));
                                break;
                            case ContentTextRule.XML_TAG:
                                if (TextRules == null)
                                {
                                    TextRules = new List<ContentRule>();
                                }
                                TextRules.Add(new ContentTextRule((XmlElement)xn));
                                break;
                        }
                    }
                }
            }
        }

        private string _Website;
        /// <summary>
        /// 获取或设置站点地址。
        /// </summary>
        public string Website
        {
            get
            {
                // An unset address reads as WEBSITE_NORMAL, which is the value ContentRuler tests
                // to pick the global rule.
                if (_Website != null)
                {
                    return _Website;
                }
                return WEBSITE_NORMAL;
            }
            set { _Website = value; }
        }

        /// <summary>
        /// Passed with Website to HtmlUtil.IsMatchDomain when ContentRuler chooses a site rule.
        /// </summary>
        private MatchType _MatchType = MatchType.HasProtocolDomain;
        /// <summary>
        /// 获取或设置要匹配的地址类型。
        /// 用于与当面打开的站点地址进行比较，该地址一般是在打开页面时设置。
        /// </summary>
        public MatchType MatchType
        {
            get { return _MatchType; }
            set { _MatchType = value; }
        }

        private List<ContentRule> _TextRules;
        /// <summary>
        /// 获取或设置文本内容获取的规则集合
        /// </summary>
        public List<ContentRule> TextRules
        {
            get { return _TextRules; }
            set { _TextRules = value; }
        }

        private List<ContentRule> _ImageRules;
        /// <summary>
        /// 获取或设置图像内容获取的规则集合
        /// </summary>
        public List<ContentRule> ImageRules
        {
            get { return _ImageRules; }
            set { _ImageRules = value; }
        }

        /// <summary>
        /// 在指定的HTMLDocument对象中，查找正文内容，包括文本及图片。
        /// </summary>
        /// <param name="doc">要查找的HTMLDocument对象。</param>
        public void SearchContent(mshtml.HTMLDocument doc)
        {
            // Text is searched before the image, but the two are independent, and each clears only
            // its own result.
            SearchContentText(doc);
            SearchContentImageUrl(doc);
        }
        /// <summary>
        /// 在指定的HTMLDocument对象中，查找范文的文本内容，并使用指定的规则查找该内容。
        /// </summary>
        /// <param name="doc">要查找的HTMLDocument对象。</param>
        public void SearchContentText(mshtml.HTMLDocument doc)
        {
            // Reset first, so a site whose rules all fail reports no text and ContentRuler falls
            // back to NormalRule.
            _ContentText = null;
            if (TextRules != null && TextRules.Count > 0)
            {
                foreach (ContentRule rule in TextRules)
                {
                    // Each rule keeps its own result on the rule object, and only the first
                    // non-empty one is copied. With rules A and B, B runs only when A yields null
                    // or empty text.
                    rule.SearchContent(doc);
                    if (!string.IsNullOrEmpty(rule.ContentText))
                    {
                        _ContentText = rule.ContentText;
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// 在指定的HTMLDocument对象中，查找正文的图片地址，并使用指定的规则查找该内容。
        /// </summary>
        /// <param name="doc">要查找的HTMLDocument对象。</param>
        public void SearchContentImageUrl(mshtml.HTMLDocument doc)
        {
            // The same scheme as for text: the result is cleared first, then the first rule giving
            // a non-empty address wins, already made absolute by ContentImageRule.
            _ContentImageUrl = null;
            if (ImageRules != null && ImageRules.Count > 0)
            {
                foreach (ContentRule rule in ImageRules)
                {
                    rule.SearchContent(doc);
                    if (!string.IsNullOrEmpty(rule.ContentImageUrl))
                    {
                        _ContentImageUrl = rule.ContentImageUrl;
                        break;
                    }
                }
            }
        }
    }
}
