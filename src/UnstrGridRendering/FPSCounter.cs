using System;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
   public class FPSCounter
   {
      /// <summary>
      /// Tick count (in milliseconds) of the last measurement step start.
      /// </summary>
      private int lastTickCount;
      /// <summary>
      /// Frame count in current second.
      /// </summary>
      private int frameCount;
      /// <summary>
      /// Frame count of the last full second step.
      /// </summary>
      private int fps;

      public FPSCounter()
      {
         Reset();
      }

      /// <summary>
      /// Initialize FPS counter with start values. 
      /// </summary>
      public void Reset()
      {
         lastTickCount = Environment.TickCount;
         fps = 0;
         frameCount = 0;
      }

      /// <summary>
      /// Update FPS counter. 
      /// </summary>
      public void Update()
      {
         // Add frame in current second.
         frameCount++;
         // The difference stays correct across a TickCount wraparound, since the int subtraction
         // is unchecked. More than 1000 ms must pass before a new value is published.
         if (Environment.TickCount - lastTickCount > 1000)
         {
            // Sets start of new second and reset count value.
            lastTickCount = Environment.TickCount;
            fps = frameCount;
            frameCount = 0;
         }
      }

      /// <summary>
      /// Returns frame count of the last full second step.
      /// </summary>
      /// <returns>Number of frames of the last second.</returns>
      public int GetFPS()
      {
         // Stays 0 after construction or Reset until the first window of over one second
         // completes.
         return fps;
      }
   }
}
