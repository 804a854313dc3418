/*
 * Shows a text readout of the connected HID game devices and the live element values of one chosen
 * device, rebuilt from scratch every frame. A HidDeviceMonitor feeds two kinds of callback:
 * connect and disconnect only raise a refresh flag, while element changes are written into
 * per-device JoystickEntry records held in _devices. Update rebuilds that list when the flag is
 * set, moves the selection with the plus and minus keys, updates every device, and then prints the
 * selected one. Initialize must run before Update, since it creates the monitor and stores the
 * text target, and OnDestroy disposes the monitor.
 */
using UnityEngine;
using System.Collections.Generic;
using Rewired;
using Rewired.Interfaces;
using Rewired.HID;

internal sealed class OsxJoystickElementIdentifier : IElementIdentifierTool {

	Rewired.Internal.GUIText _text;
	HidDeviceMonitor _deviceMonitor;
	/// <summary>
	/// Built up during one Update call and assigned to _text at the end; it is reset to the heading
	/// at the start of each call, so nothing carries over between frames.
	/// </summary>
	string _infoText;
	/// <summary>
	/// Index into _devices of the device being shown. Key presses may push it one step out of
	/// range, and Update wraps it back before use.
	/// </summary>
	int _currJoyIndex;
	/// <summary>
	/// Set by HandleDeviceAdded and HandleDeviceRemoved and consumed by the next Update. _devices
	/// is only (re)built when this flag is set.
	/// </summary>
	bool _refreshRequested;
	/// <summary>
	/// Stays null until the first refresh and is replaced, never edited, on each later refresh.
	/// Both Update and _OnElementChanged read it.
	/// </summary>
	List<JoystickEntry> _devices;
	
	public void Initialize(Rewired.Internal.GUIText guiText) {
		_text = guiText;

		// The monitor reports element values through _OnElementChanged and connects and
		// disconnects through the two handlers. It is disposed in OnDestroy.
		_deviceMonitor = new HidDeviceMonitor(true, true, _OnElementChanged, OnDeviceConnected, OnDeviceDisconnected);
	}

    public void Start(){}

	public void Update() {

		_infoText = "OSX Joystick Element Identifier\n\n";
		// The heading is pushed to the screen before the early return below, so with no devices
		// the display shows only the heading.
		_text.text = _infoText;

		if (_refreshRequested) { // needs to reload the joystick list
			_RefreshJoystickList();
			_refreshRequested = false;
			// The rebuilt list may differ in order and length, so the selection goes back to the
			// first device.
			_currJoyIndex = 0;
		}
		
		// Select the monitored device with +/- keys
		
		if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Equals) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Plus) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.KeypadPlus)) { // next joystick
		    _currJoyIndex++;
		}
		if (ReInput.controllers.Keyboard.GetKeyDown(KeyCode.KeypadMinus) || ReInput.controllers.Keyboard.GetKeyDown(KeyCode.Minus)) { // prev joystick
		    _currJoyIndex--;
		}
		
		// A null list is treated like an empty one. Example: with 3 devices, pressing minus at
		// index 0 gives -1, which wraps to 2, and plus at index 2 gives 3, which wraps to 0. The
		// key presses are read before this check, so they change the index even when nothing is
		// listed.
		int numDevices = _devices == null ? 0 : _devices.Count;
		if (numDevices == 0) return;

		if (_currJoyIndex < 0)
		{
		    _currJoyIndex = numDevices - 1;
		}
		else if (_currJoyIndex >= numDevices)
		{
		    _currJoyIndex = 0;
		}
		
		// Display all devices
		if (numDevices > 0) {
			_infoText += numDevices + " connected devices:\n";
		}

		for (int i = 0; i < numDevices; i++)
		{
		    _infoText += _devices[i].Device.ProductName + "\n";
		}

		_infoText += "\n";

		UpdateLoopType updateLoop = ReInput.currentUpdateLoop;
		// Every device is updated first, and only then is UpdateFinished called on each of them,
		// so no device is finished before all have been updated.
		for(int i = 0; i < _devices.Count; i++)
        {
            _devices[i].UpdateDevice(updateLoop);
        }
		
		for(int i = 0; i < _devices.Count; i++)
        {
            _devices[i].FinishUpdate();
        }
		
		// Joystick at _currJoyIndex is the one currently monitored. Show basic descriptor and all elements.
			
		JoystickEntry currJoy = _devices[_currJoyIndex];
        // From here the output takes one of three shapes. Joysticks show per-stick axes, hats and
        // buttons from the JoystickEntry. Custom-driver devices are read directly through
        // JoystickValues. Any other device type gets only the descriptor and the counts.
        bool isCustomDriver = currJoy.Device.deviceType == HidDeviceType.CustomDriver;
		
		_infoText += "Current OSX device " + _currJoyIndex + ": " + currJoy.Device.ProductName + "\n";
		_infoText += "(Press + or - to change monitored device id.)\n\n";
		
		_PackagePropInfo("Product Name", currJoy.Device.ProductName);

	    if (currJoy.Device.ConnectionType == DeviceConnectionType.Bluetooth)
	    {
	        _PackagePropInfo("Connection Type", "Bluetooth");
	    }
	    if (isCustomDriver)
	    {
	        _PackagePropInfo("Using Custom Driver", "TRUE");
	    }

		_PackagePropInfo("Manufacturer", currJoy.Device.Manufacturer);
		_PackagePropInfo("Vendor Id", currJoy.Device.VendorId);
		_PackagePropInfo("Product Id", currJoy.Device.ProductId);
		_PackagePropInfo("Serial Number", currJoy.Device.SerialNumber);
		
		_infoText += "\n"; // empty line

	    if (currJoy.Device.deviceType == HidDeviceType.Joystick)
	    {
	        JoystickWithSticks currentJoy = currJoy.Device as JoystickWithSticks;
            _PackagePropInfo("Stick Count", currentJoy.StickCount);
	    }
		
		_PackagePropInfo("Axis Count", currJoy.Device.AxisCount);
		_PackagePropInfo("Button Count", currJoy.Device.ButtonCount);
		_PackagePropInfo("Hat Count", currJoy.Device.HatCount);

		_infoText += "\n";

		if (currJoy.Device.deviceType == HidDeviceType.Joystick)
		{
            // The values come from the Stick records, which _OnElementChanged fills in. Hats start
            // at -1 and axes at 0 until a value arrives.
            int stickCount = (currJoy.Device as JoystickWithSticks).StickCount;
            for (int j = 0; j < stickCount; j++)
            {
                JoystickEntry.Stick joyStick = currJoy.Sticks[j];
                string stickName = "Stick " + j;
                string prefix = stickName + " Axis ";

                _PackagePropInfo(prefix + "X:", joyStick.XValue);
                _PackagePropInfo(prefix + "Y:", joyStick.YValue);

                for (int k = 0; k < joyStick.OtherAxisCount; k++)
                {
                    _PackagePropInfo(prefix + "Other " + k, joyStick.OtherAxisValues[k]);
                }

                prefix = stickName + " Hat ";
                for (int k = 0; k < joyStick.HatCount; k++)
                {
                    _PackagePropInfo(prefix + k, joyStick.HatValues[k]);
                }
            }

		    // Builds a comma-separated list of the pressed buttons only. Pressure-sensitive
		    // buttons show their index and pressure, other buttons just their index. Example:
		    // button 1 at half pressure and plain button 3 pressed give "1: 0.50, 3". The result
		    // is empty when nothing is pressed.
		    string buttonsPressedList = "";
		    for (int j = 0; j < currJoy.ButtonCount; j++)
		    {
		        JoystickEntry.ButtonState button = currJoy.Buttons[j];
		        if (button.IsPressureSensitive)
		        {
		            float pressure = button.PressureValue;
		            if (pressure == 0f) continue;
		            if (buttonsPressedList != "") buttonsPressedList += ", ";
		            buttonsPressedList += j + ": " + pressure.ToString("f2");
		        }
		        else
		        {
		            if (!button.IsPressed) continue;
		            if (buttonsPressedList != "") buttonsPressedList += ", ";
		            buttonsPressedList += j;
		        }
		    }
		    _PackagePropInfo("Buttons ", buttonsPressedList);
		}
		else if (isCustomDriver)
		{
		    JoystickValues values = currJoy.Device as JoystickValues;

            for (int j = 0; j < values.AxisCount; j++)
            {
                float axisValue = values.GetAxisValue(j);
                string axisName = j.ToString();
                // If MapAxis throws for an axis, that line shows the raw value with a failure note
                // instead, and the rest of the readout continues.
                try
                {
                    _PackagePropInfo(axisName, axisValue.ToString() + " (" + values.MapAxis(j) + ")");
                }
                catch
                {
                    _PackagePropInfo(axisName, "FAILED! Axis value = " + axisValue);
                }
            }

            for (int i = 0; i < values.HatCount; i++)
            {
                int hatValue = values.GetHatValue(i);
                string hatName = "Hat " + i;
                _PackagePropInfo(hatName, hatValue);
            }

            // Each gyro prints every raw component with three decimals, separated by spaces, for
            // example "[0]: 0.120 [1]: -0.500 [2]: 0.000". Accelerometers below use the same
            // format.
            for (int i = 0; i < values.GyroCount; i++)
            {
                string gyroText = "";
                int valueLength = values.Gyros[i].valueLength;
                for (int j = 0; j < valueLength; j++)
                {
                    float value = values.Gyros[i].rawValue[j];
                    gyroText += "[" + j + "]: " + value.ToString("f3");
                    if (j < valueLength - 1) gyroText += " ";
                }
                _PackagePropInfo("Gyro " + i, gyroText);
            }

            for (int i = 0; i < values.AccelerometerCount; i++)
            {
                string accelText = "";
                int valueLength = values.Accelerometers[i].valueLength;
                for (int j = 0; j < valueLength; j++)
                {
                    float value = values.Accelerometers[i].rawValue[j];
                    accelText += "[" + j + "]: " + value.ToString("f3");
                    if (j < valueLength - 1) accelText += " ";
                }
                _PackagePropInfo("Accelerometer " + i, accelText);
            }

		    // Each touch slot gives four lines: contact flag, id, position, and absolute position
		    // with the raw pair in parentheses. All slots of one touchpad are printed as a single
		    // multi-line block.
		    for (int i = 0; i < values.TouchpadCount; i++)
		    {
                HIDTouchpad touchpad = values.Touchpads[i];
                int numValues = touchpad.values.Length;
                string touchpadValue = "";
                for (int j = 0; j < numValues; j++)
                {
                    HIDTouchpad.TouchData val = touchpad.values[j];
                    string touchVal = "";
                    touchVal += "Touch " + j + ": Is Touching = " + val.isTouching;
                    touchVal += "\n";
                    touchVal += "Touch " + j + ": Touch Id = " + val.touchId;
                    touchVal += "\n";
                    touchVal += "Touch " + j + ": Position = " + val.positionX + ", " + val.positionY;
                    touchVal += "\n";
                    touchVal += "Touch " + j + ": Abs Position = " + val.positionAbsX + ", " + val.positionAbsY + " (" + val.positionRawX + ", " + val.positionRawY + ")" + "\n";
                    touchpadValue += touchVal;
                }

                _PackageBigNumberPropInfo("Touchpad " + i, touchpadValue);
		    }

		    // Custom-driver buttons report only pressed or not pressed, so this list never
		    // contains pressure values.
		    string buttonsPressedList = "";
		    for (int i = 0; i < values.ButtonCount; i++) 
		    {
		        bool pressed = values.GetButtonPressed(i);
                if (!pressed) continue;
                if (buttonsPressedList != "") buttonsPressedList += ", ";
                buttonsPressedList += i;
		    }
            _PackagePropInfo("Buttons ", buttonsPressedList);
		}
		
		_text.text = _infoText;
	}

	/// <summary>
	/// Appends one "name = value" line. A null value prints as NULL, and anything else uses its
	/// ToString.
	/// </summary>
	void _PackagePropInfo(string propname, object propval) {
        if (propval == null)
        {
            propval = "NULL";
        }
	   	_infoText += propname + " = " + propval.ToString() + "\n";
	}

    /// <summary>
    /// Puts the name on a line of its own and the value on the following lines, for values that
    /// already span several lines.
    /// </summary>
    void _PackageBigNumberPropInfo(string propname, object propval)
    {
        _infoText += propname + ":\n" + propval.ToString() + "\n";
    }
	
	/// <summary>
	/// Disposing the monitor and clearing the field means a second call does nothing.
	/// </summary>
	public void OnDestroy() 
	{
        if (_deviceMonitor != null)
		{
			_deviceMonitor.Dispose();
			_deviceMonitor = null;
		}
	}

    void _RefreshJoystickList()
    {
        _RefreshJoystickList(_GetCurrentDevices());
    }

    /// <summary>
    /// Creates a fresh JoystickEntry for each device. Every stored element value is therefore lost
    /// on refresh, and values start at their defaults until the next change callbacks. Each device
    /// found is also logged with its product name and manufacturer.
    /// </summary>
    void _RefreshJoystickList(List<HidJoystick> joySourceList)
    {
        _devices = new List<JoystickEntry>();
        for(int i = 0; i < joySourceList.Count; i++)
        {
            _devices.Add(new JoystickEntry(joySourceList[i]));

            string message = "Found joystick! :\n";
            message += "ProductName: \"" + joySourceList[i].ProductName + "\"\n";
            message += "Manufacturer: \"" + joySourceList[i].Manufacturer + "\"";
            Rewired.Logger.Log(message);
        }
    }

    /// <summary>
    /// RefreshDeviceCount is called first so that GetDevices reflects the devices present now. The
    /// result is copied into a new list.
    /// </summary>
    List<HidJoystick> _GetCurrentDevices()
    {
        _deviceMonitor.RefreshDeviceCount();
        return new List<HidJoystick>(_deviceMonitor.GetDevices());
    }

    public void HandleDeviceAdded()
    {
        _refreshRequested = true;
    }

    public void HandleDeviceRemoved()
    {
        _refreshRequested = true;
    }

    /// <summary>
    /// Finds the entry whose Device is this exact source object, compared by reference, and stores
    /// the value there. A source with no matching entry is ignored, and so is a null source.
    /// </summary>
    void _OnElementChanged(JoystickSource source, int elementKind, int stickIndex, int index, int value)
    {
        if (source == null) return;
        
        for(int i = 0; i < _devices.Count; i++)
        {
            if(ReferenceEquals(_devices[i].Device, source))
            {
                _devices[i].SetElementValue((ElementKind)elementKind, stickIndex, index, value);
            }
        }
    }

    void OnDeviceConnected()
    {
        HandleDeviceAdded();
    }

    void OnDeviceDisconnected()
    {
        HandleDeviceRemoved();
    }

    /// <summary>
    /// Mirrors one device's element values between frames. The counts are copied from the device
    /// when the entry is built. Sticks exists only for joystick-type devices that have at least one
    /// stick, and Buttons exists only when ButtonCount is above 0; otherwise each array stays null.
    /// </summary>
    class JoystickEntry
    {
        public int LastButtonIndex;
        public int LastHatIndex;
        public readonly HidJoystick Device;
        public readonly int StickCount;
        public int AxisCount;
        public int HatCount;
        public int ButtonCount;
        public int ElementCount;
        public int AxisStateCount;
        public int ButtonStateCount;
        public int HatStateCount;

        public readonly ButtonState[] Buttons;

        public readonly Stick[] Sticks;

        public JoystickEntry(HidJoystick joy)
        {
            Device = joy;
            // For any device type other than Joystick the stick count is 0, so SetElementValue
            // rejects every non-button element for that device.
            StickCount = joy.deviceType == HidDeviceType.Joystick ? (joy as JoystickWithSticks).StickCount : 0;
            AxisCount = joy.AxisCount;
            HatCount = joy.HatCount;
            ButtonCount = joy.ButtonCount;

            AxisStateCount = AxisCount;
            ButtonStateCount = ButtonCount;
            HatStateCount = HatCount;
            LastHatIndex = -1;
            LastButtonIndex = -1;

            ElementCount = ButtonCount + HatCount * 8;

            if (StickCount > 0 && joy.deviceType == HidDeviceType.Joystick)
            {
                Sticks = new Stick[StickCount];
                for (int i = 0; i < StickCount; i++)
                {
                    Sticks[i] = new Stick((joy as JoystickWithSticks).GetStick(i));
                }
            }

            if (ButtonCount > 0)
            {
                Buttons = new ButtonState[ButtonCount];
                for (int i = 0; i < ButtonCount; i++)
                {
                    Buttons[i] = new ButtonState(joy.IsButtonPressureSensitive(i));
                }
            }
        }

        public void UpdateDevice(UpdateLoopType updateLoop)
        {
            Device.Update(updateLoop);
        }

        public void FinishUpdate()
        {
            Device.UpdateFinished();
        }

        /// <summary>
        /// Button states belong to the device, so a device without sticks takes them too. For the
        /// other kinds a stickIndex outside 0 to StickCount-1 throws.
        /// </summary>
        public void SetElementValue(ElementKind kind, int stickIndex, int index, int value)
        {
            if (kind == ElementKind.Button) { SetButtonValue(index, value); return; }
            // The check comes after the button case, so a button value carries any stickIndex,
            // while every other element kind needs a valid stick.
            if (stickIndex < 0 || stickIndex >= StickCount) throw new System.ArgumentOutOfRangeException("stickIndex");

            Stick stick = Sticks[stickIndex];

            // The raw int from the callback is cast straight to these values, so their order must
            // stay as it is.
            switch (kind)
            {
                case ElementKind.XAxis:
                    // An axis value for a stick that lacks that axis throws, rather than being
                    // stored where nothing would print it.
                    if (!stick.HasXAxis) throw new System.Exception("Stick " + stickIndex + " has no X-Axis but a value was assigned to it!");
                    stick.XValue = value;
                    break;
                case ElementKind.YAxis:
                    if (!stick.HasYAxis) throw new System.Exception("Stick " + stickIndex + " has no Y-Axis but a value was assigned to it!");
                    stick.YValue = value;
                    break;
                case ElementKind.OtherAxis:
                    stick.SetOtherAxisValue(index, value);
                    break;
                case ElementKind.Hat:
                    stick.SetHatValue(index, value);
                    break;
                case ElementKind.Button:
                    SetButtonValue(index, value);
                    break;
            }
        }

        /// <summary>
        /// Index must be in 0 to ButtonCount-1, otherwise this throws before Buttons is touched.
        /// That also covers a device with no buttons, whose Buttons array is null.
        /// </summary>
        void SetButtonValue(int index, int value)
        {
            if (index < 0 || index >= ButtonCount) throw new System.ArgumentOutOfRangeException("index");
            Buttons[index].RawValue = value;
        }

        // Sticks

        Stick GetStick(int stickIndex)
        {
            // Returns null instead of throwing for a negative index, for an index at or past
            // StickCount, and for any index of 4 or more.
            if (stickIndex < 0 || stickIndex >= StickCount || stickIndex >= 4) return null;

            return Sticks[stickIndex];
        }

        /// <summary>
        /// Holds the latest raw values of one stick. X and Y are stored as plain ints, and the
        /// other axes and hats go into arrays sized when the stick is built.
        /// </summary>
        public class Stick
        {
            public readonly bool HasXAxis;
            public readonly bool HasYAxis;

            public readonly int OtherAxisCount;
            public readonly int HatCount;

            public int XValue;
            public int YValue;

            public readonly int[] OtherAxisValues;
            public readonly int[] HatValues;

            /// <summary>
            /// Only OtherAxisValues and HatValues take their sizes from the stick's
            /// OtherAxisCount and PovCount. Either array stays null when its count is 0, and the loops
            /// in Update are bounded by the same counts.
            /// </summary>
            public Stick(HidElementCollection stick)
            {
                // The flags record whether the source stick has an X and a Y axis. SetElementValue
                // checks them before it stores either value.
                HasXAxis = !(stick.XAxis == null);
                HasYAxis = !(stick.YAxis == null);

                OtherAxisCount = stick.OtherAxisCount;
                HatCount = stick.PovCount;

                if (OtherAxisCount > 0)
                {
                    OtherAxisValues = new int[OtherAxisCount];
                }

                if (HatCount > 0)
                {
                    HatValues = new int[HatCount];

                    for (int i = 0; i < HatCount; i++)
                    {
                        // Hats start at -1 rather than 0 until the device reports a value.
                        HatValues[i] = -1;
                    }
                }
            }

            /// <summary>
            /// Throws for an index outside 0 to OtherAxisCount-1. When the count is 0 every index
            /// throws, so the null array is never touched. SetHatValue below follows the same rule.
            /// </summary>
            public void SetOtherAxisValue(int index, int value)
            {
                if (index < 0 || index >= OtherAxisCount) throw new System.ArgumentOutOfRangeException("index");
                OtherAxisValues[index] = value;
            }

            public void SetHatValue(int index, int value)
            {
                if (index < 0 || index >= HatCount) throw new System.ArgumentOutOfRangeException("index");
                HatValues[index] = value;
            }
        }

        /// <summary>
        /// Turns the raw int from the device into a pressed flag and a 0 to 1 pressure, depending
        /// on whether the button senses pressure.
        /// </summary>
        public class ButtonState
        {
            public readonly bool IsPressureSensitive;
            public float PressureValue;
            public bool IsPressed;

            private int _rawValue;

            public int RawValue
            {
                get
                {
                    return _rawValue;
                }
                // Every write recomputes both derived fields. For a pressure-sensitive button,
                // 32768 gives 32768 / 65536 = 0.5 and pressed; 70000 works out to about 1.07,
                // which is clamped to 1; 0 or less gives 0 and not pressed. For any other button,
                // any value above 0 means pressed with pressure 1.
                set
                {
                    _rawValue = value;
                    if (IsPressureSensitive)
                    {
                        if (value <= 0)
                        {
                            PressureValue = 0f;
                            IsPressed = false;
                        }
                        else
                        {
                            PressureValue = Rewired.Utils.MathTools.Clamp(value / 65536f, 0f, 1f);
                            IsPressed = true;
                        }
                    }
                    else
                    {
                        IsPressed = value > 0;
                        PressureValue = IsPressed ? 1f : 0f;
                    }
                }
            }

            public ButtonState(bool isPressureSensitive)
            {
                IsPressureSensitive = isPressureSensitive;
            }

            /// <summary>
            /// Copies the raw and derived state without recomputing it. IsPressureSensitive is
            /// readonly, so this object keeps its own setting, and the copied pressure follows the
            /// other button's rule. A null source leaves the state unchanged.
            /// </summary>
            public void CopyFrom(ButtonState other)
            {
                if (other == null) return;

                _rawValue = other._rawValue;
                PressureValue = other.PressureValue;
                IsPressed = other.IsPressed;
            }
        }
    }

    /// <summary>
    /// Values run from 0 to 4. _OnElementChanged casts the callback's int to this type, and only
    /// Button is accepted without a valid stick index.
    /// </summary>
    enum ElementKind
    {
        XAxis = 0,
        YAxis = 1,
        OtherAxis = 2,
        Hat = 3,
        Button = 4
    }
}
