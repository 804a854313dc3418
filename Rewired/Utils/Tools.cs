using System;
using System.Collections.Generic;
using System.Text;
using Rewired.Data.Mapping;

namespace Rewired.Utils
{
    public static class ArrayTools
    {
        public static void Fill<T>(T[] array, T value)
        {
            for (int i = 0; i < array.Length; i++) array[i] = value;
        }
    }

    public static class CollectionTools
    {
        public static TValue GetDictionaryValueSafe<TKey, TValue>(Dictionary<TKey, TValue> dictionary, TKey key)
        {
            TValue value;
            if (dictionary == null || key == null || !dictionary.TryGetValue(key, out value)) return default(TValue);
            return value;
        }

        public static TValue GetDictionaryValueSafe<TValue>(Dictionary<string, object> dictionary, string key)
        {
            object value;
            if (dictionary == null || key == null || !dictionary.TryGetValue(key, out value) || !(value is TValue)) return default(TValue);
            return (TValue)value;
        }
    }

    public static class InputTools
    {
        /// <summary>
        /// Whether a hat direction of an unknown controller is read, and as which hat type. The
        /// configuration does not force four-way hats, so every direction is read as mapped.
        /// </summary>
        public static bool HandleForced4WayHatsOnUnknownControllers(int direction, ref HatType hatType)
        {
            return true;
        }

        /// <summary>A hardware identifier without white space.</summary>
        public static string FormatHardwareIdentifierString(string identifier)
        {
            if (identifier == null) return null;
            var sb = new StringBuilder(identifier.Length);
            foreach (char c in identifier) if (!char.IsWhiteSpace(c)) sb.Append(c);
            return sb.ToString();
        }
    }

    public static class StringTools
    {
        /// <summary>A device string without control characters and surrounding white space.</summary>
        public static string SanitizeDeviceString(string text)
        {
            if (text == null) return null;
            var sb = new StringBuilder(text.Length);
            foreach (char c in text) if (!char.IsControl(c)) sb.Append(c);
            return sb.ToString().Trim();
        }
    }

    public static class NativeTools
    {
        public static IntPtr OffsetIntPtr(IntPtr pointer, int offset)
        {
            return IntPtr.Add(pointer, offset);
        }
    }

    public static class SystemInfo
    {
        public static bool is64Bit { get { return IntPtr.Size == 8; } }
    }
}
