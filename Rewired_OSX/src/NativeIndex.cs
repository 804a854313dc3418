using System;

/// <summary>
/// Holds an index as a pointer-sized value, matching native index types whose width follows the
/// platform.
/// </summary>
internal struct NativeIndex
{
    private IntPtr _value;

    public int Int32Value
    {
        get
        {
            // ToInt32 throws on a 64-bit value that does not fit in an int.
            return _value.ToInt32();
        }
    }

    public long Int64Value
    {
        get
        {
            return _value.ToInt64();
        }
    }

    private NativeIndex(IntPtr value)
    {
        _value = value;
    }

    public static implicit operator int(NativeIndex index)
    {
        return index._value.ToInt32();
    }

    public static implicit operator NativeIndex(int value)
    {
        return new NativeIndex(new IntPtr(value));
    }

    public static implicit operator long(NativeIndex index)
    {
        return index._value.ToInt64();
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (!(obj is NativeIndex))
        {
            return false;
        }

        NativeIndex nativeIndex = (NativeIndex)obj;
        // Equal only to another NativeIndex with the same value; a boxed int never compares equal.
        return _value == nativeIndex._value;
    }

    public bool IsSameAs(NativeIndex other)
    {
        return _value == other._value;
    }

    public override int GetHashCode()
    {
        return _value.GetHashCode();
    }
}
