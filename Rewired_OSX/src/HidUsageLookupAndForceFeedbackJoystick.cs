using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Rewired.Utils;

internal sealed class HidUsageLookup
{
    private static HidUsageLookup instance;

    private UsagePage[] lookupTables;

    /// <summary>
    /// Lazily created on first access with no locking.
    /// </summary>
    public static HidUsageLookup Instance
    {
        get
        {
            if (HidUsageLookup.instance == null)
            {
                HidUsageLookup.instance = new HidUsageLookup(HidUsageLookup.CreateLookupTables());
            }
            return HidUsageLookup.instance;
        }
    }

    public HidUsageLookup(UsagePage[] lookupTables)
    {
        this.lookupTables = lookupTables;
    }

    /// <summary>
    /// A known page with an unknown usage returns the plain decimal number; an unknown page returns
    /// the usage in hex with a prefix.
    /// </summary>
    public string GetUsageName(uint usagePage, uint usage)
    {
        for (int i = 0; i < this.lookupTables.Length; i++)
        {
            if (this.lookupTables[i].UsagePageId == usagePage)
            {
                string result;
                if (this.lookupTables[i].Usages.TryGetValue(usage, out result))
                {
                    return this.lookupTables[i].Usages[usage];
                }
                return usage.ToString();
            }
        }
        return "Unknown usage: 0x" + usage.ToString("x");
    }

    /// <summary>
    /// Only the Generic Desktop page is defined, so every other page falls through to the
    /// unknown-usage text.
    /// </summary>
    private static UsagePage[] CreateLookupTables()
    {
        UsagePage[] array = new UsagePage[1];
        UsagePage genericDesktopPage = new UsagePage();
        genericDesktopPage.UsagePageId = 1u;
        genericDesktopPage.UsagePageName = "Generic Desktop";
        array[0] = genericDesktopPage;
        Dictionary<uint, string> dictionary = new Dictionary<uint, string>();
        dictionary.Add(0u, "Undefined");
        dictionary.Add(1u, "Pointer");
        dictionary.Add(2u, "Mouse");
        dictionary.Add(3u, "Reserved");
        dictionary.Add(4u, "Joystick");
        dictionary.Add(5u, "Game Pad");
        dictionary.Add(6u, "Keyboard");
        dictionary.Add(7u, "Keypad");
        dictionary.Add(8u, "Multi-axis Controller");
        dictionary.Add(48u, "X");
        dictionary.Add(49u, "Y");
        dictionary.Add(50u, "Z");
        dictionary.Add(51u, "Rx");
        dictionary.Add(52u, "Ry");
        dictionary.Add(53u, "Rz");
        dictionary.Add(54u, "Slider");
        dictionary.Add(55u, "Dial");
        dictionary.Add(56u, "Wheel");
        dictionary.Add(57u, "Hat Switch");
        dictionary.Add(58u, "Counted Buffer");
        dictionary.Add(59u, "Byte Count");
        dictionary.Add(60u, "Motion Wakeup");
        dictionary.Add(64u, "Vx");
        dictionary.Add(65u, "Vy");
        dictionary.Add(66u, "Vz");
        dictionary.Add(67u, "Vbrx");
        dictionary.Add(68u, "Vbry");
        dictionary.Add(69u, "Vbrz");
        dictionary.Add(70u, "Vno");
        dictionary.Add(128u, "System Control");
        dictionary.Add(129u, "System Power Down");
        dictionary.Add(130u, "System Sleep");
        dictionary.Add(131u, "System Wake Up");
        dictionary.Add(132u, "System Context Menu");
        dictionary.Add(133u, "System Main Menu");
        dictionary.Add(134u, "System App Menu");
        dictionary.Add(135u, "System Menu Help");
        dictionary.Add(136u, "System Menu Exit");
        dictionary.Add(137u, "System Menu Select");
        dictionary.Add(138u, "System Menu Right");
        dictionary.Add(139u, "System Menu Left");
        dictionary.Add(140u, "System Menu Up");
        dictionary.Add(141u, "System Menu Down");
        dictionary.Add(144u, "D-pad Up");
        dictionary.Add(145u, "D-pad Down");
        dictionary.Add(146u, "D-pad Right");
        dictionary.Add(147u, "D-pad Left");
        genericDesktopPage.Usages = dictionary;
        return array;
    }
}
internal class UsagePage
{
    public uint UsagePageId;

    public string UsagePageName;

    public Dictionary<uint, string> Usages;
}
internal class ForceFeedbackJoystick : ForceFeedbackDeviceBase, IForceFeedbackDevice
{
    public ForceFeedbackJoystick(IntPtr deviceRef, FFCAPABILITIES capabilities) : base(deviceRef, capabilities)
	{
	}

    private int axisCount { get { return this.MotorCount; } }
    private bool isSupported { get { return this.HasDeviceHandle; } }
    private float[] motorLevels { get { return this.ValueBuffer; } }
    private bool vibrationDirty { get { return this.IsDirty; } set { this.IsDirty = value; } }
    private IntPtr ffDeviceRef { get { return this.DeviceHandle; } }
    private ref IntPtr effectRef { get { return ref this.AuxHandle; } }
    private bool effectCreated { get { return this.HasAuxHandle; } }

    /// <summary>
    /// The effect is rebuilt from the current motor levels before the base commit runs.
    /// </summary>
    protected override void Commit()
    {
        this.CreateEffect();
        base.Commit();
    }

    /// <summary>
    /// The effect must be released before the device it belongs to is released by the base class.
    /// </summary>
    protected override bool ReleaseFFDevice()
    {
        this.ReleaseEffect();
        return base.ReleaseFFDevice();
    }

    /// <summary>
    /// Out-of-range motor indexes and unsupported devices are ignored silently; the level is
    /// clamped to 0..1 and only marked dirty, so it takes effect on the next commit.
    /// </summary>
    public void SetVibration(int motorIndex, float strength, bool stopOtherMotors)
    {
        if (motorIndex < 0)
        {
            return;
        }
        if (motorIndex >= this.axisCount)
        {
            return;
        }
        if (!this.isSupported)
        {
            return;
        }
        // Clearing first means only the requested motor keeps a non-zero level.
        if (stopOtherMotors)
        {
            Array.Clear(this.motorLevels, 0, this.motorLevels.Length);
        }
        this.motorLevels[motorIndex] = MathTools.Clamp01(strength);
        this.vibrationDirty = true;
    }

    /// <summary>
    /// Zeroes all levels, then stops and releases the effect, leaving no native effect until the
    /// next commit.
    /// </summary>
    public void StopVibration()
    {
        if (!this.isSupported)
        {
            return;
        }
        if (this.axisCount == 0)
        {
            return;
        }
        Array.Clear(this.motorLevels, 0, this.motorLevels.Length);
        this.StopEffect();
        this.ReleaseEffect();
    }
    private void CreateEffect()
    {
        if (!this.isSupported)
        {
            return;
        }
        if (this.axisCount == 0)
        {
            return;
        }
        // Any effect from an earlier commit is unloaded and released first, so at most one native
        // effect exists per device.
        this.ReleaseEffect();
        FFEFFECT effectData = default(FFEFFECT);
        FFCONSTANTFORCE constantForceData = default(FFCONSTANTFORCE);
        effectData.size = (uint)Marshal.SizeOf(effectData);
        // The all-ones value requests an effect that runs until it is stopped, rather than one
        // with a fixed duration.
        effectData.duration = ForceFeedbackConstants.FF_INFINITE;
        // The single constant force takes its magnitude from motor 0 only, scaled to 0..10000: a
        // level of 0.35 gives 3500.
        constantForceData.magnitude = MathTools.Clamp((int)(this.motorLevels[0] * 10000f), 0, 10000);
        // The parameter struct is pinned so the native create call can read it through
        // typeSpecificParams; the handle is freed in finally whether creation succeeds or not.
        GCHandle paramsHandle = GCHandle.Alloc(constantForceData, GCHandleType.Pinned);
        effectData.typeSpecificParams = paramsHandle.AddrOfPinnedObject();
        try
        {
            // The create call writes the new handle into effectRef; a non-zero result or a zero
            // handle is turned into an exception so both failures share the catch path below.
            if (NativeEffectApi.FFDeviceCreateEffect(this.ffDeviceRef, ForceFeedbackConstants.kFFEffectType_ConstantForce_ID, ref effectData, ref this.effectRef) != 0 || this.effectRef == IntPtr.Zero)
            {
                throw new Exception();
            }
        }
        catch
        {
            this.ReleaseEffect();
            return;
        }
        finally
        {
            GC.KeepAlive(paramsHandle);
            paramsHandle.Free();
        }
        this.DownloadEffect();
        // Started for one iteration; with the unbounded duration this keeps it playing until
        // stopped.
        this.StartEffect(1u, default(EffectStartMode));
    }

    private bool StartEffect(uint numIterations, EffectStartMode flags)
    {
        if (!this.isSupported || !this.effectCreated)
        {
            return false;
        }
        try
        {
            return NativeEffectApi.FFEffectStart(this.effectRef, numIterations, flags) == ResultCode.Success;
        }
        catch
        {
        }
        return false;
    }

    private bool StopEffect()
    {
        if (this.isSupported && this.effectCreated)
        {
            try
            {
                return NativeEffectApi.FFEffectStop(this.effectRef) == ResultCode.Success;
            }
            catch
            {
                return false;
            }
        }
        return false;
    }

    private bool UnloadEffect()
    {
        if (!this.isSupported || !this.effectCreated)
        {
            return false;
        }
        try
        {
            return NativeEffectApi.FFEffectUnload(this.effectRef) == ResultCode.Success;
        }
        catch
        {
        }
        return false;
    }

    private bool DownloadEffect()
    {
        if (!this.isSupported || !this.effectCreated)
        {
            return false;
        }
        try
        {
            return NativeEffectApi.FFEffectDownload(this.effectRef) == ResultCode.Success;
        }
        catch
        {
        }
        return false;
    }

    /// <summary>
    /// Unloads, then releases the native effect; effectRef is cleared in finally even when the
    /// release call throws, so a stale handle is never reused.
    /// </summary>
    private bool ReleaseEffect()
    {
        // Returns false without touching the device when no effect was created, which makes
        // repeated calls harmless.
        if (!this.isSupported || !this.effectCreated)
        {
            return false;
        }
        this.UnloadEffect();
        try
        {
            return NativeEffectApi.FFDeviceReleaseEffect(this.ffDeviceRef, this.effectRef) == ResultCode.Success;
        }
        catch
        {
        }
        finally
        {
            this.effectRef = IntPtr.Zero;
        }
        return false;
    }
}
