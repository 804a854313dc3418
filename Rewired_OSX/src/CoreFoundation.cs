/*
 * Binds the CoreFoundation calls the layer uses through P/Invoke and wraps a few of them. CfString
 * owns a CFString built from a managed string and also turns any CFString back into a .NET string.
 * The CFNumber readers widen every number to 64 bits before narrowing it. The exported constants
 * are static readonly fields, so they are resolved once, on first use of the CoreFoundation class;
 * if the library or a symbol cannot be found, that first use throws and the class stays unusable.
 * CFIndex converts to and from int in both directions, as CfString's calls rely on.
 */
using System;
using System.Runtime.InteropServices;

/// <summary>
/// The CoreFoundation functions and constants the layer reaches. The constants are data symbols,
/// read through the library's exports.
/// </summary>
internal static class CoreFoundation
{
    private const string CoreFoundationLibrary = "/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation";

    /// <summary>
    /// kCFAllocatorDefault and kCFRunLoopDefaultMode are exported variables that hold a pointer, so
    /// the export's address is read through to get the value that callers pass on.
    /// </summary>
    public static readonly IntPtr kCFAllocatorDefault = Marshal.ReadIntPtr(GetSymbol("kCFAllocatorDefault"));
    public static readonly IntPtr kCFRunLoopDefaultMode = Marshal.ReadIntPtr(GetSymbol("kCFRunLoopDefaultMode"));
    /// <summary>
    /// The callback tables are structs that native functions take by address, so the export address
    /// itself is kept and never dereferenced.
    /// </summary>
    public static readonly IntPtr kCFTypeArrayCallBacks = GetSymbol("kCFTypeArrayCallBacks");
    public static readonly IntPtr kCFTypeDictionaryKeyCallBacks = GetSymbol("kCFTypeDictionaryKeyCallBacks");
    public static readonly IntPtr kCFTypeDictionaryValueCallBacks = GetSymbol("kCFTypeDictionaryValueCallBacks");

    /// <summary>
    /// Loads the library the way the DllImports below do, so a resolver registered for this
    /// assembly applies to the data symbols as well.
    /// </summary>
    private static IntPtr GetSymbol(string name)
    {
        // GetExport throws EntryPointNotFoundException when the name is not exported, and that
        // surfaces as a failure of the static field initializers above.
        return NativeLibrary.GetExport(NativeLibrary.Load(CoreFoundationLibrary, typeof(CoreFoundation).Assembly, null), name);
    }

    /// <summary>
    /// CFRelease balances a CFRetain or a Create call; CfString.Dispose uses it for the strings
    /// CfString creates.
    /// </summary>
    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern void CFRelease(IntPtr cf);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFRetain(IntPtr cf);

    /// <summary>
    /// A CFTypeRef's kind can be told by comparing this ID with CFNumberGetTypeID,
    /// CFBooleanGetTypeID, CFArrayGetTypeID or CFStringGetTypeID before reading it.
    /// </summary>
    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern CFIndex CFGetTypeID(IntPtr cf);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern CFIndex CFNumberGetTypeID();

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern CFIndex CFBooleanGetTypeID();

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CFBooleanGetValue(IntPtr boolean);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern CFIndex CFArrayGetTypeID();

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern CFIndex CFStringGetTypeID();

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern CFIndex CFNumberGetByteSize(IntPtr number);

    /// <summary>
    /// CFNumberGetValue writes the number into valuePtr in the requested type and returns whether
    /// the conversion was exact.
    /// </summary>
    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CFNumberGetValue(IntPtr number, int theType, IntPtr valuePtr);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFNumberCreate(IntPtr allocator, int theType, IntPtr valuePtr);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    [return: MarshalAs(UnmanagedType.U1)]
    public static extern bool CFDictionaryContainsKey(IntPtr theDict, IntPtr key);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFDictionaryGetValue(IntPtr theDict, IntPtr key);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFDictionaryCreateMutable(IntPtr allocator, CFIndex capacity, IntPtr keyCallBacks, IntPtr valueCallBacks);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern void CFDictionarySetValue(IntPtr theDict, IntPtr key, IntPtr value);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFArrayCreateMutable(IntPtr allocator, CFIndex capacity, IntPtr callBacks);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern void CFArrayAppendValue(IntPtr theArray, IntPtr value);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern CFIndex CFArrayGetCount(IntPtr theArray);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFArrayGetValueAtIndex(IntPtr theArray, CFIndex idx);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFRunLoopGetCurrent();

    /// <summary>
    /// numChars counts UTF-16 code units, which is what string.Length gives, so surrogate pairs are
    /// passed whole.
    /// </summary>
    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFStringCreateWithCharacters(IntPtr alloc, [MarshalAs(UnmanagedType.LPWStr)] string chars, CFIndex numChars);

    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl)]
    public static extern CFIndex CFStringGetLength(IntPtr theString);

    /// <summary>
    /// The two indexes are the CFRange (location, length) that the native function takes by value.
    /// </summary>
    [DllImport(CoreFoundationLibrary, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
    public static extern void CFStringGetCharacters(IntPtr theString, CFIndex location, CFIndex length, [Out] char[] buffer);

    /// <summary>
    /// Reads any CFNumber as a signed 64-bit value (kCFNumberSInt64Type); the narrower readers
    /// below keep its low bits.
    /// </summary>
    public static unsafe long CFNumberGetInt64(IntPtr number)
    {
        long value = 0;
        // &value needs the unsafe context; value lives on the stack, and the pointer is only used
        // during this call.
        CFNumberGetValue(number, 4, (IntPtr)(&value));
        return value;
    }

    /// <summary>
    /// The cast keeps the low 32 bits: 0x100000005 reads back as 5, and a stored -1 stays -1.
    /// </summary>
    public static int CFNumberGetInt32(IntPtr number) { return (int)CFNumberGetInt64(number); }

    /// <summary>
    /// This is the same truncation, read as unsigned: a stored -1 gives 4294967295, and 3000000000
    /// comes back unchanged.
    /// </summary>
    public static uint CFNumberGetUInt32(IntPtr number) { return (uint)CFNumberGetInt64(number); }
}

/// <summary>
/// A CFString made from a managed string; Dispose releases it.
/// </summary>
internal sealed class CfString : IDisposable
{
    /// <summary>
    /// Set to IntPtr.Zero once disposed; because it is public and writable, callers can reach the
    /// raw reference.
    /// </summary>
    public IntPtr cfStringRef;
    public readonly string Value;

    public CfString(string value)
    {
        Value = value;
        // value.Length is evaluated before the call, so a null value throws NullReferenceException
        // and no CFString is created.
        cfStringRef = CoreFoundation.CFStringCreateWithCharacters(CoreFoundation.kCFAllocatorDefault, value, value.Length);
    }

    /// <summary>
    /// The cast hands out the reference without retaining it, so the pointer is only valid until
    /// this object is disposed.
    /// </summary>
    public static explicit operator IntPtr(CfString value) { return value.cfStringRef; }

    public static int GetTypeID() { return CoreFoundation.CFStringGetTypeID(); }

    /// <summary>
    /// Reads a CFString that the caller still owns; nothing is released here.
    /// </summary>
    public static string ToManagedString(IntPtr cfString)
    {
        // A null reference maps to a null string, while an empty CFString gives length 0, an empty
        // buffer and an empty string.
        if (cfString == IntPtr.Zero) return null;
        int length = CoreFoundation.CFStringGetLength(cfString);
        char[] buffer = new char[length];
        // The range (0, length) copies the whole string into the UTF-16 buffer in one call.
        CoreFoundation.CFStringGetCharacters(cfString, 0, length, buffer);
        return new string(buffer);
    }

    public void Dispose()
    {
        // Zeroing the reference after release makes a second Dispose do nothing instead of
        // releasing twice.
        if (cfStringRef != IntPtr.Zero) CoreFoundation.CFRelease(cfStringRef);
        cfStringRef = IntPtr.Zero;
    }
}

internal static class CfTypeIds
{
    public static int ArrayTypeId() { return CoreFoundation.CFArrayGetTypeID(); }
}

/// <summary>
/// CFUUIDGetConstantUUIDWithBytes takes the sixteen bytes one per argument, in order, and returns a
/// constant UUID that the library keeps, so callers do not release it.
/// </summary>
internal static class CFUUID
{
    [DllImport("/System/Library/Frameworks/CoreFoundation.framework/CoreFoundation", CallingConvention = CallingConvention.Cdecl)]
    public static extern IntPtr CFUUIDGetConstantUUIDWithBytes(IntPtr alloc, byte byte0, byte byte1, byte byte2, byte byte3, byte byte4, byte byte5, byte byte6, byte byte7, byte byte8, byte byte9, byte byte10, byte byte11, byte byte12, byte byte13, byte byte14, byte byte15);
}
