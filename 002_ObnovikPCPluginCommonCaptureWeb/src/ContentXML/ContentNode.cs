/*
 * Models one node in a tree that mirrors an archive XML file. Each node has a name, an optional
 * id, a file name it can inherit from its parent, a parent link and a list of children. Paths are
 * built by joining the parent's path, "/" and the node's own name. Appending a child links it to
 * this node and, by default, calls the virtual Save. Save does nothing here; subclasses override
 * it to write the subtree into the file.
 */
namespace Obnovik.PCPlugin.Common.CaptureWeb.ContentXML
{
    public class ContentNode
    {
        public const string ARCHIVE_NOTE_NAME = "Archive";
        public const string MAINRESOURCE_NOTE_NAME = "mainResource";
        public const string SUBRESOURCES_NOTE_NAME = "subresources";
        public const string SUBFRAMES_NOTE_NAME = "subframes";

        public const string ARCHIVE_RESOURCE_NAME = "ArchiveResource";
        public const string ELEMENT_URL = "url";
        public const string ELEMENT_MIMETYPE = "mimeType";
        public const string ELEMENT_TEXT_ENCODING = "textEncoding";
        public const string ELEMENT_FRAME_NAME = "frameName";
        public const string ELEMENT_DATA = "data";

        public const string ATTR_ID = "id";

        /// <summary>
        /// Nodes default to the mainResource name until a subclass or caller sets NodeName.
        /// </summary>
        private string _NodeName = MAINRESOURCE_NOTE_NAME;
        private string _ID;
        private string _FileName;
        private ContentNode _ParentNode;
        private ContentNodeList _ChildNodes = new ContentNodeList();
 
        public ContentNode() { }

        public ContentNode(string fileName)
        {
            _FileName = fileName;
        }

        /// <summary>
        /// Passes false so the virtual Save is not called from a base constructor, before any
        /// subclass constructor body has run.
        /// </summary>
        public ContentNode(ContentNode childNode) 
        {
            AppendChild(childNode, false);
        }
        public ContentNode(string fileName, ContentNode childNode)
        {
            _FileName = fileName;
            AppendChild(childNode, false);
        }

        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        public string NodeName
        {
            get { return _NodeName; }
            set { _NodeName = value; }
        }

        public ContentNode ParentNode { get { return _ParentNode; } }

        public string ParentNodePath
        {
            get
            {
                // A node without a parent contributes an empty prefix. A root named "Archive" with
                // a child "mainResource" gives the child the NodePath "/Archive/mainResource".
                if (ParentNode == null)
                {
                    return "";
                }
                else
                {
                    return ParentNode.NodePath;
                }
            }
        }
        public string NodePath
        {
            get
            {
                return ParentNodePath + "/" + NodeName;
            }
        }

        public string FileName
        {
            get
            {
                // An empty or null name is looked up through the parent chain, so the topmost node
                // of a chain must carry its own file name.
                if (_FileName == null || _FileName == "")
                    return ParentNode.FileName;
                else
                    return _FileName;
            }
            set
            {
                _FileName = value;
            }

        }

        public ContentNodeList ChildNodes
        {
            get
            {
                return _ChildNodes;
            }
        }

        public void AppendChild(ContentNode childNode)
        {
            AppendChild(childNode, true);
        }

        public void AppendChild(ContentNode childNode, bool writeFile)
        {
            if (childNode == null)
                return;
            // The parent link is set before Save runs, because Save resolves FileName and the path
            // through ParentNode.
            childNode._ParentNode = this;
            ChildNodes.Add(childNode);

            if (writeFile)
                Save();
        }

        /// <summary>
        /// Sets only the parent link; the node is not added to parentNode's ChildNodes.
        /// </summary>
        public void SaveTo(ContentNode parentNode)
        {
            _ParentNode = parentNode;
            Save();
        }

        public virtual void Save() { }
    }
}
