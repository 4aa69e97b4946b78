/*
 * Draws a legend as sprites on a Direct3D device and keeps the sprite and a LegendComposer in step
 * with device loss and reset. The constructor subscribes to the two device events that Dispose
 * later removes. Render wraps one composer pass in its own scene.
 */
using System;

using Microsoft.DirectX.Direct3D;

namespace Jaldefen.Fennonia.UnstrGridRendering.Legend
{
  public class LegendRenderer : IDisposable
  {
    private Sprite _sprite;
    private Device _device;
    private LegendComposer _composer;

    public LegendComposer Composer { get { return _composer; } }

    public LegendRenderer(Device device)
    {
      _device = device;

      _composer = new LegendComposer(_device);

      _sprite = new Microsoft.DirectX.Direct3D.Sprite(_device);

      //report each device change        
      device.DeviceReset += new System.EventHandler(device_DeviceReset);
      device.DeviceLost += new System.EventHandler(device_DeviceLost);
    }



    public void Render()
    {
      _device.BeginScene();

      // DoNotModifyRenderState and DoNotSaveState make the sprite neither set nor restore render
      // states, so the lines after End switch blending and alpha test off by hand for later
      // drawing.
      _sprite.Begin(SpriteFlags.AlphaBlend | SpriteFlags.DoNotModifyRenderState | SpriteFlags.DoNotSaveState);

      _composer.Render(_sprite);

      _sprite.End();

      _device.RenderState.AlphaBlendEnable = false;
      _device.RenderState.AlphaTestEnable = false;

      _device.EndScene();
    }






    /// <summary>
    /// Restores the sprite first, then lets the composer rebuild against the same device.
    /// </summary>
    private void device_DeviceReset(object sender, System.EventArgs e)
    {
      if (_sprite != null)
      {
        _sprite.OnResetDevice();
      }

      if (_composer != null)
      {
        _composer.OnDeviceReset(_device);
      }
    }

    //this event is fired before a device is reset
    private void device_DeviceLost(object sender, System.EventArgs e)
    {
      if (_composer != null)
      {
        _composer.OnDeviceLost(_device);
      }

      //calls internally to dispose of fonts, sprites, etc.
      if (_sprite != null && !_sprite.Disposed)
      {
        _sprite.OnLostDevice();
      }
    }



    #region IDisposable Members

    public void Dispose()
    {
      if (_sprite != null && !_sprite.Disposed)
      {
        _sprite.Dispose();
      }
      if (_device != null)
      {
        // A fresh delegate removes the handler because delegates compare equal by target and
        // method.
        _device.DeviceReset -= new System.EventHandler(device_DeviceReset);
        _device.DeviceLost -= new System.EventHandler(device_DeviceLost);
      }
      _sprite = null;
      _device = null;
    }

    #endregion



  }
}
