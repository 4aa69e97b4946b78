using System.ComponentModel;
using Jaldefen.Fennonia.Core;
using System.IO;
using System.Drawing.Design;
using System.Windows.Forms.Design;

namespace Jaldefen.Fennonia.Strings
{
	/// <summary>
	/// This module takes as an input a number. The number specifies which filename in the list of 
	/// files in the given directory to return. So if the given directory contains the
	/// files: "c" "aa.txt" "v.dat" "x" "b.txt", then number 2 would return "c" (the list is sorted first).
	/// </summary>
	[PortInfo("File number", "An FennoniaInt port that specifies which filename in the list of files contained in the directory we want to return.")]
	[PortInfo("File name", "An FennoniaString port that exposes the filename.")]
	class DirectoryLister : Module
	{
		private	bool paramsChanged = true;

		private string dirName = "";
		private bool reload = false;

		private string[] files;
		// the output does not change between executions (only when a different directory is selected or
		// directory content is reloaded), therefore we create it only when the params change and
		// reuse later
		private FennoniaString result; 
	
		/// <summary>
		/// Sets the directory to list.
		/// </summary>
		[Editor(typeof(FolderNameEditor), typeof(UITypeEditor))]
		public string DirName
		{
			get 
			{
				return this.dirName;
			}
			set 
			{
				this.dirName = value;
				this.paramsChanged = true;
			}
		}

		/// <summary>
		/// Sets whether to reload directory content before taking a file on the next execution or not.
		/// This way one can add/remove files during simulation (everything is sorted alphabetically before
		/// selecting).
		/// </summary>
		public bool Reload
		{
			get { return this.reload; }
			set { this.reload = value; }
		}

		/// <summary>
		/// Registers the input and output.
		/// </summary>
		public DirectoryLister()
		{
			AddInPort("File number", typeof(Numerics.Integer));
			AddOutPort("File name", typeof(FennoniaString));
		}
		
		public override void Execute()
		{
			// Re-reads the directory when Reload is on, after DirName changed, or when the inputs
			// differ from the last run; otherwise the cached result is sent again.
			if (this.reload || this.paramsChanged || !this.IsAllDataSame())
			{
				// GetFiles lists files only, not subdirectories, and returns full paths, so the
				// output is a full path.
				this.files = Directory.GetFiles(this.dirName);
				int fileNum = ((Numerics.Integer)this.GetInput("File number")).Value;
				if (fileNum >= this.files.Length)
					throw new FennoniaException(this, "The directory contains less than " + fileNum + " files.");			
				
				// All entries share the same directory prefix, so sorting the full paths orders
				// them by file name. The index is zero-based: "aa.txt", "b.txt", "c", "v.dat", "x"
				// gives "c" for 2.
				System.Array.Sort(this.files); // sort it alphabetically
				this.result = new FennoniaString(this.files[fileNum]);
				this.SetOutput("File name", this.result);
				// Cleared only after a file was picked; if an exception is thrown it stays set, so
				// the next run reads the directory again.
				this.paramsChanged = false;

				WriteLog("Directory", this.DirName);
			}
			else
				this.SetOutput("File name", this.result, true);
		}
	}
}
