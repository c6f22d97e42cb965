namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// 内容修剪的方式（ContentRuleTrimer的trimType属性，整数或小写名称）
    /// </summary>
    public enum TrimType
    {
        /// <summary>
        /// 自定义，使用Value
        /// </summary>
        Self = 1,
        /// <summary>
        /// 换行
        /// </summary>
        Return = 2,
        /// <summary>
        /// 空格
        /// </summary>
        Space = 3,
        /// <summary>
        /// 制表符
        /// </summary>
        Tab = 4,
        /// <summary>
        /// 标点
        /// </summary>
        Punctuation = 5,
        /// <summary>
        /// 感叹号
        /// </summary>
        Exclamatory = 6,
        /// <summary>
        /// 问号
        /// </summary>
        Question = 7,
        /// <summary>
        /// 句号
        /// </summary>
        Point = 8,
        /// <summary>
        /// 分号
        /// </summary>
        Semicolon = 9,
        /// <summary>
        /// 逗号
        /// </summary>
        Comma = 10
    }
}
