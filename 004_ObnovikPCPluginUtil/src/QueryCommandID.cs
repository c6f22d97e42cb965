namespace Obnovik.PCPlugin.Util
{
    #region query command id define
    //最好设为常量以优化性能
    public class QueryCommandID
    {
        /// <summary>
        /// 字体
        /// </summary>
        public const string FontName = "FontName";

        /// <summary>
        /// 字体大小
        /// </summary>
        public const string FontSize = "FontSize";

        /// <summary>
        /// 粗体
        /// </summary>
        public const string Bold = "Bold";

        /// <summary>
        /// 斜体
        /// </summary>
        public const string Italic = "Italic";

        /// <summary>
        /// 下划线
        /// </summary>
        public const string Underline = "Underline";

        /// <summary>
        /// 有序号
        /// </summary>
        public const string InsertOrderedList = "InsertOrderedList";

        /// <summary>
        /// 无序号
        /// </summary>
        public const string InsertUnorderedList = "InsertUnorderedList";

        /// <summary>
        /// 左对齐
        /// </summary>
        public const string JustifyLeft = "JustifyLeft";

        /// <summary>
        /// 居中
        /// </summary>
        public const string JustifyCenter = "JustifyCenter";

        /// <summary>
        /// 右对齐
        /// </summary>
        public const string JustifyRight = "JustifyRight";

        /// <summary>
        /// 两端对齐
        /// </summary>
        public const string JustifyFull = "JustifyFull";

        /// <summary>
        /// 超链接
        /// </summary>
        public const string CreateLink = "CreateLink";

        /// <summary>
        /// 图片
        /// </summary>
        public const string InsertImage = "InsertImage";

        /// <summary>
        /// 取消超链接
        /// </summary>
        public const string Unlink = "Unlink";
    } 
    #endregion
}
