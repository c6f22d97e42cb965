/*
 * Edits a category path as a row of linked TagComboBox2 levels, one per path segment, which Text
 * joins and splits on "/". Levels are created by AddTagList and dropped by RemoveChildTagList as
 * the chosen node gains or loses children. Focus, text changes and the pbNew button decide whether
 * a further level may be added. _CurrentTag and _TagControls are the shared state: the first holds
 * the text last focused or typed, the second the levels in chain order. ArrangeControls redoes the
 * layout, placing levels left to right and resizing the editor to fit.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using Obnovik.PCPlugin.Util;

namespace Obnovik.PCPlugin.Controls
{
    public partial class TagEditor : UserControl
    {
        private const int MARGIN_LEFT = 0;
        /// <summary>
        /// Trimmed text of the level last focused or edited. EnableNewTag reads it, so
        /// tagList_Focus and tagList_TextChanged set it before any visibility decision.
        /// </summary>
        private string _CurrentTag = "";
        /// <summary>
        /// Levels in chain order, with the first level at index 0. Only AddTagList appends and only
        /// RemoveChildTagList removes, so every entry is a TagComboBox2 and later code casts them
        /// freely.
        /// </summary>
        private List<Control> _TagControls = new List<Control>();

        private const string TAG_SPLIT = "/";

        private int _TagWidth = 90;
        private int _MaxTagCount = 5;        
        private int _HWidth = 10;
        private int _MaxLength = 20;

        /// <summary>
        /// 获取或设置输入栏中显示的文本。
        /// </summary>
        [Browsable(true)]
        public override string Text
        {
            get
            {
                string s = "";
                if (_TagControls.Count > 0)
                {
                    foreach (Control c in _TagControls)
                    {
                        // Levels whose trimmed text TagUtil counts as empty are skipped without
                        // leaving a gap: levels "A", "", "B" give "A/B".
                        if (!TagUtil.IsEmptyTag(c.Text.Trim()))
                        {
                            if (s == "")
                                s = c.Text.Trim();
                            else
                                s += TAG_SPLIT + c.Text.Trim();
                        }
                    }
                }
                // With no levels yet the result is an empty string.
                return s;
            }
            set
            {
                // Gives each level its part of the path: "A/B" gives "A" to the first level and "B"
                // to the level that "A" opens. A level the path needs is added, the first one too
                // before the editor has loaded; a level past the path gets the prompt.
                string[] tags = value.Split(new string[] { TAG_SPLIT }, StringSplitOptions.None);
                // Runs for the longer of the path and the level list, and never removes levels. A
                // null value throws at Split, and "" gives one empty part for the first level.
                for (int i = 0; i < tags.Length || i < _TagControls.Count; i++)
                {
                    // Levels are appended one at a time, each given the one before it, so index i
                    // always exists when its text is set.
                    if (i == _TagControls.Count)
                        this.AddTagList(i == 0 ? null : (TagComboBox2)_TagControls[i - 1]);
                    _TagControls[i].Text = i < tags.Length ? tags[i] : "请输入分类名";
                }
            }
        }

        /// <summary>
        /// 获取或设置分类的宽度
        /// </summary>
        [DefaultValue(90)]
        [Description("指定分类的长度")]
        [Browsable(true)]
        public virtual int TagWidth
        {
            get { return _TagWidth; }
            set
            {
                if (_TagWidth != value)
                {
                    _TagWidth = value;
                    // The new-level button is kept as wide as one level.
                    pbNew.Width = value;
                    ResetTagWidth();
                }
            }
        }

        /// <summary>
        /// 获取或设置是否具有多个分类
        /// </summary>
        [DefaultValue(false)]
        [Description("指定是否具有多个分类")]
        [Category("布局")]
        [Browsable(true)]
        public bool MultiTag { get; set; } = false;

        /// <summary>
        /// 获取或设置分类的最大数量
        /// </summary>
        [DefaultValue(5)]
        [Description("指定分类的最大数量。MultiTag = true时才起作用")]
        [Browsable(true)]
        public int MaxTagCount
        {
            get { return _MaxTagCount; }
            set { _MaxTagCount = value; }
        }

        /// <summary>
        /// 获取或设置控件中各个子控件的横向间隔
        /// </summary>
        [DefaultValue(10)]
        [Description("指定控件中各个子控件的横向间隔")]
        [Browsable(true)]
        public int HWidth
        {
            get { return _HWidth; }
            set { _HWidth = value; }
        }

        /// <summary>
        /// 获取或设置可输入的最大分类长度
        /// </summary>
        [DefaultValue(20)]
        [Description("指定可输入的最大分类长度")]
        [Browsable(true)]
        public int MaxLength
        {
            get { return _MaxLength; }
            set { _MaxLength = value; }
        }

        private bool EnableNewTag
        {
            // True only when the current level has non-empty text and fewer than MaxTagCount
            // levels exist. With the default of 5, a fifth level blocks any further one.
            get { return !TagUtil.IsEmptyTag(_CurrentTag) && _TagControls.Count < MaxTagCount; }
        }

        public TagEditor()
        {
            TagUtil.ReadTagList();

            this.InitializeComponent();
        }

        private void ResetTagWidth()
        {
            // The foreach casts each entry, which holds because only TagComboBox2 levels are ever
            // added.
            foreach (TagComboBox2 ctrl in _TagControls)
            {
                ctrl.TagWidth = this.TagWidth;
            }
        }

        /// <summary>
        /// 排列控件
        /// </summary>
        private void ArrangeControls()
        {
            // Guarantees at least one level, so a resize before Load can create the first one.
            if (_TagControls.Count == 0)
                this.AddTagList();
            int left = MARGIN_LEFT;
            int tabIndex = 0;
            foreach (Control ctrl in _TagControls)
            {
                ctrl.Height = this.Height;
                ctrl.Left = left;
                // Each level starts HWidth past the previous one's right edge: two 90-wide levels
                // with HWidth 10 sit at 0 and 100, leaving left at 200.
                left = ctrl.Left + ctrl.Width + HWidth;
                ControlUtil.SetAlignMiddle(ctrl, this);
                // Tab order follows the visual order, and the button comes after the last level.
                ctrl.TabIndex = tabIndex;
                tabIndex++;
            }

            int viewWidth;
            if (pbNew.Visible)
            {
                pbNew.Left = left;
                ControlUtil.SetAlignMiddle(pbNew, this, MARGIN_LEFT);

                pbNew.TabIndex = tabIndex;

                viewWidth = pbNew.Left + pbNew.Width;
            }
            else
                viewWidth = left - HWidth;
            // Setting Width raises Resize, which calls back here; the comparison makes that second
            // pass change nothing instead of looping.
            if (this.Width != viewWidth)
                this.Width = viewWidth;
        }

        private bool InitTagList(TagComboBox2 tagList)
        {
            // Only the first level is given a source here. OnTagChanged sets a reused deeper
            // level's source from its parent's children.
            if (tagList.PrevTag == null)
            {
                tagList.DataSource = TagUtil.GetTagList();
            }

            tagList.AutoSize = false;
            tagList.Height = this.Height;
            tagList.TagWidth = this.TagWidth;
            tagList.TagSpace = 7;
            tagList.MaxLength = _MaxLength;

            tagList.GotFocus += new EventHandler(tagList_Focus);
            tagList.Validating += new System.ComponentModel.CancelEventHandler(tagList_Validating);
            tagList.TextChanged += tagList_TextChanged;

            tagList.SelectedText = "";
            return true;
        }

        private TagComboBox2 AddTagList()
        {
            return AddTagList(null);
        }

        /// <summary>
        /// The new level gets prevTag (null for the first level) and is appended to the end of
        /// _TagControls, so callers pass the current last level to keep list order and chain order
        /// the same.
        /// </summary>
        private TagComboBox2 AddTagList(TagComboBox2 prevTag)
        {
            Logger.GetRoot().Debug("AddTagList: " + (this._TagControls.Count + 1));
            TagComboBox2 tagList = new TagComboBox2(prevTag);
            Controls.Add(tagList);
            _TagControls.Add(tagList);
            InitTagList(tagList);
            return tagList;
        }

        /// <summary>
        /// Returns true when the levels after prevTag, the button or an arrow were changed, and
        /// false when prevTag has no next level.
        /// </summary>
        private bool RemoveChildTagList(TagComboBox2 prevTag)
        {
            TagComboBox2 tagList = prevTag.NextTag;
            if (tagList != null)
            {
                // A node that is null or has no children ends the path: every level after prevTag
                // is removed and unlinked, then the button and prevTag's arrow are shown.
                if (prevTag.TagNode == null || prevTag.TagNode.Children == null || prevTag.TagNode.Children.Count == 0)
                {
                    // The walk follows NextTag before RemoveNextTag cuts the chain.
                    do
                    {
                        _TagControls.Remove(tagList);
                        Controls.Remove(tagList);
                        tagList = tagList.NextTag;
                    } while (tagList != null);
                    prevTag.RemoveNextTag();

                    if (!pbNew.Visible)
                        pbNew.Visible = true;
                    if (!prevTag.ShowArrow)
                        prevTag.ShowArrow = true;
                    return true;
                }

                // Otherwise the check moves one level down. If that removed levels, or the next
                // level is already last with the button showing, the button and that level's arrow
                // are hidden.
                if (RemoveChildTagList(tagList) || (tagList.NextTag == null && pbNew.Visible))
                {
                    if (pbNew.Visible)
                        pbNew.Visible = false;
                    if (tagList.ShowArrow)
                        tagList.ShowArrow = false;
                    return true;
                }
            }
            return false;
        }

        private void TagEditor_Load(object sender, EventArgs e)
        {
            // The Text setter may already have built levels, in which case nothing is added or
            // focused here.
            if (_TagControls.Count == 0)
            {
                Control t = AddTagList();
                ArrangeControls();
                ActiveControl = t;
            }
        }

        private void TagEditor_Resize(object sender, EventArgs e)
        {
            ArrangeControls();
        }

        protected override void OnGotFocus(EventArgs e)
        {
            base.OnGotFocus(e);
            foreach (Control ctrl in _TagControls)
            {
                // Focus moves on to the first level in the list.
                if (ctrl.GetType() == typeof(TagComboBox2))
                {
                    ctrl.Focus();
                    break;
                }
            }
        }

        private void tagList_Focus(object sender, EventArgs e)
        {
            TagComboBox2 tagList = sender as TagComboBox2;
            _CurrentTag = tagList.Text.Trim();
            bool layoutChg = false;
            // For a level in the middle, levels past its successor are trimmed. The successor is
            // then reset to the prompt if this level's node has children, or removed if not.
            if (tagList.NextTag != null)
            {
                layoutChg = RemoveChildTagList(tagList.NextTag);

                if (tagList.TagNode != null && tagList.TagNode.Children != null && tagList.TagNode.Children.Count > 0)
                {
                    tagList.NextTag.Text = "请输入分类名";
                }
                else if (RemoveChildTagList(tagList))
                {
                    layoutChg = true;
                }
            }
            else if (tagList.Equals(tagList.LastTag) && EnableNewTag)
            {
                // The last level, holding a non-empty value with room left, shows its arrow and
                // the new-level button.
                if (!tagList.ShowArrow)
                {
                    tagList.ShowArrow = true;
                    layoutChg = true;
                }
                if (!pbNew.Visible)
                {
                    pbNew.Visible = true;
                    layoutChg = true;
                }
            }
            // Layout is redone only when something visible changed.
            if (layoutChg)
                ArrangeControls();
        }

        private void tagList_TextChanged(object sender, EventArgs e)
        {
            TagComboBox2 tagList = (TagComboBox2)sender;
            // _CurrentTag must be set before OnTagChanged, since EnableNewTag reads it there.
            _CurrentTag = tagList.Text.Trim();
            OnTagChanged(tagList);
        }

        private void OnTagChanged(TagComboBox2 tagList)
        {
            Logger.GetRoot().Debug("当前分类: [" + tagList.Text + "]");
            TagNode tag = tagList.TagNode;
            // A node that is null or has no children ends the path: deeper levels go, and the
            // button returns if another level is allowed.
            if (tag == null || tag.Children == null || tag.Children.Count == 0)
            {
                RemoveChildTagList(tagList);
                if (this.EnableNewTag)
                {
                    if (!tagList.ShowArrow)
                        tagList.ShowArrow = true;
                    if (!pbNew.Visible)
                        pbNew.Visible = true;
                }
            }
            else
            {
                if (pbNew.Visible)
                    pbNew.Visible = false;
                // A node with children needs a next level: a new one is appended, or the existing
                // one gets the children as its list.
                if (tagList.NextTag == null)
                    AddTagList(tagList);
                else
                    tagList.NextTag.DataSource = tag.Children;
                tagList.NextTag.Text = "请输入分类名";
                if (!tagList.ShowArrow)
                    tagList.ShowArrow = true;
            }
            // At the limit, or with empty text, the last level's arrow and the button are hidden
            // whichever branch ran above.
            if (!EnableNewTag)
            {
                if (tagList.NextTag == null && tagList.ShowArrow)
                    tagList.ShowArrow = false;
                if (pbNew.Visible)
                    pbNew.Visible = false;
            }
            ArrangeControls();
        }

        /// <summary>
        /// Backing delegate for TagLostFocus, combined and removed by hand in the accessors.
        /// </summary>
        private EventHandler _TagLostFocus = null;

        public event EventHandler TagLostFocus
        {
            add { _TagLostFocus = (EventHandler)System.Delegate.Combine(_TagLostFocus, value); }
            remove { _TagLostFocus = (EventHandler)System.Delegate.Remove(_TagLostFocus, value); }
        }

        private void tagList_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Logger.GetRoot().Debug("tagList_Validated");
            // Raised for each level's Validating, with the editor as sender and the level's
            // CancelEventArgs passed on as e.
            _TagLostFocus?.Invoke(this, e);
        }

        private void pbNew_Click(object sender, EventArgs e)
        {
            Logger.GetRoot().Debug("pbNew_Click");
            // The new level goes after the chain's last level, found from the first level's
            // LastTag. Focusing it then runs tagList_Focus.
            TagComboBox2 tagList = AddTagList(((TagComboBox2)_TagControls[0]).LastTag);
            tagList.Text = "请输入分类名";
            tagList.Focus();
        }

        private void TagEditor_Validated(object sender, EventArgs e)
        {
            if (_TagControls.Count > 1)
            {
                TagComboBox2 tagList = _TagControls[_TagControls.Count - 1] as TagComboBox2;
                // A trailing empty level is dropped through its predecessor, and only when more
                // than one level exists, so the first level is always kept.
                if (TagUtil.IsEmptyTag(tagList.Text.Trim()) && tagList.PrevTag != null && RemoveChildTagList(tagList.PrevTag))
                {
                    ArrangeControls();
                }
            }
        }
    }
}
