/*
 * Hosts a Direct3D render loop in a Windows Forms window for subclasses that implement
 * Render(Device). Run builds the form, creates a Runtime bound to the form's handle, runs the loop
 * until it is stopped or the window closes, then disposes both. A window-mode switch is requested
 * through ChangeWindowMode but applied inside the loop between frames, where OnWindowModeChange
 * resizes the form and tells the runtime. StopRendering and the FormClosing handler end the loop
 * by clearing the same flag the loop tests.
 */
using System;
using System.Threading;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.DirectX.Direct3D;
using Jaldefen.Fennonia.Core;
using WF = System.Windows.Forms;



namespace Jaldefen.Fennonia.UnstrGridRendering
{
  public abstract class BaseRenderer
  {
    #region Fields

    /// <summary>
    /// Renderer parameters.
    /// </summary>
    protected RendererParameters _rParams;
    /// <summary>
    /// Target mode, true for full screen; flipped by ChangeWindowMode and read by
    /// OnWindowModeChange.
    /// </summary>
    private bool _fullScreen;
    /// <summary>
    /// The loop runs while this is true; Render sets it, and StopRendering or closing the window
    /// clears it.
    /// </summary>
    private bool _doRendering;
    /// <summary>
    /// Pending mode-switch request; the loop clears it before applying the switch, so each request
    /// is applied once.
    /// </summary>
    private bool _wndModeChange;
    /// <summary>
    /// Windowed location and client size, saved before going full screen and used to restore the
    /// window afterwards.
    /// </summary>
    protected Rectangle _wndRestoreRect;

    private Screen _screen;
    protected Form _window;
    protected Runtime _runtime;

    #endregion Fields


    protected abstract void Render(Device device);


    #region Events

    public event RenderingStartEventHandler RenderingLoopStart;

    public event RenderingEndEventHandler RenderingLoopEnd;

    public event WindowModeChangeEventHandler WindowModeChanging;

    public event WindowCreatedEventHandler WindowCreated;

    public event OnIdleEventHandler OnIdle;

    #endregion Events


    #region Constructor

    /// <summary>
    /// Picks the target monitor: Primary, or either choice on a single-monitor system, gives the
    /// first screen; Secondary with two or more monitors gives the second. For example, Secondary
    /// with one monitor passes only the first test and uses screen 0.
    /// </summary>
    public BaseRenderer(RendererParameters rendererParameters)
    {
      _rParams = rendererParameters;
      _fullScreen = false;
      _doRendering = false;
      _wndModeChange = false;

      // Select screen
      if (_rParams.Screen == ScreenTarget.Primary || Screen.AllScreens.Length < 2)
      {
        _screen = Screen.AllScreens[0];
      }
      if (_rParams.Screen == ScreenTarget.Secondary && Screen.AllScreens.Length >= 2)
      {
        _screen = Screen.AllScreens[1];
      }
    }

    #endregion Constructor


    public void StopRendering()
    {
      _doRendering = false;
    }


    /// <summary>
    /// Blocks until the rendering loop ends. WindowCreated fires before the text and size are
    /// applied, and the minimum size is the initial outer bounds, so the window cannot shrink below
    /// its starting size.
    /// </summary>
    public virtual void Run()
    {
      // Create form
      _window = new Form();
      WindowCreatedEventHandler windowCreated = this.WindowCreated;
      if (windowCreated != null) windowCreated();

      _window.Text = _rParams.Text;
      _window.FormBorderStyle = FormBorderStyle.Sizable;
      _window.ClientSize = new Size(_rParams.Width, _rParams.Height);
      _window.MinimumSize = _window.Bounds.Size;
      _wndRestoreRect = _window.Bounds;

      // set events handling
      _window.FormClosing += window_FormClosing;

      // create runtime
      _runtime = new Runtime(_window.Handle, _rParams.Screen, _rParams.Width, _rParams.Height);
      // When the runtime reports a mode change, the handler puts the window back at the saved
      // windowed rectangle.
      _runtime.WindowModeChange += _runtime_WindowModeChange;

      // rendering loop
      Render();

      // finalization
      _window.Dispose();
      _window.Close();
      if (_runtime != null)
      {
        _runtime.Dispose();
      }
    }


    #region Private Methods

    /// <summary>
    /// Only records the request; the switch happens on the next loop pass, so two calls before then
    /// flip the mode back while still requesting a switch.
    /// </summary>
    protected void ChangeWindowMode()
    {
      _fullScreen = !_fullScreen;
      _wndModeChange = true;
    }


    protected void Render()
    {
      _window.Show();

      RenderingStartEventHandler loopStart = this.RenderingLoopStart;
      if (loopStart != null) loopStart();

      _doRendering = true;

      // rendering loop
      while (_doRendering && _window.Created)
      {
        try
        {
          // Pumps pending window messages, including the close request that stops the loop.
          Application.DoEvents();
          // check device state
          if (!_runtime.CheckDeviceState())
          {
            // Skips the frame while the runtime reports the device unusable; the next pass checks
            // again.
            continue;
          }

          if (_wndModeChange)
          {
            _wndModeChange = false;
            OnWindowModeChange();
            // Skips drawing this pass so that the next frame renders at the new size.
            continue;
          }

          // render scene
          if (_runtime.Device != null)
          {
            Render(_runtime.Device);
          }

          // event OnIdle
          var onIdle = this.OnIdle;
          if (onIdle != null) onIdle();

          System.Threading.Thread.Sleep(1);
        }
        catch (Exception)
        {
          // On any exception the window is reactivated, the device state is checked again, and the
          // loop pauses 100 ms before retrying, so an error does not end rendering.
          _window.Activate();
          _runtime.CheckDeviceState();
          Thread.Sleep(100);
        }
        
      }

      var loopEnd = this.RenderingLoopEnd;
      if (loopEnd != null) loopEnd();
    }


    /// <summary>
    /// Full screen saves the windowed location and client size, makes the form borderless, topmost
    /// and as large as the target screen, then switches the runtime. Windowed restores the saved
    /// rectangle and switches back. Listeners receive the outer window size and the new mode.
    /// </summary>
    private void OnWindowModeChange()
    {
      if (_fullScreen)
      {
        _wndRestoreRect = new Rectangle(_window.Location, _window.ClientSize);
        _window.TopMost = true;
        _window.Bounds = _screen.Bounds;
        _window.FormBorderStyle = FormBorderStyle.None;
        _window.ClientSize = _screen.Bounds.Size;
        _runtime.SwitchToFullscreen(_screen.Bounds.Width, _screen.Bounds.Height);
        if (this.WindowModeChanging != null)
        {
          this.WindowModeChanging(new WindowModeEventArgs(_window.Size, WindowMode.FullScreeen));
        }
      }
      else
      {
        _window.TopMost = false;
        _window.FormBorderStyle = FormBorderStyle.Sizable;
        _window.Location = _wndRestoreRect.Location;
        _window.ClientSize = _wndRestoreRect.Size;
        _runtime.SwitchToWindowed(_wndRestoreRect.Width, _wndRestoreRect.Height);
        if (this.WindowModeChanging != null)
        {
          this.WindowModeChanging(new WindowModeEventArgs(_window.Size, WindowMode.Windowed));
        }
      }
    }


    /// <summary>
    /// Restores the saved windowed location and client size whatever mode the runtime reports.
    /// </summary>
    private void _runtime_WindowModeChange(WindowMode windowMode)
    {
      if (_window != null)
      {
        _window.Location = _wndRestoreRect.Location;
        _window.ClientSize = _wndRestoreRect.Size;
      }
    }

    #endregion Private Methods


    #region Event Handlers

    /// <summary>
    /// Ends the loop; Run then disposes the window and the runtime.
    /// </summary>
    private void window_FormClosing(object sender, FormClosingEventArgs e)
    {
      _doRendering = false;
    }

    #endregion Event Handlers

  }
}
