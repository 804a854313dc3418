internal struct HidValue {

    nint _element;
    uint _valueLength;

    #region Public Methods

    /// <summary>
    /// Re-attaching resets the length but does not release a previous value; Release must be called
    /// first.
    /// </summary>
    public void Attach(nint element) {
        _element = element;
        _valueLength = 0;

        if(_element == System.IntPtr.Zero) return;

        // The length is read through the value's element, so both pointers must be non-zero.
        nint reference = ElementRef;
        if(reference != System.IntPtr.Zero) {
            try {
                _valueLength = (uint) IOHidNative.GetValueLength(reference);
            } catch {}
        }
    }

    public void Release() {
        if(_element != System.IntPtr.Zero) {
            try {
                CoreFoundation.CFRelease(_element);
            } catch {}
            // The pointer is cleared even if CFRelease throws, so Release can run twice without
            // releasing twice.
            _element = System.IntPtr.Zero;
        }
    }
    #endregion
    
    #region Public Properties

    public uint ValueLength { get { return _valueLength; } }
    public int IntegerValue {
        get {
            int value;
            try {
                // Native failures read as 0, which cannot be told apart from a real zero reading.
                value = (int)IOHidNative.IOHIDValueGetIntegerValue(_element);
            } catch {
                value = 0;
            }

            return value;
        }
    }
    public nint ElementRef {
        get {
            try {
                return IOHidNative.IOHIDValueGetElement(_element);
            } catch {
                return System.IntPtr.Zero;
            }
        }
    }
    #endregion
}
