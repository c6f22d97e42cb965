namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// 日志（同 Obnovik.PCPlugin.Util.Logger）
    /// </summary>
    public class Logger : Obnovik.PCPlugin.Util.Logger
    {
    }
}
