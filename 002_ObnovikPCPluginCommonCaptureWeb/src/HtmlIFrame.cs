/*
 * Pairs an mshtml iframe element with the HtmlDoc wrapper for its content, both held in plain
 * settable properties.
 */
using mshtml;

namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    public class HtmlIFrame
    {
        private HTMLIFrame _IFrame;
        private HtmlDoc _HtmlDoc;

        public HTMLIFrame IFrame
        {
            get { return _IFrame; }
            set { _IFrame = value; }
        }

        public HtmlDoc HtmlDoc
        {
            get { return _HtmlDoc; }
            set { _HtmlDoc = value; }
        }
    }
}
