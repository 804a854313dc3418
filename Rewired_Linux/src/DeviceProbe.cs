/*
 * Discovers a joystick's buttons, absolute axes, relative axes and hats by querying capability
 * bitmasks from the device handle through ioctl calls, then exposes their values through
 * index-based getters. Initialize allocates the native buffers and runs DetectElements; only when
 * that finds at least one button, axis or hat does it build the code-keyed dictionaries and, if
 * vibration is supported, the rumble report and its write buffer. Each Update moves the buttons to
 * the current update loop, reads pending events, and sends vibration only when a setter flagged a
 * change, while UpdateFinished clears per-frame button flags. Joystick ids come from a static
 * counter shared by all instances unless SetJoystickId replaces them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.Utils.Classes.Data;

internal partial class DeviceProbe : MatchableDevice, IDisposable, InputDevice, JoystickDevice
{
	/// <summary>
	/// Number of InputEvent structs the event buffer holds.
	/// </summary>
	private const int EventBufferLength = 32;

	/// <summary>
	/// With LastAxisCode this bounds the absolute axis scan, in which codes 16 to 23 are skipped
	/// because they are read as hat pairs.
	/// </summary>
	private const int FirstAxisCode = 0;

	private const int LastAxisCode = 46;

	private int joystickId;

	/// <summary>
	/// Set only when all three capability queries in DetectElements succeed.
	/// </summary>
	private bool initialized;

	private int buttonCount;

	private int axisCount;

	private int hatCount;

	/// <summary>
	/// Either 0 or 1, counting relativeElement; the relative axes themselves are stored in axes and
	/// counted by axisCount.
	/// </summary>
	private int relativeAxisCount;

	private CalibratedAxis[] axes;

	private ButtonElement[] buttons;

	private AxisElement[] hats;

	private NullElement relativeElement;

	private Dictionary<int, CalibratedAxis> axesByCode;

	private Dictionary<int, ButtonElement> buttonsByCode;

	private Dictionary<int, AxisElement> hatsByCode;

	/// <summary>
	/// Latches: once true, AnyElementActive returns true without looking at any element again.
	/// </summary>
	private bool anyElementActive;

	/// <summary>
	/// Scratch structure overwritten by every ReadAxisInfo call, so a value must be used or copied
	/// before the next read.
	/// </summary>
	private NativeAxisCalibration calibration;

	private NativeBuffer keyStateBuffer;

	private NativeQuery.InputEvent[] eventBuffer;

	private int eventBufferSize;

	private int eventSize;

	private NativeBuffer vibrationBuffer;

	private ExtendedReportBuffer vibrationReport;

	/// <summary>
	/// Post-incremented through NextJoystickId, so the first probe gets 0, the next 1, and so on.
	/// </summary>
	private static int joystickIdCounter;

	private bool disposed;

	/// <summary>
	/// A device whose queries succeeded but exposed no buttons, axes or hats is not ready.
	/// </summary>
	public bool IsDeviceReady
	{
		get
		{
			if (!initialized)
			{
				return false;
			}
			if (HasAnyInput)
			{
				return true;
			}
			return false;
		}
	}

	public int AxisCount => axisCount;

	public int ButtonCount => buttonCount;

	public int HatCount => hatCount;

	public int RelativeAxisCount => relativeAxisCount;

	public CalibratedAxis[] Axes => axes;

	public ButtonElement[] Buttons => buttons;

	public AxisElement[] Hats => hats;

	public NullElement RelativeElement => relativeElement;

	public override ControllerKind Capabilities => ControllerKind.Joystick;

	private static int NextJoystickId => joystickIdCounter++;

	public DeviceProbe(DeviceIdentity deviceInfo)
		: base(deviceInfo)
	{
		joystickId = NextJoystickId;
	}

	protected override void Initialize()
	{
		calibration = new NativeAxisCalibration();
		keyStateBuffer = new NativeBuffer(768);
		eventBuffer = new NativeQuery.InputEvent[EventBufferLength];
		// The byte size of all 32 entries, while eventSize below is the size of one.
		eventBufferSize = eventBuffer.Length * Marshal.SizeOf(typeof(NativeQuery.InputEvent));
		eventSize = Marshal.SizeOf(typeof(NativeQuery.InputEvent));
		// DetectElements reads key state into keyStateBuffer and axis data into calibration, so
		// both must exist first.
		DetectElements();
		if (!IsDeviceReady)
		{
			// Returning here leaves the dictionaries and the vibration objects null.
			return;
		}
		if (buttonCount > 0)
		{
			buttonsByCode = new Dictionary<int, ButtonElement>();
			for (int i = 0; i < buttonCount; i++)
			{
				// Button codes are unique because DetectElements scans each key code once.
				buttonsByCode.Add(buttons[i].Code, buttons[i]);
			}
		}
		if (axisCount > 0)
		{
			axesByCode = new Dictionary<int, CalibratedAxis>();
			for (int j = 0; j < axisCount; j++)
			{
				axesByCode.Add(axes[j].Code, axes[j]);
			}
		}
		if (hatCount > 0)
		{
			hatsByCode = new Dictionary<int, AxisElement>();
			for (int k = 0; k < hatCount; k++)
			{
				// A hat is keyed by its X code; its Y code is the next odd code.
				hatsByCode.Add(hats[k].Code, hats[k]);
			}
		}
		if (HasVibrationSupport)
		{
			vibrationReport = new ExtendedReportBuffer();
			// Sized for one InputEvent, the single event PlayVibration writes.
			vibrationBuffer = new NativeBuffer(Marshal.SizeOf(typeof(NativeQuery.InputEvent)));
		}
	}

	public override void Update(UpdateLoopType updateLoop)
	{
		// Done before ReadEvents so button values set while reading belong to this update loop.
		for (int i = 0; i < buttonCount; i++)
		{
			buttons[i].ChangeUpdateLoop(updateLoop);
		}
		ReadEvents();
		if (vibrationChanged)
		{
			SendVibration();
			// Cleared after sending so an unchanged report is not sent again every frame.
			vibrationChanged = false;
		}
	}

	public override void UpdateFinished()
	{
		for (int i = 0; i < buttonCount; i++)
		{
			buttons[i].ResetWasTrueThisFrame();
		}
	}

	public override void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors)
	{
		if (motorIndex < 0 || motorIndex >= MotorCount)
		{
			// Out-of-range motor indexes are ignored.
			return;
		}
		if (!HasVibrationSupport)
		{
			return;
		}
		if (stopOtherMotors)
		{
			// Zeroing both first leaves the motor not set below at 0.
			vibrationReport.WeakMagnitude = 0;
			vibrationReport.StrongMagnitude = 0;
		}
		// Clamped then scaled: 0.5 gives 32767.5, truncated to 32767; 1.2 gives 65535; -0.3 gives
		// 0.
		ushort level = (ushort)(Rewired.Utils.MathTools.Clamp01(motorLevel) * 65535f);
		switch (motorIndex)
		{
		// Motor 0 is the strong magnitude and motor 1 the weak one; any other index within
		// MotorCount changes no magnitude but still marks a change.
		case 0:
			vibrationReport.StrongMagnitude = level;
			break;
		case 1:
			vibrationReport.WeakMagnitude = level;
			break;
		}
		vibrationChanged = true;
	}

	/// <summary>
	/// The first argument drives WeakMagnitude and the second drives StrongMagnitude.
	/// </summary>
	public void SetVibrationLevels(float weakMotorLevel, float strongMotorLevel)
	{
		if (!HasVibrationSupport)
		{
			return;
		}
		// Both motors are set together using the same clamp and scale as SetVibration.
		vibrationReport.StrongMagnitude = (ushort)(Rewired.Utils.MathTools.Clamp01(strongMotorLevel) * 65535f);
		vibrationReport.WeakMagnitude = (ushort)(Rewired.Utils.MathTools.Clamp01(weakMotorLevel) * 65535f);
		vibrationChanged = true;
	}

	public override void StopVibration()
	{
		// Only schedules zero levels; they reach the device on the next Update.
		SetVibrationLevels(0f, 0f);
	}

	private void SendVibration()
	{
		// When the handle is not writable nothing is sent, yet Update still clears the change
		// flag, so that change is dropped.
		if (IsWritable)
		{
			UploadVibration(vibrationReport);
			PlayVibration(vibrationReport);
		}
	}

	private void UploadVibration(ReportBuffer report)
	{
		if (report == null)
		{
			return;
		}
		// The ioctl result is not checked.
		NativeRead.Ioctl(Handle, NativeQuery.UploadEffectRequest(), report);
	}

	private void PlayVibration(ReportBuffer report)
	{
		// Fills one event in place: a 2-byte type of 21, a 2-byte code holding the report's Index,
		// then a value of 1.
		int offset = BufferConstants.InputEvent.TypeOffset;
		vibrationBuffer.Write((ushort)21, offset);
		offset += 2;
		vibrationBuffer.Write((ushort)report.Index, offset);
		offset += 2;
		vibrationBuffer.Write(1, offset);
		NativeWrite.Write(Handle, vibrationBuffer, vibrationBuffer.Length);
	}

	public int JoystickId => joystickId;

	public bool HasAnyInput
	{
		get
		{
			if (buttonCount > 0)
			{
				return true;
			}
			if (axisCount > 0)
			{
				return true;
			}
			if (hatCount > 0)
			{
				return true;
			}
			return false;
		}
	}

	public InputSource InputSource => InputSource.Joystick;

	public bool AnyElementActive
	{
		get
		{
			// Later calls return at once, skipping the element scans.
			if (anyElementActive)
			{
				return true;
			}
			for (int i = 0; i < buttonCount; i++)
			{
				if (buttons[i].WasActive)
				{
					anyElementActive = true;
					return true;
				}
			}
			for (int j = 0; j < axisCount; j++)
			{
				if (axes[j].WasActive)
				{
					anyElementActive = true;
					return true;
				}
			}
			for (int k = 0; k < hatCount; k++)
			{
				if (hats[k].WasActive)
				{
					anyElementActive = true;
					return true;
				}
			}
			return false;
		}
	}

	public void SetJoystickId(int id)
	{
		joystickId = id;
	}

	public float GetAxisValue(int index)
	{
		// Out-of-range indexes return neutral values: 0 here and for raw axes, false for buttons,
		// -1 for hats.
		if (index < 0 || index >= axisCount)
		{
			return 0f;
		}
		return axes[index].ScaledValue;
	}

	public int GetAxisRawValue(int index)
	{
		if (index < 0 || index >= axisCount)
		{
			return 0;
		}
		return axes[index].CurrentValue;
	}

	public bool GetButtonValue(int index)
	{
		if (index < 0 || index >= buttonCount)
		{
			return false;
		}
		return buttons[index].IsPressed;
	}

	public int GetHatValue(int index)
	{
		if (index < 0 || index >= hatCount)
		{
			return -1;
		}
		return hats[index].Angle;
	}

	private void DetectElements()
	{
		// Highest key, absolute and relative codes, 767, 63 and 15, are turned into counts of
		// native longs and then byte lengths for the bitmask buffers.
		int keyLongCount = NativeMemory.GetLongCount(767);
		int absLongCount = NativeMemory.GetLongCount(63);
		int relLongCount = NativeMemory.GetLongCount(15);
		int keyBitsLength = keyLongCount * NativeMemory.LongSize;
		int absBitsLength = absLongCount * NativeMemory.LongSize;
		int relBitsLength = relLongCount * NativeMemory.LongSize;
		IntPtr keyBits = Marshal.AllocHGlobal(keyBitsLength);
		IntPtr absBits = Marshal.AllocHGlobal(absBitsLength);
		IntPtr relBits = Marshal.AllocHGlobal(relBitsLength);
		List<CalibratedAxis> axisList = new List<CalibratedAxis>();
		List<ButtonElement> buttonList = new List<ButtonElement>();
		List<AxisElement> hatList = new List<AxisElement>();
		// Key state is read first so each new ButtonElement starts with its current pressed bit.
		ReadKeyState(keyStateBuffer);
		try
		{
			// All three bitmask queries must succeed, checked in order; if one fails, initialized
			// stays false and every element array ends up empty.
			if (NativeRead.Ioctl(Handle, NativeQuery.GetBitsRequest(EV_KEY, keyBitsLength), keyBits) >= 0 && NativeRead.Ioctl(Handle, NativeQuery.GetBitsRequest(EV_ABS, absBitsLength), absBits) >= 0 && NativeRead.Ioctl(Handle, NativeQuery.GetBitsRequest(EV_REL, relBitsLength), relBits) >= 0)
			{
				// Codes 288 to 767 come first, then 256 to 287, then 0 to 255, so button indexes
				// do not follow code order: code 288 gets a lower index than code 256.
				for (int i = 288; i <= 767; i++)
				{
					if (NativeMemory.TestBit(i, keyBits))
					{
						buttonList.Add(new ButtonElement(i, GetBit(i, keyStateBuffer)));
					}
				}
				for (int j = 256; j < 288; j++)
				{
					if (NativeMemory.TestBit(j, keyBits))
					{
						buttonList.Add(new ButtonElement(j, GetBit(j, keyStateBuffer)));
					}
				}
				for (int k = 0; k < 256; k++)
				{
					if (NativeMemory.TestBit(k, keyBits))
					{
						buttonList.Add(new ButtonElement(k, GetBit(k, keyStateBuffer)));
					}
				}
				for (int code = FirstAxisCode; code <= LastAxisCode; code++)
				{
					if (code >= 16 && code <= 23)
					{
						continue;
					}
					// An axis is kept only if its bit is set and its range info can be read; the
					// cast captures the scratch calibration for that axis.
					if (!NativeMemory.TestBit(code, absBits) || !ReadAxisInfo(code, calibration))
					{
						continue;
					}
					axisList.Add(CalibratedAxis.CreateAbsolute(code, (AxisCalibration2)calibration));
				}
				// Each relative code from 0 to 15 whose bit is set is appended after the absolute
				// axes.
				for (int rel = 0; rel <= 15; rel++)
				{
					if (NativeMemory.TestBit(rel, relBits))
					{
						axisList.Add(CreateRelativeAxis(rel));
					}
				}
				// Hats come from code pairs 16/17, 18/19, 20/21 and 22/23, needing either bit set
				// plus readable X info.
				for (int hat = 16; hat <= 23; hat += 2)
				{
					if ((!NativeMemory.TestBit(hat, absBits) && !NativeMemory.TestBit(hat + 1, absBits)) || !ReadAxisInfo(hat, calibration))
					{
						continue;
					}
					// X calibration is copied before the shared scratch structure is overwritten
					// by the Y read; the hat is added only if that read also succeeds.
					AxisCalibration2 calibrationX = new AxisCalibration2((IntPtr)calibration);
					if (ReadAxisInfo(hat + 1, calibration))
					{
						hatList.Add(new AxisElement(hat, hat + 1, calibrationX, (AxisCalibration2)calibration));
					}
				}
				// A single relativeElement stands for relative codes 0 and 1 together.
				if (NativeMemory.TestBit(0, relBits) || NativeMemory.TestBit(1, relBits))
				{
					relativeElement = new NullElement();
				}
				initialized = true;
			}
		}
		finally
		{
			// Each bitmask buffer is freed even if a query throws.
			if (keyBits != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(keyBits);
			}
			if (absBits != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(absBits);
			}
			if (relBits != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(relBits);
			}
		}
		// Runs even when the queries failed, which yields empty arrays and zero counts.
		buttons = buttonList.ToArray();
		axes = axisList.ToArray();
		hats = hatList.ToArray();
		buttonCount = buttons.Length;
		axisCount = axes.Length;
		hatCount = hats.Length;
		relativeAxisCount = ((relativeElement != null) ? 1 : 0);
	}

	/// <summary>
	/// Rereads the current values of absolute axes, both axes of every hat and all buttons directly
	/// from the device, stamping each with the same real time; relative axes are skipped.
	/// </summary>
	private void PollState()
	{
		double realTime = ReInput.realTime;
		for (int j = 0; j < axisCount; j++)
		{
			if (axes[j].Info.IsAbsolute && ReadAxisInfo(axes[j].Code, calibration))
			{
				calibration.Refresh();
				axes[j].SetValue(calibration.Value, realTime);
			}
		}
		for (int i = 0; i < hatCount; i++)
		{
			if (ReadAxisInfo(hats[i].Code, calibration))
			{
				calibration.Refresh();
				hats[i].UpdateAxisValue(calibration.Value, 0, realTime);
			}
			if (ReadAxisInfo(hats[i].KeyCodeY, calibration))
			{
				hats[i].UpdateAxisValue(calibration.Value, 1, realTime);
			}
		}
		ReadKeyState(keyStateBuffer);
		for (int k = 0; k < buttonCount; k++)
		{
			buttons[k].SetValue(GetBit(buttons[k].Code, keyStateBuffer), realTime);
		}
	}

	/// <summary>
	/// Refresh runs even when the ioctl fails; the caller gets success only for a non-negative
	/// result.
	/// </summary>
	private bool ReadAxisInfo(int code, NativeAxisCalibration axisCalibration)
	{
		int result = NativeRead.Ioctl(Handle, NativeQuery.GetAbsInfoRequest(code), axisCalibration);
		axisCalibration.Refresh();
		return result >= 0;
	}

	private bool ReadKeyState(NativeBuffer buffer)
	{
		int result = NativeRead.Ioctl(Handle, NativeQuery.GetKeyStateRequest(buffer.Length), buffer);
		if (result < 0)
		{
			return false;
		}
		return true;
	}

	private int GetBit(int bit, NativeBuffer buffer)
	{
		// Bit 13 gives byte 1 and bit 5, mask 32; the method returns 1 if that bit is set.
		int byteIndex = bit / 8;
		int bitIndex = bit % 8;
		if ((buffer[byteIndex] & (1 << bitIndex)) > 0)
		{
			return 1;
		}
		return 0;
	}

	private CalibratedAxis CreateRelativeAxis(int code)
	{
		// Matching special devices turn relative codes into absolute-style axes using their listed
		// range, zero point and event timeout; other devices get a plain relative axis.
		if (Rewired.HID.SpecialDevices.RequiresRelativeToAbsoluteAxisConversion((ushort)VendorId, (ushort)ProductId, null) && code >= 0 && code <= 15)
		{
			float relativeToAbsoluteAxisEventTimeout = Rewired.HID.SpecialDevices.GetRelativeToAbsoluteAxisEventTimeout((ushort)VendorId, (ushort)ProductId, null);
			int zeroPointValue;
			int min;
			int max;
			Rewired.HID.SpecialDevices.GetRelativeAxisRanges((ushort)VendorId, (ushort)ProductId, out zeroPointValue, out min, out max);
			return CalibratedAxis.CreateRelative(code, new RangeSpec(min, max, zeroPointValue, relativeToAbsoluteAxisEventTimeout));
		}
		return CalibratedAxis.Create(code);
	}

	~DeviceProbe()
	{
		// Finalizer path passes false so only the base class cleanup for that case runs.
		Dispose(false);
	}

	protected override void Dispose(bool disposing)
	{
		// Guards so the base Dispose runs at most once.
		if (!disposed)
		{
			base.Dispose(disposing);
			disposed = true;
		}
	}

	public void GetHatDebugData(int index, out string xValue, out string yValue)
	{
		// Both strings stay null for an out-of-range index.
		xValue = null;
		yValue = null;
		if (index >= 0 && index < hatCount)
		{
			hats[index].DescribeValues(out xValue, out yValue);
		}
	}

	public static bool IsSupportedDevice(ushort vendorId, ushort productId)
	{
		// Takes only the vendor and product ids and needs no instance.
		return Rewired.HID.SpecialDevices.IsSupportedSpecialDevice(vendorId, productId, null);
	}
}
