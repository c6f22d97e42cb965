/*
 * Registers the IE toolbar under LocalMachine; arguments are ignored, and a registry failure ends
 * the process unhandled.
 */
using Microsoft.Win32;

namespace ToolbarSetupAdmin
{
    /// <summary>
    /// 以管理员身份往LocalMachine注册IE工具栏（ToolbarSetup无法直接写入时启动）
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            Toolbar.CommonDefine.RegistryIEToolbar(Registry.LocalMachine);
        }
    }
}
