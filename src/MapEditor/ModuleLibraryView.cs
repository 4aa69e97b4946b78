using System;
using System.IO;
using System.Windows.Forms;

using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// The module library: the module types of the libraries in the library folders, by category.
	/// A module is added to a map by dragging it onto the <see cref="GMap" />.
	/// </summary>
	internal class ModuleLibraryView : TreeView
	{
		private Type selectedModuleType;
		private string selectedModuleName;

		internal ModuleLibraryView()
		{
			ShowNodeToolTips = true;
			foreach (string path in Globals.LibPaths)
			{
				if (Directory.Exists(path))
				{
					foreach (string file in Directory.GetFiles(path, "*.dll"))
					{
						AddLibrary(file);
					}
				}
			}
			// Sorting orders both the categories and the modules in them by their text.
			Sort();
			ExpandAll();
		}

		/// <summary>
		/// Lists the modules of one library file; files that are no .NET libraries are skipped.
		/// </summary>
		private void AddLibrary(string file)
		{
			Type[] types;
			try
			{
				// When some types of a library fail to load, those that did load are still listed;
				// the failed ones come back as null and are skipped below.
				types = System.Reflection.Assembly.LoadFrom(file).GetTypes();
			}
			catch (System.Reflection.ReflectionTypeLoadException e)
			{
				types = e.Types;
			}
			catch (BadImageFormatException)
			{
				// A file that is no .NET assembly is skipped; other load errors are not caught
				// here.
				return;
			}
			foreach (Type type in types)
			{
				// Only concrete modules with a constructor without parameters can be created by a
				// drop; module groups are left out.
				if (type == null || type.IsAbstract || !type.IsSubclassOf(typeof(Module))
					|| type == typeof(ModuleGroup) || type.GetConstructor(Type.EmptyTypes) == null)
				{
					continue;
				}
				string category = ModuleInfoAttribute.GetModuleType(type);
				// Categories are keyed by their name, so modules of one category share a node
				// across libraries.
				TreeNode categoryNode = Nodes[category] ?? Nodes.Add(category, category);
				// The full name is the key, so types with the same short name in different
				// namespaces stay apart.
				TreeNode node = categoryNode.Nodes.Add(type.FullName, type.Name);
				node.Tag = type;
				node.ToolTipText = ModuleInfoAttribute.GetDescription(type) + " (" + Globals.GetLibraryName(type) + ")";
			}
		}

		protected override void OnItemDrag(ItemDragEventArgs e)
		{
			TreeNode node = (TreeNode)e.Item;
			if (node.Tag is Type)
			{
				selectedModuleType = (Type)node.Tag;
				selectedModuleName = node.Text;
				DoDragDrop(node.Name, DragDropEffects.Move);
			}
		}

		/// <summary>The type of the module being dragged.</summary>
		internal Type SelectedModuleType
		{
			get { return selectedModuleType; }
		}

		/// <summary>The name the module being dragged gets in the map (made unique there).</summary>
		internal string SelectedModuleName
		{
			get { return selectedModuleName; }
		}

		/// <summary>The file of a module group being dragged; the library lists no groups.</summary>
		internal string SelectedGroupFilename
		{
			get { return null; }
		}
	}
}
