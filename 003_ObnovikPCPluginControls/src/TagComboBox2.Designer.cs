namespace Obnovik.PCPlugin.Controls
{
    partial class TagComboBox2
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

        private void InitializeComponent()
        {
            this.cmbTagList = new System.Windows.Forms.ComboBox();
            this.pbArrow = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pbArrow)).BeginInit();
            this.SuspendLayout();
            // 
            // cmbTagList
            // 
            this.cmbTagList.FormattingEnabled = true;
            this.cmbTagList.Location = new System.Drawing.Point(0, 0);
            this.cmbTagList.Name = "cmbTagList";
            this.cmbTagList.Size = new System.Drawing.Size(121, 20);
            this.cmbTagList.TabIndex = 0;
            // 
            // pbArrow
            // 
            this.pbArrow.Image = global::Obnovik.PCPlugin.Controls.Properties.Resources.Arrow;
            this.pbArrow.Location = new System.Drawing.Point(127, 3);
            this.pbArrow.Name = "pbArrow";
            this.pbArrow.Size = new System.Drawing.Size(16, 16);
            this.pbArrow.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pbArrow.TabIndex = 1;
            this.pbArrow.TabStop = false;
            // 
            // TagComboBox2
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.Controls.Add(this.pbArrow);
            this.Controls.Add(this.cmbTagList);
            this.Name = "TagComboBox2";
            this.Size = new System.Drawing.Size(150, 27);
            ((System.ComponentModel.ISupportInitialize)(this.pbArrow)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ComboBox cmbTagList;
        private System.Windows.Forms.PictureBox pbArrow;
    }
}
