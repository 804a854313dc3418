/*
 * Pairs a native pointer with a text label. Implicit conversions let the struct pass directly
 * where an IntPtr or a string is expected.
 */
using System;

internal struct NativeHandle
{
    private IntPtr _handle;
    private string _label;

    public IntPtr Handle
    {
        get
        {
            return _handle;
        }
    }

    public string Label
    {
        get
        {
            return _label;
        }
    }

    public NativeHandle(IntPtr handle, string label)
    {
        _handle = handle;
        _label = label;
    }

    public static implicit operator IntPtr(NativeHandle obj)
    {
        return obj._handle;
    }

    /// <summary>
    /// A default instance converts to a null string.
    /// </summary>
    public static implicit operator string(NativeHandle obj)
    {
        return obj._label;
    }
}
