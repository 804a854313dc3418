using System;
using Rewired;

/// <summary>
/// A device the monitor found. The lower-case members are the ones the input manager reads; they
/// answer from the names the devices declare.
/// </summary>
internal interface InputDevice : IDisposable {
    Guid InstanceGuid { get; }
    string ProductName { get; }
    string Name { get; }
    PidVid HardwareId { get; }
    int ProductId { get; }
    ControllerKind Capabilities { get; }
    bool IsBluetooth { get; }
    bool HasVibrationSupport { get; }
    int MotorCount { get; }
    Controller.Extension Extension { get; }

    Guid deviceGuid => InstanceGuid;
    string deviceName => ProductName;
    string systemDeviceName => Name;
    PidVid pidVid => HardwareId;
    int productId => ProductId;
    /// <summary>No product version is read from the device.</summary>
    int productVersion => 0;
    ControllerKind kind => Capabilities;
    bool isBluetoothDevice => IsBluetooth;
    bool supportsVibration => HasVibrationSupport;
    int vibrationMotorCount => MotorCount;
    Controller.Extension extension => Extension;

    void Update(UpdateLoopType updateLoop);
    void UpdateFinished();
    void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors);
    void StopVibration();
    void Acquire();
    void Unacquire();
    bool IsAttached();
}

/// <summary>A device read as a joystick: its elements by index.</summary>
internal interface JoystickDevice {
    int JoystickId { get; }
    int AxisCount { get; }
    int ButtonCount { get; }
    int HatCount { get; }
    InputSource InputSource { get; }
    bool IsAttached();

    int sortOrder => JoystickId;
    int axisCount => AxisCount;
    int buttonCount => ButtonCount;
    int hatCount => HatCount;
    bool isAttached => IsAttached();
    InputSource inputSource => InputSource;

    float GetAxisValue(int index);
    bool GetButtonValue(int index);
    int GetHatValue(int index);
}
