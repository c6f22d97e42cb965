/*
 * Registers and removes an IE toolbar band object, the Toolbar.Toolbar type, under the current
 * user's registry hive. It also adds an IE right-click menu entry and writes the VBScript page
 * that entry points at into the plugin folder. Install calls Register, then RegistryIEContextMenu,
 * then CreateIEContextMenuScript. Uninstall deletes the menu keys, then calls Unregister, and then
 * deletes the data folder unless the build is a debug build. The script path and the
 * WebCatcher.exe path are built from the plugin path when an instance is created, and Install and
 * Uninstall are virtual so subclasses can replace both steps.
 */
using System;
using System.IO;
using System.Collections;
using System.Reflection;
using System.Diagnostics;
using Microsoft.Win32;
using Toolbar;
using Obnovik.PCPlugin.Util;
using System.Windows.Forms;

namespace ToolbarSetup
{
    public class ToolbarInstaller
    {
        /// <summary>
        /// Parent key under HKEY_CURRENT_USER for IE context menu items; each item is a subkey
        /// named by its menu text, which RegistryIEContextMenu creates and DeleteRegistryKey
        /// removes.
        /// </summary>
        private const string REG_KEY = @"Software\Microsoft\Internet Explorer\MenuExt\";
        /// <summary>
        /// Program compares the first command-line argument against this value to choose install
        /// over uninstall.
        /// </summary>
        public const string TYPE_INSTALL = "i";
        /// <summary>
        /// Executable launched by the generated context menu script; it is protected so subclasses
        /// can reach it.
        /// </summary>
        protected string _Program = Toolbar.CommonDefine.GetPluginPath() + "WebCatcher.exe";
        private string scriptPath = Toolbar.CommonDefine.GetPluginPath() + "geturl.htm";
        /// <summary>
        /// The three steps run in a fixed order: COM registration, then the menu key, then the
        /// script file that key points at. stateSaver is not used.
        /// </summary>
        public virtual void Install(IDictionary stateSaver)
        {
            this.Register(typeof(Toolbar.Toolbar));
            RegistryIEContextMenu("添加到云帆网摘");
            CreateIEContextMenuScript();
        }

        protected void OnCommitted(IDictionary savedState)
        { }

        /// <summary>
        /// Writes the COM registration for t twice, once under HKCU\CLSID and once under
        /// HKCU\Software\Classes\CLSID, keyed by the GUID in braces form ("B" format). The name and
        /// help text default to t.Name. A single BandObjectAttribute can override them and supply
        /// the style. With zero or several attributes the style stays 0, so no category subkeys and
        /// no toolbar entry are written.
        /// </summary>
        private void Register(Type t)
        {
            string guid = t.GUID.ToString("B");

            //注册到当前用户目录
            RegistryKey rkClsidTopCurrentUser = Registry.CurrentUser.CreateSubKey(@"CLSID\" + guid, RegistryKeyPermissionCheck.ReadWriteSubTree);
            RegistryKey rkClassesTopCurrentUser = Registry.CurrentUser.CreateSubKey(@"Software\Classes\CLSID\" + guid, RegistryKeyPermissionCheck.ReadWriteSubTree);
            RegistryKey rkClsidCategoriesCurrentUser = rkClsidTopCurrentUser.CreateSubKey("Implemented Categories", RegistryKeyPermissionCheck.ReadWriteSubTree);
            RegistryKey rkClassesCategoriesCurrentUser = rkClassesTopCurrentUser.CreateSubKey("Implemented Categories", RegistryKeyPermissionCheck.ReadWriteSubTree);
            RegistryKey rkClsidCodeBaseCurrentUser = rkClsidTopCurrentUser.CreateSubKey("InprocServer32", RegistryKeyPermissionCheck.ReadWriteSubTree);
            RegistryKey rkClassesCodeBaseCurrentUser = rkClassesTopCurrentUser.CreateSubKey("InprocServer32", RegistryKeyPermissionCheck.ReadWriteSubTree);

            BandObjectAttribute[] boa = (BandObjectAttribute[])t.GetCustomAttributes(typeof(BandObjectAttribute), false);
            string name = t.Name;
            string helpText = t.Name;
            BandObjectStyle style = 0;
            if (boa.Length == 1)
            {
                if (boa[0].Name != null)
                {
                    name = boa[0].Name;
                }
                if (boa[0].HelpText != null)
                {
                    helpText = boa[0].HelpText;
                }
                style = boa[0].Style;
            }

            // The unnamed default value and MenuText both carry the display name; identical values
            // go to both CLSID trees.
            rkClsidTopCurrentUser.SetValue(null, name);
            rkClsidTopCurrentUser.SetValue("MenuText", name);
            rkClsidTopCurrentUser.SetValue("HelpText", helpText);
            rkClassesTopCurrentUser.SetValue(null, name);
            rkClassesTopCurrentUser.SetValue("MenuText", name);
            rkClassesTopCurrentUser.SetValue("HelpText", helpText);
            // InprocServer32 names mscoree.dll and records the managed class, assembly and
            // CodeBase, so COM loads the type through the .NET runtime rather than from a native
            // DLL.
            rkClsidCodeBaseCurrentUser.SetValue(null, "mscoree.dll");
            rkClsidCodeBaseCurrentUser.SetValue("ThreadingModel", "Both");
            rkClsidCodeBaseCurrentUser.SetValue("Class", t.FullName);
            rkClsidCodeBaseCurrentUser.SetValue("Assembly", t.Assembly.ToString());
            rkClsidCodeBaseCurrentUser.SetValue("CodeBase", t.Assembly.CodeBase);
            rkClsidCodeBaseCurrentUser.SetValue("RuntimeVersion", "v2.0.50727");
            rkClassesCodeBaseCurrentUser.SetValue(null, "mscoree.dll");
            rkClassesCodeBaseCurrentUser.SetValue("ThreadingModel", "Both");
            rkClassesCodeBaseCurrentUser.SetValue("Class", t.FullName);
            rkClassesCodeBaseCurrentUser.SetValue("Assembly", t.Assembly.ToString());
            rkClassesCodeBaseCurrentUser.SetValue("CodeBase", t.Assembly.CodeBase);
            rkClassesCodeBaseCurrentUser.SetValue("RuntimeVersion", "v2.0.50727");
            // Each style flag adds its own Implemented Categories subkey under both trees, and
            // flags combine, so a style carrying two of these flags gets two category subkeys.
            if ((style & BandObjectStyle.ExplorerToolbar) == BandObjectStyle.ExplorerToolbar)
            {
                rkClsidCategoriesCurrentUser.CreateSubKey("{00021493-0000-0000-C000-000000000046}");
                rkClassesCategoriesCurrentUser.CreateSubKey("{00021493-0000-0000-C000-000000000046}");
            }
            if ((style & BandObjectStyle.HorizontalToolbar) == BandObjectStyle.HorizontalToolbar)
            {
                rkClsidCategoriesCurrentUser.CreateSubKey("{00021494-0000-0000-C000-000000000046}");
                rkClassesCategoriesCurrentUser.CreateSubKey("{00021494-0000-0000-C000-000000000046}");
            }
            if ((style & BandObjectStyle.Explorer) == BandObjectStyle.Explorer)
            {
                rkClsidCategoriesCurrentUser.CreateSubKey("{00021492-0000-0000-C000-000000000046}");
                rkClassesCategoriesCurrentUser.CreateSubKey("{00021492-0000-0000-C000-000000000046}");
            }
            // The keys are closed only after all writes, so an exception earlier skips the rest of
            // Register, including the toolbar, BHO and elevation entries.
            rkClsidTopCurrentUser.Close();
            rkClassesTopCurrentUser.Close();
            rkClsidCategoriesCurrentUser.Close();
            rkClassesCategoriesCurrentUser.Close();
            rkClsidCodeBaseCurrentUser.Close();
            rkClassesCodeBaseCurrentUser.Close();

            // HKEY_LOCAL_MACHINE is tried first. If that throws, the existing machine-wide toolbar
            // value for this GUID is read. When the value is absent or differs from name,
            // ToolbarSetupAdmin.exe is started from the program directory and is not waited for.
            // When it already matches, the toolbar is registered under HKEY_CURRENT_USER instead.
            if ((style & BandObjectStyle.Toolbar) == BandObjectStyle.Toolbar)
            {
                try
                {
                    Toolbar.CommonDefine.RegistryIEToolbar(Registry.LocalMachine);
                }
                catch (Exception err1)
                {
                    Logger.GetRoot().Warn("IE工具栏无法直接注册到LocalMachine", err1);
                    // 启动安装辅助
                    try
                    {
                        // 查看是否已经注册
                        RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Toolbar");
                        Object obj = null;
                        if (rk != null)
                        {
                            obj = rk.GetValue(guid);
                            rk.Close();
                        }
                        if (rk == null || obj == null || obj.ToString() != name)
                        {
                            Logger.GetRoot().Warn("通过ToolbarSetupAdmin.exe往LocalMachine注册IE工具栏");
                            Process.Start(AppDomain.CurrentDomain.BaseDirectory + "ToolbarSetupAdmin.exe");
                        }
                        else
                        {
                            Logger.GetRoot().Warn("IE工具栏已经注册到LocalMachine，改为注册到CurrentUser");
                            Toolbar.CommonDefine.RegistryIEToolbar(Registry.CurrentUser);
                        }
                    }
                    catch (Exception err2)
                    {
                        // Failures in the fallback are shown but not rethrown, so the BHO and
                        // elevation entries below are still written.
                        MessageBox.Show("IE工具栏注册失败了。\r\n\r\n" + err2.Message, "云帆网摘插件", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                }
            }

            // 修复问题：不让资源管理器加载该对象
            RegistryKey rkBrowserHelperObject = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\" + guid, RegistryKeyPermissionCheck.ReadWriteSubTree);
            // Unregister later removes this whole GUID subkey under Browser Helper Objects.
            rkBrowserHelperObject.SetValue("NoExplorer", 1, RegistryValueKind.DWord);
            rkBrowserHelperObject.Close();

            // 解决了360安全浏览器等需要管理员权限的问题。
            RegistryKey rk_ElevationPolicy = Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Low Rights\ElevationPolicy\" + guid, RegistryKeyPermissionCheck.ReadWriteSubTree);
            // Records WebCatcher.exe and the plugin folder under this GUID's ElevationPolicy key;
            // Unregister deletes the same subkey.
            rk_ElevationPolicy.SetValue("AppName", "WebCatcher.exe", RegistryValueKind.ExpandString);
            rk_ElevationPolicy.SetValue("AppPath", Toolbar.CommonDefine.GetPluginPath(), RegistryValueKind.String);
            rk_ElevationPolicy.SetValue("Policy", 3, RegistryValueKind.DWord);
            rk_ElevationPolicy.Close();
        }

        private void RegistryIEContextMenu(String menuName)
        {
            // Opens the item key or creates it, so repeating an install overwrites the same values
            // instead of adding a second menu item.
            string itemPath = REG_KEY + menuName;
            RegistryKey itemRK = Registry.CurrentUser.OpenSubKey(itemPath, true);
            if (itemRK == null)
            {
                itemRK = Registry.CurrentUser.CreateSubKey(itemPath, RegistryKeyPermissionCheck.ReadWriteSubTree);
            }
            // The default value is the path of geturl.htm, the page run when the menu item is
            // chosen.
            itemRK.SetValue(String.Empty, scriptPath, RegistryValueKind.String);//REG_SZ
            itemRK.SetValue("Contexts", 0x37, RegistryValueKind.DWord);
            // The "name" value holds the current application domain's friendly name.
            itemRK.SetValue("name", AppDomain.CurrentDomain.FriendlyName, RegistryValueKind.String);
            itemRK.Close();
        }

        /// <summary>
        /// FileMode.Create replaces any existing geturl.htm. The script takes the page URL, falling
        /// back to location.href when the URL is empty, and the page title. It strips double quotes
        /// from both and doubles any trailing run of backslashes. Finally it runs WebCatcher.exe
        /// with "2", the URL and the title as quoted arguments.
        /// </summary>
        private void CreateIEContextMenuScript()
        {
            FileStream fs = null;
            StreamWriter sw = null;
            try
            {
                fs = new FileStream(scriptPath, FileMode.Create, FileAccess.Write);
                sw = new StreamWriter(fs);
                sw.WriteLine("<script language=\"VBScript\">");
                sw.WriteLine("On Error Resume Next");
                sw.WriteLine("dim srcLocation, srcTitle, re");
                sw.WriteLine("srcLocation = external.menuArguments.document.URL");
                sw.WriteLine("If (srcLocation = Nothing Or srcLocation = \"\") Then");
                sw.WriteLine("  srcLocation = external.menuArguments.location.href");
                sw.WriteLine("End If");
                sw.WriteLine("srcTitle = external.menuArguments.document.title");
                sw.WriteLine("srcTitle = Replace(srcTitle, Chr(34), \"\")");
                sw.WriteLine("srcLocation = Replace(srcLocation, Chr(34), \"\")");
                sw.WriteLine("set re = New RegExp");
                // Doubling a trailing backslash run stops it from escaping the closing quote under
                // Windows command-line parsing; for example, C:\dir\ becomes C:\dir\\ before it is
                // wrapped in quotes.
                sw.WriteLine("re.Pattern = \"(\\\\+)$\"");
                sw.WriteLine("srcLocation = re.Replace(srcLocation, \"$1$1\")");
                sw.WriteLine("srcTitle = re.Replace(srcTitle, \"$1$1\")");
                sw.WriteLine("set shell = CreateObject(\"Wscript.Shell\")");
                // Produces: shell.Exec """<plugin>WebCatcher.exe"" 2 ""url"" ""title""", where the
                // doubled quotes are VBScript's escape for a single quote.
                string cmd = "shell.Exec \"\"\"" + _Program + "\"\" 2 \"\"\" & srcLocation & \"\"\" \"\"\" & srcTitle & \"\"\"\"";
                sw.WriteLine(cmd);
                sw.WriteLine("</script>");
            }
            finally
            {
                // Both the writer and the stream are closed even when a write throws; the
                // exception still propagates to the caller.
                if (sw != null)
                {
                    sw.Close();
                }
                if (fs != null)
                {
                    fs.Close();
                }
            }
        }

        public virtual void Uninstall(IDictionary savedState)
        {
            // The menu keys go first and the COM and registry entries after; Chrome and 360
            // subclasses override this whole method.
            this.OnBeforeUninstall(savedState);
            this.OnAfterUninstall(savedState);
        }

        protected void OnBeforeUninstall(IDictionary savedState)
        {
            // DeleteRegistryKey logs and swallows its own errors, so a missing key for either name
            // does not stop the uninstall.
            DeleteRegistryKey("添加到云帆网摘");
            DeleteRegistryKey("云帆网摘");
        }

        protected void OnAfterUninstall(IDictionary savedState)
        {
            this.Unregister(typeof(Toolbar.Toolbar));
            // In debug builds the data folder is kept, so only the registry entries are removed.
            if (!Obnovik.PCPlugin.Util.CommonDefine.IsDebug)
            {
                DeleteFolder();
            }
        }

        private void Unregister(Type t)
        {
            // Reads the style from a single BandObjectAttribute, as Register does. Each removal
            // sits in its own try block, so one failure only logs a warning and the remaining keys
            // are still deleted.
            string guid = t.GUID.ToString("B");
            BandObjectAttribute[] boa = (BandObjectAttribute[])t.GetCustomAttributes(typeof(BandObjectAttribute), false);
            BandObjectStyle style = 0;
            if (boa.Length == 1)
            {
                style = boa[0].Style;
            }
            // 移除注册的ToolBar
            if ((style & BandObjectStyle.Toolbar) == BandObjectStyle.Toolbar)
            {
                try
                {
                    RegistryKey rkCurrentUser = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Toolbar", RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (rkCurrentUser != null)
                    {
                        // The toolbar value is removed only from HKEY_CURRENT_USER. Passing false
                        // makes a missing value no error, while an entry that
                        // ToolbarSetupAdmin.exe placed under HKEY_LOCAL_MACHINE is left as is.
                        rkCurrentUser.DeleteValue(guid, false);
                        rkCurrentUser.Close();
                    }
                }
                catch (Exception e)
                {
                    Logger.GetRoot().Warn(@"卸载工具栏的注册信息出错。HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer\Toolbar\" + guid, e);
                }
            }
            // HKEY_CURRENT_USER\CLSID\工具栏GUID
            try
            {
                RegistryKey rkClsidTopCurrentUser = Registry.CurrentUser.OpenSubKey(@"CLSID", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (rkClsidTopCurrentUser != null)
                {
                    // DeleteSubKeyTree throws when the GUID subkey does not exist; that lands in
                    // the catch and becomes a warning.
                    rkClsidTopCurrentUser.DeleteSubKeyTree(guid);
                    rkClsidTopCurrentUser.Close();
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Warn(@"卸载工具栏的注册信息出错。ClassesRoot\CLSID\" + guid, e);
            }
            // HKEY_CURRENT_USER\SOFTWARE\Classes\CLSID\工具栏GUID
            try
            {
                RegistryKey rkClassesTopCurrentUser = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Classes\CLSID", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (rkClassesTopCurrentUser != null)
                {
                    rkClassesTopCurrentUser.DeleteSubKeyTree(guid);
                    rkClassesTopCurrentUser.Close();
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Warn(@"卸载工具栏的注册信息出错。HKEY_LOCAL_MACHINE\SOFTWARE\Classes\CLSID\" + guid, e);
            }
            // HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\
            try
            {
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (rk != null)
                {
                    rk.DeleteSubKeyTree(guid);
                    rk.Close();
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Warn(@"卸载工具栏的注册信息出错。HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\Browser Helper Objects\" + guid, e);
            }
            // 卸载IE安全性提示时选择"始终加载此加载项"产生的注册表问题
            try
            {
                RegistryKey rk_ElevationPolicy = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Low Rights\ElevationPolicy\", RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (rk_ElevationPolicy != null)
                {
                    rk_ElevationPolicy.DeleteSubKeyTree(guid);
                    rk_ElevationPolicy.Close();
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Warn(@"卸载工具栏的IE安全性提示注册信息出错。HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Internet Explorer\Low Rights\ElevationPolicy\" + guid, e);
            }
        }

        private void DeleteFolder()
        {
            try
            {
                // The logger is closed before the recursive delete and nothing is logged after it;
                // a failure is only written to the console.
                Logger.Close();
                Directory.Delete(Obnovik.PCPlugin.Util.CommonDefine.GetDataRootPath(), true);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.Message);
            }
        }

        private void DeleteRegistryKey(String menuName)
        {
            try
            {
                // DeleteSubKey without a second argument throws when menuName is absent; the outer
                // catch logs that as an error, and the finally still closes the parent key.
                RegistryKey rk = Registry.CurrentUser.OpenSubKey(REG_KEY, RegistryKeyPermissionCheck.ReadWriteSubTree);
                if (rk != null)
                {
                    try
                    {
                        rk.DeleteSubKey(menuName);
                    }
                    finally
                    {
                        rk.Close();
                    }
                }
            }
            catch (Exception e)
            {
                Logger.GetRoot().Error("删除右键的注册信息出错。", e);
                Console.WriteLine(e.Message);
            }
        }
    }
}
