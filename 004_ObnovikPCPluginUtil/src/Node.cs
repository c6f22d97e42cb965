/*
 * Builds an in-memory tree of named nodes in which each child keeps a link back to its parent. A
 * node's path and file name are derived by walking upward through those links. TagNode fills the
 * tree from the file system, turning every subdirectory into a child node recursively. It numbers
 * the nodes from one static counter. Save and GetChildrenFromDir do nothing in Node and are meant
 * to be overridden.
 */
namespace Obnovik.PCPlugin.Util
{
    using System.IO;

    /// <summary>
     /// A data file tree node, it could be a folder or a file.
     /// </summary>
     /// <remarks>
     /// The name of node will be a path by {Parent.Path} + {Name} + "/''.
     /// The path of sub noode would be computed by this path: "/" + {Name} + "/".
     /// </remarks>
    public class Node
    {
        private int _ID;

        private string _Name;

        private string _FileName;

        private Node _Parent;

        /// <summary>
        /// Created together with the node, so Children is never null.
        /// </summary>
        private NodeList _Children = new NodeList();

        public Node()
        {
        }

        public Node(string fileName)
        {
            this.FileName = fileName;
        }

        public Node(Node child)
        {
            this.AppendChild(child);
        }

        public Node(string fileName, Node child)
        {
            this.FileName = fileName;
            this.AppendChild(child);
        }

        public int ID { get => _ID; set => _ID = value; }

        public string Name { get => _Name; set => _Name = value; }

        public Node Parent => _Parent;

        /// <summary>
        /// Examples: a root named "" or "/" gives "/", a root "a" gives "/a/", and its child "b"
        /// gives "/a/b/".
        /// </summary>
        public string Path
        {
            get
            {
                // Root node.
                if (this.Parent == null)
                {
                    return (!string.IsNullOrEmpty(Name) && Name != "/") ? "/" + Name + "/" : "/";
                }
                else
                {
                    return this.Parent.Path + this.Name + "/";
                }
            }
        }

        /// <summary>
        /// An unset or empty file name is inherited from the nearest ancestor that has one. A root
        /// node needs its own file name before this is read.
        /// </summary>
        public string FileName
        {
            get
            {
                if (_FileName == null || _FileName == "")
                    return Parent.FileName;

                return _FileName;
            }
            set => _FileName = value;
        }

        public NodeList Children => _Children;

        public void AppendChild(Node child)
        {
            AppendChild(child, false);
        }

        /// <summary>
        /// A null child is ignored. The child is not removed from an earlier parent's list. When
        /// writeFile is true, Save runs on this node after the add.
        /// </summary>
        public void AppendChild(Node child, bool writeFile)
        {
            if (child == null)
            {
                return;
            }
            child._Parent = this;
            Children.Add(child);

            if (writeFile)
            {
                Save();
            }
        }

        /// <summary>
        /// Links from the child's side, without the null check or the save.
        /// </summary>
        public void AppendTo(Node parent)
        {
            this._Parent = parent;
            parent.Children.Add(this);
        }

        public void Save(string fileName)
        {
            this.FileName = fileName;
            Save();
        }

        public virtual void Save()
        {
        }

        public virtual void GetChildrenFromDir(string dir)
        {
        }
    }

    public class TagNode : Node
    {
        /// <summary>
        /// Static, so IDs keep rising across all TagNode trees and repeated loads. Because the walk
        /// is depth-first, a folder is numbered before its subfolders.
        /// </summary>
        private static int _ID = 0;

        public override void GetChildrenFromDir(string dir)
        {
            // Clearing first means repeated calls rebuild the children instead of appending. A
            // missing directory leaves the node with no children.
            Children.Clear();

            if (!Directory.Exists(dir))
            {
                return;
            }

            foreach (var directory in Directory.GetDirectories(dir))
            {
                _ID++;
                var childNode = new TagNode();
                childNode.ID = _ID;
                childNode.Name = System.IO.Path.GetFileName(directory);
                childNode.GetChildrenFromDir(directory);

                // Each child is attached only after its own subtree has been built.
                AppendChild(childNode);
            }
        }
    }
}
