using System;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.MMDocCore;

namespace Jaldefen.Fennonia.MMDoc
{
	/// <summary>
	/// Config for MMDocProject.
	/// </summary>
	public class MMDocConfig : AbstractConfig
	{
		/// <summary>
		/// Call after loading the config file.
		/// </summary>
		protected override void Load()
		{
			base.Load();
			// A missing "out-type" entry leaves outType unchanged. A value that is not an OutTypes
			// name makes Enum.Parse throw.
			string ot = GetAppSettingsEntry("out-type");
			if (ot != null)
				outType = (OutTypes) Enum.Parse(typeof(OutTypes), ot);
		}

		/// <summary>
		/// Init config. Call only if the config file is missing.
		/// </summary>
		protected override void Init()
		{
			outType = OutTypes.html;
		}

		/// <summary>
		/// Save configuration to the config file.
		/// </summary>
        public override void Save()
        {
            base.Save ();
            // The value is stored as the enum name, so Load can read it back with Enum.Parse.
            SetKeyValue("appSettings", "out-type", Enum.GetName(typeof(OutTypes), outType));
        }

		OutTypes outType;
	
		/// <summary>
		/// Type of doc for new library.
		/// </summary>
		internal OutTypes OutType
		{
			get { return outType; }
			set { this.outType = value; }
		}
	}
}
