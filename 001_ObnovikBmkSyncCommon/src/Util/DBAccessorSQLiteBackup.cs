/*
 * Gives each source its own backup SQLite file in the backup folder, with every file using the
 * same tb_fav table.
 */
using System.IO;

namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// 备份目录中的书签备份数据库，第一次打开时创建数据库和表
    /// </summary>
    public class DBAccessorSQLiteBackup : DBAccessor
    {
        /// <summary>
        /// Times are stored in INTEGER columns here, while BookmarkItem holds them as text.
        /// </summary>
        private const string SQL_CREATE = @"create table if not exists tb_fav(obj_id TEXT, id INTEGER, parent_id INTEGER, is_folder INTEGER, title TEXT, original_title TEXT,
                                            url TEXT, pos INTEGER, create_time INTEGER, last_modify_time INTEGER, is_best INTEGER, reserved INTEGER)";

        public DBAccessorSQLiteBackup(string fileName)
            : base("Data Source=" + Path.Combine(CommonDefine.GetBackupPath(), fileName))
        {
            // Runs on every construction; "if not exists" leaves an existing table and its rows
            // untouched, and opening the connection creates the file when it is missing.
            Execute(SQL_CREATE);
        }
    }

    public class DBAccessorSQLiteBackupIE : DBAccessorSQLiteBackup
    {
        public DBAccessorSQLiteBackupIE() : base("backup_ie.db") { }
    }

    public class DBAccessorSQLiteBackup360 : DBAccessorSQLiteBackup
    {
        public DBAccessorSQLiteBackup360() : base("backup_360se.db") { }
    }

    public class DBAccessorSQLiteBackupChrome : DBAccessorSQLiteBackup
    {
        public DBAccessorSQLiteBackupChrome() : base("backup_chrome.db") { }
    }

    public class DBAccessorSQLiteBackupObnovik : DBAccessorSQLiteBackup
    {
        public DBAccessorSQLiteBackupObnovik() : base("backup_obnovik.db") { }
    }
}
