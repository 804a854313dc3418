/*
 * Models single fields of HID input reports and turns their raw values into numbers that callers
 * use. The base class keeps the field's report id, usage page, usage, data index and bit size.
 * Callers write RawValue and read ScaledValue, and Clear puts RawValue back at the element's
 * center. Axis elements normalize the descriptor's logical range and map values onto
 * -65535..65535. Info axes pass the raw value through, and hat elements turn a position into a
 * multiple of 4500, or -1 when out of range.
 */
using System;
using Rewired.HID;
using Rewired.Utils;

internal abstract class HidElementBase {
    public abstract void Clear();

    public readonly UInt16 UsagePage;
    public readonly UInt16 Usage;
    public readonly int DataIndex;
    public readonly int BitSize;
    public readonly byte ReportId;

    public HidElementBase(byte reportId, UInt16 usagePage, UInt16 usage, int dataIndex, int bitSize) {
        this.ReportId = reportId;
        this.UsagePage = usagePage;
        this.Usage = usage;
        this.DataIndex = dataIndex;
        this.BitSize = bitSize;
    }
}

internal class HidAxisElement : HidElementBase {

    public readonly bool IsSigned;

    public readonly int LogicalMin;
    public readonly int LogicalMax;
    public readonly int Center;

    public readonly int MinDelta;
    public readonly int MaxDelta;
    public readonly int CenterValue;

    public readonly UInt32 Units;
    public readonly UInt32 UnitsExponent;
    public readonly int ReportIndex;

    public UInt32 RawValue;

    private int _signedMax;
    private int _signExtendOffset;
    private bool _hasSignExtension;

    /// <summary>
    /// Sign-extends the raw bits for signed fields, returns CenterValue on an exact center hit,
    /// then maps LogicalMin..LogicalMax linearly onto MinDelta..MaxDelta. Example, unsigned 8-bit
    /// with a descriptor range of 0..255: Center is 127, raw 255 gives 65535, raw 0 gives -65535,
    /// and raw 128 gives 257.
    /// </summary>
    public virtual int ScaledValue {
        get {
            Int32 a = unchecked((int)RawValue);

            if (IsSigned && _hasSignExtension) {
                // With 8 bits, raw 255 exceeds _signedMax 127 and gets -256 added, giving -1.
                while (a > _signedMax) {
                    a += _signExtendOffset;
                }
            }

            if (a == Center) return CenterValue;
            return (int)Scale(
                (float)a,
                (float)LogicalMin,
                (float)LogicalMax,
                (float)MinDelta,
                (float)MaxDelta
            );
        }
    }

    public HidAxisElement(byte reportId, UInt16 usagePage, UInt16 usage, int dataIndex, int bitSize, int logicalMin, int logicalMax, int physicalMin, int physicalMax, UInt32 units, UInt32 unitsExp, int reportIndex, bool isAxisButton)
        : base(reportId, usagePage, usage, dataIndex, bitSize) {
        this.LogicalMin = logicalMin;
        this.LogicalMax = logicalMax;
        this.Units = units;
        this.UnitsExponent = unitsExp;
        this.ReportIndex = reportIndex;

        this.IsSigned = ((logicalMin < 0)) || ((logicalMax < 0));
        // A reversed or too narrow range (span under 2) is replaced by one derived from the bit
        // size, or by 16-bit defaults when the bit size is not between 2 and 31.
        if ((((logicalMin > logicalMax)) || (((logicalMax - logicalMin) < 2)))) {
            if ((((((logicalMin == 0)) && ((logicalMax < 0)))) && ((((physicalMin == 0)) && ((physicalMax < 0))))))
                this.IsSigned = false;

            if (((bitSize > 1)) && ((bitSize < 32))) {
                // Example: 8 bits gives 256; unsigned 0..255 with center 128, signed -128..127.
                var int32 = 1 << bitSize;
                if (IsSigned) {
                    this.Center = 0;
                    this.LogicalMin = (int32 >> 1) * -1;
                    this.LogicalMax = (int32 >> 1) - 1;
                } else {
                    this.Center = int32 >> 1;
                    this.LogicalMin = 0;
                    this.LogicalMax = int32 - 1;
                }
            } else {
                if (IsSigned) {
                    this.Center = 0;
                    this.LogicalMin = 0x8000 * -1;
                    this.LogicalMax = 0x8000 - 1;
                } else {
                    this.Center = 0x8000;
                    this.LogicalMin = 0;
                    this.LogicalMax = (0xFFFF + 1) - 1;
                }
            }
        } else {
            // Center is half the span, not the midpoint of the bounds; for 0..255 it is 127, and
            // for 10..20 it is 5.
            this.Center = (logicalMax - logicalMin) / 2;
        }

        this.CenterValue = 0;
        this.MinDelta = -65535;
        this.MaxDelta = +65535;

        if (IsSigned) {
            SetupSignExtension();
            // This uses the constructor arguments, not the possibly rewritten fields; for
            // -128..127 it gives 0.
            this.Center = ((logicalMax + 1) + logicalMin);
        }

        // Axis buttons scale from 0 rather than -65535, and because Center is 0 they start cleared
        // at raw 0.
        if (isAxisButton) {
            this.LogicalMin = 0;
            this.Center = 0;
            this.MinDelta = 0;
        }

        this.Clear();
    }

    public override void Clear()
    {
        RawValue = unchecked((uint)Center);
    }

    /// <summary>
    /// Returns physicalMin when the logical range is approximately zero, avoiding a divide by zero.
    /// </summary>
    private static float Scale(float value, float logicalMin, float logicalMax, float physicalMin, float physicalMax)
    {
        var result = physicalMin;
        var logicalRange = (logicalMax - logicalMin);

        if (!MathTools.Approximately(logicalRange, 0.0f)) {
            var physicalRange = (physicalMax - physicalMin);
            result = (((value - logicalMin) * physicalRange) / logicalRange) + physicalMin;
        }
        return result;
    }

    private static int Scale(int value, int logicalMin, int logicalMax, int physicalMin, int physicalMax)
    {
        Int64 result = physicalMin;
        var logicalRange = (logicalMax - logicalMin);
        if (logicalRange != 0) {
            var physicalRange = (physicalMax - physicalMin);
            result = ((((Int64)(value - logicalMin) * (Int64)physicalRange) / logicalRange) + physicalMin);
        }
        return (int)result;
    }

    private void SetupSignExtension()
    {
        // For 8 bits: range 256, _signedMax 127 and offset -256. Outside 1..31 bits no extension
        // is set up, and the raw value is used as is.
        if (BitSize > 0 && BitSize < 32) {
            var range = 1 << BitSize;
            var halfRange = (range >> 1);
            _signedMax = halfRange - 1;
            _signExtendOffset = range * -1;
            _hasSignExtension = true;
        }
    }
}

internal class HidInfoAxisElement : HidAxisElement {
    /// <summary>
    /// Returns the raw value unchanged. Because the base is built with zero ranges and zero bit
    /// size, the base constructor falls to the unsigned 16-bit defaults, and Clear sets RawValue to
    /// 0x8000.
    /// </summary>
    public override int ScaledValue {
        get {
            return (Int32)RawValue;
        }
    }

    public HidInfoAxisElement(HIDControllerElement.HIDInfo hidInfo)
        : base(0, hidInfo.usagePage, hidInfo.usage, 0, 0, 0, 0, 0, 0, 0, 0, 0, false) {
    }
}

internal class HidHatElement : HidElementBase {

    public readonly int LogicalMin;
    public readonly int LogicalMax;
    public readonly int Center;

    public readonly int MinDelta;
    public readonly int MaxDelta;
    public readonly int CenterValue;

    public readonly UInt32 Units;
    public readonly UInt32 UnitsExponent;
    public readonly int ReportIndex;

    public UInt32 RawValue;

    private readonly int _stepSize;

    /// <summary>
    /// Values outside LogicalMin..LogicalMax read as -1. Otherwise the offset is divided by
    /// _stepSize first and then multiplied by 4500, so for a range of 0..7 raw 3 gives 13500, and
    /// any product of 36000 or more becomes 0.
    /// </summary>
    public int ScaledValue {
        get {
            Int32 result;

            if (RawValue < LogicalMin
            || RawValue > LogicalMax) {
                result = -1;
            } else {
                result = (int)(((long)RawValue - (long)LogicalMin) / _stepSize * ((long)1800 * 5 / 2));
                if (result >= 36000) result = 0;
            }

            return result;
        }
    }

    public HidHatElement(byte reportId, UInt16 usagePage, UInt16 usage, int dataIndex, int bitSize, int logicalMin, int logicalMax, int physicalMin, int physicalMax, UInt32 units, UInt32 unitsExp, int reportIndex)
        : base(reportId, usagePage, usage, dataIndex, bitSize) {
        this.LogicalMin = logicalMin;
        this.LogicalMax = logicalMax;
        this.Units = units;
        this.UnitsExponent = unitsExp;
        this.ReportIndex = reportIndex;

        // The cleared value lies just outside the valid range so that it reads as -1: one below
        // LogicalMin, or one above LogicalMax when that would be negative. For 0..7 it is 8.
        this.Center = logicalMin - 1;
        if (this.Center < 0)
            this.Center = logicalMax + 1;

        this.CenterValue = -1;

        var dwLogicalRange = ((logicalMax - logicalMin) + 1);
        // Eight positions are assumed across the range; the step is at least 1, so a range
        // narrower than 8 counts one position per value.
        this._stepSize = MathTools.Clamp(dwLogicalRange / 8, 1, Int32.MaxValue);

        Clear();
    }

    public override void Clear()
    {
        RawValue = unchecked((uint)Center);
    }
}
