internal struct HidValue {

    nint _valueRef;
    uint _cookie;

    #region Public Methods

    /// <summary>
    /// Re-attaching resets the cookie but does not release a previous value; Release must be called
    /// first.
    /// </summary>
    public void Attach(nint valueRef) {
        _valueRef = valueRef;
        _cookie = 0;

        if(_valueRef == System.IntPtr.Zero) return;

        // The cookie is read through the value's element, so both pointers must be non-zero.
        nint reference = ElementRef;
        if(reference != System.IntPtr.Zero) {
            try {
                _cookie = IOHidNative.GetCookieValue(reference);
            } catch {}
        }
    }

    public void Release() {
        if(_valueRef != System.IntPtr.Zero) {
            try {
                CoreFoundation.CFRelease(_valueRef);
            } catch {}
            // The pointer is cleared even if CFRelease throws, so Release can run twice without
            // releasing twice.
            _valueRef = System.IntPtr.Zero;
        }
    }
    #endregion
    
    #region Public Properties

    public uint Cookie { get { return _cookie; } }
    public int IntegerValue {
        get {
            int value;
            try {
                // Native failures read as 0, which cannot be told apart from a real zero reading.
                value = (int)IOHidNative.IOHIDValueGetIntegerValue(_valueRef);
            } catch {
                value = 0;
            }

            return value;
        }
    }
    public nint ElementRef {
        get {
            try {
                return IOHidNative.IOHIDValueGetElement(_valueRef);
            } catch {
                return System.IntPtr.Zero;
            }
        }
    }
    #endregion
}
