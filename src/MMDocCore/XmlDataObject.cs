namespace Jaldefen.Fennonia.MMDocCore;

using System;
using System.Collections;
using System.Xml;
using Jaldefen.Fennonia.Core;

/// <summary>
/// A class for XML transformation of data type.
/// </summary>
public class XmlDataObject : XmlBaseEntity {

    /* *******************************************************
	 *  CONSTRUCTORS
	 */

    /// <summary>
    /// Default constructor. Creates new data type representation in XML.
    /// </summary>
    /// <param name="type">Documenting data type.</param>
    /// <param name="options">Documentation options (show protected elements and show warnings) .</param>
    public XmlDataObject(Type type, Options options) : base(type, options) {
    }

    /* *******************************************************
	 *  METHODS
	 */

    /// <summary>
    /// Appends attributes of public documenting data type.
    /// </summary>
    protected override void AppendAttributes() {
        // The text is always appended, even when empty; a missing description only adds a warning,
        // shown when ShowWarnings is set.
        XmlDocument chiefDoc = chief.OwnerDocument;
        XmlNode tmp = chiefDoc.CreateElement("doatt");
        tmp.InnerText = DataObjectAttribute.GetDescription(type);
        if (tmp.InnerText == string.Empty) {
            Report.AddIf(options.ShowWarnings, "WARNING: Data type " + type.FullName + " has no description. DataObject attribute missing or description is empty string.", Report.INDENT);
        }
        chief.AppendChild(tmp);
    }


    /// <summary>
    /// Appends whole informations about documenting module to XML node.
    /// </summary>
    /// <param name="crossTypes">Collection of data types from diferent assemblies inheritanced by documenting data type.</param>
    /// <param name="xml">Source XML file containing comments.</param>
    /// <returns>XML node containing whole informations about data type.</returns>
    public XmlElement MakeXml(Hashtable crossTypes, XmlDocument xml) {

        // Each call starts a new document and replaces chief, so chief must be set before
        // AppendAttributes and the other steps, which create their nodes through
        // chief.OwnerDocument.
        XmlDataDocument chiefDoc = new();
        chief = chiefDoc.CreateElement("dataobject");
        chief.SetAttribute("name", type.FullName);
        chief.SetAttribute("namespace", type.Namespace);
        chief.SetAttribute("shortname", type.Name);
        AppendAttributes();
        AddInheritanceHiearchy(crossTypes);
        AppendInterfaces(crossTypes);
        AppendComments(xml);
        // Comments are built against chiefDoc so that their nodes belong to the same document as
        // chief.
        XmlComments comments = new(type, xml, chiefDoc);
        AppendMethods(comments.Methods);
        AppendConstructors(comments.Methods);
        AppendProperties(comments.Properties);
        AppendFields(comments.Fields);
        AppendEvents(comments.Events);
        return Xml;

    }


    /// <summary>
    /// Appends data type hiearchy (list of all types from one to another) to main XML element.
    /// </summary>
    /// <param name="crossTypes">Collection of data types from diferent assemblies inheritanced by documenting data type.</param>
    void AddInheritanceHiearchy(Hashtable crossTypes) {

        ArrayList tree = new(8);
        TypeTree(type, ref tree);
        chief.AppendChild(TypeTree2Xml(tree, crossTypes));
    }

    /// <summary>
    /// Create tree from colection of data types;
    /// </summary>
    /// <param name="t">Data type for analysis.</param>
    /// <param name="tree">Collection of data tyoe ancestors.</param>
    void TypeTree(Type t, ref ArrayList tree) {
        // Recursing before Add fills the list from the root down, so for C : B the tree is
        // [System.Object, B, C] and the documented type is always last.
        if (t is not null) {
            TypeTree(t.BaseType, ref tree);
            tree.Add(t);
        }
    }


    /// <summary>
    /// Create XML structure from collection of types.
    /// </summary>
    /// <param name="tree">Collection of data type ancestors.</param>
    /// <param name="crossTypes">Collection of data types from diferent assemblies inheritanced by documenting data type.</param>
    /// <returns>XML element with data type ancestors</returns>
    XmlElement TypeTree2Xml(ArrayList tree, Hashtable crossTypes) {

        XmlDocument chiefDoc = chief.OwnerDocument;
        XmlElement tmp;
        XmlElement currentElement;
        XmlElement retXml = chiefDoc.CreateElement("hiearchy");
        currentElement = retXml;
        Type currentType;
        for (int i = 0; i < tree.Count; i++) {
            currentType = (Type)tree[i];
            tmp = chiefDoc.CreateElement("div");
            tmp.SetAttribute("class", "tree");
            // The last entry is the documented type itself, so it is marked as current instead of
            // linked.
            if (i == tree.Count - 1) {
                tmp.InnerXml = "<span class=\"current\">" + currentType.FullName + "</span>";
            } else if (type.Assembly.FullName.Equals(currentType.Assembly.FullName) || crossTypes.ContainsKey(currentType.FullName)) {
                tmp.InnerXml = "<a href=\"" + currentType.FullName + ".html\">" + currentType.FullName + "</a>";
            } else {
                tmp.InnerText = currentType.FullName;
            }
            currentElement.AppendChild(tmp);
            // Each div is nested inside the previous one, so the hierarchy becomes a chain
            // tree.Count levels deep.
            currentElement = tmp;
        }
        return retXml;
    }
}
