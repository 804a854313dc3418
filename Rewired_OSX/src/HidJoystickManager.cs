/*
 * Keeps the list of HID joysticks found through IOKit up to date and forwards their element
 * changes to one handler. RefreshJoysticks collects devices with the Generic Desktop joystick,
 * gamepad and multi-axis usages, drops collections that repeat, and wraps each new one in either a
 * driver-backed JoystickValues or a JoystickWithSticks. Objects already held are reused when their
 * InstanceGuid and LocationId match. New joysticks get this manager as their element listener and
 * start listening, ones no longer found are disposed, and the sorted result replaces _joysticks
 * and _count. Dispose releases the joysticks still held.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.HID;
using Rewired.HID.Drivers;

internal sealed partial class HidJoystickManager : IDisposable, IElementChangedListener {

    //////////////////
    //  Structures  //
    //////////////////

    private struct DeviceKey {
        /// <summary>
        /// Together with LogicalIndex this names one collection on one IOKit service, and
        /// RemoveDuplicates compares both fields.
        /// </summary>
        public uint DeviceService;
        public int LogicalIndex;
        public DeviceKey(uint deviceSvc, int logicalDeviceIndex) {
            this.DeviceService = deviceSvc;
            this.LogicalIndex = logicalDeviceIndex;
        }
    }

    /////////////////
    //  Variables  //
    /////////////////

    private HidJoystick[] _joysticks;
    /// <summary>
    /// Equals _joysticks.Length after SetJoystickArray and drops to 0 in DisposeOldLists; the loops
    /// run to _count, not to the array length.
    /// </summary>
    private int _count;

    /// <summary>
    /// When true, CreateJoystick first looks for a driver by vendor and product ID, and a found
    /// driver lets even a non-joystick device through.
    /// </summary>
    private readonly bool _useCustomDrivers;

    // Callbacks
    private ElementChangedHandler _axisValueUniversalDelegate_Legacy;

    /// <summary>
    /// Either callback may be null; each is checked before it is invoked.
    /// </summary>
    private ConnectCallback joystickAttachedCallback;
    private DeviceDetachedHandler joystickDetachedCallback;

    // Disposal
    private bool alreadyDisposed = false;

    /////////////////////
    //  Properties     //
    /////////////////////

    public HidJoystick[] Joysticks { get { return _joysticks; } }
    public int JoystickCount { get { return _count; } }

    /////////////////////
    //  Initialization //
    /////////////////////

    public HidJoystickManager(bool useCustomDrivers, ElementChangedHandler joystickElementChangedCallback, ConnectCallback joystickAttachedCallback, DeviceDetachedHandler joystickDetachedCallback) {
        _useCustomDrivers = useCustomDrivers;
        _axisValueUniversalDelegate_Legacy = joystickElementChangedCallback;
        this.joystickAttachedCallback = joystickAttachedCallback;
        this.joystickDetachedCallback = joystickDetachedCallback;
    }

    /// <summary>
    /// Compares the new list with the previous array by reference. GetCurrentJoystickList returns
    /// the same objects for devices already held, so only new joysticks are wired up and only
    /// vanished ones are disposed. An exception is logged, and the previous array stays in place.
    /// </summary>
    public void RefreshJoysticks() {
        try {

            // Get the current list
            List<HidJoystick> currentList = GetCurrentJoystickList();

            // Make a new list
            HidJoystick[] currentJoysticks = _joysticks != null ? _joysticks : new HidJoystick[0];
            var newList = new List<HidJoystick>();

            // Add all the joysticks to newList and start listening to the ones that didn't already exist
            bool belongs = false;
            foreach (var j in currentList) {
                newList.Add(j);
                // belongs starts true for each joystick and turns false on a reference match.
                // Example: old {A,B} and current {B,C} means only C gets the listener and
                // StartListening.
                belongs = true;
                for (int i = 0; i < currentJoysticks.Length; i++) {
                    if (j == currentJoysticks[i]) {
                        belongs = false;
                        break;
                    }
                }
                // The listener is set before StartListening is called on the same joystick.
                if (belongs) j.SetElementChangedDelegate(this);
                if (belongs) j.StartListening();
            }

            // Dispose of joysticks that didn't survive.
            foreach (var j in currentJoysticks) {
                // Continuing the example, A is missing from newList and is disposed, while B is
                // kept.
                if (j == null) continue;
                bool found = false;
                foreach (var rm in newList) {
                    if (rm == j) {
                        found = true;
                        break;
                    }
                }
                if (found) continue;
                j.Dispose();
            }

            // Sort
            newList.Sort(HidJoystick.Compare);

            // The sorted list becomes the new array, and _count is reset from its length.
            SetJoystickArray(newList.ToArray());

        } catch (Exception ex) { 
            Logger.LogError("Encountered an exception during joystick refresh!");
        }
    }

    /// <summary>
    /// Only the first _count entries are visited, and null slots are skipped.
    /// </summary>
    public void UpdateAllElementValues() {
        for (int i = 0; i < _count; i++) {
            if (_joysticks[i] == null) continue;
            _joysticks[i].UpdateValueOfAllElements();
        }
    }

    public void OnJoystickAttached() {
        if (joystickAttachedCallback != null) joystickAttachedCallback();
    }

    public void OnJoystickDetached() {
        if (joystickDetachedCallback != null) joystickDetachedCallback();
    }

    // Primary

    public void ElementValueChanged_XAxis(JoystickSource device, int stickIndex, int value) {
        // Every forwarder passes a type code as the second argument: 0 for X axis, 1 for Y axis, 2
        // for other axis, 3 for POV and 4 for button. The next two slots carry the stick and
        // element indices, and the raw value comes last.
        if (_axisValueUniversalDelegate_Legacy != null) _axisValueUniversalDelegate_Legacy(device, 0, stickIndex, 0, value);
    }
    public void ElementValueChanged_YAxis(JoystickSource device, int stickIndex, int value) {
        if (_axisValueUniversalDelegate_Legacy != null) _axisValueUniversalDelegate_Legacy(device, 1, stickIndex, 0, value);
    }
    public void ElementValueChanged_OtherAxis(JoystickSource device, int stickIndex, int element, int value) {
        if (_axisValueUniversalDelegate_Legacy != null) _axisValueUniversalDelegate_Legacy(device, 2, stickIndex, element, value);
    }
    public void ElementValueChanged_Pov(JoystickSource device, int stickIndex, int element, int value) {
        if (_axisValueUniversalDelegate_Legacy != null) _axisValueUniversalDelegate_Legacy(device, 3, stickIndex, element, value);
    }
    public void ElementValueChanged_Button(JoystickSource device, int button, int value) {
        // For buttons the button index goes in the element slot and its value goes in the last
        // slot, with 0 as the stick index.
        if (_axisValueUniversalDelegate_Legacy != null) _axisValueUniversalDelegate_Legacy(device, 4, 0, button, value);
    }

    ////////////
    //  Misc  //
    ////////////

    private List<HidJoystick> GetCurrentJoystickList() {

        // Fetch all devices
        List<HidDevice> devices = GetDevices();

        // Walks backward so that RemoveAt(i) does not shift entries not yet visited.
        var deviceJoysticks = new List<HidJoystick>();
        for (var i = devices.Count - 1; i >= 0; i--) {
            HidDevice device = devices[i];
            if (device == null) continue;

            // If the device is already in our list, use the same object.
            int index = FindIndexOfJoystick(_joysticks, device.InstanceGuid, device.LocationId);
            // A device matching a held joystick keeps that joystick object, so RefreshJoysticks
            // treats it as existing; the fresh device handle goes unused and is disposed.
            if (index >= 0) {
                device.Dispose();
                devices.RemoveAt(i);
                deviceJoysticks.Add(_joysticks[index]);
                continue;
            }

            // Create the joystick
            HidJoystick joystick = CreateJoystick(device);
            // Devices that CreateJoystick rejects are disposed here, because no joystick owns
            // them.
            if (joystick == null) {
                device.Dispose();
                devices.RemoveAt(i);
                continue;
            }
            deviceJoysticks.Add(joystick);
        }

        deviceJoysticks.Sort(HidJoystick.Compare);

        return deviceJoysticks;
    }

    // Get Devices

    private List<HidDevice> GetDevices() {
        // The ignore filter is loaded before any device search begins.
        DeviceIgnoreFilter.EnsureLoaded();

        // Generic Desktop: Joystick, Gamepad, Multi-axis Controller
        List<HidDevice> joystickDevices = FindDevicesByUsage(1u, 4u, false);
        List<HidDevice> gamepadDevices = FindDevicesByUsage(1u, 5u, false);
        List<HidDevice> multiAxisDevices = FindDevicesByUsage(1u, 8u, false);

        var keys = new List<DeviceKey>();
        // One key list is shared by all three calls, so the order matters. A collection already
        // kept from the joystick list is dropped from the gamepad list, and one kept from either
        // is dropped from the multi-axis list. Keys are built from Service and
        // LogicalDeviceIndex.
        RemoveDuplicates(joystickDevices, keys);
        RemoveDuplicates(gamepadDevices, keys);
        RemoveDuplicates(multiAxisDevices, keys);

        // Nulls are skipped, and the combined list is sorted by HidDevice.Compare, so the order of
        // the three lists does not decide the final order.
        var devices = new List<HidDevice>(joystickDevices.Count + gamepadDevices.Count + multiAxisDevices.Count);
        for (int i = 0; i < joystickDevices.Count; i++) {
            if (joystickDevices[i] == null) continue;
            devices.Add(joystickDevices[i]);
        }
        for (int i = 0; i < gamepadDevices.Count; i++) {
            if (gamepadDevices[i] == null) continue;
            devices.Add(gamepadDevices[i]);
        }
        for (int i = 0; i < multiAxisDevices.Count; i++) {
            if (multiAxisDevices[i] == null) continue;
            devices.Add(multiAxisDevices[i]);
        }

        devices.Sort(HidDevice.Compare);
        return devices;
    }

    /// <summary>
    /// Walks backward so RemoveAt keeps the unvisited indices valid. The predicate is built once
    /// but captures the loop variable, so each FindIndex call compares against the entry at the
    /// current i. A key not yet seen is recorded and its device kept, and a repeat is disposed and
    /// removed. Example: with keys {(S,0)}, an entry (S,0) is dropped and an entry (S,1) is added.
    /// </summary>
    private static void RemoveDuplicates(List<HidDevice> list, List<DeviceKey> keys) {
        Predicate<DeviceKey> action = null;
        for (int i = list.Count - 1; i >= 0; i--) {
            if (list[i] == null) continue;
            if (action == null) action = (DeviceKey key) => key.DeviceService == list[i].Service && key.LogicalIndex == list[i].LogicalDeviceIndex;
            if (keys.FindIndex(action) < 0) {
                keys.Add(new DeviceKey(list[i].Service, list[i].LogicalDeviceIndex));
                continue;
            }
            list[i].Dispose();
            list.RemoveAt(i);
        }
    }

    /// <summary>
    /// An iterator of 0 means nothing matched and yields an empty list. Each service is released
    /// after its devices are built, and the iterator is released in finally. An exception on one
    /// service is caught, so the remaining services are still tried.
    /// </summary>
    private List<HidDevice> FindCompatibleHIDJoystickServices(IntPtr matchingDictionary, uint usagePage, uint usage, bool skipUnstarted) {
        uint iterator = 0;
        var list = new List<HidDevice>();
        try {
            IOKitObject.IOServiceGetMatchingServices(0u, matchingDictionary, out iterator);
            if (iterator == 0u) return new List<HidDevice>();
            uint deviceSvc;
            while ((deviceSvc = IOKitObject.IOIteratorNext(iterator)) != 0u) {
                try {
                    MakeCompatibleHIDJoysticks(deviceSvc, usagePage, usage, skipUnstarted, list);
                } catch { }
                IOKitObject.IOObjectRelease(deviceSvc);
            }
            list.Sort(HidDevice.Compare);
        } finally {
            if (iterator != 0u) IOKitObject.IOObjectRelease(iterator);
        }
        return list;
    }

    /// <summary>
    /// Opens the whole device with logical index -1 to read its elements, then opens one collection
    /// for each element whose usage matches usagePage and usage.
    /// </summary>
    private void MakeCompatibleHIDJoysticks(uint deviceSvc, uint usagePage, uint usage, bool skipUnstarted, List<HidDevice> results) {
        if (results == null) {
            results = new List<HidDevice>();
        }
        HidDevice device = HidDevice.Create(deviceSvc, -1);
        if (device == null) return;
        try {
            // Only devices whose ControllerType is None face the unstarted check and the
            // ignore-list check.
            if (device.ControllerType == SteamControllerType.None) {
                // With skipUnstarted set, a LocationId of 0 excludes the device.
                if (skipUnstarted && device.LocationId == 0L) return;
                if (DeviceIgnoreFilter.IsDeviceIgnored((ushort)device.VendorId, (ushort)device.ProductId)) return;
            }

            bool foundElements = false;
            var collections = new List<HidDevice>();
            // Starts at -1 so the first joystick-type collection gets index 0. Example: elements
            // Joystick, Button, Gamepad give indices 0 and then 1.
            int logicalIndex = -1;
            for (int i = 0; i < device.ElementCount; i++) {
                HidElement element = device.Elements[i];
                // The logical index counts the joystick, gamepad and multi-axis collections only,
                // as JoystickWithSticks numbers its logical devices.
                if (element.Usage.Page == 1 && HidUsageMapper.GenericDesktop.IsJoystick(element.Usage.Id)) logicalIndex++;
                if (element.Usage.Page != usagePage || element.Usage.Id != usage) continue;
                // Index -1 opens the whole device. Here logicalIndex opens the collection rooted
                // at that element.
                HidDevice collection = HidDevice.Create(deviceSvc, logicalIndex);
                if (collection == null) continue;
                collections.Add(collection);
                foundElements |= collection.HasElements;
            }

            // If any collection has elements, the ones with elements go to results and the empty
            // ones are disposed; if none has elements, all of them are disposed. The whole-device
            // handle is disposed in finally either way.
            if (foundElements) {
                foreach (var collection in collections) {
                    if (collection.HasElements) {
                        results.Add(collection);
                        continue;
                    }
                    collection.Dispose();
                }
                return;
            }

            foreach (var collection in collections) {
                collection.Dispose();
            }
        } finally {
            device.Dispose();
        }
    }

    /// <summary>
    /// Returns null for a non-joystick primary usage unless custom drivers are on. With drivers on,
    /// a found driver puts the device in Reports mode and wraps it in JoystickValues. Exceptions
    /// are caught, and control then reaches the JoystickWithSticks path below.
    /// </summary>
    private HidJoystick CreateJoystick(HidDevice device) {
        if (device == null) return null;
        bool notJoystick = device.PrimaryUsagePage != 1 || !HidUsageMapper.GenericDesktop.IsJoystick(device.PrimaryUsage);
        if (notJoystick && !_useCustomDrivers) return null;

        try {
            if (_useCustomDrivers) {
                HIDDeviceDriver.DriverType driverType = HIDDeviceDriver.FindDriverId(device.VendorId, device.ProductId);
                if (driverType != default(HIDDeviceDriver.DriverType)) {
                    // The same handler object is passed to the driver as its report writer and to
                    // JoystickValues.
                    var outputReportHandler = new HidOutputReportHandler(device.WriteOutputReport);
                    device.Mode = HidDevice.DeviceMode.Reports;
                    // The feature-report lambda captures device, so the driver reads feature
                    // reports from this device.
                    HIDDeviceDriver driver = HIDDeviceDriver.GetDriver(driverType, new HIDDeviceDriver.InitArgs(
                        ReInput.configVars.updateLoop,
                        device.ConnectionType,
                        65535,
                        -65535,
                        -1,
                        4500,
                        device.InputReportSize,
                        device.OutputReportSize,
                        device.WriteOutputReport,
                        outputReportHandler.WriteReport,
                        reportId => ReadFeatureData(device, reportId)));
                    if (driver != null) {
                        JoystickValues joystick = JoystickValues.Create(device, driver, outputReportHandler);
                        if (joystick == null) throw new Exception();
                        return joystick;
                    }
                }
                // A non-joystick device with no usable driver stops here instead of reaching
                // JoystickWithSticks.
                if (notJoystick) return null;
            }
        } catch (Exception) { }

        // Unless the mode holds its default value, it is set to Values before JoystickWithSticks
        // wraps the device.
        if (device.Mode != default(HidDevice.DeviceMode)) {
            device.Mode = HidDevice.DeviceMode.Values;
        }
        return JoystickWithSticks.Create(device);
    }

    /// <summary>
    /// Allocates an unmanaged buffer of FeatureReportSize bytes and reads the report into it. Only
    /// the bytes actually read are copied out, and the buffer is freed in finally on every path. A
    /// failed allocation, a read of 0 or fewer bytes, or an exception gives null.
    /// </summary>
    private static byte[] ReadFeatureData(HidDevice device, byte reportId) {
        int size = device.FeatureReportSize;
        IntPtr buffer = IntPtr.Zero;
        try {
            buffer = Marshal.AllocHGlobal(size);
            if (buffer == IntPtr.Zero) return null;
            size = device.ReadReport(HidDictionaryKey.HidReportType.Feature, reportId, buffer, size);
            // size now holds the byte count read. Example: a 64-byte buffer with 20 bytes read
            // yields a 20-byte array.
            if (size <= 0) return null;
            byte[] data = new byte[size];
            Marshal.Copy(buffer, data, 0, size);
            return data;
        } catch (Exception) {
            return null;
        } finally {
            if (buffer != IntPtr.Zero) Marshal.FreeHGlobal(buffer);
        }
    }

    /// <summary>
    /// Matches by reference among the first _count entries and returns -1 when the joystick is
    /// absent.
    /// </summary>
    private int GetJoystickIndex(JoystickSource joystick) {
        if (_joysticks == null) return -1;
        for (int i = 0; i < _count; i++) {
            if (ReferenceEquals(_joysticks[i], joystick)) return i;
        }
        return -1;
    }

    private int FindIndexOfJoystick(HidJoystick[] array, Guid instanceGuid, long locationId) {
        if (array == null) return -1;
        for (int i = 0; i < array.Length; i++) {
            // LocationId is compared first, and InstanceGuid must also match.
            if (array[i] == null || array[i].LocationId != locationId) continue;
            if (array[i].InstanceGuid == instanceGuid) return i;
        }
        return -1;
    }

    private void SetJoystickArray(HidJoystick[] array) {
        // Passing the array already held changes nothing.
        if (_joysticks == array) return;
        _joysticks = array;
        _count = Joysticks.Length;
    }

    /// <summary>
    /// DisposeOldLists clears _joysticks first, so FindIndexOfJoystick matches nothing and every
    /// joystick is rebuilt and started again.
    /// </summary>
    private void ResetJoysticks() {
        DisposeOldLists();
        RefreshJoysticks();
    }

    private void DisposeOldLists() {
        for (int i = 0; i < _count; i++) {
            if (_joysticks[i] == null) continue;
            _joysticks[i].Dispose();
        }
        // Clearing the array and count keeps the loops from touching the disposed joysticks again.
        _joysticks = null;
        _count = 0;
    }

    #region Dispose

    ~HidJoystickManager() {
        // Passes false, so the finalizer leaves the held joysticks alone and only sets the
        // disposed flag.
        Dispose_Internal(false);
    }

    public void Dispose() {
        Dispose_Internal(true);
        // Dispose has already done the cleanup, so the finalizer is not needed.
        GC.SuppressFinalize(this);
    }

    private void Dispose_Internal(bool disposing) {
        // Later calls return at once, so the joysticks are disposed at most once.
        if (alreadyDisposed) return;
        if (disposing)
        {
            DisposeOldLists();
        }
        alreadyDisposed = true;
    }

    #endregion

}
