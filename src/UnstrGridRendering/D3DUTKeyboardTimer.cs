using System;
using System.Collections.Generic;
using Jaldefen.Graphics.D3DUT;

namespace Jaldefen.Fennonia.UnstrGridRendering
{
    /// <summary>
    /// A held key together with the tick at which it fires next.
    /// </summary>
    public struct KeyInfo
    {
        public Key KeyCode;
        public long Time;

        public KeyInfo(Key keyCode, long time)
        {
            KeyCode = keyCode;
            Time = time;
        }
    }

    /// <summary>
    /// Keyboard timer
    /// </summary>
    public class D3DUTKeyboardTimer
    {
        List<KeyInfo> pressedKeys;              // pressed key
        /// <summary>
        /// Measured in DateTime ticks of 100 ns, so 1 ms is 10000.
        /// </summary>
        int delay;                              // delay time value

        /// <summary>
        /// KeyPress event
        /// </summary>
        public KeyPressDelegate KeyPress;

        /// <summary>
        /// Initialize an instance
        /// </summary>
        /// <param name="delay">delay time value</param>
        public D3DUTKeyboardTimer(int delay)
        {
            this.delay = delay;
            pressedKeys = new List<KeyInfo>();
        }

        /// <summary>
        /// Add a pressed key to List
        /// </summary>
        /// <param name="keyCode">Key code</param>
        public void KeyDown(Key keyCode)
        {
            // Pressing a key again before KeyUp adds a second entry, which repeats on its own.
            pressedKeys.Add(new KeyInfo(keyCode, DateTime.Now.Ticks));
        }

        /// <summary>
        /// Update
        /// </summary>
        public void Update()
        {
            // Check all keys
            for (int i = 0; i < pressedKeys.Count; i++)
            {
                // The next fire time advances from the scheduled time, not from now. Re-added
                // entries are checked again in the same loop, so a late Update catches up: 3500
                // ticks late with delay 1000 fires three times.
                if (DateTime.Now.Ticks - pressedKeys[i].Time > delay)
                {
                    // KeyPress must be assigned before Update runs while keys are held.
                    KeyPress.Invoke(pressedKeys[i].KeyCode);

                    pressedKeys.Add(new KeyInfo(pressedKeys[i].KeyCode, pressedKeys[i].Time + delay));
                    pressedKeys.Remove(pressedKeys[i]);
                    // Steps back so the entry moved into this slot is not skipped.
                    i--;
                }
            }
        }

        /// <summary>
        /// Remove a pressed key from List
        /// </summary>
        /// <param name="keyCode">Key code</param>
        public void KeyUp(Key keyCode)
        {
            for (int i = 0; i < pressedKeys.Count; i++)
            {
                if (pressedKeys[i].KeyCode == keyCode)
                {
                    pressedKeys.Remove(pressedKeys[i]);
                    // Removes every entry for the key, including duplicates from repeated KeyDown.
                    i--;
                }
            }
        }
    }
}
