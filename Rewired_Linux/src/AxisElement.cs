/*
 * Treats a two-axis input as one element. The X reading is the base RawValue and the Y reading is
 * valueY, and each axis has a calibration converted from AxisCalibration2. UpdateAxisValue sends a
 * value to X or Y by axis index and drops every update for one second of unscaled time after
 * construction. Angle turns the current pair into a direction.
 */
using Rewired;

internal class NullElement : InputAxisBase {
    public NullElement() : base(0) { }
}

internal class AxisElement :
    InputAxisBase {
    private const float StartupDelay = 1.0f;

    public readonly int KeyCodeY;

    public int ValueX => RawValue;

    public int ValueY => valueY;

    public void DescribeValues(out string descriptionX, out string descriptionY) {
        descriptionX = " Value: " + RawValue + " " + calibrationX;
        descriptionY = " Value: " + valueY + " " + calibrationY;
    }

    private int valueY;

    private AxisCalibration calibrationX;
    private AxisCalibration calibrationY;
    private double startupEndTime;
    private bool isStartingUp;

    public int Angle {
        get {
            if (RawValue == 0 && valueY == 0) return -1;

            // The result is in hundredths of a degree. For example, x=0 and y=-1 gives 0, and x=1
            // and y=0 gives 9000. The cast truncates before negative angles wrap.
            int degrees = (int)(System.Math.Atan2(RawValue, valueY * -1.0f) *
                                180.0 / System.Math.PI);
            if (degrees < 0) degrees += 360;

            return degrees * 100;
        }
    }

    public AxisElement(int keyCodeX, int keyCodeY, AxisCalibration2 absInfoX,
                       AxisCalibration2 absInfoY) : base(keyCodeX) {
        KeyCodeY = keyCodeY;
        calibrationX = absInfoX;
        calibrationY = absInfoY;
        var time = ReInput.realTime;
        // isStartingUp is still false here, so both axes really reset; these calls must stay
        // before the flag is set.
        UpdateAxisValue(0, 0, time);
        UpdateAxisValue(0, 1, time);
        startupEndTime = ReInput.time.unscaledTime + StartupDelay;
        isStartingUp = true;
    }

    public void UpdateAxisValue(int value, int axis, double time) {
        if (isStartingUp) {
            // Values that arrive during the delay are discarded, not queued.
            if (!(ReInput.time.unscaledTime > startupEndTime)) return;
            isStartingUp = false;
        }

        if (axis == 0) {
            RawValue = value;
        }
        else {
            valueY = value;
        }

        // The first nonzero value on either axis sets Started.
        if (!Started && value != 0) Started = true;
    }
}
