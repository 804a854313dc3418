/*
 * Receives input reports from a native HID device and raises them to managed subscribers.
 * StartListening allocates a native buffer and keeps a static callback, registers both with the
 * device, then schedules the device on the calling thread's current run loop. StopListening undoes
 * these steps in reverse order. The callback gets this instance's tracker id as its context, looks
 * the instance up by that id, and invokes the event with the report id, pointer, length and
 * ReInput.realTime. Dispose stops listening and unregisters the id. The finalizer only sets the
 * disposed flag.
 */
using System;
using System.Threading;
using Rewired;
using Rewired.Utils.Attributes;
using Rewired.Utils.Classes.Data;
using Rewired.Utils.Classes.Utility;

internal sealed class HidInputDevice : IDisposable
{
    private readonly uint _instanceId;
    private bool _isListening = false;
    private bool _disposed = false;

    private readonly IntPtr _deviceRef;
    private IntPtr _runLoop = IntPtr.Zero;
    private NativeBuffer _buffer = null;
    private readonly int _maxInputReportSize;
    private IOHidNative.InputReportNativeCallback _callback = null;

    private InputReportHandler _inputReportReceived;

    public event InputReportHandler InputReportReceived
    {
        add
        {
            // Lock-free subscribe: it combines with the current delegate and publishes with
            // CompareExchange. If another thread changed the field in between, it retries, so
            // concurrent adds and removes are not lost.
            InputReportHandler current = _inputReportReceived;
            InputReportHandler previous;
            do
            {
                previous = current;
                InputReportHandler combined = (InputReportHandler)Delegate.Combine(previous, value);
                current = Interlocked.CompareExchange(ref _inputReportReceived, combined, previous);
            }
            while (current != previous);
        }
        remove
        {
            InputReportHandler current = _inputReportReceived;
            InputReportHandler previous;
            do
            {
                previous = current;
                InputReportHandler remaining = (InputReportHandler)Delegate.Remove(previous, value);
                current = Interlocked.CompareExchange(ref _inputReportReceived, remaining, previous);
            }
            while (current != previous);
        }
    }

    public HidInputDevice(IntPtr deviceRef, int maxInputReportSize)
    {
        _deviceRef = deviceRef;
        _maxInputReportSize = maxInputReportSize;
        // This id is the context the native callback receives, and the only way it finds this
        // instance. It stays registered until Dispose.
        _instanceId = ObjectInstanceTracker.Default.Register(this);
    }

    public void Prepare()
    {
    }

    public void StartListening()
    {
        if (_deviceRef == IntPtr.Zero) return;
        if (_isListening) return;

        try
        {
            // Each step must succeed in order; on failure or exception the device stays marked as
            // not listening, and what the earlier steps set up is released again.
            if (!CreateBufferAndCallback()) return;
            if (!RegisterCallback()) { DestroyBufferAndCallback(); return; }
            if (!AddToRunLoop()) { UnregisterCallback(); DestroyBufferAndCallback(); return; }
        }
        catch (Exception)
        {
            return;
        }

        // Set only after all three steps succeed, so a later StartListening call retries a failed
        // setup from the start.
        _isListening = true;
    }

    public void StopListening()
    {
        if (_deviceRef == IntPtr.Zero)
        {
            return;
        }

        if (!_isListening)
        {
            return;
        }

        try
        {
            RemoveFromRunLoop();
            UnregisterCallback();
            DestroyBufferAndCallback();
        }
        catch (Exception)
        {
        }

        // Cleared even if a teardown step threw, so a later StartListening builds everything
        // again.
        _isListening = false;
    }

    private bool CreateBufferAndCallback()
    {
        try
        {
            // Create the buffer
            if (_buffer == null)
            {
                _buffer = new NativeBuffer(_maxInputReportSize);
            }

            // Create the callback
            if (_callback == null)
            {
                // Holding the delegate in a field keeps it reachable while native code has a
                // pointer to it.
                _callback = OnInputReport;
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private bool DestroyBufferAndCallback()
    {
        try
        {
            // Dispose buffer
            if (_buffer != null)
            {
                _buffer.Dispose();
                _buffer = null;
            }

            // Dispose callback
            if (_callback != null)
            {
                _callback = null;
            }

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    private bool RegisterCallback()
    {
        try
        {
            // Native code writes reports into this buffer, so the buffer must outlive the
            // registration. The context is the id cast to int, and OnInputReport casts it back.
            // For example, id 3000000000 becomes -1294967296 and returns to 3000000000 through the
            // uint cast.
            IOHidNative.IOHIDDeviceRegisterInputReportCallback(_deviceRef, (IntPtr)_buffer, (CFIndex)_buffer.Length, _callback, new IntPtr((int)_instanceId));
            return true;
        }
        catch
        {
            return false;
        }
    }

    private bool UnregisterCallback()
    {
        try
        {
            // Re-registering with a null callback and a zero buffer replaces the earlier
            // registration. StopListening does this before DestroyBufferAndCallback frees the
            // buffer.
            IOHidNative.IOHIDDeviceRegisterInputReportCallback(_deviceRef, IntPtr.Zero, (CFIndex)0, null, IntPtr.Zero);
            return true;
        }
        catch
        {
            return false;
        }
    }

    private bool AddToRunLoop()
    {
        if (_deviceRef == IntPtr.Zero)
        {
            return false;
        }

        IntPtr intPtr;
        try
        {
            // The device is scheduled on the run loop of whichever thread calls StartListening.
            // Reports are delivered only while that loop runs.
            intPtr = CoreFoundation.CFRunLoopGetCurrent();
        }
        catch
        {
            return false;
        }

        try
        {
            // The loop is retained so the reference stays valid until RemoveFromRunLoop
            // unschedules from the same loop and releases it.
            _runLoop = CoreFoundation.CFRetain(intPtr);
        }
        catch
        {
            return false;
        }

        try
        {
            IOHidNative.IOHIDDeviceScheduleWithRunLoop(_deviceRef, _runLoop, CoreFoundation.kCFRunLoopDefaultMode);
        }
        catch
        {
            if (_runLoop != IntPtr.Zero)
            {
                CoreFoundation.CFRelease(_runLoop);
            }
            return false;
        }

        return true;
    }

    private bool RemoveFromRunLoop()
    {
        if (_deviceRef == IntPtr.Zero)
        {
            return false;
        }

        if (_runLoop == IntPtr.Zero)
        {
            return false;
        }

        try
        {
            IOHidNative.IOHIDDeviceUnscheduleFromRunLoop(_deviceRef, _runLoop, CoreFoundation.kCFRunLoopDefaultMode);
        }
        catch
        {
            return false;
        }

        try
        {
            CoreFoundation.CFRelease(_runLoop);
        }
        catch
        {
            return false;
        }

        return true;
    }

    [MonoPInvokeCallback(typeof(IOHidNative.InputReportNativeCallback))]
    private static void OnInputReport(IntPtr context, int result, IntPtr sender,
        HidDictionaryKey.HidReportType type, uint reportId, IntPtr report, CFIndex reportLength)
    {
        // Reports are dropped when the result status is nonzero, the length is zero or negative,
        // the pointer is null, or the type is anything other than 0.
        if (result != 0 || (int)reportLength <= 0 || report == IntPtr.Zero || (int)type != 0)
        {
            return;
        }

        HidInputDevice value;
        // After Dispose has unregistered the id, the lookup fails, so late reports are ignored.
        if (!ObjectInstanceTracker.Default.TryGetInstance((uint)context.ToInt32(), out value))
        {
            return;
        }

        // The handler is read into a local once, so a concurrent remove between the null check and
        // the call cannot make it null.
        InputReportHandler handler = value._inputReportReceived;
        if (handler == null)
        {
            return;
        }

        // The timestamp is ReInput.realTime when the callback runs, not a time supplied by the
        // device.
        handler(reportId, report, (int)reportLength, ReInput.realTime);
    }

    ~HidInputDevice()
    {
        Dispose(false);
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only the disposing path stops listening and unregisters the id. The finalizer path just sets
    /// the flag.
    /// </summary>
    private void Dispose(bool disposing)
    {
        if (_disposed) return;
        if (disposing)
        {
            StopListening();
            ObjectInstanceTracker.Default.Unregister(_instanceId);
        }
        _disposed = true;
    }

    public delegate void InputReportHandler(uint reportId, IntPtr report, int reportLength, double timestamp);
}
