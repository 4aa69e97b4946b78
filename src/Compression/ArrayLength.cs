/*
 * Reports the element count of an input array as an Integer output, and recomputes it only when
 * inputs or user settings have changed since the last run.
 */
using System;

using Jaldefen.Fennonia.Core;
using Jaldefen.Fennonia.Numerics;
using Jaldefen.Fennonia.Visualization;

namespace Jaldefen.Fennonia.Compression
{
    [PortInfo("Length", "The length of the array.")]
    [PortInfo("Array", "Input array.")]
    public class ArrayLength : Module
    {
        // Zjistena delka pole
        Integer _res = new Integer(-1);

        public ArrayLength()
        {
            AddInPort("Array", typeof(UniformDataArray));
            AddOutPort("Length", typeof(Integer));
        }

        public override void Execute()
        {
            // Pokud se nezmenily vstupy a bylo uz alespon jednou spousteno, lze vratit
            // stejny vystup jako minule.
            if (_res.Value >= 0 && IsAllDataSame() && IsAllUserSettingsSame())
            {
                // The cached _res is reused here; its starting value of -1 keeps this branch from
                // running before the first real count.
                SetOutput("Length", _res, true);
                return;
            }

            UniformDataArray uda = (UniformDataArray)GetInput("Array");

            _res.Value = uda.Count;

            SetOutput("Length", _res, false);
        }
    }
}
