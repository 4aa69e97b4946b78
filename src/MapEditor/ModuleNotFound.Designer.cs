namespace Jaldefen.Fennonia.MapEditor
{
    partial class ModuleNotFound
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ModuleNotFound));
            this.label1 = new System.Windows.Forms.Label();
            this.stopLoading = new System.Windows.Forms.Button();
            this.find = new System.Windows.Forms.Button();
            this.loadWithout = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 10F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.label1.Location = new System.Drawing.Point(69, 9);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(423, 77);
            this.label1.TabIndex = 0;
            this.label1.Text = "label1";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // stopLoading
            // 
            this.stopLoading.Image = ((System.Drawing.Image)(resources.GetObject("stopLoading.Image")));
            this.stopLoading.Location = new System.Drawing.Point(12, 108);
            this.stopLoading.Name = "stopLoading";
            this.stopLoading.RightToLeft = System.Windows.Forms.RightToLeft.No;
            this.stopLoading.Size = new System.Drawing.Size(173, 70);
            this.stopLoading.TabIndex = 1;
            this.stopLoading.Text = "Stop map loading";
            this.stopLoading.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.stopLoading.UseVisualStyleBackColor = true;
            this.stopLoading.Click += new System.EventHandler(this.stopLoading_Click);
            // 
            // find
            // 
            this.find.Image = ((System.Drawing.Image)(resources.GetObject("find.Image")));
            this.find.Location = new System.Drawing.Point(191, 108);
            this.find.Name = "find";
            this.find.Size = new System.Drawing.Size(173, 70);
            this.find.TabIndex = 2;
            this.find.Text = "Find the module";
            this.find.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.find.UseVisualStyleBackColor = true;
            this.find.Click += new System.EventHandler(this.find_Click);
            // 
            // loadWithout
            // 
            this.loadWithout.Image = ((System.Drawing.Image)(resources.GetObject("loadWithout.Image")));
            this.loadWithout.Location = new System.Drawing.Point(370, 108);
            this.loadWithout.Name = "loadWithout";
            this.loadWithout.Size = new System.Drawing.Size(173, 70);
            this.loadWithout.TabIndex = 3;
            this.loadWithout.Text = "Load the map without the module";
            this.loadWithout.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
            this.loadWithout.UseVisualStyleBackColor = true;
            this.loadWithout.Click += new System.EventHandler(this.loadWithout_Click);
            // 
            // ModuleNotFound
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.ClientSize = new System.Drawing.Size(555, 201);
            this.Controls.Add(this.loadWithout);
            this.Controls.Add(this.find);
            this.Controls.Add(this.stopLoading);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ModuleNotFound";
            this.Text = "Module not found!";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button stopLoading;
        private System.Windows.Forms.Button find;
        private System.Windows.Forms.Button loadWithout;

    }
}
