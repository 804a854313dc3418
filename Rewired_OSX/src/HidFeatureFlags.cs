using System;

internal enum HidFeatureFlags : uint {
    Flag1 = 0x00000001,
    Flag2 = 0x00000002,
    Flag4 = 0x00000004,
    Flag8 = 0x00000008,
    Flag16 = 0x00000010,
    Flag32 = 0x00000020,
    Flag64 = 0x00000040,
    Flag128 = 0x00000080,
    Flag256 = 0x00000100,
    Flag512 = 0x00000200,

    /// <summary>
    /// Union of Flag1 through Flag512.
    /// </summary>
    AllLowBits = 0x000003FF,

    Bit29 = 0x20000000,
    Bit30 = 0x40000000,
    Bit31 = 0x80000000,

    /// <summary>
    /// The OR yields UInt32.MaxValue, every bit set.
    /// </summary>
    AllBits = ushort.MaxValue | UInt32.MaxValue,
}
