namespace Rewired
{
    /// <summary>One axis's calibration. Raw values are read before calibration.</summary>
    public sealed class AxisCalibration
    {
        public float deadZone { get; set; }
    }
}
