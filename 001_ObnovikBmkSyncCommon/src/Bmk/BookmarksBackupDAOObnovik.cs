/*
 * Gives BookmarksBackupDAO its database accessor. On first use the getter creates a
 * DBAccessorSQLiteBackupObnovik and keeps it, unless the setter has already assigned a different
 * accessor.
 */
using Obnovik.BmkSync.Util;

namespace Obnovik.BmkSync.Common.Bmk
{
    public class BookmarksBackupDAOObnovik : BookmarksBackupDAO
    {
        private DBAccessor _DBAccessor = null;
        protected override DBAccessor DBAccessor
        {
            get
            {
                if (this._DBAccessor == null)
                {
                    this._DBAccessor = new DBAccessorSQLiteBackupObnovik();
                }
                return this._DBAccessor;
            }
            set { this._DBAccessor = value; }
        }
    }
}
