using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Jaldefen.Fennonia.MMDocCore
{

	/// <summary> Do we show all classes and instances, or only non-protected. </summary>
	public enum Access {Public, Protected}; 

	/// <summary> Types of the converted documentation. </summary>
	public enum OutTypes {html, hhc, chm, xml, lhtml, mht, rtf, doc};

	/// <summary> Options. </summary>
	public class Options
	{
		/** STORED OPTIONS **/

		/// <summary> Types of the converted documentation. </summary>
		OutTypes outType;

		/// <summary> Visible rights level. </summary>
		Access rights;

		/// <summary> Show warnings during the creating process. </summary>
		bool showWarnings; 

		/// <summary> Libraries. </summary>
		ArrayList libraries = new ArrayList();

		/// <summary> Libraries. </summary>
		[XmlArrayItem("library", typeof(string))]
		[XmlArray]
		public ArrayList Libraries
		{
			get { return libraries;}
			set { libraries=value;}
		}

		/// <summary> Add library with full directory name. </summary>
		/// <param name="name"> Full name of library. </param>
		public void AddLibrary(string name)
		{
			// Duplicates are found by case-sensitive string comparison and rejected with an
			// exception rather than skipped.
			if(!libraries.Contains(name))
			{
				libraries.Add(name);
			}
			else
			{
				throw new Exception("Library is already in list.");
			}
		}

		/// <summary> Get converted type. </summary>
		[XmlElement(typeof(OutTypes))]
		public OutTypes DocumentationType
		{
			get { return outType;}
			set { outType=value;}
		}

		/// <summary> Folder with files to add to documentation. </summary>
		string resourceDir = string.Empty;

		/// <summary> Folder with files to add to documentation. </summary>
		[XmlElement(typeof(string))]	
		public string ResourceFolder
		{
			get { return resourceDir; }
			set
			{
				// An empty string is ignored and the previous folder is kept. Any other path that
				// does not exist, null included, throws.
				if(Directory.Exists(value))
				{
					resourceDir = value;
				}
				else
				{
					if(value!=string.Empty)
					{
						throw new Exception("Directory "+value+" doesn't exists.");
					}
				}
			}
		}

		/// <summary> Directory in which output files will appear. </summary>
		string outputDirectory = @".";

		/// <summary> Directory in which output files will appear. </summary>
		[XmlElement(typeof(string))]	
		public string DestinationFolder
		{
			get 
			{
				return outputDirectory; 
			}
			set 
			{
				// The subfolder is built from the current OutputName, so OutputName must be set
				// before this. A later change of OutputName creates no folder. The folder is
				// created as a side effect, also while Read deserializes.
				string dir = Path.Combine(value, outputName);
				if(!Directory.Exists(dir))
				{
					Directory.CreateDirectory(dir);
				}
				outputDirectory = value; 
			} 
		}

		/// <summary> Directory with processed data. </summary>
		string outputName = "library-doc";

		/// <summary> Directory with processed data. </summary>
		[XmlElement(typeof(string))]	
		public string OutputName
		{
			get 
			{ 
				return outputName; 
			} 
			set
			{
				// Null or empty is rejected, so the output subfolder always has a name.
				if(value!=null && value!=string.Empty)
				{
					outputName = value; 
				}
				else
				{
					throw new Exception("Cannot set output name.");
				}
			} 
		}

		/// <summary> Do we show all classes and instances, or only non-protected. </summary>
		[XmlElement(typeof(Access))]
		public Access VisibleRightsLevel
		{
			get { return rights; }
			set { rights = value; }
		}

		/// <summary> Do we show all classes and instances, or only non-protected. </summary>
		bool includeProtected = true;

		/// <summary> Do we show all classes and instances, or only non-protected. </summary>
		[XmlElement(typeof(bool))]
		public bool IncludeProtected 
		{
			get { return includeProtected; }
			set { includeProtected = value; }
		}

		/// <summary> Title. </summary>
		string title = "FENNONIA2 Module Documentation";

		/// <summary> Title. </summary>
		[XmlElement(typeof(string))]
		public string Title
		{
			get { return title; }
			set { title = value; }
		}

		/// <summary> Do we want to show warnings during the creating process? </summary> 
		[XmlElement(typeof(bool))]
		public bool ShowWarnings 
		{
			get { return showWarnings; }
			set { showWarnings = value; }
		}
		
		/// <summary> Save the settings into a file (serializate). </summary>
		/// <param name="filename"></param>
		public void Write(string filename)
		{
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(Options));
				// StreamWriter overwrites an existing file of the same name.
				TextWriter fs = new StreamWriter(filename);
				xs.Serialize(fs, this);
				fs.Close();
			}
			catch(Exception e)
			{
				throw new Exception("Cannot save project file: "+e.Message);
			}
		} // Write

		/// <summary> Read from a previously saved settings into a file (deseriate). </summary>
		/// <param name="filename"> Name of the configuration file. </param>
		public static Options Read(string filename)
		{
			try
			{
				FileStream fs = new FileStream(filename, FileMode.Open);
				XmlSerializer xs = new XmlSerializer(typeof(Options));
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs are refused and no external resources are resolved, so a project file
				// containing a DOCTYPE fails to load.
				settings.DtdProcessing = DtdProcessing.Prohibit;
				settings.XmlResolver = null;
				XmlReader reader = XmlReader.Create(fs, settings);
				Options o = (Options)xs.Deserialize(reader);
				fs.Close();
				return o;
			}
			catch(Exception e)
			{
				// Every failure ends up as a plain Exception carrying the inner message, including
				// a folder rejected by the setters above.
				throw new Exception("Cannot load project file. "+
					"Some paths to files or directories are probably wrong: "+e.Message);
			}
		} // Read
	} // Options
}
