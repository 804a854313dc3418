/*
 * Wraps a native device node behind a single handle whose access mode is tracked, and exposes the
 * device's identity through the InputDevice members. The constructor opens the node read-only,
 * reads its force-feedback capability bits by ioctl into the identity's EffectSupport flags, then
 * tries to reopen it read-write before calling the subclass's Initialize. Subclasses supply
 * polling and vibration and use Handle and IsWritable to reach the device. Disposal closes the
 * handle once, either from Dispose or from the finalizer.
 */
using System;
using Rewired;
using Rewired.HID.Drivers;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;

internal abstract class MatchableDevice : IDisposable, InputDevice {
	protected enum HandleState {
		ReadOnly,
		WriteOnly,
		ReadWrite,
	}
	
	private const int EffectBitCount = 0x7f;
	
	private readonly DeviceIdentity deviceInfo;
	private HandleState handleState;
	/// <summary>
	/// A value of -1 means no open handle; HasHandle tests for zero or more, and TryReleaseHandle
	/// sets it back to -1.
	/// </summary>
	private int handle = -1;

	protected bool vibrationChanged;
	
	private bool disposed;
	
	public abstract ControllerKind Capabilities { get; }
	
	protected abstract void Initialize();
	public abstract void Update(UpdateLoopType updateLoop);
	public abstract void UpdateFinished();
	public abstract void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors);
	public abstract void StopVibration();
	
	protected bool HasHandle { get { return this.handle >= 0; } }
	protected int Handle { get { return this.handle; } }
	/// <summary>
	/// False whenever no handle is open, whatever handleState holds.
	/// </summary>
	protected bool IsWritable { get { return this.HasHandle && (this.handleState == HandleState.ReadWrite || this.handleState == HandleState.WriteOnly); } }
	public string Name => this.deviceInfo.Name;
	
	public MatchableDevice(DeviceIdentity deviceInfo) {
		if(deviceInfo == null) throw new ArgumentNullException("deviceInfo");
		this.deviceInfo = deviceInfo;
		OpenDevice();
	}

	public DeviceIdentity DeviceInfo => this.deviceInfo;
	public string ProductName => this.deviceInfo.Name;
	public string Manufacturer => this.deviceInfo.Product;
	public string UniqueId => this.deviceInfo.Manufacturer;
	public int VendorId => this.deviceInfo.VendorId;
	public int ProductId => this.deviceInfo.ProductId;
	public PidVid HardwareId => this.deviceInfo.HardwareId;
	public Guid InstanceGuid => this.deviceInfo.InstanceGuid;
	public bool IsBluetooth => this.deviceInfo.IsBluetooth;
	public HIDDeviceDriver HidDriver => null;
	public Controller.Extension Extension => null;
	public bool HasVibrationSupport => this.deviceInfo.EffectSupport.HasRumble;
	/// <summary>
	/// Two motors are reported only when the rumble bit was read as set by ReadEffectSupport.
	/// </summary>
	public int MotorCount => ( HasVibrationSupport ? 2 : 0 );

	/// <summary>
	/// Always throws, so callers must not rely on refreshing an existing device's identity.
	/// </summary>
	public void RefreshIdentity(InputDevice device) { throw new NotSupportedException(); }
	public void Acquire() { }
	public void Unacquire() { }
	public bool IsAttached() { return this.HasHandle; }
	public bool Matches(DeviceIdentity identity) { if(identity == null) return false; return this.deviceInfo.IsSameDevice(identity); }
	
	/// <summary>
	/// Requesting the current state keeps the open handle. Otherwise the old handle is closed
	/// first, and if that close fails the old handle and state stay and false is returned. For
	/// example, going from ReadOnly to ReadWrite closes the handle and then opens with mode 2.
	/// </summary>
	protected bool TrySetState(HandleState state) {
		if(this.HasHandle) {
			if(this.handleState == state) return true;
			if(!this.TryReleaseHandle()) return false;
		}
		this.handle = NativeDeviceApi.Open( this.deviceInfo.BaseName, GetOpenMode( state ), 0 );
		// A failed open leaves handle negative, so HasHandle and IsAttached become false.
		if(this.handle < 0) return false;
		NativeDeviceApi.SetFlags( this.handle, 4, 4000 );
		this.handleState = state;
		return true;
	}
	/// <summary>
	/// A failed close leaves the handle and state unchanged so the release can be tried again.
	/// </summary>
	protected bool TryReleaseHandle() { if(!this.HasHandle) return true; if(NativeDeviceApi.Close( this.handle ) < 0) return false; this.handle = -1; this.handleState = HandleState.ReadOnly; return true; }
	private void OpenDevice() {
		if(!TrySetState(HandleState.ReadOnly)) return;
		// The first open uses mode 0 to read capabilities. Only if that read succeeds is the
		// device reopened as ReadWrite, falling back to ReadOnly. Initialize runs whenever the first
		// open succeeded.
		if(ReadEffectSupport(deviceInfo.EffectSupport)) {
			// If the ReadWrite open fails, the read-only handle was already released, so it must
			// be opened again.
			if(!TrySetState(HandleState.ReadWrite)) TrySetState(HandleState.ReadOnly);
		}
		// Runs inside the base constructor, before any derived constructor body has run.
		Initialize();
	}
	private bool ReadEffectSupport(InputFlags flags) {
		if(!HasHandle) return false;
		// Rounds up to whole words with room for bits 0..EffectBitCount (FF_MAX). With 64-bit words:
		// 1 + 127/64 = 2 words, 16 bytes. With 32-bit words: 1 + 3 = 4 words, 16 bytes.
		var wordCount = 1 + EffectBitCount / NativeMemory.BitsPerWord;
		var buffer = new NativeBuffer(wordCount * (SystemInfo.is64Bit ? 8 : 4));
		// On failure the flags keep their previous values and OpenDevice stays on the ReadOnly handle.
		if(NativeRead.Ioctl( Handle, NativeQuery.GetBitsRequest( 21, buffer.Length ), (IntPtr)buffer ) < 0) return false;
		flags.HasSine = NativeMemory.TestBit( 90, (IntPtr)buffer );
		flags.HasConstant = NativeMemory.TestBit( 82, (IntPtr)buffer );
		flags.HasSquare = NativeMemory.TestBit( 88, (IntPtr)buffer );
		flags.HasTriangle = NativeMemory.TestBit( 89, (IntPtr)buffer );
		flags.HasSawUp = NativeMemory.TestBit( 91, (IntPtr)buffer );
		flags.HasSawDown = NativeMemory.TestBit( 92, (IntPtr)buffer );
		flags.HasRamp = NativeMemory.TestBit( 87, (IntPtr)buffer );
		flags.HasSpring = NativeMemory.TestBit( 83, (IntPtr)buffer );
		flags.HasFriction = NativeMemory.TestBit( 84, (IntPtr)buffer );
		flags.HasDamper = NativeMemory.TestBit( 85, (IntPtr)buffer );
		flags.HasInertia = NativeMemory.TestBit( 86, (IntPtr)buffer );
		flags.HasCustom = NativeMemory.TestBit( 93, (IntPtr)buffer );
		flags.HasGain = NativeMemory.TestBit( 96, (IntPtr)buffer );
		flags.HasAutocenter = NativeMemory.TestBit( 97, (IntPtr)buffer );
		flags.HasRumble = NativeMemory.TestBit( 80, (IntPtr)buffer );
		long effectCount;
		// The count is cast down to int when stored.
		NativeRead.Ioctl( Handle, NativeQuery.GetEffectCountRequest(), out effectCount );
		flags.EffectCount = (int)effectCount;
		return true;
	}
	/// <summary>
	/// Maps ReadOnly to 0, WriteOnly to 1 and ReadWrite to 2; any other enum value throws.
	/// </summary>
	private int GetOpenMode(HandleState state) { switch(state) { case HandleState.ReadOnly: break; case HandleState.WriteOnly: return 1; case HandleState.ReadWrite: return 2; default: throw new ArgumentOutOfRangeException("state"); } return 0; }
	
	public void Dispose() { this.Dispose(true); GC.SuppressFinalize(this); }
	~MatchableDevice() { this.Dispose(false); }
	/// <summary>
	/// The disposed flag makes repeated calls do nothing. The close result is ignored, so the
	/// object counts as disposed even if the close failed.
	/// </summary>
	protected virtual void Dispose(bool disposing) { if(this.disposed) return; this.TryReleaseHandle(); this.disposed = true; }
}
