using System;
using System.Drawing;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics {
	/// <summary>
	/// The NumberSourceSetup class implements a configuration dialog
	/// for the ScalarSource module.
	/// </summary>
	public class NumberSourceSetup : ModuleSetup {

		private CheckBox checkBox;
		private System.Windows.Forms.Label label;
		private TextBox textBox1;

		/// <summary>
		/// The respective ScalarSource.
		/// </summary>
		private ScalarSource scalarSource;

		/// <summary>
		/// A default constructor. The parameter sources from the
		/// original ScalarSource module..
		/// </summary>
		public NumberSourceSetup(ScalarSource scalarSource) {
			InitializeComponent();
			this.scalarSource = scalarSource;
			// Random mode is marked by a non-null generator.
			checkBox.Checked = (scalarSource.random != null);
			textBox1.Text = (scalarSource.number).ToString(Globals.nfi);
		}

		
		/// <summary>
		/// A method called from the default constructor. It initializes
		/// all dialog components.
		/// </summary>
		private void InitializeComponent() {
			this.label = new System.Windows.Forms.Label();
			this.checkBox = new System.Windows.Forms.CheckBox();
			this.textBox1 = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// label
			// 
			this.label.Location = new System.Drawing.Point(4, 28);
			this.label.Name = "label";
			this.label.Size = new System.Drawing.Size(112, 16);
			this.label.TabIndex = 1;
			this.label.Text = "Value";
			// 
			// checkBox
			// 
			this.checkBox.Location = new System.Drawing.Point(4, 4);
			this.checkBox.Name = "checkBox";
			this.checkBox.Size = new System.Drawing.Size(112, 16);
			this.checkBox.TabIndex = 2;
			this.checkBox.Text = "Random";
			this.checkBox.CheckedChanged += new System.EventHandler(this.checkBox_CheckedChanged);
			// 
			// textBox1
			// 
			this.textBox1.Location = new System.Drawing.Point(8, 44);
			this.textBox1.Name = "textBox1";
			this.textBox1.TabIndex = 3;
			this.textBox1.Text = "textBox1";
			// 
			// NumberSourceSetup
			// 
			this.Controls.Add(this.textBox1);
			this.Controls.Add(this.checkBox);
			this.Controls.Add(this.label);
			this.Name = "NumberSourceSetup";
			this.Size = new System.Drawing.Size(120, 68);
			this.ResumeLayout(false);

		}

		/// <summary>
		/// Sets parameters of the ScalarSource module.
		/// </summary>
		public override bool OnOkClick() {
			double number;
			// Text that does not parse leaves the module unchanged; the same number format is used
			// as when the module stores its number.
			if(!Double.TryParse(textBox1.Text, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, Globals.nfi, out number))
				return false;
			if(this.checkBox.Checked) {
				// Pressing OK with Random checked gives the module a new generator each time.
				scalarSource.random = new Random();
			}
			else {
				scalarSource.random = null;
			}
			scalarSource.number = number;
			return true;
		}

		private void checkBox_CheckedChanged(object sender, EventArgs evn) {
			// The set number is not used while Random is checked.
			textBox1.Enabled = !(checkBox.Checked);
		}
	}
}
