/*
 * Internal trimming modes, numbered from one, including both sides together.
 */
namespace Obnovik.PCPlugin.Common.CaptureWeb
{
    enum ContentTrimType
    {
        Left = 1,
        Right = 2,
        LeftRight = 3,
        BeginFromFirst = 4
    }
}
