/*
 * Shows the text and main image that WebParser holds for the current HTML document in a read-only
 * window, with the image also loaded from its URL.
 */
using System;
using System.Windows.Forms;

using Obnovik.PCPlugin.Util;
using Obnovik.PCPlugin.Common.CaptureWeb;

namespace Obnovik.CaptureWeb
{
    /// <summary>
    /// 测试用的HTML正文内容详情窗口
    /// </summary>
    public partial class WebDetail : Form
    {
        public WebDetail()
        {
            InitializeComponent();
        }

        private void WebDetail_Load(object sender, EventArgs e)
        {
            // Any failure here, such as a null HtmlDoc or a failed image load, is reported in a
            // message box and does not close the window.
            try
            {
                txtContentText.Text = WebParser.GetWebParser().HtmlDoc.HtmlText ;

                pbContentImage.SizeMode = PictureBoxSizeMode.StretchImage;
                pbContentImage.ImageLocation = WebParser.GetWebParser().HtmlDoc.ContentImageUrl ;

                txtContentImageUrl.Text = WebParser.GetWebParser().HtmlDoc.ContentImageUrl ;
            }
            catch (Exception ex) {
                MessageBox.Show("显示正文内容信息时出错.\r\n\r\n" + ex.Message );
            }
        }
    }
}
