namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// 程序设置（同 Obnovik.PCPlugin.Util.Config）
    /// </summary>
    public class Config : Obnovik.PCPlugin.Util.Config
    {
    }
}
