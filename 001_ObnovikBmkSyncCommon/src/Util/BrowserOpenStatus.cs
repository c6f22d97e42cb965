/*
 * Tracks a watched browser as closed, starting up, or running.
 */
namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// 浏览器的打开状态。Close为默认值：从未见到运行的浏览器算作已关闭
    /// </summary>
    public enum BrowserOpenStatus
    {
        Close,
        Opening,
        Opened
    }
}
