namespace Jaldefen.Fennonia.MMDocCore;

using System;
using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using Jaldefen.Fennonia.Core;

/// <summary>
/// Abstract class for XML transformations of Fennonia core types.
// Base clase for documentation XML nodes creating.
/// </summary>
public abstract class XmlBaseEntity {

    /* *******************************************************
	 *  ATTRIBUTES
	 */

    /// <summary>
    /// Documenting type.
    /// </summary>
    protected Type type;

    /// <summary>
    /// Main element that will be appended in modules XML.
    /// </summary>
    protected XmlElement chief;

    /// <summary>
    /// Documentation options (show protected elements and show warnings).
    /// </summary>
    protected Options options;

    /* *******************************************************
	 *  CONSTRUCTORS
	 */

    /// <summary>
    /// Default constructor for XmlBaseEntity class.
    /// </summary>
    /// <param name="type">Documenting type.</param>
    /// <param name="options">Documentation options (show protected elements and show warnings) .</param>
    public XmlBaseEntity(Type type, Options options) {
        this.type = type;
        this.options = options;
    }

    /* *******************************************************
	 *  METHODS
	 */

    /// <summary>
    /// This method appends type attributes to the '<paramref name="chief"/>' XML element.
    /// </summary>
    protected virtual void AppendAttributes() { }

    /// <summary>
    /// This method appends type comments to the '<paramref name="chief"/>' XML element.
    /// </summary>
    /// <param name="xml">Source XML file containing all comments.</param>
    public virtual void AppendComments(XmlDocument xml) {
        // chief must be created by the derived class before any Append method runs. This base
        // class never assigns it.
        XmlDocument chiefDoc = chief.OwnerDocument;
        XmlNode summary = DescriptionComment(xml);
        if (summary != null) {
            // ImportNode makes a deep copy because the summary belongs to the source comments
            // document and cannot be appended to chief's document directly.
            chief.AppendChild(chiefDoc.ImportNode(summary, true));
        } else {
            Report.AddIf(options.ShowWarnings, "WARNING: Missing class commnent " + type.FullName + ".", Report.INDENT);
        }
    }


    /// <summary>
    /// Returns XML node containing type comments.
    /// </summary>
    /// <param name="doc">Source XML file containing all comments.</param>
    /// <returns>XML node containing type comments from source file.</returns>
    protected XmlNode DescriptionComment(XmlDocument doc) {
        // Only IOException is wrapped. A file without a members element, or any other error,
        // surfaces unwrapped.
        try {
            XmlNode members = doc.DocumentElement.SelectSingleNode("members");
            // Type IDs in the comments file look like "T:A.B" for a type B in namespace A.
            string selectString = "T:" + type.FullName;
            foreach (XmlElement member in members.SelectNodes("member")) {
                if (member.GetAttribute("name").Equals(selectString)) {
                    // The first matching member wins. If it has no summary child, null is returned
                    // and the caller reports a missing comment.
                    return member.SelectSingleNode("summary");
                }
            }
            return null;
        } catch (IOException e) {
            throw new FennoniaException(this, e.Message);
        }

    }



    /// <summary>
    /// Returns collection of documenting type's public methods.
    /// </summary>
    /// <returns>Collection of documenting type's public methods.</returns>
    protected Hashtable GetPublicMethods() {
        Hashtable members = new Hashtable();
        // DeclaredOnly leaves out inherited members, so only members declared on this type are
        // documented.
        MethodInfo[] methods = type.GetMethods(PublicFlags);
        foreach (MethodInfo method in methods) {
            // Getters are skipped only when marked special. The other accessor and operator
            // prefixes are matched by name alone, so an ordinary method whose name starts with one
            // of them is dropped too.
            if (method.IsSpecialName && method.Name.StartsWith("get_")) {
                continue;
            }
            if (method.Name.StartsWith("set_") || method.Name.StartsWith("add_") || method.Name.StartsWith("remove_") || method.Name.StartsWith("raise_") || method.Name.StartsWith("op_")) {
                continue;
            }
            // Keys are signature strings. Hashtable.Add throws if two members render the same
            // string. Enumeration order is unspecified, so output order does not follow
            // declaration order.
            members.Add(method.ToString(), method);
        }
        return members;
    }


    /// <summary>
    /// Returns collection of documenting type's constructors.
    /// </summary>
    /// <returns>Collection of documenting type's constructors.</returns>
    protected Hashtable GetConstructors() {
        Hashtable members = new Hashtable();
        ConstructorInfo[] constructors = type.GetConstructors(PublicFlags);
        foreach (ConstructorInfo constructor in constructors) {
            members.Add(constructor.ToString(), constructor);
        }
        return members;
    }


    /// <summary>
    /// Returns collection of documenting type's protected methods.
    /// </summary>
    /// <returns>Collection of documenting type's protected methods.</returns>
    protected Hashtable GetProtectedMethods() {
        Hashtable members = new Hashtable();
        MethodInfo[] methods = type.GetMethods(ProtectedFlags);
        foreach (MethodInfo method in methods) {
            // IsFamily holds only for plain protected members. Private, internal, protected
            // internal and private protected members are all left out.
            if (method.IsFamily && !method.IsAssembly) {
                if (method.IsSpecialName && method.Name.StartsWith("get_")) {
                    continue;
                }
                if (method.Name.StartsWith("set_") || method.Name.StartsWith("add_") || method.Name.StartsWith("remove_") || method.Name.StartsWith("raise_") || method.Name.StartsWith("op_")) {
                    continue;
                }
                members.Add(method.ToString(), method);
            }
        }
        return members;
    }


    /// <summary>
    /// Returns collection of documenting type's public properties.
    /// </summary>
    /// <returns>Collection of documenting type's public properties.</returns>
    protected Hashtable GetPublicProperties() {
        Hashtable members = new Hashtable();
        PropertyInfo[] properties = type.GetProperties(PublicFlags);
        foreach (PropertyInfo property in properties) {
            members.Add(property.ToString(), property);
        }
        return members;
    }


    /// <summary>
    /// Returns collection of documenting type's protected properties.
    /// </summary>
    /// <returns>Collection of documenting type's protected properties.</returns>
    protected Hashtable GetProtectedProperties() {
        Hashtable members = new Hashtable();
        PropertyInfo[] properties = type.GetProperties(ProtectedFlags);
        foreach (PropertyInfo property in properties) {
            if (IsPropertyProtected(property)) {
                members.Add(property.ToString(), property);
            }
        }
        return members;
    }



    /// <summary>
    /// Determines whether the property of documenting type is protected.
    /// </summary>
    /// <param name="member">Analysed property.</param>
    /// <returns><code>true</code> if property is protected otherwise <code>false</code>.</returns>
    protected bool IsPropertyProtected(PropertyInfo member) {
        // Passing true includes non-public accessors. One protected accessor is enough to count
        // the property as protected.
        MemberInfo[] accessors = member.GetAccessors(true);
        foreach (MethodInfo accessor in accessors) {
            if (accessor.IsFamily && !accessor.IsAssembly) {
                return true;
            }
        }
        return false;
    }


    /// <summary>
    /// Returns collection of documenting type's public fields.
    /// </summary>
    /// <returns>Collection of documenting type's public fields.</returns>
    protected Hashtable GetPublicFields() {
        Hashtable members = new Hashtable();
        FieldInfo[] fields = type.GetFields(PublicFlags);
        foreach (FieldInfo field in fields) {
            members.Add(field.ToString(), field);
        }
        return members;
    }


    /// <summary>
    /// Returns collection of documenting type's protected fields.
    /// </summary>
    /// <returns>Collection of documenting type's protected fields.</returns>
    protected Hashtable GetProtectedFields() {
        Hashtable members = new Hashtable();
        FieldInfo[] fields = type.GetFields(ProtectedFlags);
        foreach (FieldInfo field in fields) {
            if (field.IsFamily && !field.IsAssembly) {
                members.Add(field.ToString(), field);
            }
        }
        return members;
    }


    /// <summary>
    /// Returns collection of documenting type's public events.
    /// </summary>
    /// <returns>Collection of documenting type's public events.</returns>
    protected Hashtable GetPublicEvents() {
        Hashtable members = new Hashtable();
        EventInfo[] events = type.GetEvents(PublicFlags);
        foreach (EventInfo e in events) {
            members.Add(e.ToString(), e);
        }
        return members;
    }


    /// <summary>
    /// Returns collection of documenting type's protected events.
    /// </summary>
    /// <returns>Collection of documenting type's protected events.</returns>
    protected Hashtable GetProtectedEvents() {
        Hashtable members = new Hashtable();
        EventInfo[] events = type.GetEvents(ProtectedFlags);
        // Unlike the other protected getters, no family check is made here, so every declared
        // non-public event is returned, private ones included.
        foreach (EventInfo e in events) {
            members.Add(e.ToString(), e);
        }
        return members;
    }


    /// <summary>
    /// Converts collection of documenting type's methods to XML node representation.
    /// </summary>
    /// <param name="members">Documenting type's methods.</param>
    /// <param name="comments">Collection of source XML comments.</param>
    /// <returns>XML representation of documenting type's methods.</returns>
    XmlElement Methods2Xml(Hashtable members, Hashtable comments) {
        XmlElement comment = null;
        XmlElement xmlMethod;
        CustomMethodInfo cmi;

        XmlDocument chiefDoc = chief.OwnerDocument;

        // creates methods element
        XmlElement retXml = chiefDoc.CreateElement("methods");

        // appends all method attributes
        foreach (DictionaryEntry entry in members) {
            MethodInfo method = (MethodInfo)entry.Value;
            cmi = new CustomMethodInfo(method);
            // The comments table must hold elements owned by chief's document. Each matched
            // element is reused, stripped of attributes and moved under the new list rather than
            // copied, so the table's entries are altered by this call.
            comment = (XmlElement)comments["M:" + cmi.Identifier];
            if (comment != null) {
                xmlMethod = comment;
                // Drops the source "name" attribute, so only the attributes written afterwards by
                // the info object remain.
                xmlMethod.RemoveAllAttributes();
            } else {
                xmlMethod = chiefDoc.CreateElement("member");
                Report.AddIf(options.ShowWarnings, "WARNING: Missing method commnent " + cmi.Identifier + ".", Report.INDENT);
            }
            cmi.AppendMethodBaseInfo(xmlMethod);
            retXml.AppendChild(xmlMethod);

        }
        return retXml;
    }


    /// <summary>
    /// Converts collection of documenting type's constructors to XML node representation.
    /// </summary>
    /// <param name="members">Documenting type's constructors.</param>
    /// <param name="comments">Collection of source XML comments.</param>
    /// <returns>XML representation of documenting type's constructors.</returns>
    XmlElement Constructors2Xml(Hashtable members, Hashtable comments) {
        XmlElement comment = null;
        XmlElement xmlMethod;
        CustomConstructorInfo cci;

        XmlDocument chiefDoc = chief.OwnerDocument;

        // creates constructors element
        XmlElement retXml = chiefDoc.CreateElement("constructors");

        // appends all constructor attributes
        foreach (DictionaryEntry entry in members) {
            ConstructorInfo method = (ConstructorInfo)entry.Value;
            cci = new CustomConstructorInfo(method);
            comment = (XmlElement)comments["M:" + cci.Identifier];
            if (comment != null) {
                xmlMethod = comment;
                xmlMethod.RemoveAllAttributes();
            } else {
                xmlMethod = chiefDoc.CreateElement("member");
                Report.AddIf(options.ShowWarnings, "WARNING: Missing constructor commnent " + cci.Identifier + ".", Report.INDENT);
            }
            cci.AppendMethodBaseInfo(xmlMethod);
            retXml.AppendChild(xmlMethod);
        }
        return retXml;
    }


    /// <summary>
    /// Converts collection of documenting type's properties to XML node representation.
    /// </summary>
    /// <param name="members">Documenting type's properties.</param>
    /// <param name="comments">Collection of source XML comments.</param>
    /// <returns>XML representation of documenting type's properties.</returns>
    protected XmlElement Properties2Xml(Hashtable members, Hashtable comments) {

        XmlElement retXml;
        XmlElement comment = null;
        XmlElement xmlProperty;
        CustomPropertyInfo cpi;

        XmlDocument chiefDoc = chief.OwnerDocument;

        // creates properties element
        retXml = chiefDoc.CreateElement("properties");

        // appends all property attributes
        foreach (DictionaryEntry entry in members) {
            PropertyInfo prop = (PropertyInfo)entry.Value;
            cpi = new CustomPropertyInfo(prop);
            // Properties are looked up with the "P:" prefix followed by the identifier
            // CustomPropertyInfo builds.
            comment = (XmlElement)comments["P:" + cpi.Identifier];
            if (comment != null) {
                xmlProperty = comment;
                xmlProperty.RemoveAllAttributes();
            } else {
                xmlProperty = chiefDoc.CreateElement("member");
                Report.AddIf(options.ShowWarnings, "WARNING: Missing property commnent " + cpi.Identifier + ".", Report.INDENT);
            }
            cpi.AppendPropertyInfo(xmlProperty);
            retXml.AppendChild(xmlProperty);
        }
        return retXml;
    }


    /// <summary>
    /// Converts collection of documenting type's fields to XML node representation.
    /// </summary>
    /// <param name="members">Documenting type's fields.</param>
    /// <param name="comments">Collection of source XML comments.</param>
    /// <returns>XML representation of documenting type's fields.</returns>
    protected XmlElement Fields2Xml(Hashtable members, Hashtable comments) {
        XmlElement retXml;
        XmlElement comment = null;
        XmlElement xmlField;

        XmlDocument chiefDoc = chief.OwnerDocument;

        // creates fields element
        retXml = chiefDoc.CreateElement("fields");

        // appends all field attributes
        foreach (DictionaryEntry entry in members) {
            FieldInfo fInfo = (FieldInfo)entry.Value;
            // Key example: a field count declared in type A.B gives "F:A.B.count". Type.ToString
            // supplies the dotted type name.
            comment = (XmlElement)comments["F:" + fInfo.DeclaringType + "." + fInfo.Name];
            if (comment != null) {
                xmlField = comment;
                xmlField.RemoveAllAttributes();
            } else {
                xmlField = chiefDoc.CreateElement("member");
                Report.AddIf(options.ShowWarnings, "WARNING: Missing field commnent " + fInfo.DeclaringType.FullName + ".", Report.INDENT);
            }
            // "name" holds the declaring type's full name and "shortname" holds the field name.
            xmlField.SetAttribute("name", fInfo.DeclaringType.FullName);
            xmlField.SetAttribute("shortname", fInfo.Name);
            xmlField.SetAttribute("type", fInfo.FieldType.FullName);
            // The attribute is written only for static fields; its absence means an instance
            // field.
            if (fInfo.IsStatic) {
                xmlField.SetAttribute("static", "static");
            }
            retXml.AppendChild(xmlField);
        }
        return retXml;
    }


    /// <summary>
    /// Converts collection of documenting type's events to XML node representation.
    /// </summary>
    /// <param name="members">Documenting type's events.</param>
    /// <param name="comments">Collection of source XML comments.</param>
    /// <returns>XML representation of documenting type's events.</returns>
    protected XmlElement Events2Xml(Hashtable members, Hashtable comments) {
        XmlElement retXml;
        XmlElement comment = null;
        XmlElement xmlEvent;

        XmlDocument chiefDoc = chief.OwnerDocument;

        // creates events element
        retXml = chiefDoc.CreateElement("events");

        // appends all event attributes
        foreach (DictionaryEntry entry in members) {
            EventInfo eInfo = (EventInfo)entry.Value;
            // Same key shape as fields with the "E:" prefix, for example "E:A.B.Changed".
            comment = (XmlElement)comments["E:" + eInfo.DeclaringType + "." + eInfo.Name];
            if (comment != null) {
                xmlEvent = comment;
                xmlEvent.RemoveAllAttributes();
            } else {
                xmlEvent = chiefDoc.CreateElement("member");
                Report.AddIf(options.ShowWarnings, "WARNING: Missing event commnent " + eInfo.DeclaringType.FullName + ".", Report.INDENT);
            }
            xmlEvent.SetAttribute("declaringType", eInfo.DeclaringType.FullName);
            xmlEvent.SetAttribute("shortname", eInfo.Name);
            xmlEvent.SetAttribute("type", eInfo.EventHandlerType.FullName);
            retXml.AppendChild(xmlEvent);
        }
        return retXml;
    }



    /// <summary>
    /// Appends documented type's methods to XML.
    /// </summary>
    /// <param name="comments">XML comments.</param>
    protected void AppendMethods(Hashtable comments) {

        XmlElement xmlTmp;

        // appends public methods			
        Hashtable members = GetPublicMethods();
        xmlTmp = Methods2Xml(members, comments);
        xmlTmp.SetAttribute("right", "Public");
        chief.AppendChild(xmlTmp);

        // The public list is always appended, even when empty. The protected list is appended only
        // when IncludeProtected is set.
        if (options.IncludeProtected) {
            // appends protected methods			
            members = GetProtectedMethods();
            xmlTmp = Methods2Xml(members, comments);
            xmlTmp.SetAttribute("right", "Protected");
            chief.AppendChild(xmlTmp);
        }
    }


    /// <summary>
    /// Appends documented type's constructors to XML.
    /// </summary>
    /// <param name="comments">XML comments.</param>
    protected void AppendConstructors(Hashtable comments) {

        XmlElement xmlTmp;

        // appends public constructors			
        Hashtable members = GetConstructors();
        // Only public constructors are listed, and this list carries no "right" attribute.
        xmlTmp = Constructors2Xml(members, comments);
        chief.AppendChild(xmlTmp);
    }


    /// <summary>
    /// Appends documented type's properties to XML.
    /// </summary>
    /// <param name="comments">XML comments.</param>
    protected void AppendProperties(Hashtable comments) {

        XmlElement xmlTmp;

        // appends public properties			
        Hashtable members = GetPublicProperties();
        xmlTmp = Properties2Xml(members, comments);
        xmlTmp.SetAttribute("right", "Public");
        chief.AppendChild(xmlTmp);

        if (options.IncludeProtected) {
            // appends protected properties			
            members = GetProtectedProperties();
            xmlTmp = Properties2Xml(members, comments);
            xmlTmp.SetAttribute("right", "Protected");
            chief.AppendChild(xmlTmp);
        }
    }


    /// <summary>
    /// Appends documented type's fields to XML.
    /// </summary>
    /// <param name="comments">XML comments.</param>
    protected void AppendFields(Hashtable comments) {

        try {
            XmlElement xmlTmp = Fields2Xml(GetPublicFields(), comments);
            xmlTmp.SetAttribute("right", "Public");
            chief.AppendChild(xmlTmp);

            if (options.IncludeProtected) {
                xmlTmp = Fields2Xml(GetProtectedFields(), comments);
                xmlTmp.SetAttribute("right", "Protected");
                chief.AppendChild(xmlTmp);
            }
        } catch (Exception e) {
            // The stack trace is appended to the message, so the report shows where the failure
            // arose.
            throw new FennoniaException(this, e.Message + e.StackTrace);
        }
    }


    /// <summary>
    /// Appends documented type's events to XML.
    /// </summary>
    /// <param name="comments">XML comments.</param>
    protected void AppendEvents(Hashtable comments) {

        try {
            XmlElement xmlTmp = Events2Xml(GetPublicEvents(), comments);
            xmlTmp.SetAttribute("right", "Public");
            chief.AppendChild(xmlTmp);

            if (options.IncludeProtected) {
                xmlTmp = Events2Xml(GetProtectedEvents(), comments);
                // This section is labelled "Non-public", not "Protected" as in the other member
                // lists.
                xmlTmp.SetAttribute("right", "Non-public");
                chief.AppendChild(xmlTmp);
            }
        } catch (Exception e) {
            throw new FennoniaException(this, e.Message + e.StackTrace);
        }
    }


    /// <summary>
    /// Appends documented type's interfaces to XML.
    /// </summary>
    /// <param name="crossTypes">Collection of cross references.</param>
    protected void AppendInterfaces(Hashtable crossTypes) {

        XmlElement ifs = null;
        try {
            Type[] intf = type.GetInterfaces();
            XmlDocument xml = chief.OwnerDocument;
            XmlElement xmlIfs = xml.CreateElement("interfaces");
            foreach (Type interfaceType in intf) {
                ifs = xml.CreateElement("member");
                // FullName is null for generic parameters and some generic types. In that case
                // ToString is used as the name and no link is attempted.
                ifs.SetAttribute("name", interfaceType.FullName ?? interfaceType.ToString());
                // crossTypes is keyed by full type name. "link" marks interfaces that are
                // documented in the same output.
                if (interfaceType.FullName != null && crossTypes.ContainsKey(interfaceType.FullName)) {
                    ifs.SetAttribute("link", "link");
                }
                xmlIfs.AppendChild(ifs);
            }
            chief.AppendChild(xmlIfs);
        } catch (Exception e) {
            throw new FennoniaException(this, e.Message);
        }
    }


    /* *******************************************************
	 *  PROPERTIES
	 */

    /// <summary>
    /// Gets XML element containing type description.
    /// </summary>
    public XmlElement Xml => chief;

    /// <summary>
    /// Gets documenting type.
    /// </summary>
    public Type Type => type;

    /// <summary>
    /// Gets constant for type protected members get.
    /// </summary>
    protected static BindingFlags ProtectedFlags => BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;

    /// <summary>
    /// Gets constant for type public members get.
    /// </summary>
    protected static BindingFlags PublicFlags => BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance | BindingFlags.DeclaredOnly;

}
