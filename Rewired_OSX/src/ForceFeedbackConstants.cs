/*
 * Constants for the macOS Force Feedback framework: scales for time, angle and magnitude, byte
 * offsets of joystick axes, sliders, hats and buttons in a data format, result codes, and effect
 * type identifiers. The numeric constants are plain values for filling effect parameters and
 * checking results. The identifier properties build a CFUUID pointer each time they are read. The
 * three offset helpers extend the fixed offsets to sliders, hats and buttons by index.
 */
using System;

#pragma warning disable 1591

internal static class ForceFeedbackConstants {
    /// <summary>
    /// Equals uint.MaxValue, the largest value a duration field can hold.
    /// </summary>
    public const uint FF_INFINITE = 4294967295;
    /// <summary>
    /// Angle scale: degrees are multiplied by 100, so 90 degrees is 9000.
    /// </summary>
    public const uint FF_DEGREES = 100;
    /// <summary>
    /// Full strength for magnitudes and gains, so half strength is 5000.
    /// </summary>
    public const uint FF_FFNOMINALMAX = 10000;
    /// <summary>
    /// Time scale of one million per second, so 0.5 seconds is 500000.
    /// </summary>
    public const uint FF_SECONDS = 1000000;
    public const uint FFEFF_OBJECTOFFSETS = 2;
    /// <summary>
    /// Axis offsets step four bytes, from X at 0 to RZ at 20. Sliders follow at 24 and hats at 32.
    /// </summary>
    public const uint FFJOFS_X = 0;
    public const uint FFJOFS_Y = 4;
    public const uint FFJOFS_Z = 8;
    public const uint FFJOFS_RX = 12;
    public const uint FFJOFS_RY = 16;
    public const uint FFJOFS_RZ = 20;
    /// <summary>
    /// Buttons are one byte apart, from 48 for button 0 to 79 for button 31; FFJOFS_BUTTON(x) gives
    /// the same values.
    /// </summary>
    public const uint FFJOFS_BUTTON0 = 48;
    public const uint FFJOFS_BUTTON1 = 49;
    public const uint FFJOFS_BUTTON2 = 50;
    public const uint FFJOFS_BUTTON3 = 51;
    public const uint FFJOFS_BUTTON4 = 52;
    public const uint FFJOFS_BUTTON5 = 53;
    public const uint FFJOFS_BUTTON6 = 54;
    public const uint FFJOFS_BUTTON7 = 55;
    public const uint FFJOFS_BUTTON8 = 56;
    public const uint FFJOFS_BUTTON9 = 57;
    public const uint FFJOFS_BUTTON10 = 58;
    public const uint FFJOFS_BUTTON11 = 59;
    public const uint FFJOFS_BUTTON12 = 60;
    public const uint FFJOFS_BUTTON13 = 61;
    public const uint FFJOFS_BUTTON14 = 62;
    public const uint FFJOFS_BUTTON15 = 63;
    public const uint FFJOFS_BUTTON16 = 64;
    public const uint FFJOFS_BUTTON17 = 65;
    public const uint FFJOFS_BUTTON18 = 66;
    public const uint FFJOFS_BUTTON19 = 67;
    public const uint FFJOFS_BUTTON20 = 68;
    public const uint FFJOFS_BUTTON21 = 69;
    public const uint FFJOFS_BUTTON22 = 70;
    public const uint FFJOFS_BUTTON23 = 71;
    public const uint FFJOFS_BUTTON24 = 72;
    public const uint FFJOFS_BUTTON25 = 73;
    public const uint FFJOFS_BUTTON26 = 74;
    public const uint FFJOFS_BUTTON27 = 75;
    public const uint FFJOFS_BUTTON28 = 76;
    public const uint FFJOFS_BUTTON29 = 77;
    public const uint FFJOFS_BUTTON30 = 78;
    public const uint FFJOFS_BUTTON31 = 79;

    /// <summary>
    /// Every success code is 0 or more. FF_TRUNCATEDANDRESTARTED is 12, which is FF_TRUNCATED 8 OR
    /// FF_EFFECTRESTARTED 4, so those two can be tested as bits.
    /// </summary>
    public const int FF_OK = 0;
    public const int FF_FALSE = 1;
    public const int FF_DOWNLOADSKIPPED = 3;
    public const int FF_EFFECTRESTARTED = 4;
    public const int FF_TRUNCATED = 8;
    public const int FF_TRUNCATEDANDRESTARTED = 12;
    /// <summary>
    /// Every error code from here down is negative, so any result below zero is a failure,
    /// whichever code it is.
    /// </summary>
    public const int FFERR_DEVICENOTREG = -2147221164;
    public const int FFERR_INVALIDPARAM = -2147483645;
    public const int FFERR_NOINTERFACE = -2147483644;
    public const int FFERR_GENERIC = -2147483640;
    public const int FFERR_OUTOFMEMORY = -2147483646;
    public const int FFERR_UNSUPPORTED = -2147483647;
    public const int E_PENDING = -2147483638;
    public const int FFERR_DEVICEFULL = -2147220991;
    public const int FFERR_MOREDATA = -2147220990;
    public const int FFERR_NOTDOWNLOADED = -2147220989;
    public const int FFERR_HASEFFECTS = -2147220988;
    public const int FFERR_INCOMPLETEEFFECT = -2147220986;
    public const int FFERR_EFFECTPLAYING = -2147220984;
    public const int FFERR_UNPLUGGED = -2147220983;
    public const int FFERR_INVALIDDOWNLOADID = -2147220736;
    public const int FFERR_DEVICEPAUSED = -2147220735;
    public const int FFERR_INTERNAL = -2147220734;
    public const int FFERR_EFFECTTYPEMISMATCH = -2147220733;
    public const int FFERR_UNSUPPORTEDAXIS = -2147220732;
    public const int FFERR_NOTINITIALIZED = -2147220731;
    public const int FFERR_EFFECTTYPENOTSUPPORTED = -2147220730;
    public const int FFERR_DEVICERELEASED = -2147220729;

    /// <summary>
    /// Each read calls CFUUIDGetConstantUUIDWithBytes again, passing IntPtr.Zero as the allocator;
    /// this class caches no result.
    /// </summary>
    public static IntPtr kFFEffectType_ConstantForce_ID { get { return CFUUID.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 96, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    /// <summary>
    /// These twelve identifiers share every byte except the fourth, which runs 96 through 107 from
    /// ConstantForce to CustomForce; editing any other byte changes all of them together.
    /// </summary>
    public static IntPtr kFFEffectType_RampForce_ID { get { return CFUUID.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 97, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr kFFEffectType_Square_ID { get { return CFUUID.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 98, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr kFFEffectType_Sine_ID { get { return CFUUID.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 99, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr kFFEffectType_Triangle_ID { get { return CFUUID.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 100, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr kFFEffectType_SawtoothUp_ID { get { return CFUUID.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 101, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr kFFEffectType_SawtoothDown_ID { get { return CFUUID.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 102, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr kFFEffectType_Spring_ID { get { return CFUUID.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 103, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr kFFEffectType_Damper_ID { get { return CFUUID.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 104, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr kFFEffectType_Inertia_ID { get { return CFUUID.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 105, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr kFFEffectType_Friction_ID { get { return CFUUID.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 106, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }
    public static IntPtr kFFEffectType_CustomForce_ID { get { return CFUUID.CFUUIDGetConstantUUIDWithBytes(IntPtr.Zero, 229, 89, 196, 107, 197, 205, 17, 214, 138, 28, 0, 3, 147, 83, 189, 0); } }

    /// <summary>
    /// Sliders take four bytes each from 24, right after RZ at 20: x = 0 gives 24, x = 1 gives 28.
    /// </summary>
    public static uint FFJOFS_SLIDER(uint x) {
        return 24 + x*4;
    }

    /// <summary>
    /// Same four-byte stride as FFJOFS_SLIDER but starting at 32, so for x = 3 it gives 44.
    /// </summary>
    public static uint FFJOFS_POV(uint x) {
        return 32 + x*4;
    }

    /// <summary>
    /// Adds x to the offset of button 0, so x = 5 gives 53, equal to FFJOFS_BUTTON5. x is not
    /// bounded, so 32 gives 80, which has no named constant.
    /// </summary>
    public static uint FFJOFS_BUTTON(uint x) {
        return FFJOFS_BUTTON0 + x;
    }
}

#pragma warning restore 1591
