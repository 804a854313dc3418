/*
 * Wraps a joystick that a platform layer connected: it fixes the id and name from the source
 * joystick and owns a data buffer and calibration map sized from the reported counts. ReInput.Tick
 * refills the buffer through the layer's delegate. Reads past the counts answer 0 or false.
 */
using System;
using Rewired.Interfaces;

namespace Rewired
{
    /// <summary>A joystick the platform layer reported; its values are filled each tick.</summary>
    public sealed class Joystick
    {
        readonly IInputManagerJoystick _source;
        readonly ControllerDataUpdater _data;

        public int id { get; private set; }
        public string name { get; private set; }
        public CalibrationMap calibrationMap { get; private set; }

        internal Joystick(BridgedController controller)
        {
            _source = controller.sourceJoystick;
            id = _source.rewiredId;
            name = _source.name;
            _data = new ControllerDataUpdater(controller.axisCount, controller.buttonCount);
            calibrationMap = new CalibrationMap(controller.axisCount);
        }

        internal void UpdateData(Action<int, ControllerDataUpdater> update)
        {
            // Passes the layer's own id, not the Rewired id, so the delegate can find its device.
            update(_source.inputManagerId, _data);
        }

        internal float GetAxisRaw(int index)
        {
            return index < _data.axisCount ? _data.axisValues[index] : 0f;
        }

        internal int buttonCount { get { return _data.buttonCount; } }

        internal bool GetButton(int index)
        {
            return index < _data.buttonCount && _data.buttonValues[index];
        }

        /// <summary>Sets one motor's vibration level (0..1) on the device.</summary>
        public void SetVibration(int motorIndex, float level)
        {
            // The source takes the level first and the motor index second, the reverse of this
            // method's order.
            _source.SetVibration(level, motorIndex);
        }

        public void StopVibration()
        {
            _source.StopVibration();
        }
    }
}
