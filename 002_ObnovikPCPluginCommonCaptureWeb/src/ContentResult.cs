/*
 * Shared base for the rules, the website rule and the ruler: subclasses write the found text and
 * first image address into the protected fields, and callers only read them.
 */
namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    public class ContentResult
    {
        protected string _ContentText;
        /// <summary>
        /// 获取正文内容。
        /// </summary>
        public string ContentText
        {
            get { return _ContentText; }
        }
        protected string _ContentImageUrl;
        /// <summary>
        /// 获取正文内容中对应的第一幅图片的地址。
        /// </summary>
        public string ContentImageUrl
        {
            get { return _ContentImageUrl; }
        }

        public ContentResult()
        {
        }
    }
}
