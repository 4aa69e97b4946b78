/*
 * Gives a rendering loop a small control panel: a PropertyGrid that edits one shared CtrlProperty
 * instance, plus tabs whose buttons toggle its animation flag, step its mesh index and raise
 * screenshot requests. The form only writes state. Its public flags (activated, exit,
 * saveCurFrame, saveAllFrames) and the CtrlProperty fields are set here and left for other code to
 * read and, where needed, clear. CtrlProperty exposes raw public fields for direct access and
 * wraps most of them in properties whose setters clamp index ranges against the bounds stored in
 * vIndexEnd, tIndexEnd and meshCount.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;

namespace Jaldefen.Fennonia.DorbeVan.SimpleXNARenderer
{
	public class ControlsWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// Bound to ctrlProperty in the constructor, so edits made in the grid go through the
		/// CtrlProperty property setters and their clamping.
		/// </summary>
		private System.Windows.Forms.PropertyGrid ControlGrid;
		private System.Windows.Forms.TabPage tabSShot;
		/// <summary>
		/// Public; nothing in this form changes its text after InitializeComponent.
		/// </summary>
		public System.Windows.Forms.Label lScreenShot;
		private System.Windows.Forms.Button bSCurrFrame;
		private System.Windows.Forms.Button bSAllFrame;
		private System.Windows.Forms.TabPage tabAnims;
		/// <summary>
		/// Public; it starts as "0 / 0" and no handler in this form updates it.
		/// </summary>
		public System.Windows.Forms.Label lFrame;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button bNextFrame;
		private System.Windows.Forms.Button bPrevFrame;
		/// <summary>
		/// btnAnim_Click switches its caption to match ctrlProperty.autorun. If autorun is changed
		/// anywhere else, the caption keeps its old text.
		/// </summary>
		public System.Windows.Forms.Button btnAnim;
		private System.Windows.Forms.TabControl tabControl1;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				// components stays null unless a designer container is assigned, and only that
				// container is disposed here. Child controls are disposed by base.Dispose.
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.ControlGrid = new System.Windows.Forms.PropertyGrid();
			this.tabSShot = new System.Windows.Forms.TabPage();
			this.bSAllFrame = new System.Windows.Forms.Button();
			this.bSCurrFrame = new System.Windows.Forms.Button();
			this.lScreenShot = new System.Windows.Forms.Label();
			this.tabAnims = new System.Windows.Forms.TabPage();
			this.btnAnim = new System.Windows.Forms.Button();
			this.bPrevFrame = new System.Windows.Forms.Button();
			this.bNextFrame = new System.Windows.Forms.Button();
			this.label1 = new System.Windows.Forms.Label();
			this.lFrame = new System.Windows.Forms.Label();
			this.tabControl1 = new System.Windows.Forms.TabControl();
			this.tabSShot.SuspendLayout();
			this.tabAnims.SuspendLayout();
			this.tabControl1.SuspendLayout();
			this.SuspendLayout();
			// 
			// ControlGrid
			// 
			this.ControlGrid.Dock = System.Windows.Forms.DockStyle.Top;
			this.ControlGrid.Location = new System.Drawing.Point(0, 0);
			this.ControlGrid.Name = "ControlGrid";
			this.ControlGrid.Size = new System.Drawing.Size(234, 398);
			this.ControlGrid.TabIndex = 0;
			// 
			// tabSShot
			// 
			this.tabSShot.Controls.Add(this.lScreenShot);
			this.tabSShot.Controls.Add(this.bSCurrFrame);
			this.tabSShot.Controls.Add(this.bSAllFrame);
			this.tabSShot.Location = new System.Drawing.Point(4, 22);
			this.tabSShot.Name = "tabSShot";
			this.tabSShot.Padding = new System.Windows.Forms.Padding(3);
			this.tabSShot.Size = new System.Drawing.Size(226, 132);
			this.tabSShot.TabIndex = 1;
			this.tabSShot.Text = "Screenshot";
			this.tabSShot.UseVisualStyleBackColor = true;
			// 
			// bSAllFrame
			// 
			this.bSAllFrame.Location = new System.Drawing.Point(120, 24);
			this.bSAllFrame.Name = "bSAllFrame";
			this.bSAllFrame.Size = new System.Drawing.Size(98, 23);
			this.bSAllFrame.TabIndex = 0;
			this.bSAllFrame.Text = "All Frames";
			this.bSAllFrame.UseVisualStyleBackColor = true;
			this.bSAllFrame.Click += new System.EventHandler(this.bSAllFrame_Click);
			// 
			// bSCurrFrame
			// 
			this.bSCurrFrame.Location = new System.Drawing.Point(8, 24);
			this.bSCurrFrame.Name = "bSCurrFrame";
			this.bSCurrFrame.Size = new System.Drawing.Size(98, 23);
			this.bSCurrFrame.TabIndex = 1;
			this.bSCurrFrame.Text = "Current Frame";
			this.bSCurrFrame.UseVisualStyleBackColor = true;
			this.bSCurrFrame.Click += new System.EventHandler(this.bSCurrFrame_Click);
			// 
			// lScreenShot
			// 
			this.lScreenShot.AutoSize = true;
			this.lScreenShot.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.lScreenShot.Location = new System.Drawing.Point(8, 78);
			this.lScreenShot.Name = "lScreenShot";
			this.lScreenShot.Size = new System.Drawing.Size(47, 13);
			this.lScreenShot.TabIndex = 2;
			this.lScreenShot.Text = "Ready,";
			// 
			// tabAnims
			// 
			this.tabAnims.Controls.Add(this.lFrame);
			this.tabAnims.Controls.Add(this.label1);
			this.tabAnims.Controls.Add(this.bNextFrame);
			this.tabAnims.Controls.Add(this.bPrevFrame);
			this.tabAnims.Controls.Add(this.btnAnim);
			this.tabAnims.Location = new System.Drawing.Point(4, 22);
			this.tabAnims.Name = "tabAnims";
			this.tabAnims.Padding = new System.Windows.Forms.Padding(3);
			this.tabAnims.Size = new System.Drawing.Size(226, 132);
			this.tabAnims.TabIndex = 0;
			this.tabAnims.Text = "Animations";
			this.tabAnims.UseVisualStyleBackColor = true;
			// 
			// btnAnim
			// 
			this.btnAnim.Location = new System.Drawing.Point(60, 27);
			this.btnAnim.Name = "btnAnim";
			this.btnAnim.Size = new System.Drawing.Size(112, 23);
			this.btnAnim.TabIndex = 1;
			this.btnAnim.Text = "Play Animation";
			this.btnAnim.UseVisualStyleBackColor = true;
			this.btnAnim.Click += new System.EventHandler(this.btnAnim_Click);
			// 
			// bPrevFrame
			// 
			this.bPrevFrame.Location = new System.Drawing.Point(9, 56);
			this.bPrevFrame.Name = "bPrevFrame";
			this.bPrevFrame.Size = new System.Drawing.Size(100, 23);
			this.bPrevFrame.TabIndex = 2;
			this.bPrevFrame.Text = "Previous Frame";
			this.bPrevFrame.UseVisualStyleBackColor = true;
			this.bPrevFrame.Click += new System.EventHandler(this.bPrevFrame_Click);
			// 
			// bNextFrame
			// 
			this.bNextFrame.Location = new System.Drawing.Point(121, 56);
			this.bNextFrame.Name = "bNextFrame";
			this.bNextFrame.Size = new System.Drawing.Size(100, 23);
			this.bNextFrame.TabIndex = 3;
			this.bNextFrame.Text = "Next Frame";
			this.bNextFrame.UseVisualStyleBackColor = true;
			this.bNextFrame.Click += new System.EventHandler(this.bNextFrame_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.label1.Location = new System.Drawing.Point(8, 102);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(90, 13);
			this.label1.TabIndex = 4;
			this.label1.Text = "Current Frame:";
			// 
			// lFrame
			// 
			this.lFrame.AutoSize = true;
			this.lFrame.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.lFrame.Location = new System.Drawing.Point(104, 102);
			this.lFrame.Name = "lFrame";
			this.lFrame.Size = new System.Drawing.Size(35, 13);
			this.lFrame.TabIndex = 5;
			this.lFrame.Text = "0 / 0";
			// 
			// tabControl1
			// 
			this.tabControl1.Controls.Add(this.tabAnims);
			this.tabControl1.Controls.Add(this.tabSShot);
			this.tabControl1.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.tabControl1.Location = new System.Drawing.Point(0, 404);
			this.tabControl1.Name = "tabControl1";
			this.tabControl1.SelectedIndex = 0;
			this.tabControl1.Size = new System.Drawing.Size(234, 158);
			this.tabControl1.TabIndex = 3;
			// 
			// ControlsWindow
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(234, 562);
			this.Controls.Add(this.tabControl1);
			this.Controls.Add(this.ControlGrid);
			this.MaximizeBox = false;
			this.MaximumSize = new System.Drawing.Size(250, 800);
			this.MinimumSize = new System.Drawing.Size(250, 600);
			this.Name = "ControlsWindow";
			this.ShowIcon = false;
			this.Text = "Simple XNA Renderer Controls";
			this.Deactivate += new System.EventHandler(this.ControlsWindow_Deactivate);
			this.Activated += new System.EventHandler(this.ControlsWindow_Activated);
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ControlsWindow_FormClosing);
			this.tabSShot.ResumeLayout(false);
			this.tabSShot.PerformLayout();
			this.tabAnims.ResumeLayout(false);
			this.tabAnims.PerformLayout();
			this.tabControl1.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

        /// <summary>
        /// Nothing in this class assigns it, so it stays null and Dispose skips it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// The single settings object shared with the grid. Replacing this reference would leave
        /// ControlGrid still showing the old instance.
        /// </summary>
        public CtrlProperty ctrlProperty;
        /// <summary>
        /// True while this form is the active window, kept up to date by the Activated and
        /// Deactivate handlers.
        /// </summary>
        public bool activated = false;
        /// <summary>
        /// Becomes true once the form starts closing and is never reset; the close itself is not
        /// cancelled.
        /// </summary>
        public bool exit = false;

		/// <summary>
		/// One-shot requests raised by the screenshot buttons; nothing in this class sets them back
		/// to false.
		/// </summary>
		public bool saveCurFrame = false;
		public bool saveAllFrames = false;

        public ControlsWindow()
        {
            // InitializeComponent must run first because it creates ControlGrid; assigning
            // SelectedObject before it would dereference null.
            InitializeComponent();

            ctrlProperty = new CtrlProperty();
            ControlGrid.SelectedObject = ctrlProperty;
        }

        private void ControlsWindow_Activated(object sender, EventArgs e)
        {
            activated = true;
        }

        private void ControlsWindow_Deactivate(object sender, EventArgs e)
        {
            activated = false;
        }

        private void ControlsWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            exit = true;
        }

        private void btnAnim_Click(object sender, EventArgs e)
        {
            // Flips autorun and keeps the caption naming the next action: "Stop Animation" while
            // running, "Play Animation" while stopped.
            if (ctrlProperty.autorun)
            {
				ctrlProperty.autorun = false;
				btnAnim.Text = "Play Animation";
            }
            else
            {
				ctrlProperty.autorun = true;
				btnAnim.Text = "Stop Animation";
            }
        }

		private void bNextFrame_Click(object sender, EventArgs e)
		{
			// Writes the field directly, bypassing the clamping CurrentMesh setter, and wraps
			// around instead of clamping: with meshCount 5, index 4 becomes 5 and then 0.
			ctrlProperty.currentMesh ++;
			if (ctrlProperty.currentMesh > ctrlProperty.meshCount - 1)
				ctrlProperty.currentMesh = 0;
		}

		private void bPrevFrame_Click(object sender, EventArgs e)
		{
			// Wraps the other way: with meshCount 5, index 0 becomes -1 and then 4.
			ctrlProperty.currentMesh --;
			if (ctrlProperty.currentMesh < 0)
				ctrlProperty.currentMesh = ctrlProperty.meshCount - 1;
		}

		private void bSAllFrame_Click(object sender, EventArgs e)
		{
			saveAllFrames = true;
		}

		private void bSCurrFrame_Click(object sender, EventArgs e)
		{
			saveCurFrame = true;
		}
    }

    /// <summary>
    /// The grid lists only properties, so fields that have no property (vIndexEnd, tIndexEnd,
    /// meshCount, autorun) can only be changed through direct field access.
    /// </summary>
    public class CtrlProperty
    {
        public int vIndexEnd = 0;
        public int tIndexEnd = 0;

        public int minVertexIndex = 0;
        public int maxVertexIndex = 0;

        public int minTriangleIndex = 0;
        public int maxTriangleIndex = 0;

        public int meshCount = 0;
        public int currentMesh = 0;

		public bool lighting = true;
		public FillMode fillmode = FillMode.Solid;
		public bool antialiasing = true;
		public bool autorun = false;

		public bool showNormals = false;

		public bool displayVectors = false;

		public bool displayIndices = false;
		public bool displayTriangleIndices = false;

		public CullMode culling = CullMode.None;

        [Category("Graphic")]
        [Description("Current mesh displayed.")]
        public int CurrentMesh
        {
            set
            {
                // Clamps to 0..meshCount-1: with meshCount 10, a value of 12 stores 9 and -3
                // stores 0.
                if (value > meshCount - 1)
                    currentMesh = meshCount - 1;
                else if (value < 0)
                    currentMesh = 0;
                else
                    currentMesh = value;
            }
            get
            {
                return currentMesh;
            }
        }

		[Category("Graphic")]
		[Description("Sets default lighting.")]
		public bool Lighting
		{
			set
			{
				lighting = value;
			}
			get
			{
				return lighting;
			}
		}

		[Category("Graphic")]
		[Description("Sets fill mode of model.")]
		public FillMode Fillmode
		{
			set
			{
				fillmode = value;
			}
			get
			{
				return fillmode;
			}
		}

		[Category("Graphic")]
		[Description("Witch culling will be used.")]
		public CullMode Culling
		{
			set
			{
				culling = value;
			}
			get
			{
				return culling;
			}
		}


		[Category("Antialiasing")]
		[Description("Sets the antialiasing.")]
		public bool Antialiasing
		{
			set
			{
				antialiasing = value;
			}
			get
			{
				return antialiasing;
			}
		}


		[Category("Display")]
		[Description("Shows normals vectors.")]
		public bool ShowNormals
		{
			set
			{
				showNormals = value;
			}
			get
			{
				return showNormals;
			}
		}

		[Category("Display")]
		[Description("Display vectors (if there is any).")]
		public bool DisplayVectors
		{
			set
			{
				displayVectors = value;
			}
			get
			{
				return displayVectors;
			}
		}


		[Category("Display")]
		[Description("Display vertex indices")]
		public bool DisplayIndices
		{
			set
			{
				displayIndices = value;
			}
			get
			{
				return displayIndices;
			}
		}
		[Category("Display")]
		[Description("Display triangle indices")]
		public bool DisplayTriangleIndices
		{
			set
			{
				displayTriangleIndices = value;
			}
			get
			{
				return displayTriangleIndices;
			}
		}

		[Category("Display")]
		[Description("Interval of vertex indices (min)")]
        public int MinVertexIndex
        {
            set
            {
                // Keeps min inside the range and never above max. With vIndexEnd 100 and max 50:
                // 120 stores Math.Min(99, 50) = 50, 70 stores 50, -2 stores 0 and 30 stores 30.
                if (value > vIndexEnd)
                    minVertexIndex = Math.Min(vIndexEnd - 1, maxVertexIndex);
                else if (value < 0)
                    minVertexIndex = 0;
                else if (value > maxVertexIndex)
                    minVertexIndex = maxVertexIndex;
                else
                    minVertexIndex = value;
            }
            get
            {
                return minVertexIndex;
            }
        }

		[Category("Display")]
		[Description("Interval of vertex indices (max)")]
        public int MaxVertexIndex
        {
            set
            {
                // Caps at vIndexEnd itself, while the min setter caps at vIndexEnd - 1, and never
                // goes below min: with vIndexEnd 100 and min 20, 150 stores 100 and 10 stores 20.
                if (value > vIndexEnd)
                    maxVertexIndex = vIndexEnd;
                else if (value < 0)
                    maxVertexIndex = 0;
                else if (value < minVertexIndex)
                    maxVertexIndex = minVertexIndex;
                else
                    maxVertexIndex = value;
            }
            get
            {
                return maxVertexIndex;
            }
        }

		[Category("Display")]
		[Description("Interval of triangle indices (min)")]
        public int MinTriangleIndex
        {
            set
            {
                // Same rules as MinVertexIndex, checked against tIndexEnd and maxTriangleIndex.
                if (value > tIndexEnd)
                    minTriangleIndex = Math.Min(tIndexEnd - 1, maxTriangleIndex);
                else if (value < 0)
                    minTriangleIndex = 0;
                else if (value > maxTriangleIndex)
                    minTriangleIndex = maxTriangleIndex;
                else
                    minTriangleIndex = value;
            }
            get
            {
                return minTriangleIndex;
            }
        }

		[Category("Display")]
		[Description("Interval of triangle indices (max)")]
        public int MaxTriangleIndex
        {
            set
            {
                // Same rules as MaxVertexIndex, checked against tIndexEnd and minTriangleIndex.
                if (value > tIndexEnd)
                    maxTriangleIndex = tIndexEnd;
                else if (value < 0)
                    maxTriangleIndex = 0;
                else if (value < minTriangleIndex)
                    maxTriangleIndex = minTriangleIndex;
                else
                    maxTriangleIndex = value;
            }
            get
            {
                return maxTriangleIndex;
            }
        }
    }
}
