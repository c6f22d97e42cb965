using System;
using System.Xml;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    /// <summary>
    /// A trim rule read from XML, holding the characters to trim and the trim mode.
    /// </summary>
    class ContentRuleTrimer
    {
        private string _Chars;
        private ContentTrimType _Type = ContentTrimType.Left;

        public ContentRuleTrimer()
        {
        }

        public ContentRuleTrimer(XmlElement ele)
        {
            // Missing attributes leave the defaults: Chars null, Type Left.
            if (ele.Attributes["chars"] != null)
            {
                Chars = ele.Attributes["chars"].Value;
            }

            int IntType;
            // Any integer is cast as is, so a value such as 9 yields a ContentTrimType outside the
            // named members.
            if (ele.Attributes["type"] != null && int.TryParse(ele.Attributes["type"].Value, out IntType))
            {
                Type = (ContentTrimType)IntType;
            }
        }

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
