using System;
using Rewired.HID;

/// <summary>
/// IOKit HID property keys and the IOHIDElementType and IOHIDReportType values the layer uses.
/// </summary>
internal static class HidDictionaryKey
{
    public static readonly CfString kIOHIDProductKey = new CfString("Product");
    public static readonly CfString kIOHIDManufacturerKey = new CfString("Manufacturer");
    public static readonly CfString kIOHIDSerialNumberKey = new CfString("SerialNumber");
    public static readonly CfString kIOHIDTransportKey = new CfString("Transport");
    public static readonly CfString kIOHIDVendorIDKey = new CfString("VendorID");
    public static readonly CfString kIOHIDProductIDKey = new CfString("ProductID");
    public static readonly CfString kIOHIDVersionNumberKey = new CfString("VersionNumber");
    public static readonly CfString kIOHIDLocationIDKey = new CfString("LocationID");
    public static readonly CfString kIOHIDPrimaryUsagePageKey = new CfString("PrimaryUsagePage");
    public static readonly CfString kIOHIDPrimaryUsageKey = new CfString("PrimaryUsage");
    public static readonly CfString kIOHIDMaxInputReportSizeKey = new CfString("MaxInputReportSize");
    public static readonly CfString kIOHIDMaxOutputReportSizeKey = new CfString("MaxOutputReportSize");
    /// <summary>
    /// Keys of a device matching dictionary (kIOHIDDeviceUsagePageKey, kIOHIDDeviceUsageKey).
    /// </summary>
    public static readonly CfString UsagePageKey = new CfString("DeviceUsagePage");
    public static readonly CfString UsageKey = new CfString("DeviceUsage");

    public enum ElementType : int
    {
        Collection = 513
    }

    public enum HidReportType : int
    {
        Output = 1,
        Feature = 2
    }
}

/// <summary>
/// Which HID usages the layer reads as axes, buttons and hats.
/// </summary>
internal static class HidUsageMapper
{
    /// <summary>
    /// Generic Desktop (1) and Simulation Controls (2), the pages whose usages can be axes.
    /// </summary>
    public static bool IsAnalogPage(ushort usagePage) { return usagePage == 1 || usagePage == 2; }

    /// <summary>
    /// X, Y, Z, Rx, Ry, Rz, Slider, Dial and Wheel, or the simulation rudder and throttle.
    /// </summary>
    public static bool IsAxisUsage(ushort usagePage, ushort usage)
    {
        if (usagePage == 1) return usage >= 0x30 && usage <= 0x38;
        return usagePage == 2 && (usage == 0xBA || usage == 0xBB);
    }

    public static bool IsButtonUsage(ushort usagePage, ushort usage) { return usagePage == 9; }

    public static bool IsHatSwitch(ushort usagePage, ushort usage) { return usagePage == 1 && usage == 0x39; }

    public static class GenericDesktop
    {
        /// <summary>
        /// Joystick (4), Game Pad (5) or Multi-axis Controller (8).
        /// </summary>
        public static bool IsJoystick(ushort usage) { return usage == 4 || usage == 5 || usage == 8; }
    }
}

/// <summary>
/// Hands a driver's output reports to the device's writer until disposed.
/// </summary>
internal sealed class HidOutputReportHandler : IDisposable
{
    private Func<OutputReport, bool> _writer;

    public HidOutputReportHandler(Func<OutputReport, bool> writer) { _writer = writer; }

    public bool WriteReport(OutputReport report) { return _writer != null && _writer(report); }

    public void Dispose() { _writer = null; }
}

/// <summary>
/// The two kinds of HidJoystick: JoystickWithSticks and JoystickValues (a custom driver).
/// </summary>
internal enum HidDeviceType
{
    Joystick = 0,
    CustomDriver = 1
}
