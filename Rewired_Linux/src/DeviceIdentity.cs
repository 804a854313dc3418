/// <summary>
/// Call ComputeIdentity after filling VendorId, ProductId and BaseName; the derived ids are not
/// refreshed on their own.
/// </summary>
internal class DeviceIdentity {
	public string ParentSyspath;
	public readonly DeviceIdentity.ExtraInfo Extra;
	public readonly InputFlags EffectSupport;
	public string Syspath;
	public string Sysname;
	public string Devpath;
	public string Devnode;
	public string BaseName;
	public string DevType;
	public string Name;
	public bool IsInitialized;
	public bool IsBluetooth;
	public string BusType;
	public string BluetoothAddress;
	public string Version;
	public int ProductId;
	public int VendorId;
	public string Manufacturer;
	public string Product;
	public string SerialNumber;
	public Rewired.PidVid HardwareId;
	public System.Guid InstanceGuid;

	public DeviceIdentity() {
		this.Extra = new DeviceIdentity.ExtraInfo();
		this.EffectSupport = new InputFlags();
	}

	public void ComputeIdentity() {
		// Casting to ushort keeps only the low 16 bits, so ids outside 0 to 65535 wrap rather than
		// fail.
		this.HardwareId = new Rewired.PidVid((ushort)this.ProductId, (ushort)this.VendorId);
		// The guid hashes BaseName alone, so devices sharing a base name get the same
		// InstanceGuid.
		this.InstanceGuid = Rewired.Utils.MiscTools.CreateGuidHashSHA1(this.BaseName);
	}

	/// <summary>
	/// Same device means matching product, vendor, Product, IsBluetooth and BaseName. ParentSyspath,
	/// Version, SerialNumber and the Extra fields are ignored, and a null argument is never a match.
	/// </summary>
	public bool IsSameDevice(DeviceIdentity other) {
		if(other == null) {
			return false;
		}

		if(this.ProductId != other.ProductId) {
			return false;
		}

		if(this.VendorId != other.VendorId) {
			return false;
		}

		// String inequality compares by value, and two null Product strings count as equal.
		if(this.Product != other.Product) {
			return false;
		}

		if(this.IsBluetooth != other.IsBluetooth) {
			return false;
		}

		if(this.BaseName != other.BaseName) {
			return false;
		}

		return true;
	}

	public class ExtraInfo {
		public string AbsCapabilities;
		public string EvCapabilities;
		public string FfCapabilities;
		public string KeyCapabilities;
		public string LedCapabilities;
		public string MscCapabilities;
		public string RelCapabilities;
		public string SndCapabilities;
		public string SwCapabilities;

		public ExtraInfo() {
		}
	}
}
