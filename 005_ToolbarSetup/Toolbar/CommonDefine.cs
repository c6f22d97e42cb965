/*
 * Helpers shared by the setup and the elevated Admin program: the install folder path, and the IE
 * toolbar registry entry written under whatever root key the caller passes.
 */
using System;
using System.IO;
using Microsoft.Win32;

namespace Toolbar
{
    /// <summary>
    /// 工具栏的公共定义
    /// </summary>
    public class CommonDefine
    {
        /// <summary>
        /// 插件安装目录（以目录分隔符结尾）
        /// </summary>
        public static string GetPluginPath()
        {
            string path = AppDomain.CurrentDomain.BaseDirectory;
            // BaseDirectory may lack the trailing separator; adding it lets callers append file
            // names directly.
            if (!path.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                path += Path.DirectorySeparatorChar;
            }
            return path;
        }

        /// <summary>
        /// 注册IE工具栏：root\SOFTWARE\Microsoft\Internet Explorer\Toolbar 下 {guid} = 工具栏名称。
        /// 无法写入时抛出异常
        /// </summary>
        public static void RegistryIEToolbar(RegistryKey root)
        {
            Type t = typeof(Toolbar);
            string name = t.Name;
            BandObjectAttribute[] boa = (BandObjectAttribute[])t.GetCustomAttributes(typeof(BandObjectAttribute), false);
            // Falls back to the class name when the attribute or its Name is missing.
            if (boa.Length == 1 && boa[0].Name != null)
            {
                name = boa[0].Name;
            }
            RegistryKey rk = root.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Toolbar", RegistryKeyPermissionCheck.ReadWriteSubTree);
            // Format "B" writes the Guid attribute's value in braces. Failures reach the caller
            // when CreateSubKey or SetValue throws for lack of write access.
            rk.SetValue(t.GUID.ToString("B"), name, RegistryValueKind.String);
            rk.Close();
        }
    }
}
