/*
 * Holds background images chosen by focus state: one for when the control has focus and one for
 * when it has not. ListBGImage adds a second pair for a list's last row. The constructors that
 * take images store clones, while the property setters store the references as given. TagImage
 * derives from Component.
 */
using System.Drawing;
using System.ComponentModel;

namespace Obnovik.PCPlugin.Controls
{
    /// <summary>
    /// 标志性的背景图片
    /// </summary>
    public class TagImage : Component
    {
        private Image _Focus;
        /// <summary>
        /// 获得焦点的图片
        /// </summary>
        public Image Focus
        {
            get { return _Focus; }
            set { _Focus = value; }
        }
        private Image _LostFocus;
        /// <summary>
        /// 失去焦点的图片
        /// </summary>
        public Image LostFocus
        {
            get { return _LostFocus; }
            set { _LostFocus = value; }
        }

        public TagImage()
        {

        }
        public TagImage(Image focus,Image lostFocus)
        {
            // Cloning gives this object its own copies, so later changes to the caller's images do
            // not reach it. Both arguments must be non-null.
            _Focus=(Image)focus.Clone() ;
            _LostFocus = (Image)lostFocus.Clone();
        }
    }

    /// <summary>
    /// 列表框的背景图片
    /// </summary>
    public class ListBGImage : TagImage
    {
        #region 变量
        //焦点图片变量
        private Image _LastRowFocus;
        /// <summary>
        /// List的最后一行焦点的图片样式
        /// </summary>
        public Image LastRowFocus
        {
            get { return _LastRowFocus; }
            set { _LastRowFocus = value; }
        }
        private Image _LastRowLostFocus;
        /// <summary>
        /// List的最后一行失去焦点的图片样式
        /// </summary>
        public Image LastRowLostFocus
        {
            get { return _LastRowLostFocus; }
            set { _LastRowLostFocus = value; }
        }
        #endregion
        public ListBGImage()
        { }
        /// <summary>
        /// Leaves LastRowFocus and LastRowLostFocus null.
        /// </summary>
        public ListBGImage(Image focus, Image lostFocus)
            : base(focus, lostFocus)
        { }
        public ListBGImage(Image focus, Image lostFocus, Image lastRowFocus, Image lastRowLostFocus)
            : base(focus, lostFocus)
        {
            // The base constructor has already cloned focus and lostFocus, so here all four stored
            // images are clones.
            _LastRowFocus = (Image)lastRowFocus.Clone();
            _LastRowLostFocus = (Image)lastRowLostFocus.Clone();
        }
    }
}
