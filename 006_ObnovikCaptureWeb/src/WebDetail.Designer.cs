namespace Obnovik.CaptureWeb
{
    partial class WebDetail
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.txtContentText = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.pbContentImage = new System.Windows.Forms.PictureBox();
            this.txtContentImageUrl = new System.Windows.Forms.TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbContentImage)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(55, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "正文文本";
            // 
            // txtContentText
            // 
            this.txtContentText.Location = new System.Drawing.Point(95, 16);
            this.txtContentText.Multiline = true;
            this.txtContentText.Name = "txtContentText";
            this.txtContentText.ReadOnly = true;
            this.txtContentText.Size = new System.Drawing.Size(479, 92);
            this.txtContentText.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 126);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(55, 13);
            this.label2.TabIndex = 2;
            this.label2.Text = "正文图片";
            // 
            // pbContentImage
            // 
            this.pbContentImage.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pbContentImage.Location = new System.Drawing.Point(95, 126);
            this.pbContentImage.Name = "pbContentImage";
            this.pbContentImage.Size = new System.Drawing.Size(479, 381);
            this.pbContentImage.TabIndex = 3;
            this.pbContentImage.TabStop = false;
            // 
            // txtContentImageUrl
            // 
            this.txtContentImageUrl.Location = new System.Drawing.Point(95, 513);
            this.txtContentImageUrl.Name = "txtContentImageUrl";
            this.txtContentImageUrl.ReadOnly = true;
            this.txtContentImageUrl.Size = new System.Drawing.Size(479, 20);
            this.txtContentImageUrl.TabIndex = 5;
            // 
            // WebDetail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(590, 541);
            this.Controls.Add(this.txtContentImageUrl);
            this.Controls.Add(this.pbContentImage);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtContentText);
            this.Controls.Add(this.label1);
            this.Name = "WebDetail";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Web detail";
            this.Load += new System.EventHandler(this.WebDetail_Load);
            ((System.ComponentModel.ISupportInitialize)(this.pbContentImage)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtContentText;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox pbContentImage;
        private System.Windows.Forms.TextBox txtContentImageUrl;
    }
}
