namespace Obnovik.BmkSync.Common.Bmk
{
    /// <summary>
    /// 收藏夹同步方式。
    /// </summary>
    public enum BookmarkSyncType
    {
        /// <summary>
        /// 不同步
        /// </summary>
        None=0,

        /// <summary>
        /// IE。
        /// </summary>
        SyncIE=1,

        /// <summary>
        /// 360。
        /// </summary>
        Sync360=2,

        /// <summary>
        /// Chrome。
        /// </summary>
        SyncChrome=3,
    }

    /// <summary>
    /// 书签变化类型。
    /// </summary>
    public enum BookmarkChangeType
    {
        /// <summary>
        /// 书签改变。（包括从历史书签中读取到新的书签的情况，例如：在其他PC进行了更改。）
        /// </summary>
        BookmarkChanged=0,

        /// <summary>
        /// 浏览器改变。（添加）
        /// </summary>
        BrowserChanged=1,
    }
}
