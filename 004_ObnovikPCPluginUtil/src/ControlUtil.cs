/*
 * Helpers for WinForms layout and drawing. SetAlignMiddle vertically centres a child control in
 * its parent, with an optional extra offset. GetRoundedRectanglePath builds a closed GraphicsPath
 * around a rectangle with rounded corners, and can keep the top two corners square.
 */
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.Drawing;

namespace Obnovik.PCPlugin.Util
{
    /// <summary>
    /// 控件绘制工具类
    /// </summary>
    public class ControlUtil
    {
        /// <summary>
        /// 计算某控件在容器中心的点
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent"></param>
        public static void SetAlignMiddle(Control child, Control parent)
        {
            // Same as passing a fixTop of 0.
            SetAlignMiddle(child, parent, 0);
        }
        /// <summary>
        /// 计算某控件在容器中心的点
        /// </summary>
        /// <param name="child"></param>
        /// <param name="parent"></param>
        public static void SetAlignMiddle(Control child, Control parent, int fixTop)
        {
            // Only Top is set; horizontal position is left alone. Example: parent height 100,
            // child 40, parent top margin 3 gives (60)/2 - 3 = 27. A child of height 120 would
            // give -13, which the clamp raises to 0.
            int top = (parent.Size.Height - child.Height) / 2 - parent.Margin.Top;
            if (top < 0)
            {
                top = 0;
            }
            // fixTop is added after the clamp, so a negative fixTop can still put the child above
            // 0.
            child.Top = top + fixTop;
        }

        /// <summary>
        /// 生成指定矩形的边角为弧形的图像
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="cornerRadius"></param>
        /// <returns></returns>
        public static GraphicsPath GetRoundedRectanglePath(Rectangle rect, int cornerRadius)
        {
            // All four corners are rounded.
            return GetRoundedRectanglePath(rect, cornerRadius, false);
        }

        /// <summary>
        /// 生成指定矩形的边角为弧形的图像
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="cornerRadius"></param>
        /// <param name="isRectTop">指定是否需要保持矩形上部为直角</param>
        /// <returns></returns>
        public static GraphicsPath GetRoundedRectanglePath(Rectangle rect, int cornerRadius, bool isRectTop)
        {
            // The path runs clockwise from the top-left corner: top edge, top-right corner, right
            // edge, bottom-right, bottom edge, bottom-left, then left edge.
            GraphicsPath roundedRect = new GraphicsPath();
            if (isRectTop)
            {
                // With isRectTop the corner is two straight segments that meet at (rect.X,
                // rect.Y), forming a square corner.
                roundedRect.AddLine(rect.X, rect.Y + cornerRadius, rect.X, rect.Y);
                roundedRect.AddLine(rect.X, rect.Y, rect.X + cornerRadius, rect.Y);
            }
            else
            {
                // Each arc sits in a square of side 2 * cornerRadius; 180 to 270 degrees is the
                // top-left quarter. For rect (0,0,100,50) and radius 10, the box is (0,0,20,20).
                roundedRect.AddArc(rect.X, rect.Y, cornerRadius * 2, cornerRadius * 2, 180, 90);
            }
            roundedRect.AddLine(rect.X + cornerRadius, rect.Y, rect.Right - cornerRadius * 2, rect.Y);
            if (isRectTop)
            {
                roundedRect.AddLine(rect.Right - cornerRadius, rect.Y, rect.Right, rect.Y);
                roundedRect.AddLine(rect.Right, rect.Y, rect.Right, rect.Y + cornerRadius);
            }
            else
            {
                roundedRect.AddArc(rect.Right - cornerRadius * 2, rect.Y, cornerRadius * 2, cornerRadius * 2, 270, 90);
            }
            roundedRect.AddLine(rect.Right, rect.Y + cornerRadius, rect.Right, rect.Y + rect.Height - cornerRadius * 2);
            // The bottom corners are arcs even when isRectTop is set. Their boxes are one pixel
            // smaller than the top boxes.
            roundedRect.AddArc(rect.Right - cornerRadius * 2, rect.Bottom - cornerRadius * 2, (cornerRadius * 2) - 1, (cornerRadius * 2) - 1, 0, 90);
            roundedRect.AddLine(rect.Right - cornerRadius, rect.Bottom, rect.X + cornerRadius, rect.Bottom);
            roundedRect.AddArc(rect.X, rect.Bottom - cornerRadius * 2, (cornerRadius * 2) - 1, (cornerRadius * 2) - 1, 90, 90);
            roundedRect.AddLine(rect.X, rect.Bottom - cornerRadius, rect.X, rect.Y + cornerRadius);
            // CloseFigure joins the end of the left edge back to the first point of the path.
            roundedRect.CloseFigure();
            return roundedRect;
        }
    }
}
