/*
 * Sets up log4net from an XML file named in app settings. Before configuring, it rewrites the
 * rolling file appender's file parameter so the log lands under the data parent folder. It also
 * exposes one shared ILog and a Close that shuts the repository down. Init must run before log
 * output reaches the configured appenders. Any exception inside Init is swallowed, which leaves
 * log4net unconfigured.
 */
using log4net;
using log4net.Config;

using System;
using System.IO;
using System.Xml;

namespace Obnovik.PCPlugin.Util
{
    public class Logger
    {
        static readonly ILog _logger = LogManager.GetLogger((typeof(Logger)));

        /// <summary>
        /// These are the attribute names used to find the appender and param elements and to read
        /// the path value. Both are read from app settings when the class is first used.
        /// </summary>
        private static readonly string ATTR_NAME = Config.Get("log4net.element.attr.name");
        private static readonly string ATTR_VALUE = Config.Get("log4net.element.attr.value");

        public static void Init()
        {
            try
            {
                // 初始化log4net
                string log4netPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Config.Get("log4net.file"));
                // The edited path lives only in this cloned node; the file on disk is not saved.
                var rootNode = XmlHelper.GetXmlNode(log4netPath, Config.Get("log4net.element.root")).Clone();
                var appenderNode = XmlHelper.GetChildXmlNode(rootNode, Config.Get("log4net.element.appender"), Logger.ATTR_NAME, Config.Get("log4net.element.attr.rollingLogFileAppender"));
                if (appenderNode == null)
                {
                    return;
                }

                var paramNode = XmlHelper.GetChildXmlNode(appenderNode, Config.Get("log4net.element.param"), ATTR_NAME, Config.Get("log4net.element.attr.file"));
                if (paramNode == null)
                {
                    return;
                }

                // 拼装路径
                paramNode.Attributes[ATTR_VALUE].Value = Path.Combine(CommonDefine.GetDataParentPath(), paramNode.Attributes[ATTR_VALUE].Value);

                XmlConfigurator.Configure((XmlElement)rootNode);
            }
            catch
            {
            }

        }

        public static ILog GetRoot()
        {
            return _logger;
        }

        /// <summary>
        /// Shuts down the whole repository this logger belongs to, which closes its appenders.
        /// </summary>
        public static void Close()
        {
            if (_logger != null)
            {
                _logger.Logger.Repository.Shutdown();
            }
        }

    }
}
