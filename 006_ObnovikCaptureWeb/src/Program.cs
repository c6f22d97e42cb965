/*
 * Starts the plugin: logging, then web parser arguments, then a Capture form built from the
 * parser's title and URL.
 */
using System;
using System.Windows.Forms;
using Obnovik.PCPlugin.Common.CaptureWeb;
using Obnovik.PCPlugin.Util;

namespace Obnovik.CaptureWeb
{
    static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            //开启日志
            Logger.Init();

            Logger.GetRoot().Info("示例本网摘插件启动中......");
            Logger.GetRoot().Info("WEB解析器正在初始化参数......");
            // On a parsing failure the error is logged and shown, and Main returns before any form
            // exists.
            try
            {
                WebParser.InitArgs(args);
                Logger.GetRoot().Info("WEB解析器初始化参数完成。");
            }
            catch (Exception e)
            {
                Logger.GetRoot().Error("示例本网摘插件初始化参数失败了。", e);
                MessageBox.Show("示例本网摘插件初始化参数失败了。");
                return;
            }

            // Both calls must come before the first form is created.
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            // Title and URL are read from the parser only after InitArgs has succeeded.
            Capture capture = new Capture(WebParser.GetWebParser().GetTitle(),
                                              WebParser.GetWebParser().GetUrl());
            Application.Run(capture);
        }
    }
}
