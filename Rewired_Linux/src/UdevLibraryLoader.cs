/*
 * At startup the class picks one libudev binding set, and every later call goes through it. The
 * static constructor tries each backend's open call and records the first that runs. Each public
 * method then switches on that stored kind and calls the matching backend, or returns a fixed
 * empty value when none was found. Methods whose names exist only on UdevBackendBase reach its
 * throwing stub whichever backend is active, so they return a value only when no library loaded.
 * FindParentBySubsystem uses DeviceGetParent, DeviceGetSubsystem and DeviceGetDevtype to walk up a
 * device's ancestors.
 */
using System;
using System.Runtime.InteropServices;

internal static class UdevLibraryLoader {
    /// <summary>
    /// This is exposed so that callers can marshal strings with the same character set.
    /// </summary>
    public const CharSet LibraryCharSet = CharSet.Unicode;
    /// <summary>
    /// This is written only in the static constructor and never changes afterward. Every call in
    /// the process goes to the same backend.
    /// </summary>
    static readonly UdevBackendKind activeBackend;

    /// <summary>
    /// None is 0, so this is also the value before the probe succeeds. Every switch below treats it
    /// as the default branch.
    /// </summary>
    enum UdevBackendKind : int {
        None = 0,
        /// <summary>
        /// The numbers only label the kinds. Priority comes from the probe order, not from these
        /// values, so Secondary (2) is still tried last.
        /// </summary>
        Primary = 1,
        Secondary = 2,
        Fallback = 3
    }

    /// <summary>
    /// Runs once, before first use of any member. It probes the backends in the order Primary,
    /// Fallback, Secondary and keeps the first whose open call does not throw. Moving a block
    /// changes which library wins when several are installed.
    /// </summary>
    static UdevLibraryLoader() {
        // Assigned first so the field is None if all three probes throw. A static readonly field
        // can be written only in this constructor.
        activeBackend = UdevBackendKind.None;

        // Failure is signalled only by an exception from the call, such as a missing library or
        // entry point. A zero handle still counts as a working backend.
        try {
            // The handle is opened only to prove the call can be made, so it is closed again at
            // once. The loader keeps no handle of its own.
            IntPtr library = PrimaryUdevBackend.OpenLibrary();
            // A throw from CloseLibrary is inside the same try, so it also makes the probe fall
            // through to the next backend.
            if (library != IntPtr.Zero) {
                PrimaryUdevBackend.CloseLibrary(library);
            }
            // Reached only when both native calls returned, so the kind is recorded only after the
            // library and both symbols are proven to load.
            activeBackend = UdevBackendKind.Primary;
        } catch {

            // The bare catch swallows every exception type, such as DllNotFoundException or
            // EntryPointNotFoundException, without looking at it.
            try {
                IntPtr library = FallbackUdevBackend.OpenLibrary();
                if (library != IntPtr.Zero) {
                    FallbackUdevBackend.CloseLibrary(library);
                }
                // Fallback wins only when libudev.so.1 failed and libudev.so.0 loads.
                activeBackend = UdevBackendKind.Fallback;
            } catch {

                try {
                    IntPtr library = SecondaryUdevBackend.OpenLibrary();
                    if (library != IntPtr.Zero) {
                        SecondaryUdevBackend.CloseLibrary(library);
                    }
                    // Reached only when both versioned names failed. The unversioned name is the
                    // last resort.
                    activeBackend = UdevBackendKind.Secondary;
                } catch {
                    // After this message activeBackend stays None, and every forwarder returns its
                    // empty value instead of calling native code.
                    Rewired.Logger.Log("Libudev was not found! This is a required dependency.");
                }
            }
        }
    }

    /// <summary>
    /// Every forwarder below follows the same pattern: dispatch on activeBackend and return a fixed
    /// default when it is None.
    /// </summary>
    public static IntPtr ResolveSymbol(IntPtr handle) {
        // No backend redeclares ResolveSymbol, so every backend case reaches the UdevBackendBase
        // stub and throws NotSupportedException. Only the None branch returns normally.
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.ResolveSymbol(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.ResolveSymbol(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.ResolveSymbol(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// With no backend, this and the other void forwarders return silently, so release calls never
    /// fail for that reason.
    /// </summary>
    public static void CloseLibrary(IntPtr handle) {
        // Reaches udev_unref in the chosen library. Pass it a context from OpenLibrary, which uses
        // the same backend, so a context never crosses library versions.
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                PrimaryUdevBackend.CloseLibrary(handle);
                return;
            case UdevBackendKind.Secondary:
                SecondaryUdevBackend.CloseLibrary(handle);
                return;
            case UdevBackendKind.Fallback:
                FallbackUdevBackend.CloseLibrary(handle);
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// This reopens the library through the chosen backend on each call. The constructor's probe
    /// handle was already closed.
    /// </summary>
    public static IntPtr OpenLibrary() {
        // With no backend the caller gets IntPtr.Zero, the same value udev_new gives on failure,
        // so a single null check covers both cases.
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.OpenLibrary();
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.OpenLibrary();
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.OpenLibrary();
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// -1 is the no-backend result for every int-returning forwarder. Callers cannot tell it apart
    /// from a native -1.
    /// </summary>
    public static int GetDeviceFlags(IntPtr handle) {
        // Only the inherited stub backs this name. With a library loaded it throws
        // NotSupportedException, and -1 comes back only when none loaded.
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceFlags(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceFlags(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceFlags(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// With no backend the call is silently ignored. With one, the UdevBackendBase stub throws
    /// NotSupportedException, because no backend declares this name.
    /// </summary>
    public static void SetDeviceProperty(IntPtr handle, int value) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                PrimaryUdevBackend.SetDeviceProperty(handle, value);
                return;
            case UdevBackendKind.Secondary:
                SecondaryUdevBackend.SetDeviceProperty(handle, value);
                return;
            case UdevBackendKind.Fallback:
                FallbackUdevBackend.SetDeviceProperty(handle, value);
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// default(NativeString) is the no-backend result for every NativeString-returning forwarder.
    /// </summary>
    public static NativeString GetDeviceEntry(IntPtr handle) {
        // The base stub backs this for every kind, so an active backend throws
        // NotSupportedException here instead of returning a string.
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceEntry(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceEntry(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceEntry(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Dispatch and stub behaviour match GetDeviceEntry: NotSupportedException with a backend,
    /// default(NativeString) without one.
    /// </summary>
    public static NativeString FetchDeviceEntry(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.FetchDeviceEntry(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.FetchDeviceEntry(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.FetchDeviceEntry(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Another NativeString forwarder that only the base stub resolves. Callers get
    /// default(NativeString) only when no library loaded.
    /// </summary>
    public static NativeString ReadDeviceEntry(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.ReadDeviceEntry(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.ReadDeviceEntry(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.ReadDeviceEntry(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// DeviceGetParent is bound to udev_device_get_parent and is what FindParentBySubsystem uses.
    /// This name, unlike it, reaches only the throwing stub.
    /// </summary>
    public static IntPtr GetParentDevice(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetParentDevice(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetParentDevice(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetParentDevice(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Both handles are forwarded unchanged. With a backend loaded, the base stub throws before
    /// reading either one.
    /// </summary>
    public static void LinkDevice(IntPtr handle, IntPtr other) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                PrimaryUdevBackend.LinkDevice(handle, other);
                return;
            case UdevBackendKind.Secondary:
                SecondaryUdevBackend.LinkDevice(handle, other);
                return;
            case UdevBackendKind.Fallback:
                FallbackUdevBackend.LinkDevice(handle, other);
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Returns a raw pointer rather than a NativeString. The None branch gives IntPtr.Zero, and any
    /// loaded backend reaches the throwing stub.
    /// </summary>
    public static IntPtr GetDeviceName(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceName(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceName(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceName(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Bound to udev_enumerate_unref. Call it once per EnumerateNew result, after the last use of
    /// any list entry or name taken from it, because those are freed with the enumerator.
    /// </summary>
    public static void EnumerateUnref(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                PrimaryUdevBackend.EnumerateUnref(handle);
                return;
            case UdevBackendKind.Secondary:
                SecondaryUdevBackend.EnumerateUnref(handle);
                return;
            case UdevBackendKind.Fallback:
                FallbackUdevBackend.EnumerateUnref(handle);
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Reaches only the UdevBackendBase stub, so it throws NotSupportedException whenever a backend
    /// is active.
    /// </summary>
    public static IntPtr CreateDevice(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.CreateDevice(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.CreateDevice(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.CreateDevice(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Bound to udev_enumerate_new, which takes the context from OpenLibrary. IntPtr.Zero here
    /// means either no backend or a native failure, and the two cannot be told apart.
    /// </summary>
    public static IntPtr EnumerateNew(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.EnumerateNew(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.EnumerateNew(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.EnumerateNew(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// name goes as a managed string to the base stub, which throws whenever a backend is loaded.
    /// The method returns -1 only when there is no backend.
    /// </summary>
    public static int FindDeviceProperty(IntPtr handle, string name) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.FindDeviceProperty(handle, name);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.FindDeviceProperty(handle, name);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.FindDeviceProperty(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// DeviceGetSysattrValue is the one bound to udev_device_get_sysattr_value. This int-returning
    /// name has only the throwing stub behind it.
    /// </summary>
    public static int GetDeviceSysattr(IntPtr handle, string name) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceSysattr(handle, name);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceSysattr(handle, name);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceSysattr(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// With no backend the -1 result looks like a native error code. With one, the base stub throws
    /// and nothing is written.
    /// </summary>
    public static int SetDeviceSysattr(IntPtr handle, string name, string value) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.SetDeviceSysattr(handle, name, value);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.SetDeviceSysattr(handle, name, value);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.SetDeviceSysattr(handle, name, value);
            default:
                return -1;
        }
    }

    /// <summary>
    /// It catches nothing: a loaded backend reaches the stub and the NotSupportedException reaches
    /// the caller.
    /// </summary>
    public static int TrySetDeviceSysattr(IntPtr handle, string name, string value) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.TrySetDeviceSysattr(handle, name, value);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.TrySetDeviceSysattr(handle, name, value);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.TrySetDeviceSysattr(handle, name, value);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Neither name nor value is read before the stub throws. The method returns -1 only when there
    /// is no backend.
    /// </summary>
    public static int ReadDeviceValue(IntPtr handle, string name, string value) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.ReadDeviceValue(handle, name, value);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.ReadDeviceValue(handle, name, value);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.ReadDeviceValue(handle, name, value);
            default:
                return -1;
        }
    }

    /// <summary>
    /// The only value this can return is -1, when no backend loaded. Otherwise the base stub
    /// throws.
    /// </summary>
    public static int FindDeviceAttribute(IntPtr handle, string name) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.FindDeviceAttribute(handle, name);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.FindDeviceAttribute(handle, name);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.FindDeviceAttribute(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Both handles go unchanged to the base stub, which throws when a backend is loaded. Only the
    /// None branch returns, and it returns -1.
    /// </summary>
    public static int CompareDevices(IntPtr handle, IntPtr other) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.CompareDevices(handle, other);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.CompareDevices(handle, other);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.CompareDevices(handle, other);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Returns -1 without a backend. Otherwise the inherited stub throws NotSupportedException,
    /// because no libudev entry point is declared under this name.
    /// </summary>
    public static int GetDeviceNumber(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceNumber(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceNumber(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceNumber(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Bound to udev_enumerate_add_match_subsystem. Call it before EnumerateScanDevices, because
    /// the scan applies the matches present at that moment. It returns 0 on success.
    /// </summary>
    public static int AddMatchSubsystem(IntPtr handle, string name) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.AddMatchSubsystem(handle, name);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.AddMatchSubsystem(handle, name);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.AddMatchSubsystem(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Bound to udev_enumerate_add_match_sysname. When a subsystem match is also set, a device must
    /// satisfy both to be listed.
    /// </summary>
    public static int EnumerateAddMatchSysname(IntPtr handle, string name) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.EnumerateAddMatchSysname(handle, name);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.EnumerateAddMatchSysname(handle, name);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.EnumerateAddMatchSysname(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Takes a name like the sysattr forwarders do, but it has no declared entry point and reaches
    /// the throwing base stub whenever a backend is loaded.
    /// </summary>
    public static int GetDeviceDriver(IntPtr handle, string name) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceDriver(handle, name);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceDriver(handle, name);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceDriver(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Bound to udev_enumerate_scan_devices. The -1 default without a backend is negative like a
    /// native errno failure, so one less-than-zero check covers both.
    /// </summary>
    public static int EnumerateScanDevices(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.EnumerateScanDevices(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.EnumerateScanDevices(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.EnumerateScanDevices(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Only the base stub backs this, so no device number is ever read from libudev. The method
    /// returns -1 only when no library loaded.
    /// </summary>
    public static int GetDeviceMinor(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceMinor(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceMinor(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceMinor(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Bound to udev_enumerate_get_list_entry. IntPtr.Zero means either no backend or an empty
    /// scan, and in both cases a ListEntryGetNext loop never starts.
    /// </summary>
    public static IntPtr EnumerateGetListEntry(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.EnumerateGetListEntry(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.EnumerateGetListEntry(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.EnumerateGetListEntry(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Returns IntPtr.Zero without a backend. With one, the base stub throws NotSupportedException
    /// because no backend declares this name.
    /// </summary>
    public static IntPtr GetDeviceSeatId(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceSeatId(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceSeatId(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceSeatId(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Bound to udev_device_unref. Call it once for each DeviceNewFromSyspath or
    /// MonitorReceiveDevice result, but never pass it a parent from DeviceGetParent, because the
    /// child owns that parent.
    /// </summary>
    public static void ForgetDevice(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                PrimaryUdevBackend.ForgetDevice(handle);
                return;
            case UdevBackendKind.Secondary:
                SecondaryUdevBackend.ForgetDevice(handle);
                return;
            case UdevBackendKind.Fallback:
                FallbackUdevBackend.ForgetDevice(handle);
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Bound to no monitor call. MonitorNewFromNetlink is the forwarder that creates a monitor,
    /// while this one throws when a backend is loaded.
    /// </summary>
    public static IntPtr GetDeviceMonitor(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceMonitor(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceMonitor(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceMonitor(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Bound to udev_device_new_from_syspath. The syspath read through ListEntryGetName from an
    /// enumerator entry fits this name parameter. Each result needs one ForgetDevice.
    /// </summary>
    public static IntPtr DeviceNewFromSyspath(IntPtr handle, string name) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.DeviceNewFromSyspath(handle, name);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.DeviceNewFromSyspath(handle, name);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.DeviceNewFromSyspath(handle, name);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// kind is passed through unchanged as a char. How it is marshalled depends on the backend
    /// declarations.
    /// </summary>
    public static IntPtr AddMonitorFilter(IntPtr handle, char kind, IntPtr filter) {
        // The base stub throws whatever kind and filter are. Only the None branch returns, and it
        // returns IntPtr.Zero.
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.AddMonitorFilter(handle, kind, filter);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.AddMonitorFilter(handle, kind, filter);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.AddMonitorFilter(handle, kind, filter);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// name and value reach the base stub untouched. With a backend it throws; without one it
    /// returns IntPtr.Zero.
    /// </summary>
    public static IntPtr GetDeviceByAttribute(IntPtr handle, string name, string value) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceByAttribute(handle, name, value);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceByAttribute(handle, name, value);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceByAttribute(handle, name, value);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Reaches only the throwing stub. The ancestor walk in this class goes through DeviceGetParent
    /// instead.
    /// </summary>
    public static IntPtr GetDeviceParentKey(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceParentKey(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceParentKey(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceParentKey(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Bound to udev_device_get_parent. The parent belongs to the child and stays valid only while
    /// the child does, so it is never released separately. IntPtr.Zero marks the top of the chain.
    /// </summary>
    public static IntPtr DeviceGetParent(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.DeviceGetParent(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.DeviceGetParent(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.DeviceGetParent(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// This forwards to FindParentBySubsystem and has the same null, blank and no-match rules.
    /// </summary>
    public static IntPtr FindDeviceBySubsystem(IntPtr handle, string subsystem, string devType) {
        // The result is an ancestor, never handle itself. It is owned by handle's chain, so it
        // must not be passed to ForgetDevice and is valid only while handle lives.
        return FindParentBySubsystem(handle, subsystem, devType);
    }

    /// <summary>
    /// Walks the chain of devices from handle via DeviceGetParent and returns the first whose
    /// subsystem matches. If devType is given, the device type must match too. Both comparisons are
    /// ordinal and ignore case. The result is IntPtr.Zero when nothing matches or when the chain
    /// ends.
    /// </summary>
    static IntPtr FindParentBySubsystem(IntPtr handle, string subsystem, string devType) {
        // A zero handle returns IntPtr.Zero before the subsystem argument is checked. A blank
        // subsystem with a zero handle therefore does not throw.
        if (handle == IntPtr.Zero) {
            return IntPtr.Zero;
        }
        // Both null and an empty string throw here, and the message is the exception's
        // parameter-name argument.
        if (string.IsNullOrEmpty(subsystem)) {
            throw new ArgumentNullException("subsystem cannot be blank.");
        }

        try {
            // Example: an input event device has three parents: an input device, a USB interface
            // and a USB device. For subsystem "usb" and devType "usb_device", the walk skips the
            // first parent on subsystem and the second on device type, then returns the third.
            IntPtr current = handle;

            // The first DeviceGetParent call moves past handle, so the starting device itself is
            // never tested against the filter.
            while ((current = DeviceGetParent(current)) != IntPtr.Zero) {
                // An exception while reading one device skips only that device, and the walk goes
                // on to the next one.
                try {
                    // The explicit conversion turns the NativeString into a managed string.
                    // Without a backend the loop never starts, so this runs only when a library is
                    // loaded.
                    string currentSubsystem = (string)DeviceGetSubsystem(current);

                    // Devices that report no subsystem are skipped rather than compared.
                    if (string.IsNullOrEmpty(currentSubsystem)) {
                        continue;
                    }
                    // The comparison is ordinal and case-insensitive: "USB" matches "usb", and no
                    // culture rules apply.
                    if (!subsystem.Equals(currentSubsystem, StringComparison.OrdinalIgnoreCase)) {
                        continue;
                    }
                    // A null or empty devType matches any device type, so the first subsystem
                    // match is returned.
                    if (string.IsNullOrEmpty(devType)) {
                        return current;
                    }

                    // The device type is read only after the subsystem has matched, which saves a
                    // native call per device that does not match.
                    string currentDevType = (string)DeviceGetDevtype(current);

                    // A device that reports no type gives null here, and null never equals a
                    // non-empty devType, so the walk continues to the next parent.
                    if (devType.Equals(currentDevType, StringComparison.OrdinalIgnoreCase)) {
                        return current;
                    }
                } catch {}
            }
        } catch {}

        // Reached when the chain ends without a match, or when an exception escapes the inner
        // catch. One example is a throw from DeviceGetParent in the loop condition.
        return IntPtr.Zero;
    }

    /// <summary>
    /// A NativeString forwarder with no native binding: the stub throws whenever a backend is
    /// loaded.
    /// </summary>
    public static NativeString GetDeviceDetail(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceDetail(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceDetail(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceDetail(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Bound to udev_device_get_subsystem. The string lives inside the device and is freed with it,
    /// so read it before releasing the device.
    /// </summary>
    public static NativeString DeviceGetSubsystem(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.DeviceGetSubsystem(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.DeviceGetSubsystem(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.DeviceGetSubsystem(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Bound to udev_device_get_devtype. Many devices report none, and FindParentBySubsystem calls
    /// this only after a subsystem match.
    /// </summary>
    public static NativeString DeviceGetDevtype(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.DeviceGetDevtype(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.DeviceGetDevtype(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.DeviceGetDevtype(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Bound to udev_device_get_syspath. The result is the full /sys path, which
    /// DeviceNewFromSyspath accepts to open the same device again.
    /// </summary>
    public static NativeString DeviceGetSyspath(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.DeviceGetSyspath(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.DeviceGetSyspath(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.DeviceGetSyspath(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Bound to udev_device_get_sysname, the last component of the syspath. Without a backend it
    /// returns default(NativeString).
    /// </summary>
    public static NativeString DeviceGetSysname(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.DeviceGetSysname(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.DeviceGetSysname(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.DeviceGetSysname(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Bound to udev_device_get_devpath, which is the syspath without the sysfs mount point.
    /// </summary>
    public static NativeString DeviceGetDevpath(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.DeviceGetDevpath(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.DeviceGetDevpath(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.DeviceGetDevpath(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Bound to udev_device_get_devnode. Devices with no /dev entry return a native null.
    /// </summary>
    public static NativeString DeviceGetDevnode(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.DeviceGetDevnode(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.DeviceGetDevnode(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.DeviceGetDevnode(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Bound to udev_device_get_is_initialized. A caller that tests for non-zero treats the -1
    /// no-backend default as initialized.
    /// </summary>
    public static int DeviceGetIsInitialized(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.DeviceGetIsInitialized(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.DeviceGetIsInitialized(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.DeviceGetIsInitialized(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Only the base stub stands behind this name. IntPtr.Zero is returned only when no library
    /// loaded.
    /// </summary>
    public static IntPtr GetDeviceOwner(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceOwner(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceOwner(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceOwner(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// With any backend this throws NotSupportedException through the base stub. Otherwise it
    /// returns IntPtr.Zero.
    /// </summary>
    public static IntPtr GetDeviceHandleKey(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceHandleKey(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceHandleKey(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceHandleKey(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The stub throws with any backend loaded. The context used elsewhere comes from OpenLibrary,
    /// not from a device.
    /// </summary>
    public static IntPtr GetDeviceContext(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceContext(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceContext(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceContext(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Bound to udev_device_get_property_value. Keys such as "ID_INPUT_JOYSTICK" are matched
    /// exactly, and a missing key yields a native null.
    /// </summary>
    public static NativeString DeviceGetPropertyValue(IntPtr handle, string name) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.DeviceGetPropertyValue(handle, name);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.DeviceGetPropertyValue(handle, name);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.DeviceGetPropertyValue(handle, name);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// DeviceGetDevnode is the one bound to udev_device_get_devnode. This one reaches only the
    /// throwing stub.
    /// </summary>
    public static NativeString GetDeviceNode(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceNode(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceNode(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceNode(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Stub-backed: IntPtr.Zero without a backend, NotSupportedException with one.
    /// </summary>
    public static IntPtr GetDeviceLink(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceLink(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceLink(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceLink(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Bound to udev_device_get_action. It is set for devices from MonitorReceiveDevice, for
    /// example "add" or "remove", and is a native null for enumerated devices.
    /// </summary>
    public static NativeString DeviceGetAction(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.DeviceGetAction(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.DeviceGetAction(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.DeviceGetAction(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Bound to udev_device_get_sysattr_value, which reads a file in the device's sysfs directory.
    /// name is a file name such as "idVendor".
    /// </summary>
    public static NativeString DeviceGetSysattrValue(IntPtr handle, string name) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.DeviceGetSysattrValue(handle, name);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.DeviceGetSysattrValue(handle, name);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.DeviceGetSysattrValue(handle, name);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Throws through the base stub whenever a backend is active. IntPtr.Zero comes back only with
    /// none.
    /// </summary>
    public static IntPtr GetDeviceSeat(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceSeat(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceSeat(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceSeat(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Returns IntPtr, not a number. The stub throws when a backend is loaded, so the IntPtr.Zero
    /// default is the only value ever returned.
    /// </summary>
    public static IntPtr GetDeviceSeqnum(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceSeqnum(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceSeqnum(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceSeqnum(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Differs from DeviceGetDevnode in return type and binding: this one returns IntPtr and
    /// reaches only the stub.
    /// </summary>
    public static IntPtr GetDeviceDevnode(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceDevnode(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceDevnode(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceDevnode(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// The int result is never a native value: the call either throws through the stub or returns
    /// -1.
    /// </summary>
    public static int GetDeviceUsec(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceUsec(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceUsec(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceUsec(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Bound to udev_list_entry_get_next. A walk starts from EnumerateGetListEntry and stops at
    /// IntPtr.Zero. Every call returns IntPtr.Zero when there is no backend, so such a loop ends at
    /// once.
    /// </summary>
    public static IntPtr ListEntryGetNext(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.ListEntryGetNext(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.ListEntryGetNext(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.ListEntryGetNext(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Unlike DeviceGetSysname, this takes a name argument, and only the throwing stub stands
    /// behind it.
    /// </summary>
    public static IntPtr GetDeviceSysname(IntPtr handle, string name) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceSysname(handle, name);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceSysname(handle, name);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceSysname(handle, name);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Bound to udev_list_entry_get_name. The string belongs to the enumerator and is freed by
    /// EnumerateUnref, so convert it before that call.
    /// </summary>
    public static NativeString ListEntryGetName(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.ListEntryGetName(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.ListEntryGetName(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.ListEntryGetName(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Stub-backed. DeviceGetSubsystem is the bound subsystem reader that FindParentBySubsystem
    /// uses.
    /// </summary>
    public static NativeString GetDeviceSubsystemEntry(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceSubsystemEntry(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceSubsystemEntry(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceSubsystemEntry(handle);
            default:
                return default(NativeString);
        }
    }

    /// <summary>
    /// Throws NotSupportedException with any backend and returns IntPtr.Zero without one.
    /// </summary>
    public static IntPtr GetDeviceUdevId(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceUdevId(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceUdevId(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceUdevId(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Releases nothing: it returns when there is no backend and throws through the stub when there
    /// is one. Devices are released through ForgetDevice.
    /// </summary>
    public static void ReleaseDeviceHandle(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                PrimaryUdevBackend.ReleaseDeviceHandle(handle);
                return;
            case UdevBackendKind.Secondary:
                SecondaryUdevBackend.ReleaseDeviceHandle(handle);
                return;
            case UdevBackendKind.Fallback:
                FallbackUdevBackend.ReleaseDeviceHandle(handle);
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// Stub-backed like its neighbours, and IntPtr.Zero is its only possible return value.
    /// </summary>
    public static IntPtr GetDeviceSyspathHandle(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceSyspathHandle(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceSyspathHandle(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceSyspathHandle(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Bound to udev_monitor_new_from_netlink. name picks the event source, "udev" or "kernel", and
    /// ReleaseDeviceMonitor releases the monitor.
    /// </summary>
    public static IntPtr MonitorNewFromNetlink(IntPtr handle, string name) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.MonitorNewFromNetlink(handle, name);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.MonitorNewFromNetlink(handle, name);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.MonitorNewFromNetlink(handle, name);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Unlike DeviceNewFromSyspath, this has no binding. With a backend loaded the path is never
    /// opened and the stub throws.
    /// </summary>
    public static IntPtr OpenDeviceBySyspath(IntPtr handle, string path) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.OpenDeviceBySyspath(handle, path);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.OpenDeviceBySyspath(handle, path);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.OpenDeviceBySyspath(handle, path);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Bound to udev_monitor_enable_receiving. Call it after the filter forwarders and before
    /// polling the MonitorGetFd value. Negative results, including the -1 default, mean failure.
    /// </summary>
    public static int MonitorEnableReceiving(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.MonitorEnableReceiving(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.MonitorEnableReceiving(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.MonitorEnableReceiving(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// value never reaches native code: the stub throws with a backend, and -1 is returned without
    /// one.
    /// </summary>
    public static int SetDeviceOption(IntPtr handle, int value) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.SetDeviceOption(handle, value);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.SetDeviceOption(handle, value);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.SetDeviceOption(handle, value);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Bound to udev_monitor_get_fd. Without a backend it returns -1, which is never a valid file
    /// descriptor.
    /// </summary>
    public static int MonitorGetFd(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.MonitorGetFd(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.MonitorGetFd(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.MonitorGetFd(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Bound to udev_monitor_receive_device. Call it once the descriptor is readable. Each non-zero
    /// result is a new device reference to pass to ForgetDevice.
    /// </summary>
    public static IntPtr MonitorReceiveDevice(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.MonitorReceiveDevice(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.MonitorReceiveDevice(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.MonitorReceiveDevice(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Bound to udev_monitor_filter_add_match_subsystem_devtype. value is the device type and may
    /// be null to accept every type in the subsystem, for example subsystem "input" with null.
    /// </summary>
    public static int MonitorFilterAddMatchSubsystemDevtype(IntPtr handle, string name, string value) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.MonitorFilterAddMatchSubsystemDevtype(handle, name, value);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.MonitorFilterAddMatchSubsystemDevtype(handle, name, value);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.MonitorFilterAddMatchSubsystemDevtype(handle, name, value);
            default:
                return -1;
        }
    }

    /// <summary>
    /// name is ignored by the throwing stub, so with a backend loaded no index is produced.
    /// </summary>
    public static int GetDevicePropertyIndex(IntPtr handle, string name) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDevicePropertyIndex(handle, name);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDevicePropertyIndex(handle, name);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDevicePropertyIndex(handle, name);
            default:
                return -1;
        }
    }

    /// <summary>
    /// The stub throws when a backend is loaded, so -1 is the only count ever returned.
    /// </summary>
    public static int GetDeviceCount(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceCount(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceCount(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceCount(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Same stub-backed behaviour as GetDeviceCount: -1 without a backend and NotSupportedException
    /// with one.
    /// </summary>
    public static int GetDeviceFlagCount(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceFlagCount(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceFlagCount(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceFlagCount(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Reaches only the throwing stub whichever backend kind is active.
    /// </summary>
    public static IntPtr GetDeviceLinks(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceLinks(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceLinks(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceLinks(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Bound to udev_monitor_unref. It also closes the monitor's descriptor, so stop polling the
    /// MonitorGetFd value first.
    /// </summary>
    public static void ReleaseDeviceMonitor(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                PrimaryUdevBackend.ReleaseDeviceMonitor(handle);
                return;
            case UdevBackendKind.Secondary:
                SecondaryUdevBackend.ReleaseDeviceMonitor(handle);
                return;
            case UdevBackendKind.Fallback:
                FallbackUdevBackend.ReleaseDeviceMonitor(handle);
                return;
            default:
                return;
        }
    }

    /// <summary>
    /// With a backend active the base stub throws. IntPtr.Zero is returned only with none.
    /// </summary>
    public static IntPtr GetDeviceDriverHandle(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceDriverHandle(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceDriverHandle(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceDriverHandle(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Stub-backed: no sysattr is read here, unlike DeviceGetSysattrValue.
    /// </summary>
    public static IntPtr GetDeviceSysattrHandle(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceSysattrHandle(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceSysattrHandle(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceSysattrHandle(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Returns -1 without a backend and throws NotSupportedException with one.
    /// </summary>
    public static int GetDeviceAccess(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceAccess(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceAccess(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceAccess(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// The stub throws with any backend, so -1 is the only result a caller can see.
    /// </summary>
    public static int GetDeviceMode(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceMode(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceMode(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceMode(handle);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Both handles are forwarded unread to the stub, which throws when a backend is loaded.
    /// </summary>
    public static int CompareDeviceNumbers(IntPtr handle, IntPtr other) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.CompareDeviceNumbers(handle, other);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.CompareDeviceNumbers(handle, other);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.CompareDeviceNumbers(handle, other);
            default:
                return -1;
        }
    }

    /// <summary>
    /// buffer and length are passed through as raw pointers, and their validity is the caller's
    /// responsibility.
    /// </summary>
    public static int ReadDeviceBuffer(IntPtr handle, IntPtr buffer, IntPtr length) {
        // The stub throws before either pointer is touched, so buffer is never written when a
        // backend is loaded. The method returns -1 only when there is no backend.
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.ReadDeviceBuffer(handle, buffer, length);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.ReadDeviceBuffer(handle, buffer, length);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.ReadDeviceBuffer(handle, buffer, length);
            default:
                return -1;
        }
    }

    /// <summary>
    /// Throws through the base stub with a backend, and returns IntPtr.Zero without one.
    /// </summary>
    public static IntPtr GetDeviceCache(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceCache(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceCache(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceCache(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Reaches only the throwing stub, and its default is IntPtr.Zero.
    /// </summary>
    public static IntPtr GetDeviceTag(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceTag(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceTag(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceTag(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// As with GetDeviceTag, only the None branch returns, and it returns IntPtr.Zero.
    /// </summary>
    public static IntPtr GetDeviceWatch(IntPtr handle) {
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceWatch(handle);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceWatch(handle);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceWatch(handle);
            default:
                return IntPtr.Zero;
        }
    }

    /// <summary>
    /// Unlike the other forwarders, this takes no device handle first. The string comes first and
    /// the two pointers follow.
    /// </summary>
    public static int GetDeviceStatusCode(string name, IntPtr first, IntPtr second) {
        // Like the other stub-backed forwarders, this throws NotSupportedException with any
        // backend and returns -1 otherwise.
        switch (activeBackend) {
            case UdevBackendKind.Primary:
                return PrimaryUdevBackend.GetDeviceStatusCode(name, first, second);
            case UdevBackendKind.Secondary:
                return SecondaryUdevBackend.GetDeviceStatusCode(name, first, second);
            case UdevBackendKind.Fallback:
                return FallbackUdevBackend.GetDeviceStatusCode(name, first, second);
            default:
                return -1;
        }
    }

}
