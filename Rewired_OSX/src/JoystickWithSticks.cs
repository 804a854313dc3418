/*
 * Builds a joystick from a HID device for the IOKit (macOS) backend and turns its value reports
 * into normalized stick, axis, hat and button callbacks. The constructor splits the device's
 * element tree into joystick, gamepad and multi-axis collections. It picks the one given by the
 * device's logical device index and parses it into sticks and a shared button list. These elements
 * are then registered as the device's report elements. Each queued value is matched to an element
 * by cookie in OnValueReceived and normalized before the listener is called. Force feedback is set
 * up last and exists only for Xbox 360 compatible services.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Macintosh implementation of IOKit for HID gamepads and joysticks.
/// </summary>
internal sealed class JoystickWithSticks : HidJoystick, IDisposable, IHidDevice, JoystickSource {

    /// <summary>
    /// Sticks found while parsing. A stick's position in this list is the logical device number
    /// passed to the listener.
    /// </summary>
    private List<HidElementCollection> sticks;
    /// <summary>
    /// Button elements from every parsed collection. After the constructor sorts them by usage, a
    /// button's index here is the button number reported to the listener.
    /// </summary>
    private List<HidElement> buttons;
    /// <summary>
    /// Each entry holds one top-level joystick, gamepad or multi-axis collection element. If the
    /// device has no elements at all, the single entry is the empty element list.
    /// </summary>
    private List<List<HidElement>> logicalDevices;
    /// <summary>
    /// Receives every value change. It is called without a null check, so it must be set before
    /// reports arrive or UpdateValueOfAllElements runs.
    /// </summary>
    private IElementChangedListener elementChangedHandler;
    /// <summary>
    /// Set only for Xbox 360 compatible services whose force feedback reports at least one axis.
    /// Otherwise it stays null.
    /// </summary>
    private IEffect forceFeedback;
    private bool isDisposed;

    /// <summary>
    /// Any failure in parsing is logged, the partly built object is disposed, and the exception is
    /// rethrown. TryCreate turns that into a null result.
    /// </summary>
    private JoystickWithSticks(HidDevice hidDevice) : base(hidDevice) {
        try {

            // Read input elements of the device
            this.buttons = new List<HidElement>();
            this.sticks = new List<HidElementCollection>();
            this.logicalDevices = new List<List<HidElement>>();
            // Logical devices must be split before the count and index checks below, because both
            // read the list this fills.
            SplitLogicalDevices();

            int logicalDeviceCount = this.logicalDevices.Count;
            // No joystick, gamepad or multi-axis collection was found on a device that has
            // elements.
            if(logicalDeviceCount == 0) throw new Exception();
            // The device's logical device index picks one collection. An index past the end, for
            // example 1 when only one collection exists, aborts construction.
            if(this.Device.LogicalDeviceIndex >= logicalDeviceCount) throw new ArgumentOutOfRangeException("logicalDeviceNumber");

            // Parse the elements and filter them to the specified joystick's logical collection
            ParseElements(this.logicalDevices[this.Device.LogicalDeviceIndex]);
            // Sorting before the report elements are registered keeps button numbers stable and
            // ordered by usage, not by discovery order.
            this.buttons.Sort(HidElement.CompareByUsage);
            this.Device.SetReportElements(GetReportElements());

            // The handler is subscribed only after parsing succeeds. Dispose removes it again.
            this.Device.ValueReceived += OnValueReceived;

        } catch {
            Rewired.Logger.LogWarning("Error creating HID joystick!");
            this.Dispose();
            throw;
        }

        // Get ff capabilities
        this.forceFeedback = null;
        // Runs outside the try block. Force feedback errors are caught inside
        // InitializeForceFeedback and leave vibration disabled instead of failing construction.
        this.InitializeForceFeedback();
    }

    /// <summary>
    /// Gets the number of logical devices contained in this physical USB/HID device.
    /// </summary>
    public int LogicalDeviceCount {
        get {
            return this.logicalDevices.Count;
        }
    }

    /// <summary>
    /// Gets the list of HID button elements located on this device.
    /// </summary>
    public List<HidElement> Buttons {
        get {
            return this.buttons;
        }
    }

    /// <summary>
    /// Gets the number of HID sticks/collections on this device.
    /// </summary>
    public int StickCount {
        get {
            return this.sticks.Count;
        }
    }

    /// <summary>
    /// Find the specified stick by index. Returns null if not found.
    /// </summary>
    public HidElementCollection GetStick(int index) {
        // Out-of-range indexes, including negative ones, yield null rather than throwing.
        if(index < 0 || index >= this.sticks.Count) return null;
        return this.sticks[index];
    }

    public void HandleInputReport(HidValueQueue device) {
    }

    /// <summary>
    /// Splits the HID device into logical devices, one for each joystick, gamepad or multi-axis controller collection.
    /// </summary>
    private void SplitLogicalDevices() {
        List<HidElement> currentCollection = this.Device.Elements;
        // A device with no elements still gets one empty logical device, so index 0 passes the
        // constructor's checks and parsing finds nothing.
        if(currentCollection.Count == 0) {
            this.logicalDevices.Add(currentCollection);
            return;
        }

        for(int i = 0; i < currentCollection.Count; i++) {
            HidElement element = currentCollection[i];
            uint elementUsagePage = element.Usage.Page;
            uint elementUsage = element.Usage.Id;
            if(elementUsagePage != 1u) continue; // Generic desktop usage page
            // Only the collection element itself is stored. Its children are reached later when
            // ParseElements recurses into them.
            if(elementUsage == 4u || elementUsage == 5u || elementUsage == 8u) { // Joystick, gamepad, multi-axis controller
                List<HidElement> logicalDevice = new List<HidElement>();
                logicalDevice.Add(element);
                this.logicalDevices.Add(logicalDevice);
            }
        }
    }

    /// <summary>
    /// Parses the elements in the specified collection into a stick and the device's button list.
    /// </summary>
    /// <param name="currentCollection">Current collection.</param>
    private void ParseElements(List<HidElement> currentCollection) {
        // Each call, including each recursive one, builds its own stick. A nested collection
        // therefore becomes a separate stick, added before its parent's stick because the parent
        // is appended only after its loop ends.
        bool hasStickElements = false;
        HidElementCollection stick = new HidElementCollection();

        for(int i = 0; i < currentCollection.Count; i++) {
            HidElement element = currentCollection[i];
            uint elementUsagePage = element.Usage.Page;
            uint elementUsage = element.Usage.Id;

            List<HidElement> subCollectionElements = element.Children;
            // An element with children is treated as a collection and never offered to this stick
            // or the button list.
            if(subCollectionElements.Count > 0) {
                // Recursively parse subcollections
                ParseElements(subCollectionElements);
                continue;
            }

            // Generic desktop usage 1 is skipped outright.
            if(elementUsagePage == 1u && elementUsage == 1u) continue; // Generic desktop pointer

            // The stick decides which elements it accepts as axes or POVs. Only elements it
            // rejects are tested as buttons, so no element lands in both.
            if(stick.TryAddElement(element)) {
                hasStickElements = true;
                continue;
            }

            // Elements that are neither stick elements nor button usages are dropped.
            if(HidUsageMapper.IsButtonUsage((ushort)elementUsagePage, (ushort)elementUsage)) {
                this.buttons.Add(element);
            }
        }

        // A collection that contributed no stick elements adds no stick, though its buttons are
        // kept.
        if(hasStickElements) {
            // Add the logical device.
            this.sticks.Add(stick);
        }
    }

    // FORCE FEEDBACK

    private void InitializeForceFeedback() {
        FFCAPABILITIES ffCapabilities = default(FFCAPABILITIES);
        IntPtr serviceDeviceRef = IntPtr.Zero;

        bool failed = false;
        try {
            // These native calls report success as 0, so each nested branch continues only on
            // success.
            if(NativeEffectApi.FFIsForceFeedback(this.Device.Service) == 0) { // FF is supported with this device
                if(NativeEffectApi.FFCreateDevice(this.Device.Service, ref serviceDeviceRef) == 0) {
                    if(serviceDeviceRef == IntPtr.Zero) throw new Exception("ffDeviceRef was null!");

                    if(NativeEffectApi.FFDeviceGetForceFeedbackCapabilities(serviceDeviceRef, out ffCapabilities) == 0) {
                        // Only services conforming to these two IOKit classes get a vibration
                        // device. Any other force-feedback device ends with forceFeedback null and
                        // is treated as failed.
                        if(IOKitObject.IOObjectConformsTo(this.Device.Service, "Xbox360ControllerClass") || IOKitObject.IOObjectConformsTo(this.Device.Service, "Wireless360Controller")) {

                            if(ffCapabilities.numFfAxes == 0u) { // XBox compatible device must report its motors
                                Rewired.Logger.LogWarning("Detected a force-feedback capable XBox-compatible gamepad with an invalid motor count. Vibration will be disabled. Make you have installed the latest version of 360Controller driver.");
                            } else {
                                // The native device reference is handed to GamepadVibrationDevice
                                // here and is not released by this method on success.
                                this.forceFeedback = new GamepadVibrationDevice(serviceDeviceRef, ffCapabilities);
                            }
                        }
                        // A reference that did not become a vibration device is marked failed so
                        // the cleanup below releases it.
                        if(this.forceFeedback == null) failed = true;
                    } else {
                        failed = true;
                    }
                } else {
                    failed = true;
                }
            }
        } catch(Exception) {
            // Error while accessing ff
            failed = true;
        }
        if(failed) {
            // If a vibration device already exists, disposing it is the whole cleanup and the raw
            // reference is not released separately.
            if(this.forceFeedback != null) {
                this.forceFeedback.Dispose();
                this.forceFeedback = null;
                return;
            }

            if(serviceDeviceRef != IntPtr.Zero) {
                try {
                    // Release errors are swallowed so a broken force-feedback driver cannot stop
                    // the joystick from being created.
                    NativeEffectApi.FFReleaseDevice(serviceDeviceRef);
                } catch {
                    // Ignore errors
                } finally {
                    serviceDeviceRef = IntPtr.Zero;
                }
            }
        }
    }

    /// <summary>
    /// Scales a raw value linearly from the element's MinValue..MaxValue range to 0..65536 for
    /// buttons or -65536..65536 for axes. The sign correction is applied first. For example, an
    /// axis with range 0..255 and value 128 gives 128 * 131072 / 255 = 65793, minus 65536, so 257.
    /// </summary>
    private int NormalizeValue(HidElement element, int value, bool isButton) {

        value = element.ApplySignCorrection(value);

        int rangeMin;
        int rangeMax;

        if (isButton)
        {
            rangeMin = 0;
            rangeMax = 65536;
        }
        else
        {
            rangeMin = -65536;
            rangeMax = 65536;
        }

        int deltaRange = rangeMax - rangeMin;
        long maxElementValue = element.MaxValue - element.MinValue;

        // Multiplying before dividing keeps precision. The division truncates, so the endpoints
        // map exactly: button value 255 on 0..255 gives 65536.
        return (int)((value - element.MinValue) * deltaRange / maxElementValue) + rangeMin;
    }

    /// <summary>
    /// Spreads 36000 units evenly across the POV positions. For a range of 0..7, the step is 36000
    /// / 8 = 4500, so value 2 gives 9000. Values outside the range, such as a null state of 8, give
    /// -1.
    /// </summary>
    private int ConvertPovValue(HidElement element, int value) { //for dpads
        int max = (int)element.MaxValue;
        int min = (int)element.MinValue;

        if(value < min || value > max) return -1;

        int rebase = 36000 / (max - min + 1);
            return rebase * (value - min);
    }


    /// <summary>
    /// Linear search over sticks by cookie. The first stick whose X axis matches wins, and its
    /// index becomes the logical device number.
    /// </summary>
    private bool FindXAxis(out int logicalDeviceNumber, out HidElement element, uint cookie) {
        logicalDeviceNumber = 0;
        element = null;

        for(int i = 0; i < this.sticks.Count; i++) {
            HidElement e = this.sticks[i].XAxis;
            if(e != null && e.Cookie == cookie) {
                logicalDeviceNumber = i;
                element = e;
                return true;
            }
        }
        return false;
    }

    private bool FindYAxis(out int logicalDeviceNumber, out HidElement element, uint cookie) {
        logicalDeviceNumber = 0;
        element = null;

        for(int i = 0; i < this.sticks.Count; i++) {
            HidElement e = this.sticks[i].YAxis;
            if(e != null && e.Cookie == cookie) {
                logicalDeviceNumber = i;
                element = e;
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Also reports the axis's position within the stick, which the listener receives as the
    /// other-axis index.
    /// </summary>
    private bool FindOtherAxis(out int logicalDeviceNumber, out int buttonNumber, out HidElement element, uint cookie) {
        logicalDeviceNumber = 0;
        buttonNumber = 0;
        element = null;

        for(int i = 0; i < this.sticks.Count; i++) {
            HidElementCollection logicalDevice = this.sticks[i];
            for(int j = 0; j < logicalDevice.OtherAxisCount; j++) {
                HidElement e = logicalDevice.GetOtherAxis(j);
                if(e != null && e.Cookie == cookie) {
                    logicalDeviceNumber = i;
                    buttonNumber = j;
                    element = e;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Like FindOtherAxis, but searches the stick's POV list and reports the POV index.
    /// </summary>
    private bool FindPov(out int logicalDeviceNumber, out int povNumber, out HidElement element, uint cookie) {
        logicalDeviceNumber = 0;
        povNumber = 0;
        element = null;

        for(int i = 0; i < this.sticks.Count; i++) {
            HidElementCollection logicalDevice = this.sticks[i];
            for(int j = 0; j < logicalDevice.PovCount; j++) {
                HidElement e = logicalDevice.GetPov(j);
                if(e != null && e.Cookie == cookie) {
                    logicalDeviceNumber = i;
                    povNumber = j;
                    element = e;
                    return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Stick elements come first, in stick order, then the sorted buttons. This is the full set
    /// registered with the device in the constructor.
    /// </summary>
    private List<HidElement> GetReportElements() {
        List<HidElement> elements = new List<HidElement>();
        for(int i = 0; i < sticks.Count; i++) { // Merge all logical device element lists
            elements.AddRange(this.sticks[i].GetAllElements());
        }
        elements.AddRange(this.buttons); // Include the physical device's elements
        return elements;
    }

    /// <summary>
    /// Produces the device description, then a block per stick, then one entry per button with its
    /// usage page, usage in decimal and hex, and cookie.
    /// </summary>
    private string BuildDescription() {
        string label = (this.Device == null ? string.Empty : this.Device.DescribeDevice());
        string str = label + "Stick Count = " + this.StickCount + "\n";
        for(int i = 0; i < sticks.Count; i++) {
            str += "Stick " + i + ":\n";
            str += sticks[i].BuildDescription();
        }
        str += "Button Count = " + this.ButtonCount + "\n";
        for(int i = 0; i < this.Buttons.Count; i++) {
            str += "Button " + i + "\n    usagePage = " + this.Buttons[i].Usage.Page +
            " (0x" + this.Buttons[i].Usage.Page.ToString("x") +
            ")\n    usage = " + this.Buttons[i].Usage.Id +
                " (0x" + this.Buttons[i].Usage.Id.ToString("x") +
                ")\n    cookie = " + this.Buttons[i].Cookie +
            "\n";
        }
        return str;
    }

    public override bool IsAvailable {
        get {
            // Device is valid if base class is valid, it is not disposed and at least 1 element is valid
            if(!base.IsAvailable) return false;
            if(this.isDisposed) return false;
            // Null checks cover the state after Dispose, which sets these lists to null.
            if(this.sticks != null) {
                for(int i = 0; i < this.sticks.Count; i++) {
                    if(this.sticks[i] == null || !this.sticks[i].HasElements) continue;
                    return true;
                }
            }
            if(this.buttons == null) return false;
            for(int i = 0; i < this.buttons.Count; i++) {
                if(this.buttons[i] == null) continue;
                return true;
            }
            return false;
        }
    }

    public override bool Matches(HidJoystick other, bool compareLocation) {
        // Two joysticks match only if the base comparison agrees, both are this type, and they
        // have the same stick count.
        if(!base.Matches(other, compareLocation)) return false;
        JoystickWithSticks j = other as JoystickWithSticks;
        if(j == null) return false;
        if(this.StickCount != j.StickCount) return false;
        return true;
    }
    public override void SetElementChangedDelegate(IElementChangedListener d) {
        this.elementChangedHandler = d;
    }

    /// <summary>
    /// Pushes the current value of every element to the listener, buttons first and then each
    /// stick's X, Y, other axes and POVs. The same normalization as live reports is applied, so
    /// listeners see one value format either way.
    /// </summary>
    public override void UpdateValueOfAllElements() {

        // Parse button elements from physical device. These may not belong to a logical device.
        for(int j = 0; j < this.buttons.Count; j++) {
            HidElement button = this.buttons[j];
            int value = this.Device.GetElementValue(button);
            // Normalized as in OnValueReceived: 0..65536 when pressure-sensitive, else 0 or 1.
            this.elementChangedHandler.ElementValueChanged_Button(this, j, button.IsPressureSensitive ? this.NormalizeValue(button, value, true) : (value > 0 ? 1 : 0));
        }

        for(int j = 0; j < this.sticks.Count; j++) {
            HidElementCollection logicalDevice = this.sticks[j];

            if(logicalDevice.XAxis != null) { // There is an X Axis
                HidElement xAxis = logicalDevice.XAxis;
                this.elementChangedHandler.ElementValueChanged_XAxis(this, j, this.NormalizeValue(xAxis, this.Device.GetElementValue(xAxis), false));
            }
            if(logicalDevice.YAxis != null) { // There is a Y Axis
                HidElement yAxis = logicalDevice.YAxis;
                this.elementChangedHandler.ElementValueChanged_YAxis(this, j, this.NormalizeValue(yAxis, this.Device.GetElementValue(yAxis), false));
            }

            for(int k = 0; k < logicalDevice.OtherAxisCount; k++) { // Other axes
                HidElement otherAxis = logicalDevice.GetOtherAxis(k);
                this.elementChangedHandler.ElementValueChanged_OtherAxis(this, j, k, this.NormalizeValue(otherAxis, this.Device.GetElementValue(otherAxis), false));
            }

            for(int k = 0; k < logicalDevice.PovCount; k++) { // Pov elements
                HidElement pov = logicalDevice.GetPov(k);
                this.elementChangedHandler.ElementValueChanged_Pov(this, j, k, this.ConvertPovValue(pov, this.Device.GetElementValue(pov)));
            }
        }
    }

    public override bool IsButtonPressureSensitive(int index) {
        // ButtonCount is the length of Buttons, so this bound keeps the index inside that list.
        if(index >= 0 && index < this.ButtonCount) return this.Buttons[index].IsPressureSensitive;
        return false;
    }

    /// <summary>
    /// The base update runs first, then the vibration device gets its own update call when one
    /// exists.
    /// </summary>
    public override void Update(Rewired.UpdateLoopType update) {
        base.Update(update);

        // Update the ff monitor, if any
        if(this.forceFeedback != null) this.forceFeedback.Update();
    }

    public override ElementPolarity Polarity {
        get {
            return ElementPolarity.Disabled;
        }
    }
    public override Rewired.InputSource Source {
        get {
            return Rewired.InputSource.OSX;
        }
    }
    public override int ButtonCount {
        get {
            return this.buttons.Count;
        }
    }
    /// <summary>
    /// Sums each stick's TotalElementCount.
    /// </summary>
    public override int AxisCount {
        get {
            int count = 0;
            for(int i = 0; i < this.sticks.Count; i++) {
                HidElementCollection logicalDevice = this.sticks[i];
                if(logicalDevice != null) count += logicalDevice.TotalElementCount;
            }
            return count;
        }
    }
    /// <summary>
    /// Counts POV elements across all sticks. Each POV is reported as a hat.
    /// </summary>
    public override int HatCount {
        get {
            int pov = 0;
            for(int i = 0; i < this.sticks.Count; i++) {
                HidElementCollection logicalDevice = this.sticks[i];
                if(logicalDevice != null) pov += logicalDevice.PovCount;
            }
            return pov;
        }
    }
    public override int VibrationMotorCount {
        get {
            if(this.forceFeedback == null) return 0;
            return this.forceFeedback.MotorCount;
        }
    }
    /// <summary>
    /// Vibration is supported only when the force-feedback object implements IForceFeedbackDevice.
    /// SetVibration and StopVibration do nothing otherwise.
    /// </summary>
    public override bool SupportsVibration {
        get {
            return this.forceFeedback is IForceFeedbackDevice;
        }
    }
    public override void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors) {
        if(!this.SupportsVibration) return;
        (this.forceFeedback as IForceFeedbackDevice).SetVibration(motorIndex, motorLevel, stopOtherMotors);
    }
    public override void StopVibration() {
        if(!this.SupportsVibration) return;
        (this.forceFeedback as IForceFeedbackDevice).StopVibration();
    }

    /// <summary>
    /// Drains the report queue one value at a time. The checks go in order X axis, Y axis, other
    /// axes, POVs, then buttons, so a cookie is handled by the first match. Values with unknown
    /// cookies are still released without a callback.
    /// </summary>
    private void OnValueReceived(HidValueQueue report) {
        if(report == null) return;

        HidValue iter = default(HidValue);

        while(report.TryReadNextValue(ref iter)) {
            uint cookie = iter.Cookie;
            int value = iter.IntegerValue;

            int logicalDeviceNumber;
            int elementNumber;
            HidElement element;

            // Find the cookie in the elements of the logical devices
            if(FindXAxis(out logicalDeviceNumber, out element, cookie)) { // In LogicalDevice X Axis
                int axisValue = this.NormalizeValue(element, value, false);
                this.elementChangedHandler.ElementValueChanged_XAxis(this, logicalDeviceNumber, axisValue);
            } else if(FindYAxis(out logicalDeviceNumber, out element, cookie)) { // In LogicalDevice Y Axis
                int axisValue = this.NormalizeValue(element, value, false);
                this.elementChangedHandler.ElementValueChanged_YAxis(this, logicalDeviceNumber, axisValue);
            } else if(FindOtherAxis(out logicalDeviceNumber, out elementNumber, out element, cookie)) { // In LogicalDevice other axes
                int axisValue = this.NormalizeValue(element, value, false);
                this.elementChangedHandler.ElementValueChanged_OtherAxis(this, logicalDeviceNumber, elementNumber, axisValue);
            } else if(FindPov(out logicalDeviceNumber, out elementNumber, out element, cookie)) { // In LogicalDevice POV Element
                int povValue = this.ConvertPovValue(element, value);
                this.elementChangedHandler.ElementValueChanged_Pov(this, logicalDeviceNumber, elementNumber, povValue);
            } else {
                // Find the cookie in the physical device's buttons
                bool valueSet = false;
                HidElement button = null;
                int buttonNumber;
                // After the loop, buttonNumber holds the matching button's index only when
                // valueSet is true. Otherwise it equals the button count and is not used.
                for(buttonNumber = 0; buttonNumber < this.buttons.Count; buttonNumber++) {
                    button = this.buttons[buttonNumber];
                    if(cookie != button.Cookie) continue;
                    valueSet = true;
                    break;
                }

                if(valueSet) {
                    // Pressure-sensitive buttons report 0..65536. Other buttons report 1 for any
                    // positive raw value and 0 otherwise.
                    if(button.IsPressureSensitive) {
                        this.elementChangedHandler.ElementValueChanged_Button(this, buttonNumber, this.NormalizeValue(button, value, true));
                    } else {
                        this.elementChangedHandler.ElementValueChanged_Button(this, buttonNumber, value > 0 ? 1 : 0);
                    }
                }
            }

            // Every value read from the queue is released here, whether or not it matched an
            // element.
            iter.Release();
        }
    }

    /// <summary>
    /// Finalization passes false, so managed cleanup such as unsubscribing and disposing force
    /// feedback is skipped. Only the disposed flag and the base class run.
    /// </summary>
    ~JoystickWithSticks() {
        Dispose(false);
    }

    protected override void Dispose(bool disposing) {
        // Repeated calls, including from the constructor's error path and then the finalizer, do
        // nothing after the first.
        if(this.isDisposed) return;
        if(disposing) {
            if(this.Device != null) {
                // A new delegate for the same method and target compares equal, so this removes
                // the subscription made in the constructor.
                this.Device.ValueReceived -= new Action<HidValueQueue>(OnValueReceived);
            }
            logicalDevices = null;
            sticks = null;
            this.buttons = null;
            if(this.forceFeedback != null) this.forceFeedback.Dispose();
        }
        this.isDisposed = true;
        base.Dispose(disposing);
    }

    /// <summary>
    /// Opens the specified HID device.
    /// </summary>
    /// <param name="device"></param>
    public static JoystickWithSticks TryCreate(HidDevice device) {
        // Returns null for a null device, for construction errors, and for devices with no usable
        // sticks or buttons. In each failure case an unused joystick is disposed before returning.
        if(device == null) return null;
        try {
            JoystickWithSticks hidJoystick = new JoystickWithSticks(device);
            if(!hidJoystick.IsAvailable) {
                hidJoystick.Dispose();
                return null;
            } else return hidJoystick;
        } catch {
            return null;
        }
    }

    /// <summary>
    /// Same behaviour as TryCreate, including returning null instead of throwing.
    /// </summary>
    public static JoystickWithSticks Create(HidDevice device) { return TryCreate(device); }
}
