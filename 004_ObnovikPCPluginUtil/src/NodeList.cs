/*
 * A list of Node items with only a parameterless constructor.
 */
using System.Collections.Generic;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// 树结构集合
    /// </summary>
    public class NodeList : List<Node>
    {
        public NodeList() { }
    }
}
