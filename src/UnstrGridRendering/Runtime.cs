/*
 * Creates a Direct3D device for one or more windows and tracks whether it is lost or waiting for a
 * reset. Construction picks an adapter, falls back to the reference device when hardware is
 * unsupported, chooses a depth format and fills one set of PresentParameters per window. The
 * device is created on the first window, and further windows get swap chains through
 * CreateAdditionalSwapChain. DeviceResize and the full-screen and windowed switches only edit the
 * stored parameters and mark a reset as pending. CheckDeviceState, called before rendering, polls
 * the cooperative level, performs the reset and reports whether drawing may go on.
 */
using System;
using Microsoft.DirectX.Direct3D;
using System.Drawing;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// Runtime class for Direct3D.
	/// </summary>
	public class Runtime : IDisposable
	{
		private Device _device;
		/// <summary>
		/// Set by the DeviceLost event or a failed reset; cleared once the cooperative level shows
		/// the device can be reset.
		/// </summary>
		private bool   _deviceLost;
		/// <summary>
		/// True while a reset is pending, whether from a resize, a mode switch or a lost device
		/// that has become resettable.
		/// </summary>
		private bool   _deviceNotReset;
		private WindowMode _wndMode;
		private bool _wndModeChanged;

		private Size size;

		/// <summary>
		/// One entry per window handle; entry 0 creates and resets the device, and the other
		/// entries serve additional swap chains.
		/// </summary>
		private PresentParameters[] presentParams;

		/// <summary>
		/// Window mode changed event.
		/// </summary>
		public event WindowModeChangedEventHandler WindowModeChange;

		/// <summary>
		/// Get size of rendering surface/window.
		/// </summary>
		public Size Size
		{
			get { return size; }
		}

		/// <summary>
		/// Direct3D device.
		/// </summary>
		public Device Device
		{
			get { return _device; }
		}

		public Runtime(IntPtr wndHandle, ScreenTarget sTarget,
			int width, int height)
		{	
			size.Width = width;
			size.Height = height;

			_deviceLost = false;
			_deviceNotReset = false;
			_wndModeChanged = false;
			_wndMode = WindowMode.Windowed;

			presentParams = new PresentParameters[1];
			
			// The numeric value of sTarget is used as the adapter index.
			InitializeGraphics(new IntPtr[1] { wndHandle }, (int)sTarget);
		}

		public Runtime(IntPtr[] wndHandles, int width, int height)
		{
			size.Width = width;
			size.Height = height;

			_deviceLost = false;
			_deviceNotReset = false;
			_wndModeChanged = false;
			_wndMode = WindowMode.Windowed;

			presentParams = new PresentParameters[wndHandles.Length];
			
			// The multi-window form always requests adapter 0.
			InitializeGraphics(wndHandles, 0);
		}

		public SwapChain CreateAdditionalSwapChain(int index)
		{
			return new SwapChain(_device, presentParams[index]);
		}

		private bool InitializeGraphics(IntPtr[] wndHandles, 
			int adapter)
		{
			// Use default adapter as default.
			AdapterInformation ai = Manager.Adapters.Default;

			// Search for non-default adapter if exists.
			if (Manager.Adapters.Count >= 2)
			{
				// With a single adapter the requested index is ignored and the default adapter is
				// kept.
				ai = Manager.Adapters[adapter];
			}

			// Set device type as Hardware Accelerated (HAL).
			DeviceType dt = DeviceType.Hardware;

			// Get adapter's current display format.
			DisplayMode dm = ai.CurrentDisplayMode;
			
			// Checks hardware support for the current display format as the back buffer format in
			// full-screen use; if that fails, the reference device is used.
			if (!Manager.CheckDeviceType(ai.Adapter,
				DeviceType.Hardware, dm.Format, dm.Format, false))
			{
				dt = DeviceType.Reference;
			}
				
			DepthFormat depthFormat = DepthFormat.D16;

			DepthFormat[] dFormats = new DepthFormat[] 
				{ DepthFormat.D32, DepthFormat.D24S8,
				  DepthFormat.D24X4S4, DepthFormat.D24X8 };

			// Takes the first format in this order that the adapter accepts with the display
			// format, and otherwise keeps D16.
			foreach (DepthFormat df in dFormats)
			{
				if (Manager.CheckDepthStencilMatch(ai.Adapter, dt,
					dm.Format, dm.Format, df))
				{
					depthFormat = df;
					break;
				}
			}

			for (int i = 0; i < wndHandles.Length; i++)
			{
				InitPresentParameters(wndHandles[i], depthFormat, out presentParams[i]);
			}
				
			// Get device capabilities.
			Caps caps = Manager.GetDeviceCaps(ai.Adapter,
				DeviceType.Hardware);			

			// Hardware vertex processing needs both hardware transform and lighting and vertex
			// shader 2.0 or later; otherwise vertices are processed in software.
			CreateFlags flags = CreateFlags.SoftwareVertexProcessing;
			if (caps.DeviceCaps.SupportsHardwareTransformAndLight &&
				caps.VertexShaderVersion >= new Version(2, 0))
			{
				flags = CreateFlags.HardwareVertexProcessing;
			}

			_device = new Device(ai.Adapter, dt,
				wndHandles[0], flags, presentParams[0]);
						
			Device.IsUsingEventHandlers = false;
			
			_device.DeviceLost += new EventHandler(this.OnDeviceLost);
			_device.DeviceReset += new EventHandler(this.OnDeviceReset);
			
			return true;
		}

		private void InitPresentParameters(IntPtr rendererWindowHandle, 
			DepthFormat dFormat, out PresentParameters pParams)
		{		
			// Reads the default adapter's mode even when InitializeGraphics chose a different
			// adapter.
			DisplayMode dm = Manager.Adapters.Default.CurrentDisplayMode;

			pParams = new PresentParameters();
			pParams.BackBufferCount          = 1;
			pParams.BackBufferWidth          = size.Width;
			pParams.BackBufferHeight         = size.Height;
			pParams.FullScreenRefreshRateInHz = 0;
			pParams.BackBufferFormat		 = dm.Format;
			pParams.MultiSample              = MultiSampleType.None; // multisample settings
			pParams.PresentationInterval     = PresentInterval.Default;
			pParams.Windowed                 = true;
			// Uses one back buffer with Discard; the refresh rate stays 0 because presentation
			// starts windowed.
			pParams.SwapEffect               = SwapEffect.Discard;
			pParams.EnableAutoDepthStencil   = true;
			pParams.AutoDepthStencilFormat   = dFormat;
			pParams.DeviceWindowHandle       = rendererWindowHandle;			
		}

		#region Device handling..

		private void OnDeviceReset(object sender, EventArgs e)
		{
			_deviceNotReset = false;
		}

		private void OnDeviceLost(object sender, EventArgs e)
		{
			_deviceLost = true;
		}

		/// <summary>
		/// Resets with entry 0 only. On success it raises WindowModeChange if a switch was pending
		/// and clears all three flags. A DeviceLostException returns the runtime to the lost state,
		/// to be polled on the next call.
		/// </summary>
		private void DeviceResetHandling()
		{
			if (_deviceNotReset)
			{
				try
				{
					_device.Reset(presentParams[0]);

					if (_wndModeChanged && WindowModeChange != null)
					{
						WindowModeChange(_wndMode);
					}

					_deviceLost = false;
					_deviceNotReset = false;
					_wndModeChanged = false;
				}
				catch (DeviceLostException)
				{
					_deviceLost = true;
				}
			}
		}

		/// <summary>
		/// Polls the cooperative level. One result keeps the device lost and sleeps 100 ms between
		/// polls, the other moves it to the pending-reset state, and any other result leaves the
		/// flags unchanged.
		/// </summary>
		private void DeviceLostHandling()
		{
			int coopLevelRes;
			_device.CheckCooperativeLevel(out coopLevelRes);

			// Device lost - Device was lost and can't be reseted at the moment
			if ((System.UInt32)coopLevelRes == 0x88760868)
			{
				_deviceLost = true;
				System.Threading.Thread.Sleep(100);
			}
			// Device not reset - Device lost but is now in a state where it can be reset
			else if ((uint)coopLevelRes == 0x88760869)
			{
				_deviceLost = false;
				_deviceNotReset = true;
			}
		}

		public void DeviceResize(Size nSize)
		{
			// An unchanged size returns early, so no reset is scheduled.
			if (size.Width == nSize.Width && size.Height == nSize.Height)
			{
				return;
			}
			size = nSize;

			for (int i = 0; i < presentParams.Length; i++)
			{
				presentParams[i].BackBufferWidth = size.Width;
				presentParams[i].BackBufferHeight = size.Height;
			}

			_deviceNotReset = true;
		}

		/// <summary>
		/// Call before each frame: it first turns a lost device into a pending reset where
		/// possible, then tries the reset in the same call, and returns true only when neither flag
		/// is set.
		/// </summary>
		public bool CheckDeviceState()
		{
			if (_deviceLost)
			{
				DeviceLostHandling();
			}
			if (_deviceNotReset)
			{
				DeviceResetHandling();
			}

			return !_deviceLost && !_deviceNotReset;
		}

		public void SwitchToFullscreen(int width, int height)
		{
			AdapterInformation adInfo = Manager.Adapters.Default;
			DisplayMode dMode = adInfo.CurrentDisplayMode;

			size.Width  = width;
			size.Height = height;

			for (int i = 0; i < presentParams.Length; i++)
			{
				presentParams[i].BackBufferWidth             = size.Width;
				presentParams[i].BackBufferHeight            = size.Height;
				presentParams[i].BackBufferFormat            = dMode.Format;
				// Full screen uses the default adapter's current format and refresh rate; nothing
				// takes effect until CheckDeviceState resets the device.
				presentParams[i].FullScreenRefreshRateInHz   = dMode.RefreshRate;
				presentParams[i].Windowed                    = false;
			}

			_deviceNotReset = true;
			_wndModeChanged = true;
			_wndMode = WindowMode.FullScreeen;            
		}

		public void SwitchToWindowed(int width, int height)
		{
			AdapterInformation adInfo = Manager.Adapters.Default;
			DisplayMode dMode         = adInfo.CurrentDisplayMode;

			size.Width  = width;
			size.Height = height;

			for (int i = 0; i < presentParams.Length; i++)
			{
				presentParams[i].BackBufferWidth           = size.Width;
				presentParams[i].BackBufferHeight          = size.Height;
				presentParams[i].Windowed                  = true;
				// Windowed presentation needs the refresh rate set back to 0.
				presentParams[i].FullScreenRefreshRateInHz = 0;
			}

			_deviceNotReset = true;
			_wndModeChanged = true;
			_wndMode = WindowMode.Windowed;
		}

		
		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes the device and drops the parameters, so the runtime cannot be used afterwards.
		/// </summary>
		public void Dispose()
		{
			if (_device != null)
			{
				_device.Dispose();
			}

			_device = null;
			presentParams = null;
		}

		#endregion
	}
}
