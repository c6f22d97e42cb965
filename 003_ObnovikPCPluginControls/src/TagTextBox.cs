/*
 * A skinned single-box text input: a borderless TextBox sits on top of three picture boxes that
 * draw a left cap, a tiled middle and a right cap. Two image sets are kept, a normal one and a
 * focus/hover one, and the IsFocus setter swaps the pictures between them. Resize keeps the caps
 * at fixed widths against the edges, stretches the middle and the text box between them, and
 * centres the text box vertically. Most public properties read and write the inner TextBox, and
 * each TextBox event is re-raised through an event declared here with this control as sender. The
 * constructor must run InitializeComponent before the two Init methods, which use the child
 * controls it creates.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Controls
{
    public partial class TagTextBox : UserControl
    {

        /// <summary>
        /// Left and right margins equal the cap widths, so the text box starts where the left cap
        /// ends; top and bottom margins shrink the text box height, and TEXTBOX_TOP_FIX moves the
        /// centred text box down by one pixel.
        /// </summary>
        private const int TEXTBOX_MARGIN_LEFT = 6;
        private const int TEXTBOX_MARGIN_TOP = 2;
        private const int TEXTBOX_MARGIN_RIGHT = 6;
        private const int TEXTBOX_MARGIN_BOTTOM = 2;
        private const int TEXTBOX_TOP_FIX = 1;

        public TagTextBox()
        {
            // Double buffering with all painting done in WM_PAINT reduces flicker while the four
            // overlapping children repaint.
            this.SetStyle(ControlStyles.OptimizedDoubleBuffer | ControlStyles.AllPaintingInWmPaint, true);
            InitializeComponent();
            // Assigns the image fields directly instead of through the BackgroundImage setter, so
            // the pictures keep the images the designer gave them until BackgroundImage is set or
            // IsFocus changes.
            InitBackgroundImage();
            InitTextBox();
        }

        private void InitBackgroundImage()
        {
            _BackgroundImage = new ObnovikTextBoxBGImage(
                    Properties.Resources.TextBoxLeftMouseLeave,
                    Properties.Resources.TextBoxMiddleMouseLeave,
                    Properties.Resources.TextBoxRightMouseLeave);
            _FocusBackgroundImage = new ObnovikTextBoxBGImage(
                        Properties.Resources.TextBoxLeftMouseEnter,
                        Properties.Resources.TextBoxMiddleMouseEnter,
                        Properties.Resources.TextBoxRightMouseEnter);

            // Each picture forwards MouseEnter and MouseLeave to the text box handlers, so
            // hovering over a cap or the middle switches the skin the same way as hovering over
            // the text.
            picLeft.Width = TEXTBOX_MARGIN_LEFT;
            picLeft.SizeMode = PictureBoxSizeMode.StretchImage;
            picLeft.BorderStyle = BorderStyle.None;
            picLeft.MouseEnter += new EventHandler(txt_MouseEnter);
            picLeft.MouseLeave += new EventHandler(txt_MouseLeave);

            // With the designer width of 68 this gives 68 - 6 - 6 = 56, matching the designer
            // layout.
            picMiddle.Width = this.Width - TEXTBOX_MARGIN_LEFT - TEXTBOX_MARGIN_RIGHT;
            picMiddle.BackgroundImageLayout = ImageLayout.Tile;
            picMiddle.BorderStyle = BorderStyle.None;
            picMiddle.MouseEnter += new EventHandler(txt_MouseEnter);
            picMiddle.MouseLeave += new EventHandler(txt_MouseLeave);

            picRight.Width = TEXTBOX_MARGIN_RIGHT;
            picRight.SizeMode = PictureBoxSizeMode.StretchImage;
            picRight.BorderStyle = BorderStyle.None;
            picRight.MouseEnter += new EventHandler(txt_MouseEnter);
            picRight.MouseLeave += new EventHandler(txt_MouseLeave);

            SetBackgroundImageLocation();
        }

        /// <summary>
        /// Must run after the widths are set, because the right cap's position is computed from its
        /// own width.
        /// </summary>
        private void SetBackgroundImageLocation()
        {
            picLeft.Left = 0;
            picLeft.Top = 0;
            picMiddle.Left = picLeft.Left + picLeft.Width;
            picMiddle.Top = 0;
            // Anchors the right cap to the right edge: for width 68 and cap width 6 its Left is
            // 62.
            picRight.Left = this.Width - picRight.Width;
            picRight.Top = 0;
        }

        /// <summary>
        /// A skin with no middle or right image is treated as a single picture: the left picture is
        /// stretched over the whole width and the other two collapse to zero width; for example,
        /// width 100 gives 100, 0, 0 instead of 6, 88, 6.
        /// </summary>
        private void SetBackgroundImageWidth()
        {
            if (BackgroundImage != null && BackgroundImage.Middle != null && BackgroundImage.Right != null)
            {
                picLeft.Width = TEXTBOX_MARGIN_LEFT;
                picRight.Width = TEXTBOX_MARGIN_RIGHT;
                picMiddle.Width = this.Width - picLeft.Width - picRight.Width;
            }
            else
            {
                picLeft.Width = this.Width;
                picMiddle.Width = 0;
                picRight.Width = 0;
            }
        }

        private void InitTextBox()
        {
            // With AutoSize off, the text box height can be set freely in Resize instead of
            // following the font height.
            txt.AutoSize = false;
            txt.BorderStyle = BorderStyle.None;
            // Every handler below logs and re-raises the event as coming from this control; some
            // also change the skin first.
            txt.KeyDown += new KeyEventHandler(txt_KeyDown);
            txt.KeyPress += new KeyPressEventHandler(txt_KeyPress);
            txt.KeyUp += new KeyEventHandler(txt_KeyUp);
            txt.LostFocus += new EventHandler(txt_LostFocus);
            txt.GotFocus += new EventHandler(txt_GotFocus);
            txt.MouseClick += new MouseEventHandler(txt_MouseClick);
            txt.MouseDoubleClick += new MouseEventHandler(txt_MouseDoubleClick);
            txt.MouseDown += new MouseEventHandler(txt_MouseDown);
            txt.MouseEnter += new EventHandler(txt_MouseEnter);
            txt.MouseHover += new EventHandler(txt_MouseHover);
            txt.MouseLeave += new EventHandler(txt_MouseLeave);
            txt.MouseMove += new MouseEventHandler(txt_MouseMove);
            txt.MouseUp += new MouseEventHandler(txt_MouseUp);
            txt.MouseWheel += new MouseEventHandler(txt_MouseWheel);
            txt.TextChanged += new EventHandler(txt_TextChanged);
            txt.Validated += new EventHandler(txt_Validated);
            txt.Validating += new CancelEventHandler(txt_Validating);
        }

        #region 属性

        #region 自定义属性

        [Category("行为"), Description("是否多行显示")]
        public bool Multiline
        { 
            get {return txt.Multiline; } 
            set { txt.Multiline = value; } 
        }

        [Category("行为"), Description("是否以密码形式显示字符")]
        public bool UseSystemPasswordChar 
        { 
            get { return txt.UseSystemPasswordChar; } 
            set { txt.UseSystemPasswordChar = value; } 
        }

        /// <summary>
        /// Has no setter, so the border style always reads None and cannot be changed through this
        /// property.
        /// </summary>
        [Browsable(true)]
        public new BorderStyle BorderStyle { get { return BorderStyle.None; } }


        [Browsable(false)]
        public new Color BackColor
        {
            get { return base.BackColor; }
            set { base.BackColor = value; }
        }

        ObnovikTextBoxBGImage _BackgroundImage;
        [Category("外观"),Browsable(true), Description("没有焦点或鼠标不在控件上时的背景图片"), Bindable(true)]
        public new ObnovikTextBoxBGImage BackgroundImage
        {
            get { return _BackgroundImage; }
            set
            {
                // A null value or one with no Left image is ignored and the previous skin stays; a
                // missing Middle or Right leaves the old picture in place, but
                // SetBackgroundImageWidth then collapses those pictures to zero width.
                if (value != null && value.Left != null)
                {
                    _BackgroundImage = value;
                    picLeft.Image = _BackgroundImage.Left;
                    if (_BackgroundImage.Middle != null)
                    {
                        picMiddle.BackgroundImage = _BackgroundImage.Middle;
                    }
                    if (_BackgroundImage.Right != null)
                    {
                        picRight.Image = _BackgroundImage.Right;
                    }
                    // Widths first, then positions, because the right cap's Left depends on its
                    // width.
                    SetBackgroundImageWidth();
                    SetBackgroundImageLocation();
                }
            }
        }

        ObnovikTextBoxBGImage _FocusBackgroundImage;
        [Browsable(true), Description("有焦点或鼠标在控件上时的背景图片"), Bindable(true), Category("外观")]
        public virtual ObnovikTextBoxBGImage FocusBackgroundImage
        {
            get { return _FocusBackgroundImage; }
            set
            {
                // Only stores the new set; the pictures do not change until IsFocus is next set to
                // true.
                if (value != null && value.Left != null) _FocusBackgroundImage = value;
            }
        }

        [Browsable(true)]
        public new ImageLayout BackgroundImageLayout
        {
            get { return base.BackgroundImageLayout; }
            set { base.BackgroundImageLayout = value; }
        }

        bool _IsFocus = false;
        /// <summary>
        /// Both image fields hold objects from construction on, since both setters reject null, so
        /// this setter reads them without null checks. It repaints on every assignment, even when
        /// the value is unchanged.
        /// </summary>
        public virtual bool IsFocus
        {
            get { return _IsFocus; }
            set
            {
                _IsFocus = value;
                if (_IsFocus)
                {
                    picLeft.Image = FocusBackgroundImage.Left;
                    if (FocusBackgroundImage.Middle != null)
                    {
                        picMiddle.BackgroundImage = FocusBackgroundImage.Middle;
                    }
                    if (FocusBackgroundImage.Right != null)
                    {
                        picRight.Image = FocusBackgroundImage.Right;
                    }
                }
                else
                {
                    picLeft.Image = BackgroundImage.Left;
                    if (BackgroundImage.Middle != null)
                    {
                        picMiddle.BackgroundImage = BackgroundImage.Middle;
                    }
                    if (BackgroundImage.Right != null)
                    {
                        picRight.Image = BackgroundImage.Right;
                    }
                }
            }
        }

        Color _borderColor = Color.FromArgb(166, 208, 226);
        Color _shadowColor = Color.FromArgb(175, 212, 228);
        Color _backColor = Color.Transparent;
        /// <summary>
        /// Backing value for ForeColor; the getter returns this stored value, not the inner text
        /// box colour.
        /// </summary>
        Color _foreColor = Color.Black;

        [Description("文本颜色"), Browsable(true), Category("外观")]
        public new Color ForeColor
        {
            get{return this._foreColor;}
            // Applies the colour only to the inner text box; the base control's ForeColor is left
            // unchanged.
            set{this._foreColor = value; txt.ForeColor = value;}
        }

        [Browsable(true), Category("外观"), Description("鼠标形状")]
        public new Cursor Cursor
        {
            get { return txt.Cursor; }
            set { txt.Cursor = value; }
        }
        #endregion

        #region MS 属性

        [Category("外观"), Description("获取一个值，该值指示控件是否有输入焦点。")]
        public override bool Focused { get { return txt.Focused; } }

        [Category("行为"), Description("自动提示方式")]
        public AutoCompleteMode AutoCompleteMode
        {
            get { return txt.AutoCompleteMode; }
            set { txt.AutoCompleteMode = value; }
        }

        [Category("行为"), Description("自动提示类型")]
        public AutoCompleteSource AutoCompleteSource
        {
            get { return txt.AutoCompleteSource; }
            set { txt.AutoCompleteSource = value; }
        }


        [Browsable(true), Category("布局"), Description("文本")]
        public override string Text
        {
            get { return txt.Text; }
            set
            {
                txt.Text = value;
            }
        }

        [Browsable(true)]
        public int MaxLength
        {
            get { return txt.MaxLength; }
            set { txt.MaxLength = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public string SelectedText
        {
            get { return txt.SelectedText; }
            set { txt.SelectedText = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectionLength
        {
            get { return txt.SelectionLength; }
            set { txt.SelectionLength = value; }
        }

        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectionStart
        {
            get { return txt.SelectionStart; }
            set { txt.SelectionStart = value; }
        }

        #endregion

        #endregion

        #region 事件转发

        /// <summary>
        /// These declarations hide the base Control events with the same names, so a handler
        /// attached through a TagTextBox reference gets the forwarded text box event with this
        /// control as sender.
        /// </summary>
        public event KeyEventHandler KeyDown;
        public event KeyPressEventHandler KeyPress;
        public event KeyEventHandler KeyUp;

        public event EventHandler LostFocus;
        public event EventHandler GotFocus;

        public event MouseEventHandler MouseClick;
        public event MouseEventHandler MouseDoubleClick;
        public event MouseEventHandler MouseDown;
        public event EventHandler MouseEnter;
        public event EventHandler MouseHover;
        public event EventHandler MouseLeave;
        public event MouseEventHandler MouseMove;
        public event MouseEventHandler MouseUp;
        public event MouseEventHandler MouseWheel;

        public event EventHandler TextChanged;

        public event EventHandler Validated;
        public event CancelEventHandler Validating;

        #endregion

        #region 事件

        private void TagTextBox_Load(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Each axis is only relaid out while the control is larger than the two margins combined,
        /// which keeps the computed sizes above zero.
        /// </summary>
        private void TagTextBox_Resize(object sender, EventArgs e)
        {
            if (this.Width > TEXTBOX_MARGIN_LEFT + TEXTBOX_MARGIN_RIGHT)
            {
                SetBackgroundImageWidth();
                SetBackgroundImageLocation();
                // The text box width ignores whether the caps are visible, so it stays inset by 6
                // on each side even for a single-image skin; width 100 gives a text box width of
                // 88.
                txt.Width = this.Width - TEXTBOX_MARGIN_LEFT - TEXTBOX_MARGIN_RIGHT;
            }
            if (this.Height > TEXTBOX_MARGIN_TOP + TEXTBOX_MARGIN_BOTTOM)
            {
                picLeft.Height = this.Height;
                picMiddle.Height = this.Height;
                picRight.Height = this.Height;
                txt.Height = this.Height - TEXTBOX_MARGIN_TOP - TEXTBOX_MARGIN_BOTTOM;
                // For height 25: text box height 25 - 2 - 2 = 21, top (25 - 21) / 2 + 1 = 3.
                txt.Location = new Point(TEXTBOX_MARGIN_LEFT, (this.Height - txt.Height) / 2 + TEXTBOX_TOP_FIX);
            }
        }

        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (KeyDown != null) KeyDown(this, e);
        }

        private void txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (KeyPress != null) KeyPress(this, e);
        }

        private void txt_KeyUp(object sender, KeyEventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (KeyUp != null) KeyUp(this, e);
        }

        private void txt_LostFocus(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (LostFocus != null) LostFocus(this, e);
        }

        private void txt_GotFocus(object sender, EventArgs e)
        {
            // Logs the current heights and text box top, the values that Resize computes.
            Logger.GetRoot().Debug("this.Height: " + this.Height + ", txt.Height: " + txt.Height + ", txt.Top: " + txt.Top);
            // The focus skin is shown before GotFocus subscribers run.
            IsFocus = true;
            if (GotFocus != null) GotFocus(this, e);
        }

        private void txt_MouseClick(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (MouseClick != null) MouseClick(this, e);
        }

        private void txt_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (MouseDoubleClick != null) MouseDoubleClick(this, e);
        }

        private void txt_MouseDown(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");
            // Focuses the text box on mouse down before forwarding, so the focus skin and GotFocus
            // come first.
            txt.Focus();
            if (MouseDown != null) MouseDown(this, e);
        }

        private void txt_MouseEnter(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            // Hover uses the same skin as focus.
            IsFocus = true;
            if (MouseEnter != null) MouseEnter(this, e);
        }

        private void txt_MouseHover(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (MouseHover != null) MouseHover(this, e);
        }

        private void txt_MouseLeave(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            // Reverts to the normal skin only if the text box has no focus, so a focused box keeps
            // the focus skin after the mouse leaves.
            if (!this.Focused) IsFocus = false;
            if (MouseLeave != null) MouseLeave(this, e);
        }

        private void txt_MouseMove(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (MouseMove != null) MouseMove(this, e);
        }

        private void txt_MouseUp(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (MouseUp != null) MouseUp(this, e);
        }

        private void txt_MouseWheel(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (MouseWheel != null) MouseWheel(this, e);
        }

        private void txt_TextChanged(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (TextChanged != null) TextChanged(this, e);
        }

        private void txt_Validated(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            // Subscribers still see IsFocus true; the normal skin is restored only after they
            // return. Losing focus alone does not restore it.
            if (Validated != null) Validated(this, e);
            IsFocus = false;
        }

        private void txt_Validating(object sender, CancelEventArgs e)
        {
            Logger.GetRoot().Debug("");
            // The same CancelEventArgs object is passed on, so a subscriber that sets Cancel
            // cancels the inner text box's validation, and then Validated and the skin reset do
            // not follow.
            if (Validating != null) Validating(this, e);
        }
        #endregion

        #region 方法
        /// <summary>
        /// 调用自身的方法
        /// </summary>
        public virtual void SelectAll()
        {
            // Selects the inner text box's text, since the text lives there and not in the
            // UserControl.
            txt.SelectAll();
        }
        #endregion
    }
}
