/// <summary>
/// Keeps one code's integer reading and the time it was last set, and maps the reading to -1..1 in
/// ScaledValue. The factory methods choose the mapping: CreateAbsolute copies calibration from
/// AxisCalibration2, and CreateRelative stores a RangeSpec and sets the relative flag. ScaledValue
/// checks Info.IsAbsolute before the relative flag.
/// </summary>
internal class CalibratedAxis : InputAxisBase {
	public readonly AxisCalibration Info;
	private readonly RangeSpec relativeInfo;
	private bool isRelative;
	private double lastUpdateTime;

	public bool IsRelative {
		get {
			return this.isRelative;
		}
		set {
			this.isRelative = value;
		}
	}

	public float ScaledValue {
		get {
			if(this.Info.IsAbsolute) {
				// A reading equal to the calibrated zero gives exactly 0, even where Zero is not
				// midway between Min and Max.
				if(this.RawValue == this.Info.Zero) {
					return 0f;
				}

				return Rewired.Utils.MathTools.ValueInNewRange((float)this.RawValue, (float)this.Info.Min, (float)this.Info.Max, -1f, 1f);
			} else if(this.isRelative) {
				int center = this.relativeInfo != null ? this.relativeInfo.Center : 0;
				// A relative axis not set within Timeout seconds snaps back to its centre, so this
				// getter also writes RawValue.
				if(this.relativeInfo != null && this.relativeInfo.Timeout > 0f && Rewired.ReInput.realTime > this.lastUpdateTime + this.relativeInfo.Timeout) {
					this.RawValue = center;
				}

				if(this.relativeInfo != null) {
					return Rewired.Utils.MathTools.ValueInNewRange((float)this.RawValue, (float)this.relativeInfo.Minimum, (float)this.relativeInfo.Maximum, -1f, 1f);
				} else {
					return (float)this.RawValue;
				}
			} else {
				return (float)this.RawValue;
			}
		}
	}

	private CalibratedAxis(int keyCode, RangeSpec relInfo = null) : base(keyCode) {
		this.Info = AxisCalibration.CreateDefault();
		this.relativeInfo = relInfo;
		this.SetValue(0, Rewired.ReInput.realTime);
	}

	private CalibratedAxis(int keyCode, AxisCalibration2 absInfo) : base(keyCode) {
		this.Info = (AxisCalibration)absInfo;
		this.SetValue(absInfo.Value, Rewired.ReInput.realTime);
	}

	public void SetValue(int value, double time) {
		this.RawValue = value;
		this.lastUpdateTime = time;
		// Started latches on the first nonzero value and is never cleared.
		if(!this.Started && value != 0) {
			this.Started = true;
		}
	}

	/// <summary>
	/// Example: raw 5 with delta -2 stores 3 and the new time.
	/// </summary>
	public void Offset(int delta, double time) {
		this.SetValue(this.RawValue + delta, time);
	}

	public static CalibratedAxis Create(int keyCode) {
		return new CalibratedAxis(keyCode, (RangeSpec)null);
	}

	public static CalibratedAxis CreateRelative(int keyCode, RangeSpec relInfo) {
		CalibratedAxis axis = new CalibratedAxis(keyCode, relInfo);
		axis.isRelative = true;
		return axis;
	}

	public static CalibratedAxis CreateAbsolute(int keyCode, AxisCalibration2 absInfo) {
		return new CalibratedAxis(keyCode, absInfo);
	}
}
