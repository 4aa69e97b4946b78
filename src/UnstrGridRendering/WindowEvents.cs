using System;
using Jaldefen.Fennonia.Core;


namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Delegate for WindowCreated and WindowClosed events.
	/// </summary>
	public delegate void WindowCreatedEventHandler();

	/// <summary>
	/// Delegate for OnIdleEvent.
	/// </summary>
	public delegate void OnIdleEventHandler();

	/// <summary>
	/// Delegate for WindowModeChanged event.
	/// </summary>
	public delegate void WindowModeChangedEventHandler(WindowMode wMode);

	/// <summary>
	/// Delegate for WindowModeChange event.
	/// </summary>
	public delegate void WindowModeChangeEventHandler(WindowModeEventArgs e);
}
