/*
 * Sized once from the axis and button counts; a platform layer writes each tick's values into
 * these arrays, and Joystick reads them back with upper-bound checks.
 */
namespace Rewired
{
    /// <summary>The buffer a platform layer fills with one joystick's values each tick.</summary>
    public sealed class ControllerDataUpdater
    {
        public readonly int axisCount;
        public readonly int buttonCount;
        public readonly float[] axisValues;
        /// <summary>
        /// One flag per axis, the same length as axisValues.
        /// </summary>
        public readonly bool[] axisHasBeenPressedOSXLinux;
        public readonly bool[] buttonValues;
        public readonly float[] buttonPressureValues;
        public bool hasReceivedInput { get; set; }

        public ControllerDataUpdater(int axisCount, int buttonCount)
        {
            this.axisCount = axisCount;
            this.buttonCount = buttonCount;
            axisValues = new float[axisCount];
            axisHasBeenPressedOSXLinux = new bool[axisCount];
            buttonValues = new bool[buttonCount];
            buttonPressureValues = new float[buttonCount];
        }
    }
}
