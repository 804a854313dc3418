using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Rewired;

// Interface for HID Queue
internal sealed class HidValueQueue : IDisposable {

    /// <summary>
    /// Native HID code calls back through this signature, so it must stay cdecl and match the
    /// callback's context, result and sender arguments.
    /// </summary>
    [UnmanagedFunctionPointerAttribute(CallingConvention.Cdecl)]
    private delegate void ValueCallback(System.IntPtr context, int result, System.IntPtr sender);

    private System.IntPtr m_queueRef;
    private System.IntPtr m_runLoopCurrent;
    private bool m_running;
    private Action<HidValueQueue> m_onValueAvailable;

    /// <summary>
    /// HID queue ID. This is used to find a specific instance of this class from the native callback.
    /// </summary>
    private readonly uint id;
    /// <summary>
    /// Held in a field so the delegate outlives every native call through its function pointer; if
    /// it were collected while scheduled, the callback would jump into freed code.
    /// </summary>
    private ValueCallback m_valueAvailableCallback;
    private bool m_isDisposed;

    /// <summary>
    /// Initializes a new instance of the <see cref="HidValueQueue"/> class.
    /// </summary>
    /// <param name="hidDeviceRef">HID device reference to open a queue for.</param>
    /// <param name="size">Size of the queue.</param>
    /// <exception cref="System.ArgumentNullException">hidDeviceRef</exception>
    private HidValueQueue(System.IntPtr hidDeviceRef, uint size) {

        // Register with the ObjectInstanceTracker to get an ID
        id = Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.Register(this);

        // The tracker registration happens before this block, so a failure here runs Dispose,
        // which unregisters the id before the exception is rethrown.
        try {

            if(hidDeviceRef == System.IntPtr.Zero) throw new System.ArgumentNullException("hidDeviceRef");

            // Create the queue
            m_queueRef = IOHidNative.IOHIDQueueCreate(CoreFoundation.kCFAllocatorDefault, hidDeviceRef, (CFIndex)(int)size, 0u); // IOOptionBits = UInt32
            // A zero queue ref fails the construction, so Create returns null.
            if(m_queueRef == System.IntPtr.Zero) throw new System.Exception("IOHIDQueueCreate failed");
            IOHidNative.RegisterQueueWithDevice(hidDeviceRef, m_queueRef);

        } catch {
            Logger.LogWarning("Error creating HID queue!");
            Dispose();
            throw; // Rethrow the exception
        }
    }

    /// <summary>
    /// Checks if the queue is started.
    /// </summary>
    public bool IsStarted {
        get {
            return m_running;
        }
    }

    /// <summary>
    /// Adds an element to the queue.
    /// </summary>
    /// <param name="element">Element.</param>
    public void AddElement(HidElement element) {
        if(element == null) return;
        if(element.ElementRef == System.IntPtr.Zero) return; // no element ref
        try {
            IOHidNative.IOHIDQueueAddElement(m_queueRef, element.ElementRef);
        } catch {
            // Don't allow exceptions to be thrown in this call.
        }
    }

    /// <summary>
    /// Adds only the top-level elements; children are skipped.
    /// </summary>
    public void AddElements(List<HidElement> elements) {
        AddElements(elements, false);
    }

    public void AddElements(List<HidElement> elements, bool recursive) {
        if(elements == null) return;
        for(int i = 0; i < elements.Count; i++) {
            var element = elements[i];
            AddElement(element);
            // Recursion keeps the flag, so children at every depth are added.
            if(recursive) AddElements(element.Children, true);
        }
    }

    /// <summary>
    /// Sets the callback to be called when values are available in the queue.
    /// </summary>
    /// <param name="callback">Callback.</param>
    public void SetCallback(Action<HidValueQueue> callback) {
        m_onValueAvailable = callback;
    }

    /// <summary>
    /// Errors are swallowed; check IsStarted to learn whether scheduling succeeded.
    /// </summary>
    public void Start() {
        try {
            StartOnRunLoop(CoreFoundation.CFRunLoopGetCurrent());
        } catch {
        }
    }

    // Schedules the queue with run loop to capture events.
    public void StartOnRunLoop(System.IntPtr runLoop) {
        if(m_running) return; // already running
        try {
            // The run loop is retained for as long as the queue is scheduled on it, and Stop
            // releases it.
            m_runLoopCurrent = CoreFoundation.CFRetain(runLoop);
        } catch {
            return; // Failed to retain the current run loop
        }

        // The delegate is created once and reused on restart, so the pointer given to native code
        // stays valid.
        if(m_valueAvailableCallback == null) {
            m_valueAvailableCallback = new ValueCallback(ValueAvailableCallback);
        }
        try {
            // Set the call back
            IOHidNative.IOHIDQueueRegisterValueAvailableCallback(m_queueRef, Marshal.GetFunctionPointerForDelegate(m_valueAvailableCallback), new System.IntPtr((int)this.id));

            // Schedule queue callbacks with the current thread's run loop.
            IOHidNative.IOHIDQueueScheduleWithRunLoop(m_queueRef, m_runLoopCurrent, CoreFoundation.kCFRunLoopDefaultMode);

            // Start the queue
            IOHidNative.IOHIDQueueStart(m_queueRef);
            
        } catch {

            // Release run loop
            if(m_runLoopCurrent != System.IntPtr.Zero) CoreFoundation.CFRelease(m_runLoopCurrent);

            return; // failed above
        }

        // Set only after every native step succeeded, so a failed start can be retried.
        m_running = true;
    }

    // Unschedules the queue from the run loop and stops it.
    public void Stop() {
        if(!m_running) return; // Not running

        try {
            // Unschedule the queue
            IOHidNative.IOHIDQueueUnscheduleFromRunLoop(m_queueRef, m_runLoopCurrent, CoreFoundation.kCFRunLoopDefaultMode);

            // Stop the queue
            IOHidNative.IOHIDQueueStop(m_queueRef);

            // Release the run loop
            CoreFoundation.CFRelease(m_runLoopCurrent);

        } catch {}

        // Cleared even when a native call throws, so the queue always counts as stopped
        // afterwards.
        m_runLoopCurrent = System.IntPtr.Zero;
        m_running = false;
    }

    /// <summary>
    /// Copies next HID value.
    /// </summary>
    /// <param name="result">Result.</param>
    /// <returns><c>true</c>, if next value was copied and returned, <c>false</c> otherwise.</returns>
    public bool TryReadNextValue(ref HidValue result) {
        System.IntPtr valueRef;
        try {
            // A zero timeout polls without blocking; a null ref means the queue is empty.
            valueRef = IOHidNative.IOHIDQueueCopyNextValueWithTimeout(m_queueRef, 0.0d);
        } catch {
            return false;
        }
        if(valueRef == System.IntPtr.Zero) return false;
        // The value ref comes from a Copy call, so the caller owns it; result takes it over.
        result.Attach(valueRef);
        return true;
    }

    [Rewired.Utils.Attributes.MonoPInvokeCallback(typeof(ValueCallback))]
    private static void ValueAvailableCallback(System.IntPtr context, int result, System.IntPtr sender) {
        HidValueQueue inst;
        // The id is recovered from the context pointer; unknown ids are ignored.
        if(Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.TryGetInstance<HidValueQueue>((uint)context.ToInt32(), out inst))
            inst.m_onValueAvailable(inst);
    }

    /// <Summary>
    /// Finalize this instance.
    /// </Summary>
    ~HidValueQueue() {
        // Native releases happen only when disposing, so the finalizer path leaves the queue and
        // the tracker entry untouched.
        Dispose(false);
    }

    /// <summary>
    /// Releases all resource used.
    /// </summary>
    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposing) {
        if(m_isDisposed) return;

        if(disposing) {
            // Unscheduling has to come before the queue is released so the run loop stops holding
            // a reference to a queue that is being freed.
            Stop();

            if(m_queueRef != System.IntPtr.Zero) {
                CoreFoundation.CFRelease(m_queueRef);
                m_queueRef = System.IntPtr.Zero;
            }

            Rewired.Utils.Classes.Utility.ObjectInstanceTracker.Default.Unregister(id);
        }

        m_isDisposed = true;
    }

    /// <summary>
    /// Create a new <see cref="HidValueQueue"/> object.
    /// </summary>
    /// <param name="hidDeviceRef">HID device.</param>
    /// <param name="size">Size of the queue.</param>
    /// <returns>A new <see cref="HidValueQueue"/> object.</returns>
    public static HidValueQueue Create(System.IntPtr hidDeviceRef, uint size) {
        // Returns null on any failure instead of throwing, so callers must check for null.
        if(hidDeviceRef == System.IntPtr.Zero) return null;
        try {
            return new HidValueQueue(hidDeviceRef, size);
        } catch {
            return null;
        }
    }
}
