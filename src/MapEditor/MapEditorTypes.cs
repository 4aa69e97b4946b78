namespace Jaldefen.Fennonia.MapEditor
{
	/// <summary>
	/// Specifies which temporary graphics a <see cref="GMap" /> draws over the map.
	/// </summary>
	internal enum DrawGraphics
	{
		/// <summary>
		/// Nothing is drawn over the map; being zero, this is also the value a field of this type
		/// has before it is set.
		/// </summary>
		None = 0,
		/// <summary>The line of a connection being dragged from a port.</summary>
		Connection,
		/// <summary>The rectangle of a selection by the mouse.</summary>
		Selection
	}

	/// <summary>
	/// The state of the run of a map.
	/// </summary>
	internal enum MapState
	{
		Idle,
		Running,
		Aborting
	}

	/// <summary>
	/// How serious an error shown by the <see cref="ErrorDialog" /> is.
	/// </summary>
	internal enum ExceptionState
	{
		Error,
		Warning,
		Information
	}

	/// <summary>
	/// Calls <see cref="MapEditor.ActivateMapItems" /> on the thread of the main window.
	/// </summary>
	internal delegate void ActivateCallBack(bool enable, bool saved);

	/// <summary>
	/// A method without parameters and result.
	/// </summary>
	internal delegate void VoidDelegate();
}
