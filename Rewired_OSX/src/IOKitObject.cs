using System;
using System.Runtime.InteropServices;

/// <summary>
/// IOKit registry calls on io_object_t handles (services and iterators).
/// </summary>
internal static class IOKitObject
{
    private const string IOKitLibrary = "/System/Library/Frameworks/IOKit.framework/IOKit";

    [DllImport(IOKitLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int IOObjectRetain(uint obj);

    [DllImport(IOKitLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int IOObjectRelease(uint obj);

    [DllImport(IOKitLibrary, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool IOObjectConformsTo(uint obj, string className);

    /// <summary>
    /// Returns a matching dictionary for services of the class; it is consumed by
    /// IOServiceGetMatchingServices.
    /// </summary>
    [DllImport(IOKitLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr IOServiceMatching(string name);

    /// <summary>
    /// Consumes one reference of matching. The iterator must be released by the caller.
    /// </summary>
    [DllImport(IOKitLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern int IOServiceGetMatchingServices(uint masterPort, IntPtr matching, out uint existing);

    [DllImport(IOKitLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern uint IOIteratorNext(uint iterator);
}

/// <summary>
/// FFCAPABILITIES, filled by FFDeviceGetForceFeedbackCapabilities: 72 bytes, of which the layer
/// reads the number of force-feedback axes (motors).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 72)]
internal struct FFCAPABILITIES
{
    public uint ffSpecVer;
    public uint supportedEffects;
    public uint emulatedEffects;
    public uint subType;
    public uint numFfAxes;
}
