/*
 * Parses a filter's trim element into settings. TrimType accepts either a number or one of the
 * listed lower-case words, and Value, Chars and a ContentTrimType come from the value, chars and
 * type attributes. Only parsing happens here; the settings are stored for whatever reads the
 * filter's Trimer.
 */
using System.Xml;
using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    internal class ContentRuleTrimer
    {
        private string _Chars;
        /// <summary>
        /// Left unless a numeric type attribute sets another value.
        /// </summary>
        private ContentTrimType _Type = ContentTrimType.Left;

        public ContentRuleTrimer()
        {
        }
        public ContentRuleTrimer(XmlElement ele)
        {
            if (ele.Attributes["trimType"] != null)
            {
                int itmp;
                // A number is cast to TrimType directly, with no range check.
                if (int.TryParse(ele.Attributes["trimType"].Value, out itmp))
                {
                    TrimType = (TrimType)itmp;
                }
                else
                {
                    // Word matching is case-sensitive, so Space matches no case. An unknown word
                    // leaves TrimType at its default value.
                    switch(ele.Attributes["trimType"].Value)
                    {
                        case "self":
                            TrimType = Util.TrimType.Self;
                            break;
                        case "return":
                            TrimType = Util.TrimType.Return;
                            break;
                        case "space":
                            TrimType = Util.TrimType.Space;
                            break;
                        case "tab":
                            TrimType = Util.TrimType.Tab;
                            break;
                        case "punctuation":
                            TrimType = Util.TrimType.Punctuation;
                            break;
                        case "exclamatory":
                            TrimType = Util.TrimType.Exclamatory;
                            break;
                        case "question":
                            TrimType = Util.TrimType.Question;
                            break;
                        case "point":
                            TrimType = Util.TrimType.Point;
                            break;
                        case "semicolon":
                            TrimType = Util.TrimType.Semicolon;
                            break;
                        case "comma":
                            TrimType = Util.TrimType.Comma;
                            break;
                    }
                }
            }

            // value and chars are copied verbatim whatever TrimType was chosen.
            if (ele.Attributes["value"] != null)
            {
                Value = ele.Attributes["value"].Value;
            }

            if (ele.Attributes["chars"] != null)
            {
                Chars = ele.Attributes["chars"].Value;
            }

            int IntType;
            // type is independent of trimType; a missing or non-numeric value keeps Left.
            if (ele.Attributes["type"] != null && int.TryParse(ele.Attributes["type"].Value, out IntType))
            {
                Type = (ContentTrimType)IntType;
            }
        }

        /// <summary>
        /// 获取或设置内容修改的方式。
        /// </summary>
        public TrimType TrimType { get; set; }

        /// <summary>
        /// 获取或设置在TrimType为Self时的值。
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Raw text of the chars attribute, or null when the attribute is absent.
        /// </summary>
        public string Chars
        {
            get { return _Chars; }
            set { _Chars = value; }
        }

        internal ContentTrimType Type
        {
            get { return _Type; }
            set { _Type = value; }
        }
    }
}
