/*
 * Holds the display name, help text and style for a toolbar class; RegistryIEToolbar reads only
 * Name.
 */
using System;

namespace Toolbar
{
    /// <summary>
    /// 工具栏的名称、提示文字和样式
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class BandObjectAttribute : Attribute
    {
        public string Name { get; set; }
        public string HelpText { get; set; }
        public BandObjectStyle Style { get; set; }
    }
}
