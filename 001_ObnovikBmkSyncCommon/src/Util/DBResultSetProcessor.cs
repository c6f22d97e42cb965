/*
 * Implementations map one DataRow from DBAccessor.Query to an object.
 */
using System.Data;

namespace Obnovik.BmkSync.Util
{
    /// <summary>
    /// 把查询结果的一行转为对象
    /// </summary>
    public interface DBResultSetProcessor
    {
        object ProcessRow(DataRow row);
    }
}
