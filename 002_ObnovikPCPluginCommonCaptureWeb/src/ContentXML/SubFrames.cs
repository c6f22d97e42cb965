/*
 * Writes a sub-frames node into the XML file and then has each child archive save itself under it.
 * Save loads the file, finds the parent element, reuses or creates this node, and writes the file.
 * Only after that are the children saved, and the child list is then emptied.
 */
using System;
using System.Xml;

namespace Obnovik.PCPlugin.Common.CaptureWeb.ContentXML
{
    public class SubFrames : ContentNode
    {
        public SubFrames()
        {
            NodeName = SUBFRAMES_NOTE_NAME;
        }

        public SubFrames(Archive archive)
            : base(archive)
        {
            NodeName = SUBFRAMES_NOTE_NAME;
        }

        public override void Save()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(FileName);
            XmlNode parentNode;
            // With no parent ID, the parent is found by its fixed path. Otherwise the first
            // descendant with the parent's name and matching id attribute is used.
            if (ParentNode.ID == null || ParentNode.ID == "")
            {
                parentNode = doc.SelectSingleNode(ParentNodePath);
            }
            else
            {
                parentNode = doc.SelectSingleNode(String.Format("descendant::{0}[@{1}='{2}']", ParentNode.NodeName, ATTR_ID, ParentNode.ID));
            }
            XmlNode selfNode = null;
            selfNode = parentNode.SelectSingleNode(NodeName);
            if (selfNode == null)
            {
                selfNode = doc.CreateElement(NodeName);
                XmlAttribute attr = doc.CreateAttribute(ATTR_ID);
                attr.Value = ID;
                selfNode.Attributes.Append(attr);
            }
            // If the node already existed, appending moves it to the end of the parent instead of
            // duplicating it.
            parentNode.AppendChild(selfNode);
            doc.Save(FileName);
            foreach (Archive subArchive in ChildNodes)
            {
                subArchive.SaveTo(this);
            }
            // Clearing means a second Save will not write the same children again.
            ChildNodes.Clear();
        }
    }
}
