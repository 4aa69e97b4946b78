/*
 * Two processing modules: RegExReplacer rewrites the InString text with a compiled regular
 * expression and the replace pattern, and DirectoryIterator lists a directory's entries and walks
 * them one by one. RegExReplacer keeps its last result and sends it again when inputs and settings
 * are unchanged. DirectoryIterator may take its directory from InDirectory when that port is
 * linked. For each entry it emits the full path, logs it, refreshes InUpdate and starts a new
 * experiment record.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Strings
{
	/// <summary>
	/// Does regullar expression based replacement in FennoniaString objects.
	/// </summary>
	[PortInfo("InString","The input string.")]
	[PortInfo("OutString","The replaced string.")]
	public class RegExReplacer : Module
	{
		private Regex _regex;
		private FennoniaString _res=null;
		
		/// <summary>
		/// The default pattern with "$1" passes text through unchanged, so "abc" comes out as
		/// "abc".
		/// </summary>
		private string _inPat = @"(.*)";
		public  string MatchPattern
		{
			get {return _inPat;}
			// The pattern is only stored once it compiles, so an invalid value leaves the previous
			// pattern and regex in use.
			set {CheckAssignRegex(value);}
		}
		
		private string _outPat = @"$1";
		public  string ReplacePattern
		{
			get {return _outPat;}
			set {_outPat = value;}
		}
		
		public RegExReplacer() : base()
		{
			AddInPort("InString",typeof(FennoniaString),true);
			AddOutPort("OutString",typeof(FennoniaString));
			_regex=new Regex(_inPat,RegexOptions.Compiled);
		}
		
		/// <summary>
		/// The regex is built before _inPat is assigned, so a failing compile changes neither field
		/// and only writes a console message.
		/// </summary>
		private void CheckAssignRegex(string value)
		{
			try{
				_regex=new Regex(value,RegexOptions.Compiled);
				_inPat=value;
			}catch(System.ArgumentException){
				WriteConsole("The specified match pattern cannot be compiled!");
			}
		}
		
		public override void Execute()
		{
			// if data available and settings not changed
			if(_res!=null && IsAllDataSame() && IsAllUserSettingsSame())
			{
				// output again.
				SetOutput("OutString",_res,true);
				return;
			}
			// get value
			string data=(string) (FennoniaString)GetInput("InString");
			// generate output
			_res=(FennoniaString) _regex.Replace(data,_outPat);
			// output
			SetOutput("OutString",_res,false);
		}
	}
	
	/// <summary>
	/// Filename/directory iterator.
	/// </summary>
	[PortInfo("OutItemName","Name of the current file or directory.")]
	[PortInfo("InUpdate","Any IDataObject which causes the map to update.")]
	[PortInfo("InDirectory","[optional] Base directory path.")]
	public class DirectoryIterator : Module
	{
		public enum DirectoryIteratorModes : int { Files, Directories, Both }
        
		private InPort _updatePort;
		private InPort _dirPort;
		
		private string _dir = ".";
		[System.ComponentModel.Editor
			(typeof(System.Windows.Forms.Design.FolderNameEditor), typeof(System.Drawing.Design.UITypeEditor))]
		public string DirectoryPath
		{
			get
			{
				return _dir;
			}
			set
			{
				_dir = value;
			}
		}
		
		private string _mask = "*";
		public string NameMask
		{
			get
			{
				return _mask;
			}
			set
			{
				_mask = value;
			}
		}
		
		private DirectoryIteratorModes _mode=DirectoryIteratorModes.Files;
		public DirectoryIteratorModes Mode
		{
			get
			{
				return _mode;
			}
			set
			{
				_mode = value;
			}
		}

		public DirectoryIterator() : base()
		{
			AddInPort("InUpdate", typeof(Jaldefen.Fennonia.Core.IDataObject), true ,false);
			AddInPort("InDirectory",typeof(FennoniaString), false,true);
			AddOutPort("OutItemName",typeof(FennoniaString),false);
			
			_updatePort=GetInPort("InUpdate");
			_dirPort=GetInPort("InDirectory");
			
			SetupDialogClosed+=new SetupDialogClosedEventHandler(DirectoryIterator_SetupDialogClosed);
		}
		
		private void DirectoryIterator_SetupDialogClosed(object sender, bool cancelled)
		{
			if(cancelled) return;
			// When the directory is missing, the user is shown an error, and the path stays as
			// entered.
			if(! Directory.Exists(_dir))
			{
				MessageBox.Show("Directory "+_dir+" does not exist. Please specify an existing directory.",
				                "Directory Path Error" ,MessageBoxButtons.OK ,MessageBoxIcon.Error);
				cancelled=true;
				return;
			}
		}
		
		public override void Execute()
		{
			// update directory path?
			if(_dirPort.Link!=null)
				_dir=(string)(FennoniaString) _dirPort.GetInput();
			// check directory
			DirectoryInfo info=new DirectoryInfo(_dir);
			
			if(! info.Exists )
				throw new FennoniaException(this,"Directory "+_dir+" does not exist. Please specify an existing directory.");
            
			// generate file list
			Array fileset=null;
			// The mask selects entries by name within the chosen kind, only in the top level of
			// the directory.
			switch(_mode)
			{
				case DirectoryIteratorModes.Files:
				{
					fileset=info.GetFiles(_mask);
					break;
				}
					
				case DirectoryIteratorModes.Directories:
				{
					fileset=info.GetDirectories(_mask);
					break;
				}
					
				case DirectoryIteratorModes.Both:
				{
					fileset=info.GetFileSystemInfos(_mask);
					break;
				}
					
			}
			
			// Each entry's name is set and logged before InUpdate is refreshed, so that refresh
			// runs once per entry in listing order.
			foreach(FileSystemInfo fsinfo in fileset)
			{
				// outputs
				SetOutput("OutItemName", (FennoniaString)fsinfo.FullName ,false);

				// update logger
				WriteLog("Item Name", fsinfo.FullName);

				// update dependencies
				UpdateInput(_updatePort);

				Globals.experimentLog.NewExperiment();
			}
		}
	}
}
