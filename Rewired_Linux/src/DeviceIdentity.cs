/// <summary>
/// Call ComputeIdentity after filling VendorId, ProductId and BaseName; the derived ids are not
/// refreshed on their own.
/// </summary>
internal class DeviceIdentity {
	public string Label;
	public readonly DeviceIdentity.ExtraInfo Extra;
	public readonly InputFlags Bindings;
	public string Tag;
	public string Suffix;
	public string Comment;
	public string Description;
	public string BaseName;
	public string Category;
	public string Subcategory;
	public bool IsHidden;
	public bool IsEditable;
	public string Keyword;
	public string Alias;
	public string Path;
	public int ProductId;
	public int VendorId;
	public string Manufacturer;
	public string Revision;
	public string SerialNumber;
	public Rewired.PidVid HardwareId;
	public System.Guid InstanceGuid;

	public DeviceIdentity() {
		this.Extra = new DeviceIdentity.ExtraInfo();
		this.Bindings = new InputFlags();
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
	/// Same device means matching product, vendor, revision, IsEditable and BaseName. Label, Path,
	/// SerialNumber and the Extra fields are ignored, and a null argument is never a match.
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

		// String inequality compares by value, and two null revisions count as equal.
		if(this.Revision != other.Revision) {
			return false;
		}

		if(this.IsEditable != other.IsEditable) {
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
