/*
 * Bridges native joystick devices from an input source into Rewired as bridged controllers. The
 * manager enumerates devices from the source and wraps each in a JoystickEntry that reads the
 * hardware and a hardware map. It keeps ids stable across re-enumeration by matching new entries
 * against the previous list and against a ControllerRegistry that outlives each refresh. Device
 * change notifications only set a refresh flag; the next Update re-enumerates if the set of
 * instance guids changed, then polls every entry. Polled values stay in each entry until
 * UpdateControllerData copies them into the updater whose id matches, so Initialize must run
 * before Update when joysticks are handled.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using Rewired;
using Rewired.Interfaces;
using Rewired.Utils;
using Rewired.Data.Mapping;
using Platform_Linux_Base = Rewired.Data.Mapping.HardwareJoystickMap.Platform_Linux_Base;

/// <summary>
/// The lifecycle is constructor, Initialize, repeated Update, then OnDestroy; after each
/// enumeration the entry list is sorted by inputManagerId.
/// </summary>
internal class JoystickInputManager : PlatformInputManager {

    // joystick things
    private List<JoystickEntry> _hardwareEnumeratedJoysticks;

    /// <summary>
    /// Number of non-null entries added by the last enumeration; it equals the list's Count and
    /// bounds the loops in Update and UpdateControllerData.
    /// </summary>
    private int _deviceCount;
    /// <summary>
    /// Always this instance, exposed through primaryInputManager.
    /// </summary>
    private PlatformInputManager _primaryInputManager;

    /// <summary>
    /// Created in the constructor and disposed in OnDestroy; every call made on it in Update is
    /// null-guarded.
    /// </summary>
    private IInputSource _inputSource;

    /// <summary>
    /// Created once in Initialize and never replaced, so its records of earlier devices survive
    /// every refresh and let a reconnected device reclaim its earlier ids.
    /// </summary>
    private ControllerRegistry _joystickHelper;

    /// <summary>
    /// Set by device change notifications and cleared on the next Update, so several notifications
    /// within one frame cause a single check.
    /// </summary>
    private bool _joystickRefreshRequested;

    /// <summary>
    /// Cached once so GetInputDataUpdateDelegate returns the same delegate instance on every call.
    /// </summary>
    private Action<int, ControllerDataUpdater> _inputDataUpdateDelegate;

    private readonly bool _handleJoysticks; // tell the system whether to handle joysticks or not
    /// <summary>
    /// Passed to the input source at construction; the mouse and keyboard getters below return null
    /// regardless of these flags.
    /// </summary>
    private readonly bool _handleUnifiedMouse;
    private readonly bool _handleUnifiedKeyboard;

    /// <summary>
    /// Looks up a hardware map from a device's hardware info; handed to each new JoystickEntry.
    /// </summary>
    private readonly Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> _getHardwareJoystickMap_InputManager;
    /// <summary>
    /// Supplies a fresh Rewired id for devices that match neither the previous list nor the
    /// registry.
    /// </summary>
    private readonly Func<int> _getNewJoystickId;

    /// <summary>
    /// Stores the callbacks and flags, creates the input source and subscribes to its device change
    /// event; no devices are enumerated until Initialize.
    /// </summary>
    public JoystickInputManager(Rewired.Data.ConfigVars configVars, Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager, Func<int> getNewJoystickId, bool handleJoysticks, bool handleUnifiedMouse, bool handleUnifiedKeyboard, bool useCustomDrivers) {
        try {
            _getHardwareJoystickMap_InputManager = getHardwareJoystickMap_InputManager;
            _getNewJoystickId = getNewJoystickId;
            _handleJoysticks = handleJoysticks;
            _handleUnifiedMouse = handleUnifiedMouse;
            _handleUnifiedKeyboard = handleUnifiedKeyboard;
            _primaryInputManager = this;
            _inputSource = new RewiredInputSource(configVars.updateLoop, handleJoysticks, handleUnifiedMouse, handleUnifiedKeyboard, useCustomDrivers);
            _inputDataUpdateDelegate = UpdateControllerData;
#pragma warning disable 0612
            // Device changes reported by the source go to OnDevicesChanged, which only requests a
            // refresh for the next Update.
            _inputSource.DeviceChangedEvent += new Action(OnDevicesChanged);
#pragma warning restore 0612
        } catch(Exception ex) {
            // Releases whatever was built before the failure, such as the input source, then
            // rethrows; OnDestroy tolerates the still-null joystick list.
            OnDestroy();
            throw ex;
        }
    }

    #region Properties

    [CustomObfuscation(rename = false)]
    public override int deviceCount { get { return _deviceCount; } }

    [CustomObfuscation(rename = false)]
    public override PlatformInputManager primaryInputManager { get { return _primaryInputManager; } }

    [CustomObfuscation(rename = false)]
    public override IInputSource inputSource { get { return _inputSource; } }

    [CustomObfuscation(rename = false)]
    public override InputSource inputSourceType { get { return InputSource.Native; } }

    #endregion


    #region Public Functions

    [CustomObfuscation(rename = false)]
    public override void Initialize() {
        // Without joystick handling the registry and the entry list stay null, and every joystick
        // path below is skipped.
        if(_handleJoysticks) {
            _joystickHelper = new ControllerRegistry();
            // On this first enumeration there is no previous list, so every device found is
            // reported as connected.
            UpdateEnumeratedJoysticks();
        }
    }

    [CustomObfuscation(rename = false)]
    public override void Update(UpdateLoopType updateLoop) {
        if(_inputSource != null) _inputSource.Update();
        if(_handleJoysticks) {
            // The refresh runs before polling, so a newly built list is polled in the same frame
            // it appears.
            if(_joystickRefreshRequested) {
                OnJoysticksRefreshedInternal();
            }
            // UpdateDevices comes before polling and UpdateFinished after it, bracketing the
            // device reads made by each entry's Update.
            if(_inputSource != null) _inputSource.UpdateDevices(updateLoop);
            Internal_UpdateJoysticks();
            if(_inputSource != null) _inputSource.UpdateFinished();
        }
    }

    [CustomObfuscation(rename = false)]
    public override void OnDestroy() {
        // Unacquires each enumerated device before the source is disposed.
        if(_hardwareEnumeratedJoysticks != null) {
            int count = _hardwareEnumeratedJoysticks.Count;
            for(int i = 0; i < count; i++) {
                if(_hardwareEnumeratedJoysticks[i] == null) continue;
                JoystickDevice joystick = _hardwareEnumeratedJoysticks[i].Joystick;
                if(joystick == null) continue;
                ((InputDevice)joystick).Unacquire();
            }
        }
        if(_inputSource != null) {
            ((IDisposable)_inputSource).Dispose();
        }
    }

    [CustomObfuscation(rename = false)]
    public override Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate() {
        return _inputDataUpdateDelegate;
    }

    [CustomObfuscation(rename = false)]
    public override void UpdateControllerData(int inputManagerId, ControllerDataUpdater data) {
        // Values are copied only into the entry whose inputManagerId matches. Ids are unique after
        // AssignControllerIds, so at most one entry fills the updater, and a mismatch in axis or
        // button count makes FillData throw.
        if(!_handleJoysticks) {
            return;
        }

        // Simply fill the data updater with the data stored in the Joystick objects
        for(int i = 0; i < _deviceCount; i++) {
            if(_hardwareEnumeratedJoysticks[i].inputManagerId != inputManagerId) continue; // Updater is not for this device
            _hardwareEnumeratedJoysticks[i].FillData(data);
        }
    }

    [CustomObfuscation(rename = false)]
    public override void SystemDeviceConnected() {
        if(_handleJoysticks) {
            // Only flags the refresh; enumeration happens on the next Update.
            _joystickRefreshRequested = true; // request joystick list refresh
        }
        if(_SystemDeviceConnectedEvent != null) _SystemDeviceConnectedEvent();
    }

    [CustomObfuscation(rename = false)]
    public override void SystemDeviceDisconnected() {
        if(_handleJoysticks) {
            _joystickRefreshRequested = true; // request joystick list refresh
        }
        if(_SystemDeviceDisconnectedEvent != null) _SystemDeviceDisconnectedEvent();
    }

    #region Joysticks

    [CustomObfuscation(rename = false)]
    public override void SetUnityJoystickId(int joystickId, int unityJoystickId) {
    }

    #endregion

    #region Mouse

    [CustomObfuscation(rename = false)]
    public override IUnifiedMouseSource GetUnifiedMouseSource() {
        return null;
    }

    #endregion

    #region Keyboards

    [CustomObfuscation(rename = false)]
    public override IUnifiedKeyboardSource GetUnifiedKeyboardSource() {
        return null;
    }

    #endregion

    #endregion

    #region Private Functions

    /// <summary>
    /// Re-enumerates unconditionally, unlike OnJoysticksRefreshedInternal, which first checks
    /// whether the set of devices changed.
    /// </summary>
    private void UpdateEnumeratedJoysticks() {
        // Joysticks list needs to be repopulated
        var enumeratedJoysticks = GetJoysticks();
        UpdateEnumeratedJoysticks(enumeratedJoysticks);
    }

    /// <summary>
    /// Builds a fresh entry list and assigns ids, then raises events in order: controller info for
    /// each entry, a disconnection for each old entry whose InstanceGuid is gone, and a connection
    /// for each new entry whose InstanceGuid was absent.
    /// </summary>
    private void UpdateEnumeratedJoysticks(IList<JoystickDevice> enumeratedJoysticks) {
        // Counts only non-null devices and becomes _deviceCount.
        int index = 0;
        List<JoystickEntry> oldList = _hardwareEnumeratedJoysticks;
        int oldCount = _deviceCount;

        _hardwareEnumeratedJoysticks = new List<JoystickEntry>();
        int numJoysticks = enumeratedJoysticks.Count;

        // Add enumerated joysticks
        for(int i = 0; i < numJoysticks; i++) {
            // Null slots from the source are skipped, so the new list holds no nulls.
            if(enumeratedJoysticks[i] == null) continue;
            var device = enumeratedJoysticks[i];
            var inputDevice = (InputDevice)device;
            var joystick = new JoystickEntry(_getHardwareJoystickMap_InputManager);
            joystick.Joystick = device;
            joystick.InstanceGuid = inputDevice.deviceGuid;
            joystick.InstanceName = inputDevice.deviceName;
            joystick.ProductName = inputDevice.deviceName;
            joystick.SystemDeviceName = inputDevice.systemDeviceName;
            joystick.PidVid = inputDevice.pidVid;
            joystick.ProductId = inputDevice.productId;
            joystick.ProductVersion = inputDevice.productVersion;
            joystick.JoystickKind = inputDevice.kind;
            joystick.SortOrder = device.sortOrder;
            joystick.HardwareAxisCount = device.axisCount;
            joystick.HardwareButtonCount = device.buttonCount;
            joystick.HardwareHatCount = device.hatCount;
            joystick.IsBluetoothDevice = inputDevice.isBluetoothDevice;
            joystick.SupportsVibration = inputDevice.supportsVibration;
            joystick.LocalVibrationMotorCount = inputDevice.vibrationMotorCount;
            joystick.extension = inputDevice.extension;
            // The device is acquired before ResetFromHardware, whose closing Update already polls
            // it.
            inputDevice.Acquire();
            joystick.ResetFromHardware();
            _hardwareEnumeratedJoysticks.Add(joystick);
            index++;
        }

        _deviceCount = index;

        // Ids are assigned before the info events, so each event carries the entry's final
        // inputManagerId and rewiredId.
        AssignControllerIds(oldCount, index, oldList, _hardwareEnumeratedJoysticks);

        for(int i = 0; i < index; i++) {
            if(_UpdateControllerInfoEvent != null) _UpdateControllerInfoEvent(new UpdateControllerInfoEventArgs(_hardwareEnumeratedJoysticks[i]));
        }

        // Disconnects are raised before connects. On the first enumeration oldList is null, so the
        // first pass returns at once and the second announces every device.
        SendConnectedDisconnectedCallbacks(oldList, _hardwareEnumeratedJoysticks, false);
        SendConnectedDisconnectedCallbacks(_hardwareEnumeratedJoysticks, oldList, true);
    }

    private void Internal_UpdateJoysticks() {
        // Update the joystick data
        for(int i = 0; i < _deviceCount; i++) {
            var j = _hardwareEnumeratedJoysticks[i];
            if(j == null) continue;
            j.Update();
        }
    }

    private bool DeviceIsAttached(InputDevice device) {
        try {
            return device.IsAttached();
        } catch {
            return false;
        }
    }

    private IList<JoystickDevice> GetJoysticks() {
        return _inputSource.GetJoysticks<JoystickDevice>();
    }

    /// <summary>
    /// Assigns ids in tiers, and each tier touches only entries still at -1: the previous list by
    /// instance guid, the previous list by persistent guid, the registry by instance guid, the
    /// registry by persistent guid, and last a fresh id.
    /// </summary>
    private void AssignControllerIds(int oldCount, int newCount, List<JoystickEntry> oldJoysticks, List<JoystickEntry> newJoysticks) {
        if(newCount > 0) {
            // Sorting by SortOrder first makes every tier, and the handing out of fresh ids,
            // proceed in that order.
            newJoysticks.Sort(JoystickEntry.CompareBySortOrder);
        }

        // try to give joysticks back the ids they had before the refresh
        if(oldCount > 0 && newCount > 0) {
            MatchToPreviousJoysticks(newCount, newJoysticks, oldCount, oldJoysticks, ControllerRegistry.GuidMatchMode.InstanceGuid);
            MatchToPreviousJoysticks(newCount, newJoysticks, oldCount, oldJoysticks, ControllerRegistry.GuidMatchMode.PersistentGuid);
        }

        // try to give joysticks the ids remembered for them
        MatchToRegistry(newCount, newJoysticks, ControllerRegistry.GuidMatchMode.InstanceGuid);
        // The stricter instance-guid pass runs first so an exact device reclaims its record before
        // a same-model device can take it.
        MatchToRegistry(newCount, newJoysticks, ControllerRegistry.GuidMatchMode.PersistentGuid);

        // assign new ids to remaining devices
        for(int i = 0; i < newCount; i++) {
            var j = newJoysticks[i];
            if(j == null) continue;
            if(j.inputManagerId >= 0) continue;
            // Example: if the list already holds ids 0 and 2, this entry gets 1.
            j.inputManagerId = GetLowestUnusedInputManagerId(newJoysticks);
            j.rewiredId = _getNewJoystickId();
            // Registering records the new ids so a later refresh can restore them through
            // MatchToRegistry.
            _joystickHelper.Register(j);
        }

        // The final order by inputManagerId is the order UpdateControllerData and Update walk.
        newJoysticks.Sort(JoystickEntry.CompareByInputManagerId);
    }

    private void ClearDuplicateInputManagerId(List<JoystickEntry> joysticks, int skipIndex, int inputManagerId) {
        int count = joysticks.Count;
        for(int i = 0; i < count; i++) {
            if(i == skipIndex) continue;
            if(joysticks[i] == null) continue;
            if(joysticks[i].inputManagerId != inputManagerId) continue;
            joysticks[i].inputManagerId = -1;
        }
    }

    /// <summary>
    /// True when no entry holds the id; null entries are ignored.
    /// </summary>
    private bool IsInputManagerIdUnused(List<JoystickEntry> joysticks, int inputManagerId) {
        int count = joysticks.Count;
        for(int i = 0; i < count; i++) {
            if(joysticks[i] == null) continue;
            if(joysticks[i].inputManagerId != inputManagerId) continue;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Scans upward from 0 until no entry holds the id, rescanning the whole list for each
    /// candidate. Ids {0,1,2} give 3; an empty list gives 0.
    /// </summary>
    private int GetLowestUnusedInputManagerId(List<JoystickEntry> joysticks) {
        int id = 0;
        while(true) {
            bool found = false;
            int count = joysticks.Count;
            for(int i = 0; i < count; i++) {
                if(joysticks[i] == null) continue;
                if(joysticks[i].inputManagerId != id) continue;
                found = true;
                break;
            }
            if(!found) break;
            id++;
        }
        return id;
    }

    /// <summary>
    /// Keeps two entries from sharing one Rewired id when ids are restored from old entries or
    /// registry records.
    /// </summary>
    private bool RewiredIdInUse(List<JoystickEntry> joysticks, int rewiredId) {
        if(joysticks == null) return false;
        for(int i = 0; i < joysticks.Count; i++) {
            if(joysticks[i].rewiredId == rewiredId) return true;
        }
        return false;
    }

    /// <summary>
    /// requiredMatchLevel follows GetMatchLevel: 2 needs the same rewired id or the same instance
    /// guid with equal counts, while 1 also accepts a persistent guid match. An old entry is
    /// skipped if any new entry already holds its rewiredId. CopyFrom takes over its ids, the
    /// overlapping part of its polled values and its connected flag, and Register records the
    /// result.
    /// </summary>
    private void MatchToPreviousJoysticks(int newCount, List<JoystickEntry> newJoysticks, int oldCount, List<JoystickEntry> oldJoysticks, ControllerRegistry.GuidMatchMode mode) {
        int requiredMatchLevel = mode == ControllerRegistry.GuidMatchMode.InstanceGuid ? 2 : 1;
        for(int i = 0; i < newCount; i++) {
            var j = newJoysticks[i];
            if(j == null) continue;
            if(j.inputManagerId >= 0) continue;
            for(int k = 0; k < oldCount; k++) {
                var oldJ = oldJoysticks[k];
                if(oldJ == null) continue;
                if(RewiredIdInUse(newJoysticks, oldJ.rewiredId) || j.GetMatchLevel(oldJ) < requiredMatchLevel) continue;
                j.CopyFrom(oldJ);
                _joystickHelper.Register(j);
            }
        }
    }

    /// <summary>
    /// For each unassigned entry, takes the first registry record that matches in the given mode,
    /// has a non-negative InputManagerId, and whose RewiredId no entry in the list already holds.
    /// </summary>
    private void MatchToRegistry(int count, List<JoystickEntry> joysticks, ControllerRegistry.GuidMatchMode mode) {
        for(int i = 0; i < count; i++) {
            var j = joysticks[i];
            if(j == null) continue;
            if(j.inputManagerId >= 0) continue;

            ControllerRegistry.ControllerRecord match = null;
            // FindMatches yields lazily over the records, so Register, which can add and remove
            // records, runs only after this loop has ended.
            foreach(var record in _joystickHelper.FindMatches(j, mode)) {
                if(RewiredIdInUse(joysticks, record.RewiredId)) continue;
                if(record.InputManagerId < 0) continue;
                match = record;
                break;
            }
            if(match == null) continue;

            int inputManagerId = match.InputManagerId;
            // If another entry already holds the remembered id, both the entry and the record get
            // the lowest free id. Example: the record says 0, but 0 is taken and 1 is free, so
            // both end up with 1.
            if(!IsInputManagerIdUnused(joysticks, inputManagerId)) { // id collision
                inputManagerId = GetLowestUnusedInputManagerId(joysticks);
                match.InputManagerId = inputManagerId;
            }
            j.inputManagerId = inputManagerId;
            j.rewiredId = match.RewiredId;
            _joystickHelper.Register(j);
        }
    }

    /// <summary>
    /// Rebuilds only when the set of instance guids differs, so a notification that changed nothing
    /// keeps the existing entries, their ids and their polled state.
    /// </summary>
    private void OnJoysticksRefreshedInternal() {
        var enumeratedJoysticks = GetJoysticks();

        if(DeviceListChanged(enumeratedJoysticks)) {
            UpdateEnumeratedJoysticks(enumeratedJoysticks);
        }

        // Cleared even when nothing changed, so each request leads to one check.
        _joystickRefreshRequested = false;
    }

    /// <summary>
    /// Compares the fresh device list with the current entries by instance guid in both directions,
    /// so any new guid or any missing guid counts as a change. Only membership is compared, so a
    /// different device order alone does not trigger a rebuild.
    /// </summary>
    private bool DeviceListChanged(IList<JoystickDevice> joysticks) {
        // Check for newly connected joysticks
        int numNew = joysticks.Count;
        for(int i = 0; i < numNew; i++) {
            if(joysticks[i] == null) continue;
            if(!ListContainsGuid(((InputDevice)joysticks[i]).deviceGuid)) return true;
        }

        // Check for disconnected joysticks
        int count = _hardwareEnumeratedJoysticks.Count;
        for(int i = 0; i < count; i++) {
            if(_hardwareEnumeratedJoysticks[i] == null) continue;
            if(!DeviceListContainsGuid(joysticks, _hardwareEnumeratedJoysticks[i].InstanceGuid)) return true;
        }
        return false;
    }

    private bool ListContainsGuid(Guid guid) {
        int count = _hardwareEnumeratedJoysticks.Count;
        for(int i = 0; i < count; i++) {
            if(_hardwareEnumeratedJoysticks[i] == null) continue;
            if(_hardwareEnumeratedJoysticks[i].InstanceGuid == guid) return true;
        }
        return false;
    }

    private bool DeviceListContainsGuid(IList<JoystickDevice> joysticks, Guid guid) {
        int count = joysticks.Count;
        for(int i = 0; i < count; i++) {
            if(joysticks[i] != null && ((InputDevice)joysticks[i]).deviceGuid == guid) return true;
        }
        return false;
    }

    /// <summary>
    /// Raises an event for each entry in listA whose InstanceGuid appears in no entry of listB;
    /// connection selects a connect or a disconnect event. A null listB finds nothing, so every
    /// entry in listA is reported.
    /// </summary>
    private void SendConnectedDisconnectedCallbacks(List<JoystickEntry> listA, List<JoystickEntry> listB, bool connection) {
        if(listA == null) return;
        int count = listA.Count;
        int count2 = listB != null ? listB.Count : 0;
        for(int i = 0; i < count; i++) {
            var a = listA[i];
            if(a == null) continue;
            bool found = false;
            if(listB != null) {
                for(int j = 0; j < count2; j++) {
                    var b = listB[j];
                    if(b == null || a.InstanceGuid != b.InstanceGuid) continue;
                    found = true;
                    break;
                }
            }
            if(!found) SendControllerConnectedDisconnectedEvent(listA[i], connection);
        }
    }

    private void SendControllerConnectedDisconnectedEvent(JoystickEntry joystick, bool connection) {
        if(connection) {
            // A connect event carries a full bridged controller built from the entry, while a
            // disconnect carries only its Rewired id.
            if(_DeviceConnectedEvent != null) _DeviceConnectedEvent(joystick.ToBridgedController());
        } else {
            if(_DeviceDisconnectedEvent != null) _DeviceDisconnectedEvent(joystick.ToControllerDisconnectedEventArgs());
        }
    }

    /// <summary>
    /// Sets the refresh flag and forwards every change as SystemDeviceConnected, which raises the
    /// system connected event.
    /// </summary>
    private void OnDevicesChanged() {
        if(_handleJoysticks) {
            _joystickRefreshRequested = true;
        }

        SystemDeviceConnected();
    }

    #endregion

    /// <summary>
    /// Wraps one enumerated device. The manager fills the public hardware fields, then
    /// ResetFromHardware derives the persistent guid, loads the hardware map and sizes the value
    /// arrays. Update polls the device through the map's Linux element lists into _axisValues and
    /// _buttonValues, and FillData later copies them out.
    /// </summary>
    private class JoystickEntry : IInputManagerJoystick, IInputManagerJoystickPublic {

        private int _rewiredId; // dynamically assigned id into the Rewired Input Manager (not saved)
        private int _inputManagerId; // dynamically assigned id into the Input Manager (not saved)

        public Guid ControllerTypeGuid;
        public string ControllerName;
        public JoystickDevice Joystick;
        public ControllerKind JoystickKind;
        public string InstanceName;
        public string ProductName;
        public string SystemDeviceName;
        public int ProductId;
        public int ProductVersion;
        public Guid InstanceGuid;
        public PidVid PidVid;
        /// <summary>
        /// Derived in ResetFromHardware from SystemDeviceName and the product guid, so it depends
        /// only on those two values, unlike InstanceGuid, which comes from the device.
        /// </summary>
        public Guid PersistentGuid;
        public int SortOrder;
        /// <summary>
        /// Element counts exposed to Rewired. ResetFromHardware sets them from the hardware, then
        /// UpdateHardwareMap replaces them with the map's counts.
        /// </summary>
        public int AxisCount;
        public int ButtonCount;
        public int HardwareAxisCount;
        public int HardwareButtonCount;
        public int HardwareHatCount;
        public bool IsBluetoothDevice;
        public bool SupportsVibration;
        public int LocalVibrationMotorCount;

        /// <summary>
        /// Sized from AxisCount and ButtonCount in ResetFromHardware and written by the polling
        /// methods.
        /// </summary>
        private float[] _axisValues;
        private bool[] _buttonValues;
        private HardwareJoystickMap_InputManager _map;
        private Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> _getHardwareJoystickMap_InputManager;
        private bool _isUnknownController;
        /// <summary>
        /// Latches to true the first time the device reports attached; nothing here sets it back to
        /// false.
        /// </summary>
        private bool _isConnected;
        private Controller.Extension _extension;

        [CustomObfuscation(rename = false)]
        public int rewiredId { get { return _rewiredId; } set { _rewiredId = value; } }
        [CustomObfuscation(rename = false)]
        public int inputManagerId { get { return _inputManagerId; } set { _inputManagerId = value; } }

        [CustomObfuscation(rename = false)]
        public string name { get { return (ControllerName != "Unknown Controller") ? ControllerName : ProductName; } }
        [CustomObfuscation(rename = false)]
        public Nullable<long> systemId { get { return (_inputManagerId < 0) ? new Nullable<long>() : (long)_inputManagerId; } }
        [CustomObfuscation(rename = false)]
        public int unityId { get { return 0; } }
        [CustomObfuscation(rename = false)]
        public Guid instanceGuid { get { return InstanceGuid; } }
        [CustomObfuscation(rename = false)]
        public Guid persistentGuid { get { return instanceGuid; } }
        [CustomObfuscation(rename = false)]
        public Controller.Extension extension { get { return _extension; } set { _extension = value; } }

        [CustomObfuscation(rename = false)]
        public void SetVibration(float amount, int motorIndex) {
            ((InputDevice)Joystick).SetVibration(motorIndex, amount, false);
        }

        [CustomObfuscation(rename = false)]
        public void StopVibration() {
            ((InputDevice)Joystick).StopVibration();
        }

        /// <summary>
        /// Both ids start at -1, which the id assignment treats as unassigned.
        /// </summary>
        public JoystickEntry(Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager) {
            _getHardwareJoystickMap_InputManager = getHardwareJoystickMap_InputManager;
            _inputManagerId = -1;
            _rewiredId = -1;
        }

        /// <summary>
        /// Must run after the manager has filled the hardware fields, because the persistent guid,
        /// the map lookup and the counts all read them. It ends with an Update so the arrays hold
        /// current values before the first frame.
        /// </summary>
        public void ResetFromHardware() {
            PersistentGuid = MiscTools.CreateGuidHashSHA1(SystemDeviceName + PidVid.ToProductGuid());
            AxisCount = HardwareAxisCount;
            // Each hat counts as eight buttons here, so 12 buttons and 1 hat give 20.
            ButtonCount = HardwareButtonCount + HardwareHatCount * 8;
            UpdateHardwareMap();
            ControllerTypeGuid = _map.hardwareMapIdentifier.guid;
            ControllerName = _map.controllerName;
            // A map without a controller type guid marks the entry as unknown, which enables the
            // virtual hats built for it.
            _isUnknownController = ControllerTypeGuid == Guid.Empty; // Unknown controllers have no guid
            _axisValues = new float[AxisCount];
            _buttonValues = new bool[ButtonCount];
            Update();
        }

        /// <summary>
        /// Copies only the overlapping prefix of each value array. A 20-button entry copying from a
        /// 16-button one takes the first 16 values and leaves the rest as they were.
        /// </summary>
        public void CopyFrom(JoystickEntry source) {
            if(source == null) return;

            _inputManagerId = source._inputManagerId;
            _rewiredId = source._rewiredId;
            for(int i = 0; i < MathTools.Min(_buttonValues.Length, source._buttonValues.Length); i++) {
                _buttonValues[i] = source._buttonValues[i];
            }
            for(int i = 0; i < MathTools.Min(_axisValues.Length, source._axisValues.Length); i++) {
                _axisValues[i] = source._axisValues[i];
            }
            _isConnected = source._isConnected;
        }

        [CustomObfuscation(rename = false)]
        public void Update() {
            // Both reads depend on the _map set by ResetFromHardware.
            UpdatePolledAxisData();
            UpdatePolledButtonData();

            if(!_isConnected && Joystick.isAttached) {
                _isConnected = true; // only set to true if we saw the source as attached
            }
        }

        [CustomObfuscation(rename = false)]
        public void FillData(ControllerDataUpdater dataUpdater) {
            // Throws when the updater's counts differ from this entry's, because the loops below
            // index the updater's arrays with this entry's counts.
            if(AxisCount != dataUpdater.axisCount || ButtonCount != dataUpdater.buttonCount) {
                throw new Exception("This controller signature does not match the data object!");
            }

            int i;
            for(i = 0; i < AxisCount; i++) {
                dataUpdater.axisValues[i] = _axisValues[i];
            }
            for(i = 0; i < ButtonCount; i++) {
                dataUpdater.buttonValues[i] = _buttonValues[i];
            }
            // hasReceivedInput is only ever raised here, never lowered.
            if(_isConnected && !dataUpdater.hasReceivedInput) {
                dataUpdater.hasReceivedInput = true;
            }
        }

        // 2 = same device, 1 = same device type, 0 = no match
        public int GetMatchLevel(JoystickEntry other) {
            // Equal rewired ids decide before any count is checked. Otherwise all three hardware
            // counts must be equal, and then an instance guid match scores 2 and a persistent guid
            // match scores 1.
            if(other._rewiredId == _rewiredId) return 2;
            if(HardwareAxisCount != other.HardwareAxisCount) return 0;
            if(HardwareButtonCount != other.HardwareButtonCount) return 0;
            if(HardwareHatCount != other.HardwareHatCount) return 0;
            if(other.InstanceGuid == InstanceGuid) return 2;
            if(other.PersistentGuid == PersistentGuid) return 1;
            return 0;
        }

        private BridgedControllerHWInfo GetBaseControllerHWInfo() {
            BridgedControllerHWInfo info = new BridgedControllerHWInfo();
            FillBaseControllerHWInfo(info);
            return info;
        }

        [CustomObfuscation(rename = false)]
        public BridgedController ToBridgedController() {
            BridgedController controller = new BridgedController();

            FillBaseControllerHWInfo(controller);

            return controller;
        }

        [CustomObfuscation(rename = false)]
        public ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs() {
            return new ControllerDisconnectedEventArgs(_rewiredId);
        }

        /// <summary>
        /// Only Linux hardware maps are read; with a map for any other platform the axis values
        /// keep what they last held. Map axis i writes axis value i.
        /// </summary>
        private void UpdatePolledAxisData() {
            if(AxisCount <= 0) return;
            if(_map.map.platform != InputPlatform.Linux) return;

            var platformMap = (Platform_Linux_Base)(object)_map.map;
            var axes = platformMap.Axes_orig;
            if(axes == null) return;
            for(int i = 0; i < axes.Length; i++) {
                ConvertAxisEntry(axes[i], i);
            }
        }

        /// <summary>
        /// Button counterpart of UpdatePolledAxisData, with the same platform check.
        /// </summary>
        private void UpdatePolledButtonData() {
            if(ButtonCount <= 0) return;
            if(_map.map.platform != InputPlatform.Linux) return;

            var platformMap = (Platform_Linux_Base)(object)_map.map;
            var buttons = platformMap.Buttons_orig;
            if(buttons == null) return;
            for(int i = 0; i < buttons.Length; i++) {
                ConvertButtonEntry(buttons[i], i);
            }
        }

        private void ConvertAxisEntry(Platform_Linux_Base.Axis deviceElement, int axisIndex) {
            // Throws if the map lists more axes than AxisCount, which would overrun _axisValues.
            if(axisIndex >= AxisCount) { // Catch a coding error
                throw new Exception("Number of axes in hardware map does not match number of axes found in controller!");
            }
            _axisValues[axisIndex] = GetAxisValue(deviceElement);
        }

        private void ConvertButtonEntry(Platform_Linux_Base.Button deviceElement, int buttonIndex) {
            // Throws if the map lists more buttons than ButtonCount, which would overrun
            // _buttonValues.
            if(buttonIndex >= ButtonCount) { // Catch a coding error
                throw new Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
            }

            // Set the button's value
            _buttonValues[buttonIndex] = GetButtonValue(deviceElement);
        }

        /// <summary>
        /// Resolves one mapped axis from its source: a raw axis, a button giving 1 or -1 by pole,
        /// or a hat direction. An out-of-range source index gives 0.
        /// </summary>
        private float GetAxisValue(Platform_Linux_Base.Axis axis) {
            if(axis.sourceType == HardwareElementSourceTypeWithHat.Axis) {
                int axisIndex = axis.sourceAxis;
                if(axisIndex < 0 || axisIndex >= HardwareAxisCount) return 0.0f;
                // Axis indices at or above 56 give 0 even when HardwareAxisCount is larger.
                if(axisIndex >= 56) return 0.0f;
                return Joystick.GetAxisValue(axisIndex);

            } else if(axis.sourceType == HardwareElementSourceTypeWithHat.Button) { // Axis is a button
                int buttonIndex = axis.sourceButton;
                if(buttonIndex < 0 || buttonIndex >= HardwareButtonCount) return 0.0f;
                if(buttonIndex >= 256) return 0.0f;
                if(!Joystick.GetButtonValue(buttonIndex)) return 0.0f;
                // A pressed button gives 1 for a positive contribution and -1 for any other.
                if(axis.buttonAxisContribution == Pole.Positive) return 1.0f;
                return -1.0f;

            } else if(axis.sourceType == HardwareElementSourceTypeWithHat.Hat) {
                int hatIndex = axis.sourceHat;
                if(hatIndex < 0 || hatIndex >= HardwareHatCount) return 0.0f;
                // Hat indices at or above 4 give 0 even when HardwareHatCount is larger.
                if(hatIndex >= 4) return 0.0f;
                int hatValue = Joystick.GetHatValue(hatIndex);
                // A negative hat value means no direction is held.
                if(hatValue < 0) return 0.0f;
                float a;
                if(axis.sourceHatDirection == AxisDirection.Horizontal) {
                    a = GetValueForAngle(hatValue, AxisDirection.Horizontal);
                } else {
                    a = GetValueForAngle(hatValue, AxisDirection.Vertical);
                }
                // A Positive range drops negative results, Full keeps both signs, and any other
                // range drops positive results; the sign is then flipped if invert is set.
                // Example: a hat at 27000 read horizontally gives -1, which a range other than
                // Positive keeps and invert turns into 1.
                if(axis.sourceHatRange == AxisRange.Positive) {
                    if(a < 0.0f) return 0.0f;
                } else if(axis.sourceHatRange != AxisRange.Full) {
                    if(a > 0.0f) return 0.0f;
                }
                if(axis.invert) a *= -1.0f;
                return a;
            }
            return 0.0f;
        }

        /// <summary>
        /// Resolves one mapped button from a raw button, an axis past its dead zone on the chosen
        /// pole, or a hat direction.
        /// </summary>
        private bool GetButtonValue(Platform_Linux_Base.Button button) {
            if(button.sourceType == HardwareElementSourceTypeWithHat.Button) { // Button is a normal button

                // Ignore the button if disabled by ignoreButtonConditions in the hardware map
                if(button.ignoreIfButtonsActive) {
                    // If any listed button is pressed, this button reads as released.
                    for(int i = 0; i < button.ignoreIfButtonsActiveButtons.Length; i++) {
                        if(Joystick.GetButtonValue(button.ignoreIfButtonsActiveButtons[i])) return false;
                    }
                }

                // Check for button value conditions.
                if(button.requireMultipleButtons) {
                    // Every required button must be pressed; an empty list leaves allButtonsMet
                    // false and so returns false.
                    bool allButtonsMet = false;
                    for(int i = 0; i < button.requiredButtons.Length; i++) {
                        if(!Joystick.GetButtonValue(button.requiredButtons[i])) return false;
                        allButtonsMet = true;
                    }
                    if(allButtonsMet) return true; // all required buttons are pressed
                    return false;
                }

                // Button value is determined from the button index specified in the hardware map
                int buttonIndex = button.sourceButton;
                // When the map requires no button combination, the single source index is read
                // with the same range caps as the axis path.
                if(buttonIndex < 0 || buttonIndex >= HardwareButtonCount) return false;
                if(buttonIndex >= 256) return false;
                return Joystick.GetButtonValue(buttonIndex);

            } else if(button.sourceType == HardwareElementSourceTypeWithHat.Axis) { // Axis is being used as a button
                int sourceAxis = button.sourceAxis;
                if(sourceAxis < 0 || sourceAxis >= HardwareAxisCount) return false;
                if(sourceAxis >= 56) return false;
                float a = Joystick.GetAxisValue(sourceAxis);
                // A value at or inside the dead zone counts as released. Example: with a dead zone
                // of 0.5, a value of -0.7 reads as pressed for a negative pole and as released for
                // a positive pole.
                if(MathTools.Abs(a) <= button.axisDeadZone) return false;
                if(button.sourceAxisPole == Pole.Positive) {
                    if(a < 0.0f) return false;
                } else {
                    if(a > 0.0f) return false;
                }
                return true;

            } else if(button.sourceType == HardwareElementSourceTypeWithHat.Hat) { // Hat is being used as a button
                int hatIndex = button.sourceHat;
                if(hatIndex < 0 || hatIndex >= HardwareHatCount) return false;
                if(hatIndex >= 4) return false;
                // The directions map to 45-degree steps clockwise from up, 0 through 7, for
                // CheckHatValueForDirection.
                switch(button.sourceHatDirection) {
                    case HatDirection.Up:        return CheckHatValueForDirection(Joystick.GetHatValue(hatIndex), 0, button.sourceHatType);
                    case HatDirection.UpRight:   return CheckHatValueForDirection(Joystick.GetHatValue(hatIndex), 1, button.sourceHatType);
                    case HatDirection.Right:     return CheckHatValueForDirection(Joystick.GetHatValue(hatIndex), 2, button.sourceHatType);
                    case HatDirection.DownRight: return CheckHatValueForDirection(Joystick.GetHatValue(hatIndex), 3, button.sourceHatType);
                    case HatDirection.Down:      return CheckHatValueForDirection(Joystick.GetHatValue(hatIndex), 4, button.sourceHatType);
                    case HatDirection.DownLeft:  return CheckHatValueForDirection(Joystick.GetHatValue(hatIndex), 5, button.sourceHatType);
                    case HatDirection.Left:      return CheckHatValueForDirection(Joystick.GetHatValue(hatIndex), 6, button.sourceHatType);
                    case HatDirection.UpLeft:    return CheckHatValueForDirection(Joystick.GetHatValue(hatIndex), 7, button.sourceHatType);
                    default: return false;
                }
            }
            return false;
        }

        // direction is the number of 45 degree steps clockwise from up
        private bool CheckHatValueForDirection(int hatValue, int direction, HatType type) {
            // Eight-way accepts any angle strictly within 90 degrees of the direction's center, so
            // diagonals count for both neighbours, while four-way requires the exact center angle.
            // Example: eight-way up with the hat at 31500 wraps to -4500, which lies between -9000
            // and 9000, so it reads as pressed.
            if(hatValue < 0) return false; // Hat is in null state

            // For unknown controllers InputTools may adjust the hat type or reject the direction
            // outright.
            if(_map.isUnknownController) {
                if(!InputTools.HandleForced4WayHatsOnUnknownControllers(direction, ref type)) return false;
            }

            // Angles are in hundredths of a degree, so one step is 4500 and up-left is 31500.
            const int dirValueBase = 4500;
            int centerValue = dirValueBase * direction;
            int wrapThreshold;
            int offsetFromCenter;
            if(type == HatType.FourWay) {
                // Four-way accepts only the exact center; the range test below then passes
                // trivially.
                if(hatValue != centerValue) return false;
                wrapThreshold = 31500;
                offsetFromCenter = 4500;
            } else {
                wrapThreshold = 27000;
                offsetFromCenter = 9000;
            }

            // Convert angles near 360 to negative values for the up direction
            if(direction == 0 && hatValue > wrapThreshold) {
                hatValue -= 36000;
            }

            // The bounds are strict, so in eight-way mode a hat exactly 90 degrees off center,
            // such as 9000 for up, reads as released.
            if(hatValue < (centerValue + offsetFromCenter) && hatValue > (centerValue - offsetFromCenter)) return true;
            return false;
        }

        // Angle is in hundredths of degrees measured clockwise from up.
        // Vertical returns 1.0 for the upper half and -1.0 for the lower half, horizontal returns 1.0 for the right half and -1.0 for the left half.
        private float GetValueForAngle(int angle, AxisDirection direction) {
            // Exact boundary angles give 0: vertically 9000 and 27000, horizontally 0 and 18000.
            // Example: 13500 gives -1 vertically and 1 horizontally.
            if(angle < 0) return 0.0f; // null
            if(direction == AxisDirection.Vertical) {
                if(angle > 27000) return 1.0f;
                if(angle < 9000) return 1.0f;
                if(angle < 27000 && angle > 9000) return -1.0f;
                return 0.0f;
            }
            if(angle > 0 && angle < 18000) return 1.0f;
            if(angle > 18000) return -1.0f;
            return 0.0f;
        }

        /// <summary>
        /// Any kind other than the four listed becomes Other.
        /// </summary>
        private ControlDeviceType ConvertDeviceTypeToControlDeviceType(ControllerKind type) {
            if(type == ControllerKind.Unknown) return ControlDeviceType.Unknown;
            if(type == ControllerKind.Gamepad) return ControlDeviceType.Gamepad;
            if(type == ControllerKind.Wheel) return ControlDeviceType.Wheel;
            if(type == ControllerKind.Joystick) return ControlDeviceType.Joystick;
            return ControlDeviceType.Other;
        }

        /// <summary>
        /// The map is chosen from this entry's hardware info, so the hardware fields must already
        /// be set.
        /// </summary>
        private void UpdateHardwareMap() {
            _map = _getHardwareJoystickMap_InputManager(GetBaseControllerHWInfo());

            if(_map == null) {
                // With no map, the counts set by ResetFromHardware stay unchanged.
                Logger.LogError("Default hardware map not found!");
                return;
            }

            // Setup controller name
            if(_map.useSystemName && !string.IsNullOrEmpty(SystemDeviceName)) {
                // Get the name used by the system
                string name = Regex.Replace(SystemDeviceName, @"\s+", " "); // Replace double-spaces that are sometimes present
                // Example: "  Pad   Pro " becomes " Pad Pro " and then "Pad Pro"; a name that is
                // all whitespace leaves the map's name unchanged.
                name = name.Trim();
                if(!string.IsNullOrEmpty(name)) {
                    _map.controllerName = name;
                }
            }
            // The map's counts replace the hardware-derived ones, and the value arrays are sized
            // from these.
            AxisCount = _map.axisCount;
            ButtonCount = _map.buttonCount;
        }

        private string GetHardwareId() {
            // Concatenates the platform, input source, product name, product id and product guid
            // with no separators, then formats the result with InputTools.
            return InputTools.FormatHardwareIdentifierString(string.Format("{0}{1}{2}{3}{4}", ReInput.currentPlatform.ToString(), Joystick.inputSource, ProductName, ProductId, PidVid.ToProductGuid()));
        }

        /// <summary>
        /// The same SystemDeviceName fills both the bluetooth name and the system name fields.
        /// </summary>
        private void FillBaseControllerHWInfo(BridgedControllerHWInfo info) {
            info.inputManagerSource = InputSource.Native;
            info.inputSource = Joystick.inputSource;
            info.deviceType = ConvertDeviceTypeToControlDeviceType(JoystickKind);
            info.hardwareIdentifier = GetHardwareId();
            info.hardwareAxisCount = HardwareAxisCount;
            info.hardwareButtonCount = HardwareButtonCount;
            info.hardwareHatCount = HardwareHatCount;
            info.hw_productName = ProductName;
            info.hw_deviceGuid = InstanceGuid;
            info.hw_productId = ProductId;
            info.hw_pidVid = PidVid;
            info.hw_isBluetoothDevice = IsBluetoothDevice;
            info.hw_bluetoothDeviceName = SystemDeviceName;
            info.hw_systemDeviceName = SystemDeviceName;
            info.hw_supportsVibration = SupportsVibration;
            info.hw_localVibrationMotorCount = LocalVibrationMotorCount;
        }

        private void FillBaseControllerHWInfo(BridgedController info) {
            // The cast selects the other overload; without it this call would resolve to this
            // method again.
            FillBaseControllerHWInfo((BridgedControllerHWInfo)info);

            info.sourceJoystick = this;
            info.gameHardwareMap = _map.ToGameHardwareControllerMap();
            info.instanceName = InstanceName;
            info.productName = ProductName;
            info.axisCount = AxisCount;
            info.buttonCount = ButtonCount;
            // Virtual hats are built only for unknown controllers; known controllers get null.
            info.unknownControllerHats = InitializeVirtualHardwareHats();
            info.controllerTypeGuid = ControllerTypeGuid;
            info.controllerExtension = extension;
        }

        private void FakeFillData() {
            int i;
            for(i = 0; i < ButtonCount; i++) {
                _buttonValues[i] = false;
            }
            for(i = 0; i < AxisCount; i++) {
                _axisValues[i] = 0.0f;
            }
        }

        private UnknownControllerHat[] InitializeVirtualHardwareHats() {
            if(!_isUnknownController) return null;
            // For Unknown Controllers ONLY, virtual hat buttons 128-143 are mapped to two virtual hats of 8 buttons each

            var hats = new UnknownControllerHat[2];
            for(int i = 0; i < 2; i++) {
                // Hat 0 gets buttons 128 to 135 and hat 1 gets buttons 136 to 143, eight
                // consecutive buttons each.
                int offset = 128 + (i * 8);
                var buttons = new int[8] { offset, offset + 1, offset + 2, offset + 3, offset + 4, offset + 5, offset + 6, offset + 7 };
                var hatButtons = new UnknownControllerHat.HatButtons(buttons);
                hats[i] = new UnknownControllerHat(hatButtons);
            }
            return hats;
        }

        /// <summary>
        /// Ascending order, used after id assignment so the list order follows inputManagerId.
        /// </summary>
        public static int CompareByInputManagerId(JoystickEntry joystick1, JoystickEntry joystick2) {
            if(joystick1._inputManagerId < joystick2._inputManagerId) return -1;
            if(joystick1._inputManagerId > joystick2._inputManagerId) return 1;
            return 0;
        }

        /// <summary>
        /// Ascending order; List.Sort is unstable, so entries with equal SortOrder have no
        /// guaranteed relative order.
        /// </summary>
        public static int CompareBySortOrder(JoystickEntry joystick1, JoystickEntry joystick2) {
            if(joystick1.SortOrder < joystick2.SortOrder) return -1;
            if(joystick1.SortOrder > joystick2.SortOrder) return 1;
            return 0;
        }
    }

    /// <summary>
    /// Remembers ids and identifying data for every device registered since Initialize, including
    /// ones no longer connected. Records are updated in place or appended, and duplicates by
    /// rewired id or instance guid are pruned on each registration.
    /// </summary>
    private class ControllerRegistry {

        private List<ControllerRecord> _records;

        public ControllerRegistry() {
            _records = new List<ControllerRecord>();
        }

        /// <summary>
        /// Updates the first record that matches in instance-guid mode, which includes any record
        /// with the same rewired id, and otherwise appends a new one. Either way, every other
        /// record sharing the rewired id or the instance guid is then removed, so each of those
        /// values appears in at most one record.
        /// </summary>
        public void Register(JoystickEntry joystick) {
            if(joystick == null) return;

            int count = _records.Count;
            for(int i = 0; i < count; i++) {
                if(!_records[i].Matches(joystick, GuidMatchMode.InstanceGuid)) continue;
                _records[i].RewiredId = joystick.rewiredId;
                _records[i].InstanceGuid = joystick.InstanceGuid;
                _records[i].PersistentGuid = joystick.PersistentGuid;
                _records[i].InputManagerId = joystick.inputManagerId;
                _records[i].HardwareAxisCount = joystick.HardwareAxisCount;
                _records[i].HardwareButtonCount = joystick.HardwareButtonCount;
                _records[i].HardwareHatCount = joystick.HardwareHatCount;
                RemoveDuplicates(joystick.rewiredId, joystick.InstanceGuid, i);
                return;
            }

            var record = new ControllerRecord();
            record.RewiredId = joystick.rewiredId;
            record.InstanceGuid = joystick.InstanceGuid;
            record.PersistentGuid = joystick.PersistentGuid;
            record.InputManagerId = joystick.inputManagerId;
            record.HardwareAxisCount = joystick.HardwareAxisCount;
            record.HardwareButtonCount = joystick.HardwareButtonCount;
            record.HardwareHatCount = joystick.HardwareHatCount;
            _records.Add(record);
            RemoveDuplicates(joystick.rewiredId, joystick.InstanceGuid, _records.Count - 1);
        }

        public bool Contains(JoystickEntry joystick, GuidMatchMode mode) {
            int count = _records.Count;
            for(int i = 0; i < count; i++) {
                if(_records[i].Matches(joystick, mode)) return true;
            }
            return false;
        }

        /// <summary>
        /// A lazy iterator that reads _records by index with a count taken at its start, so the
        /// collection must not change while it is being enumerated.
        /// </summary>
        public IEnumerable<ControllerRecord> FindMatches(JoystickEntry joystick, GuidMatchMode mode) {
            int count = _records.Count;
            for(int i = 0; i < count; i++) {
                if(!_records[i].Matches(joystick, mode)) continue;
                yield return _records[i];
            }
        }

        private void RemoveDuplicates(int rewiredId, Guid instanceGuid, int keepIndex) {
            // Walks backwards so that each removal does not shift indices still to be visited.
            for(int i = _records.Count - 1; i >= 0; i--) {
                if(i == keepIndex) continue;
                if(_records[i].RewiredId == rewiredId || _records[i].InstanceGuid == instanceGuid) {
                    _records.RemoveAt(i);
                }
            }
        }

        public class ControllerRecord {
            public int RewiredId;
            public Guid InstanceGuid;
            public Guid PersistentGuid;
            public int InputManagerId;
            public int HardwareAxisCount;
            public int HardwareButtonCount;
            public int HardwareHatCount;

            public bool Matches(JoystickEntry joystick, GuidMatchMode mode) {
                // A shared rewired id matches regardless of mode or counts. Otherwise all three
                // hardware counts must agree before the chosen guid is compared, and any other
                // mode value throws.
                if(joystick.rewiredId == RewiredId) return true;
                if(HardwareAxisCount != joystick.HardwareAxisCount) return false;
                if(HardwareButtonCount != joystick.HardwareButtonCount) return false;
                if(HardwareHatCount != joystick.HardwareHatCount) return false;
                if(mode == GuidMatchMode.InstanceGuid) return InstanceGuid == joystick.InstanceGuid;
                if(mode == GuidMatchMode.PersistentGuid) return PersistentGuid == joystick.PersistentGuid;
                throw new ArgumentOutOfRangeException("mode");
            }
        }

        public enum GuidMatchMode : int {
            InstanceGuid = 0,
            PersistentGuid = 1,
        }
    }
}
