/// <summary>
/// Stores an input code, its latest raw integer reading and a started flag, which callers can only
/// read.
/// </summary>
internal abstract class InputAxisBase {
	public readonly int Code;
	protected int RawValue;
	protected bool Started;

	public int CurrentValue {
		get {
			return this.RawValue;
		}
	}

	public bool WasActive {
		get {
			return this.Started;
		}
	}

	public InputAxisBase(int keyCode) {
		this.Code = keyCode;
	}
}
