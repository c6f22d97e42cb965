/*
 * Names a list of content nodes. All behavior comes from List.
 */
using System.Collections.Generic;

namespace Obnovik.PCPlugin.Common.CaptureWeb.ContentXML
{
    public class ContentNodeList : List<ContentNode>
    {
        public ContentNodeList()
        { }
    }
}
