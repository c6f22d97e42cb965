/*
 * Reads MindCloud settings from its property INI file. The login user name is read once and cached
 * in a static field for the whole process. The bookmark-sync switch is read into an instance
 * property each time Read runs. The first-sync flag is read fresh on every call.
 */
using System;
using System.Threading;
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.MindCloud
{
    /// <summary>
    /// 智慧云属性类。
    /// </summary>
    public class MindCloudProperty
    {
        /// <summary>
        /// Per-instance lock taken with TryEnter, so a second concurrent Read returns at once
        /// instead of waiting.
        /// </summary>
        private object _LockOjbect = new object();
        private static string _LoginUser = null;
        private bool _EnableBookmark = false;

        public MindCloudProperty()
        {
        }

        /// <summary>
        /// 登录用户
        /// </summary>
        public static string LoginUser
        {
            get
            {
                // The value stays cached once it is non-null; while the INI read returns null, the
                // file is read again on each access.
                if (_LoginUser == null)
                {
                    IniHelper properties = new IniHelper(CommonDefine.GetMindCloudPropertyFile());
                    _LoginUser = properties.Read("LoginOn", "user");
                }
                return _LoginUser;
            }
        }
        /// <summary>是否允许书签同步。</summary>
        public bool EnableBookmark
        {
            get { return _EnableBookmark; }
            set { _EnableBookmark = value; }
        }
        #region public
        /// <summary>
        /// 读取属性。
        /// </summary>
        public void Read()
        {
            IniHelper properties = new IniHelper(CommonDefine.GetMindCloudPropertyFile());
            Logger.GetRoot().Debug("正在读取智慧云的相关属性......");
            // If another thread is already reading, this call changes nothing and EnableBookmark
            // keeps its previous value.
            if (Monitor.TryEnter(_LockOjbect))
            {
                try
                {
                    string readData = null;
                    //ebookmark
                    readData = properties.Read("Sources", "ebookmark");
                    // Only "1", ignoring surrounding whitespace, enables sync; " 1 " gives true,
                    // while null, "0" or any other text gives false.
                    if (readData != null && readData.Trim() == "1")
                    {
                        EnableBookmark = true;
                    }
                    else
                    {
                        EnableBookmark = false;
                    }
                    Logger.GetRoot().Debug("读取智慧云的相关属性完成.");
                }
                catch (Exception ex)
                {
                    // Errors are logged and swallowed; EnableBookmark keeps whatever value it had
                    // before.
                    Logger.GetRoot().Error("读取智慧云的相关属性时发生错误.", ex);
                }
                finally
                {
                    Monitor.Exit(_LockOjbect);
                }
            }
        }

        /// <summary>
        /// 读取第一次同步标记的属性。
        /// </summary>
        public static string ReadFirstSyncFlag()
        {
            IniHelper ini = new IniHelper(CommonDefine.GetMindCloudPropertyFile());
            // Not cached; each call opens the INI file again.
            return ini.Read("Sources", "ebmkdata");
        }
        #endregion
    }
}
