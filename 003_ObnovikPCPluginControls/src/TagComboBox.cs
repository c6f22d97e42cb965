/*
 * Turns a text box and a picture-box arrow into a drop-down chooser whose list lives in a separate
 * borderless, topmost form placed just under the control in screen coordinates. DataSource copies
 * the choices into _ListForChoice, and FillPrompt refills the visible ListBox with the choices
 * whose text starts with the typed text, ignoring case, then sizes the pop-up form for at most
 * MaxDropDownItems rows. Keys are acted on at KeyUp, and only after a KeyDown seen by the text
 * box: Up and Down move the selection, Return takes the selected text or tabs on, Escape hides the
 * list, and any other key refilters. Mouse and focus handlers on the text box, arrow, list and
 * form keep IsMouseInButton and IsFocus in step, and IsFocus picks the arrow image. Most text-box
 * events are raised again from this control with itself as sender, and the list rows are drawn by
 * OnDrawItem from per-item or shared background images.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;


using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Controls
{
    public class TagComboBox : UserControl
    {
        /// <summary>
        /// Holds the object last given to DataSource, which the getter returns unchanged; the
        /// choices are copied from it into _ListForChoice and lb.Items, so later changes to the
        /// source collection are not seen until DataSource is set again.
        /// </summary>
        private object _DataSource = null;
        /// <summary>
        /// The list shown in the pop-up form. Its Items hold only the current filtered view, which
        /// FillPrompt rebuilds from _ListForChoice, and every item in it must be a TagComboxItem
        /// because OnDrawItem and SetListDefaultValue cast to that type.
        /// </summary>
        private ListBox lb;
        /// <summary>
        /// Pop-up form that hosts lb. It is not added to this control's Controls, so it must be
        /// placed in screen coordinates by SetListLocation and disposed in Dispose.
        /// </summary>
        private System.Windows.Forms.Form f;


        #region public event System.EventHandler SelectedIndexChanged

        /// <summary>
        /// SelectedIndexChanged
        /// </summary>
        public event System.EventHandler SelectedIndexChanged;
        #endregion

        #region Local Variables

        /// <summary>
        /// Position of the cursore
        /// </summary>
        int _OldPos = 0;

        /// <summary>
        /// Control-Key "Down" was pressed?
        /// </summary>
        bool _IsKeyDown = false;

        /// <summary>
        /// Upper bound on the rows the pop-up is sized for. FillPrompt multiplies it by
        /// lb.ItemHeight, and IsLastVisibleRow and f_SizeChanged compare the item count with it.
        /// </summary>
        int maxDropDownItems = 5;

        /// <summary>
        /// When not null, gives the row backgrounds for every item in OnDrawItem, in place of each
        /// item's own Image, and adds separate images for the last visible row.
        /// </summary>
        ListBGImage _ListBGImage = null;


        /// <summary>
        /// Old-Text
        /// </summary>
        string _OldText = string.Empty;
        /// <summary>
        /// Created once in the constructor and given to tagText as its normal and focus
        /// backgrounds.
        /// </summary>
        ObnovikTextBoxBGImage _TextBoxBG = null;
        ObnovikTextBoxBGImage _TextBoxFocusBG = null;
        /// <summary>
        /// Set by enter and focus events on the arrow, the list and the pop-up form. The IsFocus
        /// setter checks it before the text-box focus when it chooses the arrow image.
        /// </summary>
        bool _IsMouseInButton = false;

        /// <summary>
        /// Add space?
        /// </summary>
        bool _AllowSpace = true;

        bool _ChoiceOnly = true;

        /// <summary>
        /// Full set of choices built by DataSource. FillPrompt clears lb.Items and refills them
        /// only from here, so anything added straight through the Items property is gone after the
        /// next refill.
        /// </summary>
        ArrayList _ListForChoice = new ArrayList();
        #endregion Local Variables

        /// <summary>
        /// Designer container. Dispose disposes it only when it is not null.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private TagTextBox tagText;
        private System.Windows.Forms.PictureBox tagButton;

        /// <summary>
        /// Wires the child controls and builds the pop-up list. The order matters:
        /// InitializeComponent creates tagText and tagButton, the arrow is laid out from the text
        /// box size, the control size comes from both, and the list item height and form width come
        /// from the control size.
        /// </summary>
        public TagComboBox()
        {
            // Must run first, because every later line uses tagText or tagButton, which it
            // creates.
            this.InitializeComponent();
            // The normal and focus backgrounds are created here once. SetBackground, by contrast,
            // creates new ones on every call.
            this._TextBoxBG = new ObnovikTextBoxBGImage(Properties.Resources.TagComboxTextLeave);
            this._TextBoxFocusBG = new ObnovikTextBoxBGImage(Properties.Resources.TagComboxTextEnter);
            this.tagText.Left = 0;
            this.tagText.Top = 0;
            this.tagText.BackgroundImage = this._TextBoxBG;
            this.tagText.FocusBackgroundImage = this._TextBoxFocusBG;
            // Each text-box event goes to a txt_ handler. Most of these only log and raise the
            // same event from this control; KeyDown, KeyUp, GotFocus, MouseEnter, MouseLeave and
            // Validated also update the drop-down or arrow state.
            this.tagText.KeyDown += new KeyEventHandler(txt_KeyDown);
            this.tagText.KeyPress += new KeyPressEventHandler(txt_KeyPress);
            this.tagText.KeyUp += new KeyEventHandler(txt_KeyUp);
            this.tagText.LostFocus += new EventHandler(txt_LostFocus);
            this.tagText.GotFocus += new EventHandler(txt_GotFocus);
            this.tagText.MouseClick += new MouseEventHandler(txt_MouseClick);
            this.tagText.MouseDoubleClick += new MouseEventHandler(txt_MouseDoubleClick);
            this.tagText.MouseDown += new MouseEventHandler(txt_MouseDown);
            this.tagText.MouseEnter += new EventHandler(txt_MouseEnter);
            this.tagText.MouseHover += new EventHandler(txt_MouseHover);
            this.tagText.MouseLeave += new EventHandler(txt_MouseLeave);
            this.tagText.MouseMove += new MouseEventHandler(txt_MouseMove);
            this.tagText.MouseUp += new MouseEventHandler(txt_MouseUp);
            this.tagText.MouseWheel += new MouseEventHandler(txt_MouseWheel);
            this.tagText.TextChanged += new EventHandler(txt_TextChanged);
            this.tagText.Validated += new EventHandler(txt_Validated);
            this.tagText.Validating += new CancelEventHandler(txt_Validating);

            // InitializeComponent gave the arrow AutoSize; here it is switched to StretchImage so
            // its height can be forced to the text box height. It is placed one pixel left of the
            // text box's right edge, so the two overlap by one pixel.
            tagButton.SizeMode = PictureBoxSizeMode.StretchImage;
            tagButton.BorderStyle = BorderStyle.None;
            tagButton.Height = tagText.Height;
            tagButton.Left = tagText.Width - 1;
            tagButton.Top = tagText.Top;
            tagButton.Click += new EventHandler(tagButton_Click);
            tagButton.LostFocus += new EventHandler(tagButton_LostFocus);
            tagButton.GotFocus += new EventHandler(tagButton_GotFocus);
            tagButton.MouseEnter += new EventHandler(tagButton_MouseEnter);
            tagButton.MouseLeave += new EventHandler(tagButton_MouseLeave);

            // The control is sized to hold the text box and the arrow side by side, which replaces
            // the 150 by 61 designer size.
            this.Width = this.tagText.Width + this.tagButton.Width;
            this.Height = this.tagText.Height;

            this.lb = new System.Windows.Forms.ListBox();
            // Sorted makes the list show items in ToString order whatever order DataSource gave
            // them in, so SelectedIndex is a position in the sorted, filtered list and not in the
            // source.
            this.lb.Sorted = true;
            this.lb.Dock = System.Windows.Forms.DockStyle.Fill;
            // Owner drawing sends DrawItem to OnDrawItem. The user-paint style set by reflection
            // below also routes full repaints through lb_Paint, which calls OnDrawItem for each
            // visible row.
            this.lb.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.lb.DrawItem += new DrawItemEventHandler(lb_DrawItem);

            this.lb.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.lb.MouseEnter += new System.EventHandler(this.lb_MouseEnter);
            this.lb.MouseLeave += new System.EventHandler(this.lb_MouseLeave);
            this.lb.MouseMove += new System.Windows.Forms.MouseEventHandler(this.lb_MouseMove);
            this.lb.MouseUp += new System.Windows.Forms.MouseEventHandler(this.lb_MouseUp);
            this.lb.Paint += new System.Windows.Forms.PaintEventHandler(this.lb_Paint);
            this.lb.Click += new System.EventHandler(this.lb_Click);
            this.lb.SelectedIndexChanged += new EventHandler(this.lb_SelectedIndexChanged);
            this.lb.KeyDown += new System.Windows.Forms.KeyEventHandler(this.lb_KeyDown);
            this.lb.KeyUp += new System.Windows.Forms.KeyEventHandler(this.lb_KeyUp);
            // Each row is as tall as the whole control. FillPrompt sizes the pop-up as a whole
            // number of these rows.
            this.lb.ItemHeight = this.Height;

            // The pop-up form is shown and hidden but never closed while this control lives, and
            // it is reused for every drop-down.
            this.f = new System.Windows.Forms.Form();
            this.f.TopMost = true;//设置置顶
            this.f.ShowInTaskbar = false;
            this.f.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;      //设置无边
            // The pop-up matches the control width. SetListLocation sets it again each time it
            // moves the form.
            this.f.Width = this.Width;
            // No automatic scaling, so the heights FillPrompt computes from ItemHeight are not
            // rescaled by the form.
            this.f.AutoScaleMode = AutoScaleMode.None;
            //用于失去焦点的时候隐藏list 不再显示
            this.f.Deactivate += new System.EventHandler(this.f_Deactivate);
            this.f.MouseEnter += new System.EventHandler(this.f_MouseEnter);
            this.f.MouseLeave += new System.EventHandler(this.f_MouseLeave);
            // On every resize f_SizeChanged sets the form's Region to a rounded outline.
            this.f.SizeChanged += new EventHandler(f_SizeChanged);
            this.f.Controls.Add(this.lb);
            // Places the form under the control now. The tagButton click, Up/Down and typing
            // handlers and LocationChanged place it again before or after they show it.
            this.SetListLocation();

            // SetStyle is protected on Control, so it is reached through reflection to turn on
            // UserPaint, AllPaintingInWmPaint and DoubleBuffer for the list. With UserPaint set,
            // lb_Paint draws the rows itself, and double buffering keeps the per-mouse-move
            // repaint from lb_MouseMove from flickering.
            System.Reflection.MethodInfo SetStyleMethodInfo = typeof(System.Windows.Forms.ListBox).GetMethod("SetStyle", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
            SetStyleMethodInfo.Invoke(this.lb, new object[] { System.Windows.Forms.ControlStyles.UserPaint | System.Windows.Forms.ControlStyles.AllPaintingInWmPaint | System.Windows.Forms.ControlStyles.DoubleBuffer, true });

        }

        /// <summary>
        /// Erweiterte Datenquelle:
        /// Es können ArrayLists oder Listen verwendet werden.
        ///  Listen muessen vom Typ List&lt;string&gt; sein.
        ///  ArrayLists enthalten Objekte der Klasse TagComboxItem.
        /// </summary>
        public object DataSource
        {
            // Returns the object as it was set, not the items currently shown.
            get
            {
                return this._DataSource;
            }
            set
            {
                // Every assignment discards the old choices and the shown items. A null value
                // leaves both empty.
                this._DataSource = value;
                this._ListForChoice = new ArrayList();
                this.lb.Items.Clear();
                if (value != null)
                {
                    // Only the exact types ArrayList and List<string> are read. A subclass, an
                    // array or any other collection leaves the list empty without error.
                    Type t = value.GetType();
                    if (t == typeof(System.Collections.ArrayList))
                    {
                        ArrayList a = value as ArrayList;
                        if (a != null)
                        {
                            // The foreach casts each element to TagComboxItem, so an ArrayList
                            // holding anything else throws InvalidCastException partway through,
                            // leaving the earlier items already added.
                            foreach (TagComboxItem i in a)
                            {
                                this.lb.Items.Add(i);
                                this._ListForChoice.Add(i);
                            }
                        }
                    }
                    else if (t == typeof(System.Collections.Generic.List<string>))
                    {
                        List<string> la = value as System.Collections.Generic.List<string>;
                        if (la != null)
                        {
                            foreach (string s in la)
                            {
                                // Each string is wrapped in a new TagComboxItem, so lb and
                                // _ListForChoice share the same item objects.
                                TagComboxItem ci= new TagComboxItem(s);
                                this.lb.Items.Add(ci);
                                this._ListForChoice.Add(ci);
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// 判断是否获得焦点，同子界面的Focused属性
        /// </summary>
        public bool IsFocus
        {
            // Reads the text box's own IsFocus flag, which the setter below also writes.
            get
            {
                return this.tagText.IsFocus;
            }
            set
            {
                // Besides storing the flag on the text box, the setter picks the arrow image. The
                // mouse being over the arrow, list or form wins; otherwise the image depends on
                // whether the text box counts as focused.
                this.tagText.IsFocus = value;
                if (this.IsMouseInButton)
                {
                    this.tagButton.Image = Properties.Resources.TagComboxArrowEnter;
                }
                else
                {
                    if (this.tagText.IsFocus)
                    {
                        this.tagButton.Image = Properties.Resources.TagComboxArrowEnterText;
                    }
                    else
                    {
                        this.tagButton.Image = Properties.Resources.TagComboxArrowLeave;
                    }
                }
            }
        }

        /// <summary>
        /// Only stores the flag. It takes effect when the IsFocus setter next runs, so handlers set
        /// it before IsFocus.
        /// </summary>
        public bool IsMouseInButton
        {
            get
            {
                return this._IsMouseInButton;
            }
            set
            {
                this._IsMouseInButton = value;
            }
        }
        [Description("获取一个值，该值指示控件是否有输入焦点。")]
        [Category("外观")]
        public override bool Focused
        {
            // True only when the text box itself holds focus. The arrow, the list and the pop-up
            // form do not count, which the MouseLeave and Validated handlers depend on.
            get
            {
                return this.tagText.Focused;
            }
        }

        [Editor("System.Windows.Forms.Design.ListControlStringCollectionEditor, System.Design", typeof(System.Drawing.Design.UITypeEditor)),
DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        public ListBox.ObjectCollection Items
        {
            // Returns the list's live collection, which holds only the current filtered view and
            // is replaced by the next FillPrompt.
            get
            {
                return this.lb.Items;
            }
        }

        #region Text
        /// <summary>
        /// Liefert/setzt den Text des TagComboBox Controls
        /// </summary>
        [Category("布局")]
        [Description("文本")]
        [Browsable(true)]
        public override string Text
        {
            set
            {
                // Writing the text goes to tagText, so its TextChanged handler raises TextChanged
                // on this control.
                this.tagText.Text = value;
            }
            get
            {
                return this.tagText.Text;
            }
        }
        #endregion Text
        #region MaxLength
        /// <summary>
        /// Liefert/setzt die maximale Textlaenge des TagComboBox Controls
        /// </summary>
        [Browsable(true)]
        public int MaxLength
        {
            set
            {
                // Passed straight to the text box, which enforces it on typed text.
                this.tagText.MaxLength = value;
            }
            get
            {
                return this.tagText.MaxLength;
            }
        }
        #endregion MaxLength

        #region SelectedText

        /// <summary>
        /// Liefert/setzt den Text des Controls
        /// </summary>
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string SelectedText
        {
            set
            {
                this.tagText.SelectedText = value;
            }
            get
            {
                return this.tagText.SelectedText;
            }
        }
        #endregion SelectedText
        #region SelectionLength

        [Browsable(false),
            DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectionLength
        {
            get
            {
                return this.tagText.SelectionLength;
            }
            set
            {
                this.tagText.SelectionLength = value;
            }
        }
        #endregion SelectionLength
        #region SelectionStart

        [Browsable(false),
            DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public int SelectionStart
        {
            get
            {
                return this.tagText.SelectionStart;
            }
            set
            {
                this.tagText.SelectionStart = value;
            }
        }
        #endregion SelectionStart
        #region AllowSpace
        /// <summary>
        /// Liefert/setzt die Eigenschaft AllowSpace des TagComboBox Controls
        /// </summary>
        public bool AllowSpace
        {
            set
            {
                this._AllowSpace = value;
            }
            get
            {
                return this._AllowSpace;
            }
        }
        #endregion AllowSpace


        /// <summary>
        /// Only stores and returns _ChoiceOnly.
        /// </summary>
        public bool ChoicOnly
        {
            set
            {
                this._ChoiceOnly = value;
            }
            get
            {
                return this._ChoiceOnly;
            }
        }
        public int MaxDropDownItems
        {
            // Read by FillPrompt, IsLastVisibleRow and f_SizeChanged; a new value shows in the
            // form height at the next FillPrompt.
            set
            {
                this.maxDropDownItems = value;
            }
            get
            {
                return this.maxDropDownItems;
            }
        }
        public ListBGImage ListBGImage
        {
            // Read by OnDrawItem on the next repaint. Setting null falls back to each item's own
            // images.
            set
            {
                this._ListBGImage = value;
            }
            get
            {
                return this._ListBGImage;
            }
        }
        public int SelectedIndex
        {
            // Index within the current filtered and sorted list, or -1 when nothing is selected.
            get
            {
                return this.lb.SelectedIndex;
            }
            set
            {
                this.lb.SelectedIndex = value;
            }
        }
        public object SelectedItem
        {
            get
            {
                return this.lb.SelectedItem;
            }
            set
            {
                // Sets the selection in lb, which raises SelectedIndexChanged through
                // lb_SelectedIndexChanged when the selection changes.
                this.lb.SelectedItem = value;
            }
        }
        #region KeyDown

        /// <summary>
        /// KeyDown
        /// </summary>
        public event KeyEventHandler KeyDown;
        #endregion KeyDown
        #region KeyPress

        /// <summary>
        /// KeyPress
        /// </summary>
        public event KeyPressEventHandler KeyPress;
        #endregion KeyPress
        #region KeyUp

        /// <summary>
        /// KeyUp
        /// </summary>
        public event KeyEventHandler KeyUp;
        #endregion KeyUp
        #region LostFocus

        /// <summary>
        /// LostFocus
        /// </summary>
        public event EventHandler LostFocus;
        #endregion LostFocus
        #region GotFocus

        /// <summary>
        /// GotFocus
        /// </summary>
        public event EventHandler GotFocus;
        #endregion GotFocus
        #region MouseClick

        /// <summary>
        /// MouseClick
        /// </summary>
        public event MouseEventHandler MouseClick;
        #endregion MouseClick
        #region MouseDoubleClick

        /// <summary>
        /// MouseDoubleClick
        /// </summary>
        public event MouseEventHandler MouseDoubleClick;
        #endregion MouseDoubleClick
        #region MouseDown

        /// <summary>
        /// MouseDown
        /// </summary>
        public event MouseEventHandler MouseDown;
        #endregion MouseDown
        #region MouseEnter

        /// <summary>
        /// MouseEnter
        /// </summary>
        public event EventHandler MouseEnter;
        #endregion MouseEnter
        #region MouseHover

        /// <summary>
        /// MouseHover
        /// </summary>
        public event EventHandler MouseHover;
        #endregion MouseHover
        #region MouseLeave

        /// <summary>
        /// MouseLeave
        /// </summary>
        public event EventHandler MouseLeave;
        #endregion MouseLeave
        #region MouseMove

        /// <summary>
        /// MouseMove
        /// </summary>
        public event MouseEventHandler MouseMove;
        #endregion MouseMove
        #region MouseUp

        /// <summary>
        /// MouseUp
        /// </summary>
        public event MouseEventHandler MouseUp;
        #endregion MouseUp
        #region MouseWheel

        /// <summary>
        /// MouseWheel
        /// </summary>
        public event MouseEventHandler MouseWheel;
        #endregion MouseWheel
        #region TextChanged

        /// <summary>
        /// TextChanged
        /// </summary>
        public event EventHandler TextChanged;
        #endregion TextChanged
        #region Validated

        /// <summary>
        /// Validated
        /// </summary>
        public event EventHandler Validated;
        #endregion Validated
        #region Validating

        /// <summary>
        /// Validating
        /// </summary>
        public event CancelEventHandler Validating;
        #endregion Validating

        /// <summary>
        /// Wired in InitializeComponent, so the pop-up follows the control whenever its own
        /// Location changes.
        /// </summary>
        private void TagComboBox_LocationChanged(object sender, EventArgs e)
        {
            this.SetListLocation();
        }

        #region Events

        /// <summary>
        /// KeyDown-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">EventArgs</param>
        private void txt_KeyDown(object sender, KeyEventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            // Saves the caret, the text and a pressed flag for txt_KeyUp, which restores the caret
            // after Up and Down and compares the text to decide whether to refilter.
            this._OldPos = this.tagText.SelectionStart;
            // Paired with the check at the top of txt_KeyUp, so a key release whose press this
            // text box did not receive is ignored.
            this._IsKeyDown = true;
            this._OldText = Text;
            // Marks the control focused and, through the IsFocus setter, updates the arrow image
            // before the event is raised again.
            this.IsFocus = true;

            if (this.KeyDown != null)
            {
                this.KeyDown(this, e);
            }
        }
        /// <summary>
        /// KeyPress-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">EventArgs</param>
        private void txt_KeyPress(object sender, KeyPressEventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            if (this.KeyPress != null)
            {
                this.KeyPress(this, e);
            }
        }
        /// <summary>
        /// KeyUp-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">EventArgs</param>
        private void txt_KeyUp(object sender, KeyEventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            // Returns before the KeyUp event is raised, so subscribers see no KeyUp for such a
            // release.
            if (this._IsKeyDown == false)
            {
                return;
            }
            this._IsKeyDown = false;

            //--- Check KeyCoode ---
            ListBox l = this.lb;
            // The drop-down logic runs on key release, after the text box has already applied the
            // key to its text.
            switch (e.KeyCode)
            {

                case Keys.Up:
                case Keys.Down:
                    // Arrow navigation applies only to a single-line text box.
                    if (l != null && this.tagText.Multiline == false)
                    {
                        // The selection stops at both ends: Up does nothing at index 0 or -1, and
                        // Down stops at Count - 1. With nothing selected and 3 items, Down selects
                        // index 0.
                        if (e.KeyCode == Keys.Up && l.SelectedIndex > 0)
                        {
                            l.SelectedIndex -= 1;
                        }
                        else if (e.KeyCode == Keys.Down && l.SelectedIndex < l.Items.Count - 1)
                        {
                            l.SelectedIndex += 1;
                        }
                        // The text box has already moved its caret on Up or Down, so it is put
                        // back where KeyDown found it.
                        this.tagText.SelectionStart = this._OldPos;

                        // The list is shown only if it is hidden and has items; an empty list
                        // stays hidden.
                        if (!f.Visible && this.lb.Items != null && this.lb.Items.Count>0)
                        {
                            Logger.GetRoot().Debug("f.Height: "+ f.Height + ", f.Width: " + f.Width);
                            // Showing the form can change its height, so the height FillPrompt set
                            // is saved and written back, and the form is then placed under the
                            // control.
                            int fh = f.Height;
                            f.Show();
                            Logger.GetRoot().Debug("f.Height: " + f.Height + ", f.Width: " + f.Width);
                            if (fh!=f.Height)
                            {
                                f.Height = fh;
                            }
                            this.SetListLocation();
                        }
                        else if (f.Visible)
                        {
                            // A visible list whose items are all gone is hidden.
                            if (this.lb.Items == null || this.lb.Items.Count == 0)
                            {
                                f.Hide();
                            }
                        }
                    }

                    break;
                case Keys.Escape:
                    // Escape only hides the list; the text is left as it is.
                    if (f != null && f.Visible)
                    {
                        f.Hide();
                    }
                    break;
                case Keys.Return:
                    if (l != null && this.tagText.Multiline == false)
                    {
                        // With the list hidden, Return is sent on as a Tab keystroke, so focus
                        // goes to the next control.
                        if (!f.Visible)
                        {
                            SendKeys.Send("{TAB}");
                        }
                        else
                        {
                            // With the list shown, the selected item's text replaces the box text.
                            // If nothing is selected the text is kept, and either way the caret
                            // goes to the start and the list closes.
                            if (l.SelectedIndex > -1)
                            {
                                this.Text = l.SelectedItem.ToString();
                            }
                            this.SelectionStart = 0;
                            this.SelectionLength = 0;
                            f.Hide();
                        }
                        
                    }
                    break;
                // Right and every other key fall into the refilter branch. Right itself leaves the
                // text unchanged, so the test below usually skips the rest.
                case Keys.Right:
                default:
                    //判断是否需要较弱空格
                    string str = Text;
                    // When spaces are not allowed, all spaces are removed from the current text
                    // before it is compared and written back.
                    if (this._AllowSpace == false)
                    {
                        str = Text.Replace(" ", "");
                    }

                    // The caret is read before Text is rewritten, because writing Text moves it.
                    int selectPos = this.tagText.SelectionStart;
                    

                    // _OldText was captured at KeyDown, so keys that leave the text unchanged
                    // (Right, Shift and so on) skip refiltering. A typed space that is stripped
                    // again still differs from Text, so it is taken out of the box.
                    if (str != _OldText || str != Text)
                    {
                        // The saved caret is clamped to the new length. For example, "ab c" with
                        // the caret at 4 becomes "abc" once spaces are stripped, and the caret
                        // moves to 3.
                        this.Text = str;
                        if (selectPos > Text.Length)
                        {
                            selectPos = Text.Length;
                        }
                        this.tagText.SelectionStart = selectPos;

                        if (l != null)
                        {
                            // Refilters the list to items starting with the new text and resizes
                            // the form before it is shown or hidden.
                            FillPrompt(str);
                            if (!f.Visible && this.lb.Items != null && this.lb.Items.Count > 0)
                            {
                                Logger.GetRoot().Debug("f.Height: " + f.Height + ", f.Width: " + f.Width);
                                int fh = f.Height;
                                f.Show();
                                Logger.GetRoot().Debug("f.Height: " + f.Height + ", f.Width: " + f.Width);
                                if (fh != f.Height)
                                {
                                    f.Height = fh;
                                }
                                this.SetListLocation();
                                // Show activates the pop-up form, so focus is put back in the text
                                // box to let typing go on.
                                this.tagText.Focus();
                            }
                            else if (f.Visible)
                            {
                                if (this.lb.Items == null || this.lb.Items.Count == 0)
                                {
                                    f.Hide();
                                }
                            }

                        }

                    }
                    break;
            }
            // Raised after the drop-down has been updated, and only for releases that passed the
            // check at the top.
            if (this.KeyUp != null)
            {
                this.KeyUp(this, e);
            }
        }

        /// <summary>
        /// LostFocus-Event
        /// </summary>	
        /// <param name="sender">Quelle</param>
        /// <param name="e">EventArgs</param>
        private void txt_LostFocus(object sender, EventArgs e)
        {
            // Only logs and raises the event. The drop-down is closed on Validated, not here.
            Logger.GetRoot().Debug("tagText.Focused: " + tagText.Focused);//触发事件的对象是（a TagTextBox）。
            if (this.LostFocus != null)
            {
                this.LostFocus(this, e);
            }
        }


        /// <summary>
        /// GotFocus-Event
        /// </summary>	
        /// <param name="sender">Quelle</param>
        /// <param name="e">EventArgs</param>
        private void txt_GotFocus(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            // Sets the focused arrow image directly, without going through IsFocus.
            this.tagButton.Image = Properties.Resources.TagComboxArrowEnterText;
            if (this.GotFocus != null)
            {
                this.GotFocus(this, e);
            }
        }
        /// <summary>
        /// MouseClick-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">MouseEventArgs</param>
        private void txt_MouseClick(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            if (this.MouseClick != null)
            {
                this.MouseClick(this, e);
            }
        }

        /// <summary>
        /// MouseDoubleClick-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">MouseEventArgs</param>
        private void txt_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            if (this.MouseDoubleClick != null)
            {
                this.MouseDoubleClick(this, e);
            }
        }
        /// <summary>
        /// MouseDown-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">MouseEventArgs</param>
        private void txt_MouseDown(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            if (this.MouseDown != null)
            {
                this.MouseDown(this, e);
            }
        }
        /// <summary>
        /// MouseEnter-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">EventArgs</param>
        private void txt_MouseEnter(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            // Hovering the text box shows the focused arrow image whether or not the box has
            // focus.
            this.tagButton.Image = Properties.Resources.TagComboxArrowEnterText;
            if (this.MouseEnter != null)
            {
                this.MouseEnter(this, e);
            }
        }
        /// <summary>
        /// MouseHover-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">EventArgs</param>
        private void txt_MouseHover(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            if (this.MouseHover != null)
            {
                this.MouseHover(this, e);
            }
        }
        /// <summary>
        /// MouseLeave-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">EventArgs</param>
        private void txt_MouseLeave(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            // The arrow returns to its normal image only if the text box does not hold focus.
            if (!this.Focused)
            {
                this.tagButton.Image = Properties.Resources.TagComboxArrowLeave;
            }

            if (this.MouseLeave != null)
            {
                this.MouseLeave(this, e);
            }
        }
        /// <summary>
        /// MouseMove-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">MouseEventArgs</param>
        private void txt_MouseMove(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            if (this.MouseMove != null)
            {
                this.MouseMove(this, e);
            }
        }
        /// <summary>
        /// MouseUp-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">MouseEventArgs</param>
        private void txt_MouseUp(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            if (this.MouseUp != null)
            {
                this.MouseUp(this, e);
            }
        }
        /// <summary>
        /// MouseWheel-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">MouseEventArgs</param>
        private void txt_MouseWheel(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            if (this.MouseWheel != null)
            {
                this.MouseWheel(this, e);
            }
        }
        /// <summary>
        /// TextChanged-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">EventArgs</param>
        private void txt_TextChanged(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            if (this.TextChanged != null)
            {
                this.TextChanged(this, e);
            }
        }
        /// <summary>
        /// Validated-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">EventArgs</param>
        private void txt_Validated(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            // Subscribers are told first. Then the list is hidden, and the hover and focus flags
            // are cleared unless the pointer is over the list area or the text box still has
            // focus.
            if (this.Validated != null)
            {
                this.Validated(this, e);
            }

            if (f.Visible)
            {
                f.Hide();
            }
            // IsMouseInList reads f.Visible, which was just set false, so it tests only the strip
            // of one control height under the control.
            if (!this.IsMouseInList() && !this.Focused)
            {
                this.IsMouseInButton = false;
                this.IsFocus = false;
            }
          
        }
        /// <summary>
        /// Validating-Event
        /// </summary>
        /// <param name="sender">Quelle</param>
        /// <param name="e">CancelEventArgs</param>
        private void txt_Validating(object sender, CancelEventArgs e)
        {
            Logger.GetRoot().Debug("");//触发事件的对象是（a TagTextBox）。
            if (this.Validating != null)
            {
                this.Validating(this, e);
            }
        }


        /// <summary>
        /// Raises this control's MouseDown with this control as sender.
        /// </summary>
        private void tagButton_MouseDown(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (this.MouseDown != null)
            {
                this.MouseDown(this, e);
            }
        }

        /// <summary>
        /// Raises this control's MouseUp with this control as sender.
        /// </summary>
        private void tagButton_MouseUp(object sender, MouseEventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (this.MouseUp != null)
            {
                this.MouseUp(this, e);
            }
        }

        /// <summary>
        /// Arrow click: the empty filter puts every choice back in the list, the item matching the
        /// current text is preselected, and the form is shown with the height FillPrompt set.
        /// </summary>
        private void tagButton_Click(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("this.Width: " + this.Width);
            this.FillPrompt("");
            // With no choices at all the form is hidden and nothing is shown.
            if (this.lb.Items == null || this.lb.Items.Count == 0)
            {
                f.Hide();
            }
            else
            {
                this.SetListDefaultValue();


                Logger.GetRoot().Debug("f.Height: " + f.Height + ", f.Width: " + f.Width);
                // Same pattern as in txt_KeyUp: Show can resize the form, so the height from
                // FillPrompt is restored before the form is placed.
                int fh = f.Height;
                f.Show();
                Logger.GetRoot().Debug("f.Height: " + f.Height + ", f.Width: " + f.Width);
                if (fh != f.Height)
                {
                    f.Height = fh;
                }
                this.SetListLocation();
                Logger.GetRoot().Debug("f.Height: " + f.Height + ", f.Width: " + f.Width);
            }
        }

        /// <summary>
        /// Leaving the arrow's focus clears both flags, which shows the normal arrow image.
        /// </summary>
        private void tagButton_LostFocus(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            this.IsMouseInButton = false;
            this.IsFocus = false;            
        }

        /// <summary>
        /// The arrow taking focus counts as the mouse being in it, which selects the hover arrow
        /// image.
        /// </summary>
        private void tagButton_GotFocus(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            this.IsMouseInButton = true;
            this.IsFocus = true;            
        }

        private void tagButton_MouseEnter(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            this.IsMouseInButton = true;
            this.IsFocus = true;
        }

        /// <summary>
        /// Leaving the arrow clears the flags only when the text box is not focused; otherwise the
        /// focused text image is restored.
        /// </summary>
        private void tagButton_MouseLeave(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (!this.Focused)
            {
                this.IsMouseInButton = false;
                this.IsFocus = false;
                return;
            }
            this.tagButton.Image = Properties.Resources.TagComboxArrowEnterText;            
        }

        /// <summary>
        /// lb_MouseEnter
        /// </summary>
        private void lb_MouseEnter(object sender, EventArgs e)
        {
            // The pointer over the list counts as being in the button, so the arrow keeps its
            // hover image while the user picks an item.
            Logger.GetRoot().Debug("");
            this.IsMouseInButton = true;
            this.IsFocus = true;
        }

        /// <summary>
        /// lb_MouseLeave
        /// </summary>
        private void lb_MouseLeave(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (!this.Focused)
            {
                this.IsMouseInButton = false;
                this.IsFocus = false;
            }
            else
            {
                this.tagButton.Image = Properties.Resources.TagComboxArrowEnterText;
            }

            // Closes the list once the pointer is outside the rectangle IsMouseInList computes
            // from the visible form.
            if (f.Visible && !IsMouseInList())
            {
                f.Hide();
            }
        }

        /// <summary>
        /// lb_MouseMove
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void lb_MouseMove(object sender, MouseEventArgs e)
        {
            // Hover selection: the row under the pointer becomes the selection, which also raises
            // SelectedIndexChanged for every row crossed. Outside any row, IndexFromPoint gives -1
            // and the selection is left as it was.
            Logger.GetRoot().Debug("this.IsFocus: " + this.IsFocus);
            ListBox l = (ListBox)sender;
            Point p = new Point(e.X, e.Y);
            int index = l.IndexFromPoint(p);
            if (index >= 0)
            {
                l.SelectedIndex = index;
            }

            // Repaints the whole list so the new selected and hover row backgrounds are drawn by
            // lb_Paint.
            lb.Invalidate();
        }

        private void lb_MouseUp(object sender, MouseEventArgs e)
        {
            // A release with a selection copies that item's text into the box, returns focus there
            // and puts the caret at the start; lb_Click hides the form on the same click.
            ListBox l = (ListBox)sender;
            if (l.SelectedIndex > -1)
            {
                this.tagText.Text = l.SelectedItem.ToString();
                this.tagText.Focus();
                this.SelectionStart = 0;
                this.SelectionLength = 0;
            }
        }

        private void lb_KeyDown(object sender, KeyEventArgs e)
        {
            Logger.GetRoot().Debug("");
        }

        private void lb_KeyUp(object sender, KeyEventArgs e)
        {
            Logger.GetRoot().Debug("");
            // Handles keys in the list itself. Escape and Return act as in txt_KeyUp, except that
            // Return with the list open also puts focus back in the text box.
            switch (e.KeyCode)
            {

                case Keys.Escape:
                    if (f != null && f.Visible)
                    {
                        f.Hide();
                    }
                    break;
                case Keys.Return:

                    if (!f.Visible)
                    {
                        // Reached only if the list gets a key while the form is hidden; the Return
                        // is then passed on as a Tab.
                        SendKeys.Send("{TAB}");
                    }
                    else
                    {
                        if (lb.SelectedIndex > -1)
                        {
                            this.Text = lb.SelectedItem.ToString();
                        }
                        this.SelectionStart = 0;
                        this.SelectionLength = 0;
                        f.Hide();
                        tagText.Focus();
                    }
                    break;
            }
        }

        private void lb_Click(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            // Any click in the list closes the pop-up; lb_MouseUp copies the chosen text.
            f.Hide();
        }

        /// <summary>
        /// Under UserPaint the list draws nothing itself, so every row is painted here. Rows wholly
        /// above the view (Bottom at or below 0) are skipped, and the loop stops at the first row
        /// starting below the list height.
        /// </summary>
        private void lb_Paint(object sender, System.Windows.Forms.PaintEventArgs e)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                Rectangle rect = lb.GetItemRectangle(i);

                if (rect.Bottom > 0)
                {
                    if (rect.Top > lb.Height)
                    {
                        break;
                    }
                    DrawItemState state = DrawItemState.Default;

                    // The pointer position is in screen coordinates and is turned into list
                    // coordinates. The row under it gets the Focus flag, which OnDrawItem does not
                    // read; only Selected changes the background.
                    if (rect.Contains(lb.PointToClient(Control.MousePosition)))
                    {
                        state |= DrawItemState.Focus;
                    }

                    if (i == lb.SelectedIndex)
                    {
                        state |= DrawItemState.Selected;
                    }

                    // Rows are drawn with this control's Font, not the list's.
                    OnDrawItem(new DrawItemEventArgs(e.Graphics, this.Font, rect, i, state));
                }           
            }        
        }

        private void lb_DrawItem(object sender, DrawItemEventArgs e)
        {
            OnDrawItem(e);
        }



        /// <summary>
        /// Handles the DrawItem event and draws the content
        /// of the specified list item for this lb.  
        /// </summary>
        /// <param name="e">A DrawItemEventArgs that contains the event data.</param>
        protected virtual void OnDrawItem(System.Windows.Forms.DrawItemEventArgs e)
        {
            // An index of -1 comes with no item, for example when an empty list is drawn, so
            // nothing is painted.
            if (e.Index==-1)
            {
                return;
            }

            // The cast requires every item to be a TagComboxItem; a plain string added through
            // Items would make it throw here.
            TagComboxItem tagitem = (TagComboxItem)this.lb.Items[e.Index];

            Image image = null;
            // Selected rows take a focus image and others a lost-focus image. A set ListBGImage
            // wins over the item's own Image, and only with it does the last visible row get its
            // own variant.
            if ((e.State & DrawItemState.Selected) != 0)
            {
                if (this.ListBGImage != null)
                {
                    if (IsLastVisibleRow(e.Index))
                    {
                        image = this.ListBGImage.LastRowFocus;
                    }
                    else
                    {
                        image = this.ListBGImage.Focus;
                    }
                }
                else
                {
                    image = tagitem.Image.Focus;
                }
            }
            else
            {
                if (this.ListBGImage != null)
                {
                    if (IsLastVisibleRow(e.Index))
                    {
                        image = this.ListBGImage.LastRowLostFocus;
                    }
                    else
                    {
                        image = this.ListBGImage.LostFocus;
                    }
                }
                else
                {
                    image = tagitem.Image.LostFocus;
                }
            }           
            // The background fills the full row width from x = 0, whatever X the bounds carry.
            Rectangle rect = new Rectangle(0, e.Bounds.Y, e.Bounds.Width, e.Bounds.Height);
            e.Graphics.DrawImage(image, rect);
            Logger.GetRoot().Debug("图片绘制的区域: " + rect.ToString());
            //控制显示文字出偏移量

            Rectangle textRect = new Rectangle(2, rect.Y + (e.Bounds.Height - 15) / 2, e.Bounds.Width-2, 15);
            // The text band set up above is 15 pixels high, centred in the row and inset 2 pixels
            // from the left. For a 23-pixel row it starts (23 - 15) / 2 = 4 pixels below the row
            // top, and text too long for it ends in an ellipsis.
            string text = this.lb.Items[e.Index].ToString();
            StringFormat strFmt = new StringFormat();
            strFmt.LineAlignment = StringAlignment.Center;
            strFmt.Trimming = StringTrimming.EllipsisCharacter;//value out of bounds
            e.Graphics.DrawString(text, this.Font, Brushes.Black, textRect, strFmt);
            strFmt.Dispose();
        }

        /// <summary>
        /// Sets each row four pixels shorter than the control, so a 23-pixel control would give
        /// 19-pixel rows.
        /// </summary>
        private void OnMeasureItem(System.Windows.Forms.MeasureItemEventArgs e)
        {
            e.ItemHeight = this.Height - 4;

        }
        /// <summary>
        /// Raises this control's SelectedIndexChanged for every change, including those from hover
        /// in lb_MouseMove, arrow keys and list refills.
        /// </summary>
        private void lb_SelectedIndexChanged(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("");
            if (this.SelectedIndexChanged!=null)
            {
                this.SelectedIndexChanged(this, e);
            }
        }
        #endregion Events

        #region Methods
        private void f_Deactivate(object sender, System.EventArgs e)
        {
            Logger.GetRoot().Debug("");
            // The form hides when it loses activation only if the pointer is outside the list area
            // and IsFocus is false. Otherwise it stays open, for example when focus goes back to
            // the text box while typing.
            if (!this.IsMouseInList() && !this.IsFocus)
            {
                Logger.GetRoot().Debug("this.f.Hide");
                f.Hide();
            }
        }

        private void f_MouseEnter(object sender, System.EventArgs e)
        {
            Logger.GetRoot().Debug("");
            // The pointer entering the form itself is treated like entering the button.
            this.IsMouseInButton = true;
            this.IsFocus = true;
        }

        private void f_MouseLeave(object sender, System.EventArgs e)
        {
            Logger.GetRoot().Debug("");
            // Leaving the form clears both flags, whether or not the text box has focus.
            this.IsMouseInButton = false;
            this.IsFocus = false;
        }

        private void f_SizeChanged(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("f.Height: " + f.Height + ", f.Width: " + f.Width);
            // Clips the form to a rounded-rectangle path from ControlUtil. When the item count is
            // exactly one less than MaxDropDownItems (4 of 5, say) the path is one pixel shorter
            // than the form; otherwise it is two pixels taller.
            if (this.Items.Count == this.MaxDropDownItems - 1)
            {
                GraphicsPath gp = ControlUtil.GetRoundedRectanglePath(new Rectangle()
                {
                    X = 0,
                    Y = 0,
                    Height = f.Height - 1,//boder
                    Width = f.Width//boder
                },
                2, true);
                Logger.GetRoot().Debug("f.Height: " + f.Height + ", f.Width: " + f.Width);
                f.Region = new Region(gp);
            }
            else
            {
                GraphicsPath gp = ControlUtil.GetRoundedRectanglePath(new Rectangle()
                {
                    X = 0,
                    Y = 0,
                    Height = f.Height+2,//boder
                    Width = f.Width//boder
                },
                2, true);
                Logger.GetRoot().Debug("f.Height: " + f.Height + ", f.Width: " + f.Width);
                f.Region = new Region(gp);
            }

        }

        /// <summary>
        /// Picks the arrow image and the text background from IsFocus, and creates new background
        /// objects on each call.
        /// </summary>
        private void SetBackground()
        {
            if (this.IsFocus)
            {
                this.tagButton.Image = Properties.Resources.TagComboxArrowEnter;
                this.tagText.BackgroundImage = new ObnovikTextBoxBGImage(Properties.Resources.TagComboxTextEnter);
            }
            else
            {
                this.tagButton.Image = Properties.Resources.TagComboxArrowLeave;
                this.tagText.BackgroundImage = new ObnovikTextBoxBGImage(Properties.Resources.TagComboxTextLeave);
            }
        }
        /// <summary>
        /// Fuellt die Liste mit den Eintraegen, die mit dem Text beginnen
        /// </summary>
        /// <param name="tag">Suchenden Text</param>
        private void FillPrompt(string tag)
        {
            // Rebuilds lb from _ListForChoice and then sizes the form to the resulting row count.
            ListBox promptList = this.lb;
            if (promptList != null)
            {
                promptList.Items.Clear();
                if (tag.Length == 0)
                {
                    // An empty filter shows every choice; the sorted list puts them in order.
                    promptList.Items.AddRange(this._ListForChoice.ToArray());
                }
                else
                {
                    foreach (TagComboxItem item in this._ListForChoice)
                    {
                        // Case-insensitive prefix test: with "ab", "Abc" and "abd" match but "cab"
                        // does not.
                        if (item.Text.ToLower().IndexOf(tag.ToLower()) == 0)
                        {
                            promptList.Items.Add(item);
                        }
                    }
                }
            }
            Logger.GetRoot().Debug("f.Height: " + f.Height + ", f.Width: " + f.Width);
            // The height is the row height times the lesser of the match count and
            // maxDropDownItems. With 23-pixel rows and a cap of 5, 7 matches give 115, 3 give 69
            // and none gives 0.
            if (this.Items.Count >= this.maxDropDownItems)
            {
                f.Height = this.lb.ItemHeight * maxDropDownItems;
            }
            else
            {
                f.Height = this.lb.ItemHeight * this.Items.Count;
            }
            Logger.GetRoot().Debug("f.Height: " + f.Height + ", f.Width: " + f.Width);
        }

        private void SetListLocation()
        {
            // Matches the control width and puts the form's top-left at the control's bottom-left,
            // turned into screen coordinates.
            this.f.Width = this.Width;
            this.f.Location = this.PointToScreen(new Point(0, this.Height));
        }

        /// <summary>
        /// 判断鼠标是否在list里
        /// </summary>
        /// <returns></returns>
        private bool IsMouseInList()
        {
            // The test area starts just under the control, in the parent's coordinates. It is one
            // control height tall, plus the form height while the form is visible. For Top 10,
            // Height 23 and a visible 115-pixel form it spans y 33 to 171.
            int height = 0;
            if (f.Visible)
            {
                height = f.Height;
            }
            Rectangle rect = new Rectangle(this.Left, this.Top+this.Height, f.Width, this.Height + height);
            Logger.GetRoot().Debug("List Rectangle: "+rect.ToString());
            // The rectangle is in the parent's coordinates, so the pointer is taken into them too.
            return rect.Contains(this.Parent.PointToClient(Control.MousePosition));
        }

        /// <summary>
        /// Decides whether a row gets the last-row background. Once there are at least
        /// MaxDropDownItems items the answer is false, so the last-row images appear only when the
        /// whole list fits under the cap.
        /// </summary>
        private bool IsLastVisibleRow(int rowIndex)
        {
            if (this.MaxDropDownItems <= this.Items.Count)
            {
                return false;
            }
            // With the list under the cap the final index counts as last; with a cap of 5 and 3
            // items, index 2 is last.
            if (rowIndex==this.Items.Count-1)
            {
                return true;
            }
            if (rowIndex + 1 < this.Items.Count)
            {
                // Otherwise a row is last if the next row lies wholly above or below the list's
                // visible area.
                Rectangle rect = this.lb.GetItemRectangle(rowIndex+1);
                if (rect.Bottom <= 0 || rect.Top > this.lb.Height)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// 设置默认值
        /// </summary>
        private void SetListDefaultValue()
        {
            // Whitespace-only text skips the search. Otherwise the first item whose Text equals
            // the trimmed text, case-sensitively, is selected, and with no match the selection is
            // left alone.
            if (this.Text.Trim() != string.Empty && this.Items != null && this.Items.Count > 0)
            {
                for (int i = 0; i < this.Items.Count; i++)
                {
                    TagComboxItem item = (TagComboxItem)lb.Items[i];
                    if (item.Text == this.Text.Trim())
                    {
                        lb.SelectedIndex = i;
                        break;
                    }
                }
            }
        }
        #endregion

        /// <summary>
        /// Disposes the designer components when present and, on disposing, also the pop-up form,
        /// which is not in this control's Controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The pop-up form is no child of this control, so it is disposed here, with its list.
            if (disposing)
            {
                f.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The constructor then changes the arrow's size mode and position and
        /// replaces the 150 by 61 control size with one fitted to the text box and arrow.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TagComboBox));
            this.tagButton = new System.Windows.Forms.PictureBox();
            this.tagText = new TagTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.tagButton)).BeginInit();
            this.SuspendLayout();
            // 
            // tagButton
            // 
            this.tagButton.Image = Properties.Resources.TagComboxArrowLeave;
            this.tagButton.Location = new System.Drawing.Point(74, 0);
            this.tagButton.Name = "tagButton";
            this.tagButton.Size = new System.Drawing.Size(23, 25);
            this.tagButton.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.tagButton.TabIndex = 1;
            this.tagButton.TabStop = false;
            // 
            // tagText
            // 
            this.tagText.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.None;
            this.tagText.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.None;
            this.tagText.Location = new System.Drawing.Point(0, 0);
            this.tagText.Multiline = false;
            this.tagText.Name = "tagText";
            this.tagText.Size = new System.Drawing.Size(68, 23);
            this.tagText.TabIndex = 0;
            this.tagText.UseSystemPasswordChar = false;
            // 
            // TagComboBox
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tagButton);
            this.Controls.Add(this.tagText);
            this.Name = "TagComboBox";
            this.Size = new System.Drawing.Size(150, 61);
            this.LocationChanged += new System.EventHandler(this.TagComboBox_LocationChanged);
            ((System.ComponentModel.ISupportInitialize)(this.tagButton)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
