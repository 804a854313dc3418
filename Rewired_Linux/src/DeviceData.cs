using System;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Rewired.Utils.Classes.Data;

/// <summary>Axis range specification.</summary>
internal class RangeSpec
{
    /// <summary>Center value.</summary>
    public System.Int32 Center;
    /// <summary>Field timeout.</summary>
    public System.Single Timeout;
    /// <summary>Field minimum.</summary>
    public System.Int32 Minimum = Int32.MinValue;
    /// <summary>Field maximum.</summary>
    public System.Int32 Maximum = Int32.MinValue;

    /// <summary>
    /// Minimum and Maximum start at Int32.MinValue, so an unset range shows up as both bounds equal
    /// to the smallest int.
    /// </summary>
    public RangeSpec()
    {
    }

    /// <summary>
    /// The parameter zero sets Center; note the argument order is minimum, maximum, center,
    /// timeout.
    /// </summary>
    public RangeSpec(int minimum, int maximum, int zero, float timeout)
    {
        Minimum = minimum;
        Maximum = maximum;
        Center = zero;
        Timeout = timeout;
    }
}
/// <summary>Unmanaged C-style structure representing information about a device-specific data range.</summary>
[StructLayout(LayoutKind.Sequential)]
internal class AxisCalibration2
{
    /// <summary>
    /// Six 32-bit fields, 24 bytes; must match the field count read in ReadFromPointer.
    /// </summary>
    public const int DataSize = 6 * sizeof(Int32);
    /// <summary>Raw value reported by device.</summary>
    [MarshalAs(UnmanagedType.I4)]
    public Int32 Value;
    /// <summary>Minimum usable value.</summary>
    [MarshalAs(UnmanagedType.I4)]
    public Int32 Minimum;
    /// <summary>Maximum usable value.</summary>
    [MarshalAs(UnmanagedType.I4)]
    public Int32 Maximum;
    /// <summary>Fuzz hint.</summary>
    [MarshalAs(UnmanagedType.I4)]
    public Int32 Fuzz;
    /// <summary>dead-zone hint.</summary>
    [MarshalAs(UnmanagedType.I4)]
    public Int32 Flat;
    /// <summary>Unit resolution hint, units/mm or rad.</summary>
    [MarshalAs(UnmanagedType.I4)]
    public Int32 Resolution;

    public AxisCalibration2()
    {
    }

    public AxisCalibration2(int value, int minimum, int maximum, int fuzz, int flat, int resolution)
    {
        Value = value;
        Minimum = minimum;
        Maximum = maximum;
        Fuzz = fuzz;
        Flat = flat;
        Resolution = resolution;
    }

    /// <summary>
    /// Reads all six fields immediately; ptr must point to at least DataSize readable bytes.
    /// </summary>
    public AxisCalibration2(IntPtr ptr)
    {
        ReadFromPointer(ptr);
    }

    public void ReadFromPointer(IntPtr ptr)
    {
        // Fields are read in declaration order at consecutive 4-byte offsets, so native memory
        // must hold six packed 32-bit integers in exactly this order: 0, 4, 8, 12, 16, 20.
        Value = Marshal.ReadInt32(ptr);
        Minimum = Marshal.ReadInt32(ptr, Marshal.SizeOf(typeof(Int32)));
        Maximum = Marshal.ReadInt32(ptr, 2 * Marshal.SizeOf(typeof(Int32)));
        Fuzz = Marshal.ReadInt32(ptr, 3 * Marshal.SizeOf(typeof(Int32)));
        Flat = Marshal.ReadInt32(ptr, 4 * Marshal.SizeOf(typeof(Int32)));
        Resolution = Marshal.ReadInt32(ptr, 5 * Marshal.SizeOf(typeof(Int32)));
    }

    public static AxisCalibration2 FromPointer(IntPtr ptr)
    {
        return new AxisCalibration2(ptr);
    }

    /// <summary>
    /// Copies the six native values in order: value, minimum, maximum, fuzz, flat, resolution.
    /// </summary>
    public static implicit operator AxisCalibration2(EvdevStructs.InputAbsInfo absInfo)
    {
        return new AxisCalibration2(absInfo.Value, absInfo.Minimum, absInfo.Maximum, absInfo.Fuzz, absInfo.Flat, absInfo.Resolution);
    }
}
/// <summary>A wrapper for AxisCalibration2 backed by unmanaged memory whose address can be passed to native code.</summary>
internal class NativeAxisCalibration
{
    /// <summary>Field axis.</summary>
    private AxisCalibration2 calibration;
    /// <summary>Field ptr.</summary>
    private IntPtr pointer;

    /// <summary>Gets AxisCalibration2 object.</summary>
    /// <value>AxisCalibration2 value.</value>
    public AxisCalibration2 Calibration
    {
        get
        {
            return calibration;
        }
    }

    /// <summary>Gets IntPtr object.</summary>
    /// <value>IntPtr value.</value>
    public IntPtr NativePointer
    {
        get
        {
            return pointer;
        }
    }

    /// <summary>Gets int value.</summary>
    /// <value>int value.</value>
    public Int32 Value
    {
        get
        {
            return calibration.Value;
        }
    }

    /// <summary>Gets int value.</summary>
    /// <value>int value.</value>
    public Int32 Minimum
    {
        get
        {
            return calibration.Minimum;
        }
    }

    /// <summary>Gets int value.</summary>
    /// <value>int value.</value>
    public Int32 Maximum
    {
        get
        {
            return calibration.Maximum;
        }
    }

    /// <summary>Gets int value.</summary>
    /// <value>int value.</value>
    public Int32 Flat
    {
        get
        {
            return calibration.Flat;
        }
    }

    /// <summary>Gets int value.</summary>
    /// <value>int value.</value>
    public Int32 Fuzz
    {
        get
        {
            return calibration.Fuzz;
        }
    }

    /// <summary>Gets int value.</summary>
    /// <value>int value.</value>
    public Int32 Resolution
    {
        get
        {
            return calibration.Resolution;
        }
    }

    public NativeAxisCalibration()
    {
        // The native block is sized from the managed layout and starts uninitialized, so Refresh
        // returns garbage until native code has filled it.
        pointer = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(AxisCalibration2)));
        // Calibration holds zeros until Refresh is called; it is a snapshot and does not track
        // later native writes.
        calibration = new AxisCalibration2();
    }

    /// <summary>
    /// The native block is released only when the finalizer runs, and there is no explicit release,
    /// so pointers handed out stay valid only while this object is reachable.
    /// </summary>
    ~NativeAxisCalibration()
    {
        if (pointer != IntPtr.Zero)
        {
            Marshal.FreeHGlobal(pointer);
        }
    }

    /// <summary>
    /// Copies the current native contents into the managed snapshot; call it after native code
    /// writes through NativePointer.
    /// </summary>
    public void Refresh()
    {
        calibration.ReadFromPointer(pointer);
    }

    /// <summary>Perform an implicit conversion from NativeAxisCalibration to IntPtr.</summary>
    /// <param name="obj">Object.</param>
    /// <returns>Result of the conversion.</returns>
    public static implicit operator IntPtr(NativeAxisCalibration obj)
    {
        // A null wrapper converts to a zero pointer, so native calls get a null address rather
        // than a managed exception.
        if (obj == null)
        {
            return IntPtr.Zero;
        }
        return obj.NativePointer;
    }

    /// <summary>Perform an implicit conversion from NativeAxisCalibration to AxisCalibration2.</summary>
    /// <param name="obj">Object.</param>
    /// <returns>Result of the conversion.</returns>
    public static implicit operator AxisCalibration2(NativeAxisCalibration obj)
    {
        // Returns the wrapper's own snapshot object, not a copy, so later Refresh calls change
        // what the caller holds.
        if (obj == null)
        {
            return null;
        }
        return obj.calibration;
    }
}
/// <summary>Information identifying a device event.</summary>
internal struct DeviceEventId
{
    /// <summary>Field node.</summary>
    public System.String Node;
    /// <summary>Field subsystem.</summary>
    public System.String SubSystem;
    /// <summary>Field devType.</summary>
    public System.String DevType;
    /// <summary>Field action.</summary>
    public System.String Action;

    /// <summary>
    /// All four strings are stored as given; null values are kept as null.
    /// </summary>
    public DeviceEventId(string node, string subSystem, string devType, string action)
    {
        Node = node;
        SubSystem = subSystem;
        DevType = devType;
        Action = action;
    }
}
/// <summary>Unmanaged C-style structure representing information about an input device event. This class must be allocated from unmanaged memory.</summary>
[StructLayout(LayoutKind.Sequential)]
internal class ReportBuffer : NativeBuffer
{
    /// <summary>
    /// Fields are 16-bit values at 2-byte steps; these offsets define the native layout and must
    /// not overlap.
    /// </summary>
    public const int TypeOffset = 0;
    public const int IndexOffset = 2;
    public const int DirectionOffset = 4;
    public const int TriggerButtonOffset = 6;
    public const int TriggerIntervalOffset = 8;
    public const int ReplayLengthOffset = 10;
    public const int ReplayDelayOffset = 12;
    public const int PaddingOffset = 14;

    /// <summary>Gets or sets UInt16 object.</summary>
    /// <value>UInt16 value.</value>
    public System.UInt16 Type
    {
        get
        {
            return ReadUShort(TypeOffset);
        }
        set
        {
            Write(value, TypeOffset);
        }
    }

    /// <summary>Gets or sets Int16 object.</summary>
    /// <value>Int16 value.</value>
    public System.Int16 Index
    {
        get
        {
            return ReadShort(IndexOffset);
        }
        set
        {
            Write(value, IndexOffset);
        }
    }

    /// <summary>Gets or sets UInt16 object.</summary>
    /// <value>UInt16 value.</value>
    public System.UInt16 Direction
    {
        get
        {
            return ReadUShort(DirectionOffset);
        }
        set
        {
            Write(value, DirectionOffset);
        }
    }

    /// <summary>Gets or sets UInt16 object.</summary>
    /// <value>UInt16 value.</value>
    public System.UInt16 TriggerButton
    {
        get
        {
            return ReadUShort(TriggerButtonOffset);
        }
        set
        {
            Write(value, TriggerButtonOffset);
        }
    }

    /// <summary>Gets or sets UInt16 object.</summary>
    /// <value>UInt16 value.</value>
    public System.UInt16 TriggerInterval
    {
        get
        {
            return ReadUShort(TriggerIntervalOffset);
        }
        set
        {
            Write(value, TriggerIntervalOffset);
        }
    }

    /// <summary>Gets or sets UInt16 object.</summary>
    /// <value>UInt16 value.</value>
    public System.UInt16 ReplayLength
    {
        get
        {
            return ReadUShort(ReplayLengthOffset);
        }
        set
        {
            Write(value, ReplayLengthOffset);
        }
    }

    /// <summary>Gets or sets UInt16 object.</summary>
    /// <value>UInt16 value.</value>
    public System.UInt16 ReplayDelay
    {
        get
        {
            return ReadUShort(ReplayDelayOffset);
        }
        set
        {
            Write(value, ReplayDelayOffset);
        }
    }

    public ReportBuffer() : base(EvdevStructs.FfEffect.Size)
    {
    }
}

/// <summary>Unmanaged C-style structure representing information about an input device event. This class must be allocated from unmanaged memory.</summary>
internal class ExtendedReportBuffer : ReportBuffer
{
    /// <summary>
    /// Extra fields continue the 2-byte layout right after PaddingOffset (14), at 16 and 18.
    /// </summary>
    public const int StrongMagnitudeOffset = 16;
    public const int WeakMagnitudeOffset = 18;

    /// <summary>Gets or sets UInt16 object.</summary>
    /// <value>UInt16 value.</value>
    public System.UInt16 WeakMagnitude
    {
        get
        {
            return ReadUShort(WeakMagnitudeOffset);
        }
        set
        {
            Write(value, WeakMagnitudeOffset);
        }
    }

    /// <summary>Gets or sets UInt16 object.</summary>
    /// <value>UInt16 value.</value>
    public System.UInt16 StrongMagnitude
    {
        get
        {
            return ReadUShort(StrongMagnitudeOffset);
        }
        set
        {
            Write(value, StrongMagnitudeOffset);
        }
    }

    public ExtendedReportBuffer()
    {
        // Type and Index are written into the native block through the base buffer, so the base
        // constructor must have allocated it first.
        Type = 80;
        Index = -1;
    }

    /// <summary>
    /// Both magnitudes are written in one call so a reader sees them updated together from the
    /// caller's side.
    /// </summary>
    public void SetMagnitudes(System.UInt16 weak, System.UInt16 strong)
    {
        WeakMagnitude = weak;
        StrongMagnitude = strong;
    }
}
/// <summary>Unmanaged C-style structure representing information about an input device.</summary>
[StructLayout(LayoutKind.Sequential)]
internal class InputFlags
{
    /// <summary>
    /// EffectCount is a 4-byte integer followed by single-byte booleans, so each flag maps to exactly
    /// one native byte in this order.
    /// </summary>
    [MarshalAs(UnmanagedType.I4)]
    public System.Int32 EffectCount;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasSine;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasConstant;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasSquare;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasTriangle;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasSawUp;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasSawDown;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasRamp;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasSpring;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasFriction;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasDamper;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasInertia;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasCustom;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasGain;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasAutocenter;
    [MarshalAs(UnmanagedType.U1)]
    public System.Boolean HasRumble;
}

/// <summary>Wrapper for a pointer to a null-terminated UTF-8 native string.</summary>
[StructLayout(LayoutKind.Sequential)]
internal struct NativeString
{
    /// <summary>
    /// Starting capacity of the shared decode buffer, in bytes; longer strings trigger GrowBuffer.
    /// </summary>
    private const int InitialBufferSize = 255;
    private const int BufferGrowStep = 100;
    private static Byte[] buffer;
    private static System.Object bufferLock;
    private unsafe void* pointer;

    static NativeString()
    {
        bufferLock = new System.Object();
        buffer = new System.Byte[InitialBufferSize];
    }

    public unsafe NativeString(void* ptr)
    {
        pointer = ptr;
    }

    /// <summary>Perform an implicit conversion from a native pointer to NativeString.</summary>
    /// <param name="ptr">Pointer.</param>
    /// <returns>Result of the conversion.</returns>
    public static unsafe implicit operator NativeString(void* ptr)
    {
        return new NativeString(ptr);
    }

    /// <summary>Perform an implicit conversion from NativeString to System.String.</summary>
    /// <param name="value">Object.</param>
    /// <returns>Result of the conversion.</returns>
    public static implicit operator System.String(NativeString value)
    {
        return value.ToString();
    }

    public override unsafe System.String ToString()
    {
        // A null pointer yields an empty string rather than throwing, so a missing native string
        // reads as "".
        if (pointer == null)
        {
            return string.Empty;
        }
        return PtrToString(pointer);
    }

    private static unsafe System.String PtrToString(void* ptr)
    {
        int length;
        if (ptr == null)
        {
            return string.Empty;
        }
        byte* bytes = (byte*)ptr;
        // Scans to the terminating zero byte; the pointer must reference a zero-terminated block
        // or this reads past its end.
        for (length = 0; bytes[length] != 0; length++)
        {
        }
        // An empty native string returns early, so the shared buffer is not locked or touched.
        if (length == 0)
        {
            return string.Empty;
        }
        string result;
        System.Object lockObj;
        // The decode buffer is static and shared by every NativeString, so copying and decoding
        // must happen under one lock to keep threads from overwriting each other's bytes.
        System.Threading.Monitor.Enter(lockObj = bufferLock);
        try
        {
            // The buffer only ever grows and is never shrunk, so after a long string it stays
            // large for all later calls.
            if (buffer.Length < length)
            {
                GrowBuffer(length);
            }
            Marshal.Copy((IntPtr)ptr, buffer, 0, length);
            // Only the first length bytes are decoded; bytes left over from an earlier, longer
            // string beyond that point are ignored.
            result = Encoding.UTF8.GetString(buffer, 0, length);
        }
        finally
        {
            System.Threading.Monitor.Exit(lockObj);
        }
        return result;
    }

    private static void GrowBuffer(int minSize)
    {
        int size = buffer.Length;
        // Grows in fixed steps from the current size, for example from 255 to a 300-byte string
        // gives 255 + 100 = 355.
        while (size < minSize)
        {
            size += BufferGrowStep;
        }
        // The old contents are discarded rather than copied, which is fine because the caller
        // overwrites the buffer right after growing it.
        buffer = new System.Byte[size];
    }
}
