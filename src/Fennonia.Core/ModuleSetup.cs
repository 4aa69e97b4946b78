using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// The setup dialog of a module, shown by the program with OK and Cancel.
	/// </summary>
	public class ModuleSetup : UserControl
	{
		/// <summary>Applies the dialog's values to the module; false keeps the dialog open.</summary>
		public virtual bool OnOkClick()
		{
			return true;
		}

		/// <summary>The module's settings as a property grid sees them, less the hidden ones.</summary>
		internal class PropertyView : CustomTypeDescriptor
		{
			private Module module;
			private List<string> hidden;

			/// <summary>
			/// The base descriptor is the module's own, so the grid keeps the attributes,
			/// converters and editors of each setting.
			/// </summary>
			public PropertyView(Module module, List<string> hidden)
				: base(TypeDescriptor.GetProvider(module).GetTypeDescriptor(module))
			{
				this.module = module;
				this.hidden = hidden;
			}

			public override PropertyDescriptorCollection GetProperties(Attribute[] attributes)
			{
				List<PropertyDescriptor> shown = new List<PropertyDescriptor>();
				List<System.Reflection.PropertyInfo> settings = module.SettingProperties();
				// A property is shown only when the module lists it as a setting and its name is
				// not in the hidden list. Names are compared exactly.
				foreach (PropertyDescriptor p in base.GetProperties(attributes))
					if (!hidden.Contains(p.Name) && settings.Exists(s => s.Name == p.Name))
						shown.Add(p);
				return new PropertyDescriptorCollection(shown.ToArray());
			}

			public override PropertyDescriptorCollection GetProperties()
			{
				return GetProperties(null);
			}

			public override object GetPropertyOwner(PropertyDescriptor pd)
			{
				// Edits made in the grid go to the module itself, not to this view.
				return module;
			}
		}
	}
}
