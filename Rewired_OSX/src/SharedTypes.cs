/*
 * Declares the shared constants, flag enums, delegates, data structs and interfaces used by the
 * macOS input code, plus P/Invoke entry points into the CoreFoundation and ForceFeedback system
 * frameworks. The flag enums are declared as uint so their values can go straight into native
 * calls. ResultCode is the return type of every ForceFeedback import. The effect structs are laid
 * out field by field to match what the native calls read. The native calls form a chain:
 * FFCreateDevice yields a device reference, FFDeviceCreateEffect turns that reference plus an
 * FFEFFECT into an effect reference, and the remaining FFEffect* calls act on that effect
 * reference.
 */
using System;
using System.Runtime.InteropServices;
using Rewired;


// constants/enums
internal static class AxisConstants
{
    /// <summary>
    /// MinLimit and MaxLimit are symmetric around zero, and each has the same magnitude as OneUnit
    /// (65536, which is 1 &lt;&lt; 16).
    /// </summary>
    public const int MinLimit = -65536;
    public const int MaxLimit = 65536;
    public const int NoOffset = 0;
    public const int OneUnit = 65536;
    public const uint ZeroUnsigned = 0u;
}
internal static class ReportConstants
{
    public const uint NoFlags = 0;
    /// <summary>
    /// The four byte fields are private by default, so code outside the struct cannot read them by
    /// name; under sequential layout the struct occupies four bytes.
    /// </summary>
    internal struct ReportBytes
    {
        byte Byte0;
        byte Byte1;
        byte Byte2;
        byte Byte3;
    }
}
internal enum SteamControllerType
{
    None = 0,
    GamePad = 1,
    StreamingGamePad = 2,
}
internal enum AxisDirection
{
    /// <summary>
    /// The values are -1, 0 and +1, so a member cast to int works as a signed step.
    /// </summary>
    Previous = -1,
    Current = 0,
    Next = 1,
}
internal enum ElementPolarity
{
    Disabled = 0,
    Enabled = 1,
    /// <summary>
    /// Hid is an alias with the same value (1) as Enabled, so comparisons and switches cannot tell
    /// the two apart.
    /// </summary>
    Hid = Enabled,
}
internal delegate void ConnectCallback();
internal delegate void DeviceDetachedHandler();
internal enum EffectCreateFlags : uint
{
    Bit0 = 1 << 0,
    Bit1 = 1 << 1
}
internal enum CooperativeLevelFlags : uint
{
    Exclusive = 1 << 0,
    NonExclusive = 1 << 1,
    Foreground = 1 << 2,
    Background = 1 << 3
}
internal enum FFCommandFlags : uint
{
    Reset = 1 << 0,
    StopAll = 1 << 1,
    Pause = 1 << 2,
    Continue = 1 << 3,
    ActuatorsOn = 1 << 4,
    ActuatorsOff = 1 << 5
}
internal enum ForceFeedbackFlags : uint
{
    /// <summary>
    /// Bit 3 and bits 12 through 30 are unassigned, and a state word can carry several of these
    /// bits at once.
    /// </summary>
    Empty = 1 << 0,   // 0x00001
    Stopped = 1 << 1,   // 0x00002
    Paused = 1 << 2,   // 0x00004

    ActuatorsOn = 1 << 4,   // 0x00010
    ActuatorsOff = 1 << 5,   // 0x00020
    PowerOn = 1 << 6,   // 0x00040
    PowerOff = 1 << 7,   // 0x00080
    SafetySwitchOn = 1 << 8,   // 0x00100
    SafetySwitchOff = 1 << 9,   // 0x00200
    UserFFSwitchOn = 1 << 10,  // 0x00400
    UserFFSwitchOff = 1 << 11,  // 0x00800

    /// <summary>
    /// Written as 1U because 1 &lt;&lt; 31 is the negative int -2147483648, and a negative constant
    /// cannot be assigned to a member of a uint enum.
    /// </summary>
    DeviceLost = 1U << 31  // 0x80000000
};
internal enum EffectFlags : uint
{
    Bit0 = 1 << 0,   // 0x00001
    Bit1 = 1 << 1,   // 0x00002
    Bit2 = 1 << 2,   // 0x00004
    Bit3 = 1 << 3,   // 0x00008
    Bit4 = 1 << 4,   // 0x00010
    Bit5 = 1 << 5,   // 0x00020
    Bit6 = 1 << 6,   // 0x00040
    Bit7 = 1 << 7,   // 0x00080
    Bit8 = 1 << 8,   // 0x00100
    Bit9 = 1 << 9,   // 0x00200
    Bit10 = 1 << 10,  // 0x00400
    Bit11 = 1 << 11  // 0x00800
};
/// <summary>
/// The elementType argument selects which kind of element changed, and elementIndex and stickIndex
/// locate it.
/// </summary>
internal delegate void ElementChangedHandler(
    JoystickSource joystick,
    int elementType,
    int stickIndex,
    int elementIndex,
    int value
);
/// <summary>
/// The hex literals above 0x7FFFFFFF are uint, so unchecked casts are needed to store them in an
/// int enum. Every failure code has the high bit set and is negative, while Pending (1) is
/// positive.
/// </summary>
internal enum ResultCode : int {
    Ok = unchecked((int)0x00000000),
    /// <summary>
    /// Success shares the value 0 with Ok, so either name matches a zero result.
    /// </summary>
    Success = Ok,
    Pending = unchecked((int)0x00000001),
    Unsupported = unchecked((int)0x8000FFFF),
    NotImplemented = unchecked((int)0x80000001),
    OutOfMemory = unchecked((int)0x80000002),
    InUse = unchecked((int)0x80000003),
    Aborted = unchecked((int)0x80000004),
    Failed = unchecked((int)0x80000005),
    Busy = unchecked((int)0x80000006),
    NotFound = unchecked((int)0x80000007),
    Timeout = unchecked((int)0x80000008),
    AccessDenied = unchecked((int)0x80000009),
}
internal enum EffectStartMode : uint
{
    Solo = 1 << 0,   // 0x000000001
    /// <summary>
    /// Written with 1U for the same reason as ForceFeedbackFlags.DeviceLost.
    /// </summary>
    NoDownload = 1U << 31   // 0x080000000
};

// structs

internal struct IntPoint {
	public int X;
	public int Y;
}

internal struct FFCONSTANTFORCE {
	public int Value;
	/// <summary>
	/// The lowercase property is another way into Value. Properties add no storage, so the struct
	/// stays a single 4-byte int for marshaling.
	/// </summary>
	public int magnitude { get { return Value; } set { Value = value; } }
}
internal struct EnvelopeData {
	public uint Delay;
	public int Offset;
	public uint Duration;
	public uint Level;
}
internal struct DeviceEffectInfo {
	public uint Size;
	public uint Flags;
	public uint Count;
	public IntPtr Pointer;
}
internal struct ObjectWrapper {
	/// <summary>
	/// Holds a managed object reference, so this struct is not blittable and cannot be copied into
	/// native memory byte for byte.
	/// </summary>
	public System.Object Payload;
}
internal struct DeviceCounts {
	public uint AxisCount;
	public uint ButtonCount;
	public uint PovCount;
	public uint DeviceFlags;
	public uint ReservedCount;
}

/// <summary>
/// Passed by ref to FFDeviceCreateEffect, so the field order must match the native FFEFFECT layout.
/// Because of the IntPtr fields, the size and padding differ between 32-bit and 64-bit processes.
/// </summary>
internal struct FFEFFECT
{
    public uint Size;
    public uint Flags;
    public uint Duration;
    public uint SamplingPeriod;
    public uint Gain;
    public uint TriggerButton;
    public uint TriggerRepeatInterval;
    /// <summary>
    /// In the ForceFeedback FFEFFECT layout, this count gives the number of entries in the arrays
    /// at AxesPointer and DirectionsPointer.
    /// </summary>
    public uint AxisCount;
    /// <summary>
    /// These pointer fields must point to unmanaged memory that stays valid for as long as native
    /// code reads the struct.
    /// </summary>
    public IntPtr AxesPointer;
    public IntPtr DirectionsPointer;
    public IntPtr EnvelopePointer;
    public uint TypeSpecificParamsSize;
    public IntPtr ParametersPointer;
    public uint StartDelay;

    /// <summary>
    /// These lowercase accessors are aliases of Size, Duration and ParametersPointer and do not
    /// change the layout.
    /// </summary>
    public uint size { get { return Size; } set { Size = value; } }
    public uint duration { get { return Duration; } set { Duration = value; } }
    public IntPtr typeSpecificParams { get { return ParametersPointer; } set { ParametersPointer = value; } }
}

// interfaces

internal interface IElementChangedListener {
    /// <summary>
    /// The X and Y axes get dedicated methods with no element index. Other axes and POVs pass an
    /// element index, and buttons pass only a button index with no stick index.
    /// </summary>
    void ElementValueChanged_XAxis(JoystickSource joystick, int stickIndex, int value);
    void ElementValueChanged_YAxis(JoystickSource joystick, int stickIndex, int value);
    void ElementValueChanged_OtherAxis(JoystickSource joystick, int stickIndex, int elementIndex, int value);
    void ElementValueChanged_Pov(JoystickSource joystick, int stickIndex, int elementIndex, int value);
    void ElementValueChanged_Button(JoystickSource joystick, int buttonIndex, int value);
}

internal interface IDeviceHandle {
    IntPtr Handle { get; }
} 

internal interface IForceFeedbackDevice
{
    void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors);
    void StopVibration();
}
internal interface IEffect : IDisposable
{
    int MotorCount { get; }

    void Update();
}

/// <summary>
/// Repeats SetVibration and StopVibration with the same signatures as IForceFeedbackDevice instead
/// of inheriting from it. Change notifications are registered through the listener interface.
/// </summary>
internal interface JoystickSource : IHidDevice {
    int UniqueId { get; }
    Rewired.InputSource Source { get; }
    int ButtonCount { get; }
    ElementPolarity Polarity { get; }
    int AxisCount { get; }
    int HatCount { get; }
    bool SupportsVibration { get; }
    int VibrationMotorCount { get; }
    string Name { get; }
    void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors);
    void StopVibration();
    void SetElementChangedDelegate(IElementChangedListener listener);
    void UpdateValueOfAllElements();
}
internal static class CoreFoundationNative
{
    /// <summary>
    /// CFRelease decrements a CoreFoundation object's retain count, and passing a null pointer to
    /// it crashes, so callers must check for IntPtr.Zero first.
    /// </summary>
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRelease")]
    internal static extern void Release(IntPtr cf);

    /// <summary>
    /// CFRetain increments the retain count and returns the same reference, so each Retain needs
    /// one matching Release.
    /// </summary>
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", EntryPoint = "CFRetain")]
    internal static extern IntPtr Retain(IntPtr cf);
}
// native libs
internal static class NativeEffectApi
{
    private const string ForceFeedbackLibrary = "/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback";

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFCreateDevice")]
    public static extern ResultCode FFCreateDevice(UInt32 hidDevice, [In, Out] ref IntPtr pDeviceReference);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFReleaseDevice")]
    public static extern ResultCode FFReleaseDevice(IntPtr deviceReference);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFIsForceFeedback")]
    public static extern ResultCode FFIsForceFeedback(uint hidDevice);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFDeviceCreateEffect")]
    public static extern ResultCode FFDeviceCreateEffect(IntPtr deviceReference, IntPtr uuidRef, ref FFEFFECT pEffectDefinition, [In, Out] ref IntPtr pEffectReference);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFDeviceReleaseEffect")]
    public static extern ResultCode FFDeviceReleaseEffect(IntPtr deviceReference, IntPtr effectReference);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFDeviceEscape")]
    public static extern ResultCode FFDeviceEscape(IntPtr deviceReference, IntPtr pFFEffectEscape);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFDeviceGetForceFeedbackState")]
    public static extern ResultCode FFDeviceGetForceFeedbackState(IntPtr deviceReference, IntPtr pFFState);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFDeviceSendForceFeedbackCommand")]
    public static extern ResultCode FFDeviceSendForceFeedbackCommand(IntPtr deviceReference, FFCommandFlags flags);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFDeviceSetForceFeedbackProperty")]
    public static extern ResultCode FFDeviceSetForceFeedbackProperty(IntPtr deviceReference, ForceFeedbackProperty property, IntPtr pValue);

    /// <summary>
    /// pValue points to a buffer for the result. The size is passed through a pointer as well, not
    /// by value.
    /// </summary>
    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFDeviceGetForceFeedbackProperty")]
    public static extern ResultCode FFDeviceGetForceFeedbackProperty(IntPtr deviceReference, ForceFeedbackProperty property, IntPtr pValue, IntPtr valueSize);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFDeviceSetCooperativeLevel")]
    public static extern ResultCode FFDeviceSetCooperativeLevel(IntPtr deviceReference, IntPtr taskIdentifier, CooperativeLevelFlags flags);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFDeviceGetForceFeedbackCapabilities")]
    public static extern ResultCode FFDeviceGetForceFeedbackCapabilities(IntPtr deviceReference, out FFCAPABILITIES pFFCapabilities);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFEffectDownload")]
    public static extern ResultCode FFEffectDownload(IntPtr effectReference);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFEffectEscape")]
    public static extern ResultCode FFEffectEscape(IntPtr effectReference, IntPtr pFFEffectEscape);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFEffectGetEffectStatus")]
    public static extern ResultCode FFEffectGetEffectStatus(IntPtr effectReference, IntPtr pFlags);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFEffectGetParameters")]
    public static extern ResultCode FFEffectGetParameters(IntPtr effectReference, IntPtr pFFEffect, EffectParameterFlags flags);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFEffectSetParameters")]
    public static extern ResultCode FFEffectSetParameters(IntPtr effectReference, IntPtr pFFEffect, EffectParameterFlags flags);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFEffectStart")]
    public static extern ResultCode FFEffectStart(IntPtr effectReference, UInt32 iterations, EffectStartMode flags);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFEffectStop")]
    public static extern ResultCode FFEffectStop(IntPtr effectReference);

    [CustomObfuscation(rename = false)]
    [DllImport("/System/Library/Frameworks/ForceFeedback.framework/ForceFeedback", CallingConvention = CallingConvention.Cdecl, EntryPoint = "FFEffectUnload")]
    public static extern ResultCode FFEffectUnload(IntPtr effectReference);
}
