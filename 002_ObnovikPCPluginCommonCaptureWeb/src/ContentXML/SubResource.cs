/*
 * A main resource whose node is written under the sub-resources name.
 */
namespace Obnovik.PCPlugin.Common.CaptureWeb.ContentXML
{
     public class SubResource : MainResource
    {
        public SubResource(ArchiveResource archiveResource) : base(archiveResource) { NodeName = SUBRESOURCES_NOTE_NAME; }
    }
}
