/*
 * Defines one configurable way to locate an element in an MSHTML document and read a value from
 * it. The constructor reads the search start (id, name or tag name), the find type and the first
 * key element from a rule element of the configuration file. GetElement walks a chain of keys from
 * a start element, and at each level it takes children, descendants, the parent, the element
 * itself or siblings. SearchValue then reads an attribute or the inner text of the match.
 * Subclasses supply SearchContent and decide which result field is filled.
 */
using mshtml;
using System.Xml;
using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    /// <summary>
    /// 表示定位文档中所需元素时的规则。
    /// </summary>
    public abstract class ContentRule : ContentResult
    {
        /// <summary>
        /// 在搜索Key时使用{index}表示在Child中寻找指定索引号所指向的Attribute。
        /// </summary>
        public const string CTRL_INDEX_FLAG = "{index}";
        public const string XML_KEY = "key";

        /// <summary>
        /// Self by default, so a rule without a findType attribute tests its start element against
        /// the key.
        /// </summary>
        private ContentFindType _FindType = ContentFindType.Self;
        /// <summary>
        /// 获取或设置从当前元素向子、后代元素中搜索时的类型。
        /// 注意：在TextRule中，FindType表示从相对于HTML元素信息的当前对象的位置开始查找指定元素的位置是。
        /// 当使用子、后代及兄弟类型时，查找的目标元素是处于相对于当前元素的同一级的元素，这与XmlNode类型的XPath路径表达式不同，
        /// XPath路径表达式的查找类型是：当前节点的直接子级节点、所有后代节点及同级兄弟节点。
        /// 这是因为HTML元素定义了根节点，而XmlDocument则没有定义根节点。
        /// </summary>
        internal ContentFindType FindType
        {
            get { return _FindType; }
            set { _FindType = value; }
        }

        private string _TagName;
        /// <summary>
        /// 获取或设置要查找的元素的标签名称。
        /// </summary>
        public string TagName
        {
            get { return _TagName; }
            set { _TagName = value; }
        }

        private string _AttrID;
        /// <summary>
        /// 获取或设置要查找的元素的ID值。
        /// 一般情况下，查找元素主要通过HtmlID、HtmlName和TagName中的一个属性，及Key属性，这样方便定位要查找的元素。
        /// </summary>
        public string HtmlID
        {
            get { return _AttrID; }
            set { _AttrID = value; }
        }

        private string _AttrName;
        /// <summary>
        /// 获取或设置要查找的元素的Name值。
        /// </summary>
        public string HtmlName
        {
            get { return _AttrName; }
            set { _AttrName = value; }
        }
        private ContentRuleKey _Key;
        /// <summary>
        /// 获取或设置内容获取条件。
        /// 满足该条件的情况下，返回满足条件的HTML元素的内容，或该元素的指定属性值。
        /// </summary>
        public ContentRuleKey Key
        {
            get { return _Key; }
            set { _Key = value; }
        }

        /// <summary>
        /// 从指定的HTMLDocument对象中搜索内容。
        /// </summary>
        /// <param name="doc">要搜索的HTMLDocument对象。</param>
        public abstract void SearchContent(HTMLDocument doc);
       
        /// <summary>
        /// 初始化ContextRule类的新实例。
        /// </summary>
        public ContentRule()
        { }
        /// <summary>
        /// 使用指定的XmlElement对象初始化ContentRule类的新实例。
        /// 该XmlElement对象为配置文件的根节点。
        /// </summary>
        /// <param name="ele">XmlElement对象。</param>
        public ContentRule(XmlElement ele)
        {
            int itmp;
            // An absent or non-numeric findType keeps the default. A number is cast to the enum
            // unchecked, so an undefined value matches no case in GetElement and yields no
            // element.
            if (ele.Attributes["findType"] != null && int.TryParse(ele.Attributes["findType"].Value, out itmp))
            {
                FindType = (ContentFindType)itmp;
            }

            if (ele.Attributes["tagName"] != null)
            {
                TagName = ele.Attributes["tagName"].Value;
            }

            if (ele.Attributes["id"] != null)
            {
                HtmlID = ele.Attributes["id"].Value;
            }

            if (ele.Attributes["name"] != null)
            {
                HtmlName = ele.Attributes["name"].Value;
            }

            // Only the first child element named key is used: the loop stops once Key is set, and
            // elements with other names are skipped.
            if (ele.ChildNodes != null)
            {
                foreach (XmlNode xn in ele.ChildNodes)
                {
                    if (xn.NodeType == XmlNodeType.Element)
                    {
                        switch (xn.Name)
                        {
                            case XML_KEY:
                                Key = new ContentRuleKey((XmlElement)xn);
                                break;
                        }
                        // TextRule只有一个Key根节点
                        if (Key != null)
                        {
                            break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 查找指定HTML元素的值。
        /// 根据要查找的Key，判断指定的HTML元素是否复合查找条件。
        /// 如果符合，则返回指定的HTML元素的值或指定属性的值。
        /// </summary>
        /// <param name="ele">HTML元素的一个实例。</param>
        /// <param name="key">要查找的HTML元素属性的信息。</param>
        /// <returns>指定的HTML元素的值或指定属性的值。</returns>
        protected virtual string SearchValue(IHTMLElement ele, ContentRuleKey key)
        {
            // Callers pass the key returned by GetValueKey, not the rule's top key. Both Name and
            // Value must be non-empty, otherwise the result is null.
            if (key != null)
            {
                // 当Key的Name和Value都存在才进行查找
                if (!string.IsNullOrEmpty(key.Name) && !string.IsNullOrEmpty(key.Value))
                {
                    // 匹配条件元素
                    // 当不是{}时表示存查找的Key.Name是属性名称，否则是
                    if (key.Name.Substring(0, 1) != "{")
                    {
                        // Key.Name为HTML元素中的属性名称
                        object tmp = ele.getAttribute(key.Name, 0);
                        // The attribute test applies only to a plain Name: the attribute must
                        // exist and pass IsMatch. For example, Name id with Value main accepts
                        // id="MAIN" when no filter is set.
                        if (tmp == null || !key.IsMatch(tmp.ToString()))
                        {
                            return null;
                        }
                    }

                    // A named child key turns the result into that attribute of the matched
                    // element, so Child Name src returns the src value. A missing attribute gives
                    // null rather than falling back to the text.
                    if (key.Child != null && !string.IsNullOrEmpty(key.Child.Name))
                    {
                        // 存在Child时，取Child节点的属性值，而不是该节点的值，一般情况下指图片文件的地址
                        object tmp = ele.getAttribute(key.Child.Name, 0);
                        if (tmp == null)
                        {
                            return null;
                        }
                        return tmp.ToString();
                    }

                    // 当不存在Child时，直接返回当前元素的文字
                    return ele.innerText;
                }
            }
            return null;
        }
        /// <summary>
        /// 获取由指定的ContentRuleKey对象Child成员的Name是使用{}包住的值。
        /// 这是一个寻找实际属性值(Key.Value)的过程，这样可以轻易的判断网页应用的样式正确性
        /// </summary>
        /// <param name="key">要寻找的Key对象。</param>
        /// <returns>返回由指定的ContentRuleKey对象Child成员的Name成员是使用{}包住的子孙级成员。如果不符合条件则返回原值。</returns>
        public static ContentRuleKey GetValueKey(ContentRuleKey key)
        {
            // Walks down the Child chain while the next key's Name starts with a brace and returns
            // the last such key. Example: a class=article key whose Child is {p}, and whose {p}
            // has a Child src, returns the {p} key, so SearchValue then reads the src attribute. A
            // key whose Child is plain, or that has no Child, is returned itself.
            if (key != null)
            {
                if (key.Child != null
                    && !string.IsNullOrEmpty(key.Child.Name)
                    && key.Child.Name.Substring(0, 1) == "{")
                {
                    return GetValueKey(key.Child);
                }
            }
            return key;
        }
        /// <summary>
        /// 获取复合条件的HTML元素。
        /// 如果key的Name成员的值是使用{}包住的，则使用key的Value作为索引号来查找指定的HTML元素。
        /// </summary>
        /// <param name="ele">指定的一个HTML元素。</param>
        /// <param name="findType">指定查找指定HTML元素的方式。</param>
        /// <param name="key">当前查找的HTML元素条件。</param>
        /// <returns>符合条件的、当前查找到的HTML元素的一个实例。</returns>
        public static IHTMLElement GetElement(IHTMLElement ele, ContentFindType findType, ContentRuleKey key)
        {
            // A rule without a key accepts its start element as it is.
            if (key == null)
            {
                return ele;
            }

            IHTMLElement reEle = null;
            switch (findType)
            {
                // Child and Descendant need both Name and Value; otherwise reEle stays null and
                // the search fails at this level.
                case ContentFindType.Child:
                case ContentFindType.Descendant:
                    if (!string.IsNullOrEmpty(key.Name) && !string.IsNullOrEmpty(key.Value))
                    {
                        // {index} selects by position, with Value as the index; a non-numeric
                        // Value falls back to 0.
                        if (key.Name == CTRL_INDEX_FLAG)
                        {
                            int idx = 0;
                            if (!int.TryParse(key.Value, out idx))
                            {
                                idx = 0;
                            }
                            if (findType == ContentFindType.Child)
                            {
                                reEle = HtmlUtil.GetChildElement(ele, idx);
                            }
                            else
                            {
                                reEle = HtmlUtil.GetDescendantElement(ele, idx);
                            }
                        }
                        else if (key.Name.Substring(0, 1) == "{")
                        {
                            int idx = 0;
                            if (!int.TryParse(key.Value, out idx))
                            {
                                idx = 0;
                            }
                            // Drops the first and last characters, whatever the last one is. Name
                            // {img} with Value 2 passes img and index 2 to HtmlUtil.
                            string name = key.Name.Substring(1, key.Name.Length - 2);
                            if (findType == ContentFindType.Child)
                            {
                                reEle = HtmlUtil.GetChildElement(ele, name, idx);
                            }
                            else
                            {
                                reEle = HtmlUtil.GetDescendantElement(ele, name, idx);
                            }
                        }
                        else
                        {
                            // Any other Name and Value form an attribute test, compared with the
                            // filter's MatchType or, without a filter, case-insensitively.
                            if (findType == ContentFindType.Child)
                            {
                                reEle = HtmlUtil.GetChildElement(ele, key.Name, key.Value,
                                    key.Filter == null ? MatchType.IgnoreCase : key.Filter.MatchType);
                            }
                            else
                            {
                                reEle = HtmlUtil.GetDescendantElement(ele, key.Name, key.Value,
                                    key.Filter == null ? MatchType.IgnoreCase : key.Filter.MatchType);
                            }
                        }
                    }
                    break;
                // For Parent the attribute test is made on ele itself, not on its parent. The
                // parent is kept only when ele passes, and a braced Name skips the test.
                case ContentFindType.Parent:
                    reEle = ele.parentElement;
                    if (!string.IsNullOrEmpty(key.Name) && !string.IsNullOrEmpty(key.Value) && key.Name.Substring(0, 1) != "{")
                    {
                        if (!HtmlUtil.ExistAttributeValue(ele, key.Name, key.Value,
                            key.Filter == null ? MatchType.IgnoreCase : key.Filter.MatchType))
                        {
                            reEle = null;
                        }
                    }
                    break;
                // Self keeps ele unless a plain attribute test fails; a braced, empty or valueless
                // key accepts it unchecked.
                case ContentFindType.Self:
                    reEle = ele;
                    if (!string.IsNullOrEmpty(key.Name)
                        && !string.IsNullOrEmpty(key.Value)
                        && key.Name.Substring(0, 1) != "{")
                    {
                        if (!HtmlUtil.ExistAttributeValue(ele, key.Name, key.Value,
                            key.Filter == null ? MatchType.IgnoreCase : key.Filter.MatchType))
                        {
                            reEle = null;
                        }
                    }
                    break;
                // Sibling reuses the Child search from the parent with the same key, so the result
                // can be ele itself. The Child chain is already followed inside that call.
                case ContentFindType.Sibling:
                    reEle = GetElement(ele.parentElement, ContentFindType.Child, key);
                    break;
            }
            // A match is refined by the child key, using that key's own FindType, until the chain
            // ends or nothing is found. A sibling match was already refined by the call above.
            if (reEle != null && key.Child != null && findType != ContentFindType.Sibling)
            {
                // The next level's find type comes from the current key's findType attribute, and
                // its Child becomes the condition, so the rule's FindType governs only the first
                // level. Example: rule Descendant, with a key class=article whose findType is
                // Child and whose Child is {index}=0, returns the first child of the article
                // descendant found.
                return GetElement(reEle, key.FindType, key.Child);
            }
            return reEle;
        }
    }
}
