using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;

namespace Jaldefen.Fennonia.Core
{
	/// <summary>
	/// What the whole program shares: number format, library paths, type look-up,
	/// the forms host and the experiment log.
	/// </summary>
	public static class Globals
	{
		/// <summary>Where a module's message goes.</summary>
		public enum WriteTarget
		{
			Console,
			Debug,
			Logging
		}

		/// <summary>Number format of every value written into maps and data files.</summary>
		public static NumberFormatInfo nfi = CultureInfo.InvariantCulture.NumberFormat;

		/// <summary>The tolerance under which a double is taken for zero.</summary>
		public static double EpsilonDoubleImplicit = 1e-10;

		/// <summary>The experiment log that <see cref="Module"/>.WriteLog fills.</summary>
		public static ExperimentLog experimentLog = new ExperimentLog();

		/// <summary>The host of the module windows, if the program runs one.</summary>
		public static FormsHost FormsHost;

		/// <summary>Targets of the three debug levels, chosen in the program's configuration (DebugLevel0-2).</summary>
		public static WriteTarget DebugLevel0 = Level("DebugLevel0", WriteTarget.Console);
		public static WriteTarget DebugLevel1 = Level("DebugLevel1", WriteTarget.Debug);
		public static WriteTarget DebugLevel2 = Level("DebugLevel2", WriteTarget.Logging);

		private static WriteTarget Level(string key, WriteTarget defaultTarget)
		{
			string value = new CoreConfig().GetAppSettingsEntry(key);
			// Enum.Parse ignores case here. An unknown value throws, and because this runs in a
			// static initializer it surfaces as a TypeInitializationException.
			return value == null ? defaultTarget : (WriteTarget)Enum.Parse(typeof(WriteTarget), value, true);
		}

		/// <summary>The folders searched for module libraries: the program's folder and the configured "lib-paths".</summary>
		public static string[] LibPaths
		{
			get
			{
				List<string> paths = new List<string>();
				// The program's own folder is always searched first.
				paths.Add(AppDomain.CurrentDomain.BaseDirectory);
				// A new CoreConfig is created on each call, so paths changed in the file since the
				// last call are picked up.
				paths.AddRange(new CoreConfig().LibPaths);
				return paths.ToArray();
			}
		}

		/// <summary>
		/// Finds a type by its full name in the loaded assemblies, then in the libraries of <see cref="LibPaths"/>; null if none holds it.
		/// </summary>
		public static Type FindType(string fullTypeName)
		{
			// Loaded assemblies are searched first, so no file is loaded when the type is already
			// present.
			foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = assembly.GetType(fullTypeName, false);
				if (t != null)
					return t;
			}
			foreach (string path in LibPaths)
			{
				if (!Directory.Exists(path))
					continue;
				// Each library is loaded with LoadFrom until one holds the type. Libraries loaded
				// along the way stay loaded.
				foreach (string file in Directory.GetFiles(path, "*.dll"))
				{
					Type t = FindType(file, fullTypeName);
					if (t != null)
						return t;
				}
			}
			return null;
		}

		/// <summary>Finds a type in one library file; null if the file does not hold it.</summary>
		public static Type FindType(string libraryFile, string fullTypeName)
		{
			try
			{
				return Assembly.LoadFrom(libraryFile).GetType(fullTypeName, false);
			}
			catch (Exception)
			{
				return null;
			}
		}

		/// <summary>The name of the library that holds the type.</summary>
		public static string GetLibraryName(Type type)
		{
			// This is the simple name, without version or file extension.
			return type.Assembly.GetName().Name;
		}
	}

	/// <summary>
	/// An error of Fennonia; the source is the module (or other object) where it arose.
	/// </summary>
	public class FennoniaException : Exception
	{
		private object source;

		public FennoniaException(object source, string message)
			: this(source, message, null)
		{
		}

		public FennoniaException(object source, string message, Exception inner)
			: base(message, inner)
		{
			this.source = source;
			// Every exception is traced as soon as it is created, even if it is caught later.
			System.Diagnostics.Trace.WriteLine("FennoniaException: " + message);
		}

		/// <summary>
		/// Passing a Type makes SourceType return that type itself rather than typeof(Type).
		/// </summary>
		public FennoniaException(Type source, string message)
			: this(source, message, null)
		{
		}

		/// <summary>True when the error arose in a module.</summary>
		public bool IsSourceModule
		{
			get { return source is Module; }
		}

		/// <summary>Name of the module where the error arose.</summary>
		public string SourceModuleName
		{
			get { return source is Module ? ((Module)source).Name : null; }
		}

		/// <summary>Type of the source of the error.</summary>
		public Type SourceType
		{
			get { return source is Type ? (Type)source : source == null ? null : source.GetType(); }
		}
	}

	/// <summary>
	/// Progress of a module's execution.
	/// </summary>
	public class ProgressInfoChangedEventArgs : EventArgs
	{
		/// <summary>The part of the whole execution done, 0 to 1.</summary>
		public readonly double Fraction;

		public ProgressInfoChangedEventArgs(double fraction)
		{
			Fraction = fraction;
		}
	}

	/// <summary>Reports a fraction of work done, like <see cref="Module"/>.ProgressInfo.</summary>
	public delegate void ProgressInfoDelegate(double progress);

	/// <summary>What the ModuleNotFound dialog decided about a module type that no library holds.</summary>
	public enum ModuleNotFoundResult
	{
		Cancel,
		ModuleFound,
		LoadWithout
	}
}
