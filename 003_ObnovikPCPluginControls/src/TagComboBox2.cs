/*
 * Wraps a ComboBox and an arrow picture in one user control so that several boxes can be chained
 * to pick a path through a tree of TagNode values. Each box links to its neighbours through
 * PrevTag and NextTag. Setting PrevTag makes the earlier box point forward to this one and fills
 * this box's items with the children of the node that the earlier box's text selects. The first
 * box of a chain gets its NodeList directly through DataSource. Width and Height are computed from
 * TagWidth, TagSpace and the arrow's visibility, and SetWidth followed by SetArrowLocation keeps
 * the outer size and the arrow position in step; events of the inner ComboBox are re-raised with
 * this control as sender, and key presses are filtered by character and by MaxLength.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Controls
{
    public partial class TagComboBox2 : UserControl
    {
        /// <summary>
        /// Default width of the inner combo box that the computed Width starts from; the
        /// constructor does not apply it to cmbTagList, which keeps its designer width until
        /// TagWidth is set.
        /// </summary>
        private int _TagWidth = 90;
        /// <summary>
        /// Default gap in pixels between the combo box's right edge and the arrow, counted in Width
        /// only while the arrow is visible.
        /// </summary>
        private int _TagSpace = 10;
        // Methods

        public TagComboBox2()
        {
            this.InitializeComponent();
            // this.Width is the computed property declared below, not Control.Width, so the outer
            // size becomes TagWidth plus, with the arrow visible, TagSpace and the arrow's width;
            // for example 90 + 10 + 16 = 116 for a 16-pixel arrow.
            base.Width = this.Width;
            // Set on the base directly, so the Height setter's step that resizes the combo box and
            // re-centres the arrow does not run here.
            base.Height = 23;
            this.cmbTagList.Left = 0;
            this.cmbTagList.Top = 0;
            // Suggestions come only from strings already in Items, which SetDataSource fills from
            // the node names.
            this.cmbTagList.AutoCompleteMode = AutoCompleteMode.Suggest;
            this.cmbTagList.AutoCompleteSource = AutoCompleteSource.ListItems;
            // Every inner event is routed to a txt_ handler that re-raises it on this control, so
            // subscribers receive this control as sender and not the ComboBox.
            this.cmbTagList.KeyDown += new KeyEventHandler(this.txt_KeyDown);
            this.cmbTagList.KeyPress += new KeyPressEventHandler(this.txt_KeyPress);
            this.cmbTagList.KeyUp += new KeyEventHandler(this.txt_KeyUp);
            this.cmbTagList.LostFocus += new EventHandler(this.txt_LostFocus);
            this.cmbTagList.GotFocus += new EventHandler(this.txt_GotFocus);
            this.cmbTagList.MouseClick += new MouseEventHandler(this.txt_MouseClick);
            this.cmbTagList.MouseDoubleClick += new MouseEventHandler(this.txt_MouseDoubleClick);
            this.cmbTagList.MouseDown += new MouseEventHandler(this.txt_MouseDown);
            this.cmbTagList.MouseEnter += new EventHandler(this.txt_MouseEnter);
            this.cmbTagList.MouseHover += new EventHandler(this.txt_MouseHover);
            this.cmbTagList.MouseLeave += new EventHandler(this.txt_MouseLeave);
            this.cmbTagList.MouseMove += new MouseEventHandler(this.txt_MouseMove);
            this.cmbTagList.MouseUp += new MouseEventHandler(this.txt_MouseUp);
            this.cmbTagList.MouseWheel += new MouseEventHandler(this.txt_MouseWheel);
            this.cmbTagList.TextChanged += new EventHandler(this.txt_TextChanged);
            this.cmbTagList.Validated += new EventHandler(this.txt_Validated);
            this.cmbTagList.Validating += new CancelEventHandler(this.txt_Validating);
            // Runs last, after the designer layout and the height change, so the arrow is placed
            // against the final combo box width.
            this.SetArrowLocation();            
        }

        /// <summary>
        /// Chains this box after prevTag; running this() first ensures the controls exist before
        /// the PrevTag setter links the boxes and loads this box's items.
        /// </summary>
        public TagComboBox2(TagComboBox2 prevTag)
            : this()
        {
            this.PrevTag = prevTag;
        }
        
        private void SetArrowLocation()
        {
            // Uses the combo box's current width rather than TagWidth, so the arrow follows
            // whatever width the inner box actually has.
            this.pbArrow.Left = this.cmbTagList.Left + cmbTagList.Width + TagSpace;
            // Vertical placement is handed to ControlUtil.SetAlignMiddle with this control as the
            // reference and 3 as its extra argument.
            ControlUtil.SetAlignMiddle(this.pbArrow, this, 3);
        }
		
        /// <summary>
        /// Rebuilds Items from scratch, so any earlier entries are lost, including ones added
        /// through the Items property.
        /// </summary>
        private void SetDataSource()
        {
            this.cmbTagList.Items.Clear();
            if (this.DataSource != null)
            {
                // Only a NodeList is used; null or any other type leaves the list empty without an
                // error.
                NodeList list = this.DataSource as NodeList;
                if (list != null)
                {
                    foreach (TagNode node in list)
                    {
                        // Only each node's Name string is stored, so SelectedItem and Text are
                        // names that TagNode later resolves back into nodes.
                        this.cmbTagList.Items.Add(node.Name);
                    }
                }
            }
        }

        public override bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                base.AutoSize = value;
                // Keeps the inner combo box's AutoSize in step with the control's own.
                this.cmbTagList.AutoSize = value;
            }
        }

        private object _DataSource;
        public object DataSource
        {
            get
            {
                return this._DataSource;
            }
            set
            {
                this._DataSource = value;
                // Each assignment reloads the item list, even when the same object is assigned
                // again.
                this.SetDataSource();
            }
        }

        // 摘要: 
        //     获取一个值，该值指示控件是否有输入焦点。
        //
        // 返回结果: 
        //     如果该控件具有输入焦点，则为 true；否则为 false。
        [Description("获取一个值，该值指示控件是否有输入焦点。")]
        [Category("外观")]
        public override bool Focused
        {
            get
            {
                // Reports the inner combo box's focus, since that box is what takes keyboard
                // input.
                return this.cmbTagList.Focused;
            }
        }

        /// <summary>
        /// Content serialization lets the designer save the inner box's item strings through this
        /// pass-through property.
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [Editor("System.Windows.Forms.Design.ListControlStringCollectionEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor))]
        public ComboBox.ObjectCollection Items
        {
            get
            {
                return this.cmbTagList.Items;
            }
        }

        public int SelectedIndex
        {
            get
            {
                return this.cmbTagList.SelectedIndex;
            }
            set
            {
                this.cmbTagList.SelectedIndex = value;
            }
        }

        public object SelectedItem
        {
            get
            {
                return this.cmbTagList.SelectedItem;
            }
            set
            {
                this.cmbTagList.SelectedItem = value;
            }
        }

        /// <summary>
        /// 该控件上显示的文本。
        /// </summary>
        /// <returns>
        /// 与该对象关联的文本。
        /// </returns>
        [Description("文本")]
        [Category("布局")]
        [Browsable(true)]
        public override string Text
        {
            get
            {
                return this.cmbTagList.Text;
            }
            set
            {
                this.cmbTagList.Text = value;
            }
        }

        
        [Browsable(true)]
        public int MaxLength
        {
            get
            {
                return this.cmbTagList.MaxLength;
            }
            set
            {
                this.cmbTagList.MaxLength = value;
            }
        }
        
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string SelectedText
        {
            get
            {
                return this.cmbTagList.SelectedText;
            }
            set
            {
                this.cmbTagList.SelectedText = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int SelectionLength
        {
            get
            {
                return this.cmbTagList.SelectionLength;
            }
            set
            {
                this.cmbTagList.SelectionLength = value;
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int SelectionStart
        {
            get
            {
                return this.cmbTagList.SelectionStart;
            }
            set
            {
                this.cmbTagList.SelectionStart = value;
            }
        }

        public bool ShowArrow
        {
            get
            {
                return this.pbArrow.Visible;
            }
            set
            {
                // Only a real change toggles the arrow and resizes, because Width includes the
                // arrow's space only while it is visible.
                if (this.pbArrow.Visible != value)
                {
                    this.pbArrow.Visible = value;
                    this.SetWidth();
                }
            }
        }

        /// <summary>
        /// 设置分类的长度
        /// </summary>
        [Description("设置分类的长度")]
        [Browsable(true)]
        [Category("布局")]
        public int TagWidth
        {
            get
            {
                return this._TagWidth;
            }
            set
            {
                this._TagWidth = value;
                // The combo box is resized before SetWidth so that SetArrowLocation places the
                // arrow after the new width.
                this.cmbTagList.Width = this.TagWidth;
                this.SetWidth();
            }
        }

        /// <summary>
        /// 设置分类与箭头的间隔
        /// </summary>
        [Category("布局"), Description("设置分类与箭头的间隔"), Browsable(true)]
        public int TagSpace
        {
            get
            {
                return this._TagSpace;
            }
            set
            {
                this._TagSpace = value;
                // The arrow shifts and the outer width changes by the difference between the new
                // and old gap whenever the arrow is shown.
                this.SetWidth();
            }
        }

        public TagComboBox2 NextTag
        {
            get
            {
                return this._NextTag;
            }
        }

        /// <summary>
        /// Follows NextTag recursively and returns the box at the end of the chain, or this box
        /// when nothing follows it.
        /// </summary>
        public TagComboBox2 LastTag
        {
            get
            {
                if (this.NextTag == null)
                {
                    return this;
                }
                return this.NextTag.LastTag;
            }
        }

        public TagComboBox2 PrevTag
        {
            get
            {
                return this._PrevTag;
            }
            set
            {
                // Assigning null when no PrevTag is set does nothing, so the items and data source
                // stay as they are.
                if (this._PrevTag != null || value != null)
                {
                    TagComboBox2 oldPrevTag = this._PrevTag;
                    this._PrevTag = value;
                    TagNode node = null;
                    if (this._PrevTag != null)
                    {
                        // A box that had this one as its next box lets go of it.
                        if (oldPrevTag != null && oldPrevTag._NextTag == this)
                            oldPrevTag._NextTag = null;
                        // The new earlier box now points forward to this one, replacing any next
                        // box it had before.
                        this._PrevTag._NextTag = this;
                        // The node chosen by the earlier box's current text decides which children
                        // this box offers.
                        node = this._PrevTag.TagNode;
                    }
                    else
                    {
                        // Reached only when clearing a link, which means oldPrevTag is not null;
                        // its forward link is cleared without checking what it pointed to.
                        oldPrevTag._NextTag = null;
                    }
                    // With no resolvable node, for instance when the earlier box's text names no
                    // known child, the list is emptied.
                    if (node == null)
                    {
                        this.DataSource = null;
                    }
                    else
                    {
                        this.DataSource = node.Children;
                    }
                }
            }
        }
		
        private TagComboBox2 _PrevTag;
        private TagComboBox2 _NextTag;

        /// <summary>
        /// Resolves this box's text to a node by walking back to the first box of the chain on
        /// every call. For example, if the root's DataSource holds A with child B, the root's text
        /// is A and the next box's text is B, then the next box's TagNode is
        /// GetChild(GetChild(list, "A"), "B").
        /// </summary>
        public TagNode TagNode
        {
            get
            {
                // A later box looks up its text among the children of the earlier box's node; if
                // the earlier box resolves to nothing, control falls past both branches and the
                // result is null.
                if (this._PrevTag != null && this._PrevTag.TagNode != null)
                {
                    return TagUtil.GetChild(this._PrevTag.TagNode, this.Text);
                }
                // Only the first box of a chain reads DataSource as a NodeList; later boxes ignore
                // their own DataSource here.
                if (this._PrevTag == null && this.DataSource != null)
                {
                    return TagUtil.GetChild(this.DataSource as NodeList, this.Text);
                }
                return null;
            }
        }


        /// <summary>
        /// Declared without override, so it hides Control.Width: code holding this type sees the
        /// computed width, while code holding a Control sees the real size.
        /// </summary>
        public int Width
        {
            get
            {
                // With the arrow hidden, only TagWidth counts; for example 90 hidden gives 90, and
                // 90 shown with a 10 gap and a 16-pixel arrow gives 116.
                return this.TagWidth + (this.pbArrow.Visible ? (this.TagSpace + this.pbArrow.Width) : 0);
            }
        }

        /// <summary>
        /// Also hides Control.Height; the setter keeps the combo box as tall as the control and
        /// re-centres the arrow.
        /// </summary>
        public int Height
        {
            get
            {
                return base.Height;
            }
            set
            {
                // Skipping equal values avoids a redundant resize and arrow move.
                if (base.Height != value)
                {
                    base.Height = value;
                    this.cmbTagList.Height = this.Height;
                    this.SetArrowLocation();
                }
            }
        }

        

        // Methods

        private void SetWidth()
        {
            // Pushes the computed width onto the real control size before the arrow is placed
            // again.
            base.Width = this.Width;
            this.SetArrowLocation();
        }

        /// <summary>
        /// Clears only this box's forward link; the next box still keeps this one as its _PrevTag.
        /// </summary>
        public void RemoveNextTag()
        {
            this._NextTag = null;
        }

        // Events

        private bool _IsPaste;
        /// <summary>
        /// These events hide the Control events of the same names and are raised only by the txt_
        /// handlers below, so they fire for subscribers using this type.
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

        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+V is recorded here so that the following KeyPress checks the clipboard text
            // against MaxLength instead of a single character.
            if ((e.Control && (e.KeyCode == Keys.V)))
            {
                this._IsPaste = true;
            }
            if (this.KeyDown != null)
            {
                this.KeyDown(this, e);
            }
        }

        private void txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Backspace always goes through, because removing text can never exceed the limit.
            if (e.KeyChar != '\b')
            {
                // Characters that TagUtil.IsValidInput rejects are dropped before any length
                // check.
                if (!TagUtil.IsValidInput(e.KeyChar))
                {
                    e.Handled = true;
                }
                else
                {
                    ComboBox txt = (ComboBox)sender;

                    string text = txt.Text;
                    // The text left after the selection is removed, since a typed or pasted
                    // character replaces the selection. For example, with abcdef, SelectionStart 2
                    // and SelectionLength 3, the result is ab plus f, giving abf.
                    string remainingText = text;
                    if (txt.SelectionLength > 0)
                    {
                        if (txt.SelectionStart == 0)
                        {
                            remainingText = text.Substring(txt.SelectionLength);
                        }
                        else
                        {
                            remainingText = text.Substring(0, txt.SelectionStart) + text.Substring(txt.SelectionStart + txt.SelectionLength);
                        }
                    }
                    if (this._IsPaste)
                    {
                        // The flag is cleared only on this branch, so it waits for the next key
                        // press that passes the character check.
                        this._IsPaste = false;
                        // With no selection, remainingText is the whole text, so a paste into abc
                        // is tested as abc followed by the clipboard text.
                        if (StringUtil.GetLength(remainingText + Clipboard.GetText()) > this.MaxLength)
                        {
                            e.Handled = true;
                        }
                    }
                    else
                    {
                        // MaxLength is compared without any special meaning for zero, so with
                        // MaxLength 0 any character whose StringUtil length is positive is
                        // rejected.
                        if (StringUtil.GetLength(remainingText) + StringUtil.GetLength(e.KeyChar) > this.MaxLength)
                        {
                            e.Handled = true;
                        }
                    }
                }
            }
            // Subscribers are notified even when the press was rejected, and they see Handled
            // already set to true.
            if (this.KeyPress != null)
            {
                this.KeyPress(this, e);
            }
        }

        private void txt_KeyUp(object sender, KeyEventArgs e)
        {
            if (this.KeyUp != null)
            {
                this.KeyUp(this, e);
            }
        }

        private void txt_LostFocus(object sender, EventArgs e)
        {
            // An empty box receives a fixed text on leaving focus: one for the first box of a
            // chain and another for boxes after it.
            if (this.Text == "")
            {
                if (this.PrevTag == null)
                {
                    // Setting Text here raises TextChanged, which is forwarded to this control's
                    // subscribers like a typed change.
                    this.Text = "无分类";
                }
                else
                {
                    this.Text = "请输入分类名";
                }
            }

            if (this.LostFocus != null)
            {
                this.LostFocus(this, e);
            }
        }

        private void txt_GotFocus(object sender, EventArgs e)
        {
            if (this.GotFocus != null)
            {
                this.GotFocus(this, e);
            }
        }

        private void txt_MouseClick(object sender, MouseEventArgs e)
        {
            if (this.MouseClick != null)
            {
                this.MouseClick(this, e);
            }
        }

        private void txt_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (this.MouseDoubleClick != null)
            {
                this.MouseDoubleClick(this, e);
            }
        }

        private void txt_MouseDown(object sender, MouseEventArgs e)
        {
            if (this.MouseDown != null)
            {
                this.MouseDown(this, e);
            }
        }

        private void txt_MouseEnter(object sender, EventArgs e)
        {
            if (this.MouseEnter != null)
            {
                this.MouseEnter(this, e);
            }
        }

        private void txt_MouseHover(object sender, EventArgs e)
        {
            if (this.MouseHover != null)
            {
                this.MouseHover(this, e);
            }
        }

        private void txt_MouseLeave(object sender, EventArgs e)
        {
            if (this.MouseLeave != null)
            {
                this.MouseLeave(this, e);
            }
        }

        private void txt_MouseMove(object sender, MouseEventArgs e)
        {
            if (this.MouseMove != null)
            {
                this.MouseMove(this, e);
            }
        }

        private void txt_MouseUp(object sender, MouseEventArgs e)
        {
            if (this.MouseUp != null)
            {
                this.MouseUp(this, e);
            }
        }

        private void txt_MouseWheel(object sender, MouseEventArgs e)
        {
            if (this.MouseWheel != null)
            {
                this.MouseWheel(this, e);
            }
        }

        private void txt_TextChanged(object sender, EventArgs e)
        {
            if (this.TextChanged != null)
            {
                this.TextChanged(this, e);
            }
        }

        private void txt_Validated(object sender, EventArgs e)
        {
            if (this.Validated != null)
            {
                this.Validated(this, e);
            }
        }

        private void txt_Validating(object sender, CancelEventArgs e)
        {
            // The same CancelEventArgs is passed on, so a subscriber that sets Cancel keeps focus
            // in the inner combo box.
            if (this.Validating != null)
            {
                this.Validating(this, e);
            }
        }
    }
}
