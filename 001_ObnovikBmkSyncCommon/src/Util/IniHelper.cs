/*
 * Re-exports the base INI reader and writer in this namespace, adding no behavior.
 */
namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// INI文件读写（同 Obnovik.PCPlugin.Util.IniHelper）
    /// </summary>
    public class IniHelper : Obnovik.PCPlugin.Util.IniHelper
    {
        public IniHelper(string iniFile)
            : base(iniFile)
        {
        }
    }
}
