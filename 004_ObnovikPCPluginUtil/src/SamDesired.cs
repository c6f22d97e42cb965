namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// Access flags for picking the registry view when combined into samDesired.
    /// </summary>
    public class SamDesired
    {

        public static readonly uint KEY_WOW64_32KEY = 0x0200;
        public static readonly uint KEY_WOW64_64KEY = 0x0100;
    }
}
