/*
 * Declares an iterative search: Init takes start values, steps, bounds and integer flags, and
 * NextStep maps current values onward.
 */
namespace Jaldefen.Fennonia.Compression
{
    interface IOptimizer
    {
        double Bitrate { get; }
        double Distortion { get; }

        double[] Slopes { get; }

        double[] SlopesLeft { get; }
        double[] SlopesRight { get; }

        void Init(double[] initial, double[] step, double[] minimal, double[] maximal, bool[] integers);
        double[] NextStep(double[] current);
    }
}
