/*
 * Watches the macOS IOKit HID manager for joystick, gamepad and multi-axis controller devices and
 * forwards their arrival and removal to a HidJoystickManager, which owns the device list and
 * element values. The constructor registers the instance with ObjectInstanceTracker and then calls
 * Initialize. Initialize builds the matching criteria, registers the two static callbacks with the
 * instance id as context, schedules the manager on the current thread's run loop and opens it. The
 * static callbacks resolve the instance from that id and call into joystickManager. Element values
 * are read through Update, either directly or through UpdateIfNotAsynchronous. Dispose disposes
 * the manager and undoes Initialize in reverse.
 */
using System;
using System.Runtime.InteropServices;
using Rewired;
using CFTypeRef = System.IntPtr;
using CFNumberRef = System.IntPtr;
using CFMutableArrayRef = System.IntPtr;
using CFMutableDictionaryRef = System.IntPtr;
using IOReturn = System.Int32;
using IOOptionBits = System.UInt32;
using IOHIDManagerRef = System.IntPtr;
using IOHIDDeviceRef = System.IntPtr;
using Rewired.Utils.Attributes;
using Rewired.Utils.Classes.Utility;

/// <summary>This class manages the IOHIDManager and its callbacks.</summary>
internal sealed class HidDeviceMonitor : IDisposable {

    /// <summary>
    /// This is backed by a static field, so the value from the most recently constructed instance
    /// applies to every instance.
    /// </summary>
    public static bool UpdatesAsynchronously { get { return isUpdateAsync; } }
    public static bool Is64Bit { get { return IntPtr.Size == 8; } }

    /// <summary>
    /// The page and usage values follow the USB HID usage tables: Generic Desktop page 1, with
    /// Joystick 4, GamePad 5 and Multi-axis Controller 8.
    /// </summary>
    private const uint kIOHIDOptionsTypeNone = 0u;
    private const uint kHIDPage_GenericDesktop = 1u;
    private const uint kHIDUsage_GD_Joystick = 4u;
    private const uint kHIDUsage_GD_GamePad = 5u;
    private const uint kHIDUsage_GD_MultiAxisController = 8u;
    /// <summary>
    /// The CFNumberType passed to CFNumberCreate, so it reads each pinned uint as a C int.
    /// </summary>
    private const int kCFNumberIntType = 9;

    private static bool isUpdateAsync;
    private bool initialized; // initialized/deinitialized flag

    private HidJoystickManager joystickManager;
    private bool useCustomDrivers;

    /// <summary>
    /// Both are owned references: hidManager comes from a Create call and runLoop is explicitly
    /// retained, and Deinitialize releases both.
    /// </summary>
    private nint hidManager = IntPtr.Zero;
    private nint runLoop = IntPtr.Zero;

    /// <summary>
    /// This id is passed to native code as the callback context in place of a pointer to this
    /// object.
    /// </summary>
    private readonly uint instanceId;

    /// <summary>
    /// Stored in fields so the delegates stay reachable while native code holds their function
    /// pointers; a delegate held only in a local could be collected and leave IOKit calling a dead
    /// thunk.
    /// </summary>
    private DeviceMatchingCallback deviceMatchingCallback;
    private DeviceRemovalCallback deviceRemovalCallback;
    private bool disposed;

    public HidDeviceMonitor(bool updateAsync, bool useCustomDrivers, ElementChangedHandler elementChangedCallback, ConnectCallback attachedCallback, DeviceDetachedHandler detachedCallback) {

        instanceId = ObjectInstanceTracker.Default.Register(this); // keeping an instance reference here prevents GC and allows us to hand out our refId as the context for native callbacks
        this.useCustomDrivers = useCustomDrivers;
        isUpdateAsync = updateAsync;

        // Created before Initialize because the native callbacks dereference joystickManager as
        // soon as the run loop delivers them.
        joystickManager = new HidJoystickManager(this.useCustomDrivers, elementChangedCallback, attachedCallback, detachedCallback);
        Initialize();
    }

    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this); // finalization is unnecessary
    }

    /// <summary>
    /// The tracker entry is removed only on an explicit Dispose; the native teardown in
    /// Deinitialize runs on both the Dispose path and the finalizer path.
    /// </summary>
    private void Dispose(bool disposing) {
        if(disposed) return;
        if(disposing) {
            ObjectInstanceTracker.Default.Unregister(instanceId);
        }

        if(joystickManager != null) joystickManager.Dispose();
        joystickManager = null;

        Deinitialize();
        disposed = true;
    }

    ~HidDeviceMonitor() {
        Dispose(false);
    }

    public int RefreshDeviceCount() { // this is an expensive method as it polls and builds the joystick lists
        joystickManager.RefreshJoysticks();
        return GetDeviceCount();
    }
    public int GetDeviceCount() { // this count is from cached device array
        // Returns 0 once Dispose has cleared the manager.
        if(joystickManager == null) return 0;
        return joystickManager.JoystickCount;
    }
    /// <summary>
    /// Falls back to an empty array when the manager has not built its list yet.
    /// </summary>
    public HidJoystick[] GetDevices() { return joystickManager.Joysticks ?? new HidJoystick[0]; }

    /// <summary>
    /// When updates are asynchronous, this call does nothing.
    /// </summary>
    public void UpdateIfNotAsynchronous() {
        if(!UpdatesAsynchronously) Update();
    }
    public void Update() {
        joystickManager.UpdateAllElementValues();
    }

    private void Initialize() {
        
        if(initialized) return; // already initialized

        // The manager is owned under the Create rule and released in Deinitialize.
        hidManager = IOHidNative.IOHIDManagerCreate(CoreFoundation.kCFAllocatorDefault, kIOHIDOptionsTypeNone);

        // Create device matching dictionary for joysticks
        nint deviceMatching = CoreFoundation.CFArrayCreateMutable(CoreFoundation.kCFAllocatorDefault, (CFIndex)0, CoreFoundation.kCFTypeArrayCallBacks);
        // The array is created with kCFTypeArrayCallBacks, so it retains each appended dictionary;
        // releasing the local reference right after the append leaves the array as the only owner.
        if(deviceMatching != IntPtr.Zero) {
            nint joystickDict = CreateMatchingDictionary(kHIDPage_GenericDesktop, kHIDUsage_GD_Joystick);
            if(joystickDict != IntPtr.Zero) {
                CoreFoundation.CFArrayAppendValue(deviceMatching, joystickDict);
                CoreFoundation.CFRelease(joystickDict);
            } else {
                Logger.LogError("Failed to create joystick dictionary.");
            }

            // Create device matching dictionary for gamepads
            nint gamepadDict = CreateMatchingDictionary(kHIDPage_GenericDesktop, kHIDUsage_GD_GamePad);
            if(gamepadDict != IntPtr.Zero) {
                CoreFoundation.CFArrayAppendValue(deviceMatching, gamepadDict);
                CoreFoundation.CFRelease(gamepadDict);
            } else {
                Logger.LogError("Failed to create gamepad dictionary.");
            }

            // Create device matching dictionary for multi-axis controllers
            nint multiAxisDict = CreateMatchingDictionary(kHIDPage_GenericDesktop, kHIDUsage_GD_MultiAxisController);
            if(multiAxisDict != IntPtr.Zero) {
                CoreFoundation.CFArrayAppendValue(deviceMatching, multiAxisDict);
                CoreFoundation.CFRelease(multiAxisDict);
            } else {
                Logger.LogError("Failed to create multi-axis controller dictionary.");
            }

            GC.KeepAlive(multiAxisDict);
        } else {
            Logger.LogError("Failed to create array.");
        }

        // The array can hold up to three dictionaries, one per usage, and a device matches if it
        // satisfies any of them.
        IOHidNative.IOHIDManagerSetDeviceMatchingMultiple(hidManager, deviceMatching);
        GC.KeepAlive(deviceMatching);
        // Releases this method's own Create reference to the array.
        CoreFoundation.CFRelease(deviceMatching);

        // Register callbacks
        deviceMatchingCallback = OnDeviceMatching;
        deviceRemovalCallback = OnDeviceRemoval;
        // The id is carried through the pointer-sized context. For example, id 7 becomes IntPtr 7
        // and the callback turns it back into 7 with ToInt32.
        IOHidNative.IOHIDManagerRegisterDeviceMatchingCallback(hidManager, Marshal.GetFunctionPointerForDelegate(deviceMatchingCallback), new IntPtr((int)instanceId)); // register device matching callback
        IOHidNative.IOHIDManagerRegisterDeviceRemovalCallback(hidManager, Marshal.GetFunctionPointerForDelegate(deviceRemovalCallback), new IntPtr((int)instanceId)); // register device removal callback

        // CFRunLoopGetCurrent returns a reference this code does not own, so it is retained to
        // stay valid until it is unscheduled. Callbacks then fire only on this thread's run loop
        // while it runs in default mode.
        runLoop = CoreFoundation.CFRetain(CoreFoundation.CFRunLoopGetCurrent());
        IOHidNative.IOHIDManagerScheduleWithRunLoop(hidManager, runLoop, CoreFoundation.kCFRunLoopDefaultMode);
        // Opening comes after callback registration and scheduling, so devices that are already
        // connected are also reported through the matching callback.
        IOHidNative.IOHIDManagerOpen(hidManager, kIOHIDOptionsTypeNone);

        initialized = true;

    }

    private void Deinitialize() {

        // A second call does nothing, and Initialize can run again afterwards because it checks
        // the same flag.
        if(!initialized) return; // not initialized

        // Close IOHIDManager
        IOHidNative.IOHIDManagerClose(hidManager, kIOHIDOptionsTypeNone);

        // Unregister device callbacks
        IOHidNative.IOHIDManagerRegisterDeviceMatchingCallback(hidManager, IntPtr.Zero, IntPtr.Zero);
        IOHidNative.IOHIDManagerRegisterDeviceRemovalCallback(hidManager, IntPtr.Zero, IntPtr.Zero);

        // Unscheduled before the release, which balances the CFRetain in Initialize.
        IOHidNative.IOHIDManagerUnscheduleFromRunLoop(hidManager, runLoop, CoreFoundation.kCFRunLoopDefaultMode);
        CoreFoundation.CFRelease(runLoop);
        CoreFoundation.CFRelease(hidManager);
        hidManager = IntPtr.Zero;

        initialized = false;
    }

    // Called when a device is added (detected).
    [MonoPInvokeCallback(typeof(DeviceMatchingCallback))]
    private static void OnDeviceMatching(IntPtr inContext, int inResult, nint inSender, nint inIOHIDDeviceRef) {
        HidDeviceMonitor controllers;
        // The lookup fails once the instance has been unregistered, and the notification is then
        // dropped.
        if(!ObjectInstanceTracker.Default.TryGetInstance((uint)inContext.ToInt32(), out controllers)) return;
        // The device reference is not passed on, so the manager has to work out the change itself.
        controllers.joystickManager.OnJoystickAttached();
    }
    // Called when a device is removed.
    [MonoPInvokeCallback(typeof(DeviceRemovalCallback))]
    private static void OnDeviceRemoval(IntPtr inContext, int inResult, nint inSender, nint inIOHIDDeviceRef) {
        HidDeviceMonitor controllers;
        if(!ObjectInstanceTracker.Default.TryGetInstance((uint)inContext.ToInt32(), out controllers)) return;
        controllers.joystickManager.OnJoystickDetached();
    }

    private nint CreateMatchingDictionary(uint inUsagePage, uint inUsage) {
        // The caller owns the returned dictionary and releases it after appending it to the
        // matching array.
        nint dict = CoreFoundation.CFDictionaryCreateMutable(CoreFoundation.kCFAllocatorDefault, (CFIndex)0, CoreFoundation.kCFTypeDictionaryKeyCallBacks, CoreFoundation.kCFTypeDictionaryValueCallBacks);
        // The values are pinned so CFNumberCreate reads them from a fixed address; the handles are
        // freed once both numbers are created.
        GCHandle upg = GCHandle.Alloc(inUsagePage, GCHandleType.Pinned);
        GCHandle ug = GCHandle.Alloc(inUsage, GCHandleType.Pinned);

        // The page value (upg) goes into upgPtr and the usage value (ug) goes into ugPtr. The
        // CFNumberCreate calls below use them in that pairing.
        nint upgPtr = upg.AddrOfPinnedObject();
        nint ugPtr = ug.AddrOfPinnedObject();

        if(dict != IntPtr.Zero) {
            // A zero page leaves the dictionary empty, and a usage is added only when a page was
            // added and the usage is nonzero. For example, (1, 5) yields page 1 with usage 5,
            // while (1, 0) yields page 1 only.
            if(inUsagePage > 0) {
                nint num = CoreFoundation.CFNumberCreate(CoreFoundation.kCFAllocatorDefault, kCFNumberIntType, upgPtr);

                if(num != IntPtr.Zero) {
                    // The dictionary retains the number, so releasing the local reference is
                    // balanced.
                    CoreFoundation.CFDictionarySetValue(dict, (nint)HidDictionaryKey.UsagePageKey, num);
                    CoreFoundation.CFRelease(num);

                    if(inUsage > 0) {
                        nint numUsage = CoreFoundation.CFNumberCreate(CoreFoundation.kCFAllocatorDefault, kCFNumberIntType, ugPtr);

                        if(numUsage != IntPtr.Zero) {
                            CoreFoundation.CFDictionarySetValue(dict, (nint)HidDictionaryKey.UsageKey, numUsage);
                            CoreFoundation.CFRelease(numUsage);
                        } else {
                            Logger.LogError("CFNumberCreate(usage) failed.");
                        }
                    }
                } else {
                    Logger.LogError("CFNumberCreate(usage page) failed.");
                }
            }
        } else {
            Logger.LogError("CFDictionaryCreateMutable failed.");
        }

        upg.Free();
        ug.Free();

        GC.KeepAlive(upgPtr);
        GC.KeepAlive(ugPtr);

        upgPtr = IntPtr.Zero;
        ugPtr = IntPtr.Zero;

        // This is zero if CFDictionaryCreateMutable failed, and Initialize checks for that before
        // appending.
        return dict;
    }


    /// <summary>
    /// Cdecl is used for both delegates because IOKit invokes them as C callbacks that receive the
    /// registered context, an IOReturn result, the sender and the device reference.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DeviceRemovalCallback(IntPtr inContext, IOReturn inResult, IntPtr inSender, IOHIDDeviceRef inIOHIDDeviceRef);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    private delegate void DeviceMatchingCallback(IntPtr inContext, IOReturn inResult, IntPtr inSender, IOHIDDeviceRef inIOHIDDeviceRef);
}
