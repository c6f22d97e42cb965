/*
 * Shows a tag as text over a background image, with a delete button at its right. Its own Click
 * fires only when that button is clicked. Layout is recomputed on every resize, and the text is
 * centred once on load. Mouse events on the button, the text, the background and an inner panel
 * all swap both images together between the leave, enter and down states.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Controls
{
    /// <summary>
    /// 标签的显示，包括标签文字以及“X”按钮
    /// </summary>
    [System.ComponentModel.DefaultEvent("Click")]
    public partial class TagLabel : UserControl
    {
        /// <summary>
        /// 标签文字与“X”按钮之间的距离
        /// </summary>
        private const int SPACE = 0;

        /// <summary>
        /// 标签文字左边的距离
        /// </summary>
        private const int TAG_MARGIN_LEFT = 1;

        /// <summary>
        /// The text lives in the inner label, so setting it changes what is drawn while the
        /// fixed-width label keeps its size. Browsable shows this override in the designer's
        /// property grid.
        /// </summary>
        [System.ComponentModel.Browsable(true)]
        public override string Text
        {
            get { return lbTag.Text; }
            set { lbTag.Text = value; }
        }

        private int _MaxLength = 0;

        public TagLabel()
        {
            InitializeComponent();
            lbTag.AutoSize = false;
            lbTag.Left = TAG_MARGIN_LEFT;

            // The height is read only here, as 23 from the designer size. Later resizes move the
            // button but never change its height.
            pbCancel.Size = new Size(23, this.Height);
            pbCancel.SizeMode = PictureBoxSizeMode.StretchImage;
            pbCancel.Image = Properties.Resources.TagLabelDeleteMouseLeave;

            pbBG.SizeMode = PictureBoxSizeMode.StretchImage;
            pbBG.Image = Properties.Resources.TagLabelMouseLeave;

            #region 为了显示出PictureBox中的Label，不得已为PictureBox加了个Panel，Panel充当了容器的位置，Label作为孙子出现。

            // The label is moved into a transparent panel inside pbBG so it draws over the
            // background image. The panel forwards hover events so the highlight holds while the
            // pointer is over it.
            Panel panel = new Panel();
            panel.MouseEnter += new EventHandler(bgPanel_MouseEnter);
            panel.MouseLeave += new EventHandler(bgPanel_MouseLeave);

            panel.Parent = pbBG;
            panel.BackColor = Color.Transparent;
            panel.Location = new Point(0, 0);

            lbTag.Parent = panel;
            lbTag.BackColor = Color.Transparent;

            #endregion

            ChangeSizeAndPosition();
        }

        private void TagLabel_Load(object sender, EventArgs e)
        {
            ArrangePosition();
        }

        private void TagLabel_Resize(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            ChangeSizeAndPosition();
        }

        /// <summary>
        /// 动态调整位置和尺寸，“X”按钮位于标签的右边，
        /// 标签背景图片的尺寸为容器宽度减去“X”按钮宽度，位置浮于标签下方。
        /// </summary>
        private void ChangeSizeAndPosition()
        {
            Logger.GetRoot().Debug("");
            // For the default 91 by 23 control with a 23-wide button, the button sits at x 68, the
            // background is 68 wide and the label is 73 wide.
            pbCancel.Location = new Point(this.Width - pbCancel.Width, 0);
            pbBG.Location = new Point(0, 0);
            pbBG.Size = new Size(this.Width - pbCancel.Width, this.Height);
            lbTag.Width = pbBG.Width + 5;
        }

        /// <summary>
        /// 取消旧标签的单击事件。
        /// </summary>
        [System.ComponentModel.Description("取消旧标签的单击事件。")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Category("操作")]
        public new event EventHandler Click;

        /// <summary>
        /// Only the delete button raises this event, because the new declaration hides the
        /// inherited Click. Clicks elsewhere on the tag do not raise it.
        /// </summary>
        private void pbCancel_Click(object sender, EventArgs e)
        {
            if (Click != null)
                Click(this, e);
        }

        /// <summary>
        /// 在第一次显示时将标签文字置中。
        /// </summary>
        private void ArrangePosition()
        {
            // This runs from Load, so centring uses the size the control has when it is first
            // loaded.
            ControlUtil.SetAlignMiddle(lbTag, this, -1);
        }

        //此时只显示为“删除状态”的叉“X”（从灰到红）
        private void pbCancel_MouseDown(object sender, MouseEventArgs e)
        {
            pbCancel.Image = Properties.Resources.TagLabelDeleteMouseDown;
            pbBG.Image = Properties.Resources.TagLabelMouseDown;
        }

        /// <summary>
        /// Releasing the button restores the hover images, not the idle ones, since the pointer is
        /// normally still over the button.
        /// </summary>
        private void pbCancel_MouseUp(object sender, MouseEventArgs e)
        {
            pbCancel.Image = Properties.Resources.TagLabelDeleteMouseEnter;
            pbBG.Image = Properties.Resources.TagLabelMouseEnter;
        }

        private void pbCancel_MouseEnter(object sender, EventArgs e)
        {
            pbCancel.Image = Properties.Resources.TagLabelDeleteMouseEnter;
            pbBG.Image = Properties.Resources.TagLabelMouseEnter;
        }

        private void pbCancel_MouseLeave(object sender, EventArgs e)
        {
            pbCancel.Image = Properties.Resources.TagLabelDeleteMouseLeave;
            pbBG.Image = Properties.Resources.TagLabelMouseLeave;
        }

        /// <summary>
        /// Hovering the text gives the same state as hovering the button, so the whole tag
        /// highlights together.
        /// </summary>
        private void lbTag_MouseEnter(object sender, EventArgs e)
        {
            pbCancel.Image = Properties.Resources.TagLabelDeleteMouseEnter;
            pbBG.Image = Properties.Resources.TagLabelMouseEnter;
        }

        private void lbTag_MouseLeave(object sender, EventArgs e)
        {
            pbCancel.Image = Properties.Resources.TagLabelDeleteMouseLeave;
            pbBG.Image = Properties.Resources.TagLabelMouseLeave;
        }

        /// <summary>
        /// The background and panel handlers call the button's handlers, so all parts share one
        /// pair of image states.
        /// </summary>
        private void pbBG_MouseEnter(object sender, EventArgs e)
        {
            pbCancel_MouseEnter(sender, e);
        }

        private void pbBG_MouseLeave(object sender, EventArgs e)
        {
            pbCancel_MouseLeave(sender, e);
        }

        private void bgPanel_MouseEnter(object sender, EventArgs e)
        {
            pbCancel_MouseEnter(sender, e);
        }

        private void bgPanel_MouseLeave(object sender, EventArgs e)
        {
            pbCancel_MouseLeave(sender, e);
        }
    }
}
