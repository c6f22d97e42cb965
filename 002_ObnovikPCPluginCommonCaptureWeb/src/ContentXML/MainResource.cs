/*
 * Writes its pending ArchiveResource children into the XML file it shares with its parent. It
 * loads the file, finds the parent element, then reuses or creates this node's element. It appends
 * one ArchiveResource element per child, filled from that child's ToXmlElement output. It then
 * saves the file and clears the children, so a later Save writes only children added since.
 */
using System.Xml;

namespace Obnovik.PCPlugin.Common.CaptureWeb.ContentXML
{
    public class MainResource: ContentNode
    {
        public MainResource(ArchiveResource archiveResource):base(archiveResource)
        {
            NodeName = MAINRESOURCE_NOTE_NAME;
        }

        public override void Save()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(this.FileName);

            XmlNode parentNode = null;
            // A parent without an id is found by its absolute path. With an id, a descendant
            // search is used: parent "Archive" with id "3" gives descendant::Archive[@id='3'].
            if (ParentNode.ID == null || ParentNode.ID == "")
            {
                parentNode = doc.SelectSingleNode(ParentNodePath);
            }
            else
            {
                parentNode = doc.SelectSingleNode(string.Format("descendant::{0}[@{1}='{2}']", ParentNode.NodeName, ATTR_ID, ParentNode.ID));
            }
            
            XmlNode parent = null;
            // An existing element is reused, so repeated saves add to the same element instead of
            // creating duplicates.
            parent = parentNode.SelectSingleNode(NodeName);
            if (parent == null)
            {
                parent = doc.CreateElement(NodeName);
            }
            // XmlNode.AppendChild moves an element that is already in the tree, so a reused
            // element ends up as the parent's last child.
            parentNode.AppendChild(parent);

            XmlNode archiveNode;

            // Each child is cast to ArchiveResource, so every child added to this node must be of
            // that type.
            foreach (ArchiveResource archive in ChildNodes)
            {
                archiveNode = doc.CreateElement(ARCHIVE_RESOURCE_NAME);
                parent.AppendChild(archiveNode);

                XmlElement[] elements = archive.ToXmlElement(doc);

                for (int i = 0; i < elements.Length; i++)
                {
                    archiveNode.AppendChild(elements[i]);
                }
            }

            doc.Save(this.FileName);

            // Cleared after saving so the same resources are not written twice.
            ChildNodes.Clear();
        }
    }
}
