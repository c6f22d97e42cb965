/*
 * Finds the main text of a page by one configured rule and stores it in ContentText. An id picks
 * one start element, and the whole inner text of its match is taken. Otherwise the candidates come
 * from the name, the tag name or all elements, and the first one whose key chain and SearchValue
 * give non-empty text wins.
 */
using Obnovik.PCPlugin.Util;
using System.Xml;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    public class ContentTextRule : ContentRule
    {
        public const string XML_TAG = "textrule";

        public ContentTextRule() { }
        public ContentTextRule(XmlElement ele) : base(ele) { }

        public override void SearchContent(mshtml.HTMLDocument doc)
        {
            _ContentText = null;
            if (!string.IsNullOrEmpty(HtmlID))
            {
                mshtml.IHTMLElement tmpEle = doc.getElementById(HtmlID);
                if (tmpEle == null)
                {
                    // A missing id ends the search empty; the name and tag paths are not tried as
                    // a fallback.
                    return;
                }

                mshtml.IHTMLElement resultEle = GetElement(tmpEle, FindType, Key);
                if (resultEle != null)
                {
                    _ContentText = resultEle.innerText;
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

                // Computed once, outside the loop, because it depends only on the key.
                ContentRuleKey valueKey = GetValueKey(Key);
                foreach (mshtml.IHTMLElement tmpEle in eles)
                {
                    mshtml.IHTMLElement resultEle = GetElement(tmpEle, FindType, Key);
                    if (resultEle != null)
                    {
                        // An empty result does not stop the loop, so later candidates are still
                        // tried.
                        _ContentText = SearchValue(resultEle, valueKey);
                        if (!string.IsNullOrEmpty(_ContentText))
                        {
                            break;
                        }
                    }
                }
            }
        }
    }
}
