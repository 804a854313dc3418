/*
 * Copies values out of a native CoreFoundation dictionary into a managed string-keyed dictionary,
 * and turns single CoreFoundation numbers, booleans, strings and arrays into managed values. The
 * Add*Value methods check their arguments and ask the native dictionary whether it holds the key.
 * If it does, they pass it to the matching Read* method, which looks the key up again and converts
 * the value. The Read*Safe methods take a value pointer directly and return a default, rather than
 * throwing, when the pointer is zero or the CF type does not match. No state is kept between
 * calls.
 */
using System;
using System.Text;

internal static class CfDictionaryConverter
{
    /// <summary>
    /// A null or empty key, a zero properties pointer, or a null or zero property reference throws
    /// ArgumentNullException before any native call. Dictionary.Add is used, so a key already in
    /// the managed dictionary makes the call throw, and this includes adding the 0u placeholder.
    /// </summary>
    public static void AddUIntValue(
        System.Collections.Generic.Dictionary<string, object> dictionary,
        IntPtr propertiesPtr,
        string key,
        CfString propertyRef,
        bool addDefaultIfMissing = false)
    {
        if (dictionary == null || key == null || key == String.Empty)
            throw new ArgumentNullException();
        if (propertiesPtr == IntPtr.Zero || propertyRef == null || (IntPtr)propertyRef == IntPtr.Zero)
            throw new ArgumentNullException();
        if (CoreFoundation.CFDictionaryContainsKey(propertiesPtr, (IntPtr)propertyRef) == false)
        {
            // When addDefaultIfMissing is true, a missing key adds 0u as a placeholder entry. When it
            // is false, the key is left out of the dictionary.
            if (addDefaultIfMissing)
                dictionary.Add(
                    key,
                    0u
                    );
            return;
        }

        // The key was found, so ReadUIntNumber looks it up a second time and converts it. The
        // boxed uint goes in under the managed key, not under the native property name.
        dictionary.Add(key, ReadUIntNumber(propertiesPtr, propertyRef));
    }

    /// <summary>
    /// Follows the same pattern as AddUIntValue. The stored object is a boxed long even when the
    /// CFNumber held only 4 bytes, so readers must unbox it as long.
    /// </summary>
    public static void AddLongValue(
        System.Collections.Generic.Dictionary<string, object> dictionary,
        IntPtr propertiesPtr,
        string key,
        CfString propertyRef,
        bool addDefaultIfMissing = false)
    {
        if (
            dictionary == null ||
            key == null ||
            key == String.Empty ||
            propertiesPtr == IntPtr.Zero ||
            propertyRef == null ||
            (IntPtr)propertyRef == IntPtr.Zero)
            throw new ArgumentNullException();
        if (CoreFoundation.CFDictionaryContainsKey(propertiesPtr, (IntPtr)propertyRef) == false)
        {
            if (addDefaultIfMissing)
                dictionary.Add(
                    key,
                    0L
                    );
            return;
        }

        // ReadLongNumber picks a 64- or 32-bit read from the number's byte size, and it throws for
        // any other size.
        dictionary.Add(key, ReadLongNumber(propertiesPtr, propertyRef));
    }

    /// <summary>
    /// Follows the same pattern as AddUIntValue. A missing key becomes false only when a default is
    /// requested, so false can mean either a stored false or an absent key.
    /// </summary>
    public static void AddBoolValue(
        System.Collections.Generic.Dictionary<string, object> dictionary,
        IntPtr propertiesPtr,
        string key,
        CfString propertyRef,
        bool addDefaultIfMissing = false)
    {
        if (dictionary == null || key == null || key == String.Empty || propertiesPtr == IntPtr.Zero || propertyRef == null || (IntPtr)propertyRef == IntPtr.Zero)
            throw new ArgumentNullException();
        if (CoreFoundation.CFDictionaryContainsKey(propertiesPtr, (IntPtr)propertyRef) == false)
        {
            if (addDefaultIfMissing)
                dictionary.Add(
                    key,
                    false
                    );
            return;
        }

        dictionary.Add(key, ReadBoolValue(propertiesPtr, propertyRef));
    }

    /// <summary>
    /// Stores the raw CF object pointer rather than a converted value. Nothing here retains it, so
    /// under the CoreFoundation Get rule it stays usable only while the native dictionary holds
    /// that value.
    /// </summary>
    public static void AddIntPtrValue(
        System.Collections.Generic.Dictionary<string, object> dictionary,
        IntPtr propertiesPtr,
        string key,
        CfString propertyRef,
        bool addDefaultIfMissing = false)
    {
        if (dictionary == null || key == null)
            throw new ArgumentNullException();
        if (propertiesPtr == IntPtr.Zero || propertyRef == null || key == String.Empty || (IntPtr)propertyRef == IntPtr.Zero)
            throw new ArgumentNullException();
        if (CoreFoundation.CFDictionaryContainsKey(propertiesPtr, (IntPtr)propertyRef) == false)
        {
            if (addDefaultIfMissing)
                dictionary.Add(
                    key,
                    IntPtr.Zero
                    );
            return;
        }

        dictionary.Add(key, ReadIntPtrValue(propertiesPtr, propertyRef));
    }

    /// <summary>
    /// Follows the same pattern as AddUIntValue, with string.Empty as the placeholder for a missing
    /// key.
    /// </summary>
    public static void AddStringValue(
        System.Collections.Generic.Dictionary<string, object> dictionary,
        IntPtr propertiesPtr,
        string key,
        CfString propertyRef,
        bool addDefaultIfMissing = false)
    {
        if (dictionary == null || key == null ||
            propertiesPtr == IntPtr.Zero || key == String.Empty ||
            propertyRef == null || (IntPtr)propertyRef == IntPtr.Zero)
            throw new ArgumentNullException();
        if (CoreFoundation.CFDictionaryContainsKey(propertiesPtr, (IntPtr)propertyRef) == false)
        {
            if (addDefaultIfMissing)
                dictionary.Add(
                    key,
                    string.Empty
                    );
            return;
        }

        dictionary.Add(key, ReadStringValue(propertiesPtr, propertyRef));
    }

    /// <summary>
    /// CFDictionaryGetValue returns zero for an absent key. With throwExceptions set, that case
    /// throws with the native key's text in the message.
    /// </summary>
    public static uint ReadUIntNumber(
        IntPtr dictionary,
        CfString key,
        bool throwExceptions = true)
    {
        if (dictionary == IntPtr.Zero || key == null || (IntPtr)key == IntPtr.Zero)
            throw new ArgumentNullException();

        IntPtr valuePtr = CoreFoundation.CFDictionaryGetValue(dictionary, (IntPtr)key);
        if (valuePtr == IntPtr.Zero)
        {
            if (throwExceptions)
                throw new Exception("Dictionary key \"" + key.Value + "\" not found!");
        }

        return CoreFoundation.CFNumberGetUInt32(valuePtr);
    }

    public static long ReadLongNumber(IntPtr dictionary, CfString key, bool throwExceptions = true)
    {
        if (dictionary == IntPtr.Zero || key == null || (IntPtr)key == IntPtr.Zero)
            throw new ArgumentNullException();

        IntPtr valuePtr = CoreFoundation.CFDictionaryGetValue(dictionary, (IntPtr)key);
        if (valuePtr == IntPtr.Zero)
        {
            if (throwExceptions)
                throw new Exception("Dictionary key \"" + key.Value + "\" not found!");
        }

        // The byte size picks the reader. For 8 bytes it reads Int64. For 4 bytes it reads Int32
        // widened to long, so a stored -1 returns -1L. Any other size, such as 1 or 2, reaches the
        // exception below.
        var numberByteSize = (long)CoreFoundation.CFNumberGetByteSize(valuePtr);
        if (numberByteSize == 8)
            return CoreFoundation.CFNumberGetInt64(valuePtr);
        if (numberByteSize == 4)
            return CoreFoundation.CFNumberGetInt32(valuePtr);

        throw new Exception("Unexpected number of bytes in CFNumber: " + numberByteSize);
    }

    public static bool ReadBoolValue(IntPtr dictionary, CfString key, bool throwExceptions = true)
    {
        if (dictionary == IntPtr.Zero || key == null || (IntPtr)key == IntPtr.Zero)
            throw new ArgumentNullException();

        IntPtr valuePtr = CoreFoundation.CFDictionaryGetValue(dictionary, (IntPtr)key);
        if (valuePtr == IntPtr.Zero)
        {
            if (throwExceptions)
                throw new Exception("Dictionary key \"" + key.Value + "\" not found!");
        }

        // CFBooleanGetValue reads the flag. No CFBoolean type check is made here, unlike in
        // ReadBoolSafe.
        bool boolValue = CoreFoundation.CFBooleanGetValue(valuePtr);
        return boolValue;
    }

    public static string ReadStringValue(IntPtr dictionary, CfString key, bool throwExceptions = true)
    {
        if (dictionary == IntPtr.Zero || key == null || (IntPtr)key == IntPtr.Zero)
            throw new ArgumentNullException();

        IntPtr valuePtr = CoreFoundation.CFDictionaryGetValue(dictionary, (IntPtr)key);
        if (valuePtr == IntPtr.Zero)
        {
            if (throwExceptions)
                throw new Exception("Dictionary key \"" + key.Value + "\" not found!");
        }

        // CfString.ToManagedString turns the CFString pointer into a managed string.
        return CfString.ToManagedString(valuePtr);
    }

    public static IntPtr ReadIntPtrValue(IntPtr dictionary, CfString key, bool throwExceptions = true)
    {
        if (dictionary == IntPtr.Zero || key == null || (IntPtr)key == IntPtr.Zero)
            throw new ArgumentNullException();

        IntPtr valuePtr = CoreFoundation.CFDictionaryGetValue(dictionary, (IntPtr)key);
        if (valuePtr == IntPtr.Zero)
        {
            if (throwExceptions)
                throw new Exception("Dictionary key \"" + key.Value + "\" not found!");
        }

        // Returns the looked-up pointer unchanged and unretained.
        return valuePtr;
    }

    /// <summary>
    /// A zero pointer and a non-CFNumber object both return 0, so callers cannot tell them apart
    /// from a stored 0.
    /// </summary>
    public static uint ReadUIntNumberSafe(IntPtr valuePtr)
    {
        if (valuePtr == IntPtr.Zero)
            return 0;
        // Both type IDs are cast to int before they are compared.
        if ((int)CoreFoundation.CFGetTypeID(valuePtr) != (int)CoreFoundation.CFNumberGetTypeID())
            return 0;
        uint value = CoreFoundation.CFNumberGetUInt32(valuePtr);
        return value;
    }

    /// <summary>
    /// Unlike ReadLongNumber, this reads as Int64 without looking at the number's byte size. A zero
    /// pointer or a non-CFNumber object returns 0L.
    /// </summary>
    public static long ReadLongNumberSafe(IntPtr valuePtr)
    {
        if (valuePtr == IntPtr.Zero)
            return 0L;
        if ((int)CoreFoundation.CFGetTypeID(valuePtr) != (int)CoreFoundation.CFNumberGetTypeID())
            return 0L;
        long value = CoreFoundation.CFNumberGetInt64(valuePtr);
        return value;
    }

    public static bool ReadBoolSafe(IntPtr valuePtr)
    {
        if (valuePtr == IntPtr.Zero) return false;
        // The object must be a CFBoolean. CFBooleanGetValue then reads the flag.
        if ((int)CoreFoundation.CFGetTypeID(valuePtr) != (int)CoreFoundation.CFBooleanGetTypeID())
            return false;
        bool value = CoreFoundation.CFBooleanGetValue(valuePtr);
        return value;
    }

    /// <summary>
    /// Returns string.Empty for a zero pointer or for any object whose type ID is not the CFString
    /// type ID. It converts only after that check passes.
    /// </summary>
    public static string ReadStringSafe(IntPtr valuePtr)
    {
        if (valuePtr == IntPtr.Zero)
            return string.Empty;
        if ((int)CoreFoundation.CFGetTypeID(valuePtr) != CfString.GetTypeID())
            return string.Empty;

        string value = CfString.ToManagedString(valuePtr);
        return value;
    }

    /// <summary>
    /// A zero array pointer returns null rather than an empty array. An empty CFArray gives a
    /// zero-length array. The elements are copied as bare pointers and are not retained, so the
    /// CFArray still owns them.
    /// </summary>
    public static IntPtr[] ToIntPtrArray(IntPtr arrayPtr)
    {
        if (arrayPtr == IntPtr.Zero)
            return null;
        // The array is sized from CFArrayGetCount cast to int, and the loop then fetches each
        // index from 0 to count minus 1 with CFArrayGetValueAtIndex.
        var array = new IntPtr[(int)CoreFoundation.CFArrayGetCount(arrayPtr)];
        for (int i = 0; i < array.Length; i++) {
            array[i] = CoreFoundation.CFArrayGetValueAtIndex(arrayPtr, (CFIndex)i);
        }
        return array;
    }
}
