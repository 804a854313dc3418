/*
 * Wraps a native force-feedback device handle, with one float slot per force-feedback axis. Update
 * calls Commit only when IsDirty is set, and the base Commit just clears that flag. Dispose or the
 * finalizer releases the native device once.
 */
using System;

using System.Runtime.CompilerServices;

internal abstract class ForceFeedbackDeviceBase : IDisposable, IEffect
{
    protected IntPtr DeviceHandle;
    protected FFCAPABILITIES Capabilities;
    protected IntPtr AuxHandle;
    protected float[] ValueBuffer;
    protected bool IsDirty;
    private bool _IsDisposed;

    protected bool HasDeviceHandle
    {
        get { return DeviceHandle != IntPtr.Zero; }
    }
    protected bool HasAuxHandle
    {
        get { return AuxHandle != IntPtr.Zero; }
    }
    public int MotorCount
    {
        get { return (int)Capabilities.numFfAxes; }
    }

    public ForceFeedbackDeviceBase(IntPtr deviceRef, FFCAPABILITIES capabilities)
    {
        DeviceHandle = deviceRef;
        Capabilities = capabilities;
        // The buffer length equals numFfAxes, the same count MotorCount reports.
        ValueBuffer = new float[(int)capabilities.numFfAxes];
    }
    public virtual void Update()
    {
        if (IsDirty)
        {
            Commit();
        }
    }

    protected virtual void Commit()
    {
        IsDirty = false;
    }

    protected virtual bool ReleaseFFDevice()
    {
        // Any exception is swallowed and gives false, and the finally block clears DeviceHandle
        // even if the release fails.
        try
        {
            return NativeEffectApi.FFReleaseDevice(DeviceHandle) == ResultCode.Ok;
        }
        catch { }
        finally { DeviceHandle = IntPtr.Zero; }

        return false;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
    ~ForceFeedbackDeviceBase()
    {
        Dispose(false);
    }
    protected virtual void Dispose(bool disposing)
    {
        if (!_IsDisposed)
        {
            ReleaseFFDevice();
            // Once this flag is set, a later Dispose or finalizer call skips the release. The
            // release result is ignored.
            _IsDisposed = true;
        }
    }
}
