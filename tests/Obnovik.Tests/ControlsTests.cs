/*
 * Drives the tag controls on a shown form by invoking protected Control event methods through
 * reflection and pumping the message loop after each one, so handlers run as they would for real
 * input. The TagEditor test builds a category folder tree under a temporary XDG_CONFIG_HOME. It
 * checks that each combo level lists the folders of the level above, and that Text joins the
 * levels with a slash. The TagComboBox test checks prefix filtering, closing the popup on mouse
 * leave, and picking with Down then Enter. The TagLabel test checks that only its cancel picture
 * raises Click.
 */
using System;
using System.Collections;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Obnovik.PCPlugin.Controls;
using Xunit;

namespace Obnovik.Tests
{
    /// <summary>
    /// 003 的控件：分类选择、标签下拉、标签
    /// </summary>
    [Collection("DataRoot")]
    public class ControlsTests
    {
        /// <summary>
        /// Looks the method up on Control by name and invokes it; MethodInfo.Invoke still
        /// dispatches to overrides in the derived control. A misspelt name gives a null MethodInfo
        /// and the Invoke call throws. DoEvents then lets posted messages run before the caller
        /// asserts.
        /// </summary>
        private static void Call(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { e });
            Application.DoEvents();
        }

        /// <summary>
        /// A key as the text box gets it: KeyDown, the text changes, KeyUp.
        /// </summary>
        private static void Press(TextBox box, Keys key, string textAfter)
        {
            Call(box, "OnKeyDown", new KeyEventArgs(key));
            // Null leaves the text untouched, which is how navigation keys such as Down and Enter
            // are sent.
            if (textAfter != null)
                box.Text = textAfter;
            Call(box, "OnKeyUp", new KeyEventArgs(key));
        }

        private static string[] Names(IEnumerable items)
        {
            // Sorting makes the assertions independent of list order; ordinal order puts "Apple"
            // before "apricot" because upper-case letters sort before lower-case ones.
            return items.Cast<object>().Select(o => o.ToString()).OrderBy(s => s, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void TagEditor_ListsCategoryFoldersLevelByLevel()
        {
            // A unique folder per run keeps folders from other runs out of the category list.
            string config = Path.Combine(Path.GetTempPath(), "obnovik-controls-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(config, "Obnovik", "clips", "工作", "项目A"));
            Directory.CreateDirectory(Path.Combine(config, "Obnovik", "clips", "工作", "项目B"));
            Directory.CreateDirectory(Path.Combine(config, "Obnovik", "clips", "生活"));
            // Saved so the finally block can restore it for other tests that read the same
            // variable.
            string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            try
            {
                using (Form form = new Form())
                {
                    TagEditor editor = new TagEditor();
                    // Given Text before it is added to the form, so before its handle exists; the
                    // value must survive being shown.
                    TagEditor early = new TagEditor();
                    early.Text = "工作/项目B";
                    form.Controls.Add(editor);
                    form.Controls.Add(early);
                    form.Show();
                    Application.DoEvents();
                    Assert.Equal("工作/项目B", early.Text);

                    // Only the first level sits directly in editor.Controls; deeper levels are
                    // reached through NextTag.
                    TagComboBox2 root = editor.Controls.OfType<TagComboBox2>().Single();
                    Assert.Equal(new[] { "工作", "生活" }, Names(root.Items));
                    // Choosing a first-level folder fills the next combo with that folder's
                    // subfolders.
                    editor.Text = "工作";
                    Assert.Equal(new[] { "项目A", "项目B" }, Names(root.NextTag.Items));
                    root.NextTag.Text = "项目A";
                    // Picking in the child combo updates the editor's Text as the two levels
                    // joined by "/".
                    Assert.Equal("工作/项目A", editor.Text);
                    // Setting only the first level again drops the second level from Text.
                    editor.Text = "工作";
                    Assert.Equal("工作", editor.Text);
                    editor.Text = "无分类";
                    // A name with no matching folder yields an empty Text rather than being kept.
                    Assert.Equal("", editor.Text);
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
            }
        }

        [Fact]
        public void TagComboBox_FiltersByPrefixAndEnterPicks()
        {
            using (Form form = new Form())
            {
                TagComboBox combo = new TagComboBox();
                combo.Location = new Point(200, 60);
                // With spaces not allowed, the trailing space typed below is not kept in
                // combo.Text.
                combo.AllowSpace = false;
                Bitmap image = new Bitmap(4, 4);
                ArrayList items = new ArrayList();
                // Two items start with "ap" in different case, so "aP" matching "Apple" and
                // "apricot" but not "Banana" or "grape" shows the filter ignores case.
                foreach (string s in new[] { "Apple", "apricot", "Banana", "grape" })
                    items.Add(new TagComboxItem(s, image, image));
                combo.DataSource = items;
                form.Controls.Add(combo);
                form.Show();
                Application.DoEvents();
                TagTextBox tagText = combo.Controls.OfType<TagTextBox>().Single();
                TextBox box = tagText.Controls.OfType<TextBox>().Single();
                // ForeColor set on the TagTextBox must pass through to its inner TextBox.
                tagText.ForeColor = Color.Red;
                Assert.Equal(Color.Red, box.ForeColor);
                // The popup form is read from the private field "f"; its ListBox is what receives
                // the MouseLeave calls.
                Form popup = (Form)typeof(TagComboBox).GetField("f", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(combo);
                ListBox list = popup.Controls.OfType<ListBox>().Single();

                // The pointer rests where the list opens, so the list stays open when it gets a MouseLeave.
                Cursor.Position = combo.PointToScreen(new Point(5, combo.Height + 5));
                Press(box, Keys.A, "a");
                Press(box, Keys.P, "aP");
                Press(box, Keys.Space, "aP ");
                Assert.Equal("aP", combo.Text);
                // Items now hold only the prefix matches.
                Assert.Equal(new[] { "Apple", "apricot" }, Names(combo.Items));
                Call(list, "OnMouseLeave", EventArgs.Empty);
                Assert.True(popup.Visible);
                // Off the list, below and right of it, the list closes.
                Cursor.Position = popup.PointToScreen(new Point(combo.Left + 10, combo.Bottom + 5));
                Call(list, "OnMouseLeave", EventArgs.Empty);
                Assert.False(popup.Visible);
                // Down with no text change moves to the first filtered entry, Apple, and Enter
                // commits it as the combo's Text.
                Press(box, Keys.Down, null);
                Press(box, Keys.Enter, null);
                Assert.Equal("Apple", combo.Text);
            }
        }

        [Fact]
        public void TagLabel_RaisesClickOnlyFromItsX()
        {
            using (Form form = new Form())
            {
                TagLabel label = new TagLabel();
                label.Text = "工作";
                form.Controls.Add(label);
                form.Show();
                Application.DoEvents();
                object sender = null;
                // Captures the sender so the test can tell both whether Click was raised and by
                // whom.
                label.Click += (s, e) => sender = s;

                // A click on the text child must not raise the label's Click.
                Call(label.Controls.Find("lbTag", true)[0], "OnClick", EventArgs.Empty);
                Assert.Null(sender);
                // A click on the cancel picture raises Click with the TagLabel itself as sender,
                // not the child picture.
                Call(label.Controls.Find("pbCancel", true)[0], "OnClick", EventArgs.Empty);
                Assert.Same(label, sender);
            }
        }
    }
}
