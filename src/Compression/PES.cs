using System;
using System.Collections.Generic;
using System.Linq;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using System.Xml;

namespace Jaldefen.Fennonia.Compression
{
  [PortInfo("InRate",
    "A Scalar containing the current bitrate of the compressed data.")]
  [PortInfo("InDistortion",
    "A Scalar containing the current distortion of the compressed data.")]
  public class PES : Module
  {
    public enum PESMode
    {
      Bitrate,
      Distortion,
      Slope,
      Parameter
    }

    public enum PESAlgorithm
    {
      LinearMulti,
      LinearSingle,
      ExpMulti,
      ExpMulti2
    }

    InPort _inDist, _inRate;

    // A prefix used for a port id to obtain a name. The name then is
    // _portPrefix + portid.
    string _portPrefix = "OutParam";

    // Biggest port id used so far.
    int _lastPortId = -1;

    // Number of output ports.
    int _N;

    // An array indicating if given parameter is integer
    bool[] _isInt;

    // An array indicating if given parameter is inverted (its minimum and max
    // values are different from its reference value and the step is negative).
    bool[] _isInv;

    // A steps for each controlled parameter. If the step is negative, the
    // respective parameter lies under its reference value and PES tunes it's
    // negative equivalent.
    double[] _stepVal;

    // Minimal allowed values for each controlled parameter. If the step is
    // negative, the respective parameter lies under its reference value and
    // PES tunes it's negative equivalent.
    double[] _minVal;

    // Maximal allowed values for each controlled parameter. If the step is
    // negative, the respective parameter lies under its reference value and
    // PES tunes it's negative equivalent.
    double[] _maxVal;

    // Initial values for the optimization. If the step is negative, the
    // respective parameter lies under its reference value and PES tunes it's
    // negative equivalent.
    double[] _initVal;

    // Output param for PES. If the respective parameter lies under its
    // reference value, the value is negated.
    double[] _outputVal;

    // The array of outputs of the function (PES) for current input... the same
    // mening as _outputVal.
    double[] _current;

    // A boolean flag indicating if the ports were not used (e.g. no change).
    bool[] _dataSame;

    // A diagnostic count - how many quantizations where commited.
    int _runs;

    IOptimizer _optimizer;

    #region Public interface

    public PESMode TargetQuantity
    {
      get { return _mode; }
      set { _mode = value; }
    }
    public PESAlgorithm Algorithm
    {
      get { return _alg; }
      set { _alg = value; }
    }
    public double TargetValue
    {
      get { return _target; }
      set { _target = value; }
    }
    public double TargetTolerance
    {
      get { return _toler; }
      // Negative tolerances are clamped to zero.
      set { _toler = Math.Max(0.0, value); }
    }
    public double SlopeTolerance
    {
      get { return _slopeToler; }
      set { _slopeToler = Math.Max(0.0, value); }
    }
    public double Conservativness
    {
      get { return _factor; }
      set { _factor = value; }
    }
    public double SlowDown
    {
      get { return _slowDown; }
      set { _slowDown = value; }
    }
    public string InitialValues
    {
      get { return _initStr; }
      set { _initStr = value; }
    }
    public string InitialSteps
    {
      get { return _stepStr; }
      set { _stepStr = value; }
    }
    public string MinimalValues
    {
      get { return _minStr; }
      set { _minStr = value; }
    }
    public string MaximalValues
    {
      get { return _maxStr; }
      set { _maxStr = value; }
    }
    public bool UsePreviousResult
    {
      get { return _useLast; }
      set { _useLast = value; }
    }
    public int MaximumSteps
    {
      get { return _maxSteps; }
      set { _maxSteps = value; }
    }

    #endregion

    PESMode _mode = PESMode.Bitrate;
    PESAlgorithm _alg = PESAlgorithm.ExpMulti2;
    double _target = 1.0;
    double _slopeToler = 0.02;
    double _toler = 0.01;
    double _factor = 0.9;
    double _slowDown = 2.0;
    bool _useLast = false;
    int _maxSteps = 20;
    string _initStr = "0";
    string _stepStr = "0.0";
    string _minStr = "0";
    string _maxStr = "0";

    public PES()
    {
      AddInPort("InDistortion", typeof(Scalar), true, false);
      AddInPort("InRate", typeof(Scalar), true, false);
      AddInPort("InTargetValue", typeof(Scalar), false);

      _inDist = GetInPort("InDistortion");
      _inRate = GetInPort("InRate");

      // With _N at zero, ResetPorts adds an output port for every configured parameter.
      _N = 0;

      LoadParameters();
      ResetPorts();

      SetupDialogClosed +=
        new SetupDialogClosedEventHandler(PES_SetupDialogClosed);
    }

    private string GetPortName(int index)
    {
      return _portPrefix + index;
    }

    void PES_SetupDialogClosed(object source, bool cancelled)
    {
      // A cancelled dialog keeps the arrays and ports as they were.
      if (cancelled)
        return;

      // called when ports were modified in config => adjust the values array...
      LoadParameters();
      ResetPorts();
    }

    public override void ReadConfig(System.Xml.XmlElement config)
    {
      // read the config from file...
      base.ReadConfig(config);

      LoadParameters();
      ResetPorts();
    }

    private void LoadParameters()
    {
      // set N and output-port values
      string[] initial = _initStr.Split(';');
      string[] step = _stepStr.Split(';');
      string[] minimal = _minStr.Split(';');
      string[] maximal = _maxStr.Split(';');

      int N = initial.Length;

      // Every setting needs the same count of ';'-separated entries, one per controlled parameter.
      if (step.Length != N || minimal.Length != N || maximal.Length != N)
        throw new FennoniaException(this, "Number of values has to be equal for " +
          "all settings.");

      _initVal = new double[N];
      _stepVal = new double[N];
      _minVal = new double[N];
      _maxVal = new double[N];
      _isInt = new bool[N];
      _isInv = new bool[N];

      for (int i = 0; i < N; i++)
      {
        // determine whether the parameter is integer
        _isInt[i] = !step[i].Contains(Globals.nfi.NumberDecimalSeparator);

        _initVal[i] = double.Parse(initial[i].Trim(), Globals.nfi);
        _stepVal[i] = double.Parse(step[i].Trim(), Globals.nfi);

        // An empty min or max leaves that side unbounded.
        _minVal[i] = minimal[i].Trim().Length == 0 ? double.MinValue :
          double.Parse(minimal[i].Trim(), Globals.nfi);
        _maxVal[i] = maximal[i].Trim().Length == 0 ? double.MaxValue :
          double.Parse(maximal[i].Trim(), Globals.nfi);

        // if the controlled parameter is lower than it's reference value, it is
        // transformed to make it algorithm more convenient (min allowed value
        // is always lower than max and the reference is always lower too...
        _isInv[i] = _stepVal[i] < 0;
        // A negative step flips the parameter into negated space so the step is positive and min <
        // max. Example: step -1, init 5, min 0, max 10 become step 1, init -5, min -10, max 0.
        if (_isInv[i])
        {
          _stepVal[i] = -_stepVal[i];

          _initVal[i] = -_initVal[i];
          double tmp = -_minVal[i];
          _minVal[i] = -_maxVal[i];
          _maxVal[i] = tmp;
        }
      }
    }

    private void ResetPorts()
    {
      // match the number of output ports to N
      int newN = _initVal.Length;
      if (_N > newN)
      {
        // Ports are removed from the highest id down. The recursive call then takes the else
        // branch with _N == newN, so the remaining ports are only retyped.
        for (int i = _N - 1; i >= newN; i--)
          RemoveOutPort(GetPortName(i));

        // the kept ports may change their type too
        _N = newN;
        ResetPorts();
      }
      else
      {
        for (int i = 0; i < _N; i++)
        {
          OutPort p = GetOutPort(GetPortName(i));
          Type type = _isInt[i] ? typeof(Integer) : typeof(Scalar);

          if (p.PortType != type)
            p.PortType = type;
        }

        for (int i = _N; i < newN; i++)
        {
          Type type = _isInt[i] ? typeof(Integer) : typeof(Scalar);
          AddOutPort(GetPortName(i), type, false);
        }
      }

      _N = newN;
    }

    /// <summary>
    /// Provides input parameters for the optimizer.
    /// </summary>
    public void GetInputs(out double rate, out double distortion)
    {
      // write outputs that are "fresh"
      for (int i = 0; i < _outputVal.Length; i++)
      {
        if (_isInt[i])
          SetOutput(
            GetPortName(i),
            (Integer)(int)Math.Round(_outputVal[i]),
            _dataSame[i]);
        else
          SetOutput(
            GetPortName(i),
            (Scalar)_outputVal[i],
            _dataSame[i]);
      }

      UpdateInput(_inDist);

      // update outParams in case the distortion link is absent... yeah this is
      // ugly, however, it should work.
      for (int i = 0; i < _outputVal.Length; i++)
      {
        if (_isInt[i])
          SetOutput(
            GetPortName(i),
            (Integer)(int)Math.Round(_outputVal[i]),
            true);
        else
          SetOutput(
            GetPortName(i),
            (Scalar)_outputVal[i],
            true);
      }

      // Rate and distortion are read only after both inputs were updated. The second write passes
      // true as the last argument for every output.
      UpdateInput(_inRate);
      rate = (Scalar)GetInput(_inRate.Name);
      distortion = (Scalar)GetInput(_inDist.Name);

      // Counts compressor runs for the final report.
      _runs++;
    }

    /// <summary>
    /// Sets new output values.
    /// </summary>
    /// <param name="newVal">An array of new values (each for particular
    /// parameter of the optimized function).</param>
    public void SetOutputVal(double[] newVal)
    {
      double val;
      for (int i = 0; i < _N; i++)
      {
        // Converts back from the negated internal space. newVal must hold at least _N values.
        // _dataSame records whether each output kept its previous value.
        val = _isInv[i] ? -newVal[i] : newVal[i];
        _dataSame[i] = (_outputVal[i] == val);
        _outputVal[i] = val;
      }
    }

    /// <summary>
    /// Resets the state of the optimizer (start value for optimization).
    /// </summary>
    private void ResetState()
    {
      int i;
      // The previous point is reused only when requested and when the parameter count is
      // unchanged.
      if (!_useLast || _current == null || _current.Length != _N)
      {
        _current = new double[_N];

        for (i = 0; i < _N; i++)
          _current[i] = _initVal[i];
      }
      else
      {
        if (_mode == PESMode.Parameter)
        {
          // In Parameter mode _target is the index of a parameter and must be in range. With
          // UsePreviousResult only that parameter restarts from its initial value, and the others
          // keep the last result.
          i = (int)Math.Round(_target);
          _current[i] = _initVal[i];
        }
      }
    }

    /// <summary>
    /// Resets the optimizer (create new instance of selected optimizer).
    /// </summary>
    private void CreateOptimizer()
    {
      switch (_alg)
      {
        case PESAlgorithm.LinearMulti:
          _optimizer = new PESOptimizerA(this);
          break;
        case PESAlgorithm.LinearSingle:
          _optimizer = new PESOptimizerB(this);
          break;
        case PESAlgorithm.ExpMulti:
          _optimizer = new PESOptimizerC(this);
          break;
        case PESAlgorithm.ExpMulti2:
          _optimizer = new PESOptimizerD(this);
          break;
      }
    }

    public override void Execute()
    {
      // check what are the port values and set appropriate values
      bool finish = false;

      // tmp var for steps used below
      double sp;

      if (GetInPort("InTargetValue").Link != null)
      {
        double tmp = (Scalar)GetInput("InTargetValue");

        if (_mode == PESMode.Parameter)
        {
          // The linked value is the new start value of the parameter indexed by _target. It is
          // negated for an inverted parameter to match the internal space.
          int index = (int)Math.Round(_target);

          _initVal[index] = _isInv[index] ? -tmp : tmp;
        }
        else
          _target = (Scalar)GetInput("InTargetValue");
      }

      ResetState();
      // A new optimizer is created on each Execute, so no optimizer state carries over between
      // runs.
      CreateOptimizer();

      _optimizer.Init(_current, _stepVal, _minVal, _maxVal, _isInt);

      // These are allocated after Init, and _outputVal starts at zero for every parameter.
      _dataSame = new bool[_N];
      _outputVal = new double[_N];
      _runs = 0;

      int step = 0;
      double[] shift = new double[_N];
      double[] best = new double[_N];
      double[] bstSlopes = new double[_N];
      double bestFunc = double.MaxValue;
      double bstRate = 0, bstDist = 0;
      int bestStep = -1;

      double[] prevShifts = new double[_N];
      for (int i = 0; i < _N; i++)
        prevShifts[i] = -1;


      while (true)
      {
        // write step info
        Console.Write("step {0}: ", step);
        foreach (double d in _current)
          Console.Write("{0:0.000000000000}; ", d);
        Console.WriteLine();

        // get next step
        shift = _optimizer.NextStep(_current);

        // justify if all params meet criteria
        finish = true;

        // should be double.MinValue but the preferation for CH shifting brings
        // us bad shifts
        double sloper = 0.0;
        double targer = 0, uniformity = 0;

        // count the avg slope for all params on intervale (not on boundaries)
        int cnt = 0;
        // The average slope uses only parameters lying more than one step inside their bounds.
        // Parameters at a bound are also left out of the uniformity and Slope-mode checks.
        for (int i = 0; i < _N; i++)
        {
          if (_current[i] > _minVal[i] + _stepVal[i] &&
            _current[i] < _maxVal[i] - _stepVal[i])
          {
            sloper += _optimizer.Slopes[i];
            cnt++;
          }
        }
        if (cnt > 0)
          sloper /= cnt;

        for (int i = 0; i < _N; i++)
        {
          if (_current[i] > _minVal[i] + _stepVal[i] &&
            _current[i] < _maxVal[i] - _stepVal[i])
          {
            // Integer parameters get no relative slope measure. If a one-sided slope is closer to
            // the average than the central one, uniformity is set to twice the tolerance, which
            // always exceeds _slopeToler and blocks finishing.
            if (_isInt[i])
            {
              // justify whether the slope estimates did reddemand the criteria
              // try to count an estimate of boundaries distance from the
              // current point... choose the greater value
              if (Math.Abs(_optimizer.SlopesLeft[i] - sloper)
                < Math.Abs(_optimizer.Slopes[i] - sloper) ||
                Math.Abs(_optimizer.SlopesRight[i] - sloper)
                < Math.Abs(_optimizer.Slopes[i] - sloper))
              {
                uniformity = Math.Max(
                  uniformity,
                  2 * _slopeToler);
              }
            }
            else
              uniformity = Math.Max(
                uniformity,
                Math.Abs((_optimizer.Slopes[i] - sloper) / sloper));

            if (_mode == PESMode.Slope)
              targer = Math.Max(targer,
                Math.Abs(_optimizer.Slopes[i] - _target));
          }
        }

        // justify target functions
        if (_mode == PESMode.Bitrate)
          targer = Math.Abs(_optimizer.Bitrate - _target);

        if (_mode == PESMode.Distortion)
          targer = Math.Abs(_optimizer.Distortion - _target);

        // normalize targer (in Parameter mode the target value is an index)
        if (_mode != PESMode.Parameter)
          targer /= _target;

        if (uniformity > _slopeToler)
          finish = false;

        if (targer > _toler)
          finish = false;

        // Combines both criteria into one score. Since the comparison is strict, the earliest
        // point with the lowest score is kept as best, and that point, not the last one, is
        // reported and logged.
        double func = Math.Sqrt(uniformity * uniformity + targer * targer);

        if (func < bestFunc)
        {
          _current.CopyTo(best, 0);
          _optimizer.Slopes.CopyTo(bstSlopes, 0);
          bstRate = _optimizer.Bitrate;
          bstDist = _optimizer.Distortion;
          bestFunc = func;
          bestStep = step;
        }

        // Stops as soon as every criterion holds; otherwise past _maxSteps it stops only when the
        // current step is not the best so far, so a run that keeps improving can go beyond
        // _maxSteps.
        if (finish)
          break;
        else if (step >= _maxSteps && bestStep < step)
          break;

        // Check whether we do not hit max/min boundaries of the parameters...
        for (int i = 0; i < _N; i++)
        {
          sp = Math.Abs(shift[i]);

          if (sp == 0)
          {
            continue;
          }
          else
            sp /= _slowDown;

          // check the slope flipping
          if (_factor <= 0 || prevShifts[i] < 0)
            prevShifts[i] = double.MaxValue;
          else
            prevShifts[i] = prevShifts[i] / _factor;

          if (sp > prevShifts[i])
            sp = prevShifts[i];
          else
            prevShifts[i] = sp;
          shift[i] = Math.Sign(shift[i]) * sp;

          double newSpot = _current[i] + shift[i];

          // if the step is too big (beyond the allowed values)...
          if (newSpot < _minVal[i] + _stepVal[i])
            newSpot = _minVal[i] + _stepVal[i];
          else if (newSpot > _maxVal[i] - _stepVal[i])
            newSpot = _maxVal[i] - _stepVal[i];

          if (_isInt[i])
            _current[i] = Math.Round(newSpot);
          else
            _current[i] = newSpot;
        }

        // print new rate, distortion, target value and move to a new point
        Console.Write("\n  bitrate: {0:0.000000000000};\n  distortion: {1:0.000000000000};\n  deviation: {2:0.000000000000};", _optimizer.Bitrate, _optimizer.Distortion, func);
        Console.Write("\n  slopes: ");
        foreach (double d in _optimizer.Slopes)
          Console.Write("{0:0.000000000000}; ", d);

        Console.Write("\n    shifts: ");
        foreach (double d in shift)
          Console.Write("{0:0.000000000000}; ", d);

        Console.Write("\n  moving to: ");
        foreach (double d in _current)
          Console.Write("{0:0.000000000000}; ", d);

        Console.WriteLine();

        step++;
      }

      Console.Write("\nPES has finished after {0} steps and {1} compressor runs.", step, _runs);
      Console.Write("\n  parameter values: ");
      foreach (double d in best)
        Console.Write("{0:0.000000000000}; ", d);
      Console.Write("\n  slopes: ");
      foreach (double d in bstSlopes)
        Console.Write("{0:0.000000000000}; ", d);
      Console.Write("\n  bitrate: {0:0.000000000000};", bstRate);
      Console.Write("\n  distortion: {0:0.000000000000};", bstDist);
      Console.Write("\n  overall deviation: {0:0.000000000000};", bestFunc);
      Console.Write("\n\n");

      // write log values
      for (int i = 0; i < _N; i++)
        WriteLog("Parameter" + i, best[i]);

      for (int i = 0; i < _N; i++)
        WriteLog("Slope" + i, bstSlopes[i]);

      WriteLog("Bitrate", bstRate);
      WriteLog("Distortion", bstDist);
      WriteLog("Steps", step);
      WriteLog("Runs", _runs);
      WriteLog("Overall Deviation", bestFunc);
    }
  }
}
