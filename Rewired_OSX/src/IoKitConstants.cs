using System;

#pragma warning disable 1591

internal static class IoKitConstants {
    public const uint MaxUnsigned = 4294967295;
    public const uint Percent100 = 100;
    public const uint Basis10000 = 10000;
    public const uint Basis1000000 = 1000000;
    public const uint UnsignedTwo = 2;
    public const uint UnsignedZero = 0;
    public const uint UnsignedFour = 4;
    public const uint UnsignedEight = 8;
    public const uint UnsignedTwelve = 12;
    public const uint UnsignedSixteen = 16;
    public const uint UnsignedTwenty = 20;
    public const uint CodeBase48 = 48;
    public const uint Code49 = 49;
    public const uint Code50 = 50;
    public const uint Code51 = 51;
    public const uint Code52 = 52;
    public const uint Code53 = 53;
    public const uint Code54 = 54;
    public const uint Code55 = 55;
    public const uint Code56 = 56;
    public const uint Code57 = 57;
    public const uint Code58 = 58;
    public const uint Code59 = 59;
    public const uint Code60 = 60;
    public const uint Code61 = 61;
    public const uint Code62 = 62;
    public const uint Code63 = 63;
    public const uint Code64 = 64;
    public const uint Code65 = 65;
    public const uint Code66 = 66;
    public const uint Code67 = 67;
    public const uint Code68 = 68;
    public const uint Code69 = 69;
    public const uint Code70 = 70;
    public const uint Code71 = 71;
    public const uint Code72 = 72;
    public const uint Code73 = 73;
    public const uint Code74 = 74;
    public const uint Code75 = 75;
    public const uint Code76 = 76;
    public const uint Code77 = 77;
    public const uint Code78 = 78;
    public const uint Code79 = 79;

    public const int IntZero = 0;
    public const int IntOne = 1;
    public const int IntThree = 3;
    public const int IntFour = 4;
    public const int IntEight = 8;
    public const int IntTwelve = 12;
    /// <summary>
    /// These are negative 32-bit status values compared as int; keep them signed, since widening to
    /// uint or long breaks equality against returned codes.
    /// </summary>
    public const int NegativeStatusA = -2147221164;
    public const int NegativeStatusB = -2147483645;
    public const int NegativeStatusC = -2147483644;
    public const int NegativeStatusD = -2147483640;
    public const int NegativeStatusE = -2147483646;
    public const int NegativeStatusF = -2147483647;
    public const int NegativeStatusG = -2147483638;
    public const int NegativeCodeA = -2147220991;
    public const int NegativeCodeB = -2147220990;
    public const int NegativeCodeC = -2147220989;
    public const int NegativeCodeD = -2147220988;
    public const int NegativeCodeE = -2147220986;
    public const int NegativeCodeF = -2147220984;
    public const int NegativeCodeG = -2147220983;
    public const int NegativeCodeH = -2147220736;
    public const int NegativeCodeI = -2147220735;
    public const int NegativeCodeJ = -2147220734;
    public const int NegativeCodeK = -2147220733;
    public const int NegativeCodeL = -2147220732;
    public const int NegativeCodeM = -2147220731;
    public const int NegativeCodeN = -2147220730;
    public const int NegativeCodeO = -2147220729;

    /// <summary>
    /// Each property calls into native code on every read instead of caching, so callers that
    /// compare identifiers should read once and hold the pointer.
    /// </summary>
    public static IntPtr PluginInterfaceIdA { get { return Win32Support.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 96, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    /// <summary>
    /// These twelve identifiers share every byte except the fourth, which runs 96 through 107 from
    /// A to L; editing any other byte changes all of them together.
    /// </summary>
    public static IntPtr PluginInterfaceIdB { get { return Win32Support.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 97, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr PluginInterfaceIdC { get { return Win32Support.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 98, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr PluginInterfaceIdD { get { return Win32Support.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 99, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr PluginInterfaceIdE { get { return Win32Support.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 100, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr PluginInterfaceIdF { get { return Win32Support.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 101, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr PluginInterfaceIdG { get { return Win32Support.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 102, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr PluginInterfaceIdH { get { return Win32Support.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 103, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr PluginInterfaceIdI { get { return Win32Support.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 104, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr PluginInterfaceIdJ { get { return Win32Support.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 105, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr PluginInterfaceIdK { get { return Win32Support.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 106, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr PluginInterfaceIdL { get { return Win32Support.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 107, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }

    /// <summary>
    /// For x = 3 this gives 24 + 12 = 36, a byte offset of four-byte entries after a 24-byte
    /// header; large x wraps silently in unsigned arithmetic.
    /// </summary>
    public static uint ComputeSlotOffset(uint x) {
        return 24 + x*4;
    }

    /// <summary>
    /// Same four-byte stride as ComputeSlotOffset but starting at 32, so for x = 3 it gives 44.
    /// </summary>
    public static uint ComputeTableOffset(uint x) {
        return 32 + x*4;
    }

    /// <summary>
    /// Adds x to 48, so x = 0 to 31 gives the named codes 48 to 79; any larger x yields a value
    /// with no constant here.
    /// </summary>
    public static uint ComputeCodeOffset(uint x) {
        return CodeBase48 + x;
    }
}

#pragma warning restore 1591
