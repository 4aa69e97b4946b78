namespace Jaldefen.Fennonia.MMDocCore;

using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using Jaldefen.Fennonia.Core;

/// <summary>
/// This class represents one fennonia library for XML transformation.
/// </summary>
public class Library {

    /* *******************************************************
	 *  ATTRIBUTES
	 */

    private XmlDocument source;
    private XmlElement chief;

    private ArrayList moduleTypes = new();

    private ArrayList xmlDataObject = new();

    private string libname; //library name without extension

    private string libdir; //library directory

    private LibrariesDoc lDoc;


    /* *******************************************************
	 *  CONSTRUCTORS
	 */

    /// <summary>
    /// Default constructor creates new Library class.
    /// </summary>
    /// <param name="libname">Library name without extension.</param>
    /// <param name="libdir">Library directory.</param>
    /// <param name="lDoc">Documentation of all libraries this library belongs to.</param>
    public Library(string libname, string libdir, LibrariesDoc lDoc) {

        this.libname = libname;
        this.libdir = libdir;
        this.lDoc = lDoc;
        try {
            source = new XmlDataDocument();
            source.Load(GetXmlFullName);
        } catch (Exception e) {
            throw new FennoniaException(this, e.Message);
        }

        XmlDataDocument doc = new();
        // The output lives in its own document, not in source, so the comment file is only read
        // and never changed.
        chief = doc.CreateElement("library");
        chief.SetAttribute("name", this.libname);
        CheckFiles();
        Report.Add("Start of loading " + libname + " types.");
        // Types are collected once in the constructor, so MakeXml only converts what was found
        // here.
        LoadTypesFromLibrary();
        Report.Add("End of loading " + libname + " types.");
    }


    /* *******************************************************
	 *  METHODS
	 */

    /// <summary>
    /// Checks existence of all input files.
    /// </summary>
    void CheckFiles() {

        try {
            _ = Assembly.LoadFrom(GetLibraryFullName);
            if (!File.Exists(GetXmlFullName)) {
                throw new FennoniaException(this, "Cannot locate input xml file " + GetXmlFullName);
            }
        } catch (Exception e) {
            throw new FennoniaException(this, e.Message);
        }
    }


    /// <summary>
    /// Load all assembly type informaations from library (dll file).
    /// </summary>
    void LoadTypesFromLibrary() {

        try {
            System.Reflection.Module[] moduleArray = Assembly.LoadFrom(GetLibraryFullName).GetModules();
            foreach (System.Reflection.Module module in moduleArray) {
                try {
                    Type[] types = module.GetTypes();
                    // Both checks run for every type, so one type can be listed as a module and as
                    // a data object.
                    foreach (Type type in types) {
                        AddModuleType(type);
                        AddDataObjectType(type);
                    }
                } catch (ReflectionTypeLoadException e) {
                    throw new FennoniaException(this, e.Message);
                }
            }
        } catch (BadImageFormatException) {
            throw new FennoniaException(this, GetLibraryFullName + " hasn't right format.");
        } catch (IOException) {
            _ = new FennoniaException(this, "Cannot read file " + GetLibraryFullName);
        }
    }


    /// <summary>
    /// Add type to collection of module types.
    /// </summary>
    /// <param name="modType">Type to be added to module types.</param>
    void AddModuleType(Type modType) {
        // IsSubclassOf leaves out Module itself, so only derived classes count as modules.
        if (modType.IsSubclassOf(typeof(Jaldefen.Fennonia.Core.Module))) {
            _ = moduleTypes.Add(modType);
        }
    }


    /// <summary>
    /// Adds type to collection of data types.
    /// </summary>
    /// <param name="modType">Type to be added to data types.</param>
    void AddDataObjectType(Type modType) {
        if (typeof(IDataObject).IsAssignableFrom(modType)) {
            // Any ArgumentException here is ignored. If the XmlDataObject constructor throws, the
            // type is skipped. If the Add on CrossDataObjects throws, the rest of that base chain
            // is not recorded.
            try {
                _ = xmlDataObject.Add(new XmlDataObject(modType, lDoc.Options));
                // Walks the whole base-type chain up to object. Every ancestor declared in a
                // different assembly is recorded in the shared CrossDataObjects, so MakeXml can
                // resolve inherited data types from other libraries.
                for (Type type = modType.BaseType; type is not null; type = type.BaseType) {
                    if (!modType.Assembly.FullName.Equals(type.Assembly.FullName)) {
                        lDoc.CrossDataObjects.Add(type.FullName, type);
                    }
                }

            } catch (ArgumentException) { }
        }
    }


    /// <summary>
    /// Appends documentation information about given library to XmlElement.
    /// </summary>
    /// <returns>Returns XmlElement containing documentation information.</returns>
    public XmlElement MakeXml() {
        Report.Add("Start of converting " + libname + " types into XML.");
        // This call order fixes the child order of the library element: libatt elements, then
        // modules, then structures.
        AppendAttributes();
        AppendModules();
        AppendDataObjects();
        Report.Add("End converting " + libname + " types.");
        return chief;
    }

    /// <summary>
    /// Appends attributes of documenting library.
    /// </summary>
    void AppendAttributes() {
        XmlDocument xml = chief.OwnerDocument;
        XmlElement el;
        SortedList sl = GetAllAttributes(GetLibraryFullName);
        foreach (DictionaryEntry entry in sl) {
            // Attributes with an empty value produce no libatt element.
            if (!entry.Value.ToString().Equals("")) {
                el = xml.CreateElement("libatt");
                // Strips the ordering digit, so "1Title" becomes "Title" and "6Runtime version"
                // becomes "Runtime version".
                el.SetAttribute("name", entry.Key.ToString().Substring(1));
                el.InnerText = entry.Value.ToString();
                chief.AppendChild(el);
            }
        }
    }


    /// <summary>
    /// Gets collection of all available library attributes.
    /// </summary>
    /// <param name="assembly">Diractory and file name of the checked assembly.</param>
    /// <returns>Collection of all available library attributes.</returns>
    static SortedList GetAllAttributes(string assembly) {
        SortedList retSL = new();
        retSL.Add("1Title", GetAssemblyInfo.GetTitle(assembly));
        retSL.Add("2Description", GetAssemblyInfo.GetDescription(assembly));
        retSL.Add("3Company", GetAssemblyInfo.GetCompany(assembly));
        retSL.Add("4Copyright", GetAssemblyInfo.GetCopyright(assembly));
        retSL.Add("5Version", GetAssemblyInfo.GetVersion(assembly));
        retSL.Add("6Runtime version", GetAssemblyInfo.GetRuntimeVersion(assembly));
        return retSL;
    }


    /// <summary>
    /// Append XML documented module (logical part) to main document (physical part).
    /// </summary>
    void AppendModules() {
        XmlElement modules;
        XmlModule xm;
        XmlDocument xml = chief.OwnerDocument;
        modules = xml.CreateElement("modules");
        foreach (Type type in moduleTypes) {
            xm = new XmlModule(type, lDoc.Options);
            xm.AppendComments(source);
            xm.SaveModuleIcon(lDoc.GetSaveDir);
            // ImportNode is required because each XmlModule builds its XML in another document.
            _ = modules.AppendChild(xml.ImportNode(xm.Xml, true));
        }
        chief.AppendChild(modules);
    }


    /// <summary>
    /// Append XML documented data type (logical part) to main document (physical part).
    /// </summary>
    void AppendDataObjects() {
        XmlElement structures, docXml;
        XmlDocument xml = chief.OwnerDocument;
        structures = xml.CreateElement("structures");
        foreach (XmlDataObject xdo in xmlDataObject) {
            docXml = xdo.MakeXml(lDoc.CrossDataObjects, source);
            // Marks data objects defined in this library. Types known only through
            // CrossDataObjects are not marked here.
            docXml.SetAttribute("extern", "no");
            _ = structures.AppendChild(xml.ImportNode(docXml, true));
        }
        chief.AppendChild(structures);
    }


    /* *******************************************************
	 *  PROPERTIES
	 */

    /// <summary>
    /// Gets XML representation of documenting library.
    /// </summary>
    public XmlElement Xml => chief;

    /// <summary>
    /// For example, libdir "C:\libs" and libname "Foo" give "C:\libs\Foo.dll".
    /// </summary>
    string GetLibraryFullName => Path.Combine(libdir, libname) + ".dll";


    /// <summary>
    /// Gets name of documenting library (without extension).
    /// </summary>
    public string GetLibraryName => libname;


    /// <summary>
    /// Gets collection of documenting library module types.
    /// </summary>
    public ArrayList GetModuleTypes => moduleTypes;


    /// <summary>
    /// Gets collection of documenting library data types.
    /// </summary>
    public ArrayList GetXmlDataObject => xmlDataObject;


    /// <summary>
    /// Gets full name of documenting library's XML comments file.
    /// </summary>
    public string GetXmlFullName => Path.Combine(libdir, libname) + ".xml";
}
