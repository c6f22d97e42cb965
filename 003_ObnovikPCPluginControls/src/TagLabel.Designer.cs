namespace Obnovik.PCPlugin.Controls
{
    partial class TagLabel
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

        #region 组件设计器生成的代码

        private void InitializeComponent()
        {
            this.pbCancel = new System.Windows.Forms.PictureBox();
            this.lbTag = new System.Windows.Forms.Label();
            this.pbBG = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbCancel)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbBG)).BeginInit();
            this.SuspendLayout();
            // 
            // pbCancel
            // 
            this.pbCancel.Image = global::Obnovik.PCPlugin.Controls.Properties.Resources.TagLabelDeleteMouseLeave;
            this.pbCancel.ImageLocation = "";
            this.pbCancel.Location = new System.Drawing.Point(66, 0);
            this.pbCancel.Margin = new System.Windows.Forms.Padding(0);
            this.pbCancel.Name = "pbCancel";
            this.pbCancel.Size = new System.Drawing.Size(23, 23);
            this.pbCancel.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbCancel.TabIndex = 4;
            this.pbCancel.TabStop = false;
            this.pbCancel.Click += new System.EventHandler(this.pbCancel_Click);
            this.pbCancel.MouseDown += new System.Windows.Forms.MouseEventHandler(this.pbCancel_MouseDown);
            this.pbCancel.MouseEnter += new System.EventHandler(this.pbCancel_MouseEnter);
            this.pbCancel.MouseLeave += new System.EventHandler(this.pbCancel_MouseLeave);
            this.pbCancel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.pbCancel_MouseUp);
            // 
            // lbTag
            // 
            this.lbTag.BackColor = System.Drawing.Color.Transparent;
            this.lbTag.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbTag.Location = new System.Drawing.Point(0, 3);
            this.lbTag.Name = "lbTag";
            this.lbTag.Size = new System.Drawing.Size(60, 16);
            this.lbTag.TabIndex = 3;
            this.lbTag.Text = "标签类型";
            this.lbTag.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lbTag.MouseEnter += new System.EventHandler(this.lbTag_MouseEnter);
            this.lbTag.MouseLeave += new System.EventHandler(this.lbTag_MouseLeave);
            // 
            // pbBG
            // 
            this.pbBG.Image = global::Obnovik.PCPlugin.Controls.Properties.Resources.TagLabelMouseLeave;
            this.pbBG.Location = new System.Drawing.Point(0, 0);
            this.pbBG.Margin = new System.Windows.Forms.Padding(0);
            this.pbBG.Name = "pbBG";
            this.pbBG.Size = new System.Drawing.Size(65, 23);
            this.pbBG.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pbBG.TabIndex = 5;
            this.pbBG.TabStop = false;
            this.pbBG.MouseEnter += new System.EventHandler(this.pbBG_MouseEnter);
            this.pbBG.MouseLeave += new System.EventHandler(this.pbBG_MouseLeave);
            // 
            // TagLabel
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.Controls.Add(this.pbCancel);
            this.Controls.Add(this.lbTag);
            this.Controls.Add(this.pbBG);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "TagLabel";
            this.Size = new System.Drawing.Size(91, 23);
            this.Load += new System.EventHandler(this.TagLabel_Load);
            this.Resize += new System.EventHandler(this.TagLabel_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.pbCancel)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pbBG)).EndInit();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.PictureBox pbCancel;
        private System.Windows.Forms.Label lbTag;
        private System.Windows.Forms.PictureBox pbBG;
    }
}
