/*
 * Estimates, for each parameter, how the distortion-per-rate slope changes, using compressor runs
 * on both sides of the current point. It then returns the shift that should reach the target mode
 * set on the owning PES. Each NextStep first runs the compressor at the current point through
 * SetOutputVal and GetInputs, then calls EvalParam once per parameter, which makes two more runs
 * per attempt. Each parameter's slope is modelled as a*b^p and its rate and distortion as linear
 * in p, and the Step methods solve this model. The arrays passed to Init are kept by reference, so
 * PES and this class share the current point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Compression
{
  /// <summary>
  /// PES variant with exponential model for one parameter change.
  /// </summary>
  internal class PESOptimizerC : IOptimizer
  {
    PES _pes;

    int _N;

    double[] _current, _output;
    /// <summary>
    /// Probe widths left and right of the current point, kept between NextStep calls; _step is the
    /// base step passed to Init and is never changed here.
    /// </summary>
    double[] _stepL, _stepR, _step;
    double[] _min, _max;
    bool[] _ints;

    double[] _s1, _s2, _s;

    /// <summary>
    /// Per parameter: a and b of the slope model a*b^p, rate and distortion change per unit of the
    /// parameter, and the two probe midpoints where the model is anchored.
    /// </summary>
    double[] _a, _b, _kr, _kd, _p1, _p2;
    double _rate, _dist;

    #region IOptimizer Members

    public double Bitrate
    {
      get { return _rate; }
    }

    public double Distortion
    {
      get { return _dist; }
    }

    public double[] Slopes
    {
      get { return _s; }
    }

    public double[] SlopesLeft
    {
      get { return _s1; }
    }

    public double[] SlopesRight
    {
      get { return _s2; }
    }

    /// <summary>
    /// No array is copied except step, so moves that PES makes to its current array are seen by the
    /// next NextStep.
    /// </summary>
    public void Init(
      double[] initial,
      double[] step,
      double[] minimal,
      double[] maximal,
      bool[] integers
      )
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

      _s = new double[_N];
      _s1 = new double[_N];
      _s2 = new double[_N];

      _a = new double[_N];
      _b = new double[_N];
      _kd = new double[_N];
      _kr = new double[_N];
      _p1 = new double[_N];
      _p2 = new double[_N];
    }

    private void EvalParam(int index)
    {
      double l, r;
      // Both sides start from the wider stored width, so each attempt probes symmetrically unless
      // a bound clips one side.
      double tl = Math.Max(_stepL[index], _stepR[index]);
      double tr = tl;

      do
      {
        if (tl > _max[index] - _min[index])
          throw new FennoniaException(_pes, "PES: the probes of parameter " + index + " reach both of its bounds without a usable slope.");

        if (_ints[index])
        {
          l = Math.Round(tl);
          r = Math.Round(tr);
        }
        else
        {
          l = tl;
          r = tr;
        }

        // at a bound probe on the other side only, the far probe at twice the step
        if (_current[index] <= _min[index]) { l = -r; r += r; }
        // At the upper bound both probes go below the current point, with the left one at twice
        // the step. For example, l=1 gives the right probe at current-1 and the left at current-2;
        // the line above mirrors this at the lower bound.
        if (_current[index] >= _max[index]) { r = -l; l += l; }

        // check min/max values for this parameter
        if (_current[index] - l < _min[index])
          l = _current[index] - _min[index];

        _current.CopyTo(_output, 0);
        _output[index] -= l;

        // The secant slope of each side is placed at the midpoint of its interval, e.g. current 5
        // and l 2 give p1 = 4.
        _p1[index] = 0.5 * (_output[index] + _current[index]);

        double rateL, distL;
        _pes.SetOutputVal(_output);
        _pes.GetInputs(out rateL, out distL);

        // check min/max values for this parameter
        if (_current[index] + r > _max[index])
          r = _max[index] - _current[index];

        _current.CopyTo(_output, 0);
        _output[index] += r;

        _p2[index] = 0.5 * (_output[index] + _current[index]);

        double rateR, distR;
        _pes.SetOutputVal(_output);
        _pes.GetInputs(out rateR, out distR);

        // justify slopes
        Console.Write("  parameter {0}: left={1:0.0000}, right={2:0.0000};", index, l, r);

        double dRateL = _rate - rateL;
        double dRateR = rateR - _rate;
        double dDistL = _dist - distL;
        double dDistR = distR - _dist;

        double sl = dDistL / dRateL;
        double sr = dDistR / dRateR;

        double sum = l + r;

        // This is ugly but it works. In case the step is so small that it
        // does not have any influence on the bitrate (total change equals
        // 0)...
        if (Math.Abs(dRateL) < Globals.EpsilonDoubleImplicit ||
          Math.Abs(dRateR) < Globals.EpsilonDoubleImplicit)
        {
          // ...increase the param change by one step in next run.
          tl += _step[index];
          tr += _step[index];

          Console.WriteLine(" constant rate, increasing step...");
          continue;
        }

        // Linear interpolation of the two secant slopes to the current point from their midpoints.
        // For example, l=1 and r=3 give (3*sl+sr)/4. At a bound, l is negative: l=-1, r=2 gives
        // 2*sl-sr, an extrapolation.
        _s[index] = (r * sl + l * sr) / sum;

        double rat = sl / sr;

        Console.Write(" both OK;");
        if (rat <= 1 || sl >= 0 || sr >= 0)
        {
          // Slopes are not both negative or the ratio is not greater than
          // one - this indicates linear model for this particular index. Next
          // step will yield uneven steps.
          tl += _step[index];
          tr += _step[index];

          Console.WriteLine(" bad slope, increasing step...");
          continue;
        }

        // Chosen so that a*b^p1 equals sl and a*b^p2 equals sr; rat above one with both slopes
        // negative gives a usable base b.
        _a[index] = sl * Math.Pow(rat, _p1[index] / (_p2[index] - _p1[index]));
        _b[index] = Math.Pow(rat, 1.0 / (_p1[index] - _p2[index]));

        _kr[index] = 0.5 * (dRateL / l + dRateR / r);
        _kd[index] = 0.5 * (dDistL / l + dDistR / r);

        Console.WriteLine(" slope OK;");

        break;
      } while (true);

      // The widths that worked are kept; NextStep shrinks them again before the next evaluation.
      _stepL[index] = tl;
      _stepR[index] = tr;
    }

    private double[] StepSlope()
    {
      double tr = _pes.TargetValue;
      double[] ret = new double[_N];

      for (int i = 0; i < _N; i++)
      {
        // Solves a*b^x = target for x and returns x minus the current value; the logarithm is
        // defined only when target and a share a sign.
        ret[i] = Math.Log(tr / _a[i], _b[i]) - _current[i];
        if (_ints[i]) ret[i] = Math.Round(ret[i]);
      }

      return ret;
    }

    private double[] StepRate()
    {
      double dr = _pes.TargetValue - _rate;
      double den = 0;
      double num = 0;
      double[] l = new double[_N];
      for (int i = 0; i < _N; i++)
      {
        // Log of the negated modelled slope at the current point.
        l[i] = Math.Log(-_a[i] * Math.Pow(_b[i], _current[i]));
        den += _kr[i] / Math.Log(_b[i]);
        num += _kr[i] * l[i] / Math.Log(_b[i]);
      }

      double[] ret = new double[_N];
      for (int i = 0; i < _N; i++)
      {
        // Each parameter moves to where its log-slope equals a common L. L = (dr+num)/den makes
        // the summed linear rate changes kr_i*shift_i equal dr, giving equal slopes and the target
        // rate together.
        ret[i] = ((dr + num) / den - l[i]) / Math.Log(_b[i]);
        if (_ints[i]) ret[i] = Math.Round(ret[i]);
      }

      return ret;
    }

    private double[] StepDistortion()
    {
      double dd = _pes.TargetValue - _dist;
      double den = 0;
      double num = 0;
      double[] l = new double[_N];
      for (int i = 0; i < _N; i++)
      {
        l[i] = Math.Log(-_a[i] * Math.Pow(_b[i], _current[i]));
        den += _kd[i] / Math.Log(_b[i]);
        num += _kd[i] * l[i] / Math.Log(_b[i]);
      }

      double[] ret = new double[_N];
      for (int i = 0; i < _N; i++)
      {
        ret[i] = ((dd + num) / den - l[i]) / Math.Log(_b[i]);
        if (_ints[i]) ret[i] = Math.Round(ret[i]);
      }

      return ret;
    }

    private double[] StepParameter()
    {
      int index = (int)Math.Round(_pes.TargetValue);
      // In this mode the target value is a parameter index; that parameter stays put and the
      // others are moved until their modelled slope matches its current one.
      double tr = _s[index];
      double[] ret = new double[_N];
      for (int i = 0; i < _N; i++)
      {
        if (i != index)
        {
          ret[i] = Math.Log(tr / _a[i], _b[i]) - _current[i];
          if (_ints[i]) ret[i] = Math.Round(ret[i]);
        }
        else
          ret[i] = 0;
      }

      return ret;
    }

    public double[] NextStep(double[] current)
    {
      // These rate and distortion values are the reference that every probe difference in
      // EvalParam is measured against.
      _pes.SetOutputVal(current);
      _pes.GetInputs(out _rate, out _dist);

      // Evaluation of current functional.
      for (int i = 0; i < _N; i++)
      {
        // tighten the approximation intervale... so it is more likely that
        // the interval contains the minimum
        _stepL[i] = Math.Max(_step[i], _stepL[i] - 0.2 * _step[i]);
        // The width shrinks by a fifth of the step but never below one step, e.g. step 1 and
        // stored width 3 give 2.8.
        _stepR[i] = Math.Max(_step[i], _stepR[i] - 0.2 * _step[i]);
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
      }

      return null;
    }

    #endregion

    public PESOptimizerC(PES pes)
    {
      _pes = pes;
    }
  }
}
