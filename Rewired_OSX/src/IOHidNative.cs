/*
 * Declares bindings into the macOS IOKit framework for HID devices, elements, the HID manager,
 * queues and values, and adds helpers that store a pointer-sized number on a device as a property
 * and read it back. RegisterQueueWithDevice and SetNumericProperty wrap the number in a CFNumber
 * under the DeviceQueueRef key. GetNumericProperty reads it back. Both pick the 64-bit or 32-bit
 * path from HidDeviceMonitor.Is64Bit, so writer and reader must see the same flag. The property
 * helpers check the handle's CoreFoundation type ID, pass the number through a short-lived
 * unmanaged buffer, and release any CFNumber they create. Element cookies come from one of two
 * private bindings to the same native entry point that differ only in return type.
 */
using Rewired;
using System;
using System.Runtime.InteropServices;

internal static class IOHidNative
{
    /// <summary>
    /// Zero value for the uint options parameters taken by the open, close, create and queue
    /// bindings below.
    /// </summary>
    public const uint NoOptions = 0u;
    /// <summary>
    /// Property key shared by SetNumericProperty and GetNumericProperty, so a value written under
    /// it is only found again if both use the same text.
    /// </summary>
    public const string DeviceQueueKeyName = "DeviceQueueRef";
    /// <summary>
    /// The DllImport attributes below spell out this path as a literal rather than naming this
    /// constant, so editing the constant alone does not retarget any binding.
    /// </summary>
    private const string IOKitLibrary = "/System/Library/Frameworks/IOKit.framework/IOKit";

    /// <summary>
    /// Compared against CFGetTypeID in the property helpers so a handle that is not an IOHIDDevice
    /// is rejected before any device property call is made on it.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceGetTypeID")]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDDeviceGetTypeID();

    /// <summary>
    /// Builds a device object from an IOKit service handle; under the CoreFoundation Create rule
    /// the caller owns the result and must release it.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceCreate")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDDeviceCreate(IntPtr allocator, uint service);

    /// <summary>
    /// Returns an IOReturn code as int, where zero is success; the device should be opened before
    /// values or reports are exchanged with it.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceOpen")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceOpen(IntPtr device, uint options);

    /// <summary>
    /// Pass the same options used when opening; closing is the counterpart of IOHIDDeviceOpen.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceClose")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceClose(IntPtr device, uint options);

    /// <summary>
    /// Follows the Get rule, so the returned reference is not owned by the caller;
    /// TryGetPropertyUInt32 and TryGetPropertyInt64 read it without releasing it.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceGetProperty")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDDeviceGetProperty(IntPtr device, IntPtr key);

    /// <summary>
    /// The bool result reports whether the property was set; SetPropertyUInt32 and SetPropertyInt64
    /// do not inspect it.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceSetProperty")]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDDeviceSetProperty(IntPtr device, IntPtr key, IntPtr property);

    /// <summary>
    /// Follows the Copy rule: the returned CFArray of elements belongs to the caller and must be
    /// released.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceCopyMatchingElements")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDDeviceCopyMatchingElements(IntPtr device, IntPtr matching, uint options);

    /// <summary>
    /// Callbacks registered on the device fire only while it is scheduled on a run loop;
    /// unscheduling must use the same run loop and mode.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceScheduleWithRunLoop")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceScheduleWithRunLoop(IntPtr device, IntPtr runLoop, IntPtr runLoopMode);

    /// <summary>
    /// Must be given the same run loop and mode that were passed when scheduling, or the device
    /// stays scheduled.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceUnscheduleFromRunLoop")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceUnscheduleFromRunLoop(IntPtr device, IntPtr runLoop, IntPtr runLoopMode);

    /// <summary>
    /// The marshaller builds a native thunk for the delegate, so the delegate instance must stay
    /// referenced from managed code for as long as it is registered or native code will call a
    /// collected thunk.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceRegisterRemovalCallback")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceRegisterRemovalCallback(IntPtr device, DeviceRemovalCallback callback, IntPtr context);

    /// <summary>
    /// Like the removal callback, the delegate must be kept alive by the caller while registered;
    /// which values reach it is narrowed by the input value matching calls below.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceRegisterInputValueCallback")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceRegisterInputValueCallback(IntPtr device, InputValueCallback callback, IntPtr context);

    /// <summary>
    /// The report buffer is written by native code on each report, so it must be unmanaged or
    /// pinned memory of at least reportLength bytes for as long as the callback is registered.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceRegisterInputReportCallback")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceRegisterInputReportCallback(IntPtr device, IntPtr report, CFIndex reportLength, InputReportNativeCallback callback, IntPtr context);

    /// <summary>
    /// Sets one matching dictionary that filters which element values are delivered to the input
    /// value callback.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceSetInputValueMatching")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceSetInputValueMatching(IntPtr device, IntPtr matching);

    /// <summary>
    /// Takes an array of matching dictionaries; a value matching any of them is delivered.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceSetInputValueMatchingMultiple")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDDeviceSetInputValueMatchingMultiple(IntPtr device, IntPtr multiple);

    /// <summary>
    /// Synchronous write of one element value; the int is an IOReturn code.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceSetValue")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceSetValue(IntPtr device, IntPtr element, IntPtr value);

    /// <summary>
    /// Writes several element values at once from a dictionary that maps elements to values.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceSetValueMultiple")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceSetValueMultiple(IntPtr device, IntPtr multiple);

    /// <summary>
    /// Asynchronous form: returns at once and reports completion through the callback, which must
    /// stay alive until it has run or the timeout has passed.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceSetValueWithCallback")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceSetValueWithCallback(IntPtr device, IntPtr element, IntPtr value, double timeout, InputValueCallback callback, IntPtr context);

    /// <summary>
    /// Asynchronous multi-value write whose completion arrives through a ValueMultipleCallback.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceSetValueMultipleWithCallback")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceSetValueMultipleWithCallback(IntPtr device, IntPtr multiple, double timeout, ValueMultipleCallback callback, IntPtr context);

    /// <summary>
    /// The value written to pValue follows the Get rule and is not owned by the caller.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceGetValue")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceGetValue(IntPtr device, IntPtr element, out IntPtr pValue);

    /// <summary>
    /// The dictionary written to pMultiple follows the Copy rule and must be released by the
    /// caller.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceCopyValueMultiple")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceCopyValueMultiple(IntPtr device, IntPtr elements, out IntPtr pMultiple);

    /// <summary>
    /// Asynchronous read; the value comes through the callback, so pValue should not be relied on
    /// when the call returns.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceGetValueWithCallback")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceGetValueWithCallback(IntPtr device, IntPtr element, out IntPtr pValue, double timeout, InputValueCallback callback, IntPtr context);

    /// <summary>
    /// Asynchronous multi-element read with results delivered through a ValueMultipleCallback.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceCopyValueMultipleWithCallback")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceCopyValueMultipleWithCallback(IntPtr device, IntPtr elements, out IntPtr pMultiple, double timeout, ValueMultipleCallback callback, IntPtr context);

    /// <summary>
    /// Sends a report of the given type and ID from an unmanaged buffer of reportLength bytes.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceSetReport")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceSetReport(IntPtr device, HidDictionaryKey.HidReportType reportType, CFIndex reportID, IntPtr report, CFIndex reportLength);

    /// <summary>
    /// Asynchronous report send; the buffer must stay valid until the callback has run or the
    /// timeout has passed.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceSetReportWithCallback")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceSetReportWithCallback(IntPtr device, HidDictionaryKey.HidReportType reportType, CFIndex reportID, IntPtr report, CFIndex reportLength, double timeout, InputReportNativeCallback callback, IntPtr context);

    /// <summary>
    /// pReportLength carries the buffer size in and the number of bytes actually read out, so it
    /// must be set to the buffer's size before the call.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceGetReport")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceGetReport(IntPtr device, HidDictionaryKey.HidReportType reportType, CFIndex reportID, IntPtr report, ref CFIndex pReportLength);

    /// <summary>
    /// The length is an out parameter here, as the report arrives later through the callback, so
    /// the buffer must outlive the call.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDDeviceGetReportWithCallback")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDDeviceGetReportWithCallback(IntPtr device, HidDictionaryKey.HidReportType reportType, CFIndex reportID, IntPtr report, out CFIndex pReportLength, double timeout, InputReportNativeCallback callback, IntPtr context);

    /// <summary>
    /// Type ID used to tell element handles apart from other CoreFoundation objects through
    /// CFGetTypeID.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetTypeID")]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDElementGetTypeID();

    /// <summary>
    /// Create rule: the caller owns the new element and must release it.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementCreateWithDictionary")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDElementCreateWithDictionary(IntPtr allocator, IntPtr dictionary);

    /// <summary>
    /// Returns the device that owns the element, not retained for the caller.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetDevice")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDElementGetDevice(IntPtr element);

    /// <summary>
    /// Returns the enclosing collection element, or zero for a top-level element.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetParent")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDElementGetParent(IntPtr element);

    /// <summary>
    /// Returns a CFArray of child elements that the caller does not own.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetChildren")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDElementGetChildren(IntPtr element);

    /// <summary>
    /// Attaching and detaching link elements to one another without changing the parent and child
    /// tree.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementAttach")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDElementAttach(IntPtr element, IntPtr toAttach);

    /// <summary>
    /// Counterpart of IOHIDElementAttach; detaches an element earlier linked with it.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementDetach")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDElementDetach(IntPtr element, IntPtr toDetach);

    /// <summary>
    /// Copy rule: the returned array of attached elements must be released by the caller.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementCopyAttached")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDElementCopyAttached(IntPtr element);

    /// <summary>
    /// This binding and the next share the native IOHIDElementGetCookie entry point and differ only
    /// in how the return value is marshalled; both are private and are reached only through
    /// CreateElementCookie.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetCookie")]
    private static extern IntPtr IOHIDElementGetCookiePtr(IntPtr element);

    /// <summary>
    /// The uint-returning form of the same native call, chosen by CreateElementCookie according to
    /// HidDeviceMonitor.Is64Bit.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetCookie")]
    private static extern uint IOHIDElementGetCookieUInt32(IntPtr element);

    /// <summary>
    /// The returned native type is marshalled straight into HidDictionaryKey.ElementType, so that
    /// enum's numbers must match the native ones.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetType")]
    [CustomObfuscation(rename = false)]
    public static extern HidDictionaryKey.ElementType IOHIDElementGetType(IntPtr element);

    /// <summary>
    /// Marshalled directly into the CollectionType enum at the end of this class; this is only
    /// meaningful for collection elements.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetCollectionType")]
    [CustomObfuscation(rename = false)]
    public static extern CollectionType IOHIDElementGetCollectionType(IntPtr element);

    /// <summary>
    /// Usage page and usage, used together, identify what an element controls.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetUsagePage")]
    [CustomObfuscation(rename = false)]
    public static extern uint IOHIDElementGetUsagePage(IntPtr element);

    /// <summary>
    /// The usage number within the element's usage page.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetUsage")]
    [CustomObfuscation(rename = false)]
    public static extern uint IOHIDElementGetUsage(IntPtr element);

    /// <summary>
    /// True for elements that IOKit synthesizes rather than ones declared by the device's report
    /// descriptor.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementIsVirtual")]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementIsVirtual(IntPtr element);

    /// <summary>
    /// A relative element reports changes since the last report rather than an absolute position.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementIsRelative")]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementIsRelative(IntPtr element);

    /// <summary>
    /// A wrapping element rolls over from its logical maximum to its logical minimum rather than
    /// stopping.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementIsWrapping")]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementIsWrapping(IntPtr element);

    /// <summary>
    /// An array element reports which of several usages is active rather than one value per usage.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementIsArray")]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementIsArray(IntPtr element);

    /// <summary>
    /// Flags an element whose values do not map linearly onto its physical range.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementIsNonLinear")]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementIsNonLinear(IntPtr element);

    /// <summary>
    /// True when a control returns to a rest state when it is not being operated.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementHasPreferredState")]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementHasPreferredState(IntPtr element);

    /// <summary>
    /// True when an element can report a value outside its logical range to mean no data.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementHasNullState")]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementHasNullState(IntPtr element);

    /// <summary>
    /// Returns a CFString the caller does not own, or zero if the element has no name.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetName")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDElementGetName(IntPtr element);

    /// <summary>
    /// Report ID of the report that carries this element; zero when the device does not use report
    /// IDs.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetReportID")]
    [CustomObfuscation(rename = false)]
    public static extern uint IOHIDElementGetReportID(IntPtr element);

    /// <summary>
    /// Size in bits of one field of this element in its report.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetReportSize")]
    [CustomObfuscation(rename = false)]
    public static extern uint IOHIDElementGetReportSize(IntPtr element);

    /// <summary>
    /// Number of fields of size IOHIDElementGetReportSize that this element occupies in its report.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetReportCount")]
    [CustomObfuscation(rename = false)]
    public static extern uint IOHIDElementGetReportCount(IntPtr element);

    /// <summary>
    /// Unit and exponent describe the physical unit of the element's values.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetUnit")]
    [CustomObfuscation(rename = false)]
    public static extern uint IOHIDElementGetUnit(IntPtr element);

    /// <summary>
    /// Exponent applied to the element's unit.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetUnitExponent")]
    [CustomObfuscation(rename = false)]
    public static extern uint IOHIDElementGetUnitExponent(IntPtr element);

    /// <summary>
    /// The logical range bounds raw integer values; for example a logical range of 0 to 255 puts a
    /// centred axis near 127 or 128.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetLogicalMin")]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDElementGetLogicalMin(IntPtr element);

    /// <summary>
    /// Upper bound of the raw logical range.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetLogicalMax")]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDElementGetLogicalMax(IntPtr element);

    /// <summary>
    /// The physical range gives the logical range's meaning in the element's unit.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetPhysicalMin")]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDElementGetPhysicalMin(IntPtr element);

    /// <summary>
    /// Upper bound of the physical range.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetPhysicalMax")]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDElementGetPhysicalMax(IntPtr element);

    /// <summary>
    /// Get rule: the returned property is not owned by the caller.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementGetProperty")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDElementGetProperty(IntPtr element, IntPtr key);

    /// <summary>
    /// Returns whether the property was stored on the element.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDElementSetProperty")]
    [CustomObfuscation(rename = false)]
    public static extern bool IOHIDElementSetProperty(IntPtr element, IntPtr key, IntPtr property);

    /// <summary>
    /// Type ID for manager handles, for use with CFGetTypeID.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerGetTypeID")]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDManagerGetTypeID();

    /// <summary>
    /// Create rule: the caller owns the manager; pass NoOptions for default behaviour.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerCreate")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDManagerCreate(IntPtr allocator, uint options);

    /// <summary>
    /// One matching dictionary selects which devices the manager enumerates and reports to its
    /// callbacks.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerSetDeviceMatching")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDManagerSetDeviceMatching(IntPtr manager, IntPtr matching);

    /// <summary>
    /// Takes an array of matching dictionaries; a device matching any of them is included.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerSetDeviceMatchingMultiple")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDManagerSetDeviceMatchingMultiple(IntPtr manager, IntPtr multiple);

    /// <summary>
    /// The callback is a raw function pointer, so the caller converts a DeviceMatchingCallback
    /// delegate and must keep that delegate referenced while it is registered.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerRegisterDeviceMatchingCallback")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDManagerRegisterDeviceMatchingCallback(IntPtr manager, IntPtr callback, IntPtr context);

    /// <summary>
    /// Takes a raw function pointer in the same way as the matching callback, and the delegate
    /// behind it must likewise be kept alive.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerRegisterDeviceRemovalCallback")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDManagerRegisterDeviceRemovalCallback(IntPtr maanger, IntPtr callback, IntPtr context);

    /// <summary>
    /// Matching and removal callbacks fire only on the run loop and mode the manager is scheduled
    /// with.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerScheduleWithRunLoop")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDManagerScheduleWithRunLoop(IntPtr manager, IntPtr runLoop, IntPtr runLoopMode);

    /// <summary>
    /// Must be given the run loop and mode used when scheduling.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerUnscheduleFromRunLoop")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDManagerUnscheduleFromRunLoop(IntPtr manager, IntPtr runLoop, IntPtr runLoopMode);

    /// <summary>
    /// Returns an IOReturn code as int; zero is success.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerOpen")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDManagerOpen(IntPtr manager, uint options);

    /// <summary>
    /// Counterpart of IOHIDManagerOpen, returning an IOReturn code.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerClose")]
    [CustomObfuscation(rename = false)]
    public static extern int IOHIDManagerClose(IntPtr manager, uint options);

    /// <summary>
    /// Copy rule: returns a CFSet of the currently matched devices owned by the caller, or zero
    /// when none match.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDManagerCopyDevices")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDManagerCopyDevices(IntPtr manager);

    /// <summary>
    /// Type ID for queue handles.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueGetTypeID")]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDQueueGetTypeID();

    /// <summary>
    /// Create rule: the caller owns the queue; depth caps how many values it buffers before further
    /// values are lost.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueCreate")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDQueueCreate(IntPtr allocator, IntPtr device, CFIndex depth, uint options);

    /// <summary>
    /// The callback is a raw function pointer; the delegate it was made from must stay referenced
    /// while registered.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueRegisterValueAvailableCallback")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueRegisterValueAvailableCallback(IntPtr queue, IntPtr callback, IntPtr context);

    /// <summary>
    /// Elements should be added before starting, since a queue only collects values for the
    /// elements added to it.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueStart")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueStart(IntPtr queue);

    /// <summary>
    /// Stops collecting values; values already queued can still be copied out.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueStop")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueStop(IntPtr queue);

    /// <summary>
    /// The value-available callback fires only while the queue is scheduled on a run loop.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueScheduleWithRunLoop")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueScheduleWithRunLoop(IntPtr queue, IntPtr runLoop, IntPtr runLoopMode);

    /// <summary>
    /// Must match the run loop and mode passed when scheduling.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueUnscheduleFromRunLoop")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueUnscheduleFromRunLoop(IntPtr queue, IntPtr runLoop, IntPtr runLoopMode);

    /// <summary>
    /// Copy rule: each returned value must be released; returns zero when the queue is empty, so a
    /// drain loop can stop on zero.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueCopyNextValue")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDQueueCopyNextValue(IntPtr queue);

    /// <summary>
    /// Like IOHIDQueueCopyNextValue but waits up to timeout seconds for a value before returning
    /// zero.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueCopyNextValueWithTimeout")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDQueueCopyNextValueWithTimeout(IntPtr queue, double timeout);

    /// <summary>
    /// Only elements added this way have their values placed on the queue.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueAddElement")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueAddElement(IntPtr queue, IntPtr element);

    /// <summary>
    /// Stops values of this element from being queued.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDQueueRemoveElement")]
    [CustomObfuscation(rename = false)]
    public static extern void IOHIDQueueRemoveElement(IntPtr queue, IntPtr element);

    /// <summary>
    /// Integer value of a value object, to be read against its element's logical range.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDValueGetIntegerValue")]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDValueGetIntegerValue(IntPtr value);

    /// <summary>
    /// Returns the element a value belongs to, not retained for the caller.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDValueGetElement")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDValueGetElement(IntPtr value);

    /// <summary>
    /// Byte length of the value's data, which bounds how far the pointer from IOHIDValueGetBytePtr
    /// may be read.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDValueGetLength")]
    [CustomObfuscation(rename = false)]
    public static extern CFIndex IOHIDValueGetLength(IntPtr value);

    /// <summary>
    /// The pointer is valid only while the value object is alive, so copy the bytes out before
    /// releasing the value.
    /// </summary>
    [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", CallingConvention = CallingConvention.Cdecl, EntryPoint = "IOHIDValueGetBytePtr")]
    [CustomObfuscation(rename = false)]
    public static extern IntPtr IOHIDValueGetBytePtr(IntPtr value);

    /// <summary>
    /// Reads a numeric device property as 32 bits; returns false with outValue left at 0 when the
    /// handle is zero, not a device, lacks the property, or the property is not a CFNumber.
    /// </summary>
    public static bool TryGetPropertyUInt32(IntPtr device, IntPtr key, out uint outValue)
    {
        outValue = 0;

        // A zero handle is rejected before any CoreFoundation call is made on it.
        if (device == IntPtr.Zero)
            return false;

        // Checks that the handle really is an IOHIDDevice before passing it to a device-only
        // function.
        if ((int)IOHIDDeviceGetTypeID() != (int)CoreFoundation.CFGetTypeID(device))
            return false;

        IntPtr propertyRef = IOHidNative.IOHIDDeviceGetProperty(device, key);
        // A missing property or one of another CoreFoundation type, such as a CFString, ends the
        // read here.
        if (propertyRef == IntPtr.Zero || (int)CoreFoundation.CFNumberGetTypeID() != (int)CoreFoundation.CFGetTypeID(propertyRef))
            return false;

        bool value = false;
        // CFNumberGetValue writes into caller memory, so a four-byte unmanaged buffer is used and
        // freed straight after the read.
        IntPtr valuePtr = Marshal.AllocHGlobal(sizeof(int));
        // The result reports whether the number could be given as a signed 32-bit value without
        // loss, and it becomes the method's return value.
        value = CoreFoundation.CFNumberGetValue(propertyRef, 3, valuePtr); // kCFNumberSInt32Type
        outValue = (uint)Marshal.ReadInt32(valuePtr);
        Marshal.FreeHGlobal(valuePtr);
        return value;
    }

    /// <summary>
    /// The 64-bit twin of TryGetPropertyUInt32: the same checks in nested form, reading through an
    /// eight-byte buffer as kCFNumberSInt64Type.
    /// </summary>
    public static bool TryGetPropertyInt64(IntPtr device, IntPtr key, out long outValue)
    {
        IntPtr propertyRef, valuePtr;
        // Starts false so every early path, including a zero handle, returns false with outValue
        // still 0.
        bool value = false;

        outValue = (long)0;
        if (device != IntPtr.Zero)
        {
            // Rejects a handle whose CoreFoundation type is not IOHIDDevice.
            if ((int)IOHIDDeviceGetTypeID() != (int)CoreFoundation.CFGetTypeID(device)) 
                return false;

            propertyRef = IOHidNative.IOHIDDeviceGetProperty(device, key);
            if (propertyRef != IntPtr.Zero && (int)CoreFoundation.CFNumberGetTypeID() == (int)CoreFoundation.CFGetTypeID(propertyRef))
            {
                // Eight-byte buffer for CFNumberGetValue to fill, freed as soon as the value has
                // been read.
                valuePtr = Marshal.AllocHGlobal(sizeof(long));
                value = CoreFoundation.CFNumberGetValue(propertyRef, 4, valuePtr); // kCFNumberSInt64Type
                outValue = Marshal.ReadInt64(valuePtr);
                Marshal.FreeHGlobal(valuePtr);
            }
        }

        return value;
    }

    /// <summary>
    /// Stores value on the device as a 32-bit CFNumber under key; nothing is stored if
    /// CFNumberCreate fails.
    /// </summary>
    public static void SetPropertyUInt32(IntPtr device, IntPtr key, uint value)
    {
        IntPtr refValue;
        IntPtr valuePtr = Marshal.AllocHGlobal(sizeof(int));

        // BitConverter uses the machine's byte order, the same order CFNumberCreate reads from the
        // buffer.
        Marshal.Copy(BitConverter.GetBytes(value), 0, valuePtr, sizeof(int));
        // CFNumberCreate copies the number out of the buffer, which is why the buffer can be freed
        // on the next line.
        refValue = CoreFoundation.CFNumberCreate(CoreFoundation.kCFAllocatorDefault, 3, valuePtr); // kCFNumberSInt32Type
        Marshal.FreeHGlobal(valuePtr);

        // A zero result means the number could not be created, and then no property is set.
        if (refValue != IntPtr.Zero)
        {
            IOHidNative.IOHIDDeviceSetProperty(device, key, refValue);
            // Releases the reference obtained from CFNumberCreate once the set call has been made.
            CoreFoundation.CFRelease(refValue);
        }
    }

    /// <summary>
    /// 64-bit counterpart of SetPropertyUInt32, building a kCFNumberSInt64Type CFNumber from eight
    /// bytes.
    /// </summary>
    public static void SetPropertyInt64(IntPtr device, IntPtr key, long value)
    {
        IntPtr refValue;
        IntPtr valuePtr = Marshal.AllocHGlobal(sizeof(long));

        Marshal.Copy(BitConverter.GetBytes(value), 0, valuePtr, sizeof(long));
        refValue = CoreFoundation.CFNumberCreate(CoreFoundation.kCFAllocatorDefault, 4, valuePtr); // kCFNumberSInt64Type
        Marshal.FreeHGlobal(valuePtr);

        // Skips the set when CFNumberCreate fails.
        if (refValue != IntPtr.Zero)
        {
            IOHidNative.IOHIDDeviceSetProperty(device, key, refValue);
            CoreFoundation.CFRelease(refValue);
        }
    }

    /// <summary>
    /// Stores a pointer-sized value under DeviceQueueRef. With Is64Bit set, 0x100000000 is stored
    /// as an SInt64; otherwise 0x80000000 gives ToInt32 = -2147483648, cast to uint 2147483648,
    /// stored with the same 32 bits.
    /// </summary>
    public static void SetNumericProperty(IntPtr device, IntPtr value)
    {
        // The CfString wrapper provides the CFString key and is disposed when the using block
        // ends.
        using (var keyValue = new CfString(DeviceQueueKeyName))
        {
            if (HidDeviceMonitor.Is64Bit)
                SetPropertyInt64(device, keyValue.cfStringRef, value.ToInt64());
            else
                SetPropertyUInt32(device, keyValue.cfStringRef, (uint)value.ToInt32());

            // Keeps keyValue reachable until after the native calls that use its raw cfStringRef.
            GC.KeepAlive(keyValue);
        }
    }

    /// <summary>
    /// Selects one of the two private cookie bindings by HidDeviceMonitor.Is64Bit and wraps the
    /// result in an ElementCookie, which has constructors for both uint and IntPtr.
    /// </summary>
    public static ElementCookie CreateElementCookie(IntPtr element)
    {
        if (HidDeviceMonitor.Is64Bit)
            return new ElementCookie(IOHIDElementGetCookieUInt32(element));
        else
            return new ElementCookie(IOHIDElementGetCookiePtr(element));
    }

    /// <summary>
    /// The public entry for reading a cookie, so callers do not depend on which private binding
    /// CreateElementCookie picks.
    /// </summary>
    public static ElementCookie IOHIDElementGetCookie(IntPtr element) { return CreateElementCookie(element); }

    /// <summary>
    /// Takes an element (HidValue passes its value's element) and returns that element's cookie,
    /// by which queued values are routed to their elements.
    /// </summary>
    public static uint GetCookieValue(IntPtr element) { return CreateElementCookie(element).Value; }

    /// <summary>
    /// Records the queue handle on the device so that GetNumericProperty can recover it later from
    /// the device handle alone.
    /// </summary>
    public static void RegisterQueueWithDevice(IntPtr device, IntPtr queue) { SetNumericProperty(device, queue); }

    /// <summary>
    /// Reads the handle stored by SetNumericProperty, using the same Is64Bit switch; returns
    /// IntPtr.Zero when the device is zero, not a device, or lacks the property.
    /// </summary>
    public static IntPtr GetNumericProperty(IntPtr deviceRef)
    {
        // Both stay 0 if the Try call fails, which is what makes the result IntPtr.Zero in that
        // case.
        long longValue = 0;
        uint intValue = 0;

        using (var _strKey = new CfString(DeviceQueueKeyName))
        {
            // The Try results are not checked; the zero defaults above carry the failure case.
            if (HidDeviceMonitor.Is64Bit)
                TryGetPropertyInt64(deviceRef, _strKey.cfStringRef, out longValue);
            else
                TryGetPropertyUInt32(deviceRef, _strKey.cfStringRef, out intValue);

            // Holds the key wrapper alive until the native reads that use its cfStringRef are
            // done.
            GC.KeepAlive(_strKey);
        }

        // The 32-bit value goes back through int, as SetNumericProperty stored it, so an address
        // at or above 2 GB fits a 32-bit IntPtr.
        return HidDeviceMonitor.Is64Bit ? new IntPtr(longValue) : new IntPtr((int)intValue);
    }

    /// <summary>
    /// Two-state uint value with Off as 0 and On as 1.
    /// </summary>
    public enum SwitchState : uint
    {
        Off = 0,
        On = 1
    }

    /// <summary>
    /// Cdecl delegate for value callbacks: result is an IOReturn code, sender the reporting object
    /// and value the value handle.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void InputValueCallback(IntPtr context, int result, IntPtr sender, IntPtr value);

    /// <summary>
    /// Report callback signature; report points to the registered buffer and reportLength gives how
    /// many bytes were filled.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void InputReportNativeCallback(IntPtr context, int result, IntPtr sender, HidDictionaryKey.HidReportType type, uint reportID, IntPtr report, CFIndex reportLength);

    /// <summary>
    /// uint-based so its value can be passed where the bindings take uint options.
    /// </summary>
    public enum QueueOptions : uint
    {
        Flag = 1
    }

    /// <summary>
    /// Completion callback for the multi-value get and set calls; multiple is a dictionary mapping
    /// elements to values.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void ValueMultipleCallback(IntPtr context, int result, IntPtr sender, IntPtr multiple);

    /// <summary>
    /// Matches the delegate parameter of IOHIDDeviceRegisterRemovalCallback; sender is the device
    /// that went away.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DeviceRemovalCallback(IntPtr context, int result, IntPtr sender);

    /// <summary>
    /// Has the shape of the manager's matching callback, which
    /// IOHIDManagerRegisterDeviceMatchingCallback takes only as a raw function pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void DeviceMatchingCallback(IntPtr context, int result, IntPtr sender, IntPtr device);

    /// <summary>
    /// Values are marshalled directly from IOHIDElementGetCollectionType, so these numbers must
    /// match the native collection types; any other number still arrives, as an unnamed enum value.
    /// </summary>
    internal enum CollectionType : int
    {
        Physical = 0,
        Application = 1,
        Logical = 2,
        Report = 3,
        NamedArray = 4,
        UsageSwitch = 5,
        UsageModifier = 6
    }

    /// <summary>
    /// uint-based two-value mode, with Passive as 0 and Active as 1.
    /// </summary>
    public enum AccessMode : uint
    {
        Passive = 0,
        Active = 1
    }
}
