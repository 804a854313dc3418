/*
 * Tracks the joystick-like input devices that udev reports on Linux, keeping a current list and
 * raising an event when it changes. The constructor opens udev, sets up a netlink monitor filtered
 * to the "input" subsystem, scans the existing devices and starts a background worker. The worker
 * polls the monitor descriptor with select and queues one record per udev event under the
 * _received_events lock. The owner must call ProcessPendingEvents periodically; any queued event
 * triggers a full rescan that reconciles _joystick_devices and raises DevicesChanged on the
 * caller's thread. Dispose disposes the devices, stops the worker, then releases the native
 * monitor, buffers and library.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;

internal class InputDeviceMonitor
	: IDisposable
{
  #region Constants

	// Timeout in ms
  private const int kMsTimeout = 250;

	// udev property that is set on joystick devices.
	private const string kIdInputJoystick = "ID_INPUT_JOYSTICK";

  #endregion

  #region Variables

	/// <summary>
	/// Stays null when udev could not be opened, which stop_thread relies on.
	/// </summary>
	private Thread _thread = null;

    // Set to true to stop the monitoring thread.
    private volatile bool _stop = false;

	// Native handle to udev.
	private volatile IntPtr _udev = IntPtr.Zero;

	// File descriptor of the udev monitor.
	private volatile int _udev_mon_fd;

	// Native handle to udev monitor.
	private volatile IntPtr _udev_mon = IntPtr.Zero;

    /// <summary>
    /// Filled by the worker thread; the queue object itself is also the lock shared with
    /// ProcessPendingEvents.
    /// </summary>
    private volatile Queue<DeviceEventId> _received_events;

    /// <summary>
    /// Touched only by the thread that calls ProcessPendingEvents, so it needs no lock.
    /// </summary>
    private volatile Queue<DeviceEventId> _pending_events;

    /// <summary>
    /// Current device set, also used as the lock object, so it is cleared and refilled in place and
    /// never reassigned.
    /// </summary>
    private volatile List<InputDevice> _joystick_devices;

	// Descriptor set used to wait on the udev monitor.
	private NativeBuffer _fd_set;

	// Timeout passed to select.
  private NativeBuffer _timeout;

	/// <summary>
	/// Raised synchronously inside ProcessPendingEvents, after the device list has been rebuilt.
	/// </summary>
	public event Action DevicesChanged;

    // Are we disposed of yet?
    private bool disposedValue = false;

  #endregion

  #region Init

  public InputDeviceMonitor() {

	// The collections are created before udev is opened, so the public methods still work on an
	// empty list if the early return below is taken.
	_received_events = new Queue<DeviceEventId>();
        _pending_events = new Queue<DeviceEventId>();
	_joystick_devices = new List<InputDevice>();

	try
	{
		_udev = UdevLibraryLoader.OpenLibrary ();
		if ( _udev == IntPtr.Zero )
		{
			// Without udev no monitor, scan or worker is set up, and no events will ever arrive.
			return;
		}
	}
	catch ( Exception e)
	{
		throw e;
	}

	// Set up udev monitoring for new devices.
	init_monitor_library ( _udev );
	// Get the current set of devices
	detect_joystick_devices(_udev);

	// The initial scan has already run, so GetDevices returns the present devices before any event
	// is processed.
	_thread = new Thread ( worker );
	// A background thread, so a monitor that is never disposed does not keep the process alive.
	_thread.IsBackground = true;
      	_thread.Start ();

	// Wait until the thread is started

	do {} while (_thread.IsAlive == false);

  }

  #endregion

  #region Public

  /// <summary>
  /// Any number of queued events (for example, three records from one hot-plug) leads to a single
  /// rescan and a single DevicesChanged call.
  /// </summary>
  public void ProcessPendingEvents ()
  {
	lock ( _received_events )
	{
		while ( _received_events.Count > 0 )
		{
			// Events are moved from the worker's queue into _pending_events under the lock, so the
			// worker is blocked only for the move. Draining happens outside the lock, and the
			// queued records are only counted, never read.
			_pending_events.Enqueue ( _received_events.Dequeue ( ) );
		}
	}

	bool changes = false;

	while ( _pending_events.Count > 0 )
	{
		_pending_events.Dequeue ();
		changes = true;
  	}

	if ( changes )
	{
          OnDevicesChanged_Callback();
	}
  }

  /// <summary>
  /// Returns a snapshot array taken under the lock, so a later rescan does not alter what the
  /// caller holds.
  /// </summary>
  public InputDevice[] GetDevices() {
    InputDevice[] devices;
    lock(_joystick_devices) {
      devices = _joystick_devices.ToArray();
    }

    return devices;
  }

  /// <summary>
  /// Keeps only the entries that are JoystickDevice instances, in list order.
  /// </summary>
  public List<JoystickDevice> GetJoysticks() {
    List<JoystickDevice> linuxJoysticks = new List<JoystickDevice>();
    lock(_joystick_devices) {
      for(int i = 0; i < _joystick_devices.Count; i++) {
        if(_joystick_devices[i] is JoystickDevice) {
          linuxJoysticks.Add(_joystick_devices[i] as JoystickDevice);
        }
      }
    }

    return linuxJoysticks;
  }

  #endregion

  #region Callbacks

  private void OnDevicesChanged_Callback() {
    detect_joystick_devices (_udev);

    // Check to see if we should inform all of our friends that there are
    // changes.
    if ( DevicesChanged != null )
    {
      DevicesChanged ();
    }
  }

  /// <summary>
  /// Returns the first MatchableDevice whose Matches accepts the identity; entries of other types
  /// are skipped, and a null list or identity yields null.
  /// </summary>
  private MatchableDevice find_matching_device ( List<InputDevice> devices, DeviceIdentity identity )
  {
	if ( devices == null || identity == null )
	{
		return null;
	}

	for ( int i = 0; i < devices.Count; i++ )
	{
		MatchableDevice d = devices[i] as MatchableDevice;
		if ( d != null && d.Matches ( identity ) )
		{
			return d;
		}
	}

	return null;
  }

  #endregion

  #region Devices

  /// <summary>
  /// The descriptor returned last is what the worker passes to select; the filter limits the
  /// monitor to "input" subsystem events.
  /// </summary>
  private void init_monitor_library ( IntPtr udev )
  {
	_fd_set = EvdevNative.CreateFdSet ();
	_timeout = new NativeBuffer ( BufferConstants.Timeval.Size );

	_udev_mon = UdevLibraryLoader.MonitorNewFromNetlink ( udev, "udev" );
	UdevLibraryLoader.MonitorFilterAddMatchSubsystemDevtype ( _udev_mon, "input", null );
	UdevLibraryLoader.MonitorEnableReceiving ( _udev_mon );

	_udev_mon_fd = UdevLibraryLoader.MonitorGetFd ( _udev_mon );
  }

  private void detect_joystick_devices ( IntPtr udev )
  {
	// The blacklist is reloaded on every scan, so edits to it take effect on the next rescan.
	DeviceBlacklist.Load ();

	IntPtr enumerate = IntPtr.Zero;
	List<DeviceIdentity> identities = new List<DeviceIdentity> ();

	// Only event* nodes whose parent is an inputN device that passes is_joystick are read. If an
	// exception stops the walk, identities gathered so far are still passed to update_devices.
	try
	{
		enumerate = UdevLibraryLoader.EnumerateNew ( udev );
		UdevLibraryLoader.AddMatchSubsystem ( enumerate, "input" );
		UdevLibraryLoader.EnumerateAddMatchSysname ( enumerate, "event*" );
		UdevLibraryLoader.EnumerateScanDevices ( enumerate );

		IntPtr entry = UdevLibraryLoader.EnumerateGetListEntry ( enumerate );

		while ( entry != IntPtr.Zero )
		{
			string syspath = (string)UdevLibraryLoader.ListEntryGetName ( entry );
			IntPtr device = UdevLibraryLoader.DeviceNewFromSyspath ( udev, syspath );

			if ( device != IntPtr.Zero )
			{
				IntPtr parent = UdevLibraryLoader.DeviceGetParent ( device );

				if ( parent != IntPtr.Zero
					&& UdevLibraryLoader.DeviceGetSysname ( parent ).ToString ().StartsWith ( "input" )
					&& is_joystick ( parent ) )
				{
					read_device ( device, parent, identities );
				}

				// Drops the reference taken by DeviceNewFromSyspath, whether or not the device was
				// read.
				UdevLibraryLoader.ForgetDevice ( device );
			}

			entry = UdevLibraryLoader.ListEntryGetNext ( entry );
		}
	}
	catch
	{
	}
	finally
	{
		if ( enumerate != IntPtr.Zero )
		{
			UdevLibraryLoader.EnumerateUnref ( enumerate );
		}
	}

	update_devices ( identities );
  }

  private void read_device ( IntPtr device, IntPtr parent, List<DeviceIdentity> identities )
  {
	DeviceIdentity identity = new DeviceIdentity ();

	IntPtr bluetooth = UdevLibraryLoader.FindDeviceBySubsystem ( device, "bluetooth", "link" );
	identity.IsBluetooth = bluetooth != IntPtr.Zero;
	identity.ParentSyspath = (string)UdevLibraryLoader.DeviceGetSyspath ( parent );
	identity.Name = StringTools.SanitizeDeviceString ( (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "name" ) );

	try
	{
		// Sysfs IDs are hexadecimal text, e.g. "045e" parses to 1118; on a parse failure the field
		// keeps whatever value it already had.
		identity.VendorId = Convert.ToInt32 ( (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "id/vendor" ), 16 );
	}
	catch
	{
	}

	try
	{
		identity.ProductId = Convert.ToInt32 ( (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "id/product" ), 16 );
	}
	catch
	{
	}

	// Blacklisted devices return before being added, so they never reach update_devices.
	if ( DeviceBlacklist.IsBlacklisted ( (ushort)identity.VendorId, (ushort)identity.ProductId ) )
	{
		return;
	}

	// The identity is added before its remaining fields are filled; they are set on the same
	// object afterwards.
	identities.Add ( identity );

	identity.BusType = (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "id/bustype" );
	identity.Version = (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "id/version" );

	// Bluetooth devices take their product text from the input name; USB devices read
	// manufacturer, product and serial from the USB ancestor, and anything else falls back to the
	// name.
	if ( identity.IsBluetooth )
	{
		identity.BluetoothAddress = (string)UdevLibraryLoader.DeviceGetSysattrValue ( bluetooth, "address" );
		identity.Product = identity.Name;
	}
	else
	{
		IntPtr usb = UdevLibraryLoader.FindDeviceBySubsystem ( device, "usb", "usb_device" );

		if ( usb != IntPtr.Zero )
		{
			identity.Manufacturer = StringTools.SanitizeDeviceString ( (string)UdevLibraryLoader.DeviceGetSysattrValue ( usb, "manufacturer" ) );
			identity.Product = StringTools.SanitizeDeviceString ( (string)UdevLibraryLoader.DeviceGetSysattrValue ( usb, "product" ) );
			identity.SerialNumber = StringTools.SanitizeDeviceString ( (string)UdevLibraryLoader.DeviceGetSysattrValue ( usb, "serial" ) );
		}
		else
		{
			identity.Product = identity.Name;
		}
	}

	identity.Extra.AbsCapabilities = (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "capabilities/abs" );
	identity.Extra.EvCapabilities = (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "capabilities/ev" );
	identity.Extra.FfCapabilities = (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "capabilities/ff" );
	identity.Extra.KeyCapabilities = (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "capabilities/key" );
	identity.Extra.LedCapabilities = (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "capabilities/led" );
	identity.Extra.MscCapabilities = (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "capabilities/msc" );
	identity.Extra.RelCapabilities = (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "capabilities/rel" );
	identity.Extra.SndCapabilities = (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "capabilities/snd" );
	identity.Extra.SwCapabilities = (string)UdevLibraryLoader.DeviceGetSysattrValue ( parent, "capabilities/sw" );

	identity.Syspath = (string)UdevLibraryLoader.DeviceGetSyspath ( device );
	identity.Sysname = (string)UdevLibraryLoader.DeviceGetSysname ( device );
	identity.Devpath = (string)UdevLibraryLoader.DeviceGetDevpath ( device );
	identity.Devnode = (string)UdevLibraryLoader.DeviceGetDevnode ( device );
	identity.BaseName = (string)UdevLibraryLoader.DeviceGetDevnode ( device );
	identity.DevType = (string)UdevLibraryLoader.DeviceGetDevtype ( device );
	identity.IsInitialized = UdevLibraryLoader.DeviceGetIsInitialized ( device ) == 1;
	// Called last, after every field it could draw on has been set.
	identity.ComputeIdentity ();
  }

  private void update_devices ( List<DeviceIdentity> identities )
  {
	List<InputDevice> devices = new List<InputDevice> ();

	// The whole reconciliation runs under the lock, so readers see either the old list or the new
	// one.
	lock ( _joystick_devices )
	{
		for ( int i = 0; i < identities.Count; i++ )
		{
			DeviceIdentity identity = identities[i];
			if ( identity == null )
			{
				continue;
			}

			// A matching device keeps its existing instance, and so its open state, across
			// rescans.
			MatchableDevice existing = find_matching_device ( _joystick_devices, identity );
			if ( existing != null )
			{
				devices.Add ( existing );
				continue;
			}

			// New identities become DeviceProbe instances; one that is not valid is disposed at
			// once and left out.
			DeviceProbe probe = new DeviceProbe ( identity );
			if ( probe.IsValid )
			{
				devices.Add ( probe );
			}
			else
			{
				probe.Dispose ();
			}
		}

		// A device that is no longer present (unplugged) is disposed, which closes its node.
		for ( int i = 0; i < _joystick_devices.Count; i++ )
		{
			// Comparison is by instance, so only devices carried over through find_matching_device
			// survive.
			if ( !devices.Contains ( _joystick_devices[i] ) )
			{
				_joystick_devices[i].Dispose ();
			}
		}

		_joystick_devices.Clear ();

		for ( int i = 0; i < devices.Count; i++ )
		{
			_joystick_devices.Add ( devices[i] );
		}
	}
  }

	/// <summary>
	/// Passes on any of three tests in order: the ID_INPUT_JOYSTICK property, a js0 to js31 "dev"
	/// attribute (e.g. "js2/dev" present), or a vendor/product pair DeviceProbe supports.
	/// </summary>
	private static bool is_joystick ( IntPtr dev )
	{
        //Needed to be a joystick.
		if ( has_joystick_property ( dev ) )
		{
			return true;
		}

        int max_joysticks = 32;
        for ( int i = 0; i < max_joysticks; i++ )
        {
            string js_path = (string)UdevLibraryLoader.DeviceGetSysattrValue ( dev, "js" + i + "/dev" );
            if ( !string.IsNullOrEmpty ( js_path ) )
            {
                return true;
            }
        }

		//Only pass through supported devices
        try
        {
            ushort vendor = (ushort)Convert.ToInt32 ( (string)UdevLibraryLoader.DeviceGetSysattrValue ( dev, "id/vendor" ), 16 );
            ushort product = (ushort)Convert.ToInt32 ( (string)UdevLibraryLoader.DeviceGetSysattrValue ( dev, "id/product" ), 16 );

            return DeviceProbe.IsSupported ( vendor, product );
        }
        catch
        {
            // Missing or non-hex IDs make the device count as not a joystick.
            return false;
        }
	}

	/// <summary>
	/// "1" gives true; "0", a negative value, non-numeric text or an absent property give false.
	/// </summary>
	private static bool has_joystick_property ( IntPtr dev )
	{
        string is_joystick = (string)UdevLibraryLoader.DeviceGetPropertyValue ( dev, kIdInputJoystick );
        if ( string.IsNullOrEmpty ( is_joystick ) )
        {
            return false;
        }

		int val = 0;

		if ( !int.TryParse ( is_joystick, out val ) )
		{
			return false;
		}

		return val > 0;
	}

  #endregion

  #region Thread

  private void worker ()
  {
	while ( !_stop )
	{
		process_udev_event ( _udev_mon_fd, _udev_mon );

		// Polls every 250 ms. _stop is checked only between polls, so stopping can take up to one
		// interval plus one pass.
		Thread.Sleep ( kMsTimeout );
	}
  }

  private void process_udev_event ( int fd, IntPtr mon )
  {
	lock ( _received_events )
	{
		// The set is filled once; when select times out it clears the bit, which ends the loop.
		EvdevNative.FdZero ( _fd_set );
		EvdevNative.FdSet ( fd, _fd_set );

		// Keeps reading while select reports the monitor descriptor readable, so every queued
		// event is collected in one pass. The whole loop runs under the _received_events lock, so
		// ProcessPendingEvents waits while the worker reads.
		while ( EvdevNative.Select ( fd + 1, (IntPtr)_fd_set, IntPtr.Zero, IntPtr.Zero, (IntPtr)_timeout ) >= 0
			&& EvdevNative.FdIsSet ( fd, _fd_set ) )
		{
			// A null device ends this pass; remaining events are read on the next poll.
			IntPtr dev = UdevLibraryLoader.MonitorReceiveDevice ( mon );
			if ( dev == IntPtr.Zero )
			{
				return;
			}

			// Only plain strings are kept, so the native device can be released right after.
			DeviceEventId record = new DeviceEventId (
				(string)UdevLibraryLoader.DeviceGetDevnode ( dev ),
				(string)UdevLibraryLoader.DeviceGetSubsystem ( dev ),
				(string)UdevLibraryLoader.DeviceGetDevtype ( dev ),
				(string)UdevLibraryLoader.DeviceGetAction ( dev ) );

			_received_events.Enqueue ( record );

			UdevLibraryLoader.ForgetDevice ( dev );
		}
	}
  }

  /// <summary>
  /// With wait false only the flag is set and the call returns at once.
  /// </summary>
  private void stop_thread ( bool wait )
  {
	if ( _thread == null )
	{
		return;
	}

	_stop = true;

	if ( wait )
	{
		// Spins until the worker sees _stop and exits. A wait of up to about kMsTimeout is
		// expected here.
		while ( _thread.IsAlive ) { }
	}
  }

  #endregion

  #region Dispose

  public void Dispose ()
  {
	Dispose ( true );
	// The finalizer is suppressed only after cleanup has run.
	GC.SuppressFinalize ( this );
  }

  ~InputDeviceMonitor ()
  {
	// The finalizer path skips the managed device list but still stops the worker and frees native
	// resources.
	Dispose ( false );
  }

  protected virtual void Dispose ( bool disposing )
  {
	// Makes repeated Dispose calls, or a finalizer after Dispose, do nothing.
	if ( disposedValue )
	{
		return;
	}

	if ( disposing )
	{
		for ( int i = 0; i < _joystick_devices.Count; i++ )
		{
			if ( _joystick_devices[i] != null )
			{
				_joystick_devices[i].Dispose ();
			}
		}

		_joystick_devices.Clear ();
	}

	// The worker is stopped before the monitor and buffers it uses are released.
	stop_thread ( true );

	// The monitor and both buffers exist only when udev was opened, so they are released under the
	// same check.
	if ( _udev != IntPtr.Zero )
	{
		UdevLibraryLoader.ReleaseDeviceMonitor ( _udev_mon );
		_fd_set.Dispose ();
		_timeout.Dispose ();
		UdevLibraryLoader.CloseLibrary ( _udev );
	}

	disposedValue = true;
  }

  #endregion
}
