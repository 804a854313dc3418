/*
 * Wraps an InputDeviceMonitor as an input source. The constructor creates the monitor, subscribes
 * to its DevicesChanged notification and takes an initial joystick list. Update drains the
 * monitor's pending events. When the monitor reports a change, OnDevicesChanged replaces the
 * cached list and then raises DeviceChangedEvent. UpdateDevices and UpdateFinished walk that
 * cached list on each loop, and Dispose releases the monitor.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Rewired;
using Rewired.Config;
using Rewired.Interfaces;

internal class RewiredInputSource : IDisposable, IInputSource {
    private InputDeviceMonitor deviceMonitor;

    private List<JoystickDevice> joysticks;

    private Action deviceChangedHandler;

    public RewiredInputSource(UpdateLoopSetting updateLoopSetting, bool handleJoysticks, bool handleUnifiedMouse, bool handleUnifiedKeyboard, bool useCustomDrivers) {
        try {
            this.deviceMonitor = new InputDeviceMonitor();
        } catch (Exception ex) {
            // If the monitor constructor throws, deviceMonitor is still null, so Dispose releases
            // nothing but marks the object disposed and suppresses its finalizer before the
            // exception is rethrown.
            this.Dispose();
            throw ex;
        }
        this.deviceMonitor.DevicesChanged += this.OnDevicesChanged;
        // Fills the list up front so UpdateDevices and UpdateFinished have a list to iterate right
        // after construction.
        this.RefreshJoysticks();
    }

    private event Action DeviceChangedInternal {
        add {
            // Lock-free add: builds a combined delegate from the value read and stores it only if
            // the field still holds that value. Otherwise it retries with the newer value another
            // thread wrote.
            Action current = this.deviceChangedHandler;
            Action expected;
            do {
                expected = current;
                Action updated = (Action)Delegate.Combine(expected, value);
                current = Interlocked.CompareExchange<Action>(ref this.deviceChangedHandler, updated, expected);
            }
            while (current != expected);
        }
        remove {
            // Same compare-and-swap retry as add, using Delegate.Remove instead of Combine.
            Action current = this.deviceChangedHandler;
            Action expected;
            do {
                expected = current;
                Action updated = (Action)Delegate.Remove(expected, value);
                current = Interlocked.CompareExchange<Action>(ref this.deviceChangedHandler, updated, expected);
            }
            while (current != expected);
        }
    }

    /// <summary>Occurs when device connections have changed and must be rebuilt.</summary>
    [CustomObfuscation(rename = false)]
    public event Action DeviceChangedEvent {
        add {
            this.DeviceChangedInternal += value;
        }
        remove {
            this.DeviceChangedInternal -= value;
        }
    }

    [CustomObfuscation(rename = false)]
    public void SystemDeviceConnected() {
    }

    [CustomObfuscation(rename = false)]
    public void SystemDeviceDisconnected() {
    }

    /// <summary>
    /// Processes pending device events.
    /// </summary>
    [CustomObfuscation(rename = false)]
    public void Update() {
        this.deviceMonitor.ProcessPendingEvents();
    }

    /// <summary>
    /// Updates all devices.
    /// </summary>
    [CustomObfuscation(rename = false)]
    public void UpdateDevices(UpdateLoopType updateLoop) {
        int i = 0;
        while (i < this.joysticks.Count) {
            ((InputDevice)this.joysticks[i]).Update(updateLoop);
            i++;
        }
    }

    [CustomObfuscation(rename = false)]
    public void UpdateFinished() {
        int i = 0;
        while (i < this.joysticks.Count) {
            JoystickDevice joystick = this.joysticks[i];
            if (joystick != null) {
                ((InputDevice)joystick).UpdateFinished();
            }
            i++;
        }
    }

    /// <summary>
    /// Gets a list of devices.
    /// </summary>
    [CustomObfuscation(rename = false)]
    public IList<T> GetJoysticks<T>() where T : class {
        // The as-cast returns the cached list only when it implements IList<T>; for any other T
        // the result is null rather than an exception.
        return (object)this.joysticks as IList<T>;
    }

    private void RefreshJoysticks() {
        this.joysticks = this.deviceMonitor.GetJoysticks();
    }

    /// <summary>
    /// Refreshes before notifying so handlers that call GetJoysticks get the updated list.
    /// </summary>
    private void OnDevicesChanged() {
        this.RefreshJoysticks();
        if (this.deviceChangedHandler != null) {
            this.deviceChangedHandler();
        }
    }

    public void Dispose() {
        this.Dispose(true);
        GC.SuppressFinalize(this);
    }

    ~RewiredInputSource() {
        this.Dispose(false);
    }

    private bool disposed;

    /// <summary>
    /// Runs its body once. The monitor is disposed only on an explicit Dispose call, never from the
    /// finalizer path.
    /// </summary>
    protected virtual void Dispose(bool disposing) {
        if (!this.disposed) {
            if (disposing) {
                if (this.deviceMonitor != null) {
                    this.deviceMonitor.Dispose();
                }
            }
            this.disposed = true;
        }
    }
}
