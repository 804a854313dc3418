/*
 * Bit flags that say which effect parameters a call applies, combined with bitwise OR; the top
 * three bits are control flags.
 */
using System;

internal enum EffectParameterFlags : uint {
    Duration = 0x00000001,
    SamplePeriod = 0x00000002,
    Gain = 0x00000004,
    TriggerButton = 0x00000008,
    TriggerRepeatInterval = 0x00000010,
    Axes = 0x00000020,
    Direction = 0x00000040,
    Envelope = 0x00000080,
    TypeSpecificParams = 0x00000100,
    StartDelay = 0x00000200,

    /// <summary>
    /// Union of Duration through StartDelay.
    /// </summary>
    AllParams = 0x000003FF,

    Start = 0x20000000,
    NoRestart = 0x40000000,
    NoDownload = 0x80000000,

    /// <summary>
    /// Evaluates to 0xFFFFFFFF, every bit set.
    /// </summary>
    AllBits = ushort.MaxValue | UInt32.MaxValue,
}
