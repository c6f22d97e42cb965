namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// 抓取来源
    /// </summary>
    public enum CatchSource
    {
        /// <summary>
        /// 使用IE抓取
        /// </summary>
        IE = 0,

        /// <summary>
        /// 使用360抓取
        /// </summary>
        Browser360 = 1,

        /// <summary>
        /// 未知
        /// </summary>
        Unknown = 2
    }
}
