/*
 * Searches for the next parameter vector by probing each parameter around the current point and
 * fitting a local rate-distortion model per parameter. NextStep first measures rate and distortion
 * at the given vector through the PES output and input calls. For every parameter it then narrows
 * the probe steps, lets EvalParam probe left and right and fit an exponential slope model, and
 * lets CheckSlope decide whether that parameter joins the solve. The PES target mode picks the
 * solver that turns the fitted models into per-parameter increments. Init must run first, since it
 * sizes every per-parameter array, and probe steps carry over between NextStep calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Jaldefen.Fennonia.Compression
{
    class PESOptimizerD : IOptimizer
    {
        PES _pes;
        int _N;
        /// <summary>
        /// The point probes are taken around. Init stores the caller's array itself, not a copy, so
        /// later writes by the caller to that array are seen here.
        /// </summary>
        double[] _current;
        double[] _output;
        /// <summary>
        /// Current left and right probe distances: EvalParam widens them and NextStep narrows them,
        /// while _step stays the unit of both changes.
        /// </summary>
        double[] _stepL;
        double[] _stepR;
        double[] _step;
        double[] _min;
        double[] _max;
        bool[] _ints;

        /// <summary>
        /// Left, right and distance-weighted slopes (distortion change per rate change) from the
        /// last EvalParam.
        /// </summary>
        double[] _s1;
        double[] _s2;
        double[] _s;

        /// <summary>
        /// Per-parameter model fitted in EvalParam: slope ratio and difference, the exponential
        /// slope model a·b^x, and rate, distortion and slope change per unit of parameter.
        /// </summary>
        double[] _fs;
        double[] _ds;
        double[] _a;
        double[] _b;
        double[] _kr;
        double[] _kd;
        double[] _ks;

        /// <summary>
        /// Midpoints of the left and right probe intervals, the positions the left and right slopes
        /// are attributed to.
        /// </summary>
        double[] _p1;
        double[] _p2;

        /// <summary>
        /// Rate and distortion differences across the left and right probe intervals, each taken as
        /// the right end minus the left end.
        /// </summary>
        double[] _r1;
        double[] _r2;
        double[] _d1;
        double[] _d2;
        /// <summary>
        /// Rate and distortion measured at the vector passed to the last NextStep.
        /// </summary>
        double _rate;
        double _dist;
        public double Bitrate { get { return _rate; } }
        public double Distortion { get { return _dist; } }
        public double[] Slopes { get { return _s; } }
        public double[] SlopesLeft { get { return _s1; } }
        public double[] SlopesRight { get { return _s2; } }

        public PESOptimizerD(PES pes)
        {
            _pes = pes;
        }
        
        public void Init(double[] initial, double[] step, double[] minimal, double[] maximal, bool[] integers)
        {
            _N = initial.Length;
            _current = initial;
            _min = minimal;
            _max = maximal;
            _ints = integers;
            _step = step;
            // The probe steps start equal to the given step and are kept in their own arrays, so
            // widening them leaves _step intact as the increment unit.
            _stepL = new double[_N];
            _stepR = new double[_N];
            step.CopyTo(_stepL, 0);
            step.CopyTo(_stepR, 0);
            _output = new double[_N];
            _s = new double[_N];
            _s1 = new double[_N];
            _s2 = new double[_N];
            _r1 = new double[_N];
            _r2 = new double[_N];
            _d1 = new double[_N];
            _d2 = new double[_N];
            _fs = new double[_N];
            _ds = new double[_N];
            _a = new double[_N];
            _b = new double[_N];
            _kd = new double[_N];
            _kr = new double[_N];
            _ks = new double[_N];
            _p1 = new double[_N];
            _p2 = new double[_N];
        }

        private void EvalParam(int i)
        {
            double stepl;
            double stepr;
            // choose larger step for new iteration
            double tmpstepl = Math.Max(_stepL[i], _stepR[i]);
            double tmpstepr = tmpstepl;
            // Each failed attempt widens both probes by one unit of _step and retries. The loop
            // ends only with a usable slope, or with the exception once the step exceeds the
            // parameter range.
            while (true)
            {
                if (tmpstepl > _max[i] - _min[i])
                    throw new Core.FennoniaException(_pes, "PES: the probes of parameter " + i + " reach both of its bounds without a usable slope.");

                if (_ints[i])
                {
                    stepl = Math.Round(tmpstepl);
                    stepr = Math.Round(tmpstepr);
                }
                else
                {
                    stepl = tmpstepl;
                    stepr = tmpstepr;
                }

                // at a bound probe on the other side only, the far probe at twice the step
                if (_current[i] <= _min[i]) { stepl = -stepr; stepr += stepr; }
                // At the lower bound, step 2 gives stepl -2 and stepr 4, so the probes land at
                // current+2 and current+4. The upper-bound case mirrors this, with both probes
                // below current.
                if (_current[i] >= _max[i]) { stepr = -stepl; stepl += stepl; }

                // Clamping keeps each probe inside the range, which can leave the two probe
                // intervals unequal. The midpoints and the weighted slope below allow for that.
                if ((_current[i] - stepl) < _min[i])
                    stepl = _current[i] - _min[i];
                // quantize with slightly lower step
                _current.CopyTo(_output, 0);
                _output[i] -= stepl;
                _p1[i] = 0.5 * (_output[i] + _current[i]);
                // SetOutputVal followed by GetInputs yields the rate and distortion of the probed
                // vector. Every measurement here uses this pair.
                _pes.SetOutputVal(_output);
                double rate1, dist1;
                _pes.GetInputs(out rate1, out dist1);


                if ((_current[i] + stepr) > _max[i])
                    stepr = _max[i] - _current[i];
                // quantize with slightly upper step
                _current.CopyTo(_output, 0);
                _output[i] += stepr;
                _p2[i] = 0.5 * (_output[i] + _current[i]);
                _pes.SetOutputVal(_output);
                double rate2, dist2;
                _pes.GetInputs(out rate2, out dist2);
                Console.Write("  parameter {0}: left={1:0.0000}, right={2:0.0000};", i, stepl, stepr);

                // compute differentials
                _r1[i] = _rate - rate1;
                _r2[i] = rate2 - _rate;
                _d1[i] = _dist - dist1;
                _d2[i] = dist2 - _dist;
                // with both probes on one side of a bound r1 and r2 differ in sign
                double f = (_r1[i] * _d2[i] - _r2[i] * _d1[i]) * Math.Sign(stepl * stepr);
                // f is the cross product of the two (rate, distortion) differences, and a positive
                // value means the curve bends the expected way. The sign factor undoes the
                // reversal when both probes sit on one side, where stepl and stepr differ in sign.
                // Example: r1=2, d1=-4, r2=1, d2=-1 gives f = 2·(-1) - 1·(-4) = 2, which is
                // accepted.
                if (Math.Abs(f) < 2 * Core.Globals.EpsilonDoubleImplicit)
                {
                    // no change in rate and distortion, we need increase step
                    tmpstepl += _step[i];
                    tmpstepr += _step[i];
                    Console.WriteLine(" constant slope, increasing step...");
                }
                else if (f < 0)
                {
                    // the value must be wrong, nad/or step is too small
                    tmpstepl += _step[i];
                    tmpstepr += _step[i];
                    Console.WriteLine(" concave RD curve, increasing step...");
                }
                else
                {

                    // compute slopes
                    _s1[i] = _d1[i] / _r1[i];
                    _s2[i] = _d2[i] / _r2[i];
                    // Each side's slope is weighted by the other side's step, so the shorter
                    // interval counts more. With stepl 1, stepr 3, s1 -2 and s2 -1, s = (3·-2 +
                    // 1·-1)/4 = -1.75.
                    double sum = stepl + stepr;
                    _s[i] = (stepr * _s1[i] + stepl * _s2[i]) / sum;
                    // find slope-is-power-function factor
                    _fs[i] = _s1[i] / _s2[i];
                    _ds[i] = _s2[i] - _s1[i];
                    // A negative ratio means the two slopes differ in sign, which the exponential
                    // model below cannot fit.
                    if (_fs[i] < 0)
                    {
                        // wrong slope sign, increase step to get better estimate
                        tmpstepl += _step[i];
                        tmpstepr += _step[i];
                        Console.WriteLine(" slope sign mismatch, increasing step...");
                    }
                    else
                    {
                        // compute parameters of exponential approximations of 
                        // rate and distortion functions
                        _a[i] = _s1[i] * Math.Pow(_fs[i], _p1[i] / (_p2[i] - _p1[i]));
                        // The slope is modelled as a·b^x through (p1, s1) and (p2, s2), giving b =
                        // (s1/s2)^(1/(p1-p2)) and a = s1·b^(-p1). Example: p1 9.5, p2 10.5, s1 -2
                        // and s2 -1 give b 0.5 and a = -2·2^9.5, so a·b^10.5 = -1.
                        _b[i] = Math.Pow(_fs[i], 1.0 / (_p1[i] - _p2[i]));
                        // kr and kd average the rate and distortion change per unit of parameter
                        // over both probes. ks is the slope difference over half the total probe
                        // span.
                        _kr[i] = 0.5 * (_r1[i] / stepl + _r2[i] / stepr);
                        _kd[i] = 0.5 * (_d1[i] / stepl + _d2[i] / stepr);
                        _ks[i] = 2 * _ds[i] / sum;
                        Console.WriteLine(" slope OK;");
                        // step ok, quit EvalParameter
                        break;
                    }
                }
            }
            // The widened steps are kept, unrounded and before any bound adjustment, as the
            // starting point for the next NextStep.
            _stepL[i] = tmpstepl;
            _stepR[i] = tmpstepr;
        }

        /// <summary>
        /// Reports whether parameter i can enter the model-based solve, which needs both slopes
        /// negative; that also makes a negative. Otherwise res[i] is preset to a probe-sized move,
        /// rightward if distortion fell to the right and leftward if not. The solvers skip such
        /// entries, except the target parameter in StepParameter, which is set to 0.
        /// </summary>
        private bool CheckSlope(double[] res, int i)
        {
            if (_s1[i] < 0 && _s2[i] < 0)
                return true;

            // Update step value is unsuitable for search. 
            if (_d2[i] < 0)
            {
                res[i] = _stepR[i];
            }
            else
            {
                res[i] = -_stepL[i];
            }
            return false;
        }

        /// <summary>
        /// Moves each processed parameter to where its modelled slope a·b^x equals the target
        /// slope, x = log_b(target/a). The result is returned as an increment from the current
        /// value.
        /// </summary>
        private double[] StepSlope(double[] res, bool[] proc)
        {
            double target = _pes.TargetValue;
            // apply optimalization step for each parameter
            for (int i = 0; i < _N; i++)
            {
                if (!proc[i])
                    continue;
                // get estimated quantization step for given slope (target value)
                // step = \left[ \ln_b \frac{slope}{a} \right] Q
                res[i] = Math.Log(target / _a[i], _b[i]) - _current[i];
                if (_ints[i])
                    res[i] = Math.Round(res[i]);
            }
            return res;
        }

        /// <summary>
        /// Finds one common log-slope L for all processed parameters such that the linearised rate
        /// change Σ kr·Δx meets the target. With r = ln(-a·b^x) and Δx = (L - r)/ln b, the sum
        /// gives L·bnom - knom = tmpr, so L = (tmpr + knom)/bnom. Because a is negative for
        /// processed parameters, the log argument is positive.
        /// </summary>
        private double[] StepRate(double[] res, bool[] proc)
        {
            // desired increment to get target rate value
            double tmpr = _pes.TargetValue - _rate;
            double bnom = 0;
            double knom = 0;
            // local value: log ( -a b^(x) )
            double[] r = new double[_N];
            for (int i = 0; i < _N; i++)
            {
                if (!proc[i])
                    continue;
                r[i] = Math.Log(-_a[i] * Math.Pow(_b[i], _current[i]));
                bnom += _kr[i] / Math.Log(_b[i]);
                knom += _kr[i] * r[i] / Math.Log(_b[i]);
            }
            // solve linear equation
            for (int i = 0; i < _N; i++)
            {
                if (!proc[i])
                    continue;

                res[i] = (((tmpr + knom) / bnom) - r[i]) / Math.Log(_b[i]);
                if (_ints[i])
                    res[i] = Math.Round(res[i]);
            }
            return res;
        }

        /// <summary>
        /// Same equal-slope solve as StepRate, using the distortion per unit kd and the distortion
        /// gap in place of their rate counterparts.
        /// </summary>
        private double[] StepDistortion(double[] res, bool[] proc)
        {
            // desired increment to get target distortion value
            double tmpd = _pes.TargetValue - _dist;
            double bnom = 0;
            double knom = 0;
            // local value: log ( -a b^(x) )
            double[] d = new double[_N];
            for (int i = 0; i < _N; i++)
            {
                if (!proc[i])
                    continue;
                d[i] = Math.Log(-_a[i] * Math.Pow(_b[i], _current[i]));
                bnom += _kd[i] / Math.Log(_b[i]);
                knom += _kd[i] * d[i] / Math.Log(_b[i]);
            }
            // solve linear equation
            for (int i = 0; i < _N; i++)
            {
                if (!proc[i])
                    continue;
                res[i] = (((tmpd + knom) / bnom) - d[i]) / Math.Log(_b[i]);
                if (_ints[i])
                    res[i] = Math.Round(res[i]);
            }
            return res;
        }

        /// <summary>
        /// Reads the target value as a parameter index and holds that parameter fixed at increment
        /// 0. Every other processed parameter moves so its modelled slope matches the fixed one's
        /// weighted slope. If the target failed CheckSlope, the mean slope over the processed
        /// parameters is used instead.
        /// </summary>
        private double[] StepParameter(double[] res, bool[] proc)
        {
            // index of parameter to be targeted
            int ti = (int)Math.Round(_pes.TargetValue);

            // use slope of targeted parameter; if unsuitable, use central value
            double a = _s[ti];
            int cnt = 0;

            if (!proc[ti])
            {
                a = 0;
                for (int i = 0; i < _N; i++)
                {
                    if (!proc[i])
                        continue;
                    a += _s[i];
                    cnt++;
                }
                a /= cnt;
            }

            for (int i = 0; i < _N; i++)
            {
                if (i == ti)
                {
                    res[i] = 0;
                    continue;
                }

                if (!proc[i])
                    continue;

                res[i] = Math.Log(a / _a[i], _b[i]) - _current[i];
                if (_ints[i])
                    res[i] = Math.Round(res[i]);
            }
            return res;
        }

        /// <summary>
        /// Returns increments from the current values, not absolute values. Unprocessed parameters
        /// carry CheckSlope's fallback move, and an unknown target mode yields null.
        /// </summary>
        public double[] NextStep(double[] current)
        {
            _pes.SetOutputVal(current);
            _pes.GetInputs(out _rate, out _dist);
            // next optimal configuration
            double[] res = new double[_N];
            // slope sign mismatch => do not process
            bool[] proc = new bool[_N];

            // evaluate parameters
            for (int i = 0; i < _N; i++)
            {
                // decrease step
                if (_step[i] > 0)
                {
                    // Probe steps shrink by a fifth of the unit on each call but never below one
                    // unit; for example, unit 1 and stepL 3 give 2.8. For a negative unit, Min
                    // keeps the same limit.
                    _stepL[i] = Math.Max(_step[i], _stepL[i] - 0.2 * _step[i]);
                    _stepR[i] = Math.Max(_step[i], _stepR[i] - 0.2 * _step[i]);
                }
                else
                {
                    _stepL[i] = Math.Min(_step[i], _stepL[i] - 0.2 * _step[i]);
                    _stepR[i] = Math.Min(_step[i], _stepR[i] - 0.2 * _step[i]);
                }
                // find optimal step evaluation step
                EvalParam(i);
                // CheckSlope must follow EvalParam because it reads the slopes and differences
                // that call just produced for i.
                proc[i] = CheckSlope(res, i);
            }

            // compute parameters for optimal configuration and expected change
            switch (_pes.TargetQuantity)
            {
                case PES.PESMode.Slope: return StepSlope(res, proc);
                case PES.PESMode.Bitrate: return StepRate(res, proc);
                case PES.PESMode.Distortion: return StepDistortion(res, proc);
                case PES.PESMode.Parameter: return StepParameter(res, proc);
                default: return null;
            }
        }
    }
}
