namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// 截取范围。包含上边界左，还是右，或者全包含
    /// </summary>
    public enum MatchType
    {
        /// <summary>
        /// 左边界
        /// </summary>
        Left = 1,

        /// <summary>
        /// 中间界
        /// </summary>
        Middle = 2,

        /// <summary>
        /// 右边界
        /// </summary>
        Right = 3,

        /// <summary>
        /// 包含边界
        /// </summary>
        Full = 4,

        /// <summary>
        /// 忽略大小写的相等
        /// </summary>
        IgnoreCase = 5,

        /// <summary>
        /// 协议和域名相同
        /// </summary>
        HasProtocolDomain = 6
    }
}
