/*
 * Registers the shared Chrome extension with 360se6 as a registry key named by the extension id,
 * holding the path, version and key values taken from the ToolbarInstallerChrome base. Install
 * tries LocalMachine first and falls back to CurrentUser. Uninstall removes the key from both
 * hives, each in its own try, so a failure in one does not skip the other.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using Toolbar;
using Obnovik.PCPlugin.Util;

namespace ToolbarSetup {
	/// <summary>
	/// 360安全浏览器(极速模式)插件安装。与Chrome使用同一个扩展，注册到360se6的Extensions键下。
	/// </summary>
	public class ToolbarInstaller360se6 : ToolbarInstallerChrome {
        /// <summary>
        /// The trailing backslash lets the extension id be appended directly.
        /// </summary>
        private const String REG_360SE6_EXTENSIONS_PATH = @"Software\360se6\Extensions\";

        public override void Install(IDictionary stateSaver)
        {
            String path = REG_360SE6_EXTENSIONS_PATH + GetExtensionID();
            RegistryKey rk = null;
            try
            {
                // 先注册到LocalMachine，失败时改为注册到CurrentUser
                rk = Registry.LocalMachine.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            catch (Exception err1)
            {
                Logger.GetRoot().Warn("360se6插件无法注册到LocalMachine，改为注册到CurrentUser", err1);
                // An exception here is not caught and leaves Install; the LocalMachine error is
                // only logged as a warning.
                rk = Registry.CurrentUser.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            rk.SetValue("path", GetPackagePath(), RegistryValueKind.String);
            rk.SetValue("version", _ChromeExtensionsVersion, RegistryValueKind.String);
            rk.SetValue("key", GetExtensionsKey(), RegistryValueKind.String);
            rk.Close();
        }

        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(REG_360SE6_EXTENSIONS_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (rk != null)
                {
                    try
                    {
                        // DeleteSubKey without a second argument throws when the id key is
                        // missing; that lands in the catch below and is logged as an error, and
                        // finally still closes the parent key.
                        rk.DeleteSubKey(GetExtensionID());
                    }
                    finally
                    {
                        rk.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Error("卸载360se6插件出错。", e);
            }
            // 安装时改为注册到CurrentUser的键
            try
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_360SE6_EXTENSIONS_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (rk != null)
                {
                    // Passing false makes a missing key a no-op, so an install made only under
                    // LocalMachine logs nothing here.
                    rk.DeleteSubKey(GetExtensionID(), false);
                    rk.Close();
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Error("卸载360se6插件出错。", e);
            }
        }
	}
}
