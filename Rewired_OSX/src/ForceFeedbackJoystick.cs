/*
 * Drives force feedback on a joystick by turning per-motor vibration levels into one native
 * constant-force effect. SetVibration only writes clamped levels into the base value buffer and
 * sets the dirty flag. Commit then rebuilds the effect from those levels: it releases any old
 * effect, creates a new one, downloads it and starts it. StopVibration clears the levels and tears
 * the effect down at once, without touching the dirty flag. Releasing the device always releases
 * the effect first.
 */
using System;
using System.Runtime.InteropServices;
using Rewired.Utils;

internal class ForceFeedbackJoystick : ForceFeedbackDeviceBase, IForceFeedbackDevice
{
    public ForceFeedbackJoystick(IntPtr deviceRef, FFCAPABILITIES capabilities) : base(deviceRef, capabilities)
	{
	}

    /// <summary>
    /// These aliases map base-class state to local names. effectRef returns by ref, so the native
    /// create call writes the new handle straight into the base AuxHandle.
    /// </summary>
    private int axisCount { get { return this.MotorCount; } }
    private bool isSupported { get { return this.HasDeviceHandle; } }
    private float[] motorLevels { get { return this.ValueBuffer; } }
    private bool vibrationDirty { get { return this.IsDirty; } set { this.IsDirty = value; } }
    private IntPtr ffDeviceRef { get { return this.DeviceHandle; } }
    private ref IntPtr effectRef { get { return ref this.AuxHandle; } }
    private bool effectCreated { get { return this.HasAuxHandle; } }

    /// <summary>
    /// The effect is rebuilt from the current levels before the base commit runs.
    /// </summary>
    protected override void Commit()
    {
        this.CreateEffect();
        base.Commit();
    }

    /// <summary>
    /// The effect is released before the base releases the device handle it was created on.
    /// </summary>
    protected override bool ReleaseFFDevice()
    {
        this.ReleaseEffect();
        return base.ReleaseFFDevice();
    }

    /// <summary>
    /// A negative or too-large index, or a missing device handle, makes this a no-op. The strength
    /// is clamped to 0..1, so 1.4 is stored as 1. Nothing reaches the device until Commit.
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
        if (stopOtherMotors)
        {
            Array.Clear(this.motorLevels, 0, this.motorLevels.Length);
        }
        this.motorLevels[motorIndex] = MathTools.Clamp01(strength);
        this.vibrationDirty = true;
    }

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
        // Any existing effect is released so its handle is not overwritten and lost.
        this.ReleaseEffect();
        FFEFFECT effectData = default(FFEFFECT);
        FFCONSTANTFORCE constantForceData = default(FFCONSTANTFORCE);
        effectData.size = (uint)Marshal.SizeOf(effectData);
        effectData.duration = ForceFeedbackConstants.FF_INFINITE;
        // Only the first motor's level sets the magnitude, scaled to 0..10000. For example, 0.5
        // becomes 5000 and -0.2 becomes 0.
        constantForceData.magnitude = MathTools.Clamp((int)(this.motorLevels[0] * 10000f), 0, 10000);
        // The parameters are pinned so their address can be passed inside effectData. The handle
        // is freed in the finally block whatever the outcome.
        GCHandle paramsHandle = GCHandle.Alloc(constantForceData, GCHandleType.Pinned);
        effectData.typeSpecificParams = paramsHandle.AddrOfPinnedObject();
        try
        {
            // A non-zero result and a null handle both count as failure. The catch then releases
            // any partial effect and returns without downloading or starting.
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
        // The effect is started for one iteration, and its duration was set to FF_INFINITE.
        this.StartEffect(1u, default(EffectStartMode));
    }

    /// <summary>
    /// StartEffect, StopEffect, UnloadEffect and DownloadEffect each return false when there is no
    /// device or effect handle, or when the native call throws or does not return Success.
    /// </summary>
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
    /// The effect is unloaded, then released. The finally block clears the handle even on failure,
    /// so effectCreated becomes false and later effect calls become no-ops.
    /// </summary>
    private bool ReleaseEffect()
    {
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
