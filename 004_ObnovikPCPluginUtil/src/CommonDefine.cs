/*
 * Gathers settings shared by the plugin programs. These are data folders under the user's
 * application data folder, program paths read from config, a same-user duplicate-process check
 * that reads Linux procfs, and a login check that reads another client's INI property file.
 * Everything is static; IsDebug and ShowWebDetail are plain mutable fields set by callers.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// 公共定义：数据目录、运行状态和各程序共用的判断
    /// </summary>
    public class CommonDefine
    {
        /// <summary>
        /// 处理结果。别名指向同一个值，各调用方的名称都能通过同一个CheckURL的结果
        /// </summary>
        public enum Result
        {
            OK = 0,
            /// <summary>
            /// Aliases share their underlying value, so Enum.ToString on such a value may return
            /// any of its names.
            /// </summary>
            SUCCEED = OK,
            SUCCESS = OK,
            NG = 1,
            FAILED = NG,
            WEB_ERROR = NG,
            CLIP_ERROR = NG,
            URL_EMPTY = 2,
            URL_INVALID = 3,
            NOT_LOGIN = 4,
            NOLOGIN = NOT_LOGIN
        }

        /// <summary>
        /// 工作类型
        /// </summary>
        public enum WorkType
        {
            /// <summary>解析网页后显示对话框</summary>
            SAVE_WEB,
            /// <summary>保存网摘</summary>
            FOLLOW_ALERT,
            InitHandleNode
        }

        /// <summary>
        /// 调试模式：保留临时文件
        /// </summary>
        public static bool IsDebug = false;

        /// <summary>
        /// 显示测试用的网页详细窗口
        /// </summary>
        public static bool ShowWebDetail = false;

        /// <summary>
        /// 数据根目录（含日志），卸载时整体删除
        /// </summary>
        public static string GetDataRootPath()
        {
            // Every other data path in this class is built from this one.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Obnovik");
        }

        /// <summary>
        /// 日志路径的前缀
        /// </summary>
        public static string GetDataParentPath()
        {
            // Returns the root folder unchanged.
            return GetDataRootPath();
        }

        /// <summary>
        /// 网摘库，每个子目录是一个分类
        /// </summary>
        public static string GetDataPath()
        {
            return Path.Combine(GetDataRootPath(), "clips");
        }

        /// <summary>
        /// 网摘生成和截图的临时目录
        /// </summary>
        public static string GetDataTempPath()
        {
            return Path.Combine(GetDataRootPath(), "temp");
        }

        /// <summary>
        /// 程序旁边的内容规则文件
        /// </summary>
        public static string GetContentRulesFilePath()
        {
            // Resolved against the application base directory, not the current working directory.
            return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ContentRules.xml");
        }

        public static int GetOSBit()
        {
            // Reports the operating system's bitness, not this process's.
            return Environment.Is64BitOperatingSystem ? 64 : 32;
        }

        public static string GetChromeProgramFilePath()
        {
            return Config.Get("chrome.program.file");
        }

        /// <summary>
        /// 当前用户是否已有本程序的另一个进程在运行
        /// </summary>
        public static bool ExistProgramInCurrentUser()
        {
            // Matches by this process's own name, so a second copy of the same program is found.
            return ExistProcessInCurrentUser(Process.GetCurrentProcess().ProcessName);
        }

        /// <summary>
        /// 当前用户是否有该名称的其他进程（本进程除外）。Mono只把本进程叫作程序集名称，其他Mono进程都叫mono-sgen，
        /// 所以从/proc/&lt;pid&gt;/cmdline取程序名：mono运行的程序取其程序集名称
        /// </summary>
        protected static bool ExistProcessInCurrentUser(string processName)
        {
            int current = Process.GetCurrentProcess().Id;
            string uid = GetProcessUid(current);
            // Every numeric entry under /proc is a process; other entries fail TryParse and are
            // skipped.
            foreach (string dir in Directory.GetDirectories("/proc"))
            {
                int pid;
                // A process that ends during the scan yields a null name and so cannot match.
                if (int.TryParse(Path.GetFileName(dir), out pid) && pid != current
                    && string.Equals(GetProgramName(pid), processName, StringComparison.OrdinalIgnoreCase) && GetProcessUid(pid) == uid)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 进程的程序名（不含扩展名），进程已结束时为null
        /// </summary>
        private static string GetProgramName(int pid)
        {
            try
            {
                // cmdline is NUL-separated with a trailing NUL. Example:
                // mono\0--debug\0/opt/Sync.exe\0 gives mono, skips --debug and returns Sync;
                // /usr/bin/bash gives bash.
                string[] args = File.ReadAllText("/proc/" + pid + "/cmdline").Split('\0');
                string name = Path.GetFileNameWithoutExtension(args[0]);
                // If a mono command line has only option arguments, the result stays mono.
                for (int i = 1; (name == "mono" || name == "mono-sgen") && i < args.Length; i++)
                {
                    if (!args[i].StartsWith("-"))
                    {
                        return Path.GetFileNameWithoutExtension(args[i]);
                    }
                }
                return name;
            }
            catch (Exception)
            {
                // Any read or parse failure yields null.
                return null;
            }
        }

        /// <summary>
        /// 进程所有者的uid（procfs），进程已结束时为null
        /// </summary>
        protected static string GetProcessUid(int pid)
        {
            try
            {
                foreach (string line in File.ReadAllLines("/proc/" + pid + "/status"))
                {
                    if (line.StartsWith("Uid:"))
                    {
                        // Example: Uid:\t1000\t1000\t1000\t1000 gives the first number, 1000,
                        // which callers compare as a string.
                        return line.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries)[1];
                    }
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// 智慧云客户端的属性文件
        /// </summary>
        public static string GetMindCloudPropertyFile()
        {
            string file = Config.Get("mindCloud.property.file");
            if (string.IsNullOrEmpty(file))
            {
                // Falls back to a fixed file under application data when the config key is unset
                // or empty.
                file = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MindCloud/property.ini");
            }
            return file;
        }

        /// <summary>
        /// 智慧云客户端是否已登录：属性文件中有[LoginOn] user
        /// </summary>
        public static bool HasLoginMindCloudWinClient()
        {
            try
            {
                string file = GetMindCloudPropertyFile();
                // Only a nonblank user value counts. Any exception while reading is treated as not
                // logged in.
                return File.Exists(file) && new IniHelper(file).Read("LoginOn", "user").Trim() != "";
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static string GetMindCloudWinClientProgram()
        {
            return Config.Get("mindCloud.winClient.program");
        }
    }
}
