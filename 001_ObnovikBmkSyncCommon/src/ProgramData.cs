/*
 * Reads and writes small pieces of program state in one INI file whose path comes from
 * CommonDefine.GetProgramDataFilePath. It holds the IE favorites folder, the IE update flag, the
 * bookmark revisions under sections "ie", "360" and "chrome", the Chrome server port and whether
 * the Chrome plugin has started. Each method opens its own IniHelper and catches and logs every
 * exception, so callers get null, false or a write that quietly did nothing rather than an error.
 * The Update*Revision helpers chain read, parse, increment and write.
 */
using System;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common
{
    public class ProgramData
    {
        public static string ReadObnovikFavoritesPathInIE()
        {
            string path = null;

            try
            {
                // If reading fails, path stays null, which looks the same to the caller as having
                // no value.
                IniHelper ini = new IniHelper(CommonDefine.GetProgramDataFilePath());
                path = ini.Read("ie", "obnovik_fav");
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("从系统数据(BmkSync.ini)中读取IE浏览器中的E本收藏夹目录时发生错误.", ex);
            }

            return path;
        }

        public static void WriteObnovikFavoritesPathInIE(string obnovikFav)
        {
            try
            {
                IniHelper ini = new IniHelper(CommonDefine.GetProgramDataFilePath());
                ini.Write("ie", "obnovik_fav", obnovikFav);
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("在系统数据(BmkSync.ini)中写入IE浏览器中的E本收藏夹目录时发生错误.", ex);
            }
        }

        public static bool ReadIEBmkUpdateFlag()
        {
            bool isUpdated = false;

            try
            {
                IniHelper ini = new IniHelper(CommonDefine.GetProgramDataFilePath());
                string tmpFlag = ini.Read("ie", "update");
                // Accepts "1" or "true" in any letter case. Null, "0" and anything else give
                // false.
                isUpdated = (tmpFlag != null && (tmpFlag == "1" || tmpFlag.ToLower() == "true"));
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("从系统数据(BmkSync.ini)中读取IE书签的更新标记时发生错误.", ex);
            }

            return isUpdated;
        }

        public static void WriteIEBmkUpdateFlag(bool isUpdated)
        {
            try
            {
                IniHelper ini = new IniHelper(CommonDefine.GetProgramDataFilePath());
                // Stored as "1" or "0", which ReadIEBmkUpdateFlag reads back as true or false.
                ini.Write("ie", "update", (isUpdated ? "1" : "0"));
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("在系统数据(BmkSync.ini)中写入IE书签的更新标记时发生错误.", ex);
            }
        }

        /// <summary>
        /// Writes the stored IE revision plus one, or 1 if there is none. PCBookmarkIESync instead
        /// writes the revision taken from its bookmarks' header.
        /// </summary>
        public static void UpdateIEBmkRevision()
        {
            int revi = GetNewIEBmkRevision();
            WriteIEBmkRevision(revi);
        }

        public static void WriteIEBmkRevision(int revision)
        {
            try
            {
                IniHelper ini = new IniHelper(CommonDefine.GetProgramDataFilePath());
                ini.Write("ie", "revision", revision.ToString());
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("在系统数据(BmkSync.ini)中写入IE书签的更新文件的版本号时发生错误.", ex);
            }
        }

        /// <summary>
        /// Returns the raw string, or null if reading failed; GetNewIEBmkRevision does the parsing.
        /// </summary>
        public static string ReadIEBmkRevision()
        {
            string rev = null;
            try
            {
                IniHelper ini = new IniHelper(CommonDefine.GetProgramDataFilePath());
                rev = ini.Read("ie", "revision");
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("在系统数据(BmkSync.ini)中读取IE书签的更新文件的版本号时发生错误.", ex);
            }

            return rev;
        }

        /// <summary>
        /// Example: a stored "7" gives 8, while null, blank or "abc" fail TryParse and give 1. This
        /// method only computes the value and writes nothing.
        /// </summary>
        public static int GetNewIEBmkRevision()
        {
            int result;
            if (int.TryParse(ReadIEBmkRevision(), out result))
            {
                result++;
            }
            else
            {
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Same read, increment and write as the IE version, in the "360" section.
        /// </summary>
        public static void Update360BmkRevision()
        {
            int revi = GetNew360BmkRevision();
            Write360BmkRevision(revi);
        }

        public static void Write360BmkRevision(int revision)
        {
            try
            {
                IniHelper ini = new IniHelper(CommonDefine.GetProgramDataFilePath());
                ini.Write("360", "revision", revision.ToString());
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("在系统数据(BmkSync.ini)中写入360书签的更新文件的版本号时发生错误.", ex);
            }
        }

        public static string Read360BmkRevision()
        {
            string rev = null;
            try
            {
                IniHelper ini = new IniHelper(CommonDefine.GetProgramDataFilePath());
                rev = ini.Read("360", "revision");
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("在系统数据(BmkSync.ini)中读取360书签的更新文件的版本号时发生错误.", ex);
            }

            return rev;
        }

        /// <summary>
        /// Works like GetNewIEBmkRevision for the "360" value: a stored "3" gives 4, and an
        /// unparsable value gives 1.
        /// </summary>
        public static int GetNew360BmkRevision()
        {
            int result;
            if (int.TryParse(Read360BmkRevision(), out result))
            {
                result++;
            }
            else
            {
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// Chrome counterpart of UpdateIEBmkRevision, using the "chrome" section.
        /// </summary>
        public static void UpdateChromeBmkRevision()
        {
            int revi = GetNewChromeBmkRevision();
            WriteChromeBmkRevision(revi);
        }

        public static void WriteChromeBmkRevision(int revision)
        {
            try
            {
                IniHelper ini = new IniHelper(CommonDefine.GetProgramDataFilePath());
                ini.Write("chrome", "revision", revision.ToString());
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("在系统数据(BmkSync.ini)中写入Chrome书签的更新文件的版本号时发生错误.", ex);
            }
        }

        public static string ReadChromeBmkRevision()
        {
            string rev = null;
            try
            {
                IniHelper ini = new IniHelper(CommonDefine.GetProgramDataFilePath());
                rev = ini.Read("chrome", "revision");
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("在系统数据(BmkSync.ini)中读取Chrome书签的更新文件的版本号时发生错误.", ex);
            }

            return rev;
        }

        /// <summary>
        /// Works like GetNewIEBmkRevision for the "chrome" value: an unparsable or missing value
        /// gives 1.
        /// </summary>
        public static int GetNewChromeBmkRevision()
        {
            int result;
            if (int.TryParse(ReadChromeBmkRevision(), out result))
            {
                result++;
            }
            else
            {
                result = 1;
            }

            return result;
        }

        /// <summary>
        /// The port is stored as its decimal string under the "chrome" section, key "port".
        /// </summary>
        public static void WriteChromeServerPort(int port)
        {
            try
            {
                IniHelper ini = new IniHelper(CommonDefine.GetProgramDataFilePath());
                ini.Write("chrome", "port", port.ToString());
            }
            catch (Exception ex)
            {
                Logger.GetRoot().Error("在系统数据(BmkSync.ini)中写入Chrome书签监视服务器的端口时发生错误.", ex);
            }
        }

        /// <summary>
        /// True only for "1" or "true" in any letter case. If Read returns null, ToLower throws,
        /// and the catch logs it and yields false, the same as any other failure.
        /// </summary>
        public static bool StartedChromePlugin
        {
            get
            {
                try
                {
                    IniHelper ini = new IniHelper(CommonDefine.GetProgramDataFilePath());
                    string started = ini.Read("chrome", "pluginStarted").ToLower();

                    return (started == "1" || started == "true");
                }
                catch (Exception ex)
                {
                    Logger.GetRoot().Error("在系统数据(BmkSync.ini)中获取Chrome的书签监视插件是否启用过时发生错误.", ex);
                }

                return false;
            }
        }
    }
}
