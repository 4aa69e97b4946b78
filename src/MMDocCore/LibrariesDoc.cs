using System;
using System.Collections;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using ADODB;
using CDO;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MMDocCore
{
	/// <summary> Maintain the documentation of libraries. </summary>
	public class LibrariesDoc
	{
		/// <summary>
		/// doc holds the joined XML of all libraries. It is the source for every stylesheet output
		/// and is filled once by MakeXml.
		/// </summary>
		XmlDataDocument doc = new XmlDataDocument();
		/// <summary>
		/// Keys are type full names. This table is trimmed to types found in the loaded libraries
		/// before the XML is built.
		/// </summary>
		Hashtable crossDataObjects = new Hashtable(); // we create a hash table to avoid doubled inheritance
		Options options = new Options();
		Library[] libraries = new Library[0];

		/// <summary> Create new library documentation. </summary>
		/// <param name="o"> Documentation options. </param>
		public LibrariesDoc(Options o)
		{
			options = o;
			// The array is sized before the count check, so zero libraries throws before any
			// library is loaded.
			libraries = new Library[o.Libraries.Count];
			if(o.Libraries.Count == 0) { throw new Exception("No library is loaded.");}	
		
			// load libraries
			string dll,dir;
			for(int i=0; i<o.Libraries.Count; i++ )
			{
				dll = (string)o.Libraries[i];
				// Each entry is split into an absolute directory and a name without ".dll" before
				// the Library is created.
				SplitPath(dll, out dir, out dll);
				libraries[i] = new Library(dll, dir, this);
			}
		}


		/// <summary> Build documentation. </summary>
		public void Build()
		{
			// The timer starts before output preparation, so the reported time covers the whole
			// build.
			Speed time = new Speed();

			// prepare temporary XML and copy resource files where necessary
			this.PrepareOutput();

			// generate documentation
			this.Generate();	

			Report.Add("");
			Report.Add("Documentation was successfully generated.");
			time.WriteTime(1);
		}
		#region building process

		/// <summary> Prepare output, create destination directory, create xml and copies resources. </summary>
		void PrepareOutput()
		{
			// The order matters. The directory must exist before SaveXml and the copies write into
			// it, and MakeXml must fill doc before FindAllImages searches it.
			this.CreateSaveDir();

			// prepare temporary xml file containing data
			this.MakeXml();
			// index.xml is written to the parent of the save directory, so it remains after
			// Xml2Chm deletes the save directory.
			this.SaveXml();

			// copy icons and images for showing in html
			if(options.ResourceFolder!=null && options.ResourceFolder!=string.Empty)
			{
				Report.Add("Start of moving files from "
					+options.ResourceFolder
					+" into "+ this.GetSaveDir+".");
				Hashtable files = this.FindAllImages();
				CopyFiles(options.ResourceFolder, this.GetSaveDir, files);
				Report.Add("End of moving files.");
			}

			// copy style files
			WriteResourceIntoFile(
				"Jaldefen.Fennonia.MMDocCore.index.css",
				Path.Combine(this.GetSaveDir, "index.css"));
			WriteResourceIntoFile(
				"Jaldefen.Fennonia.MMDocCore.index-print.css",
				Path.Combine(this.GetSaveDir, "index-print.css"));
			WriteResourceIntoFile(
				"Jaldefen.Fennonia.MMDocCore.sum.jpg",
				Path.Combine(this.GetSaveDir, "sum.jpg"));
			WriteResourceIntoFile(
				"Jaldefen.Fennonia.MMDocCore.MMDoc.ico",
				Path.Combine(this.GetSaveDir, "MMDoc.ico"));
		}

		/// <summary> Run the appropriate generation method. </summary>
		void Generate()
		{
			// An output type not listed here gets nothing beyond PrepareOutput. For xml, the same
			// index.xml is saved a second time.
			switch(options.DocumentationType)
			{
				case OutTypes.html: 
					this.Xml2Html(); 
					break;
				case OutTypes.chm: 
					this.Xml2Chm(); 
					break;
				case OutTypes.mht: 
					this.Xml2Mhtml(); 
					break;
				case OutTypes.hhc: 
					this.Xml2HtmlHelpFiles();
					break;
				case OutTypes.xml: 
					this.SaveXml();
					break;
				case OutTypes.lhtml: 
					this.Xml2LinearHtml();
					break;
				case OutTypes.doc:
					this.Xml2Doc();
					break;
				case OutTypes.rtf:
					this.Xml2Rtf();
					break;
			}	
		}

		/// <summary> Get only necesary data objects (those which appear in table of structures in libraries). </summary>
		/// <returns> Hashtable with cross data objects. </returns>
		Hashtable CrossDataObjectsOnlyInLibs()
		{
			Hashtable htab = new Hashtable();
			Type type;
			foreach(DictionaryEntry entry in crossDataObjects)
			{
				type = (Type)entry.Value;
				if(IsTypeInLibs(type))
				{
					htab.Add(type.FullName, type);
				}
			}
			// The filtered table replaces the field as well as being returned. Later readers of
			// CrossDataObjects see only types found in libraries.
			return crossDataObjects = htab;
		} // CrossDataObjectsOnlyInLibs

		/// <summary> Get a table of only those interface, which are applicable. </summary>
		/// <returns> Table of those interface structures, which are converted in documentation. </returns>
		Hashtable InterfacesInLibs()
		{
			Hashtable htab = new Hashtable();
			Type type;
			foreach(DictionaryEntry entry in crossDataObjects)
			{
				type = (Type)entry.Value;
				if(IsTypeInLibs(type))
				{
					htab.Add(type.FullName, type);
				}
			}
			return crossDataObjects = htab;
		} // InterfacesInLibs

		/// <summary> Decide whether the type is already in libraries. </summary>
		/// <param name="t">Type.</param>
		/// <returns> True if the type already appear. </returns>
		bool IsTypeInLibs(Type t)
		{
			// This scans every data object of every library and compares by full name, so Type
			// instances from different loads still match.
			ArrayList objects;
			foreach(Library lib in libraries)
			{
				objects = lib.GetXmlDataObject;
				foreach(XmlDataObject obj in objects)
				{
					if(obj.Type.FullName.Equals(t.FullName))
					{	
						return true;
					}
				}
			}
			return false;
		} // IsTypeInLibs


		/// <summary> Join all the libraries data in one XMLDocument. </summary>
		void MakeXml()
		{
			// it's necessary to have only cross data objects which are in libraries, not others
			this.CrossDataObjectsOnlyInLibs();

			Report.Add("Start of joining information about libraries into one XML file.");
			XmlElement root = doc.CreateElement("root");
			// The date and time come from the local clock as culture-dependent strings.
			root.SetAttribute("date",  DateTime.Now.ToShortDateString());
			root.SetAttribute("time",  DateTime.Now.ToLongTimeString());
			// The declaration is appended before root, so it becomes the first node of the
			// document.
			doc.AppendChild(doc.CreateXmlDeclaration("1.0", "utf-8", null));
			foreach(Library library in libraries)
			{
				// ImportNode with deep=true copies each library's subtree into doc before it is
				// appended.
				root.AppendChild(
					doc.ImportNode(
						library.MakeXml(),true));
			}
			doc.AppendChild(root);
			Report.Add("End of joining information about librariers.");
		} // MakeXml

		/// <summary> Save XML document with data to a file. </summary>
		void SaveXml()
		{
			Report.Add("Saving XML.");
			// The file sits next to the save directory, not inside it.
			doc.Save(Path.Combine(this.GetSaveDir,
				".."+Path.DirectorySeparatorChar+"index.xml"));
		} // SaveXML

		/// <summary> Transform XML with XSLT. </summary>
		/// <param name="source"> Source XML. </param>
		/// <param name="target"> Target XML. </param>
		/// <param name="xslResource"> File to XSL transformation. </param>
		/// <param name="xsltArgs"> Optional arguments. </param>
		void TransformXmlByXsl(XmlDataDocument source, XmlTextWriter target, string xslResource, XsltArgumentList xsltArgs)
		{
			XslCompiledTransform xslt = new XslCompiledTransform(true);
			// Stylesheets are read through the resolver with "res:" URIs. Passing the same
			// resolver to Load lets includes and imports inside them resolve the same way.
			XmlResourceResolver resolver = new XmlResourceResolver("Jaldefen.Fennonia.MMDocCore");

			XmlReader reader = (XmlReader)resolver.GetEntity(new Uri("res:"+xslResource), null, typeof(System.Xml.XmlReader));
			try
			{
				xslt.Load(reader, XsltSettings.Default, resolver);
				xslt.Transform(source, xsltArgs, target);
				// The writer is closed here, so each call consumes the writer passed in.
				target.Close();
			} 
			catch(XsltException e)
			{
				throw new FennoniaException(this, "An error occurs while processing an Extensible Stylesheet Language (XSL) transform in resource file "+xslResource+": "+e.Message);
			}
			catch(XPathException e)
			{
				throw new FennoniaException(this, "Wrong parameters or XPath expresion in Xslt file "+xslResource+": "+e.Message);
			}
			catch(XmlException e)
			{
				throw new FennoniaException(this, e.Message);
			}
			catch(IOException e)
			{
				throw new FennoniaException(this, "Probably could not save target file: "+e.Message);
			}
			catch(Exception)
			{
				throw new FennoniaException(this, "Unexpected error while converting Xml.");
			}
		} // TransformXmlByXsl

		/// <summary> Prepare all the library html documentation. </summary>
		void Xml2Html()
		{
			Report.Add("Start of HTML files generating.");
			// create main label
			Xml2IndexHtml();

			// generate library for every specified library
			foreach(Library lib in libraries)
			{
				Xml2ModulesHtml(lib);
				Xml2StructuresHtml(lib);
			}
			Report.Add("End of generating.");
		} // Xml2Html 

		/// <summary>
		/// Modules and structures of one library are transformed on two threads reading the shared
		/// doc. Both threads are joined before the next library starts.
		/// </summary>
		void Xml2Html_Thread()
		{
			Report.Add("Start of HTML files generating.");
			// create main label
			Xml2IndexHtml();

			// generate library for every specified library
			foreach(Library lib in libraries)
			{

				GenerateThread threadMod = new GenerateThread(lib,Xml2ModulesHtml);
				GenerateThread threadStruct = new GenerateThread(lib,Xml2StructuresHtml);
				System.Threading.Thread t1 = new System.Threading.Thread(threadStruct.Run);
				System.Threading.Thread t2 = new System.Threading.Thread(threadMod.Run);
				t1.Start();
				t2.Start();
				t1.Join();
				t2.Join();
			}
			Report.Add("End of generating.");
		} // Xml2Html 

		/// <summary> Generate library label. </summary>
		void Xml2IndexHtml()
		{
			// generate for all
			XsltArgumentList xsltArgs;
			string docFilename = string.Empty;
			foreach(Library lib in libraries)
			{
				xsltArgs = new XsltArgumentList();
				xsltArgs.AddParam("libraryname", "", lib.GetLibraryName);		
				xsltArgs.AddParam("title", "", options.Title);
				docFilename = Path.Combine(this.GetSaveDir,
					"index-"+lib.GetLibraryName+".html");
				Report.Add("index-"+lib.GetLibraryName+".html", Report.INDENT);
				TransformXmlByXsl(doc, XmlTextWriter(docFilename, true), 
					"index-library.xslt", xsltArgs);
			}
			// if only one library, index.html will appear after the library is completed
			Report.Add("index.html", Report.INDENT);
			// With one library, index.html is an overwriting copy of that library's index page.
			// docFilename holds the last file written in the loop above.
			if(libraries.Length==1)
			{
				File.Copy(docFilename, 
					Path.Combine(this.GetSaveDir, 
					"index.html"), true);
				return;
			}

			// but for more that one library
			TransformXmlByXsl(doc, XmlTextWriter(this.GetSaveDir+"index.html", true), 
				"index.xslt", null);
		} // Xml2IndexHtml 

		/// <summary> Prepare modules html. </summary>
		/// <param name="lib"> Library . </param>
		void Xml2ModulesHtml(Library lib)
		{
			ArrayList modTypes = lib.GetModuleTypes;
			XsltArgumentList xsltArgs;
			foreach(Type t in modTypes)
			{
				xsltArgs = new XsltArgumentList();
				xsltArgs.AddParam("ns", "", t.Namespace);		
				xsltArgs.AddParam("modulename", "", t.Name);		
				xsltArgs.AddParam("libraryname", "", lib.GetLibraryName);		
				xsltArgs.AddParam("title", "", options.Title);
				// classes without constructors and default types are converted into structures
				Report.Add(t.FullName+".html", Report.INDENT);
				// Each module type yields three pages from the same doc: name.html,
				// name-dialog.html and name-members.html.
				TransformXmlByXsl(doc, 
					XmlTextWriter(this.GetSaveDir+t.FullName+".html", true), 
					"module.xslt", xsltArgs);
				Report.Add(t.FullName+"-dialog.html", Report.INDENT);
				TransformXmlByXsl(doc, 
					XmlTextWriter(this.GetSaveDir+t.FullName+"-dialog.html", true), 
					"module-dialog.xslt", xsltArgs);
				Report.Add(t.FullName+"-members.html", Report.INDENT);
				TransformXmlByXsl(doc, 
					XmlTextWriter(this.GetSaveDir+t.FullName+"-members.html", true), 
					"module-members.xslt", xsltArgs);
			}
		} // Xml2ModulesHtml 

		/// <summary> Prepare data objects html. </summary>
		/// <param name="lib"> Library . </param>
		void Xml2StructuresHtml(Library lib)
		{
			ArrayList dataObjects = lib.GetXmlDataObject;
			XsltArgumentList xsltArgs;
			Type t;
			foreach(XmlDataObject dataObject in dataObjects)
			{
				t = dataObject.Type;
				xsltArgs = new XsltArgumentList();
				xsltArgs.AddParam("ns", "", t.Namespace);		
				xsltArgs.AddParam("dataobjectname", "", t.Name);		
				xsltArgs.AddParam("libraryname", "", lib.GetLibraryName);		
				xsltArgs.AddParam("librarynodename", "", lib.GetLibraryName);		
				xsltArgs.AddParam("title", "", options.Title);
				// classes without constructors and default types are converted into structures
				Report.Add(t.FullName+".html", Report.INDENT);
				// Each data object yields two pages: name.html and name-members.html.
				TransformXmlByXsl(doc, XmlTextWriter(this.GetSaveDir+t.FullName+".html", true), 
					"dataobject.xslt", xsltArgs);
				Report.Add(t.FullName+"-members.html", Report.INDENT);
				TransformXmlByXsl(doc, XmlTextWriter(this.GetSaveDir+t.FullName+"-members.html", true), 
					"dataobject-members.xslt", xsltArgs);
			}
		} // Xml2StructuresHtml 

		/// <summary> Prepare HTML Help files for converting. </summary>
		void Xml2HtmlHelpFiles()
		{
			// The help project files are produced in addition to the full HTML page set.
			Xml2Html();
			// prepare parametrs
			XsltArgumentList xsltArgs = new XsltArgumentList();
			// outfile is passed only to the project (hhp) stylesheet. The toc and index
			// stylesheets get no parameters and are written unindented.
			xsltArgs.AddParam("outfile", "", options.OutputName);
			// prepare all files
			Report.Add("Start of Html Help Compiler files generating.");
		
			// create hhc file
			TransformXmlByXsl(doc, XmlTextWriter(this.GetSaveDir+"toc.hhc", false), 
				"chmHHC.xslt",null);

			// create hhp file
			TransformXmlByXsl(doc, XmlTextWriter(this.GetSaveDir+"project.hhp",true), 
				"chmHHP.xslt",xsltArgs);

			// create hhk fle
			TransformXmlByXsl(doc, XmlTextWriter(this.GetSaveDir+"index.hhk", false), 
				"chmHHK.xslt",null);
			Report.Add("End of generating.");
		} // Xml2HtmlHelpFiles 

		/// <summary> Convert documentation into a chm file. </summary>
		void Xml2Chm()
		{
			this.Xml2HtmlHelpFiles();

			// compile files
			Report.Add("Start of CHM Help compiling.");
			try
			{
				// Compilation runs inside try, so the finally removes the save directory whether
				// compiling succeeds or throws.
				new ChmCompiler( Path.Combine(options.DestinationFolder, options.OutputName), 
					Path.Combine(this.GetSaveDir,"project.hhp"));
			}
			finally
			{
				// delete directory with documentation
				try
				{
					Directory.Delete(this.GetSaveDir, true);
				}
				catch(Exception e)
				{
					// An exception thrown here replaces any compilation exception already in
					// flight.
					throw new FennoniaException(this, e.Message+". "+(e.InnerException != null ? e.InnerException.Message : string.Empty));
				}
			}
			Report.Add("End of compiling.");
		} // Xml2Chm

		/// <summary> Create one big html document. </summary>
		void Xml2LinearHtml()
		{
			string filename=string.Empty;
			filename = Path.Combine(this.GetSaveDir, "linear-"+options.OutputName+".html");
			Report.Add(filename, Report.INDENT);
			XsltArgumentList xsltArgs = new XsltArgumentList();
			xsltArgs.AddParam("title", "", options.Title);
			TransformXmlByXsl(doc, XmlTextWriter(filename, true), 
				"linearHTML.xslt", xsltArgs);
		} // Xml2LinearHtml 

		/// <summary> Create one big mhtml document. </summary>
		void Xml2Mhtml()
		{
			XsltArgumentList xsltArgs;
			string docFilename = string.Empty;
			string dir=string.Empty;
			#region genenerate html and move into directory
			// create html
			Report.Add("Start of MHTML file generating.");
			this.ChangePaths2Uri();
			docFilename = Path.Combine(this.GetSaveDir, "linear-"+options.OutputName+".html");
			xsltArgs = new XsltArgumentList();
			// ChangePaths2Uri runs first so that img src values in doc are URIs CDO can load.
			// "file:" is also handed to the stylesheet as a prefix.
			xsltArgs.AddParam("prefix", "", "file:");
			xsltArgs.AddParam("title", "", options.Title);
			Report.Add(docFilename, Report.INDENT);
			TransformXmlByXsl(doc, XmlTextWriter(docFilename, true), 
				"linearHTML.xslt", xsltArgs);
			// move current directory into save directory to convert html 
			//	containing linear-filename.html into mht
			dir = Directory.GetCurrentDirectory();
			// The current directory is changed because MakeMht saves the .mht under a bare file
			// name. It is restored after MakeMht returns.
			Directory.SetCurrentDirectory(this.GetSaveDir);
			#endregion
			this.MakeMht(docFilename);
			Directory.SetCurrentDirectory(dir);
			Report.Add("End of generating.");
		} // Xml2Mhtml 

		void Xml2Doc()
		{
			string docFilename = string.Empty;
			docFilename = Path.Combine(this.GetSaveDir, "linear-"+options.OutputName+".html");
			Report.Add("Start of DOC file generating.");

			// change all links into local links, svg graphs into bitmaps
			Report.Add(docFilename, Report.INDENT);
			XsltArgumentList xsltArgs= new XsltArgumentList();
			xsltArgs.AddParam("title", "", options.Title);
			TransformXmlByXsl(doc, XmlTextWriter(docFilename, true), 
				"linearHTML-doc.xslt", xsltArgs);

			// An absolute path goes to the converter. The target takes the same name with the .doc
			// extension, e.g. linear-X.html becomes linear-X.doc.
			docFilename = Path.GetFullPath(docFilename);

			// convert into doc
			try
			{
				// The wrapper assembly is loaded only when doc or rtf output is requested. A
				// relative LoadFrom path resolves against the current directory.
				Type officeAppsType = this.GetType("Jaldefen.Fennonia.OfficeWrapper.dll", "Jaldefen.Fennonia.OfficeWrapper.WordConverter");
				object wordObj = Activator.CreateInstance(officeAppsType);
				// Convert is bound late with (source, target, format). Its own failures arrive
				// wrapped in TargetInvocationException, which is why the catch adds the inner
				// message.
				officeAppsType.InvokeMember("Convert", BindingFlags.InvokeMethod, null, wordObj, new object[]{docFilename, Path.ChangeExtension(docFilename, "doc"), "doc"});
			}
			catch(FileNotFoundException)
			{
				// A missing wrapper shows up as FileNotFoundException from LoadFrom, caught before
				// the general case.
				throw new Exception("Cannot convert into DOC format. Probably Jaldefen.Fennonia.OfficeWrapper.dll missing in program directory.");
			}
			catch(Exception e)
			{
				throw new Exception("Cannot convert into DOC format: "+e.Message+". "+(e.InnerException != null ? e.InnerException.Message : string.Empty));
			}
			Report.Add("End of generating.");
		} // Xml2Doc

		void Xml2Rtf()
		{
			string docFilename = string.Empty;
			docFilename = Path.Combine(this.GetSaveDir, "linear-"+options.OutputName+".html");
			Report.Add("Start of RTF file generating.");

			// change all links into local links, svg graphs into bitmaps
			Report.Add(docFilename, Report.INDENT);
			XsltArgumentList xsltArgs= new XsltArgumentList();
			xsltArgs.AddParam("title", "", options.Title);
			// This uses the same stylesheet as the DOC output. Only the extension and the format
			// argument differ.
			TransformXmlByXsl(doc, XmlTextWriter(docFilename, true), 
				"linearHTML-doc.xslt", xsltArgs);

			// convert into rtf
			try
			{
				Type officeAppsType = this.GetType("Jaldefen.Fennonia.OfficeWrapper.dll", "Jaldefen.Fennonia.OfficeWrapper.WordConverter");
				object wordObj = Activator.CreateInstance(officeAppsType);
				officeAppsType.InvokeMember("Convert", BindingFlags.InvokeMethod, null, wordObj, new object[]{docFilename, Path.ChangeExtension(docFilename, "rtf"), "rtf"});
			}
			catch(FileNotFoundException)
			{
				throw new Exception("Cannot convert into DOC format. Probably Jaldefen.Fennonia.OfficeWrapper.dll missing in program directory.");
			}
			catch(Exception e)
			{
				throw new Exception("Cannot convert into DOC format: "+e.Message+". "+(e.InnerException != null ? e.InnerException.Message : string.Empty));
			}
			Report.Add("End of generating.");
		} // Xml2Rtf
		/// <summary>
		/// Returns null when no type matches. Activator.CreateInstance then throws, and the
		/// callers' general catch reports it.
		/// </summary>
		Type GetType(string assemblyName, string typeFullname)
		{
			Assembly asm = Assembly.LoadFrom(assemblyName);
			Type [] types = asm.GetTypes();
			foreach(Type t in types)
			{
				if(t.FullName.Equals(typeFullname))
				return t;
			}
			return null;
		}

		/// <summary> Convert all paths into local URI (neccesary for mht generating). </summary>
		void ChangePaths2Uri()
		{
			// find all references 
			//	specified in img tags and convert all file links into full link
			// in order to be possible generating Mht
			XmlNodeList all_images = doc.SelectNodes("root//img");
			string src;
			foreach(XmlElement img in all_images)
			{
				src = img.GetAttribute("src").Trim();
				try
				{
					if(src!=null)
					{
						// Only text that parses as an absolute URI is kept. A relative path throws
						// and gets "file:" prepended, e.g. "img/a.png" becomes "file:img/a.png".
						new Uri(src); 
					}
				}
				catch(Exception)
				{
					img.SetAttribute("src", @"file:"+src);
				}
			} // foreach
		
		} // ChangePaths2Uri

		/// <summary> Find all reference to images in XML. </summary>
		/// <returns> The key of each entry is an image name. </returns>
		Hashtable FindAllImages()
		{
			string filename;
			Hashtable htab = new Hashtable();
			// find all references specified in img tags
			XmlNodeList all_images = doc.SelectNodes("root//img");
			foreach(XmlElement img in all_images)
			{
				filename = img.GetAttribute("src").Trim();
				// Duplicate src values are kept once. The values stay null because CopyFiles uses
				// only the keys.
				if(!htab.ContainsKey(filename))
				{
					htab.Add(filename, null);
				}
			} // foreach
			return htab;
		} // FindAllImages

		#endregion

		// other methods
		#region utilities
		/// <summary> Create a directory (DestinationFolder\OutputName\) in which output files are placed. </summary>
		void CreateSaveDir()
		{
			try
			{
				// Only IOException is translated. Other failures, such as
				// UnauthorizedAccessException, propagate unchanged.
				if(!Directory.Exists(this.GetSaveDir))
				{
					Directory.CreateDirectory(this.GetSaveDir);
				}
			}
			catch(IOException)
			{
				throw new FennoniaException(this, "Could not create directory "+this.GetSaveDir);
			}
		} // CreateSaveDir

		/// <summary> Create local MHTML file from local (file:///) html using CDO. </summary>
		/// <param name="filename"> Full name of source HTML document. </param>
		void MakeMht(string filename)
		{
			// prepare CDO and ADODB stream
			try 
			{
				CDO.MessageClass msgClass = new CDO.MessageClass();
				ADODB.Stream stream = null;
				msgClass.MimeFormatted = false;
				// CDO fetches the page and the resources it references into one MIME body.
				msgClass.CreateMHTMLBody(@"file:"+filename,
					CdoMHTMLFlags.cdoSuppressNone,"","");
				stream = msgClass.GetStream();
				// Only the file name is kept, so the .mht lands in the current directory, which
				// Xml2Mhtml sets to the save directory.
				filename = Path.GetFileName(Path.ChangeExtension(filename, "mht"));
				Report.Add(filename, Report.INDENT);
				stream.SaveToFile(filename, SaveOptionsEnum.adSaveCreateOverWrite);
				stream.Close();
				stream=null;
				msgClass=null;
			} 
			catch(Exception e)
			{
				throw new FennoniaException(this, "MHT: "+e.Message+". "+(e.InnerException != null ? e.InnerException.Message : string.Empty) );
			}
		} // MakeMht

		/// <summary> Create writer. </summary>
		/// <param name="filename"> Name of the file. </param>
		/// <param name="indented"> Indented or not. </param>
		/// <returns> Writer. </returns>
		static XmlTextWriter XmlTextWriter(string filename, bool indented)
		{
			// Encoding.Default is the system ANSI code page on .NET Framework, so the output bytes
			// depend on machine settings.
			XmlTextWriter writer = new XmlTextWriter(filename, Encoding.Default);
			if(indented)
			{
				writer.Formatting = Formatting.Indented;
			}
			else
			{
				writer.Formatting = Formatting.None;
			}
			return writer;
		} // CreateXmlTextWriter;

		/// <summary> Get stream specified from current assemblies resources. </summary>
		/// <param name="resource">Resource name.</param>
		/// <returns>Requested stream.</returns>
		static System.IO.Stream GetStreamFromResource(string resource)
		{
			// The calling assembly is this one, because the only caller is in this class. Calling
			// it from another assembly would search that assembly's resources instead.
			System.Reflection.Assembly ass = System.Reflection.Assembly.GetCallingAssembly();
			System.IO.Stream stream;
			if((stream = ass.GetManifestResourceStream(resource)) == null)
			{
				throw new FennoniaException( typeof(LibrariesDoc), "Can't get stream of resource "+resource);
			}
			return stream;
		} // GetResourceAsStream

		/// <summary> Write resource in current assemblies into file. </summary>
		/// <param name="resource"> Resource name. </param>
		/// <param name="filename"> Filename. </param>
		static void WriteResourceIntoFile(string resource, string filename)
		{
			// OpenOrCreate writes from the start of an existing file without truncating it.
			System.IO.Stream outfile = System.IO.File.Open(filename, System.IO.FileMode.OpenOrCreate);
			System.IO.Stream infile = GetStreamFromResource(resource);

			// Copies in 512-byte chunks. The last Read may return fewer bytes, so only actRead
			// bytes are written.
			int BUFSIZE = 512;
			byte[] buffer = new byte[BUFSIZE];
			try
			{
				int actRead;
				while((actRead = infile.Read(buffer,0,BUFSIZE))>0)
				{
					outfile.Write(buffer, 0, actRead);
				}
			}
			catch(Exception e)
			{
				throw new FennoniaException(typeof(LibrariesDoc), e.Message);
			}
			finally
			{
				outfile.Close();
				infile.Close();
			}
		} // WriteResourceIntoFile

		/// <summary> XCopy of whole directory (aka. MoveDirectoryTo). </summary>
		/// <param name="source"> Source. </param>
		/// <param name="target"> Target. </param>
		static void XCopy(string source, string target)
		{
			try
			{
				// copy each file in directory
				Directory.CreateDirectory(target);
				DirectoryInfo sourceDir = new DirectoryInfo(source);

				FileInfo[] files = sourceDir.GetFiles();
				DirectoryInfo[] subDirs = sourceDir.GetDirectories();

				foreach(FileInfo file in files)
				{
					// Existing files are overwritten, then each subdirectory is copied
					// recursively.
					file.CopyTo(target+Path.DirectorySeparatorChar+file.Name, true);
				}
				// copy subdirectories
				foreach(DirectoryInfo dir in subDirs)
				{
					XCopy(dir.FullName, target+Path.DirectorySeparatorChar+dir.Name);
				}
			}
			catch(ArgumentException e)
			{
				throw new FennoniaException(typeof(LibrariesDoc), 
					"Path probably contains one or more invalid characters:"+e.Message);
			}
			catch(IOException e)
			{
				throw new FennoniaException(typeof(LibrariesDoc), e.Message);
			}
			catch(Exception e) 
			{
				throw new FennoniaException(typeof(LibrariesDoc), "Unexpected fault: "+e.Message+"\n"+e.StackTrace);
			}
		} // XCopy

		/// <summary> Copy and create directories. </summary>
		/// <param name="source"> Source file. </param>
		/// <param name="target"> Target file. </param>
		static void Copy(string source,string target)
		{
			// copy each file in directory
			try
			{
				Directory.CreateDirectory(target);
				FileInfo filein = new FileInfo(source);
				filein.MoveTo(target);
			}
			catch(ArgumentException e)
			{
				throw new FennoniaException(typeof(LibrariesDoc), 
					"Path probably contains one or more invalid characters:"+e.Message);
			}
			catch(IOException e)
			{
				throw new FennoniaException(typeof(LibrariesDoc), e.Message);
			}
			catch(Exception e) 
			{
				throw new FennoniaException(typeof(LibrariesDoc), "Unexpected fault: "+e.Message+"\n"+e.StackTrace);
			}		
		} // Copy

		/// <summary> Copy files (retains directory tree). </summary>
		/// <param name="source"> Source directory name. </param>
		/// <param name="target"> Target directory name. </param>
		/// <param name="files"> Relative names of files; just keys in hashtable are used. </param>
		static void CopyFiles(string source, string target, Hashtable files)
		{
			string src, dst, fil, dir;
			foreach(DictionaryEntry entry in files)
			{
				try 
				{
					// Keys are relative src paths, and matching subdirectories are created under
					// target, e.g. "img/a.png" goes to target/img/a.png.
					fil = entry.Key.ToString();
					src = Path.Combine(source, fil);
					dst = Path.Combine(target, fil);
					dir = Path.GetDirectoryName(dst);
					if(!Directory.Exists(dir))
					{
						Directory.CreateDirectory(dir);
					}
					if(!File.Exists(src))
					{
						throw new FennoniaException(typeof(LibrariesDoc), src+" doesn't exists.");
					}
					if(File.Exists(dst))
					{
						File.Delete(dst); // prepare file for replacing
					}
					File.Copy(src,dst);
				}
				catch(Exception e)
				{
					new FennoniaException(typeof(LibrariesDoc), e.Message); 
				}
			}
		} // CopyFiles
		
		/// <summary> Split path. </summary>
		/// <param name="fullname">Full name of the file (directory and libname).</param>
		/// <param name="libdir">Directory.</param>
		/// <param name="libname">Library name.</param>
		static void SplitPath(string fullname, out string libdir,  out string libname)
		{
			// library directory and name
			libdir = Path.GetDirectoryName(fullname);
			// A bare file name has an empty directory part, so the current directory is used.
			if(libdir.Equals(""))
			{
				libdir = Directory.GetCurrentDirectory();
			}
			else
			{
				libdir = Path.GetFullPath(libdir); // actual library directory can contain relative path
			}
			// ".dll" is appended when missing so that GetFileNameWithoutExtension removes the
			// right part. For example, "My.Lib" becomes "My.Lib.dll" and then "My.Lib".
			if(!fullname.EndsWith("dll")) {fullname += ".dll";}
			libname = Path.GetFileNameWithoutExtension(fullname);
		} // splitPath

		/// <summary> Merge hashtables. </summary>
		/// <param name="h1"> First. </param>
		/// <param name="h2"> Second. </param>
		/// <returns> New hashtable. </returns>
		static Hashtable MergeHashtables(Hashtable h1, Hashtable h2)
		{
			// Entries of h1 win on duplicate keys. Neither input table is modified.
			Hashtable clone = (Hashtable)h1.Clone();
			foreach(DictionaryEntry entry in h2)
			{
				if(!h1.ContainsKey(entry.Key))
				{
					clone.Add(entry.Key, entry.Value);
				}
			}
			return clone;
		} 
		#endregion
		
		/// <summary> Get a path in which the actual documentation will be placed. </summary>
		public string GetSaveDir 
			{ 
			get 
			{ 
				// The path ends with a separator, so callers append file names by plain
				// concatenation. For example, "C:\out" and "doc" give "C:\out\doc\".
				return Path.Combine(options.DestinationFolder, options.OutputName+Path.DirectorySeparatorChar);
			}
		} 

		/// <summary> Get converted datatypes. </summary>
		/// <remarks> Key is a name of the specific type. </remarks>
		public Hashtable CrossDataObjects { get { return crossDataObjects; } }

		internal Options Options {get {return options;}}
	} // LibrariesDoc
	#region delegate and class for 'thread'
	/// <summary>
	/// GenerateThread binds one library to one generation method so the pair can run as a thread
	/// start routine.
	/// </summary>
	delegate void OneLibraryPara(Library lib);
	class GenerateThread
    {
        private Library lib;
        private OneLibraryPara method;
        internal GenerateThread(Library lib, OneLibraryPara method)
        {
            this.lib = lib;
            this.method = method;
        }
 
        internal void Run()
        {
            method(lib);
        }
    } 
	#endregion //thread
}
