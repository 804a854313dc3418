/*
 * Bridges HID joysticks reported by HidDeviceMonitor into Rewired's input pipeline. Monitor
 * callbacks queue raw element changes as pooled events under a lock, and they flag connects and
 * detaches. Each Update first rebuilds the device list when a change was flagged. It then drains
 * the queue into per-device stick and button state, maps that state through each device's hardware
 * map into axis and button values, and clears per-frame button edges. JoystickDevice wraps one
 * HidJoystick and owns its raw and mapped state, while JoystickRecordStore remembers identities so
 * that reconnected devices get their input-manager and Rewired ids back. UpdateControllerData
 * later copies the mapped values out by input-manager id.
 */
using Rewired.Utils;
using System;
using System.Collections.Generic;
using Rewired;
using Rewired.Utils.Classes.Utility;
using Rewired.Interfaces;
using Rewired.Data.Mapping;
using Rewired.Data;
using Rewired.OSX;

/// <summary>
/// Initialize must run before Update, because the record store, the event queue and the device
/// monitor are created there rather than in the constructor.
/// </summary>
internal class JoystickInputManager : PlatformInputManager {
    public const bool EnableDiagnostics = false;
    /// <summary>
    /// Compile-time switch whose value is passed as the monitor's first constructor argument in
    /// Initialize.
    /// </summary>
    public const bool UseSnapshotCache = true;
    private Rewired.Data.ConfigVars _configVars;
    private HidDeviceMonitor _deviceMonitor;
    /// <summary>
    /// Set only in RefreshJoysticks, to the number of devices enumerated, and it bounds every loop
    /// over _joysticks; it stays 0 before the first refresh, so those loops do nothing.
    /// </summary>
    private int _joystickCount;
    private List<JoystickDevice> _joysticks;
    private JoystickRecordStore _recordStore;
    /// <summary>
    /// Raised by SystemDeviceConnected and SystemDeviceDisconnected and consumed at the start of
    /// the next Update.
    /// </summary>
    private bool _devicesChanged;
    private Action<int, ControllerDataUpdater> _inputDataUpdateDelegate;
    private Queue<PooledJoystickEvent> _eventQueue;
    /// <summary>
    /// Gates OnElementChanged: it is false from a connect or detach until the list has been
    /// refreshed, so events aimed at a stale device list are dropped.
    /// </summary>
    private bool _inputEnabled;
    private PlatformInputManager _primaryInputManager;
    /// <summary>
    /// Serialises the enqueue in OnElementChanged against the drain in ProcessEventQueue and the
    /// clear in ClearEventQueue, in case they run on different threads.
    /// </summary>
    private readonly object _queueLock;
    private Func<BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> _getHardwareJoystickMap;
    private Func<int> _getNewJoystickId;
    private SystemSleepHelper _sleepHelper;

    /// <summary>
    /// Only stores dependencies; the joystick list stays empty until the first refresh runs in
    /// Update.
    /// </summary>
    public JoystickInputManager(Rewired.Data.ConfigVars configVars, Func<BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager, Func<int> getNewJoystickId) { 
        _queueLock = new object();
        _configVars = configVars;
        _getHardwareJoystickMap = getHardwareJoystickMap_InputManager;
        _getNewJoystickId = getNewJoystickId;
        _primaryInputManager = this;
        // Cached once so that GetInputDataUpdateDelegate hands out the same delegate instance on
        // every call.
        _inputDataUpdateDelegate = UpdateControllerData;
        _joysticks = new List<JoystickDevice>();
        _sleepHelper = new SystemSleepHelper();
    }

    /// <summary>
    /// Reports the count from the last refresh, not the monitor's live count.
    /// </summary>
    [Rewired.CustomObfuscation(rename = false)] public override int deviceCount { get { return _joystickCount; } }
    [Rewired.CustomObfuscation(rename = false)] public override Rewired.PlatformInputManager primaryInputManager { get { return _primaryInputManager; } }
    /// <summary>
    /// This manager exposes no IInputSource object; only the numeric source type below identifies
    /// it.
    /// </summary>
    [Rewired.CustomObfuscation(rename = false)] public override Rewired.Interfaces.IInputSource inputSource { get { return null; } }
    [Rewired.CustomObfuscation(rename = false)] public override Rewired.InputSource inputSourceType { get { return (Rewired.InputSource)3; } }

    [Rewired.CustomObfuscation(rename = false)]
    public override void Initialize() {
        // The record store lives as long as the manager, so remembered identities survive every
        // refresh.
        _recordStore = new JoystickRecordStore();
        // The initial capacity equals the event pool's maximum size; the queue still grows if more
        // events arrive between two updates.
        _eventQueue = new Queue<PooledJoystickEvent>(24);
        // The monitor reports element changes, connects and detaches through these three
        // callbacks; the second argument comes from the platform config vars.
        _deviceMonitor = new HidDeviceMonitor(UseSnapshotCache, _configVars.GetPlatformVar_useEnhancedDeviceSupport(), new ElementChangedHandler(OnElementChanged), new ConnectCallback(OnDeviceConnected), new DeviceDetachedHandler(OnDeviceDetached));
        // Removed again in OnDestroy; the handler discards queued input when focus is lost.
        Rewired.ReInput.ApplicationFocusChangedEvent += OnApplicationFocusChanged;
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override void Update(Rewired.UpdateLoopType currentUpdateLoop) {
        // Device changes are applied first, so the event drain and the joystick updates below run
        // against the refreshed list.
        if (_devicesChanged) RefreshDevicesIfChanged();
        _deviceMonitor.UpdateIfNotAsynchronous();
        // Buttons must know the current update loop before this frame's queued events set their
        // timestamped state.
        for (int i = 0; i < _joystickCount; i++)
        {
            JoystickDevice k = _joysticks[i];
            if (k == null) continue;
            k.SetUpdateLoop(currentUpdateLoop);
        }
        // Raw events are applied first, then UpdateJoysticks maps the resulting raw state into
        // AxisValues and SimpleButtons; reversing the two would publish the previous frame's raw
        // values.
        ProcessEventQueue();
        UpdateJoysticks();
        // Edge flags are cleared only after the mapping above has read them.
        for (int i = 0; i < _joystickCount; i++)
        {
            JoystickDevice k = _joysticks[i];
            if (k == null) continue;
            k.FinishUpdate();
        }
        // The helper's HadInput method is the wake callback each JoystickDevice calls when its
        // input changes; the helper's own per-frame update runs last.
        _sleepHelper.Update();
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override void OnDestroy() {
        // The monitor is disposed first so no further callbacks arrive; both fields are nulled, so
        // a second call passes the null checks harmlessly.
        if (_deviceMonitor != null) _deviceMonitor.Dispose();
        _deviceMonitor = null;
        if (_sleepHelper != null) _sleepHelper.Dispose();
        _sleepHelper = null;
        Rewired.ReInput.ApplicationFocusChangedEvent -= OnApplicationFocusChanged;
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate() {
        return _inputDataUpdateDelegate;
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override void UpdateControllerData(int inputManagerId, ControllerDataUpdater data) {
        // Searches by inputManagerId rather than by index, because ids can have gaps: a stored
        // record may give one device id 2 while the list holds only one entry.
        for (int i = 0; i < _joystickCount; i++) {
            if (_joysticks[i].inputManagerId != inputManagerId) continue;
            _joysticks[i].FillData(data);
            return;
        }
        // Reached when no joystick carries the requested id, for example a stale id whose device
        // was removed in the last refresh.
        Rewired.Logger.LogError("Invalid joystick Id " + inputManagerId + "!");
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override void SystemDeviceConnected() {
        // Marks the list for refresh at the next Update and stops accepting element events until
        // that refresh completes.
        _devicesChanged = true;
        _inputEnabled = false;
        if (_SystemDeviceConnectedEvent != null) _SystemDeviceConnectedEvent();
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override void SystemDeviceDisconnected() {
        _devicesChanged = true;
        _inputEnabled = false;
        if (_SystemDeviceDisconnectedEvent != null) _SystemDeviceDisconnectedEvent();
    }

    /// <summary>
    /// Ignored here; JoystickDevice.unityId always reports 0.
    /// </summary>
    [Rewired.CustomObfuscation(rename = false)]
    public override void SetUnityJoystickId(int joystickId, int unityJoystickId) {
    }

    /// <summary>
    /// This manager supplies no unified mouse or keyboard source; both getters return null.
    /// </summary>
    [Rewired.CustomObfuscation(rename = false)]
    public override Rewired.Interfaces.IUnifiedMouseSource GetUnifiedMouseSource() {
        return null;
    }

    [Rewired.CustomObfuscation(rename = false)]
    public override Rewired.Interfaces.IUnifiedKeyboardSource GetUnifiedKeyboardSource() {
        return null;
    }

    // Private Functions

    private void RefreshJoysticks()
    {
        // Enumerates the monitor's devices and rebuilds unconditionally, unlike
        // RefreshDevicesIfChanged, which first checks HaveDevicesChanged.
        RefreshJoysticks(GetCurrentDevices());
    }

    /// <summary>
    /// Replaces the list with fresh JoystickDevice objects, carries ids over from matching previous
    /// devices or stored records, then raises disconnect events before connect events. Example:
    /// previous devices [A, B] and current devices [A, C]; A keeps its ids, B is reported removed,
    /// and C is reported connected with new ids.
    /// </summary>
    private void RefreshJoysticks(List<HidJoystick> devices)
    {
        // The old list is kept aside because AssignJoystickIds copies ids and state from it.
        List<JoystickDevice> previousJoysticks = _joysticks;
        int previousCount = _joystickCount;

        _joysticks = new List<JoystickDevice>();
        _joystickCount = devices.Count;

        List<JoystickDevice> disconnectedJoysticks = new List<JoystickDevice>();
        // Walks backwards so that RemoveAt does not shift entries still to be visited; devices
        // already unavailable are reported as removed but take no part in id matching.
        for (int i = previousCount - 1; i >= 0; i--)
        {
            if (previousJoysticks[i] == null) continue;
            if (previousJoysticks[i].IsConnected) continue;
            disconnectedJoysticks.Add(previousJoysticks[i]);
            previousJoysticks.RemoveAt(i);
        }
        // Recomputed because entries were removed; every loop below uses the shortened list.
        previousCount = previousJoysticks != null ? previousJoysticks.Count : 0;

        for (int i = 0; i < _joystickCount; i++) {
            // The hardware index is the device's position in the monitor's list, and it decides
            // which device claims a contested match first.
            var joystick = new JoystickDevice(devices[i], i, _getHardwareJoystickMap, _sleepHelper.HadInput);
            _joysticks.Add(joystick);
        }

        // Afterwards the new list is sorted by inputManagerId and every entry holds both ids.
        AssignJoystickIds(previousCount, _joystickCount, previousJoysticks, _joysticks);

        // Controller info is pushed for every joystick, including those carried over from the
        // previous list.
        for (int i = 0; i < _joystickCount; i++)
        {
            if (_UpdateControllerInfoEvent != null) _UpdateControllerInfoEvent(new Rewired.UpdateControllerInfoEventArgs(_joysticks[i]));
        }

        List<JoystickDevice> connectedJoysticks = new List<JoystickDevice>();
        List<JoystickDevice> removedJoysticks = new List<JoystickDevice>();
        removedJoysticks.AddRange(disconnectedJoysticks);

        // A new joystick counts as connected only when no previous device's raw joystick matches
        // it with exact set to true.
        for (int i = 0; i < _joystickCount; i++)
        {
            bool found = false;
            for (int j = 0; j < previousCount; j++)
            {
                if (!_joysticks[i].RawJoystick.Matches(previousJoysticks[j].RawJoystick, true)) continue;
                found = true;
                break;
            }
            if (found) continue;
            connectedJoysticks.Add(_joysticks[i]);
        }

        // Previous devices with no exact match among the new ones are appended after the ones
        // already found disconnected.
        for (int i = 0; i < previousCount; i++)
        {
            bool found = false;
            for (int j = 0; j < _joystickCount; j++)
            {
                if (!previousJoysticks[i].RawJoystick.Matches(_joysticks[j].RawJoystick, true)) continue;
                found = true;
                break;
            }
            if (found) continue;
            removedJoysticks.Add(previousJoysticks[i]);
        }

        // Disconnect args carry only the old rewiredId, so they can still be built from previous
        // objects that are no longer in _joysticks.
        for (int i = 0; i < removedJoysticks.Count; i++) RaiseConnectionEvent(removedJoysticks[i], false);
        for (int i = 0; i < connectedJoysticks.Count; i++) RaiseConnectionEvent(connectedJoysticks[i], true);

        // Queued input is accepted again now that the list matches the monitor.
        _inputEnabled = true;
    }

    /// <summary>
    /// Drains every queued event, applies each to the joystick whose RawJoystick is the same object
    /// as the event's source, and returns the event to the pool; events whose source matches no
    /// joystick are dropped.
    /// </summary>
    private void ProcessEventQueue() {
        lock (_queueLock) {
            while (_eventQueue.Count > 0) { // loop until queue is empty
                PooledJoystickEvent joystickEvent = _eventQueue.Dequeue();
                for (int i = 0; i < _joystickCount; i++) // find which joystick matches
                {
                    // The object casts force a reference comparison and bypass any equality
                    // operator on the source types.
                    if ((object)_joysticks[i].RawJoystick != (object)joystickEvent.RawJoystick) continue;
                    // EventType is cast straight to StickElement; EventIndex becomes the stick
                    // index and EventCode the element index within that stick.
                    _joysticks[i].SetStickValue((StickElement)joystickEvent.EventType, joystickEvent.EventIndex, joystickEvent.EventCode, joystickEvent.EventValue, joystickEvent.EventTime);
                    break;
                }
                // Returned to the pool whether or not a joystick matched.
                PooledJoystickEvent.Release(joystickEvent);
            }
        }
    }

    /// <summary>
    /// Maps each joystick's raw state into its output values for this frame.
    /// </summary>
    private void UpdateJoysticks() {
        for (int i = 0; i < _joystickCount; i++) {
            if (_joysticks[i] != null) _joysticks[i].Update();
        }
    }
    private List<HidJoystick> GetCurrentDevices() {
        // Refreshes the monitor's count, then copies its devices into a new list, so the caller
        // compares against a fixed snapshot.
        _deviceMonitor.RefreshDeviceCount();
        return new List<HidJoystick>(_deviceMonitor.GetDevices());
    }

    /// <summary>
    /// Fills in ids in priority order: previous devices matched exactly, then loosely, then stored
    /// records exactly, then loosely, and finally fresh ids. Because each pass only touches
    /// joysticks still at -1, an earlier pass always wins.
    /// </summary>
    private void AssignJoystickIds(int previousCount, int joystickCount, List<JoystickDevice> previousJoysticks, List<JoystickDevice> joysticks) {
        // Hardware order decides which joystick claims a contested match first in the passes
        // below.
        if (joystickCount > 0) joysticks.Sort(JoystickDevice.CompareByHardwareIndex);
        if (previousCount > 0 && joystickCount > 0)
        {
            MatchPreviousJoysticks(joystickCount, joysticks, previousCount, previousJoysticks, JoystickRecordStore.MatchMode.Exact);
            MatchPreviousJoysticks(joystickCount, joysticks, previousCount, previousJoysticks, JoystickRecordStore.MatchMode.Loose);
        }
        // Stored records are consulted even without a previous list, which lets a device dropped
        // in an earlier refresh get its ids back.
        MatchStoredRecords(joystickCount, joysticks, JoystickRecordStore.MatchMode.Exact);
        MatchStoredRecords(joystickCount, joysticks, JoystickRecordStore.MatchMode.Loose);
        for (int i = 0; i < joystickCount; i++)
        {
            JoystickDevice joystick = joysticks[i];
            // Any joystick still at -1 gets the lowest unused inputManagerId and a new Rewired id
            // from the provider, and a record is added for it.
            if (joystick == null || joystick.inputManagerId >= 0) continue;
            joystick.inputManagerId = GetNextFreeInputManagerId(joysticks);
            joystick.rewiredId = _getNewJoystickId();
            _recordStore.Add(joystick);
        }
        // Final order is by inputManagerId; List.Sort is unstable, so entries with equal keys have
        // no defined order.
        joysticks.Sort(JoystickDevice.CompareByInputManagerId);
    }

    /// <summary>
    /// Resets to -1 the inputManagerId of every other non-null joystick that holds the given id,
    /// leaving the entry at skipIndex untouched.
    /// </summary>
    private void ClearInputManagerId(List<JoystickDevice> joysticks, int skipIndex, int inputManagerId) {
        int count = joysticks.Count;
        for (int i = 0; i < count; i++) {
            if (i == skipIndex) continue;
            if (joysticks[i] == null) continue;
            if (joysticks[i].inputManagerId != inputManagerId) continue;
            joysticks[i].inputManagerId = -1;
        }
    }

    /// <summary>
    /// True when no non-null joystick in the list holds the id.
    /// </summary>
    private bool IsInputManagerIdAvailable(List<JoystickDevice> joysticks, int inputManagerId) {
        for (int i = 0; i < joysticks.Count; i++) {
            if (joysticks[i] == null) continue;
            if (joysticks[i].inputManagerId == inputManagerId) return false;
        }
        return true;
    }

    /// <summary>
    /// Returns the smallest non-negative id that no joystick holds; ids {0, 1, 3} give 2, and an
    /// empty list gives 0. Entries still at -1 never block an id.
    /// </summary>
    private int GetNextFreeInputManagerId(List<JoystickDevice> joysticks) {
        int id = 0;
        int count = joysticks.Count;
        while (true)
        {
            bool inUse = false;
            for (int i = 0; i < count; i++) {
                if (joysticks[i] == null) continue;
                if (joysticks[i].inputManagerId != id) continue;
                inUse = true;
            }
            if (!inUse) return id;
            id++;
        }
    }

    /// <summary>
    /// Checks rewiredId against every entry; a null list counts as not in use.
    /// </summary>
    private bool IsRewiredIdInUse(List<JoystickDevice> joysticks, int rewiredId) {
        if (joysticks == null) return false;
        for (int i = 0; i < joysticks.Count; i++) {
            if (joysticks[i].rewiredId != rewiredId) continue;
            return true;
        }
        return false;
    }

    /// <summary>
    /// For each joystick still at -1, takes ids and state from the first previous device whose
    /// rewiredId is unclaimed and whose match score reaches minScore. Exact needs 2 and Loose needs
    /// 1, but GetMatchScore returns only 0 or 2, so the two passes differ through the exact flag
    /// passed on to Matches.
    /// </summary>
    private void MatchPreviousJoysticks(int joystickCount, List<JoystickDevice> joysticks, int previousCount, List<JoystickDevice> previousJoysticks, JoystickRecordStore.MatchMode mode) {
        int minScore = (mode == JoystickRecordStore.MatchMode.Exact) ? 2 : 1;
        bool exact = mode == JoystickRecordStore.MatchMode.Exact;
        for (int i = 0; i < joystickCount; i++) {
            JoystickDevice joystick = joysticks[i];
            if (joystick == null || joystick.inputManagerId >= 0) continue;
            for (int j = 0; j < previousCount; j++) {
                JoystickDevice previous = previousJoysticks[j];
                // Once a previous device's ids are copied they appear in joysticks, which stops
                // the same previous device from being copied into a second new one.
                if (previous == null || IsRewiredIdInUse(joysticks, previous.rewiredId)) continue;
                if (joystick.GetMatchScore(previous, exact) < minScore) continue;
                // Copying sets inputManagerId, so later passes skip this joystick.
                joystick.CopyStateFrom(previous);
                // Keeps the stored record in step with the ids just copied.
                _recordStore.AddOrUpdate(joystick);
                break;
            }
        }
    }

    /// <summary>
    /// Same shape as MatchPreviousJoysticks, but draws ids from the record store for devices not
    /// found in the previous list.
    /// </summary>
    private void MatchStoredRecords(int joystickCount, List<JoystickDevice> joysticks, JoystickRecordStore.MatchMode mode) {
        JoystickDevice joystick;
        JoystickRecordStore.JoystickRecord record;
        int inputManagerId;
        for (int i = 0; i < joystickCount; i++) {
            joystick = joysticks[i];
            if (joystick == null || joystick.inputManagerId >= 0) continue;

            record = FindStoredRecord(joystick, joysticks, mode);
            if (record == null) continue;

            inputManagerId = record.InputManagerId;
            if (inputManagerId < 0) continue;
            // If another joystick already holds the stored id, the next free one is used and
            // written back into the record. Example: the record says 0, but 0 went to a
            // previous-list match, so this joystick gets 1 if 1 is free.
            if (!IsInputManagerIdAvailable(joysticks, inputManagerId)) {
                inputManagerId = GetNextFreeInputManagerId(joysticks);
                record.InputManagerId = inputManagerId;
            }

            joystick.inputManagerId = inputManagerId;
            joystick.rewiredId = record.RewiredId;
            // Updates or adds the record under this joystick's rewiredId and drops any other
            // record with that id.
            _recordStore.AddOrUpdate(joystick);
        }
    }

    /// <summary>
    /// Returns the first record in store order that matches under searchType, whose rewiredId no
    /// current joystick holds and whose InputManagerId is non-negative; returns null if none
    /// qualifies.
    /// </summary>
    private JoystickRecordStore.JoystickRecord FindStoredRecord(JoystickDevice joystick, List<JoystickDevice> allHardwareJoysticks, JoystickRecordStore.MatchMode searchType) {
        List<JoystickRecordStore.JoystickRecord> records = _recordStore.JoystickRecords;
        for (int i = 0; i < records.Count; i++) {
            if (!records[i].MatchesJoystick(joystick, searchType, false)) continue;
            if (IsRewiredIdInUse(allHardwareJoysticks, records[i].RewiredId)) continue;
            if (records[i].InputManagerId < 0) continue;
            return records[i];
        }
        return null;
    }

    /// <summary>
    /// Rebuilds only if the device set really differs, but always clears the flag and re-enables
    /// input.
    /// </summary>
    private void RefreshDevicesIfChanged() {
        List<HidJoystick> devices = GetCurrentDevices();
        if (HaveDevicesChanged(devices)) RefreshJoysticks(devices);
        _devicesChanged = false;
        _inputEnabled = true;
    }

    /// <summary>
    /// Returns true when any current joystick has become unavailable, when any device has no exact
    /// match among the joysticks, or when any joystick has no exact match among the devices; the
    /// same set in a different order returns false.
    /// </summary>
    private bool HaveDevicesChanged(List<HidJoystick> devices) {
        int deviceCount = devices.Count;
        bool found;
        for (int i = 0; i < _joystickCount; i++) {
            if (_joysticks[i] == null) continue;
            if (_joysticks[i].IsConnected) continue;
            return true;
        }
        for (int i = 0; i < deviceCount; i++) {
            found = false;
            for (int j = 0; j < _joystickCount; j++) {
                if (!devices[i].Matches(_joysticks[j].RawJoystick, true)) continue;
                found = true;
                break;
            }
            if (!found) return true;
        }
        for (int i = 0; i < _joystickCount; i++) {
            if (_joysticks[i] == null) continue;
            found = false;
            for (int j = 0; j < deviceCount; j++) {
                if (!_joysticks[i].RawJoystick.Matches(devices[j], true)) continue;
                found = true;
                break;
            }
            if (!found) return true;
        }
        return false;
    }

    /// <summary>
    /// Connect events carry a BridgedController built from the device; disconnect events carry only
    /// its rewiredId.
    /// </summary>
    private void RaiseConnectionEvent(JoystickDevice joystick, bool isConnected) {
        if (isConnected) {
            if (_DeviceConnectedEvent != null) _DeviceConnectedEvent(joystick.ToBridgedController());
        } else {
            if (_DeviceDisconnectedEvent != null) _DeviceDisconnectedEvent(joystick.ToControllerDisconnectedEventArgs());
        }
    }

    /// <summary>
    /// Runs as the monitor's element callback. Events are dropped during a refresh, for a null
    /// source, or when the app is not running in the background and joystick input is not currently
    /// allowed.
    /// </summary>
    private void OnElementChanged(JoystickSource source, int eventType, int eventIndex, int eventCode, int eventValue) {
        if (!_inputEnabled) return;
        if (source == null) return;
        if (!Rewired.ReInput.applicationRunInBackground && !Rewired.ReInput.IsInputAllowed(Rewired.ControllerType.Joystick)) return;

        // Enqueue the input update. Input will actually be processed in the next Update.
        lock (_queueLock) _eventQueue.Enqueue(PooledJoystickEvent.Create(source, eventType, eventIndex, eventCode, eventValue, Rewired.ReInput.realTime));
    }

    /// <summary>
    /// Queued events are discarded before the change is flagged, so nothing enqueued before the
    /// connect is applied to the rebuilt list.
    /// </summary>
    private void OnDeviceConnected() {
        ClearEventQueue();
        SystemDeviceConnected();
    }

    private void OnDeviceDetached() {
        ClearEventQueue();
        SystemDeviceDisconnected();
    }

    /// <summary>
    /// Returns each queued event to the pool while emptying the queue.
    /// </summary>
    private void ClearEventQueue() {
        lock (_queueLock) while (_eventQueue.Count > 0) PooledJoystickEvent.Release(_eventQueue.Dequeue()); // clear all pending input
    }

    /// <summary>
    /// Drops queued input only when focus is lost and the app neither runs in the background nor
    /// currently allows joystick input.
    /// </summary>
    private void OnApplicationFocusChanged(bool hasFocus) {
        // Remove pending input when we unfocus.
        if (hasFocus || Rewired.ReInput.applicationRunInBackground) return;
        if (Rewired.ReInput.IsInputAllowed(Rewired.ControllerType.Joystick)) return;
        // ClearEventQueue takes _queueLock itself; C# locks are re-entrant on the same thread, so
        // the nested lock does not block.
        lock (_queueLock) ClearEventQueue();
    }

    /// <summary>
    /// Wraps one HidJoystick. Raw values arrive through SetStickValue, or for custom-driver devices
    /// through ReadRawValues; Update maps them through the hardware map into AxisValues and
    /// SimpleButtons, which FillData copies out. The Hardware-prefixed counts are the device's own,
    /// while AxisCount and ButtonCount take the map's counts.
    /// </summary>
    private class JoystickDevice : IDisposable, IInputManagerJoystick, IInputManagerJoystickPublic {
        /// <summary>
        /// Minimum axis movement that counts as a change for waking; for example, 0.30 to 0.305
        /// does not count, while 0.30 to 0.32 does.
        /// </summary>
        private const float ChangeThreshold = 0.01f;
        private const int MaxMatchScore = 2;

        private int _rewiredId;
        private int _inputManagerId;
        /// <summary>
        /// Taken from the raw joystick's UniqueId.
        /// </summary>
        private int _systemId;
        public readonly int HardwareIndex;
        public Guid HardwareGuid;
        public string ControllerName;
        public readonly HidJoystick RawJoystick;
        public readonly int StickCount;
        /// <summary>
        /// These start as the device's counts and are replaced with the hardware map's counts in
        /// LoadHardwareMap; the output arrays are sized from them.
        /// </summary>
        public int AxisCount;
        public int ButtonCount;
        public readonly int HardwareAxisCount;
        public readonly int HardwareButtonCount;
        public readonly int HardwareHatCount;
        /// <summary>
        /// Sized only for custom-driver devices, where ReadRawValues fills them on each update;
        /// stick-based devices keep their values in Sticks.
        /// </summary>
        public readonly float[] CalibratedAxisValues;
        public readonly int[] HatValues;
        /// <summary>
        /// Buttons is indexed by hardware button, while SimpleButtons is indexed by mapped button.
        /// </summary>
        public readonly JoystickButton[] Buttons;
        public readonly Stick[] Sticks;
        public readonly SimpleButton[] SimpleButtons;
        public readonly float[] AxisValues;
        /// <summary>
        /// Set per mapped axis once that axis reports a non-zero value; it is never cleared, only
        /// overwritten by CopyStateFrom.
        /// </summary>
        private readonly bool[] _axisHasBeenActive;
        private Rewired.HardwareJoystickMap_InputManager _hardwareMap;
        private Func<BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> _getHardwareJoystickMap;
        private readonly Action _wakeSystem;
        private bool _isUnknownController;
        private bool _hasReceivedInput;
        /// <summary>
        /// Frame of the last wake call, shared by axes and buttons, so one device wakes the system
        /// at most once per frame.
        /// </summary>
        private uint _lastChangeFrame;
        private bool _disposed;

        [Rewired.CustomObfuscation(rename = false)] public int rewiredId { get { return _rewiredId; } set { _rewiredId = value; } }
        [Rewired.CustomObfuscation(rename = false)] public int inputManagerId { get { return _inputManagerId; } set { _inputManagerId = value; } }
        /// <summary>
        /// Falls back to the raw product name when the map's name is the placeholder "Unknown
        /// Controller".
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)] public string name { get { return ControllerName != "Unknown Controller" ? ControllerName : RawJoystick.ProductName; } }
        [Rewired.CustomObfuscation(rename = false)] public long? systemId { get { return _systemId; } }
        [Rewired.CustomObfuscation(rename = false)] public int unityId { get { return 0; } }
        /// <summary>
        /// Empty when disconnected; persistentGuid returns the same value.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)] public Guid instanceGuid { get { return IsConnected ? RawJoystick.InstanceGuid : Guid.Empty; } }
        [Rewired.CustomObfuscation(rename = false)] public Guid persistentGuid { get { return instanceGuid; } }
        /// <summary>
        /// Null when disconnected.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)] public Rewired.Controller.Extension extension { get { return IsConnected ? RawJoystick.Extension : null; } }

        /// <summary>
        /// Forwards the request only when the device is connected and reports vibration support.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)]
        public void SetVibration(float amount, int motorIndex) {
            if (!IsConnected) return;
            if (RawJoystick == null) return;
            if (!RawJoystick.SupportsVibration) return;
            RawJoystick.SetVibration(motorIndex, amount, false);
        }

        [Rewired.CustomObfuscation(rename = false)]
        public void StopVibration() {
            if (!IsConnected) return;
            if (RawJoystick == null) return;
            if (!RawJoystick.SupportsVibration) return;
            RawJoystick.StopVibration();
        }

        /// <summary>
        /// Order matters: the counts must be set before LoadHardwareMap, which builds hardware info
        /// from them through CreateHardwareInfo, and the map must be loaded before HardwareGuid,
        /// ControllerName and CreateSimpleButtons read it.
        /// </summary>
        public JoystickDevice(HidJoystick joystick, int hardwareIndex, Func<BridgedControllerHWInfo, Rewired.HardwareJoystickMap_InputManager> getHardwareJoystickMap_InputManager, Action wakeSystemDelegate) {
            RawJoystick = joystick;
            _getHardwareJoystickMap = getHardwareJoystickMap_InputManager;
            _wakeSystem = wakeSystemDelegate;
            // Only Joystick devices are cast to JoystickWithSticks; custom-driver devices have no
            // sticks.
            StickCount = joystick.deviceType == HidDeviceType.Joystick ? ((JoystickWithSticks)joystick).StickCount : 0;
            AxisCount = joystick.AxisCount;
            ButtonCount = joystick.ButtonCount;
            HardwareAxisCount = AxisCount;
            HardwareButtonCount = ButtonCount;
            HardwareHatCount = joystick.HatCount;
            // -1 marks both ids as unassigned until AssignJoystickIds fills them.
            _inputManagerId = -1;
            _rewiredId = -1;
            _systemId = joystick.UniqueId;
            HardwareIndex = hardwareIndex;
            LoadHardwareMap();
            HardwareGuid = _hardwareMap.hardwareMapIdentifier.guid;
            ControllerName = _hardwareMap.controllerName;
            // An empty map GUID marks the controller as unknown, which makes
            // CreateUnknownControllerHats produce hat layouts.
            _isUnknownController = HardwareGuid == Guid.Empty;

            Sticks = new Stick[StickCount];
            // Any device type other than Joystick or CustomDriver throws.
            switch (joystick.deviceType) {
                case HidDeviceType.Joystick:
                    JoystickWithSticks stickJoystick = ((JoystickWithSticks)joystick);
                    for (int i = 0; i < StickCount; i++) {
                        Sticks[i] = new Stick(stickJoystick.GetStick(i));
                    }
                    CalibratedAxisValues = new float[0];
                    HatValues = new int[0];
                    ArrayTools.Fill(CalibratedAxisValues, -1f);
                    break;
                case HidDeviceType.CustomDriver:
                    CalibratedAxisValues = new float[HardwareAxisCount];
                    HatValues = new int[HardwareHatCount];
                    break;
                default:
                    throw new System.NotImplementedException();
            }
            // Buttons uses the hardware count, while SimpleButtons and AxisValues use the map's
            // counts.
            Buttons = CreateButtons(HardwareButtonCount);
            SimpleButtons = CreateSimpleButtons(ButtonCount);
            AxisValues = new float[AxisCount];
            _axisHasBeenActive = new bool[AxisCount];
            // Seeds calibrated stick axes with the map's zero value, so output starts at that
            // resting value before any event arrives.
            ApplyAxisCalibration();
        }

        /// <summary>
        /// False after Dispose or when the raw device reports itself unavailable; most methods here
        /// return early when it is false.
        /// </summary>
        public bool IsConnected {
            get {
                return !_disposed && RawJoystick != null && RawJoystick.IsAvailable;
            }
        }

        /// <summary>
        /// Returns MaxMatchScore when both objects carry the same rewiredId, or when their raw
        /// joysticks match under the exact flag; otherwise 0, and always 0 when this device is
        /// disconnected. New devices start at -1, so against previous devices the raw match
        /// normally decides.
        /// </summary>
        public int GetMatchScore(JoystickDevice other, bool exact) {
            if (!IsConnected) return 0;
            if (other._rewiredId != _rewiredId) {
                if (other.RawJoystick.Matches(RawJoystick, exact)) return MaxMatchScore;
                return 0;
            }
            return MaxMatchScore;
        }

        /// <summary>
        /// Applies one queued raw value to a stick. It throws for a stick index out of range, an X
        /// or Y value on a stick lacking that axis, an other-axis or hat index out of range, or an
        /// unknown element.
        /// </summary>
        public void SetStickValue(StickElement element, int stickIndex, int elementIndex, int value, double timestamp) {
            if (!IsConnected) return;
            // Buttons belong to the device, not to a stick, so a device without sticks takes them too.
            if (element == StickElement.Button) { SetButtonValue(elementIndex, value, timestamp); return; }
            // Exceptions thrown here propagate out of ProcessEventQueue and Update.
            if (stickIndex < 0 || stickIndex >= StickCount) throw new ArgumentOutOfRangeException("stickIndex");
            Stick stick = Sticks[stickIndex];
            switch (element) {
                case StickElement.XAxis:
                    if (!stick.HasXAxis) throw new System.Exception("Stick " + stickIndex + " has no X-Axis but a value was assigned to it!");
                    stick.XAxisValue = new TimedValue(value, timestamp);
                    break;
                case StickElement.YAxis:
                    if (!stick.HasYAxis) throw new System.Exception("Stick " + stickIndex + " has no Y-Axis but a value was assigned to it!");
                    stick.YAxisValue = new TimedValue(value, timestamp);
                    break;
                case StickElement.OtherAxis:
                    stick.SetOtherAxisValue(elementIndex, value, timestamp);
                    break;
                case StickElement.Hat:
                    stick.SetHatValue(elementIndex, value, timestamp);
                    break;
                case StickElement.Button:
                    SetButtonValue(elementIndex, value, timestamp);
                    break;
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Passes useTimestamp as true, so JoystickButton.SetState records the change through the
        /// loop set's timestamped setter.
        /// </summary>
        private void SetButtonValue(int hardwareButtonIndex, int value, double timestamp) {
            if (!IsConnected) return;
            if (hardwareButtonIndex < 0 || hardwareButtonIndex >= HardwareButtonCount) throw new ArgumentOutOfRangeException("hardwareButtonIndex");
            Buttons[hardwareButtonIndex].SetState(value, timestamp, true);
        }

        /// <summary>
        /// Carries ids and live state over from the previous object for the same physical device.
        /// Each array is copied only up to the shorter length, so differing sizes cannot overrun.
        /// Does nothing if this device is disconnected.
        /// </summary>
        public void CopyStateFrom(JoystickDevice other) {
            if (!IsConnected) return;
            if (other == null) return;
            _inputManagerId = other._inputManagerId;
            _rewiredId = other._rewiredId;
            for (int i = 0; i < Rewired.Utils.MathTools.Min(Buttons.Length, other.Buttons.Length); i++)
                Buttons[i].CopyFrom(other.Buttons[i]);
            for (int i = 0; i < Rewired.Utils.MathTools.Min(Sticks.Length, other.Sticks.Length); i++)
                Sticks[i].CopyFrom(other.Sticks[i]);
            for (int i = 0; i < Rewired.Utils.MathTools.Min(SimpleButtons.Length, other.SimpleButtons.Length); i++)
                SimpleButtons[i].CopyFrom(other.SimpleButtons[i]);
            for (int i = 0; i < Rewired.Utils.MathTools.Min(AxisValues.Length, other.AxisValues.Length); i++)
                AxisValues[i] = other.AxisValues[i];
            for (int i = 0; i < Rewired.Utils.MathTools.Min(CalibratedAxisValues.Length, other.CalibratedAxisValues.Length); i++)
                CalibratedAxisValues[i] = other.CalibratedAxisValues[i];
            for (int i = 0; i < Rewired.Utils.MathTools.Min(HatValues.Length, other.HatValues.Length); i++)
                HatValues[i] = other.HatValues[i];
            for (int i = 0; i < Rewired.Utils.MathTools.Min(_axisHasBeenActive.Length, other._axisHasBeenActive.Length); i++)
                _axisHasBeenActive[i] = other._axisHasBeenActive[i];
            _hasReceivedInput = other._hasReceivedInput;
        }

        /// <summary>
        /// Tells every hardware button which update loop is running before this frame's events set
        /// its state.
        /// </summary>
        public void SetUpdateLoop(Rewired.UpdateLoopType currentUpdateLoop) {
            if (!IsConnected) return;
            for (int i = 0; i < HardwareButtonCount; i++) {
                if (Buttons[i] == null) continue;
                Buttons[i].SetUpdateLoop(currentUpdateLoop);
            }
        }

        /// <summary>
        /// Custom-driver devices are polled here; stick devices already received their values
        /// through queued events. Axes are mapped before buttons.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)]
        public void Update() {
            if (!IsConnected) return;
            RawJoystick.Update();
            if (RawJoystick.deviceType == HidDeviceType.CustomDriver) {
                ReadRawValues();
            }
            UpdateAxes();
            UpdateButtons();
        }

        /// <summary>
        /// Clears edge flags only for the current loop, after the raw device is told the update has
        /// finished.
        /// </summary>
        public void FinishUpdate() {
            if (!IsConnected) return;
            RawJoystick.UpdateFinished();
            for (int i = 0; i < HardwareButtonCount; i++) {
                if (Buttons[i] == null) continue;
                Buttons[i].ClearWasTrueThisFrame();
            }
        }

        /// <summary>
        /// Clears the edge flags in every update loop of each button, unlike FinishUpdate, which
        /// clears only the current one.
        /// </summary>
        public void ClearAllButtonEdges() {
            for (int i = 0; i < HardwareButtonCount; i++) {
                if (Buttons[i] == null) continue;
                Buttons[i].ClearAllWasTrueThisFrame();
            }
        }

        /// <summary>
        /// The data object must have the same axis and button counts. Pressure-sensitive buttons
        /// fill buttonPressureValues, while the others fill buttonValues as value &gt; 0;
        /// hasReceivedInput is only ever switched on here, never off.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)]
        public void FillData(Rewired.ControllerDataUpdater dataUpdater) {
            if (!IsConnected) return;
            // Verify the hardware signature to make sure it is compatible
            if (AxisCount != dataUpdater.axisCount || ButtonCount != dataUpdater.buttonCount) throw new System.Exception("This controller signature does not match the data object!");
            for (int i = 0; i < AxisCount; i++) {
                dataUpdater.axisValues[i] = AxisValues[i];
                dataUpdater.axisHasBeenPressedOSXLinux[i] = _axisHasBeenActive[i];
            }
            for (int i = 0; i < ButtonCount; i++) {
                if (SimpleButtons[i].IsPressureSensitive) dataUpdater.buttonPressureValues[i] = SimpleButtons[i].Value;
                else dataUpdater.buttonValues[i] = SimpleButtons[i].Value > 0;
            }
            if (_hasReceivedInput && !dataUpdater.hasReceivedInput) dataUpdater.hasReceivedInput = true;
        }

        /// <summary>
        /// Returns null when disconnected. The constructor reaches this through LoadHardwareMap
        /// before any map exists, so only raw device fields and hardware counts go in.
        /// </summary>
        public Rewired.BridgedControllerHWInfo CreateHardwareInfo()
        {
            if (!IsConnected) return null;
            Rewired.BridgedControllerHWInfo hardwareInfo = new Rewired.BridgedControllerHWInfo();
            FillHardwareInfo(hardwareInfo);
            return hardwareInfo;
        }

        /// <summary>
        /// Builds the full bridged controller used for connect events; returns null when
        /// disconnected.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)]
        public Rewired.BridgedController ToBridgedController()
        {
            if (!IsConnected) return null;
            Rewired.BridgedController bridgedController = new Rewired.BridgedController();
            FillHardwareInfo(bridgedController);
            return bridgedController;
        }

        /// <summary>
        /// Needs no connection, so it works for devices that are already gone.
        /// </summary>
        [Rewired.CustomObfuscation(rename = false)]
        public Rewired.ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs() {
            return new Rewired.ControllerDisconnectedEventArgs(_rewiredId);
        }

        /// <summary>
        /// Evaluates each map axis against the raw state and stores the result at the same index in
        /// AxisValues. The map must not list more axes than AxisCount. A change of at least
        /// ChangeThreshold calls the wake callback, at most once per frame. Only OSX and
        /// InternalDriver maps are handled, and any other platform throws.
        /// </summary>
        private void UpdateAxes() {
            if (AxisCount <= 0) return;
            switch (_hardwareMap.map.platform) {
                case Rewired.InputPlatform.OSX:
                    Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Axis[] osxAxes = ((Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base)_hardwareMap.map).Axes_orig;
                    if (osxAxes == null) return;
                    for (int i = 0; i < osxAxes.Length; i++) {
                        if (i >= AxisCount) throw new System.Exception("Number of axes in hardware map does not match number of axes found in controller!");
                        float value = GetAxisValue(osxAxes[i]);
                        // The frame check comes first, so once any element has woken the system
                        // this frame, later changes skip the threshold test.
                        if (_lastChangeFrame != Rewired.ReInput.absFrame && HasChanged(AxisValues[i], value)) {
                            if (_wakeSystem != null) _wakeSystem();
                            _lastChangeFrame = Rewired.ReInput.absFrame;
                        }
                        AxisValues[i] = value;
                        // Both flags latch: once true, they stay true.
                        if (!_axisHasBeenActive[i] && value != 0.0f) _axisHasBeenActive[i] = true;
                        if (!_hasReceivedInput && value != 0.0f) _hasReceivedInput = true;
                    }
                    break;
                case Rewired.InputPlatform.InternalDriver:
                    Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base.Axis[] driverAxes = ((Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base)_hardwareMap.map).Axes_orig;
                    if (driverAxes == null) return;
                    for (int i = 0; i < driverAxes.Length; i++) {
                        if (i >= AxisCount) throw new System.Exception("Number of axes in hardware map does not match number of axes found in controller!");
                        float value = GetInternalDriverAxisValue(driverAxes[i]);
                        if (_lastChangeFrame != Rewired.ReInput.absFrame && HasChanged(AxisValues[i], value)) {
                            if (_wakeSystem != null) _wakeSystem();
                            _lastChangeFrame = Rewired.ReInput.absFrame;
                        }
                        AxisValues[i] = value;
                        if (!_axisHasBeenActive[i] && value != 0f) _axisHasBeenActive[i] = true;
                        if (!_hasReceivedInput && value != 0f) _hasReceivedInput = true;
                    }
                    break;
                default:
                    throw new System.ArgumentNullException();
            }
        }

        /// <summary>
        /// Works like UpdateAxes, but a wake happens only when a button crosses between zero and
        /// non-zero; for example, a pressure change from 0.2 to 0.8 does not wake.
        /// </summary>
        private void UpdateButtons() {
            if (ButtonCount <= 0) return;
            switch (_hardwareMap.map.platform) {
                case Rewired.InputPlatform.OSX:
                    Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Button[] osxButtons = ((Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base)_hardwareMap.map).Buttons_orig;
                    if (osxButtons == null) return;
                    for (int i = 0; i < osxButtons.Length; i++) {
                        if (i >= ButtonCount) throw new System.Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
                        float value = GetButtonValue(osxButtons[i]);
                        if (_lastChangeFrame != Rewired.ReInput.absFrame) {
                            if (SimpleButtons[i].Value > 0.0f != value > 0.0f) {
                                if (_wakeSystem != null) _wakeSystem();
                                _lastChangeFrame = Rewired.ReInput.absFrame;
                            }
                        }
                        SimpleButtons[i].Value = value;
                        if (_hasReceivedInput) continue;
                        if (SimpleButtons[i].Value <= 0.0f) continue;
                        _hasReceivedInput = true;
                    }
                    break;
                case Rewired.InputPlatform.InternalDriver:
                    Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base.Button[] driverButtons = ((Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base)_hardwareMap.map).Buttons_orig;
                    if (driverButtons == null) return;
                    for (int i = 0; i < driverButtons.Length; i++) {
                        if (i >= ButtonCount) throw new System.Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
                        // Internal-driver buttons are binary, so the value is either 1 or 0.
                        float value = GetInternalDriverButtonValue(driverButtons[i]) ? 1.0f : 0.0f;
                        if (_lastChangeFrame != Rewired.ReInput.absFrame) {
                            if (SimpleButtons[i].Value > 0.0f != value > 0.0f) {
                                if (_wakeSystem != null) _wakeSystem();
                                _lastChangeFrame = Rewired.ReInput.absFrame;
                            }
                        }
                        SimpleButtons[i].Value = value;
                        if (_hasReceivedInput) continue;
                        if (SimpleButtons[i].Value > 0.0f) {
                            _hasReceivedInput = true;
                        }
                    }
                    break;
                default:
                    throw new System.ArgumentNullException();
            }
        }

        /// <summary>
        /// Resolves one OSX map axis from a stick axis, a hardware button or a hat direction; a
        /// null axis or any missing or out-of-range source gives 0.
        /// </summary>
        private float GetAxisValue(Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Axis axis) {
            if (axis == null) return 0.0f;
            switch (axis.sourceType) {
                case Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Axis: {
                        if (axis.sourceAxis == Rewired.Platforms.OSXAxis.None) return 0.0f;
                        Stick stick = GetStick(axis.sourceStick);
                        if (stick == null) return 0.0f;
                        return GetAxisValue(stick, axis.sourceAxis, axis.sourceOtherAxis);
                    }
                case Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Button:
                    int sourceButton = axis.sourceButton;
                    if (sourceButton < 0 || sourceButton >= HardwareButtonCount) return 0.0f;
                    // Only hardware buttons below 128 can drive an axis; higher indices read 0.
                    if (sourceButton < 128) {
                        float value = Buttons[sourceButton].Value;
                        if (Rewired.Utils.MathTools.Approximately(value, 0.0f)) return 0.0f;
                        // Negative contribution flips the sign, so a pressure button at 0.75 gives
                        // -0.75.
                        if (axis.buttonAxisContribution == Rewired.Pole.Negative) value *= -1.0f;
                        return value;
                    }
                    return 0.0f;
                case Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Hat:
                    int hatIndex = axis.sourceHat;
                    if (hatIndex < 0) return 0.0f;
                    Stick hatStick = GetStick(axis.sourceStick);
                    if (hatStick == null) return 0.0f;
                    // Only the first four hats of a stick are read.
                    if (hatIndex >= hatStick.HatCount || hatIndex >= 4) return 0.0f;
                    int hatValue = hatStick.HatValues[hatIndex].Value;
                    if (hatValue < 0) return 0.0f;

                    float axisValue;
                    if (axis.sourceHatDirection == Rewired.Data.Mapping.AxisDirection.Positive) {
                        axisValue = GetHatAxisValue(hatValue, Rewired.Data.Mapping.AxisDirection.Positive);
                    } else {
                        axisValue = GetHatAxisValue(hatValue, Rewired.Data.Mapping.AxisDirection.Negative);
                    }
                    // A half range discards the opposite sign; with a Positive range, a hat result
                    // of -1 returns 0 before invert is applied.
                    if (axis.sourceHatRange != Rewired.AxisRange.Full) {
                        if (axis.sourceHatRange == Rewired.AxisRange.Positive) {
                            if (axisValue < 0.0f) return 0.0f;
                        } else {
                            if (axisValue > 0.0f) return 0.0f;
                        }
                    }
                    if (axis.invert) axisValue *= -1.0f;
                    return axisValue;
                default:
                    return 0.0f;
            }
        }

        /// <summary>
        /// Raw values are normalized to -1..1; other axes at index 14 or above, and unknown axis
        /// kinds, read 0.
        /// </summary>
        private float GetAxisValue(Stick stick, Rewired.Platforms.OSXAxis sourceAxis, int otherAxisIndex) {
            if (stick == null) return 0.0f;
            switch (sourceAxis) {
                case Rewired.Platforms.OSXAxis.X: return NormalizeAxis(stick.XAxisValue.Value);
                case Rewired.Platforms.OSXAxis.Y: return NormalizeAxis(stick.YAxisValue.Value);
                case Rewired.Platforms.OSXAxis.Other:
                    if (otherAxisIndex < 0 || otherAxisIndex >= stick.OtherAxisCount) return 0.0f;
                    if (otherAxisIndex < 14) return NormalizeAxis(stick.OtherAxisValues[otherAxisIndex].Value);
                    return 0.0f;
                default: return 0.0f;
            }
        }

        /// <summary>
        /// Resolves one OSX map button to a value in 0..1 from hardware buttons, a stick axis or a
        /// hat direction.
        /// </summary>
        private float GetButtonValue(Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Button button) {
            if (button == null) return 0.0f;
            if (button.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Button) {
                // Any listed button being held suppresses this mapped button entirely.
                if (button.ignoreIfButtonsActive) {
                    for (int i = 0; i < button.ignoreIfButtonsActiveButtons.Length; i++) {
                        if (Buttons[button.ignoreIfButtonsActiveButtons[i]].IsPressed) return 0.0f;
                    }
                }
                // A combination button reads 1 only when every listed button is held; an empty
                // list reads 0.
                if (button.requireMultipleButtons) {
                    bool anyRequired = false;
                    for (int i = 0; i < button.requiredButtons.Length; i++) {
                        if (!Buttons[button.requiredButtons[i]].IsPressed) return 0.0f;
                        anyRequired = true;
                    }
                    if (!anyRequired) return 0.0f;
                    return 1.0f;
                }
                int sourceButton = button.sourceButton;
                if (sourceButton < 0 || sourceButton >= HardwareButtonCount) return 0.0f;
                if (sourceButton < 128) return Buttons[sourceButton].Value;
                return 0.0f;
            } else if (button.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Axis) {
                if (button.sourceAxis == Rewired.Platforms.OSXAxis.None) return 0.0f;
                Stick stick = GetStick(button.sourceStick);
                if (stick == null) return 0.0f;
                float value = GetAxisValue(stick, button.sourceAxis, button.sourceOtherAxis);
                // Example: with a dead zone of 0.2 and a non-positive pole, an axis at -0.5 gives
                // 1 and an axis at +0.1 gives 0 from the dead zone; with a Positive pole, -0.5
                // gives 0.
                if (Rewired.Utils.MathTools.Abs(value) <= button.axisDeadZone) return 0.0f;
                if (button.sourceAxisPole != Rewired.Pole.Positive) {
                    if (value > 0.0f) return 0.0f;
                    return 1.0f;
                }
                if (value < 0.0f) return 0.0f;
                return 1.0f;
            } else if (button.sourceType == Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Hat) {
                Stick hatStick = GetStick(button.sourceStick);
                if (hatStick == null) return 0.0f;
                int hatIndex = button.sourceHat;
                if (hatIndex < 0 || hatIndex >= hatStick.HatCount || hatIndex >= 4) return 0.0f;
                int hatValue = hatStick.HatValues[hatIndex].Value;
                // Directions map to steps 0 for Up through 7 for UpLeft, going clockwise.
                switch (button.sourceHatDirection) {
                    case Rewired.Data.Mapping.HatDirection.Up: return GetHatDirectionValue(hatValue, 0, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.UpRight: return GetHatDirectionValue(hatValue, 1, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.Right: return GetHatDirectionValue(hatValue, 2, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.DownRight: return GetHatDirectionValue(hatValue, 3, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.Down: return GetHatDirectionValue(hatValue, 4, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.DownLeft: return GetHatDirectionValue(hatValue, 5, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.Left: return GetHatDirectionValue(hatValue, 6, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.UpLeft: return GetHatDirectionValue(hatValue, 7, button.sourceHatType);
                    default: return 0.0f;
                }
            }
            return 0.0f;
        }

        /// <summary>
        /// A negative value gives 0. Directions are spaced 4500 apart over a 36000 cycle, with
        /// index = 4500 * dir. For HatType 1 the value must equal the index exactly; for other
        /// types a value counts within 9000 either side, so a diagonal also activates its two
        /// neighbouring directions. Example: dir 2 gives index 9000, and a value of 4500 lies
        /// inside (0, 18000), so it returns 1.
        /// </summary>
        private float GetHatDirectionValue(int value, int dir, Rewired.Data.Mapping.HatType type) {
            if (value < 0) return 0.0f;
            // For unknown controllers, InputTools may reject this direction or change the hat type
            // through ref before the range test.
            if (_hardwareMap.isUnknownController && !Rewired.Utils.InputTools.HandleForced4WayHatsOnUnknownControllers(dir, ref type)) return 0.0f;
            int index = 4500 * dir;
            int wrapValue;
            int threshold;
            if (type == (Rewired.Data.Mapping.HatType)1 && value != index) return 0.0f;
            if (type == (Rewired.Data.Mapping.HatType)1) {
                wrapValue = 31500;
                threshold = 4500;
            } else {
                wrapValue = 27000;
                threshold = 9000;
            }
            // Up straddles the wrap point: with the wide threshold, 31500 becomes -4500, which
            // lies inside (-9000, 9000) and returns 1.
            if (dir == 0 && value > wrapValue) value -= 36000;
            if (value < index + threshold && value > index - threshold) return 1.0f;
            return 0.0f;
        }

        /// <summary>
        /// Positive direction: values strictly between 0 and 18000 give 1, values above 18000 give
        /// -1, and 0 or 18000 give 0. Negative direction: values below 9000 or above 27000 give 1,
        /// values between them give -1, and exactly 9000 or 27000 give 0. Example: 4500 gives 1 for
        /// both directions.
        /// </summary>
        private float GetHatAxisValue(int value, Rewired.Data.Mapping.AxisDirection direction) {
            if (value < 0) return 0.0f;
            if (direction == Rewired.Data.Mapping.AxisDirection.Positive) {
                if (value > 0 && value < 18000) return 1.0f;
                if (value > 18000) return -1.0f;
                return 0.0f;
            } else {
                if (value < 9000 || value > 27000) return 1.0f;
                if (value > 9000 && value < 27000) return -1.0f;
                return 0.0f;
            }
        }

        /// <summary>
        /// Scales by 65536 and clamps to -1..1; for example, 32768 gives 0.5 and -98304 gives -1.
        /// </summary>
        private float NormalizeAxis(int originalValue) {
            if (originalValue == 0) return 0.0f;
            return Rewired.Utils.MathTools.Clamp(Rewired.Utils.MathTools.Abs(originalValue) / 65536.0f * Rewired.Utils.MathTools.Sign(originalValue), -1.0f, 1.0f);
        }

        /// <summary>
        /// Sticks beyond the fourth are never read, whatever StickCount says.
        /// </summary>
        private Stick GetStick(int stickIndex) {
            if (stickIndex < 0 || stickIndex >= StickCount || stickIndex >= 4) return null; // not supported
            return Sticks[stickIndex];
        }

        /// <summary>
        /// One JoystickButton per hardware button, each asking the raw device whether its own index
        /// is pressure sensitive.
        /// </summary>
        private JoystickButton[] CreateButtons(int length) {
            var buttons = new JoystickButton[length];
            for (int i = 0; i < length; i++) buttons[i] = new JoystickButton(RawJoystick.IsButtonPressureSensitive(i));
            return buttons;
        }

        /// <summary>
        /// A mapped button is pressure sensitive only when an OSX map routes it straight from a
        /// single in-range hardware button that is itself pressure sensitive; non-OSX maps give
        /// only plain buttons. The OSX map's Buttons_orig must have at least ButtonCount entries.
        /// </summary>
        private SimpleButton[] CreateSimpleButtons(int length) {
            var buttons = new SimpleButton[length];

            Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base osxMap = _hardwareMap.map as Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base;
            if (osxMap == null) {
                for (int i = 0; i < length; i++) buttons[i] = new SimpleButton(false);
                return buttons;
            }

            for (int i = 0; i < length; i++) {
                Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Button b = osxMap.Buttons_orig[i];
                if (b == null) {
                    buttons[i] = new SimpleButton(false);
                    continue;
                }

                bool isPressureSensitive;
                if (b.sourceType != Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Button) isPressureSensitive = false;
                else if (b.requireMultipleButtons) isPressureSensitive = false;
                else if (b.sourceButton < 0 || b.sourceButton >= HardwareButtonCount) isPressureSensitive = false;
                else isPressureSensitive = RawJoystick.IsButtonPressureSensitive(b.sourceButton);

                buttons[i] = new SimpleButton(isPressureSensitive);
            }
            return buttons;
        }

        /// <summary>
        /// Applies only to OSX maps, and only to axis-sourced entries marked for calibration.
        /// Example: an axisZero of 0.5 stores 32768, which NormalizeAxis turns back into 0.5.
        /// </summary>
        private void ApplyAxisCalibration() {
            if (AxisCount <= 0) return;

            Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Axis[] l = _hardwareMap.map.platform == Rewired.InputPlatform.OSX ? ((Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base)_hardwareMap.map).Axes_orig : null;
            if (l == null) return;
            for (int i = 0; i < l.Length; i++) {
                Rewired.Data.Mapping.HardwareJoystickMap.Platform_OSX_Base.Axis w = l[i];
                if (w.sourceType != Rewired.Data.Mapping.HardwareElementSourceTypeWithHat.Axis) continue;
                if (!w.calibrateAxis) continue;
                Stick stick = GetStick(w.sourceStick);
                if (stick == null) continue;
                float axisZero = w.axisZero;
                int zero = (int)(axisZero * 65536.0f);
                double timestamp = Rewired.ReInput.realTime;
                switch (w.sourceAxis) {
                    case Rewired.Platforms.OSXAxis.X: stick.XAxisValue = new TimedValue(zero, timestamp); break;
                    case Rewired.Platforms.OSXAxis.Y: stick.YAxisValue = new TimedValue(zero, timestamp); break;
                    case Rewired.Platforms.OSXAxis.Other:
                        if (w.sourceOtherAxis < 0) break;
                        if (w.sourceOtherAxis >= stick.OtherAxisCount) break;
                        stick.OtherAxisValues[w.sourceOtherAxis] = new TimedValue(zero, timestamp);
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Asks the provider for a map using this device's hardware info; on success the map's axis
        /// and button counts replace the device counts, and a null map is logged with the counts
        /// left unchanged.
        /// </summary>
        private void LoadHardwareMap() {
            _hardwareMap = _getHardwareJoystickMap(CreateHardwareInfo());
            if (_hardwareMap == null) {
                Rewired.Logger.LogError("Default hardware map not found!");
                return;
            }
            AxisCount = _hardwareMap.axisCount;
            ButtonCount = _hardwareMap.buttonCount;
        }

        /// <summary>
        /// Copies identity and hardware counts from the raw device.
        /// </summary>
        private void FillHardwareInfo(Rewired.BridgedControllerHWInfo hardwareInfo) {
            hardwareInfo.inputManagerSource = RawJoystick.Source;
            hardwareInfo.inputSource = hardwareInfo.inputManagerSource;
            hardwareInfo.deviceType = Rewired.ControlDeviceType.Joystick;
            hardwareInfo.hardwareIdentifier = RawJoystick.Name;
            hardwareInfo.hardwareAxisCount = this.HardwareAxisCount;
            hardwareInfo.hardwareButtonCount = this.HardwareButtonCount;
            hardwareInfo.hardwareHatCount = this.HardwareHatCount;
            hardwareInfo.hw_productName = RawJoystick.ProductName;
            hardwareInfo.hw_productId = RawJoystick.ProductId;
            hardwareInfo.hw_manufacturer = RawJoystick.Manufacturer;
            hardwareInfo.hw_serialNumber = RawJoystick.SerialNumber;
            hardwareInfo.hw_vendorId = RawJoystick.VendorId;
            hardwareInfo.hw_version = (int)RawJoystick.VersionNumber;
            hardwareInfo.hw_supportsVibration = RawJoystick.SupportsVibration;
            hardwareInfo.hw_localVibrationMotorCount = RawJoystick != null ? RawJoystick.VibrationMotorCount : 0;
        }

        /// <summary>
        /// Adds the game-side map, the mapped counts, per-button pressure flags, unknown-controller
        /// hats and the map GUID on top of the hardware info.
        /// </summary>
        private void FillHardwareInfo(Rewired.BridgedController bridgedController) {
            FillHardwareInfo((Rewired.BridgedControllerHWInfo)bridgedController);
            bridgedController.sourceJoystick = this;
            bridgedController.gameHardwareMap = _hardwareMap.ToGameHardwareControllerMap();
            bridgedController.instanceName = RawJoystick.ProductName;
            bridgedController.productName = RawJoystick.ProductName;
            bridgedController.isXInputDevice = false;
            bridgedController.axisCount = this.AxisCount;
            bridgedController.buttonCount = this.ButtonCount;
            bridgedController.isButtonPressureSensitive = new bool[this.ButtonCount];
            for (int i = 0; i < ButtonCount; i++) bridgedController.isButtonPressureSensitive[i] = SimpleButtons[i].IsPressureSensitive;
            bridgedController.unknownControllerHats = CreateUnknownControllerHats();
            bridgedController.controllerTypeGuid = HardwareGuid;
            bridgedController.controllerExtension = extension;
        }

        /// <summary>
        /// Only unknown controllers get hats: 16 hats of 8 consecutive button ids starting at 128,
        /// so hat 0 uses 128 to 135 and hat 15 uses 248 to 255.
        /// </summary>
        private Rewired.UnknownControllerHat[] CreateUnknownControllerHats() {
            if (!_isUnknownController) return null;
            var hats = new Rewired.UnknownControllerHat[16];
            for (int i = 0; i < 16; i++) {
                int firstButton = 128 + (i * 8);
                int[] buttonIds = new int[8];
                buttonIds[0] = firstButton;
                buttonIds[1] = firstButton + 1;
                buttonIds[2] = firstButton + 2;
                buttonIds[3] = firstButton + 3;
                buttonIds[4] = firstButton + 4;
                buttonIds[5] = firstButton + 5;
                buttonIds[6] = firstButton + 6;
                buttonIds[7] = firstButton + 7;
                Rewired.UnknownControllerHat.HatButtons hatButtons = new Rewired.UnknownControllerHat.HatButtons(buttonIds);
                hats[i] = new Rewired.UnknownControllerHat(hatButtons);
            }
            return hats;
        }

        /// <summary>
        /// Polls a custom-driver device, putting axes into CalibratedAxisValues, buttons into the
        /// current loop without a timestamp, and hats into HatValues; a device that is not
        /// JoystickValues is left unread.
        /// </summary>
        private void ReadRawValues() {
            JoystickValues values = RawJoystick as JoystickValues;
            if (values == null) return;
            for (int i = 0; i < HardwareAxisCount; i++) { CalibratedAxisValues[i] = values.GetAxisValue(i); }
            for (int i = 0; i < HardwareButtonCount; i++) { Buttons[i].SetState(values.IsButtonPressed(i) ? 1 : 0, 0.0, false); }
            for (int i = 0; i < HatValues.Length; i++) { HatValues[i] = values.GetHatValue(i); }
        }

        /// <summary>
        /// Writes one internal-driver axis directly, without the wake and active-axis tracking that
        /// UpdateAxes performs.
        /// </summary>
        private void SetInternalDriverAxis(Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base.Axis axis, int axisIndex) {
            if (AxisCount <= axisIndex) throw new System.Exception("Number of axes in hardware map does not match number of axes found in controller!");
            AxisValues[axisIndex] = GetInternalDriverAxisValue(axis);
            if (!_hasReceivedInput) {
                if (AxisValues[axisIndex] != 0f) _hasReceivedInput = true;
            }
        }
        /// <summary>
        /// Writes one internal-driver button directly; input counts as received only at a full 1.0.
        /// </summary>
        private void SetInternalDriverButton(Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base.Button button, int buttonIndex) {
            if (ButtonCount <= buttonIndex) throw new System.Exception("Number of buttons in hardware map does not match number of buttons found in controller!");
            SimpleButtons[buttonIndex].Value = GetInternalDriverButtonValue(button) ? 1.0f : 0.0f;
            if (!_hasReceivedInput) {
                if (SimpleButtons[buttonIndex].Value >= 1.0f) _hasReceivedInput = true;
            }
        }
        /// <summary>
        /// Internal-driver counterpart of the OSX axis resolver, reading CalibratedAxisValues,
        /// hardware buttons and HatValues. Axis sources must be below 56, button sources below 256
        /// and hats below 4, or the result is 0.
        /// </summary>
        private float GetInternalDriverAxisValue(Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base.Axis axis) {
            Rewired.Data.Mapping.HardwareJoystickMap.Platform_Custom.Element element = (Rewired.Data.Mapping.HardwareJoystickMap.Platform_Custom.Element)axis;
            if (element.sourceType == 1) { // Axis
                int sourceAxis = element.sourceAxis;
                if (sourceAxis < 0 || sourceAxis >= HardwareAxisCount) return 0.0f;
                if (sourceAxis < 56) return GetInternalDriverAxisValue(sourceAxis);
                return 0.0f;
            } else if (element.sourceType == 0) { // Button
                int sourceButton = element.sourceButton;
                if (sourceButton < 0 || sourceButton >= HardwareButtonCount) return 0.0f;
                if (sourceButton >= 256) return 0.0f;
                bool isDown = Buttons[sourceButton].IsPressed;
                if (!isDown) return 0.0f;
                // In order to support single axis contribution, the direction must be inverted
                if (((Rewired.Data.Mapping.HardwareJoystickMap.Platform_Custom.Axis)axis).buttonAxisContribution != Rewired.Pole.Positive) return -1.0f;
                return 1.0f;
            } else if (element.sourceType == 2) { // Hat
                // Hats work as in the OSX path: direction selects the half cycle, range filters
                // the sign, and invert flips the result.
                int hatIndex = axis.sourceHat;
                if (hatIndex < 0 || hatIndex >= HardwareHatCount || hatIndex >= 4) return 0.0f;
                int value = HatValues[hatIndex];
                if (value < 0) return 0.0f;
                float axisValue;
                if (axis.sourceHatDirection == Rewired.Data.Mapping.AxisDirection.Positive) {
                    axisValue = GetHatAxisValue(value, Rewired.Data.Mapping.AxisDirection.Positive);
                } else {
                    axisValue = GetHatAxisValue(value, Rewired.Data.Mapping.AxisDirection.Negative);
                }
                if (axis.sourceHatRange != Rewired.AxisRange.Full) {
                    if (axis.sourceHatRange == Rewired.AxisRange.Positive) {
                        if (axisValue < 0.0f) return 0.0f;
                    } else {
                        if (axisValue > 0.0f) return 0.0f;
                    }
                }
                if (((Rewired.Data.Mapping.HardwareJoystickMap.Platform_Custom.Axis)axis).invert) axisValue *= -1.0f;
                return axisValue;
            }
            return 0.0f;
        }
        /// <summary>
        /// Indices out of range read 0.
        /// </summary>
        private float GetInternalDriverAxisValue(int index) {
            if (index < 0 || index >= HardwareAxisCount) return 0.0f; // not supported
            return CalibratedAxisValues[index];
        }
        /// <summary>
        /// Boolean counterpart for internal-driver buttons, with the same source limits as the axis
        /// resolver above.
        /// </summary>
        private bool GetInternalDriverButtonValue(Rewired.Data.Mapping.HardwareJoystickMap.Platform_InternalDriver_Base.Button button) {
            Rewired.Data.Mapping.HardwareJoystickMap.Platform_Custom.Element element = (Rewired.Data.Mapping.HardwareJoystickMap.Platform_Custom.Element)button;
            if (element.sourceType == 0) { // Button
                int sourceButton = element.sourceButton;
                if (sourceButton < 0 || sourceButton >= HardwareButtonCount) return false;
                if (sourceButton < 256) return Buttons[sourceButton].IsPressed;
                return false;
            } else if (element.sourceType == 1) { // Axis
                int sourceAxis = element.sourceAxis;
                if (sourceAxis < 0 || sourceAxis >= HardwareAxisCount) return false;
                if (sourceAxis >= 56) return false;
                float val = GetInternalDriverAxisValue(sourceAxis);
                // Only check against dead zone
                if (Rewired.Utils.MathTools.Abs(val) <= element.axisDeadZone) return false;
                // Support single axis button contribution
                if (((Rewired.Data.Mapping.HardwareJoystickMap.Platform_Custom.Button)button).sourceAxisPole != Rewired.Pole.Positive) {
                    if (val > 0.0f) return false;
                    return true;
                }
                if (val < 0.0f) return false;
                return true;
            } else if (element.sourceType == 2) { // Hat
                int hatIndex = button.sourceHat;
                if (hatIndex < 0 || hatIndex >= HardwareHatCount || hatIndex >= 4) return false;
                switch (button.sourceHatDirection) {
                    case Rewired.Data.Mapping.HatDirection.Up: return IsHatDirectionActive(HatValues[hatIndex], 0, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.UpRight: return IsHatDirectionActive(HatValues[hatIndex], 1, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.Right: return IsHatDirectionActive(HatValues[hatIndex], 2, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.DownRight: return IsHatDirectionActive(HatValues[hatIndex], 3, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.Down: return IsHatDirectionActive(HatValues[hatIndex], 4, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.DownLeft: return IsHatDirectionActive(HatValues[hatIndex], 5, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.Left: return IsHatDirectionActive(HatValues[hatIndex], 6, button.sourceHatType);
                    case Rewired.Data.Mapping.HatDirection.UpLeft: return IsHatDirectionActive(HatValues[hatIndex], 7, button.sourceHatType);
                    default: return false;
                }
            }
            return false;
        }
        /// <summary>
        /// Uses the same thresholds and wrap rule as GetHatDirectionValue, but returns a bool and
        /// skips the unknown-controller handling.
        /// </summary>
        private bool IsHatDirectionActive(int value, int dir, Rewired.Data.Mapping.HatType type) {
            if (value < 0) return false;
            int index = 4500 * dir;
            int wrapValue;
            int threshold;
            if (type == (Rewired.Data.Mapping.HatType)1 && value != index) return false;
            if (type == (Rewired.Data.Mapping.HatType)1) {
                wrapValue = 31500;
                threshold = 4500;
            } else {
                wrapValue = 27000;
                threshold = 9000;
            }
            if (dir == 0 && value > wrapValue) value -= 36000;
            if (value < index + threshold && value > index - threshold) return true;
            return false;
        }
        /// <summary>
        /// Uses the same mapping as GetHatAxisValue.
        /// </summary>
        private float GetLegacyHatAxisValue(int value, Rewired.Data.Mapping.AxisDirection direction) {
            if (value < 0) return 0.0f;
            if (direction == Rewired.Data.Mapping.AxisDirection.Positive) {
                if (value > 0 && value < 18000) return 1.0f;
                if (value > 18000) return -1.0f;
                return 0.0f;
            }
            if (value < 9000 || value > 27000) return 1.0f;
            if (value > 9000 && value < 27000) return -1.0f;
            return 0.0f;
        }

        /// <summary>
        /// Both the finalizer and Dispose only set _disposed; after that IsConnected is false and
        /// the device ignores further updates.
        /// </summary>
        ~JoystickDevice() {
            DisposeResources(false);
        }

        public void Dispose() {
            DisposeResources(true);
            System.GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Runs once; later calls return immediately.
        /// </summary>
        protected virtual void DisposeResources(bool disposing) {
            if (_disposed) return;
            _disposed = true;
        }
        /// <summary>
        /// Ascending by inputManagerId; used for the final order of the joystick list.
        /// </summary>
        public static int CompareByInputManagerId(JoystickDevice a, JoystickDevice b) {
            if (a._inputManagerId < b._inputManagerId) return -1;
            if (a._inputManagerId > b._inputManagerId) return 1;
            return 0;
        }
        /// <summary>
        /// Ascending by hardware index; used before id assignment so that lower-index devices match
        /// first.
        /// </summary>
        public static int CompareByHardwareIndex(JoystickDevice a, JoystickDevice b) {
            if (a.HardwareIndex < b.HardwareIndex) return -1;
            if (a.HardwareIndex > b.HardwareIndex) return 1;
            return 0;
        }

        private static bool HasChanged(float a, float b) {
            return Rewired.Utils.MathTools.Abs(b - a) >= ChangeThreshold;
        }

        /// <summary>
        /// Raw values for one HID element collection: X and Y axes, other axes and hats, each
        /// stored with the time it arrived.
        /// </summary>
        public class Stick {
            public readonly bool HasXAxis, HasYAxis;
            public readonly int OtherAxisCount, HatCount;
            public TimedValue XAxisValue, YAxisValue;
            public readonly TimedValue[] OtherAxisValues;
            public readonly TimedHatValue[] HatValues;

            /// <summary>
            /// The readers in this class use OtherAxisValues as the backing store for "Other" axes and
            /// HatValues as the backing store for hats. Both arrays are null when their count is
            /// 0.
            /// </summary>
            public Stick(HidElementCollection stick) {
                HasXAxis = stick.XAxis != null;
                HasYAxis = stick.YAxis != null;
                OtherAxisCount = stick.OtherAxisCount;
                HatCount = stick.PovCount;
                OtherAxisValues = (OtherAxisCount > 0) ? new TimedValue[OtherAxisCount] : null;
                HatValues = (HatCount > 0) ? new TimedHatValue[HatCount] : null;
                if (HatValues != null) {
                    // -1 means released; every hat reader returns 0 or false for negative values,
                    // so a hat with no events yet reads as inactive.
                    for (int i = 0; i < HatValues.Length; i++) HatValues[i].Value = -1;
                }
            }

            public void SetOtherAxisValue(int index, int value, double timestamp) {
                if (index < 0 || index >= OtherAxisCount) throw new System.ArgumentOutOfRangeException("index");
                OtherAxisValues[index].Value = value;
                OtherAxisValues[index].Timestamp = timestamp;
            }

            public void SetHatValue(int index, int value, double timestamp) {
                if (index < 0 || index >= HatCount) throw new System.ArgumentOutOfRangeException("index");
                HatValues[index].Value = value;
                HatValues[index].Timestamp = timestamp;
            }

            /// <summary>
            /// Copies up to the shorter length, and skips an array entirely when either side has
            /// none.
            /// </summary>
            public void CopyFrom(Stick other) {
                if (other == null) return;
                XAxisValue = other.XAxisValue;
                YAxisValue = other.YAxisValue;
                if (OtherAxisValues != null && other.OtherAxisValues != null) {
                    for (int i = 0; i < Rewired.Utils.MathTools.Min(OtherAxisValues.Length, other.OtherAxisValues.Length); i++) OtherAxisValues[i] = other.OtherAxisValues[i];
                }
                if (HatValues != null && other.HatValues != null) {
                    for (int i = 0; i < Rewired.Utils.MathTools.Min(HatValues.Length, other.HatValues.Length); i++) HatValues[i] = other.HatValues[i];
                }
            }
        }

        /// <summary>
        /// Holds one hardware button's raw value, its pressure in 0..1, and its pressed state per
        /// update loop through a ButtonLoopSet.
        /// </summary>
        public class JoystickButton {
            public readonly bool IsPressureSensitive;
            private int _rawValue;
            public float pressureValue;
            private ButtonLoopSet _loopSet;

            public JoystickButton(bool isPressureSensitive) {
                IsPressureSensitive = isPressureSensitive;
                // The loop set is built from the update loops in ReInput's config at construction
                // time.
                _loopSet = new ButtonLoopSet(Rewired.ReInput.configVars.updateLoop, 1);
            }

            /// <summary>
            /// Pressure-sensitive values are scaled by 65536 and clamped to 0..1, so 32768 gives
            /// 0.5; other buttons are pressed when above 0 and read 1 or 0. With useTimestamp the
            /// loop set records the change with its time; without it, only the current loop's value
            /// is set.
            /// </summary>
            public void SetState(int value, double timestamp, bool useTimestamp) {
                _rawValue = value;
                bool isPressed;
                if (IsPressureSensitive) {
                    if (value <= 0) {
                        pressureValue = 0;
                        isPressed = false;
                    } else {
                        pressureValue = Rewired.Utils.MathTools.Clamp(value / 65536.0f, 0.0f, 1.0f);
                        isPressed = true;
                    }
                } else {
                    isPressed = value > 0;
                    pressureValue = isPressed ? 1.0f : 0.0f;
                }
                if (useTimestamp) {
                    _loopSet.SetValue(0, isPressed, timestamp);
                    return;
                }
                _loopSet.Current.SetValue(0, isPressed);
            }

            public void CopyFrom(JoystickButton other) {
                if (other == null) return;
                _rawValue = other._rawValue;
                pressureValue = other.pressureValue;
                _loopSet = other._loopSet;
            }

            public void SetUpdateLoop(Rewired.UpdateLoopType currentUpdateLoop) {
                _loopSet.SetUpdateLoop(currentUpdateLoop);
            }

            public void ClearWasTrueThisFrame() {
                _loopSet.Current.ClearWasTrueThisFrame();
            }

            public void ClearAllWasTrueThisFrame() {
                for (int i = 0; i < _loopSet.Count; i++) _loopSet[i].ClearWasTrueThisFrame();
            }

            public int RawValue { get { return _rawValue; } }
            /// <summary>
            /// Gives the pressure for pressure-sensitive buttons, otherwise the current loop's
            /// effective pressed state as 1 or 0.
            /// </summary>
            public float Value { get { return IsPressureSensitive ? pressureValue : (_loopSet.Current.effectiveValue[0] ? 1.0f : 0.0f); } }
            public bool IsPressed { get { return _loopSet.Current.effectiveValue[0]; } }
        }

        /// <summary>
        /// Mapped output button: UpdateButtons writes Value and FillData reads it.
        /// </summary>
        public class SimpleButton {
            public float Value;
            public readonly bool IsPressureSensitive;
            public SimpleButton(bool isPressureSensitive) {
                IsPressureSensitive = isPressureSensitive;
            }

            public void CopyFrom(SimpleButton other) {
                if (other == null) return;
                this.Value = other.Value;
            }
        }

        /// <summary>
        /// A raw integer reading together with the time it was applied.
        /// </summary>
        public struct TimedValue {
            public int Value;
            public double Timestamp;

            public TimedValue(int value, double timestamp) {
                Value = value;
                Timestamp = timestamp;
            }
        }

        public struct TimedHatValue {
            public int Value;
            public double Timestamp;

            public TimedHatValue(int value, double timestamp) {
                Value = value;
                Timestamp = timestamp;
            }
        }
    }

    /// <summary>
    /// Remembers every device that has been given ids, keyed by rewiredId, so that later refreshes
    /// can hand the same ids back; a record is removed only when another record takes the same
    /// rewiredId.
    /// </summary>
    private class JoystickRecordStore {
        public List<JoystickRecord> JoystickRecords;

        public JoystickRecordStore() {
            JoystickRecords = new List<JoystickRecord>();
        }

        /// <summary>
        /// Finds the record with this joystick's rewiredId (linkedIdOnly ignores every other
        /// field), refreshes all its fields and drops other records sharing that id; appends a new
        /// record when none exists.
        /// </summary>
        public void AddOrUpdate(JoystickDevice joystick) {
            if (joystick == null) return;
            int count = JoystickRecords.Count;
            for (int i = 0; i < count; i++) {
                if (!JoystickRecords[i].MatchesJoystick(joystick, MatchMode.Exact, true)) continue;
                JoystickRecords[i].RewiredId = joystick.rewiredId;
                JoystickRecords[i].InputManagerId = joystick.inputManagerId;
                JoystickRecords[i].StickCount = joystick.StickCount;
                JoystickRecords[i].HardwareAxisCount = joystick.HardwareAxisCount;
                JoystickRecords[i].HardwareButtonCount = joystick.HardwareButtonCount;
                JoystickRecords[i].HardwareHatCount = joystick.HardwareHatCount;

                JoystickRecords[i].ProductName = joystick.RawJoystick.ProductName;
                JoystickRecords[i].Manufacturer = joystick.RawJoystick.Manufacturer;
                JoystickRecords[i].SerialNumber = joystick.RawJoystick.SerialNumber;
                JoystickRecords[i].VendorId = joystick.RawJoystick.VendorId;
                JoystickRecords[i].ProductId = joystick.RawJoystick.ProductId;
                JoystickRecords[i].Version = joystick.RawJoystick.VersionNumber;
                // Stores the raw LocationId, which MatchesJoystick never compares.
                JoystickRecords[i].SystemId = joystick.RawJoystick.LocationId;
                JoystickRecords[i].ProductFlags = joystick.RawJoystick.PrimaryUsage;
                RemoveDuplicates(joystick.rewiredId, i);
                return;
            }
            Add(joystick);
        }

        /// <summary>
        /// Appends unconditionally, then removes every other record with the same rewiredId, so the
        /// new record is the one kept.
        /// </summary>
        public void Add(JoystickDevice joystick) {
            List<JoystickRecord> records = JoystickRecords;
            JoystickRecord record = new JoystickRecord();
            record.RewiredId = joystick.rewiredId;
            record.InputManagerId = joystick.inputManagerId;
            record.StickCount = joystick.StickCount;
            record.HardwareAxisCount = joystick.HardwareAxisCount;
            record.HardwareButtonCount = joystick.HardwareButtonCount;
            record.HardwareHatCount = joystick.HardwareHatCount;
            record.ProductName = joystick.RawJoystick.ProductName;
            record.Manufacturer = joystick.RawJoystick.Manufacturer;
            record.SerialNumber = joystick.RawJoystick.SerialNumber;
            record.VendorId = joystick.RawJoystick.VendorId;
            record.ProductId = joystick.RawJoystick.ProductId;
            record.Version = joystick.RawJoystick.VersionNumber;
            record.SystemId = joystick.RawJoystick.LocationId;
            record.ProductFlags = joystick.RawJoystick.PrimaryUsage;
            records.Add(record);
            RemoveDuplicates(joystick.rewiredId, JoystickRecords.Count - 1);
        }

        public bool ContainsJoystick(JoystickDevice joystick, MatchMode mode) {
            int count = JoystickRecords.Count;
            for (int i = 0; i < count; i++) {
                if (!JoystickRecords[i].MatchesJoystick(joystick, mode, false)) continue;
                return true;
            }
            return false;
        }

        public JoystickRecord FindJoystickRecord(JoystickDevice joystick, MatchMode mode) {
            int count = JoystickRecords.Count;
            for (int i = 0; i < count; i++) {
                if (!JoystickRecords[i].MatchesJoystick(joystick, mode, false)) continue;
                return JoystickRecords[i];
            }
            return null;
        }

        /// <summary>
        /// Walks backwards so that removals do not shift indices still to be visited; the entry at
        /// skip is always kept.
        /// </summary>
        private void RemoveDuplicates(int rewiredId, int skip) {
            int index = JoystickRecords.Count - 1;
            while (index >= 0) {
                if (index != skip && JoystickRecords[index].RewiredId == rewiredId) JoystickRecords.RemoveAt(index);
                index--;
            }
        }

        public class JoystickRecord {
            public int RewiredId;
            public int InputManagerId;
            public int StickCount;
            public int HardwareAxisCount;
            public int HardwareButtonCount;
            public int HardwareHatCount;
            public string ProductName;
            public string Manufacturer;
            public string SerialNumber;
            public int VendorId;
            public int ProductId;
            public long Version;
            public long SystemId;
            public int ProductFlags;

            /// <summary>
            /// A record with the joystick's rewiredId always matches. Otherwise, unless
            /// linkedIdOnly is set, stick, button, axis and hat counts and primary usage must
            /// agree, along with vendor, product, version, name and manufacturer. Exact mode also
            /// requires the serial number, so Loose can match an identical model with a different
            /// serial.
            /// </summary>
            public bool MatchesJoystick(JoystickDevice joystick, MatchMode mode, bool linkedIdOnly) {
                if (joystick.rewiredId == RewiredId) return true;
                if (linkedIdOnly) return false; // Don't search beyond linked IDs
                if (StickCount != joystick.StickCount) return false;
                if (HardwareButtonCount != joystick.HardwareButtonCount) return false;
                if (HardwareAxisCount != joystick.HardwareAxisCount) return false;
                if (HardwareHatCount != joystick.HardwareHatCount) return false;
                if (ProductFlags != joystick.RawJoystick.PrimaryUsage) return false;
                if (mode == MatchMode.Exact) 
                {
                    if (VendorId != joystick.RawJoystick.VendorId) return false;
                    if (ProductId != joystick.RawJoystick.ProductId) return false;
                    if (Version != joystick.RawJoystick.VersionNumber) return false;
                    if (SerialNumber != joystick.RawJoystick.SerialNumber) return false;
                    if (ProductName != joystick.RawJoystick.ProductName) return false;
                    if (Manufacturer != joystick.RawJoystick.Manufacturer) return false;
                    return true;
                } 
                else if (mode == MatchMode.Loose)
                {
                    if (VendorId != joystick.RawJoystick.VendorId) return false;
                    if (ProductId != joystick.RawJoystick.ProductId) return false;
                    if (Version != joystick.RawJoystick.VersionNumber) return false;
                    if (ProductName != joystick.RawJoystick.ProductName) return false;
                    if (Manufacturer != joystick.RawJoystick.Manufacturer) return false;
                    return true;
                }
                else throw new System.NotImplementedException();
            }
        }

        public enum MatchMode {
            Exact = 0x0,
            Loose = 0x1
        }

    }

    /// <summary>
    /// Event objects for the queue, recycled through a static ObjectPool created with a maximum
    /// size of 24, so bursts of element changes need few new allocations.
    /// </summary>
    private class PooledJoystickEvent {
        private const int MaxPoolSize = 24;

        public JoystickSource RawJoystick;
        public int EventType;
        public int EventIndex;
        public int EventCode;
        public int EventValue;
        public double EventTime;

        private static ObjectPool<PooledJoystickEvent> _pool;
        private static Func<PooledJoystickEvent> _factory;
        private PooledJoystickEvent() { }
        static PooledJoystickEvent() {
            int maximumPoolSize = MaxPoolSize;
            if (_factory == null) _factory = CreateInstance;
            _pool = new ObjectPool<PooledJoystickEvent>(maximumPoolSize, _factory, (Action<PooledJoystickEvent>)null);
        }
        /// <summary>
        /// Takes an instance from the pool and overwrites every field, so no values carry over from
        /// an earlier use.
        /// </summary>
        public static PooledJoystickEvent Create(JoystickSource source, int eventType, int eventIndex, int eventCode, int eventValue, double eventTime) {
            var joystickEvent = _pool.Get();
            joystickEvent.RawJoystick = source;
            joystickEvent.EventType = eventType;
            joystickEvent.EventIndex = eventIndex;
            joystickEvent.EventCode = eventCode;
            joystickEvent.EventValue = eventValue;
            joystickEvent.EventTime = eventTime;
            return joystickEvent;
        }
        /// <summary>
        /// A null event is ignored.
        /// </summary>
        public static void Release(PooledJoystickEvent joystickEvent) {
            if (joystickEvent == null) return;
            _pool.Return(joystickEvent);
        }

        private static PooledJoystickEvent CreateInstance() {
            return new PooledJoystickEvent();
        }
    }

    /// <summary>
    /// ProcessEventQueue casts the event's integer type straight to this enum, so the values 0 to 4
    /// must keep this order.
    /// </summary>
    private enum StickElement {
        XAxis = 0x0,
        YAxis = 0x1,
        OtherAxis = 0x2,
        Hat = 0x3,
        Button = 0x4
    }
}
