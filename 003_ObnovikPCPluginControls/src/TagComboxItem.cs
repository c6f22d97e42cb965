/*
 * Holds one combo box entry: its display text, an optional focus and lost-focus image pair, and a
 * free Tag object. Only the three-argument constructor creates Image.
 */
using System.Drawing;

namespace Obnovik.PCPlugin.Controls
{
    /// <summary>
    /// TagComboBox的Item类
    /// 包括显示的文本，相关联的图片，和用户自定义的TAG
    /// </summary>
    public class TagComboxItem
    {
        /// <summary>
        /// 自定义的
        /// </summary>
        public object Tag;
        /// <summary>
        /// 图片框
        /// </summary>
        public TagImage Image;
        /// <summary>
        /// 文本
        /// </summary>
        public string Text;

        public TagComboxItem()
        {

        }
        public TagComboxItem(string text)
        {
            Text = text;
        }
        public TagComboxItem(string text,Image imgFocus,Image imgLostFocus)
            : this(text)
        {
            // TagImage clones both images, so neither may be null.
            Image = new TagImage(imgFocus, imgLostFocus);
        }

        /// <summary>
        /// 显示的文本
        /// </summary>
        public override string ToString()
        {
            // Returns null when the item was built without text.
            return Text;
        }

    }
}
