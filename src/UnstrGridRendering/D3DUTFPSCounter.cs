using System;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
	/// <summary>
	/// FPS counter
	/// </summary>
	public class D3DUTFPSCounter
	{
		private int lastTickCount;
		private int frameCount;
		private int fps;

		/// <summary>
		/// Create object and initialize
		/// </summary>
		public D3DUTFPSCounter() 
		{
			Reset();
		}

		/// <summary>
		/// Reset FPS counters
		/// </summary>
		public void Reset()
		{
			this.lastTickCount = Environment.TickCount;
			this.fps = 0;
			this.frameCount = 0;
		}

		/// <summary>
		/// Update FPS
		/// </summary>
		public void Update()
		{
			frameCount++;
			// fps holds the frame count of the last interval longer than one second, so it reads 0
			// until the first interval ends. Int subtraction keeps the difference right when
			// TickCount wraps.
			if(Environment.TickCount - lastTickCount > 1000)
			{
				lastTickCount = Environment.TickCount;
				fps = frameCount;
				frameCount = 0;
			}
		}

		/// <summary>
		/// Return current value of FPS
		/// </summary>
		/// <returns>Current FPS</returns>
		public int GetFPS()
		{
			return fps;
		}
	}
}
