/*
 * Holds one archived web resource as five plain strings (address, MIME type, text encoding, frame
 * name, data) and turns them into XML elements. Values arrive through the five-argument
 * constructor or the setters. ToXmlElement then reads them back through the properties, so
 * whatever was last set is what gets written.
 */
using System.Xml;

namespace Obnovik.PCPlugin.Common.CaptureWeb.ContentXML
{
    public class ArchiveResource : ContentNode
    {
        private string _Url;
        private string _MimeType;
        private string _TextEncoding;
        private string _FrameName;
        private string _Data;

        public ArchiveResource()
        {

        }

        /// <summary>
        /// Stores the five values exactly as given. Nothing is checked, so null or empty strings
        /// are kept.
        /// </summary>
        public ArchiveResource(string url, string mimeType, string textEncoding, string frameName, string data)
        {
            _Url = url;
            _MimeType = mimeType;
            _TextEncoding = textEncoding;
            _FrameName = frameName;
            _Data = data;
        }

        public string Url
        {
            get { return _Url; }
            set { _Url = value; }
        }

        public string MimeType
        {
            get { return _MimeType; }
            set { _MimeType = value; }
        }

        public string TextEncoding
        {
            get { return _TextEncoding; }
            set { _TextEncoding = value; }
        }

        public string FrameName
        {
            get { return _FrameName; }
            set { _FrameName = value; }
        }

        public string Data
        {
            get { return _Data; }
            set { _Data = value; }
        }

        /// <summary>
        /// Returns five new elements in the fixed order URL, MIME type, encoding, frame name, data.
        /// They are created by the given document and still unattached, so the caller must append
        /// them, and into that same document, since nodes belong to the document that created them.
        /// </summary>
        public virtual XmlElement[] ToXmlElement(XmlDocument doc)
        {
            XmlElement[] xels = new XmlElement[5];
            xels[0] = doc.CreateElement(ELEMENT_URL);
            xels[0].InnerText = Url;
            xels[1] = doc.CreateElement(ELEMENT_MIMETYPE);
            xels[1].InnerText = MimeType;
            xels[2] = doc.CreateElement(ELEMENT_TEXT_ENCODING);
            xels[2].InnerText = TextEncoding;
            xels[3] = doc.CreateElement(ELEMENT_FRAME_NAME);
            xels[3].InnerText = FrameName;
            xels[4] = doc.CreateElement(ELEMENT_DATA);
            xels[4].InnerText = Data;
            return xels;
        }
    }
}
