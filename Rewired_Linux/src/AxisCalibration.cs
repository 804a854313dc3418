/// <summary>
/// Holds one axis's range, noise filter, flat zone and resolution, plus a derived center value in
/// Zero. Instances come from Create, from CreateDefault, or from an implicit conversion that passes
/// an AxisCalibration2's Minimum, Maximum, Fuzz, Flat and Resolution to Create. The default form is
/// not absolute and leaves every number at zero.
/// </summary>
internal class AxisCalibration {
    public readonly bool IsAbsolute;
    public readonly int Min;
    public readonly int Max;
    public int Fuzz;
    public int Flat;
    public readonly int Resolution;
    public readonly int Zero;

    public static AxisCalibration Create(
        int min,
        int max,
        int fuzz,
        int flat,
        int resolution
    ) {
        return new AxisCalibration(
            min,
            max,
            fuzz,
            flat,
            resolution
        );
    }

    public static AxisCalibration CreateDefault() {
        return new AxisCalibration();
    }

    private AxisCalibration() {
        IsAbsolute = false;
    }

    private AxisCalibration(
        int min,
        int max,
        int fuzz,
        int flat,
        int resolution
    ) {
        IsAbsolute = true;
        Min = min;
        Max = max;
        Fuzz = fuzz;
        Flat = flat;
        Resolution = resolution;

        // For an empty or inverted range, only the center uses the 16-bit signed range; Min and
        // Max keep the values given.
        if (min >= max) {
            min = short.MinValue;
            max = short.MaxValue;
        }
        // For example, -32768..32767 gives (32767+1-32768)>>1 = 0, and 0..255 gives 256>>1 = 128.
        Zero = min < 0 && max > 0
            ? (max + 1 + min) >> 1
            : max > 0 ? (max + 1) >> 1 : 0;
    }

    public override string ToString() {
        // A non-absolute calibration prints only its flag.
        return !IsAbsolute
            ? "isAbsolute: " + IsAbsolute
            : "isAbsolute: " + IsAbsolute +
            " Min: " + Min +
            " Max: " + Max +
            " Zero: " + Zero +
            " Fuzz: " + Fuzz +
            " Flat: " + Flat +
            " Res: " + Resolution;
    }

    public static implicit operator AxisCalibration(AxisCalibration2 source) {
        if (source == null) return null;
        return Create(
            source.Minimum,
            source.Maximum,
            source.Fuzz,
            source.Flat,
            source.Resolution
        );
    }
}
