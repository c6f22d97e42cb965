/*
 * Checks that no other instance is running for the current user, then chooses install or uninstall
 * from the first argument and runs three browser installers in turn: the IE toolbar, the Chrome
 * extension and the 360 extreme-mode plugin. Each installer runs in its own try block, so a
 * failure is logged and shown in a message box and the next browser is still attempted. The
 * optional second argument narrows installation only: any non-null value skips IE and Chrome, and
 * only "360se6" still installs the 360 plugin, while uninstall ignores it.
 */
using System;
using System.Windows.Forms;
using Obnovik.PCPlugin.Util;

namespace ToolbarSetup
{
    class Program
    {
        /// <summary>
        /// Display labels for the three targets; each one prefixes the progress, success and
        /// failure text logged or shown for that browser.
        /// </summary>
        static readonly String BROWSER_IE = "IE/360安全浏览器(兼容模式)";
        static readonly String BROWSER_CHROME = "Chrome";
        static readonly String BROWSER_360SE6 = "360安全浏览器(极速模式)";
        static void Main(string[] args)
        {
            // If the instance check itself throws, the program stops before Logger.Init runs, so
            // the error reaches the user only through the message box.
            try
            {
                if (CommonDefine.ExistProgramInCurrentUser())
                {
                    Environment.Exit(1);
                    MessageBox.Show("检查当前系统用户是否打开了本程序的时候出现错误。");
                    return;
                }
            }
            catch
            {
                MessageBox.Show("检查当前系统用户是否打开了本程序的时候出现错误。");
                return;
            }
            // Must run before any Logger.GetRoot call below, because every installer block logs
            // through the root logger.
            Logger.Init();
            // With no arguments the default is install; any first argument other than TYPE_INSTALL
            // ("i"), for example "u", takes the uninstall branches.
            String type = ToolbarInstaller.TYPE_INSTALL;
            String name = null;
            String title = null;
            if (args.Length > 0)
            {
                type = args[0];
                if (args.Length > 1)
                {
                    name = args[1];
                }
            }
            if (type == ToolbarInstaller.TYPE_INSTALL)
            {
                title = "工具栏安装";
            }
            else
            {
                title = "工具栏卸载";
            }
            // Reassigned before each block so that the texts name the browser being processed, for
            // example "Chrome" + "工具栏安装" + "中......" while installing Chrome.
            String browser = BROWSER_IE;
            try
            {
                // 安装IE插件
                if (type == ToolbarInstaller.TYPE_INSTALL)
                {
                    // Install runs here only when no second argument was given; uninstall below
                    // never looks at name.
                    if (name == null)
                    {
                        Logger.GetRoot().Info(browser + title + "中......");
                        ToolbarInstaller cmp = new ToolbarInstaller();
                        cmp.Install(null);
                        Logger.GetRoot().Info(browser + title + "成功了。");
                    }
                }
                else
                {
                    Logger.GetRoot().Info(browser + title + "中......");
                    ToolbarInstaller cmp = new ToolbarInstaller();
                    cmp.Uninstall(null);
                    Logger.GetRoot().Info(browser + title + "成功了。");
                }
            }
            catch (Exception err)
            {
                Logger.GetRoot().Error(browser + title + "失败了：", err);
                MessageBox.Show(browser + title + "失败了。");
            }

            // 安装Chrome插件
            browser = BROWSER_CHROME;
            try
            {
                if (type == ToolbarInstaller.TYPE_INSTALL)
                {
                    if (name == null)
                    {
                        Logger.GetRoot().Info(browser + title + "中......");
                        ToolbarInstallerChrome cmp = new ToolbarInstallerChrome();
                        cmp.Install(null);
                        Logger.GetRoot().Info(browser + title + "成功了。");
                    }
                }
                else
                {
                    Logger.GetRoot().Info(browser + title + "中......");
                    ToolbarInstallerChrome cmp = new ToolbarInstallerChrome();
                    cmp.Uninstall(null);
                    Logger.GetRoot().Info(browser + title + "成功了。");
                }
            }
            catch (Exception err2)
            {
                Logger.GetRoot().Error(browser + title + "失败了：", err2);
                MessageBox.Show(browser + title + "失败了。");
            }

            // 安装360安全浏览器(极速模式)插件
            browser = BROWSER_360SE6;
            try
            {
                if (type == ToolbarInstaller.TYPE_INSTALL)
                {
                    // Example: the arguments "i 360se6" skip the IE and Chrome install blocks and
                    // install only this plugin.
                    if (name == null || name == "360se6")
                    {
                        Logger.GetRoot().Info(browser + title + "中......");
                        ToolbarInstaller360se6 cmp = new ToolbarInstaller360se6();
                        cmp.Install(null);
                        Logger.GetRoot().Info(browser + title + "成功了。");
                    }
                }
                else
                {
                    Logger.GetRoot().Info(browser + title + "中......");
                    ToolbarInstaller360se6 cmp = new ToolbarInstaller360se6();
                    cmp.Uninstall(null);
                    Logger.GetRoot().Info(browser + title + "成功了。");
                }
            }
            catch (Exception err3)
            {
                Logger.GetRoot().Error(browser + title + "失败了：", err3);
                MessageBox.Show(browser + title + "失败了。");
            }
        }
    }
}
