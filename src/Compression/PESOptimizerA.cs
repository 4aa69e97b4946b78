/*
 * Computes the next parameter vector for the PES module by probing each parameter on both sides of
 * its current value, estimating rate–distortion slopes and solving a linear system. Init fixes the
 * dimension and the bounds. Each NextStep evaluates the current point, calls EvalParam for every
 * parameter and picks the most negative slope as the leading parameter. It then builds one row per
 * parameter plus a target row chosen by the PES mode. Each probe sets the outputs through
 * SetOutputVal and then reads rate and distortion back with GetInputs.
 */
using System;
using System.Collections.Generic;
using MathNet.Numerics.LinearAlgebra;
using Jaldefen.Fennonia.Core;

namespace Jaldefen.Fennonia.Compression
{
    class PESOptimizerA : IOptimizer
    {

        PES _pes;
        int _N;
        double[] _current;
        double[] _output;
        double[] _step;
        double[] _min;
        double[] _max;
        double[] _sl, _slL, _slR;
        double[] _ds;
        double[] _ks, _kd, _kr;
        double _rate, _dist;

        double[][] _aM;
        Vector _b;


        #region IOptimizer Members

        /// <summary>
        /// Rate and distortion of the point evaluated in the last NextStep, followed by the
        /// per-parameter slopes EvalParam found there.
        /// </summary>
        public double Bitrate 
        { get { return _rate; } }
        public double Distortion 
        { get { return _dist; } }

        public double[] Slopes 
        { get { return _sl; } }
        public double[] SlopesLeft
        { get { return _slL; } }
        public double[] SlopesRight 
        { get { return _slR; } }

        public void Init(double[] initial, double[] step, double[] minimal, double[] maximal, bool[] integers)
        {
            // The arrays are kept by reference, not copied.
            _current = initial;
            _step = step;
            _min = minimal;
            _max = maximal;
            _N = initial.Length;

            // allocate arrays
            _output  = new double[_N];
            _sl = new double[_N];
            _slL = new double[_N];
            _slR = new double[_N];
            _ds = new double[_N];
            _ks = new double[_N];
            _kd = new double[_N];
            _kr = new double[_N];
            _aM = new double[_N][];
            for (int i = 0; i < _N; i++) _aM[i] = new double[_N];
            _b = new Vector(_N);
        }
        /// <summary>
        /// Finds a usable slope for one parameter. Probes at current − sa and current + sb, clamped
        /// to the bounds, give left and right slopes ΔD/ΔR, and when one side's rate barely changes
        /// the other side's slope is used. A result is accepted only if the slope is negative and
        /// rises from left to right. Otherwise both steps widen by one base step and the probes
        /// repeat, throwing once both probes sit on the bounds.
        /// </summary>
        void EvalParam(int index)
        {
            double sa, sb;
            double rate1, dist1, rate2, dist2;
            double dr1, dr2, dd1, dd2;
            double ds2;
            sa = sb = _step[index];

            while (true)
            {
                if (_current[index] - sa < _min[index]) sa = _current[index] - _min[index];;
                _current.CopyTo(_output, 0);
                _output[index] -= sa;
                _pes.SetOutputVal(_output);
                _pes.GetInputs(out rate1, out dist1);

                if (_current[index] + sb > _max[index]) sb = _max[index] - _current[index];
                _current.CopyTo(_output, 0);
                _output[index] += sb;
                _pes.SetOutputVal(_output);
                _pes.GetInputs(out rate2, out dist2);

                // Needs _rate and _dist of the unprobed point, which NextStep sets before calling
                // this.
                dr1 = _rate - rate1;
                dr2 = rate2 - _rate;
                dd1 = _dist - dist1;
                dd2 = dist2 - _dist;
                _slL[index] = dd1 / dr1;
                _slR[index] = dd2 / dr2;
                ds2 = sa + sb;

                if (Math.Abs(dr1) < Globals.EpsilonDoubleImplicit)
                {
                    if (Math.Abs(dr2) < Globals.EpsilonDoubleImplicit)
                    {
                        if (sa == _current[index] - _min[index] && sb == _max[index] - _current[index])
                            throw new FennoniaException(_pes, "PES: the probes of parameter " + index + " reach both of its bounds without a usable slope.");
                        sa += _step[index];
                        sb += _step[index];

                        continue;
                    }
                    _sl[index] = _slR[index];
                    _slL[index] = _slR[index];
                    _ds[index] = -_slR[index];
                }
                else
                {
                    if (Math.Abs(dr2) < Globals.EpsilonDoubleImplicit)
                    {
                        _sl[index] = _slL[index];
                        _slR[index] = _slL[index];
                        _ds[index] = -_slL[index];
                    }
                    else
                    {
                        // Each side is weighted by the opposite step. With sa = 1, sb = 3, a left
                        // slope of −4 and a right slope of −2, _sl = (3·−4 + 1·−2)/4 = −3.5 and
                        // _ds = 2.
                        _sl[index] = (sb * _slL[index] + sa * _slR[index]) / ds2;
                        _ds[index] = _slR[index] - _slL[index];
                    }
                }

                if (_ds[index] <= 0 || _sl[index] >= 0)
                {
                    if (sa == _current[index] - _min[index] && sb == _max[index] - _current[index])
                        throw new FennoniaException(_pes, "PES: the probes of parameter " + index + " reach both of its bounds without a usable slope.");
                    sa += _step[index];
                    sb += _step[index];
                    continue;
                }

                // These are the rate and distortion change per unit of parameter over the whole
                // probe span, and ks, the change of slope per unit. In the example above, ks =
                // 2·2/4 = 1.
                _kr[index] = (dr1 + dr2) / ds2;
                _kd[index] = (dd1 + dd2) / ds2;
                _ks[index] = 2.0 * _ds[index] / ds2;
                break;
            }
        }
        public double[] NextStep(double[] current)
        {
            // calculate all slopes
            // find the most stable one
            int min = -1;
            // The matrix is cleared on every call because only some entries are written below.
            for (int i = 0; i < _N; i++)
            {
                for (int j = 0; j < _N; j++)
                {
                    _aM[j][i] = 0;
                }
            }
            _pes.SetOutputVal(current);
            _pes.GetInputs(out _rate, out _dist);

            for (int i = 0; i < _N; i++)
            {
                EvalParam(i);
                // The leading parameter is the one with the most negative slope, and ties keep the
                // lower index.
                if (min < 0 || _sl[i] < _sl[min])
                    min = i;
            }

            // construct the optimization problem
            for (int i = 0; i < _N; i++)
            {
                // Reading the solution x as changes to the parameters, row i asks sl[i] +
                // ks[i]·x[i] to match sl[min] + ks[min]·x[min] when sl[i] is negative, and to
                // reach zero otherwise.
                if (i == min)
                    continue;
                _aM[i][i] = -_ks[i];
                _b[i] = _sl[i];
                if (_sl[i] < 0)
                {
                    _aM[i][min] = _ks[min];
                    _b[i] -= _sl[min];
                }
            }

            // The leading row sets the goal: its predicted slope, the predicted rate + Σ kr·x, or
            // the predicted distortion equals TargetValue. Parameter mode instead fixes x at the
            // index TargetValue rounds to, which must lie between 0 and N − 1. The system is then
            // solved with SolveRobust, and its single column is returned.
            switch (_pes.TargetQuantity)
            {
                case PES.PESMode.Slope:
                    _aM[min][min] = -_ks[min];
                    _b[min] = _sl[min] - _pes.TargetValue;
                    break;
                case PES.PESMode.Bitrate:
                    for (int i = 0; i < _N; i++)
                    {
                        _aM[min][i] = -_kr[i];
                    }
                    _b[min] = _rate - _pes.TargetValue;
                    break;
                case PES.PESMode.Distortion:
                    for (int i = 0; i < _N; i++)
                    {
                        _aM[min][i] = -_kd[i];
                    }
                    _b[min] = _dist - _pes.TargetValue;
                    break;
                case PES.PESMode.Parameter:
                    _aM[min][(int)(Math.Round(_pes.TargetValue))] = 1.0;
                    _b[min] = 0;
                    break;
            }

            // solve it
            return (double[])((new MathNet.Numerics.LinearAlgebra.Matrix(_aM)).SolveRobust(_b.ToColumnMatrix()).GetColumnVector(0));
        }
        #endregion

        public PESOptimizerA(PES pes)
        {
            _pes = pes;
        }
    }
}
