using System;
using Jaldefen.Fennonia.Core;

namespace Examples
{
    /// <summary>
    /// Sends the same messages through the per-target helpers, through Write with an explicit
    /// WriteTarget, and through Write with a debug level.
    /// </summary>
    class DebugLevelExample : Module
    {
        #region Methods

        public override void Execute()
        {
            // Misto Write staci pouzit WriteConsole, WriteDebug a WriteLog; Problem vznika jen u teto
            // metody protoze dve jednotlive uroven nelze slouci pomoci operatoru funkcniho or.
            this.WriteConsole("Console message", "this message goes to console window");
            this.WriteDebug("Debug message", "this message goes to debug window");
            this.WriteLog("Log message", "this message goes to ");

            // standardni pouziti bez znalosti novych metod 
            this.Write(Globals.WriteTarget.Console, "Console message", "this message goes to console window");
            this.Write(Globals.WriteTarget.Debug, "Debug message", "this message goes to debug window");
            this.Write(Globals.WriteTarget.Logging, 
                "Log message", "this message goes to " );
            // pouziti smysluplne pro potreby neoverenych modulu. Uzivatel pak zada uroven vystupu 
            // v konfiguracni sekci aplikace
            this.Write(Globals.DebugLevel0, "Debug level 0 message", "this message goes to " + 
                Globals.DebugLevel0.ToString());
            // Each level's ToString is appended to the text, so every message names the level it
            // was written at.
            this.Write(Globals.DebugLevel1, "Debug level 1 message", "this message goes to " +
                Globals.DebugLevel1.ToString());
            this.Write(Globals.DebugLevel2, "Debug level 2 message", "this message goes to " +
                Globals.DebugLevel2.ToString());
        }

        #endregion
    }
}
