namespace Rewired
{
    /// <summary>A joystick the platform layer reported; its values are filled each tick.</summary>
    public sealed class Joystick
    {
        float[] _axisValues;
        bool[] _buttonValues;

        public int id { get; private set; }
        public string name { get; private set; }
        public CalibrationMap calibrationMap { get; private set; }

        internal Joystick(int id, string name, int axisCount, int buttonCount)
        {
            this.id = id;
            this.name = name;
            _axisValues = new float[axisCount];
            _buttonValues = new bool[buttonCount];
            calibrationMap = new CalibrationMap(axisCount);
        }

        internal float GetAxisRaw(int index)
        {
            return index < _axisValues.Length ? _axisValues[index] : 0f;
        }
    }
}
