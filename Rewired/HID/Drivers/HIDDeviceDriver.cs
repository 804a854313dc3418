/*
 * Sets out the contract for an enhanced HID driver: element counts and arrays, a controller
 * extension, input-report parsing, a per-loop update and disposal. The static lookups here always
 * answer None and null, so any caller has to fall back to generic device handling.
 */
using System;
using Rewired.Config;

namespace Rewired.HID.Drivers
{
    /// <summary>An enhanced driver for one HID device model. No drivers ship: FindDriverId finds none.</summary>
    public abstract class HIDDeviceDriver
    {
        /// <summary>
        /// None is the only value, and it is what FindDriverId returns for any vendor and product
        /// id.
        /// </summary>
        public enum DriverType { None }

        public abstract int ButtonCount { get; }
        public abstract int AxisCount { get; }
        public abstract int HatCount { get; }
        public abstract int AccelerometerCount { get; }
        public abstract int GyroscopeCount { get; }
        public abstract int TouchpadCount { get; }
        public abstract int VibrationMotorCount { get; }
        public abstract HIDButton[] buttons { get; }
        public abstract HIDAxis[] axes { get; }
        public abstract HIDHat[] hats { get; }
        public abstract HIDAccelerometer[] accelerometers { get; }
        public abstract HIDGyroscope[] gyroscopes { get; }
        public abstract HIDTouchpad[] touchpads { get; }

        public abstract Controller.Extension CreateControllerExtension();
        public abstract void ParseInputReport(IntPtr report, int reportLength, double timestamp);
        public abstract void Update(UpdateLoopType updateLoop);
        public abstract void Dispose();

        /// <summary>
        /// Both ids are ignored, so the answer is None for every device.
        /// </summary>
        public static DriverType FindDriverId(int vendorId, int productId)
        {
            return DriverType.None;
        }

        /// <summary>
        /// Returns null for every driver type and set of arguments, so a caller must check the
        /// result before using it.
        /// </summary>
        public static HIDDeviceDriver GetDriver(DriverType driverType, InitArgs args)
        {
            return null;
        }

        /// <summary>What a driver is made with: the device's report sizes, value ranges and report I/O. No driver reads it here.</summary>
        public sealed class InitArgs
        {
            public InitArgs(UpdateLoopSetting updateLoop, DeviceConnectionType connectionType, int axisMax, int axisMin, int hatNullValue, int hatStep, int inputReportSize, int outputReportSize, Func<OutputReport, bool> writeOutputReport, Func<OutputReport, bool> writeOutputReportAsync, Func<byte, byte[]> readFeatureReport)
            {
            }
        }
    }
}
