/*
 * Bit flags, each a separate power of two, combined with | on the toolbar class.
 */
using System;

namespace Toolbar
{
    /// <summary>
    /// 工具栏样式，可以组合。前三个决定注册的组件类别，Toolbar表示注册到IE的工具栏
    /// </summary>
    [Flags]
    public enum BandObjectStyle : uint
    {
        ExplorerToolbar = 1,
        HorizontalToolbar = 2,
        Explorer = 4,
        Toolbar = 8
    }
}
