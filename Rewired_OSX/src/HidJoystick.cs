/// <summary>
/// Wraps an HidDevice as an abstract joystick. Subclasses supply element counts, polarity, source
/// and vibration. This base forwards identity properties, per-frame update calls and listening
/// calls to the wrapped device. Each successfully built instance takes an id from a static counter
/// shared by all subclasses. Matches and Compare use the forwarded identity values to pair or order
/// joysticks, and disposal releases the wrapped device once.
/// </summary>
internal abstract class HidJoystick : System.IDisposable, IHidDevice, JoystickSource
{
    protected readonly int uniqueId;
    protected readonly HidDevice Device;

    private bool isDisposed;
    private static int uniqueIdCounter;

    public abstract void SetElementChangedDelegate(IElementChangedListener handler);
    public abstract void UpdateValueOfAllElements();
    public abstract bool IsButtonPressureSensitive(int buttonIndex);
    public abstract ElementPolarity Polarity { get; }
    public abstract Rewired.InputSource Source { get; }
    public abstract int ButtonCount { get; }
    public abstract int AxisCount { get; }
    public abstract int HatCount { get; }
    public abstract bool SupportsVibration { get; }
    public abstract int VibrationMotorCount { get; }
    public abstract void SetVibration(int motorIndex, float motorLevel, bool stopOtherMotors);
    public abstract void StopVibration();

    /// <summary>
    /// A null device throws ArgumentNullException. The catch logs a warning, runs Dispose and
    /// rethrows. With no device, Dispose only marks the instance disposed. Because the rethrow
    /// comes before the id is drawn, a failed construction never consumes an id.
    /// </summary>
    protected HidJoystick(HidDevice hidDevice)
    {
        this.Device = hidDevice;
        try
        {
            this.Device = hidDevice;
            if (this.Device == null)
            {
                throw new System.ArgumentNullException();
            }
        }
        catch
        {
            Rewired.Logger.LogWarning("Error creating HID joystick!");
            this.Dispose();
            throw;
        }
        uniqueId = GetNextUniqueId();
    }

    public virtual bool IsAvailable
    {
        // False once disposed, with no device, or when the device reports no elements.
        get { return !isDisposed && this.Device != null && this.Device.HasElements; }
    }

    public virtual bool Matches(HidJoystick other, bool compareLocation)
    {
        // The cheap integer counts are checked before the identity fields, and any single
        // difference returns false. String fields are compared by value with the string operator,
        // so two null serial numbers count as equal.
        if (other == null) return false;
        if (this.ButtonCount != other.ButtonCount) return false;
        if (this.AxisCount != other.AxisCount) return false;
        if (this.HatCount != other.HatCount) return false;
        if (this.VendorId != other.VendorId) return false;
        if (this.ProductId != other.ProductId) return false;
        if (this.VersionNumber != other.VersionNumber) return false;
        if (this.ManufacturerName != other.ManufacturerName) return false;
        if (this.SerialNumber != other.SerialNumber) return false;
        if (this.ProductName != other.ProductName) return false;
        if (this.Index != other.Index) return false;
        // With compareLocation false, the location is ignored and every other field above must
        // still be equal.
        if (!compareLocation) return true;

        if (this.LocationId != other.LocationId) return false;

        return true;
    }

    public int UniqueId { get { return this.uniqueId; } }
    /// <summary>
    /// The five parts are joined with no separator before formatting. For example, vendor 1118 and
    /// product 654 contribute "1118654" to the string passed to FormatHardwareIdentifierString.
    /// </summary>
    public string Name { get { return Rewired.Utils.InputTools.FormatHardwareIdentifierString(string.Format("{0}{1}{2}{3}{4}", Rewired.ReInput.currentPlatform.ToString(), this.Source, this.SerialNumber, this.VendorId, this.ProductId)); } }
    public uint Service { get { return this.Device.Service; } }
    public Rewired.HID.DeviceConnectionType ConnectionType { get { return this.Device.ConnectionType; } }
    public string SerialNumber { get { return this.Device.SerialNumber; } }
    public string ProductName { get { return this.Device.ProductName; } }
    public int VendorId { get { return this.Device.VendorId; } }
    public int ProductId { get { return this.Device.ProductId; } }
    public System.Guid InstanceGuid { get { return this.Device.InstanceGuid; } }
    public System.Guid ProductGuid { get { return this.Device.ProductGuid; } }
    public Rewired.HID.Drivers.HIDDeviceDriver Driver { get { return this.Device.Driver; } }
    public Rewired.Controller.Extension Extension { get { return this.Device.Extension; } }
    public string ManufacturerName { get { return this.Device.ManufacturerName; } }
    public string Transport { get { return this.Device.Transport; } }
    public long VersionNumber { get { return this.Device.VersionNumber; } }
    public ushort PrimaryUsagePage { get { return this.Device.PrimaryUsagePage; } }
    public ushort PrimaryUsage { get { return this.Device.PrimaryUsage; } }

    public long LocationId { get { return this.Device.LocationId; } }
    public int Index { get { return this.Device.LogicalDeviceIndex; } }
    public string Manufacturer { get { return this.Device.Manufacturer; } }
    /// <summary>
    /// Subclasses that also implement JoystickValues report CustomDriver, and all others report
    /// Joystick.
    /// </summary>
    public HidDeviceType deviceType { get { return this is JoystickValues ? HidDeviceType.CustomDriver : HidDeviceType.Joystick; } }

    /// <summary>
    /// Uses whichever update loop ReInput is currently running.
    /// </summary>
    public virtual void Update() { Update(Rewired.ReInput.currentUpdateLoop); }
    public virtual void Update(Rewired.UpdateLoopType updateLoop) { this.Device.Update(updateLoop); }
    public virtual void UpdateFinished() { this.Device.UpdateFinished(); }
    public virtual void StartListening() { this.Device.StartListening(); }
    public virtual void StopListening() { this.Device.StopListening(); }

    /// <summary>
    /// The finalizer passes false, so the wrapped device is left alone and only the disposed flag
    /// is set.
    /// </summary>
    ~HidJoystick() { Dispose(false); }
    /// <summary>
    /// SuppressFinalize keeps the finalizer from running again after an explicit dispose.
    /// </summary>
    public void Dispose() { Dispose(true); System.GC.SuppressFinalize(this); }
    protected virtual void Dispose(bool disposing)
    {
        // Repeated calls return early, so the wrapped device is disposed at most once.
        if (isDisposed) return;
        if (disposing) { if (this.Device != null) this.Device.Dispose(); }
        isDisposed = true;
    }

    /// <summary>
    /// Returns the current counter value and then advances the counter. Starting from 0, the first
    /// call returns 0 and leaves 1. When the counter has reached int.MaxValue, that value is
    /// returned and the counter wraps to 0 instead of overflowing.
    /// </summary>
    private static int GetNextUniqueId()
    {
        int result = uniqueIdCounter;
        if (uniqueIdCounter >= int.MaxValue)
        {
            uniqueIdCounter = 0;
        }
        else
        {
            uniqueIdCounter++;
        }
        return result;
    }

    // Static comparison for sorts
    public static int Compare(HidJoystick first, HidJoystick second)
    {
        // Sorts by LocationId ascending, then by Index. For example, location 5 comes before
        // location 9, and two devices at location 5 are ordered by Index. It returns 0 only when both
        // are equal.
        if (first.LocationId > second.LocationId) return 1;
        if (first.LocationId < second.LocationId) return -1;
        // Reached only when both LocationId values are equal.
        if (first.Index > second.Index) return 1;
        if (first.Index < second.Index) return -1;
        return 0;
    }
}
