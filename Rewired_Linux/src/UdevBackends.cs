/*
 * Three classes declare the same libudev P/Invoke entry points and differ only in the library name
 * they load, so the loader can use whichever one loads. All three inherit UdevBackendBase, whose
 * static stubs always throw NotSupportedException. No backend redeclares those stub names, so
 * calling one of them through any backend type reaches the stub. A library loads on the first call
 * to one of its externs, and a missing file or symbol raises an exception at that call.
 */
using System;
using System.Runtime.InteropServices;

// The libudev backends UdevLibraryLoader forwards to, one per soname. Strings go to libudev as
// UTF-8 (CharSet.Ansi on Linux).

/// <summary>
/// The forwarders no caller reaches: which libudev function each stands for cannot be told from
/// use, so none is bound.
/// </summary>
internal abstract class UdevBackendBase {
    /// <summary>
    /// Each stub ignores its arguments and throws at once, so a zero or invalid handle makes no
    /// difference.
    /// </summary>
    public static IntPtr ResolveSymbol(IntPtr handle) { throw new NotSupportedException(); }
    public static int GetDeviceFlags(IntPtr handle) { throw new NotSupportedException(); }
    public static void SetDeviceProperty(IntPtr handle, int value) { throw new NotSupportedException(); }
    /// <summary>
    /// The NativeString stubs never produce a value, because the throw comes before any string
    /// exists.
    /// </summary>
    public static NativeString GetDeviceEntry(IntPtr handle) { throw new NotSupportedException(); }
    public static NativeString FetchDeviceEntry(IntPtr handle) { throw new NotSupportedException(); }
    public static NativeString ReadDeviceEntry(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetParentDevice(IntPtr handle) { throw new NotSupportedException(); }
    public static void LinkDevice(IntPtr handle, IntPtr other) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceName(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr CreateDevice(IntPtr handle) { throw new NotSupportedException(); }
    /// <summary>
    /// String parameters are never read, so null, empty and real names all throw the same
    /// exception.
    /// </summary>
    public static int FindDeviceProperty(IntPtr handle, string name) { throw new NotSupportedException(); }
    public static int GetDeviceSysattr(IntPtr handle, string name) { throw new NotSupportedException(); }
    public static int SetDeviceSysattr(IntPtr handle, string name, string value) { throw new NotSupportedException(); }
    public static int TrySetDeviceSysattr(IntPtr handle, string name, string value) { throw new NotSupportedException(); }
    public static int ReadDeviceValue(IntPtr handle, string name, string value) { throw new NotSupportedException(); }
    public static int FindDeviceAttribute(IntPtr handle, string name) { throw new NotSupportedException(); }
    public static int CompareDevices(IntPtr handle, IntPtr other) { throw new NotSupportedException(); }
    public static int GetDeviceNumber(IntPtr handle) { throw new NotSupportedException(); }
    public static int GetDeviceDriver(IntPtr handle, string name) { throw new NotSupportedException(); }
    public static int GetDeviceMinor(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceSeatId(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceMonitor(IntPtr handle) { throw new NotSupportedException(); }
    /// <summary>
    /// kind and filter are accepted but unused, like every argument in this class.
    /// </summary>
    public static IntPtr AddMonitorFilter(IntPtr handle, char kind, IntPtr filter) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceByAttribute(IntPtr handle, string name, string value) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceParentKey(IntPtr handle) { throw new NotSupportedException(); }
    public static NativeString GetDeviceDetail(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceOwner(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceHandleKey(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceContext(IntPtr handle) { throw new NotSupportedException(); }
    public static NativeString GetDeviceNode(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceLink(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceSeat(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceSeqnum(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceDevnode(IntPtr handle) { throw new NotSupportedException(); }
    public static int GetDeviceUsec(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceSysname(IntPtr handle, string name) { throw new NotSupportedException(); }
    public static NativeString GetDeviceSubsystemEntry(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceUdevId(IntPtr handle) { throw new NotSupportedException(); }
    /// <summary>
    /// The release stubs throw too, so a handle passed here is not released.
    /// </summary>
    public static void ReleaseDeviceHandle(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceSyspathHandle(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr OpenDeviceBySyspath(IntPtr handle, string path) { throw new NotSupportedException(); }
    public static int SetDeviceOption(IntPtr handle, int value) { throw new NotSupportedException(); }
    public static int GetDevicePropertyIndex(IntPtr handle, string name) { throw new NotSupportedException(); }
    public static int GetDeviceCount(IntPtr handle) { throw new NotSupportedException(); }
    public static int GetDeviceFlagCount(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceLinks(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceDriverHandle(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceSysattrHandle(IntPtr handle) { throw new NotSupportedException(); }
    public static int GetDeviceAccess(IntPtr handle) { throw new NotSupportedException(); }
    public static int GetDeviceMode(IntPtr handle) { throw new NotSupportedException(); }
    public static int CompareDeviceNumbers(IntPtr handle, IntPtr other) { throw new NotSupportedException(); }
    /// <summary>
    /// No bytes are read from or written to buffer, and length is never checked.
    /// </summary>
    public static int ReadDeviceBuffer(IntPtr handle, IntPtr buffer, IntPtr length) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceCache(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceTag(IntPtr handle) { throw new NotSupportedException(); }
    public static IntPtr GetDeviceWatch(IntPtr handle) { throw new NotSupportedException(); }
    /// <summary>
    /// This is the only stub whose first parameter is not a handle.
    /// </summary>
    public static int GetDeviceStatusCode(string name, IntPtr first, IntPtr second) { throw new NotSupportedException(); }
}

/// <summary>libudev 1 (systemd).</summary>
internal class PrimaryUdevBackend : UdevBackendBase {
    /// <summary>
    /// This is an exact soname. The runtime loads this file on the first call to any extern below,
    /// and the loader's probe catches the exception if the file is absent.
    /// </summary>
    private const string Library = "libudev.so.1";

    /// <summary>
    /// udev_new creates a library context that holds one reference. Enumerators, monitors and
    /// devices are all created from such a context.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_new", CharSet = CharSet.Ansi)] public static extern IntPtr OpenLibrary();
    /// <summary>
    /// udev_unref drops one reference and frees the context when the count reaches zero. The void
    /// declaration discards whatever the native function returns.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_unref", CharSet = CharSet.Ansi)] public static extern void CloseLibrary(IntPtr handle);
    /// <summary>
    /// name selects the event source, such as "udev" for events after udev has processed them. The
    /// result is null on failure.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_monitor_new_from_netlink", CharSet = CharSet.Ansi)] public static extern IntPtr MonitorNewFromNetlink(IntPtr handle, string name);
    /// <summary>
    /// value is the device type. It may be null to match every type within the subsystem. The call
    /// returns 0 or a negative errno.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_monitor_filter_add_match_subsystem_devtype", CharSet = CharSet.Ansi)] public static extern int MonitorFilterAddMatchSubsystemDevtype(IntPtr handle, string name, string value);
    /// <summary>
    /// This binds the monitor socket. Add filters before it so they apply from the first event. It
    /// returns 0 on success.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_monitor_enable_receiving", CharSet = CharSet.Ansi)] public static extern int MonitorEnableReceiving(IntPtr handle);
    /// <summary>
    /// The descriptor belongs to the monitor and closes with it. Poll it for readability before
    /// calling MonitorReceiveDevice.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_monitor_get_fd", CharSet = CharSet.Ansi)] public static extern int MonitorGetFd(IntPtr handle);
    /// <summary>
    /// Returns a new device reference that the caller must release with ForgetDevice, or null when
    /// no event could be read.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_monitor_receive_device", CharSet = CharSet.Ansi)] public static extern IntPtr MonitorReceiveDevice(IntPtr handle);
    /// <summary>
    /// Releasing the monitor also closes the descriptor that MonitorGetFd returned.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_monitor_unref", CharSet = CharSet.Ansi)] public static extern void ReleaseDeviceMonitor(IntPtr handle);
    /// <summary>
    /// Creates an empty enumerator. Matches are added to it, and EnumerateScanDevices then fills
    /// its list.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_enumerate_new", CharSet = CharSet.Ansi)] public static extern IntPtr EnumerateNew(IntPtr handle);
    /// <summary>
    /// Several subsystem matches are combined with OR. The call returns 0 or a negative errno.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_enumerate_add_match_subsystem", CharSet = CharSet.Ansi)] public static extern int AddMatchSubsystem(IntPtr handle, string name);
    /// <summary>
    /// sysname may be a shell glob such as "event*".
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_enumerate_add_match_sysname", CharSet = CharSet.Ansi)] public static extern int EnumerateAddMatchSysname(IntPtr handle, string name);
    /// <summary>
    /// Walks sysfs and applies the matches. The list stays empty until this has run.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_enumerate_scan_devices", CharSet = CharSet.Ansi)] public static extern int EnumerateScanDevices(IntPtr handle);
    /// <summary>
    /// Returns the first entry of the scan, or null when nothing matched. Entries stay valid only
    /// while the enumerator lives.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_enumerate_get_list_entry", CharSet = CharSet.Ansi)] public static extern IntPtr EnumerateGetListEntry(IntPtr handle);
    /// <summary>
    /// For enumerator lists the name is a device syspath, which DeviceNewFromSyspath accepts.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_list_entry_get_name", CharSet = CharSet.Ansi)] public static extern NativeString ListEntryGetName(IntPtr handle);
    /// <summary>
    /// Returns null after the last entry, which is how a list walk ends.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_list_entry_get_next", CharSet = CharSet.Ansi)] public static extern IntPtr ListEntryGetNext(IntPtr handle);
    /// <summary>
    /// Frees the enumerator together with every list entry and name string taken from it.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_enumerate_unref", CharSet = CharSet.Ansi)] public static extern void EnumerateUnref(IntPtr handle);
    /// <summary>
    /// Returns a new reference that the caller owns and must pass to ForgetDevice. The result is
    /// null if the path is not a device.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_new_from_syspath", CharSet = CharSet.Ansi)] public static extern IntPtr DeviceNewFromSyspath(IntPtr handle, string name);
    /// <summary>
    /// The parent is owned by the child and freed with it, so it must not be passed to
    /// ForgetDevice.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_parent", CharSet = CharSet.Ansi)] public static extern IntPtr DeviceGetParent(IntPtr handle);
    /// <summary>
    /// Returns the last component of the syspath, such as "event3".
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_sysname", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetSysname(IntPtr handle);
    /// <summary>
    /// Returns null when the device has no udev property with that key.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_property_value", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetPropertyValue(IntPtr handle, string name);
    /// <summary>
    /// Reads the attribute file in the device's sysfs directory. The result is null if the file is
    /// missing or unreadable.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_sysattr_value", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetSysattrValue(IntPtr handle, string name);
    /// <summary>
    /// Returns the /dev path, or null for devices that have no node.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_devnode", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetDevnode(IntPtr handle);
    /// <summary>
    /// Returns a subsystem such as "input" or "usb". The string is owned by the device.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_subsystem", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetSubsystem(IntPtr handle);
    /// <summary>
    /// Returns null for the many subsystems that set no device type.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_devtype", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetDevtype(IntPtr handle);
    /// <summary>
    /// Set only for devices received from a monitor, for example "add" or "remove". It is null for
    /// enumerated devices.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_action", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetAction(IntPtr handle);
    /// <summary>
    /// Drops one reference. Strings read from the device become invalid once the last reference is
    /// gone.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_unref", CharSet = CharSet.Ansi)] public static extern void ForgetDevice(IntPtr handle);
    /// <summary>
    /// Returns the absolute path of the device under /sys.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_syspath", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetSyspath(IntPtr handle);
    /// <summary>
    /// Returns the syspath without its sysfs mount prefix.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_devpath", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetDevpath(IntPtr handle);
    /// <summary>
    /// Returns 1 once udev has processed the device, and 0 before that.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_is_initialized", CharSet = CharSet.Ansi)] public static extern int DeviceGetIsInitialized(IntPtr handle);
}

/// <summary>libudev 0, on older systems.</summary>
internal class FallbackUdevBackend : UdevBackendBase {
    /// <summary>
    /// This backend is tried only after libudev.so.1 failed to load or failed in udev_new. The
    /// entry points below have the same names in both versions.
    /// </summary>
    private const string Library = "libudev.so.0";

    /// <summary>
    /// This is the probe's first call into this class. It loads the file, so a missing libudev.so.0
    /// shows up here as an exception.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_new", CharSet = CharSet.Ansi)] public static extern IntPtr OpenLibrary();
    [DllImport(Library, EntryPoint = "udev_unref", CharSet = CharSet.Ansi)] public static extern void CloseLibrary(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_monitor_new_from_netlink", CharSet = CharSet.Ansi)] public static extern IntPtr MonitorNewFromNetlink(IntPtr handle, string name);
    [DllImport(Library, EntryPoint = "udev_monitor_filter_add_match_subsystem_devtype", CharSet = CharSet.Ansi)] public static extern int MonitorFilterAddMatchSubsystemDevtype(IntPtr handle, string name, string value);
    [DllImport(Library, EntryPoint = "udev_monitor_enable_receiving", CharSet = CharSet.Ansi)] public static extern int MonitorEnableReceiving(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_monitor_get_fd", CharSet = CharSet.Ansi)] public static extern int MonitorGetFd(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_monitor_receive_device", CharSet = CharSet.Ansi)] public static extern IntPtr MonitorReceiveDevice(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_monitor_unref", CharSet = CharSet.Ansi)] public static extern void ReleaseDeviceMonitor(IntPtr handle);
    /// <summary>
    /// Enumeration runs in this order: EnumerateNew, then AddMatchSubsystem or
    /// EnumerateAddMatchSysname, then EnumerateScanDevices. After that, EnumerateGetListEntry and
    /// ListEntryGetNext run until null, and EnumerateUnref comes last.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_enumerate_new", CharSet = CharSet.Ansi)] public static extern IntPtr EnumerateNew(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_enumerate_add_match_subsystem", CharSet = CharSet.Ansi)] public static extern int AddMatchSubsystem(IntPtr handle, string name);
    [DllImport(Library, EntryPoint = "udev_enumerate_add_match_sysname", CharSet = CharSet.Ansi)] public static extern int EnumerateAddMatchSysname(IntPtr handle, string name);
    [DllImport(Library, EntryPoint = "udev_enumerate_scan_devices", CharSet = CharSet.Ansi)] public static extern int EnumerateScanDevices(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_enumerate_get_list_entry", CharSet = CharSet.Ansi)] public static extern IntPtr EnumerateGetListEntry(IntPtr handle);
    /// <summary>
    /// The name string is freed with the enumerator, so convert it before calling EnumerateUnref.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_list_entry_get_name", CharSet = CharSet.Ansi)] public static extern NativeString ListEntryGetName(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_list_entry_get_next", CharSet = CharSet.Ansi)] public static extern IntPtr ListEntryGetNext(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_enumerate_unref", CharSet = CharSet.Ansi)] public static extern void EnumerateUnref(IntPtr handle);
    /// <summary>
    /// Release each device opened here once, through ForgetDevice.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_new_from_syspath", CharSet = CharSet.Ansi)] public static extern IntPtr DeviceNewFromSyspath(IntPtr handle, string name);
    /// <summary>
    /// Walking up through parents needs no releases, because each parent lives as long as the
    /// device it was taken from.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_parent", CharSet = CharSet.Ansi)] public static extern IntPtr DeviceGetParent(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_sysname", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetSysname(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_property_value", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetPropertyValue(IntPtr handle, string name);
    [DllImport(Library, EntryPoint = "udev_device_get_sysattr_value", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetSysattrValue(IntPtr handle, string name);
    [DllImport(Library, EntryPoint = "udev_device_get_devnode", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetDevnode(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_subsystem", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetSubsystem(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_devtype", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetDevtype(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_action", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetAction(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_unref", CharSet = CharSet.Ansi)] public static extern void ForgetDevice(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_syspath", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetSyspath(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_devpath", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetDevpath(IntPtr handle);
    /// <summary>
    /// The int is returned exactly as libudev gives it, with no conversion to bool.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_is_initialized", CharSet = CharSet.Ansi)] public static extern int DeviceGetIsInitialized(IntPtr handle);
}

/// <summary>An unversioned libudev.so.</summary>
internal class SecondaryUdevBackend : UdevBackendBase {
    /// <summary>
    /// With no version suffix, the runtime's own name probing decides which file is found. This is
    /// the last backend the loader tries.
    /// </summary>
    private const string Library = "libudev";

    /// <summary>
    /// As in the other backends, the first call here loads the library, so a missing file or symbol
    /// throws at this point.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_new", CharSet = CharSet.Ansi)] public static extern IntPtr OpenLibrary();
    [DllImport(Library, EntryPoint = "udev_unref", CharSet = CharSet.Ansi)] public static extern void CloseLibrary(IntPtr handle);
    /// <summary>
    /// Monitoring runs in this order: MonitorNewFromNetlink, then
    /// MonitorFilterAddMatchSubsystemDevtype, then MonitorEnableReceiving, then MonitorGetFd.
    /// MonitorReceiveDevice runs each time the descriptor is readable, and ReleaseDeviceMonitor
    /// comes last.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_monitor_new_from_netlink", CharSet = CharSet.Ansi)] public static extern IntPtr MonitorNewFromNetlink(IntPtr handle, string name);
    [DllImport(Library, EntryPoint = "udev_monitor_filter_add_match_subsystem_devtype", CharSet = CharSet.Ansi)] public static extern int MonitorFilterAddMatchSubsystemDevtype(IntPtr handle, string name, string value);
    [DllImport(Library, EntryPoint = "udev_monitor_enable_receiving", CharSet = CharSet.Ansi)] public static extern int MonitorEnableReceiving(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_monitor_get_fd", CharSet = CharSet.Ansi)] public static extern int MonitorGetFd(IntPtr handle);
    /// <summary>
    /// Devices from the monitor carry an action, and each one must be released with ForgetDevice.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_monitor_receive_device", CharSet = CharSet.Ansi)] public static extern IntPtr MonitorReceiveDevice(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_monitor_unref", CharSet = CharSet.Ansi)] public static extern void ReleaseDeviceMonitor(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_enumerate_new", CharSet = CharSet.Ansi)] public static extern IntPtr EnumerateNew(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_enumerate_add_match_subsystem", CharSet = CharSet.Ansi)] public static extern int AddMatchSubsystem(IntPtr handle, string name);
    [DllImport(Library, EntryPoint = "udev_enumerate_add_match_sysname", CharSet = CharSet.Ansi)] public static extern int EnumerateAddMatchSysname(IntPtr handle, string name);
    [DllImport(Library, EntryPoint = "udev_enumerate_scan_devices", CharSet = CharSet.Ansi)] public static extern int EnumerateScanDevices(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_enumerate_get_list_entry", CharSet = CharSet.Ansi)] public static extern IntPtr EnumerateGetListEntry(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_list_entry_get_name", CharSet = CharSet.Ansi)] public static extern NativeString ListEntryGetName(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_list_entry_get_next", CharSet = CharSet.Ansi)] public static extern IntPtr ListEntryGetNext(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_enumerate_unref", CharSet = CharSet.Ansi)] public static extern void EnumerateUnref(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_new_from_syspath", CharSet = CharSet.Ansi)] public static extern IntPtr DeviceNewFromSyspath(IntPtr handle, string name);
    [DllImport(Library, EntryPoint = "udev_device_get_parent", CharSet = CharSet.Ansi)] public static extern IntPtr DeviceGetParent(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_sysname", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetSysname(IntPtr handle);
    /// <summary>
    /// Property and sysattr lookups return strings owned by the device. They stay valid only until
    /// the device's last reference is dropped.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_get_property_value", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetPropertyValue(IntPtr handle, string name);
    [DllImport(Library, EntryPoint = "udev_device_get_sysattr_value", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetSysattrValue(IntPtr handle, string name);
    [DllImport(Library, EntryPoint = "udev_device_get_devnode", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetDevnode(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_subsystem", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetSubsystem(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_devtype", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetDevtype(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_action", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetAction(IntPtr handle);
    /// <summary>
    /// A device is freed only after one ForgetDevice call for each reference it had.
    /// </summary>
    [DllImport(Library, EntryPoint = "udev_device_unref", CharSet = CharSet.Ansi)] public static extern void ForgetDevice(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_syspath", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetSyspath(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_devpath", CharSet = CharSet.Ansi)] public static extern NativeString DeviceGetDevpath(IntPtr handle);
    [DllImport(Library, EntryPoint = "udev_device_get_is_initialized", CharSet = CharSet.Ansi)] public static extern int DeviceGetIsInitialized(IntPtr handle);
}
