/*
 * Holds one AxisCalibration per joystick axis, all created up front; callers get a read-only view
 * and cannot add or remove axes.
 */
using System.Collections.Generic;

namespace Rewired
{
    /// <summary>A joystick's per-axis calibration.</summary>
    public sealed class CalibrationMap
    {
        readonly List<AxisCalibration> _axes = new List<AxisCalibration>();

        public IList<AxisCalibration> Axes { get { return _axes.AsReadOnly(); } }

        internal CalibrationMap(int axisCount)
        {
            for (int i = 0; i < axisCount; i++) _axes.Add(new AxisCalibration());
        }
    }
}
