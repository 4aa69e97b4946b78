using System;
using System.Collections.Generic;
using System.Threading;
using System.Xml;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// Data that travels between modules on their ports.
	/// </summary>
	public interface IDataObject
	{
		/// <summary>Writes the data as XML.</summary>
		void WriteData(XmlTextWriter xmlTextWriter);

		/// <summary>Reads the data written by <see cref="WriteData"/>.</summary>
		void ReadData(XmlTextReader xmlTextReader);

		/// <summary>Returns an independent copy of the data.</summary>
		IDataObject DeepCopy();

		/// <summary>True when the data is consistent.</summary>
		bool CheckConsistence();

		/// <summary>Names of the libraries needed to load the data.</summary>
		string[] LibNames { get; }
	}

	/// <summary>
	/// Base of the data classes: the library names they need and the time of their last change.
	/// </summary>
	public abstract class DataObject : IDataObject
	{
		/// <summary>
		/// The counter is shared by all data objects. Interlocked makes each stamp unique and
		/// larger than every stamp before it, even across threads.
		/// </summary>
		private static long lastTime;
		private long modificationTime = Interlocked.Increment(ref lastTime);

		/// <summary>Names of the libraries needed to load the data.</summary>
		protected List<string> libNames = new List<string>();

		protected DataObject()
		{
			// GetType() is the runtime subclass, so the library of the concrete data class is
			// listed first.
			AddLibName(GetType());
		}

		public virtual void WriteData(XmlTextWriter xmlTextWriter)
		{
		}

		public virtual void ReadData(XmlTextReader xmlTextReader)
		{
		}

		/// <summary>Returns a copy; subclasses copy their reference fields.</summary>
		public virtual IDataObject DeepCopy()
		{
			// MemberwiseClone keeps the original's modification stamp, so the copy is not newer
			// than its source.
			DataObject copy = (DataObject)MemberwiseClone();
			// The list is copied so that AddLibName on the copy leaves the original alone.
			copy.libNames = new List<string>(libNames);
			return copy;
		}

		public virtual bool CheckConsistence()
		{
			return true;
		}

		public virtual string[] LibNames
		{
			get { return libNames.ToArray(); }
		}

		/// <summary>Adds the library that holds the type.</summary>
		protected void AddLibName(Type type)
		{
			AddLibName(Globals.GetLibraryName(type));
		}

		protected void AddLibName(string libName)
		{
			// Duplicates are ignored, so each library is listed once.
			if (!libNames.Contains(libName))
				libNames.Add(libName);
		}

		/// <summary>A stamp that grows with every change of the data.</summary>
		public long ModificationTime
		{
			get { return modificationTime; }
		}

		/// <summary>Marks the data as changed.</summary>
		protected void UpdateModificationTime()
		{
			modificationTime = Interlocked.Increment(ref lastTime);
		}
	}
}
