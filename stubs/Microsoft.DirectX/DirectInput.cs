// Stand-in for Managed DirectX's DirectInput (Microsoft.DirectX.DirectInput): the mouse, read from the pointer of the X display through WinForms.
using System;
using System.Windows.Forms;

namespace Microsoft.DirectX.DirectInput
{
	/// <summary>The mouse device: polls Control.MousePosition and Control.MouseButtons.</summary>
	public class Device : IDisposable
	{
		/// <summary>Opens the device; only <see cref="SystemGuid.Mouse"/> is known.</summary>
		public Device(Guid deviceGuid)
		{
			if (deviceGuid != SystemGuid.Mouse)
			{
				throw new NotSupportedException("The stand-in knows only the system mouse.");
			}
			Properties = new DeviceProperties();
		}

		public DeviceProperties Properties { get; private set; }

		/// <summary>The pointer's screen position (the axes in absolute mode, the only one the callers use); buttons: left, right, middle, X1, X2 (0x80 when pressed).</summary>
		public MouseState CurrentMouseState
		{
			get
			{
				return new MouseState(Control.MousePosition.X, Control.MousePosition.Y, Control.MouseButtons);
			}
		}

		public void SetCooperativeLevel(Control parent, CooperativeLevelFlags flags)
		{
		}

		public void Acquire()
		{
		}

		public void Unacquire()
		{
		}

		public void Dispose()
		{
		}
	}

	/// <summary>Device properties.</summary>
	public class DeviceProperties
	{
		/// <summary>Report axis positions (true) or movements (false); kept only, the callers set true.</summary>
		public bool AxisModeAbsolute { get; set; }
	}

	/// <summary>One poll of the mouse.</summary>
	public struct MouseState
	{
		private readonly byte[] buttons;

		internal MouseState(int x, int y, MouseButtons pressed)
		{
			X = x;
			Y = y;
			buttons = new byte[8];
			MouseButtons[] order = { MouseButtons.Left, MouseButtons.Right, MouseButtons.Middle, MouseButtons.XButton1, MouseButtons.XButton2 };
			for (int i = 0; i < order.Length; i++)
			{
				buttons[i] = (byte)((pressed & order[i]) != 0 ? 0x80 : 0);
			}
		}

		public int X { get; private set; }

		public int Y { get; private set; }

		/// <summary>Eight entries, 0x80 for a pressed button.</summary>
		public byte[] GetMouseButtons()
		{
			return buttons;
		}
	}

	/// <summary>Device GUIDs.</summary>
	public static class SystemGuid
	{
		public static readonly Guid Mouse = new Guid("6F1D2B60-D5A0-11CF-BFC7-444553540000");
	}

	[Flags]
	public enum CooperativeLevelFlags { NonExclusive = 2, Background = 8 }
}
