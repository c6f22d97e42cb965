using System.Runtime.InteropServices;

namespace Toolbar
{
    /// <summary>
    /// IE工具栏
    /// </summary>
    [Guid("6B0E4A2C-93D1-4F57-8C3A-5E21D7F0B948")]
    [BandObject(Name = "云帆网摘", HelpText = "云帆网摘工具栏", Style = BandObjectStyle.HorizontalToolbar | BandObjectStyle.Toolbar)]
    public class Toolbar
    {
    }
}
