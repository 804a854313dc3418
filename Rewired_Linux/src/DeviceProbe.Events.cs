using Rewired;

internal partial class DeviceProbe
{
	private const int EV_SYN = 0;
	private const int EV_KEY = 1;
	private const int EV_REL = 2;
	private const int EV_ABS = 3;
	private const int SYN_DROPPED = 3;

	/// <summary>
	/// Ready with an open handle. A device whose probe found no input is disposed by the monitor.
	/// </summary>
	public bool IsValid => IsDeviceReady && HasHandle;

	public static bool IsSupported(ushort vendorId, ushort productId)
	{
		return IsSupportedDevice(vendorId, productId);
	}

	/// <summary>
	/// Reads every queued input_event from the non-blocking handle, a batch of EventBufferLength at
	/// a time, and hands each to its element. Hat codes come in X/Y pairs, so code &amp; ~1 finds the
	/// hat and code &amp; 1 the axis. After a dropped batch the whole state is read again.
	/// </summary>
	private void ReadEvents()
	{
		if (!HasHandle)
		{
			return;
		}
		int bytes;
		do
		{
			bytes = NativeRead.Read(Handle, eventBuffer, eventBufferSize);
			double time = ReInput.realTime;
			for (int i = 0; i < bytes / eventSize; i++)
			{
				NativeQuery.InputEvent e = eventBuffer[i];
				CalibratedAxis axis;
				ButtonElement button;
				AxisElement hat;
				switch (e.Type)
				{
				case EV_KEY:
					if (buttonsByCode != null && buttonsByCode.TryGetValue(e.Code, out button))
					{
						button.SetValue(e.Value, time);
					}
					break;
				case EV_ABS:
					if (hatsByCode != null && hatsByCode.TryGetValue(e.Code & ~1, out hat))
					{
						hat.UpdateAxisValue(e.Value, e.Code & 1, time);
					}
					else if (axesByCode != null && axesByCode.TryGetValue(e.Code, out axis) && axis.Info.IsAbsolute)
					{
						axis.SetValue(e.Value, time);
					}
					break;
				case EV_REL:
					if (axesByCode != null && axesByCode.TryGetValue(e.Code, out axis) && !axis.Info.IsAbsolute)
					{
						axis.Offset(e.Value, time);
					}
					break;
				case EV_SYN:
					if (e.Code == SYN_DROPPED)
					{
						PollState();
					}
					break;
				}
			}
		}
		while (bytes == eventBufferSize);
	}
}
