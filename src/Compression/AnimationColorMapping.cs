using System;
using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Visualization;
using Jaldefen.Fennonia.Numerics;

namespace Jaldefen.Fennonia.Compression
{
    /// <summary>
    /// Color mapping for vertex/cell animation.
    /// 
    /// The animation consists of objects that only differ in the positions of their vertices and for each frame
    /// a copy of the object with new positions is rendered. An input animation can for example consist of 100 
    /// triangle meshes that differ only in the positions of their vertices (the amount of vertices and their 
    /// connectivity is the same for all frames). The input attributes for the 100 vertices are therefore also only 
    /// vertex positions and the output consists of the same 100 objects with additional vertex colors.
    /// </summary>
    [PortInfo("InColor", "Input for color value - should be connected to a color palette module which transforms the value at the OutValue port into a color")]
    [PortInfo("OutValue", "Output value - should be connected to a palette module which transforms the value into a color")]
    [PortInfo("InAnimation", "Input dynamic mesh")]
    [PortInfo("OutAnimation", "Colored animation")]
    public class AnimationColorMapping : Module
    {
        #region parameters
        //with respect to users
        string _inAttrName = "";
        /// <summary>
        /// name of scalar attribute to be mapped 
        /// </summary>
        public string InputAttribute { get { return _inAttrName; } set { _inAttrName = value; } }
        string _outAttrName = "ColorRGBA";
        /// <summary>
        /// name of the output color attribute
        /// </summary>
        public string OutputAttribute { get { return _outAttrName; } set { _outAttrName = value; } }
        int _sampling = 1000;
        /// <summary>
        /// sampling density of color palette
        /// </summary>
        public int SamplingDensity { get { return _sampling; } set { _sampling = value; } } 
        double _min = 0;
        /// <summary>
        /// minimum possible value for color mapping. Values less than minimum are mapped to the same color as minimum
        /// </summary>
        public double Minimum { get { return _min; } set { _min = value; } }
        double _max = 1;
        /// <summary>
        /// maximum possible value for color mapping. Values greater than maximum are mapped to the same color as maximum
        /// </summary>
        public double Maximum { get { return _max; } set { _max = value; } }
        bool _autoScale = true;
        public bool AutomaticScale { get { return _autoScale; } set { _autoScale = value; } }

        #endregion

        public AnimationColorMapping() {
            AddInPort("InColor", typeof(ColorRGBA), true, false);
            AddOutPort("OutValue", typeof(Scalar), false);
            AddInPort("InAnimation", typeof(UniformDataArray));
            AddOutPort("OutAnimation", typeof(UniformDataArray));
        }

        #region routines

        Jaldefen.Fennonia.Visualization.UniformDataArray _res = null;
        ColorRGBA[] _palette = null;
        bool[] _done = null;
        void ResetDone() {
            if (_done == null || _done.Length != _sampling)
            {
                _done = new bool[_sampling];
                _palette = new ColorRGBA[_sampling];
            }
            for (int i = 0; i < _sampling; i++)
            {
                _done[i] = false;
            }
        }
        ColorRGBA GetColor(int index)
        {
            // Colors are fetched lazily, so the palette module is only queried for indices that
            // some vertex actually uses.
            if (!_done[index])
            {
                //set color in the color palette
                Scalar s;
                // Index 0 asks the palette for 0 and the last index asks for 1, so the samples
                // span the palette's full input range.
                s.Value = (double)index / (double)(_sampling - 1);
                SetOutput("OutValue", s, false);
                // The palette value is produced synchronously by pushing OutValue and then pulling
                // InColor, so the palette module must be connected for this to return a color.
                UpdateInput("InColor");
                _palette[index] = (ColorRGBA)GetInput("InColor");
                _done[index] = true;
            }
            return _palette[index];
        }
        public override void Execute()
        {
            // The previous result is reused when neither the input animation nor any setting has
            // changed.
            if(_res != null && IsDataSame("InAnimation") && IsAllUserSettingsSame()){
                SetOutput("OutAnimation", _res, true);
                return;
            }
            // The cache is cleared on every recomputation so that palette changes are picked up.
            ResetDone();

            UniformDataArray input = (UniformDataArray)GetInput("InAnimation");
            UnstrGrid[] geoms = (UnstrGrid[])input.Array;
            int arrayLen = geoms.Length;
            // Progress is split into two halves: the min/max pass reports up to 0.5 and the
            // mapping pass from 0.5 to 1. Example: with 4 frames, the mapping of frame 0 reports
            // (4+1)*0.125 = 0.625.
            double invLen = 0.5 / arrayLen;
            
            double minal = double.MaxValue;
            double maxal = double.MinValue;
            //create result array
            _res = new UniformDataArray(typeof(UnstrGrid), arrayLen);
            if (_autoScale)
            {
                for (int i = 0; i < arrayLen; i++)
                {
                    //find min and max value
                    UnstrGrid uni = geoms[i];
                    UniformDataArray array;
                    // An empty attribute name selects the first scalar point attribute.
                    if (_inAttrName.Length > 0)
                        array = uni.GetPointAttrs(_inAttrName);
                    else
                        array = uni.GetPointAttrs(typeof(Scalar))[0];
                     
                    Scalar[] vals = (Scalar[])array.Array;

                    for (int j = 0; j < vals.Length; j++) {
                        minal = Math.Min(minal, vals[j].Value);
                        maxal = Math.Max(maxal, vals[j].Value);
                    }
                    ProgressInfo((i + 1) * invLen);
                }
                // Automatic scaling overwrites Minimum and Maximum, so afterwards they hold the
                // value range of all frames.
                _min = minal;
                _max = maxal;
            }
            //perform color mapping
            double scaleFactor = (_sampling-1)/(_max-_min);
            for (int i = 0; i < arrayLen; i++)
            {
                UnstrGrid uni = geoms[i];
                UniformDataArray array;
                if (_inAttrName.Length > 0)
                    array = uni.GetPointAttrs(_inAttrName);
                else
                    array = uni.GetPointAttrs(typeof(Scalar))[0];

                Scalar[] vals = (Scalar[])array.Array;
                UniformDataArray outAttrs = new UniformDataArray(typeof(ColorRGBA), vals.Length);
                ColorRGBA[] cols = (ColorRGBA[])outAttrs.Array;
                for (int j = 0; j < vals.Length; j++)
                {
                    // Values are clamped to the palette, so values below Minimum or above Maximum
                    // take the end colors. Example: with 1000 samples, min 0 and max 1, a value of
                    // 0.5 gives Math.Round(499.5) = 500, and 1.2 is clamped to 999.
                    int index = Math.Max(0, Math.Min(_sampling - 1, (int)Math.Round((vals[j].Value - _min) * scaleFactor)));
                    cols[j] = GetColor(index);
                }
                ProgressInfo((arrayLen + i + 1) * invLen);

                // The color attribute is added to a copy from ShallowCopy rather than to the grid
                // taken from the input array.
                uni = (UnstrGrid)uni.ShallowCopy();
                uni.AddPointAttrs(_outAttrName, outAttrs);
                _res[i] = uni;
            }
            //set output
            SetOutput("OutAnimation", _res, false);
        }
        #endregion


    }
}
