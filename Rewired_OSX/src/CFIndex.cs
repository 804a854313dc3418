/*
 * Wraps a pointer-sized native integer, so index and length arguments take the platform's width in
 * native calls. Only an int converts implicitly into it; it reads back as int or long.
 */
using System;

internal struct CFIndex
{
    private IntPtr _value;

    public int Int32Value
    {
        get
        {
            // In a 64-bit process, ToInt32 throws OverflowException when the value does not fit in
            // an int. Use Int64Value or the long conversion for values that may be large.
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

    private CFIndex(IntPtr value)
    {
        _value = value;
    }

    public static implicit operator int(CFIndex index)
    {
        return index._value.ToInt32();
    }

    public static implicit operator CFIndex(int value)
    {
        return new CFIndex(new IntPtr(value));
    }

    public static implicit operator long(CFIndex index)
    {
        return index._value.ToInt64();
    }

    public override bool Equals(object obj)
    {
        if (obj == null)
        {
            return false;
        }

        if (!(obj is CFIndex))
        {
            return false;
        }

        CFIndex nativeIndex = (CFIndex)obj;
        // Equal only to another CFIndex with the same value; a boxed int never compares equal.
        return _value == nativeIndex._value;
    }

    /// <summary>
    /// Same test as Equals, but it takes the struct directly, so nothing is boxed.
    /// </summary>
    public bool IsSameAs(CFIndex other)
    {
        return _value == other._value;
    }

    public override int GetHashCode()
    {
        return _value.GetHashCode();
    }
}
