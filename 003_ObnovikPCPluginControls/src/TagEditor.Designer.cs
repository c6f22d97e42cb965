namespace Obnovik.PCPlugin.Controls
{
    partial class TagEditor
    {
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button pbNew;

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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TagEditor));
            this.pbNew = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // pbNew
            // 
            this.pbNew.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.pbNew.Image = ((System.Drawing.Image)(resources.GetObject("pbNew.Image")));
            this.pbNew.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.pbNew.Location = new System.Drawing.Point(111, 0);
            this.pbNew.Name = "pbNew";
            this.pbNew.Size = new System.Drawing.Size(94, 24);
            this.pbNew.TabIndex = 4;
            this.pbNew.TabStop = false;
            this.pbNew.Text = "新建子分类";
            this.pbNew.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.pbNew.Visible = false;
            this.pbNew.Click += new System.EventHandler(this.pbNew_Click);
            // 
            // TagEditor
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pbNew);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Name = "TagEditor";
            this.Size = new System.Drawing.Size(507, 25);
            this.Load += new System.EventHandler(this.TagEditor_Load);
            this.Resize += new System.EventHandler(this.TagEditor_Resize);
            this.Validated += new System.EventHandler(this.TagEditor_Validated);
            this.ResumeLayout(false);
        }
    }
}
