/*
 * Connects to the browser's favorites database; FailIfMissing makes opening fail instead of
 * creating a file.
 */
namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// 360浏览器的收藏夹数据库（浏览器自己的，不存在时不创建）
    /// </summary>
    public class DBAccessorSQLite360 : DBAccessor
    {
        public DBAccessorSQLite360()
            : base("Data Source=" + CommonDefine.GetDBFile360() + ";FailIfMissing=True")
        {
        }
    }
}
