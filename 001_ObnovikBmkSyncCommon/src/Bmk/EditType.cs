namespace Obnovik.BmkSync.Common.Bmk
{
    /// <summary>
    /// 书签编辑类型（与备份比较的结果）。
    /// 两种写法是同一个值的别名：UPDATE = Update = Add = AddToBrowser，DELETE = Delete，NoEdit = Nothing。
    /// 0 是比较之前的默认值，不对应任何处理。
    /// </summary>
    public enum EditType
    {
        /// <summary>
        /// 没有改变
        /// </summary>
        Nothing = 1, NoEdit = Nothing,

        /// <summary>
        /// 新增或改变（备份保留，各浏览器写入）
        /// </summary>
        Add = 2, Update = Add, UPDATE = Add, AddToBrowser = Add,

        /// <summary>
        /// 新建
        /// </summary>
        New = 3,

        /// <summary>
        /// 删除
        /// </summary>
        Delete = 4, DELETE = Delete,

        /// <summary>
        /// 软件版专属书签（只存备份）
        /// </summary>
        SoftDeleted = 5,

        /// <summary>
        /// 原始
        /// </summary>
        Original = 6,

        /// <summary>
        /// 删除后更新
        /// </summary>
        UPDATE4DELETE = 7
    }
}
