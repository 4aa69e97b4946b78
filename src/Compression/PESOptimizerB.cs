/*
 * Searches for parameter changes that bring the rate–distortion slopes of several parameters into
 * balance, measuring each candidate point through a PES object. Init stores the starting point,
 * base step widths, bounds and integer flags. Each NextStep call measures bitrate and distortion
 * at the given point, then probes every parameter on both sides in EvalParam to estimate its
 * distortion-per-rate slope and local derivatives. One of four step rules, chosen by the PES
 * target quantity, then returns a step that moves a single parameter. Init must run before
 * NextStep, and the probe widths found in one call carry over to the next.
 */
namespace Jaldefen.Fennonia.Compression
{
    class PESOptimizerB : IOptimizer
    {
        private PES _pes;

        /// <summary>
        /// Point around which EvalParam probes; Init keeps a reference to the caller's array rather
        /// than a copy.
        /// </summary>
        private int _N;
        private double[] _current;

        private double[] _output;

        /// <summary>
        /// Adaptive probe widths below and above the current value; _step holds the base widths
        /// that bound them from below and serve as the retry increment.
        /// </summary>
        private double[] _stepL;
        private double[] _stepR;
        private double[] _step;
        private double[] _min;
        private double[] _max;
        private bool[] _ints;

        private double[] _sl;
        private double[] _slL;
        private double[] _slR;

        /// <summary>
        /// Per parameter: _ds is the slope's rise from left to right, _ks that rise per unit of
        /// parameter, and _kr and _kd the average rate and distortion change per unit.
        /// </summary>
        private double[] _ds;
        private double[] _ks;
        private double[] _kd;
        private double[] _kr;

        /// <summary>
        /// Measured at the start of NextStep; EvalParam takes its differences against these values.
        /// </summary>
        private double _rate;
        private double _dist;

        public double Bitrate { get { return _rate; } }
        public double Distortion { get { return _dist; } }

        public double[] Slopes { get { return _sl; } }
        public double[] SlopesLeft { get { return _slL; } }
        public double[] SlopesRight { get { return _slR; } }

        public void Init(double[] initial, double[] step, double[] minimal, double[] maximal, bool[] integers)
        {
            _N = initial.Length;
            _current = initial;
            _min = minimal;
            _max = maximal;
            _ints = integers;

            _step = step;
            _stepL = new double[_N];
            _stepR = new double[_N];
            step.CopyTo(_stepL, 0);
            step.CopyTo(_stepR, 0);

            _output = new double[_N];

            _sl = new double[_N];
            _slL = new double[_N];
            _slR = new double[_N];

            _ds = new double[_N];
            _ks = new double[_N];
            _kd = new double[_N];
            _kr = new double[_N];
        }

        /// <summary>
        /// Probes one parameter at current - stepL and current + stepR, clamped to its bounds. It
        /// keeps widening the probe width by the base step until the combined slope is negative and
        /// rises from left to right. It throws when both probes already sit on the bounds and no
        /// usable slope is found.
        /// </summary>
        private void EvalParam(int index)
        {
            double stepL, stepR;
            double stepConst = System.Math.Max(_stepL[index], _stepR[index]);

            while (true)
            {
                double rateL, rateR;
                double distL, distR;
                double rateDiffL;
                double rateDiffR;
                double distDiffL;
                double distDiffR;
                double step;

                if (_ints[index])
                {
                    stepL = System.Math.Round(stepConst);
                    stepR = System.Math.Round(stepConst);
                }
                else
                {
                    stepL = stepConst;
                    stepR = stepConst;
                }

                // A probe clamped onto the bound can have zero width; its rate then equals _rate,
                // and the one-sided branch below uses only the other side.
                if (_current[index] - stepL < _min[index]) stepL = _current[index] - _min[index];

                _current.CopyTo(_output, 0);
                _output[index] -= stepL;
                _pes.SetOutputVal(_output);
                _pes.GetInputs(out rateL, out distL);

                if (_current[index] + stepR > _max[index]) stepR = _max[index] - _current[index];

                _current.CopyTo(_output, 0);
                _output[index] += stepR;
                _pes.SetOutputVal(_output);
                _pes.GetInputs(out rateR, out distR);

                System.Console.Write("  parameter {0}: left={1:0.0000}, right={2:0.0000};", index, stepL, stepR);

                //rate is smaller on the left
                rateDiffL = _rate - rateL;
                //rate is bigger on the right
                rateDiffR = rateR - _rate;

                distDiffL = _dist - distL;
                distDiffR = distR - _dist;

                // Example: rate 10 and distortion 5 at the current point, with 8 and 6 on the
                // left, give a left slope of (5 - 6) / (10 - 8) = -0.5.
                _slL[index] = distDiffL / rateDiffL;
                _slR[index] = distDiffR / rateDiffR;

                step = stepL + stepR;

                if (System.Math.Abs(rateDiffL) < Jaldefen.Fennonia.Core.Globals.EpsilonDoubleImplicit)
                {
                    if (System.Math.Abs(rateDiffR) < Jaldefen.Fennonia.Core.Globals.EpsilonDoubleImplicit)
                    {
                        if (stepL == _current[index] - _min[index] && stepR == _max[index] - _current[index])
                            throw new Jaldefen.Fennonia.Core.FennoniaException(_pes, "PES: the probes of parameter " + index + " reach both of its bounds without a usable slope.");
                        stepConst += _step[index];
                        System.Console.WriteLine(" constant rate, increasing step...");
                        continue;
                    }

                    // Only the right probe changed the rate, so its slope stands for both sides,
                    // and negating it keeps _ds positive exactly when that slope is negative.
                    _sl[index] = _slR[index];
                    _slL[index] = _slR[index];
                    _ds[index] = -_slR[index];
                    System.Console.Write(" right OK;");
                }
                else if (System.Math.Abs(rateDiffR) < Jaldefen.Fennonia.Core.Globals.EpsilonDoubleImplicit)
                {
                    _sl[index] = _slL[index];
                    _slR[index] = _slL[index];
                    _ds[index] = -_slL[index];
                    System.Console.Write(" left OK;");
                }
                else
                {
                    // Weights each side by the opposite width: stepL 1, stepR 3, left slope -2 and
                    // right slope -1 give (3 * -2 + 1 * -1) / 4 = -1.75.
                    _sl[index] = (stepR * _slL[index] + stepL * _slR[index]) / step;
                    _ds[index] = _slR[index] - _slL[index];
                    System.Console.Write(" both OK;");
                }

                if (_ds[index] <= 0 || _sl[index] >= 0) {
                    if (stepL == _current[index] - _min[index] && stepR == _max[index] - _current[index])
                        throw new Jaldefen.Fennonia.Core.FennoniaException(_pes, "PES: the probes of parameter " + index + " reach both of its bounds without a usable slope.");
                    stepConst += _step[index];
                    System.Console.WriteLine(" bad slope, increasing step...");
                    continue;
                }

                // Derivatives per unit of parameter over the whole probe span; the step rules
                // divide by _ks to estimate how far to move.
                _kr[index] = (rateDiffL + rateDiffR) / step;
                _kd[index] = (distDiffL + distDiffR) / step;
                _ks[index] = 2 * _ds[index] / step;

                System.Console.WriteLine(" slope OK;");

                break;
            }

            // The accepted width carries over; NextStep shrinks it by a fifth of the base step per
            // call, never below the base step.
            _stepL[index] = stepConst;
            _stepR[index] = stepConst;
        }

        /// <summary>
        /// Moves the parameter whose slope lies farthest from the target slope so that its slope
        /// reaches the mean of the other slopes, assuming the slope changes linearly at rate _ks.
        /// </summary>
        private double[] StepSlope()
        {
            double val;
            double max = 0;
            double av = 0;
            int idmax = 0;

            for (int i = 0; i < _N; ++i)
            {
                val = System.Math.Abs(_sl[i] - _pes.TargetValue);
                if (val > max)
                {
                    max = val;
                    idmax = i;
                }
            }

            for (int i = 0; i < _N; ++i)
            {
                if (i != idmax) av += _sl[i];
            }
            av /= _N - 1;

            double[] steps = new double[_N];
            for (int i = 0; i < _N; ++i)
                steps[i] = 0;

            steps[idmax] = (av - _sl[idmax]) / _ks[idmax];

            if (_ints[idmax]) steps[idmax] = System.Math.Round(steps[idmax]);

            return steps;
        }

        /// <summary>
        /// If the rate must fall, picks the parameter with the largest slope, otherwise the one
        /// with the smallest.
        /// </summary>
        private double[] StepRate()
        {
            double val;
            double av = 0;
            double df = _pes.TargetValue - _rate;
            double ex = _sl[0];
            int idex = 0;

            for (int i = 1; i < _N; ++i)
            {
                val = _sl[i];
                if (df < 0)
                {
                    if (val > ex)
                    {
                        ex = val;
                        idex = i;
                    }
                }
                else
                {
                    if (val < ex)
                    {
                        ex = val;
                        idex = i;
                    }
                }
            }

            for (int i = 0; i < _N; ++i)
            {
                if (i != idex) av += _sl[i];
            }
            av /= _N - 1;

            double[] steps = new double[_N];
            for (int i = 0; i < _N; ++i)
                steps[i] = 0;
            // Blend factor in [0, 1): a relative rate error of 0.1 gives atan(1) / (pi / 2) = 0.5,
            // so large errors favour the rate correction df / _kr and small errors favour slope
            // equalization.
            double k = System.Math.Atan(10 * System.Math.Abs(df / _pes.TargetValue)) / (System.Math.PI / 2);
            steps[idex] = k * (df / _kr[idex]) + (1 - k) * ((av - _sl[idex]) / _ks[idex]);

            if (_ints[idex]) steps[idex] = System.Math.Round(steps[idex]);

            return steps;
        }

        /// <summary>
        /// Picks the smallest slope when distortion must fall and the largest otherwise; the step
        /// only equalizes slopes, and the distortion error does not set its size.
        /// </summary>
        private double[] StepDistortion()
        {
            double val;
            double av = 0;
            double df = _pes.TargetValue - _dist;
            double ex = _sl[0];
            int idex = 0;

            for (int i = 1; i < _N; ++i)
            {
                val = _sl[i];
                if (df < 0)
                {
                    if (val < ex)
                    {
                        ex = val;
                        idex = i;
                    }
                }
                else
                {
                    if (val > ex)
                    {
                        ex = val;
                        idex = i;
                    }
                }
            }

            for (int i = 0; i < _N; ++i)
            {
                if (i != idex) av += _sl[i];
            }
            av /= _N - 1;

            double[] steps = new double[_N];
            for (int i = 0; i < _N; ++i)
                steps[i] = 0;

            steps[idex] = (av - _sl[idex]) / _ks[idex];

            if (_ints[idex]) steps[idex] = System.Math.Round(steps[idex]);

            return steps;
        }

        /// <summary>
        /// The rounded target value is the index of a reference parameter, and the parameter whose
        /// slope differs most from the reference slope is moved toward it.
        /// </summary>
        private double[] StepParameter()
        {
            double val;
            double max = 0;
            int idmax = 0;
            int idmin = (int)System.Math.Round(_pes.TargetValue);
            double av = _sl[idmin];

            for (int i = 0; i < _N; ++i)
            {
                val = System.Math.Abs(_sl[i] - av);
                if (val > max)
                {
                    max = val;
                    idmax = i;
                }
            }

            double[] steps = new double[_N];
            for (int i = 0; i < _N; ++i)
                steps[i] = 0;
            steps[idmax] = (av - _sl[idmax]) / _ks[idmax];

            if (_ints[idmax]) steps[idmax] = System.Math.Round(steps[idmax]);

            return steps;
        }

        /// <summary>
        /// Returns a step vector with a single nonzero entry, or null for an unhandled target
        /// quantity.
        /// </summary>
        public double[] NextStep(double[] current)
        {
            _pes.SetOutputVal(current);
            _pes.GetInputs(out _rate, out _dist);

            for (int i = 0; i < _N; ++i)
            {
                // Example: base width 1.0 and last width 3.0 give max(1.0, 2.8) = 2.8.
                _stepL[i] = System.Math.Max(_step[i], _stepL[i] - 0.2 * _step[i]);
                _stepR[i] = System.Math.Max(_step[i], _stepR[i] - 0.2 * _step[i]);
                EvalParam(i);
            }

            switch (_pes.TargetQuantity)
            {
                case PES.PESMode.Slope:
                    return StepSlope();
                case PES.PESMode.Bitrate:
                    return StepRate();
                case PES.PESMode.Distortion:
                    return StepDistortion();
                case PES.PESMode.Parameter:
                    return StepParameter();
                default:
                    return null;
            }
        }

        public PESOptimizerB(PES pes) {
            _pes = pes;
        }
    }
}
