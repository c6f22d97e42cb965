/*
 * Represents one level of a rule's match condition and is built recursively from nested key
 * elements. Name and Value form an attribute test or, when Name is braced, a position or tag
 * selection. FindType tells GetElement how to search the next level, Child holds that level, and
 * Filter changes how values are compared.
 */
using System;
using System.Xml;
using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    public class ContentRuleKey
    {
        public ContentRuleKey()
        {
        }
        public ContentRuleKey(XmlElement ele)
        {
            int itmp;
            if (ele.Attributes["findType"] != null && int.TryParse(ele.Attributes["findType"].Value, out itmp))
            {
                FindType = (ContentFindType)itmp;
            }

            if (ele.Attributes["attrName"] != null)
            {
                Name = ele.Attributes["attrName"].Value;
            }

            if (ele.Attributes["attrValue"] != null)
            {
                Value = ele.Attributes["attrValue"].Value;
            }

            if (ele.ChildNodes != null)
            {
                // Unlike the rule constructor, this loop does not stop early: with several filter
                // or key children, the last of each kind wins.
                foreach (XmlNode xn in ele.ChildNodes)
                {
                    if (xn.NodeType == XmlNodeType.Element)
                    {
                        switch (xn.Name)
                        {
                            case "filter":
                                Filter = new ContentRuleFilter((XmlElement)xn);
                                break;
                            case "key":
                                Child = new ContentRuleKey((XmlElement)xn);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Governs the search that applies Child, not the test made with this key itself; see
        /// GetElement.
        /// </summary>
        private ContentFindType _FindType = ContentFindType.Self;
        /// <summary>
        /// 获取或设置内容获取条件的查找方式。
        /// </summary>
        internal ContentFindType FindType
        {
            get { return _FindType; }
            set { _FindType = value; }
        }

        private string _Name;
        /// <summary>
        /// 获取或设置内容获取条件中的属性名称。
        /// 这些属性名称可以是HTML标签中定义的属性名称，如：id, name等，也可以是使用结合index属性一起使用的的属性*，可以将名称匹配到结果的第N个元素上。
        /// </summary>
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _Value;
        /// <summary>
        /// 获取或设置内容获取条件中的属性值。
        /// 这些属性值可以是HTML的属性值，如id="xxx",指定“xxx”，也可以指定HTML元素的属性值是使用{xxx}的样式。
        /// 前者查找的是HTML元素的属性值，后者查找的是HTML元素的值。
        /// </summary>
        public string Value
        {
            get { return _Value; }
            set { _Value = value; }
        }
        private ContentRuleFilter _Filter;
        /// <summary>
        /// 获取或设置过滤条件。
        /// </summary>
        internal ContentRuleFilter Filter
        {
            get { return _Filter; }
            set { _Filter = value; }
        }

        private ContentRuleKey _Child;
        /// <summary>
        /// 获取或设置子级Key。
        /// 在该Key的基础上进行子级别内容获取条件查找。
        /// </summary>
        public ContentRuleKey Child
        {
            get { return _Child; }
            set { _Child = value; }
        }
        /// <summary>
        /// 判断当前获取条件中的Value的值是否与指定值匹配。
        /// </summary>
        /// <param name="sourceValue">指定的值。</param>
        /// <returns>如果sourceValue匹配，则为true，否则为false。</returns>
        public bool IsMatch(string sourceValue)
        {
            // A null Value matches any source value, including a null one.
            if (Value == null)
            {
                return true;
            }

            // Without a filter the test is ordinal, case-insensitive equality, so Value main
            // matches MAIN but not main-content, and a null sourceValue gives false.
            if (Filter == null)
            {
                return Value.Equals(sourceValue, StringComparison.OrdinalIgnoreCase);
            }

            // With a filter, null input is rejected before StringUtil.IsMatch applies the filter's
            // MatchType.
            if (sourceValue == null)
            {
                return false;
            }
            
            return StringUtil.IsMatch(sourceValue, Value, Filter.MatchType);
        }
    }

}
