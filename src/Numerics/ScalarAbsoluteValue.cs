/*
 * Outputs the absolute value of the Scalar on Arg, republishing the stored result when neither
 * inputs nor user settings changed.
 */
using System;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Numerics
{
    /// <summary>
    /// Compute the aboslute value of the input.
    /// </summary>
    [PortInfo("Arg", "First argument")]
    [PortInfo("Result", "Result of the Abs operation")]
    class ScalarAbsoluteValue : Module
    {
        /// <summary>
        /// Kept between runs so a skipped execution can resend it.
        /// </summary>
        Scalar result;

        public ScalarAbsoluteValue()
        {
            AddInPort("Arg", typeof(Scalar));
            AddOutPort("Result", typeof(Scalar));
        }

        public override void Execute()
        {
            if (IsAllDataSame() && IsAllUserSettingsSame())
            {
                WriteDebug("Skip execution", "nothing changed");
                ProgressInfo(1.0);
                // The true flag goes with the reused value, as on FileCount's cached path.
                SetOutput("Result", result, true);
            }
            else
            {
                Scalar a = (Scalar)GetInput("Arg");

                // Goes through float, so an Arg of -2.5 gives 2.5.
                result = (Scalar)Math.Abs((float)a);

                ProgressInfo(1.0);

                SetOutput("Result", result);
            }
        }
    }
}
