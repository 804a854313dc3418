/*
 * Wraps a HID device and its driver as a joystick. At construction the driver supplies the element
 * counts and descriptors once. After that, each input report copies the driver's current button,
 * axis and hat raw values into local state. The indexed getters lock the same arrays the report
 * handler writes, so a read and a write of one group never overlap. Update and UpdateFinished,
 * called by the input loop, pass the active update loop to buttons and gyroscopes and then clear
 * per-frame button flags. Instances are built only through Create, which returns null instead of
 * throwing.
 */
using System;
using Rewired;
using Rewired.HID;
using Rewired.Utils;

/// <summary>
/// Axes and hats get local element objects built from the driver descriptors, while the
/// accelerometer, gyroscope and touchpad arrays are the driver's own arrays.
/// </summary>
internal sealed class JoystickValues : HidJoystick, IDisposable, IHidDevice, JoystickSource
{
    private IElementChangedListener _elementChangedDelegate;

    private ButtonLoopSet _buttons;
    private HidAxisElement[] _axisInfo;
    private HidHatElement[] _povHats;
    /// <summary>
    /// Holds one scaled value per hat and is filled with -1 until the first report. It is also the
    /// lock object for hat reads and writes.
    /// </summary>
    private int[] _povValues;
    private HIDAccelerometer[] _accelerometers;
    private HIDGyroscope[] _gyroscopes;
    private HIDTouchpad[] _touchpads;

    /// <summary>
    /// These counts are copied from the driver once in _GetDeviceInfo and bound every index check
    /// and loop below.
    /// </summary>
    private int _buttonCount;
    private int _axisCount;
    private int _hatCount;
    private int _accelerometerCount;
    private int _gyroscopeCount;
    private int _touchpadCount;
    private bool _isDisposed;

    /// <summary>
    /// The handle is attached to the driver before _GetDeviceInfo reads the driver counts. The
    /// report handler is subscribed last, so _OnUpdate only runs once the arrays exist.
    /// </summary>
    private JoystickValues(HidDevice handleIn, Rewired.HID.Drivers.HIDDeviceDriver driver, HidOutputReportHandler outputReportHandler) : base(handleIn)
    {
        try
        {
            if (driver == null) throw new ArgumentNullException(nameof(driver));
            handleIn.Attach(outputReportHandler, driver);
            _GetDeviceInfo();
            handleIn.ReportReceived += _OnUpdate;
        }
        catch
        {
            // Any failure logs a warning, disposes the partly built instance and rethrows, so
            // Create sees the exception and returns null.
            Logger.LogWarning("Error creating Custom HID joystick!");
            Dispose();
            throw;
        }
    }

    public bool[] ButtonStates
    {
        get
        {
            return _buttons.Current.effectiveValue;
        }
    }

    public int[] HatValues
    {
        get
        {
            return _povValues;
        }
    }

    public int AccelerometerCount
    {
        get
        {
            return _accelerometerCount;
        }
    }

    public int GyroscopeCount
    {
        get
        {
            return _gyroscopeCount;
        }
    }

    public int TouchpadCount
    {
        get
        {
            return _touchpadCount;
        }
    }

    public HIDGyroscope[] Gyroscopes
    {
        get
        {
            return _gyroscopes;
        }
    }

    public HIDAccelerometer[] Accelerometers
    {
        get
        {
            return _accelerometers;
        }
    }

    public HIDTouchpad[] Touchpads
    {
        get
        {
            return _touchpads;
        }
    }

    public bool HasAnyInput
    {
        get
        {
            return _buttonCount > 0 || _axisCount > 0 || _hatCount > 0;
        }
    }

    public bool IsButtonPressed(int index)
    {
        // Out-of-range indexes return false instead of throwing. The lock on _buttons is the same
        // one _UpdateButtonPolling holds while writing.
        if (index < 0 || index >= _buttonCount) return false;
        lock (_buttons)
        {
            return _buttons.Current.effectiveValue[index];
        }
    }

    public float GetAxisValue(int index)
    {
        // Out-of-range axes read as 0. The scaled value is mapped to -1..1 by
        // _GetLinearValue_Signed, whereas GetAxisRawValue returns the same scaled value without
        // that mapping.
        if (index < 0 || index >= _axisCount) return 0;
        HidAxisElement info;
        lock (_axisInfo)
        {
            info = _axisInfo[index];
            return _GetLinearValue_Signed(info.ScaledValue);
        }
    }

    public float GetAxisRawValue(int index)
    {
        if (index < 0 || index >= _axisCount) return 0;
        lock (_axisInfo)
        {
            var info = _axisInfo[index];
            return info.ScaledValue;
        }
    }

    public int GetHatValue(int index)
    {
        // An out-of-range hat returns -1, the same value every hat holds before its first report.
        if (index < 0 || index >= _hatCount) return -1;
        lock (_povValues)
        {
            return _povValues[index];
        }
    }

    /// <summary>
    /// Aliases that forward to IsButtonPressed, GyroscopeCount and Gyroscopes.
    /// </summary>
    public bool GetButtonPressed(int index) { return IsButtonPressed(index); }
    public int GyroCount { get { return GyroscopeCount; } }
    public HIDGyroscope[] Gyros { get { return Gyroscopes; } }

    /// <summary>
    /// The HID usage name of the axis (for example "X").
    /// </summary>
    public string MapAxis(int index) { return HidUsage.Create(_axisInfo[index].UsagePage, _axisInfo[index].Usage).UsageName; }

    public override bool IsAvailable
    {
        get
        {
            return base.IsAvailable && !_isDisposed;
        }
    }

    public override bool Matches(HidJoystick possibleMatch, bool compareLocation)
    {
        // A match also requires the candidate to be a JoystickValues, so any other HidJoystick is
        // rejected even when the base comparison succeeds.
        if (!base.Matches(possibleMatch, compareLocation)) return false;
        JoystickValues casted = possibleMatch as JoystickValues;
        if (casted == null) return false;
        return true;
    }

    public override void SetElementChangedDelegate(IElementChangedListener d)
    {
        _elementChangedDelegate = d;
    }

    /// <summary>
    /// Values arrive with input reports and are polled; there is no element to read here.
    /// </summary>
    public override void UpdateValueOfAllElements() { }

    public override bool IsButtonPressureSensitive(int index)
    {
        if (index < 0 || index >= _buttonCount) return false;
        return false;
    }

    /// <summary>
    /// Passes the loop being processed to the button set under its lock and to each of the
    /// _gyroscopeCount gyroscopes.
    /// </summary>
    public override void Update(UpdateLoopType updateLoop)
    {
        base.Update(updateLoop);
        lock (_buttons)
        {
            _buttons.SetUpdateLoop(updateLoop);
        }
        for (var i = 0; i < _gyroscopeCount; i++)
        {
            _gyroscopes[i].Update(updateLoop);
        }
    }

    public override void UpdateFinished()
    {
        // Clears the current button set's was-true-this-frame flags under the same lock the report
        // handler uses.
        base.UpdateFinished();
        lock (_buttons)
        {
            _buttons.Current.ClearWasTrueThisFrame();
        }
    }

    public override ElementPolarity Polarity { get { return ElementPolarity.Hid; } }

    public override InputSource Source
    {
        get
        {
            return InputSource.HID;
        }
    }

    public override int ButtonCount { get { return _buttonCount; } }
    public override int AxisCount { get { return _axisCount; } }
    public override int HatCount { get { return _hatCount; } }

    public override bool SupportsVibration
    {
        get { return Device.Driver.VibrationMotorCount > 0; }
    }

    public override int VibrationMotorCount
    {
        get { return Device.Driver.VibrationMotorCount; }
    }

    public override void SetVibration(int motorIndex, float motorLevel, bool autoStop) { }

    public override void StopVibration() { }

    float _GetLinearValue_Signed(int value)
    {
        // Zero returns early. Otherwise Abs(value) times Sign(value) is the value again, which is
        // divided by 65535 and clamped. For example, 32767 gives about 0.5, -65535 gives -1, and
        // 100000 clamps to 1.
        if (value == 0) return 0f;
        return MathTools.Clamp(MathTools.Abs(value) / 65535.0f * MathTools.Sign(value), -1.0f, 1.0f);
    }

    void _GetDeviceInfo()
    {
        // The counts are read first because every array below is sized from them.
        _buttonCount = Device.Driver.ButtonCount;
        _axisCount = Device.Driver.AxisCount;
        _hatCount = Device.Driver.HatCount;
        _accelerometerCount = Device.Driver.AccelerometerCount;
        _gyroscopeCount = Device.Driver.GyroscopeCount;
        _touchpadCount = Device.Driver.TouchpadCount;

        // Create buttons
        _buttons = new ButtonLoopSet(ReInput.configVars.updateLoop, _buttonCount);

        // Create axis info
        _axisInfo = new HidAxisElement[_axisCount];
        // Each axis descriptor becomes a HidAxisElement. _UpdateAxisPolling sets its RawValue and
        // the axis getters read its ScaledValue.
        for (var i = 0; i < _axisCount; i++)
        {
            _axisInfo[i] = _CreateAxisInfo(Device.Driver.axes[i]);
        }

        // Create hat info
        _povHats = new HidHatElement[_hatCount];
        _povValues = new int[_hatCount];
        ArrayTools.Fill(_povValues, -1);
        // Each hat element converts a raw value into the scaled value that _UpdatePOVPolling
        // stores in _povValues.
        for (var i = 0; i < _hatCount; i++)
        {
            _povHats[i] = _CreateHatInfo(Device.Driver.hats[i]);
        }

        // These arrays are shared with the driver rather than copied. Of the three, only the
        // gyroscopes are touched again here, in Update.
        _accelerometers = Device.Driver.accelerometers;
        _gyroscopes = Device.Driver.gyroscopes;
        _touchpads = Device.Driver.touchpads;
    }

    void _UpdateButtonPolling()
    {
        // Nothing is done when there are no buttons. Otherwise each button's raw value and
        // timestamp go into the button set under lock.
        if (_buttonCount == 0) return;

        HIDButton[] buttons = Device.Driver.buttons;

        lock (_buttons)
        {
            for (var i = 0; i < _buttonCount; i++)
            {
                _buttons.SetValue(i, buttons[i].rawValue, buttons[i].timestamp);
            }
        }
    }

    void _UpdatePOVPolling()
    {
        if (_hatCount == 0) return;

        lock (_povValues)
        {
            for (var i = 0; i < _hatCount; i++)
            {
                // The driver's raw value is cast to UInt32 for the hat element. The scaled result
                // is cached, so GetHatValue needs no conversion.
                _povHats[i].RawValue = (UInt32)Device.Driver.hats[i].rawValue;
                _povValues[i] = _povHats[i].ScaledValue;
            }
        }
    }

    void _UpdateAxisPolling()
    {
        if (_axisCount == 0) return;

        lock (_axisInfo)
        {
            for (var i = 0; i < _axisCount; i++)
            {
                // Only the raw value is stored here; scaling happens when ScaledValue is read
                // under the same lock.
                _axisInfo[i].RawValue = (UInt32)Device.Driver.axes[i].rawValue;
            }
        }
    }

    HidAxisElement _CreateAxisInfo(HIDAxis src)
    {
        // A null descriptor yields a null entry. Casting to object forces a reference comparison,
        // so any overloaded equality operator is bypassed.
        if ((object)src == null) return null;
        // The fields are copied one by one from the descriptor's hidInfo, followed by a literal 0
        // and the button-usage flag from HidUsageMapper.
        return new HidAxisElement(
                    src.reportId,
                    src.hidInfo.usagePage,
                    src.hidInfo.usage,
                    src.hidInfo.dataIndex,
                    src.hidInfo.bitSize,
                    src.hidInfo.logicalMin,
                    src.hidInfo.logicalMax,
                    src.hidInfo.physicalMin,
                    src.hidInfo.physicalMax,
                    src.hidInfo.units,
                    src.hidInfo.unitsExp,
                    0,
                    HidUsageMapper.IsButtonUsage(src.hidInfo.usagePage, src.hidInfo.usage)
                );
    }

    HidHatElement _CreateHatInfo(HIDHat src)
    {
        if ((object)src == null) return null;
        return new HidHatElement(
                    src.reportId,
                    src.hidInfo.usagePage,
                    src.hidInfo.usage,
                    src.hidInfo.dataIndex,
                    src.hidInfo.bitSize,
                    src.hidInfo.logicalMin,
                    src.hidInfo.logicalMax,
                    src.hidInfo.physicalMin,
                    src.hidInfo.physicalMax,
                    src.hidInfo.units,
                    src.hidInfo.unitsExp,
                    0
                );
    }

    /// <summary>
    /// Runs on each ReportReceived event in the order buttons, axes, hats, each under its own lock.
    /// A reader may therefore see one group updated before another.
    /// </summary>
    void _OnUpdate()
    {
        _UpdateButtonPolling();
        _UpdateAxisPolling();
        _UpdatePOVPolling();
    }

    ~JoystickValues()
    {
        // The finalizer path calls Dispose with disposing set to false.
        Dispose(false);
    }

    protected override void Dispose(bool disposing)
    {
        // Only the first call does any work; later calls return early. After that first call
        // IsAvailable reports false.
        if (_isDisposed) return;
        _isDisposed = true;
        base.Dispose(disposing);
    }

    public static JoystickValues Create(HidDevice handle, Rewired.HID.Drivers.HIDDeviceDriver driver, HidOutputReportHandler outputReportHandler)
    {
        // A null handle or driver returns null without constructing. A constructor exception is
        // also turned into null, so callers must check the result.
        if (handle == null) return null;
        if (driver == null) return null;
        try
        {
            return new JoystickValues(handle, driver, outputReportHandler);
        }
        catch
        {
            return null;
        }
    }
}
