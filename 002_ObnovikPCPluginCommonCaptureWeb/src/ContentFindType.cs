namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    /// <summary>
    /// Where a search rule looks relative to the current node; values start at 1, so 0 is not a
    /// member.
    /// </summary>
    public enum ContentFindType
    {
        /// <summary>
        /// 父层找
        /// </summary>
        Parent = 1,
        /// <summary>
        /// 本层。只找同层第一个匹配的
        /// </summary>
        Self = 2,
        /// <summary>
        /// 本层及其后面的同层结点
        /// </summary>
        Sibling = 3,
        /// <summary>
        /// 子层
        /// </summary>
        Child = 4,
        /// <summary>
        /// 子孙层
        /// </summary>
        Descendant = 5

    }
}
