/*
 * Finds the address of a page's main image by one configured rule and stores it in the inherited
 * ContentImageUrl. An element id picks a single start element. Otherwise the candidates come from
 * the name, then the tag name, then every element, and the first candidate whose match yields a
 * non-empty value wins. A relative result is then made absolute against the page's main address.
 */
using Obnovik.PCPlugin.Util;
using System.Xml;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    public class ContentImageRule : ContentRule
    {
        public const string XML_TAG = "imagerule";

        public ContentImageRule() { }
        public ContentImageRule(XmlElement ele) : base(ele) { }

        public override void SearchContent(mshtml.HTMLDocument doc)
        {
            // Cleared first, so a failed search never leaves the address found in an earlier
            // document.
            _ContentImageUrl = null;
            if (!string.IsNullOrEmpty(HtmlID))
            {
                mshtml.IHTMLElement tmpEle = doc.getElementById(HtmlID);
                if (tmpEle == null)
                {
                    return;
                }

                // 根据规则查找目标HTML元素
                mshtml.IHTMLElement resultEle = GetElement(tmpEle, FindType, Key);
                if (resultEle != null)
                {
                    // The id path reads the address through HtmlUtil.GetImageUrl instead of
                    // SearchValue, so the key chain only selects the element here and does not
                    // name the attribute.
                    _ContentImageUrl = HtmlUtil.GetImageUrl(resultEle);
                }
            }
            else
            {
                mshtml.IHTMLElementCollection eles = null;

                // 根据XML文件指定的元素条件，查找指定的HTML元素
                if (!string.IsNullOrEmpty(HtmlName))
                {
                    eles = doc.getElementsByName(HtmlName);
                }
                else if (!string.IsNullOrEmpty(TagName))
                {
                    eles = doc.getElementsByTagName(TagName);
                }
                else
                {
                    eles = doc.all;
                }

                if (eles == null || eles.length == 0)
                {
                    return;
                }

                ContentRuleKey valueKey = GetValueKey(Key);
                foreach (mshtml.IHTMLElement tmpEle in eles)
                {
                    mshtml.IHTMLElement resultEle = GetElement(tmpEle, FindType, Key);
                    if (resultEle != null)
                    {
                        _ContentImageUrl = SearchValue(resultEle, valueKey);
                        if (!string.IsNullOrEmpty(_ContentImageUrl))
                        {
                            break;
                        }
                    }
                }
            }

            // 将相对地址转换为绝对地址
            if (!string.IsNullOrEmpty(_ContentImageUrl) && !HtmlUtil.IsAbsoluteUrl(_ContentImageUrl))
            {
                _ContentImageUrl = FileUtil.CombinePath(HtmlUtil.GetMainUrl(doc.url), _ContentImageUrl);
            }
        }
    }
}
