/*
 * Registers the browser extension through Chrome's external-extension registry key. Under a subkey
 * named by the extension ID it writes the crx file path and version, and these values are read
 * from Config when the class is first used. The ID and the crx file are chosen by operating-system
 * bitness. Install tries HKEY_LOCAL_MACHINE and falls back to HKEY_CURRENT_USER, while Uninstall
 * tries to delete from both independently. Both methods override the base class, so none of the IE
 * registration runs for this installer.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Win32;
using Toolbar;
using Obnovik.PCPlugin.Util;

namespace ToolbarSetup {
	public class ToolbarInstallerChrome : ToolbarInstaller {
        private const String REG_CHROME_EXTENSIONS_PATH = @"Software\Google\Chrome\Extensions\";
        private const String CHROME_EXTENSIONS_PATH_NAME = "chrome";
        /// <summary>
        /// Static, so each value is read from Config once per process and shared by every instance.
        /// </summary>
        protected static String _ChromeExtensionsID = Config.Get("chrome.extensions.id");
        protected static String _ChromeExtensionsCrx = Config.Get("chrome.extensions.crx");
        //在x64位操作系统上模拟32位的程序操作会导致系统的路径不同，32位的桌面插件运行在Windows\syswow64目录下。
        //给64位谷歌浏览器安装插件时必须修改注册表项HKEY_LOCAL_MACHINE\SOFTWARE\Google\Chrome\Extensions\PACKAGE_NAME。
        //将原始的PACKAGE_NAME替换掉。谷歌浏览器采用crx文件来安装插件的，该crx文件必须放在
        //HKEY_LOCAL_MACHINE\SOFTWARE\Google\Chrome\Extensions\PACKAGE_NAME
        //path所在的路径下，替换掉PACKAGE_NAME。
        //替换名称之后必须将crx文件复制到新的包名所在目录，否则谷歌浏览器会提示插件路径不存在。
        protected static String _ChromeExtensionsID4X64 = Config.Get("chrome.extensions.id.x64");
        protected static String _ChromeExtensionsCrx4X64 = Config.Get("chrome.extensions.crx.x64");
        protected static String _ChromeExtensionsVersion = Config.Get("chrome.extensions.version");

        /// <summary>
        /// Any exception while opening or creating the machine-wide key switches to
        /// HKEY_CURRENT_USER. A failure there, or while writing the values, propagates to Program,
        /// which logs it and shows a message.
        /// </summary>
        public override void Install(IDictionary stateSaver)
        {
            String path = REG_CHROME_EXTENSIONS_PATH + @"\" + GetExtensionID();
            RegistryKey rk = null;
            try
            {
                rk = Registry.LocalMachine.OpenSubKey(path, true);
                if (rk == null)
                {
                    rk = Registry.LocalMachine.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
            }
            catch (Exception err1)
            {
                Logger.GetRoot().Warn("工具栏无法注册到LocalMachine，改为注册到CurrentUser", err1);
                rk = Registry.CurrentUser.OpenSubKey(path, true);
                if (rk == null)
                {
                    rk = Registry.CurrentUser.CreateSubKey(path, RegistryKeyPermissionCheck.ReadWriteSubTree);
                }
            }
            // "path" points Chrome at the crx file and "version" carries the configured version
            // string.
            rk.SetValue("path", GetPackagePath(), RegistryValueKind.String);
            rk.SetValue("version", _ChromeExtensionsVersion, RegistryValueKind.String);
            rk.Close();
        }

        public override void Uninstall(IDictionary savedState)
        {
            try
            {
                // The machine-wide key is removed here, the per-user fallback entry written by
                // Install below.
                RegistryKey rk = Registry.LocalMachine.OpenSubKey(REG_CHROME_EXTENSIONS_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
                // Here DeleteSubKey throws when the ID subkey is missing, so an install that went
                // only to HKEY_CURRENT_USER logs an error at this step. The block below still
                // runs.
                if (rk != null)
                {
                    try
                    {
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
                Logger.GetRoot().Error("卸载Chrome插件出错。", e);
                Console.WriteLine(e.Message);
            }
            // 安装时改为注册到CurrentUser的键
            try
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_CHROME_EXTENSIONS_PATH, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (rk != null)
                {
                    // The false argument makes a missing subkey no error, so an install that went
                    // only to HKEY_LOCAL_MACHINE passes through silently.
                    rk.DeleteSubKey(GetExtensionID(), false);
                    rk.Close();
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Error("卸载Chrome插件出错。", e);
                Console.WriteLine(e.Message);
            }
        }

        /**
        * 返回X86／32位当前操作系统下Chrome插件ID，返回X64／64位当前操作系统下Chrome插件ID
        */
        protected static String GetExtensionID()
        {
            // Any bitness other than 32, for example 64, selects the x64 ID, and GetPackagePath
            // uses the same test, so the ID and the crx file always come from the same pair.
            if (Obnovik.PCPlugin.Util.CommonDefine.GetOSBit() == 32)
            {
                return _ChromeExtensionsID;
            }
            else
            {
                return _ChromeExtensionsID4X64;
            }
        }

        protected static String GetPackagePath()
        {
            // Example: on a 32-bit system the result is the plugin path followed by chrome\ and
            // the configured crx file name.
            String crxPath = Toolbar.CommonDefine.GetPluginPath() + CHROME_EXTENSIONS_PATH_NAME + @"\";
            if (Obnovik.PCPlugin.Util.CommonDefine.GetOSBit() == 32)
            {
                crxPath += _ChromeExtensionsCrx;
            }
            else
            {
                crxPath += _ChromeExtensionsCrx4X64;
            }
            return crxPath;
        }

        /**
         * 根据操作系统位数获取Chrome需要的Key
         */
        protected static String GetExtensionsKey()
        {
            // Unlike the ID and crx fields, the key is read from Config on every call rather than
            // cached.
            if (Obnovik.PCPlugin.Util.CommonDefine.GetOSBit() == 32)
            {
                return Config.Get("chrome.extensions.key");
            }
            else
            {
                return Config.Get("chrome.extensions.key.x64");
            }
        }

        private bool ValidateBrowser()
        {
            // Returns true only when a file exists at the Chrome program path that CommonDefine
            // reports.
            return File.Exists(Obnovik.PCPlugin.Util.CommonDefine.GetChromeProgramFilePath());
        }
	}
}
