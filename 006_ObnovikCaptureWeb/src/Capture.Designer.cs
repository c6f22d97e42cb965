namespace Obnovik.CaptureWeb
{
    partial class Capture
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Capture));
            this.panel1 = new System.Windows.Forms.Panel();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.lbUrl = new System.Windows.Forms.Label();
            this.tagEditor1 = new Obnovik.PCPlugin.Controls.TagEditor();
            this.lbName = new System.Windows.Forms.Label();
            this.lbClass = new System.Windows.Forms.Label();
            this.tbUrl = new System.Windows.Forms.Label();
            this.btCapture = new System.Windows.Forms.Button();
            this.btCancel = new System.Windows.Forms.Button();
            this.picSplitLine = new System.Windows.Forms.PictureBox();
            this.btnWebDetail = new System.Windows.Forms.Button();
            this.webBrowser = new Obnovik.PCPlugin.Controls.HtmlEditor();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSplitLine)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panel1.BackColor = System.Drawing.SystemColors.Control;
            this.panel1.Controls.Add(this.txtTitle);
            this.panel1.Controls.Add(this.lbUrl);
            this.panel1.Controls.Add(this.tagEditor1);
            this.panel1.Controls.Add(this.lbName);
            this.panel1.Controls.Add(this.lbClass);
            this.panel1.Controls.Add(this.tbUrl);
            this.panel1.Location = new System.Drawing.Point(-1, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(450, 180);
            this.panel1.TabIndex = 38;
            // 
            // txtTitle
            // 
            this.txtTitle.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.txtTitle.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(61)))), ((int)(((byte)(61)))), ((int)(((byte)(61)))));
            this.txtTitle.Location = new System.Drawing.Point(67, 74);
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(362, 21);
            this.txtTitle.TabIndex = 0;
            this.txtTitle.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtTitle_KeyDown);
            this.txtTitle.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtTitle_KeyPress);
            // 
            // lbUrl
            // 
            this.lbUrl.BackColor = System.Drawing.Color.Transparent;
            this.lbUrl.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lbUrl.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(61)))), ((int)(((byte)(61)))), ((int)(((byte)(61)))));
            this.lbUrl.Location = new System.Drawing.Point(67, 31);
            this.lbUrl.Margin = new System.Windows.Forms.Padding(0);
            this.lbUrl.Name = "lbUrl";
            this.lbUrl.Size = new System.Drawing.Size(362, 25);
            this.lbUrl.TabIndex = 37;
            this.lbUrl.Text = "label1";
            // 
            // tagEditor1
            // 
            this.tagEditor1.BackColor = System.Drawing.Color.Transparent;
            this.tagEditor1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.tagEditor1.ForeColor = System.Drawing.Color.FromArgb(((int)(((byte)(61)))), ((int)(((byte)(61)))), ((int)(((byte)(61)))));
            this.tagEditor1.HWidth = 5;
            this.tagEditor1.Location = new System.Drawing.Point(67, 124);
            this.tagEditor1.MaxTagCount = 3;
            this.tagEditor1.MultiTag = true;
            this.tagEditor1.Name = "tagEditor1";
            this.tagEditor1.Size = new System.Drawing.Size(90, 25);
            this.tagEditor1.TabIndex = 1;
            this.tagEditor1.TagWidth = 102;
            this.tagEditor1.Resize += new System.EventHandler(this.tagEditor1_Resize);
            // 
            // lbName
            // 
            this.lbName.AutoSize = true;
            this.lbName.BackColor = System.Drawing.Color.Transparent;
            this.lbName.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lbName.Location = new System.Drawing.Point(10, 77);
            this.lbName.Name = "lbName";
            this.lbName.Size = new System.Drawing.Size(55, 15);
            this.lbName.TabIndex = 35;
            this.lbName.Text = "文件名：";
            // 
            // lbClass
            // 
            this.lbClass.AutoSize = true;
            this.lbClass.BackColor = System.Drawing.Color.Transparent;
            this.lbClass.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.lbClass.Location = new System.Drawing.Point(22, 128);
            this.lbClass.Name = "lbClass";
            this.lbClass.Size = new System.Drawing.Size(43, 15);
            this.lbClass.TabIndex = 36;
            this.lbClass.Text = "分类：";
            // 
            // tbUrl
            // 
            this.tbUrl.AutoSize = true;
            this.tbUrl.BackColor = System.Drawing.Color.Transparent;
            this.tbUrl.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.tbUrl.Location = new System.Drawing.Point(22, 32);
            this.tbUrl.Name = "tbUrl";
            this.tbUrl.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.tbUrl.Size = new System.Drawing.Size(43, 15);
            this.tbUrl.TabIndex = 34;
            this.tbUrl.Text = "来源：";
            this.tbUrl.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btCapture
            // 
            this.btCapture.Enabled = false;
            this.btCapture.Location = new System.Drawing.Point(267, 197);
            this.btCapture.Name = "btCapture";
            this.btCapture.Size = new System.Drawing.Size(72, 25);
            this.btCapture.TabIndex = 2;
            this.btCapture.Text = "保 存";
            this.btCapture.UseVisualStyleBackColor = true;
            this.btCapture.Click += new System.EventHandler(this.btCapture_Click);
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(356, 197);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(72, 25);
            this.btCancel.TabIndex = 3;
            this.btCancel.Text = "取 消";
            this.btCancel.UseVisualStyleBackColor = true;
            this.btCancel.Click += new System.EventHandler(this.btCancel_Click);
            // 
            // picSplitLine
            // 
            this.picSplitLine.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.picSplitLine.Image = ((System.Drawing.Image)(resources.GetObject("picSplitLine.Image")));
            this.picSplitLine.Location = new System.Drawing.Point(-1, 180);
            this.picSplitLine.Name = "picSplitLine";
            this.picSplitLine.Size = new System.Drawing.Size(450, 2);
            this.picSplitLine.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picSplitLine.TabIndex = 41;
            this.picSplitLine.TabStop = false;
            // 
            // btnWebDetail
            // 
            this.btnWebDetail.Location = new System.Drawing.Point(66, 197);
            this.btnWebDetail.Name = "btnWebDetail";
            this.btnWebDetail.Size = new System.Drawing.Size(72, 25);
            this.btnWebDetail.TabIndex = 42;
            this.btnWebDetail.Text = "网页详细";
            this.btnWebDetail.UseVisualStyleBackColor = true;
            this.btnWebDetail.Visible = false;
            this.btnWebDetail.Click += new System.EventHandler(this.btnWebDetail_Click);
            // 
            // webBrowser
            // 
            this.webBrowser.Encoding = "unicode";
            this.webBrowser.HtmlCode = "<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 4.0 Transitional//EN\">\r\n<HTML><HEAD>\r\n<META content=\"text/html; charset=unicode\" http-equiv=Content-Type></HEAD>\r\n<BODY></BODY></HTML>\r\n";
            this.webBrowser.Location = new System.Drawing.Point(0, 200);
            this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
            this.webBrowser.Name = "webBrowser";
            this.webBrowser.ScriptErrorsSuppressed = false;
            this.webBrowser.Size = new System.Drawing.Size(250, 50);
            this.webBrowser.TabIndex = 39;
            this.webBrowser.WebScrollTop = 0;
            // 
            // Capture
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this.ClientSize = new System.Drawing.Size(448, 235);
            this.Controls.Add(this.btnWebDetail);
            this.Controls.Add(this.picSplitLine);
            this.Controls.Add(this.webBrowser);
            this.Controls.Add(this.btCapture);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.panel1);
            this.DoubleBuffered = true;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Capture";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "添加到Nova网摘";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Capture_FormClosed);
            this.Load += new System.EventHandler(this.Capture_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.Capture_KeyDown);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.picSplitLine)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label lbUrl;
        private Obnovik.PCPlugin.Controls.TagEditor tagEditor1;
        private System.Windows.Forms.Label lbName;
        private System.Windows.Forms.Label lbClass;
        private System.Windows.Forms.Label tbUrl;
        private System.Windows.Forms.TextBox txtTitle;
        private System.Windows.Forms.Button btCapture;
        private System.Windows.Forms.Button btCancel;
        private Obnovik.PCPlugin.Controls.HtmlEditor webBrowser;
        private System.Windows.Forms.PictureBox picSplitLine;
        private System.Windows.Forms.Button btnWebDetail;
    }
}
