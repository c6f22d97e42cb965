namespace Obnovik.PCPlugin.Controls
{
    partial class TagTextBox
    {
        private System.ComponentModel.IContainer components = null;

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
            this.picLeft = new System.Windows.Forms.PictureBox();
            this.txt = new System.Windows.Forms.TextBox();
            this.picMiddle = new System.Windows.Forms.PictureBox();
            this.picRight = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.picLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMiddle)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRight)).BeginInit();
            this.SuspendLayout();
            // 
            // picLeft
            // 
            this.picLeft.Image = global::Obnovik.PCPlugin.Controls.Properties.Resources.TagComboxTextLeave;
            this.picLeft.Location = new System.Drawing.Point(0, 0);
            this.picLeft.Name = "picLeft";
            this.picLeft.Size = new System.Drawing.Size(6, 25);
            this.picLeft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picLeft.TabIndex = 0;
            this.picLeft.TabStop = false;
            // 
            // txt
            // 
            this.txt.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txt.Location = new System.Drawing.Point(6, 2);
            this.txt.Name = "txt";
            this.txt.Size = new System.Drawing.Size(56, 21);
            this.txt.TabIndex = 1;
            // 
            // picMiddle
            // 
            this.picMiddle.Location = new System.Drawing.Point(6, 0);
            this.picMiddle.Name = "picMiddle";
            this.picMiddle.Size = new System.Drawing.Size(56, 25);
            this.picMiddle.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picMiddle.TabIndex = 2;
            this.picMiddle.TabStop = false;
            // 
            // picRight
            // 
            this.picRight.Image = global::Obnovik.PCPlugin.Controls.Properties.Resources.TagComboxTextLeave;
            this.picRight.Location = new System.Drawing.Point(62, 0);
            this.picRight.Name = "picRight";
            this.picRight.Size = new System.Drawing.Size(6, 25);
            this.picRight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.picRight.TabIndex = 3;
            this.picRight.TabStop = false;
            // 
            // TagTextBox
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.txt);
            this.Controls.Add(this.picLeft);
            this.Controls.Add(this.picMiddle);
            this.Controls.Add(this.picRight);
            this.Name = "TagTextBox";
            this.Size = new System.Drawing.Size(68, 25);
            this.Load += new System.EventHandler(this.TagTextBox_Load);
            this.Resize += new System.EventHandler(this.TagTextBox_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.picLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picMiddle)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.picRight)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.PictureBox picLeft;
        private System.Windows.Forms.TextBox txt;
        private System.Windows.Forms.PictureBox picMiddle;
        private System.Windows.Forms.PictureBox picRight;
    }
}
