/*
 * Holds the five header fields of a bookmark set (account, browser user, creator, revision, sync
 * time). It reads them from the child elements of an XML element and writes them back as a new
 * HeadInfo element. The constructor expects the element whose children are the fields, so to read
 * back what WriteTo produced, pass the HeadInfo element it appended rather than its parent. Equals
 * compares all five fields.
 */
using System;
using System.Xml;

namespace Obnovik.BmkSync.Common.Bmk
{
    public class BookmarkHeadInfo
    {
        public BookmarkHeadInfo()
        {
        }

        /// <summary>
        /// Only element children are read, and names are matched case-sensitively. Unknown names
        /// are skipped, and if a name repeats, the last one wins. Fields with no matching child
        /// keep their defaults: null strings and Revision 0.
        /// </summary>
        public BookmarkHeadInfo(XmlElement ele)
        {
            if (ele.ChildNodes != null) {
                String revStr = null;
                int revInt;
                foreach (XmlNode child in ele.ChildNodes) {
                    if (child.NodeType != XmlNodeType.Element) {
                        continue;
                    }

                    switch (child.Name) {
                        case "mindCloudAccount":
                            this.MindCloudAccount = child.InnerText;
                            break;
                        case "browserUser":
                            this.BrowserUser = child.InnerText;
                            break;
                        case "creater":
                            this.Creater = child.InnerText;
                            break;
                        case "revision":
                            revStr = child.InnerText;
                            // A revision that is not an integer, such as "abc" or empty text, is
                            // stored as 1 rather than rejected.
                            if (!int.TryParse(revStr, out revInt)) {
                                revInt = 1;
                            }
                            this.Revision = revInt;
                            break;
                        case "syncTime":
                            this.SyncTime = child.InnerText;
                            break;
                    }
                }
            }
        }

        String _MindCloudAccount;
        String _BrowserUser;
        String _Creater;
        int _Revision;
        String _SyncTime;

        public String MindCloudAccount
        {
            get { return _MindCloudAccount; }
            set { _MindCloudAccount = value; }
        }
        public String BrowserUser
        {
            get { return _BrowserUser; }
            set { _BrowserUser = value; }
        }
        public String Creater
        {
            get { return _Creater; }
            set { _Creater = value; }
        }
        public Int32 Revision
        {
            get { return _Revision; }
            set { _Revision = value; }
        }
        public String SyncTime
        {
            get { return _SyncTime; }
            set { _SyncTime = value; }
        }

        /// <summary>
        /// Needs parent to belong to a document, since elements are created through its
        /// OwnerDocument. Each call appends another HeadInfo element, so calling twice on one
        /// parent gives two siblings. Revision is written with ToString so the constructor's int
        /// parse reads it back.
        /// </summary>
        public void WriteTo(XmlElement parent)
        {
            XmlElement headInfoEle = parent.OwnerDocument.CreateElement("HeadInfo");
            parent.AppendChild(headInfoEle);

            XmlElement childElement = null;
            // mindCloudAccount, browserUser, creater, revision, syncTime
            childElement = parent.OwnerDocument.CreateElement("mindCloudAccount");
            childElement.InnerText = MindCloudAccount;
            headInfoEle.AppendChild(childElement);

            childElement = parent.OwnerDocument.CreateElement("browserUser");
            childElement.InnerText = BrowserUser;
            headInfoEle.AppendChild(childElement);

            childElement = parent.OwnerDocument.CreateElement("creater");
            childElement.InnerText = Creater;
            headInfoEle.AppendChild(childElement);

            childElement = parent.OwnerDocument.CreateElement("revision");
            childElement.InnerText = Revision.ToString();
            headInfoEle.AppendChild(childElement);

            childElement = parent.OwnerDocument.CreateElement("syncTime");
            childElement.InnerText = SyncTime;
            headInfoEle.AppendChild(childElement);

        }



        /// <summary>
        /// This is an overload taking BookmarkHeadInfo, so a call made with an object-typed
        /// argument goes to object.Equals instead. Strings are compared with ==, which is ordinal
        /// and treats two nulls as equal. The first differing field returns false.
        /// </summary>
        public bool Equals(BookmarkHeadInfo headInfo)
        {
            if (headInfo == null)
            {
                return false;
            }
            if (BrowserUser != headInfo.BrowserUser)
            {
                return false;
            }
            if (Creater != headInfo.Creater)
            {
                return false;
            }
            if (MindCloudAccount != headInfo.MindCloudAccount)
            {
                return false;
            }
            if (Revision != headInfo.Revision)
            {
                return false;
            }
            if (SyncTime != headInfo.SyncTime)
            {
                return false;
            }

            return true;
        }
    }
}
