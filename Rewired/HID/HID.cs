/*
 * Plain data types that a HID platform layer fills in: connection type, output reports, and report
 * elements (axes, hats, buttons, gyroscopes, accelerometers, touchpads), each with a report id,
 * HID usage info and a raw value. SpecialDevices answers device-specific queries, but every one
 * returns false or zero, so no device gets special handling.
 */
using System;

namespace Rewired.HID
{
    public enum DeviceConnectionType { Unknown, USB, Bluetooth }

    /// <summary>An output report for a HID device: a native buffer and its length.</summary>
    public struct OutputReport
    {
        public IntPtr buffer;
        public int reportLength;

        /// <summary>
        /// A default (zeroed) report is invalid; both a non-zero buffer and a positive length are
        /// required.
        /// </summary>
        public bool IsValid { get { return buffer != IntPtr.Zero && reportLength > 0; } }
    }

    /// <summary>An element of a HID report as a custom driver describes it.</summary>
    public class HIDControllerElement
    {
        public byte reportId;
        public HIDInfo hidInfo;

        public struct HIDInfo
        {
            public ushort usagePage;
            public ushort usage;
            public int dataIndex;
            public int bitSize;
            public int logicalMin;
            public int logicalMax;
            public int physicalMin;
            public int physicalMax;
            public uint units;
            public uint unitsExp;
        }
    }

    public class HIDAxis : HIDControllerElement
    {
        public int rawValue;
    }

    public class HIDHat : HIDControllerElement
    {
        public int rawValue;
    }

    public class HIDButton : HIDControllerElement
    {
        public bool rawValue;
        public double timestamp;
    }

    public class HIDGyroscope : HIDControllerElement
    {
        public int valueLength;
        /// <summary>
        /// The array starts null and nothing here allocates it or ties valueLength to its length,
        /// so whoever fills it sets both.
        /// </summary>
        public float[] rawValue;

        /// <summary>
        /// The body is empty, so calling it in any update loop leaves rawValue unchanged.
        /// </summary>
        public void Update(UpdateLoopType updateLoop)
        {
        }
    }

    public class HIDAccelerometer : HIDControllerElement
    {
        public int valueLength;
        public float[] rawValue;
    }

    public class HIDTouchpad : HIDControllerElement
    {
        /// <summary>
        /// Null until a caller assigns it; a new touchpad has no touch slots.
        /// </summary>
        public TouchData[] values;

        public class TouchData
        {
            public bool isTouching;
            public int touchId;
            public float positionX;
            public float positionY;
            public float positionAbsX;
            public float positionAbsY;
            public int positionRawX;
            public int positionRawY;
        }
    }

    /// <summary>Devices that need special handling. No list ships, so every lookup finds nothing.</summary>
    public static class SpecialDevices
    {
        public static bool IsSupportedSpecialDevice(ushort vendorId, ushort productId, string name)
        {
            return false;
        }

        public static bool RequiresRelativeToAbsoluteAxisConversion(ushort vendorId, ushort productId, string name)
        {
            return false;
        }

        public static float GetRelativeToAbsoluteAxisEventTimeout(ushort vendorId, ushort productId, string name)
        {
            return 0f;
        }

        /// <summary>
        /// Every device gets zero, min and max all 0, an empty range.
        /// </summary>
        public static void GetRelativeAxisRanges(ushort vendorId, ushort productId, out int zero, out int min, out int max)
        {
            zero = 0;
            min = 0;
            max = 0;
        }
    }
}
