/*
 * Builds a small WinForms window with one TagComboBox bound to four strings and one TagLabel. It
 * prints picks and X clicks to the console until the window is closed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Obnovik.PCPlugin.Controls.Example
{
    /// <summary>
    /// 控件库的示例：一个 TagComboBox 和一个 TagLabel，把用户的选择和点击打印到标准输出
    /// </summary>
    static class TagExample
    {
        /// <summary>
        /// Windows Forms needs its UI thread to run in a single-threaded apartment.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            List<string> names = new List<string> { "news", "notes", "工作", "生活" };

            TagComboBox combo = new TagComboBox();
            combo.Location = new Point(10, 10);
            // 字符串列表的项没有图片，列表的背景图由 ListBGImage 提供（含最后一行的两张）
            combo.ListBGImage = new ListBGImage(Blank(Color.LightSkyBlue), Blank(Color.White),
                Blank(Color.LightSkyBlue), Blank(Color.White));
            combo.DataSource = names;
            // 选中（Down/Enter 或单击列表）后文本变为某一项
            combo.TextChanged += (s, e) =>
            {
                // TextChanged also fires while the user types, so only text equal to a list item
                // counts as a pick.
                if (names.Contains(combo.Text))
                {
                    Console.WriteLine("picked: " + combo.Text);
                }
            };

            TagLabel label = new TagLabel();
            label.Location = new Point(10, 50);
            label.Text = "标签";
            // Click 只在点击“X”时触发
            label.Click += (s, e) => Console.WriteLine("X clicked: " + label.Text);

            Form form = new Form();
            form.Text = "TagExample";
            form.ClientSize = new Size(240, 120);
            form.Controls.Add(combo);
            form.Controls.Add(label);
            // Blocks until the form is closed.
            Application.Run(form);
        }

        private static Bitmap Blank(Color color)
        {
            // Each list background is a solid 100 by 23 bitmap.
            Bitmap b = new Bitmap(100, 23);
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(color);
            }
            return b;
        }
    }
}
