/*
 * Wraps one macOS IOKit HID device service for reading and writing. The constructor retains the
 * service, creates an IOHIDDevice from it, reads the identity properties and element tree,
 * classifies the transport, and derives product and instance GUIDs. Input arrives in one of two
 * modes that must be chosen before opening. Values mode feeds a HidValueQueue that raises
 * ValueReceived. Reports mode attaches a HidInputDevice whose reports go to the attached driver
 * and then raise ReportReceived. StartListening opens the device and StopListening closes it,
 * while ReadReport and WriteOutputReport open and close it around the call when it is not already
 * open.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

using Rewired;
using Rewired.Utils;
using Rewired.HID;
using Rewired.HID.Drivers;

internal sealed class HidDevice : IDisposable, IHidDevice {

    /// <summary>
    /// Selects how input is delivered; the Mode setter refuses changes while the device is open or
    /// listening, so it must be set before StartListening.
    /// </summary>
    public enum DeviceMode {
        Values,
        Reports,
    }

    /// <summary>
    /// Depth passed to HidValueQueue.Create when Values mode starts its queue.
    /// </summary>
    private const uint ValueQueueDepth = 10;
    /// <summary>
    /// Fallback sizes used by the report-size properties when the stored maximum is zero or
    /// negative.
    /// </summary>
    private const int DefaultInputReportSize = 512;
    private const int DefaultOutputReportSize = 512;
    private const int DefaultFeatureReportSize = 512;

    private uint deviceService;
    /// <summary>
    /// Set only after IOObjectRetain returns, so Dispose releases the service only if this object
    /// retained it.
    /// </summary>
    private bool deviceServiceRetained;
    private IntPtr deviceRef;
    private Dictionary<string, object> properties;

    private IntPtr retainedRef;

    private HidUsage usage;
    private List<HidElement> elements;
    /// <summary>
    /// Filled by IndexElements with every element in the tree, nested children included, keyed by
    /// cookie; GetElement looks elements up here.
    /// </summary>
    private Dictionary<UInt32, HidElement> elementsByCookie;

    private bool isEnabled;

    private HidValueQueue valueQueue;
    private Int32 pollState;

    private readonly Int32 deviceIndex;
    private Int32 elementCount;

    /// <summary>
    /// When set through SetReportElements, RefreshValueQueue registers only these elements instead
    /// of the whole element list.
    /// </summary>
    private List<HidElement> reportElements;

    private HidDevice.DeviceMode mode;

    private bool isOpen;
    private bool isListening;

    private Rewired.HID.DeviceConnectionType connectionType;

    private readonly Guid instanceGuid;
    private readonly Guid productGuid;

    private HIDDeviceDriver driver;
    private Rewired.Controller.Extension extension;
    private HidInputDevice inputDevice;

    private HidOutputReportHandler outputReportHandler;

    private SteamControllerType controllerType;

    private bool isDisposed;

    public event Action<HidValueQueue> ValueReceived;

    public event Action ReportReceived;

    /// <summary>
    /// -1 means no number was parsed from the product name; Compare relies on the sign to order
    /// numbered devices first.
    /// </summary>
    private int logicalNumber = -1;

    /// <summary>
    /// Any failure while creating the native device, reading its info or classifying its transport
    /// disposes what was acquired so far and rethrows; Create turns that into a null result.
    /// </summary>
    private HidDevice(UInt32 deviceSvc, Int32 logicalDeviceIndex) {
        deviceService = deviceSvc;
        deviceIndex = logicalDeviceIndex;
        try {
            // Retained so the service stays valid for this object's lifetime; Dispose releases it.
            IOKitObject.IOObjectRetain(deviceSvc);
            deviceServiceRetained = true;
            deviceRef = IOHidNative.IOHIDDeviceCreate(CoreFoundation.kCFAllocatorDefault, deviceSvc);
            if(deviceRef == IntPtr.Zero) throw new Exception();
            if(!( ReadDeviceInfo() )) throw new Exception();
            ReadConnectionType();
        } catch {
            Logger.LogWarning("Error creating HID device!");
            Dispose();
            throw;
        }

        isEnabled = false;
        valueQueue = null;
        pollState = 0;

        Int32 number;
        // All four checks must hold before the product prefix is examined. A nonzero
        // LocationId or any other vendor, product or manufacturer leaves logicalNumber at -1
        // and controllerType at its default.
        if(( LocationId == 0 ) && ( VendorId == 1118 ) && ( ProductId == 654 ) && ( string.Equals(Manufacturer, "Microsoft", StringComparison.OrdinalIgnoreCase) )) {
            SteamControllerType steamType = SteamControllerType.None;
            if(ProductName.StartsWith("GamePad-", StringComparison.OrdinalIgnoreCase))
                steamType = SteamControllerType.GamePad;
            else if(ProductName.StartsWith("StreamingGamePad-", StringComparison.OrdinalIgnoreCase))
                steamType = SteamControllerType.StreamingGamePad;

            // The number follows the matched prefix, whose length is 17 for "StreamingGamePad-"
            // and 8 for "GamePad-". A name such as "GamePad-3" gives logicalNumber 3, while a
            // non-numeric suffix leaves both fields unchanged.
            if(( steamType != SteamControllerType.None ) && int.TryParse(ProductName.Substring(steamType == SteamControllerType.StreamingGamePad ? 17 : 8), out number)) {
                logicalNumber = number;
                controllerType = steamType;
                // Each identity key is removed before Add because Dictionary.Add throws on an
                // existing key; the rewritten values then feed the GUIDs below and every later
                // read of the identity properties.
                if(( properties.ContainsKey("Product") )) properties.Remove("Product");
                properties.Add("Product", "Steam Controller " + number);
                if(( properties.ContainsKey("VendorID") )) properties.Remove("VendorID");
                properties.Add("VendorID", 10462L);
                if(( properties.ContainsKey("ProductID") )) properties.Remove("ProductID");
                properties.Add("ProductID", 4604L);
                if(( properties.ContainsKey("Manufacturer") )) properties.Remove("Manufacturer");
                properties.Add("Manufacturer", "Valve Corporation");
            }
        }

        // Both GUIDs are computed after the property rewrite, so a renamed device gets GUIDs built
        // from the replaced vendor, product and manufacturer values.
        productGuid = MiscTools.CreateHIDProductGuid(VendorId, ProductId);
        // The hash joins the identity strings (null becomes empty) with the numeric ids, version
        // and logicalDeviceIndex, so two otherwise identical devices at different logical indices
        // get different instance GUIDs.
        instanceGuid = MiscTools.CreateGuidHashSHA1((Manufacturer ?? string.Empty) + (SerialNumber ?? string.Empty) + VendorId + ProductId + (ManufacturerName ?? string.Empty) + VersionNumber  + (Transport ?? string.Empty) + logicalDeviceIndex);
    }

    /// <summary>
    /// A change requested while listening or open only logs a warning and keeps the old mode;
    /// setting the current mode again does nothing.
    /// </summary>
    public DeviceMode Mode { get { return mode; } set { if(( mode == value )) return; if(( isListening || isOpen )) Logger.LogWarning("Mode cannot be changed while device is open!"); else mode = value; } }
    public Int32 ElementCount { get { return elementCount; } }
    public Int32 LogicalDeviceIndex { get { return deviceIndex; } }

    public Dictionary<string, object> DeviceProperties { get { return properties; } }

    /// <summary>
    /// A stored maximum of zero or less falls back to 512 bytes; the output and feature sizes below
    /// follow the same rule.
    /// </summary>
    public int InputReportSize { get { int size = (int)CollectionTools.GetDictionaryValueSafe<long>(properties, "MaxInputReportSize"); if(( size <= 0 )) size = DefaultInputReportSize; return size; } }
    public int OutputReportSize { get { int size = (int)CollectionTools.GetDictionaryValueSafe<long>(properties, "MaxOutputReportSize"); if(( size <= 0 )) size = DefaultOutputReportSize; return size; } }
    public int FeatureReportSize { get { int size = (int)CollectionTools.GetDictionaryValueSafe<long>(properties, "MaxFeatureReportSize"); if(( size <= 0 )) size = DefaultFeatureReportSize; return size; } }

    public List<HidElement> Elements { get { return elements; } }
    public HidElement GetElement(UInt32 cookie) { return CollectionTools.GetDictionaryValueSafe(elementsByCookie, cookie); }
    public HidUsage Usage { get { return usage; } }

    public HidValueQueue ValueQueue { get { return valueQueue; } }

    /// <summary>
    /// Reports false once disposed, even though the element list itself is not cleared.
    /// </summary>
    public bool HasElements { get { if(( isDisposed )) return false; if(( elements == null || elements.Count == 0 )) return false; return true; } }
    public IntPtr DeviceRef { get { return deviceRef; } }
    public bool IsEnabled { get { return isEnabled; } set { isEnabled = value; } }
    public bool IsListening { get { return isListening; } }

    public Int32 PollState { get { return pollState; } set { pollState = value; } }

    public SteamControllerType ControllerType { get { return controllerType; } }
    public Int32 LogicalNumber { get { return logicalNumber; } }

    /// <summary>
    /// Reads the element's current value through the native device; a null element or any exception
    /// yields 0, so 0 does not distinguish an error from a real zero reading.
    /// </summary>
    public Int32 GetElementValue(HidElement element) { if(( element == null )) return 0; Int32 value; try { IntPtr valueRef; IOHidNative.IOHIDDeviceGetValue(deviceRef, element.ElementRef, out valueRef); value = (int)IOHidNative.IOHIDValueGetIntegerValue(valueRef); } catch { value = 0; } return value; }
    public void SetReportElements(List<HidElement> elementList) { reportElements = elementList; }
    /// <summary>
    /// Does nothing unless updates are asynchronous and a value queue exists; with no
    /// report-element subset, the full element list is added with the extra true argument.
    /// </summary>
    public void RefreshValueQueue() { if(!HidDeviceMonitor.UpdatesAsynchronously || valueQueue == null) return; if(reportElements == null) valueQueue.AddElements(Elements, true); else valueQueue.AddElements(reportElements); }

    /// <summary>
    /// The extension is created from the driver at attach time, replacing any earlier one.
    /// </summary>
    public void Attach(HidOutputReportHandler handler, HIDDeviceDriver deviceDriver) { outputReportHandler = handler; driver = deviceDriver; extension = deviceDriver.CreateControllerExtension(); }

    /// <summary>
    /// Returns the byte count the native call reports, or 0 for a null buffer, an open failure, a
    /// nonzero result or an exception. A device closed on entry is opened for this call only and
    /// closed again in finally.
    /// </summary>
    public Int32 ReadReport(HidDictionaryKey.HidReportType reportType, Int32 reportId, IntPtr buffer, int bufferLength) {
        if(( buffer == IntPtr.Zero )) return 0;
        bool openedHere = false;
        if(( !( isOpen ) )) {
            if(!( Open() )) return 0;
            openedHere = true;
        }
        CFIndex length = (CFIndex)bufferLength;
        // length goes in as the buffer capacity and comes back through ref as the size actually
        // read.
        try { int result = IOHidNative.IOHIDDeviceGetReport(deviceRef, reportType, (CFIndex)reportId, buffer, ref length); return ( result == 0 ) ? length.Int32Value : 0; } catch { return 0; } finally { if(( openedHere )) Close(); }
    }

    /// <summary>
    /// Only Reports mode may write; like ReadReport, a closed device is opened just for this write
    /// and closed after it.
    /// </summary>
    public Boolean WriteOutputReport(Rewired.HID.OutputReport report) {
        if(( mode != HidDevice.DeviceMode.Reports )) {
            Logger.LogWarning("Cannot write output report in the current device mode.");
            return false;
        }
        bool openedHere = false;
        if(!( isOpen )) {
            if(!( Open() )) return false;
            openedHere = true;
        }
        bool result = WriteReport(ref report);
        if(( openedHere )) Close();
        return result;
    }

    /// <summary>
    /// Builds a multi-line diagnostic string with the primary usage page and usage in decimal and
    /// hex, the native handles and the logical index.
    /// </summary>
    public String DescribeDevice() {
        string text = "";
        text += "Device Primary Usage Page = " + Usage.UsagePage + " (0x" + Usage.UsagePage.ToString("x") + ")\n";
        text += "Device Primary Usage = " + Usage.UsageId + " (0x" + Usage.UsageId.ToString("x") + ")\n";
        text += "Device Ref = " + deviceRef + "\n";
        text += "Device Service = " + deviceService + "\n";
        text += "Logical Device Number = " + deviceIndex + "\n";
        return text;
    }

    public UInt32 Service { get { return deviceService; } }
    public DeviceConnectionType ConnectionType { get { return connectionType; } }

    public String SerialNumber { get { return StringTools.SanitizeDeviceString(CollectionTools.GetDictionaryValueSafe<string>(properties, "SerialNumber")); } }
    public String ProductName { get { return StringTools.SanitizeDeviceString(CollectionTools.GetDictionaryValueSafe<string>(properties, "Product")); } }
    public String Manufacturer { get { return StringTools.SanitizeDeviceString(CollectionTools.GetDictionaryValueSafe<string>(properties, "Manufacturer")); } }
    /// <summary>
    /// The ids are stored as long in the properties, so they are unboxed as long and then narrowed
    /// to int.
    /// </summary>
    public Int32 VendorId { get { return (int)CollectionTools.GetDictionaryValueSafe<long>(properties, "VendorID"); } }
    public Int32 ProductId { get { return (int)CollectionTools.GetDictionaryValueSafe<long>(properties, "ProductID"); } }

    public Guid InstanceGuid { get { return instanceGuid; } }
    public Guid ProductGuid { get { return productGuid; } }

    public HIDDeviceDriver Driver { get { return driver; } set { driver = value; } }
    public Rewired.Controller.Extension Extension { get { return extension; } set { extension = value; } }

    public Int64 LocationId { get { return CollectionTools.GetDictionaryValueSafe<long>(properties, "LocationID"); } }
    public string ManufacturerName { get { return StringTools.SanitizeDeviceString(CollectionTools.GetDictionaryValueSafe<string>(properties, "Manufacturer")); } }
    public string Transport { get { return StringTools.SanitizeDeviceString(CollectionTools.GetDictionaryValueSafe<string>(properties, "Transport")); } }
    public Int64 VersionNumber { get { return CollectionTools.GetDictionaryValueSafe<long>(properties, "VersionNumber"); } }

    public UInt16 PrimaryUsagePage { get { return (ushort)CollectionTools.GetDictionaryValueSafe<long>(properties, "PrimaryUsagePage"); } }
    public UInt16 PrimaryUsage { get { return (ushort)CollectionTools.GetDictionaryValueSafe<long>(properties, "PrimaryUsage"); } }

    public void Update() { Update(ReInput.currentUpdateLoop); }

    /// <summary>
    /// The driver updates first and the input device is prepared second; either step is skipped
    /// when its object is absent.
    /// </summary>
    public void Update(UpdateLoopType updateLoop) { if(driver != null) driver.Update(updateLoop); if(inputDevice != null) inputDevice.Prepare(); }
    public void UpdateFinished() { }

    /// <summary>
    /// options is 1 when enabled and 0 otherwise. isListening is set only when the mode matched a
    /// listening path and, for values, the device is still open (a failed queue closes it).
    /// </summary>
    public void StartListening() {
        // A second call while already listening changes nothing.
        if(( isListening )) return;
        uint options = isEnabled ? 1u : 0u;
        if(!( Open(options) )) { Logger.LogError("Error opening HID device! This device will not function."); return; }
        // In Reports mode StartReportListening sets isListening itself when it succeeds. In Values
        // mode without asynchronous updates no queue is made, but the device stays open and is
        // still marked listening.
        switch(mode) {
            case HidDevice.DeviceMode.Values: StartValueQueue(); if(!( isOpen )) return; break;
            case HidDevice.DeviceMode.Reports: StartReportListening(); break;
            default: return;
        }
        isListening = true;
    }

    /// <summary>
    /// Mode-specific input is torn down before Close, and Close still runs when that teardown has
    /// already cleared isListening.
    /// </summary>
    public void StopListening() {
        if(!( isListening )) return;
        switch(mode) {
            case HidDevice.DeviceMode.Reports: StopReportListening(); break;
            case HidDevice.DeviceMode.Values: StopValueQueue(); break;
            default: return;
        }
        Close();
        isListening = false;
    }

    /// <summary>
    /// Returns false instead of throwing. Any failure, including a missing PrimaryUsagePage or
    /// PrimaryUsage key, is logged with the entitlement hint, and the constructor then treats it as
    /// a creation failure.
    /// </summary>
    private bool ReadDeviceInfo() {
        try {
            properties = new Dictionary<string, object>();
            HidDeviceInfoReader.CollectDeviceIdentity(deviceRef, properties);
            IntPtr[] elementRefs = null;
            // A null matching dictionary asks for every element of the device; the result must be
            // a CFArray or reading stops.
            IntPtr elementArray = IOHidNative.IOHIDDeviceCopyMatchingElements(deviceRef, IntPtr.Zero, 0);
            if(( elementArray == IntPtr.Zero ) || ( (int)CoreFoundation.CFGetTypeID(elementArray) != CfTypeIds.ArrayTypeId() ))
                throw new Exception("Error creating all device elements array!");
            CFIndex count = CoreFoundation.CFArrayGetCount(elementArray);
            elementRefs = new IntPtr[(int)count];
            // Element pointers are copied into a managed array so the CFArray can be released
            // before the elements are converted.
            for(int index = 0; index < (int)count; index++)
                elementRefs[index] = CoreFoundation.CFArrayGetValueAtIndex(elementArray, (CFIndex)index);
            CoreFoundation.CFRelease(elementArray);
            List<object> collected = HidDeviceInfoReader.CollectElements(elementRefs, true);
            if(( collected == null )) throw new Exception("No elements found in device.");
            elements = HidElement.CreateElements(collected);
            this.elementCount = elements.Count;
            // The indexer throws when either key is missing, and the double cast requires the
            // stored value to be a boxed long.
            ushort usagePage = (ushort)(long)this.properties["PrimaryUsagePage"];
            ushort usageId = (ushort)(long)this.properties["PrimaryUsage"];
            this.usage = new HidUsage(usagePage, usageId);
            this.elementsByCookie = new Dictionary<uint, HidElement>();
            IndexElements(elements);
            return true;
        } catch(Exception exception) {
            string message = "An exception was thrown while trying to communicate with HID devices.\n";
            message += "If this is a Mac App Store application, you must request the correct entitlements to allow the application to communicate with HID devices. See Troubleshooting in the documentation for more information.\n\n";
            message = string.Concat(message, exception);
            Logger.LogError(message);
            return false;
        }
    }

    /// <summary>
    /// Walks the tree depth-first, so each child is indexed right after its parent; an element with
    /// a repeated cookie replaces the one stored earlier.
    /// </summary>
    private void IndexElements(List<HidElement> elementList) {
        int index = 0;
        while(( index < elementList.Count ))
        {
            HidElement element = elementList[index];
            elementsByCookie[element.Cookie] = element;
            List<HidElement> children = element.Children;
            if(( children != null ))
                IndexElements(children);
            index++;
        }
    }

    /// <summary>
    /// The callback is set before elements are added and the queue is started, so the first values
    /// already reach OnValueQueueUpdated.
    /// </summary>
    private void StartValueQueue() {
        if(isListening) return;
        // Without asynchronous updates no queue is created and the device is simply left open.
        if(!HidDeviceMonitor.UpdatesAsynchronously) return;
        valueQueue = CreateValueQueue(ValueQueueDepth);
        if(( valueQueue == null )) 
        {
            Close();
            return;
        }
        valueQueue.SetCallback(OnValueQueueUpdated);
        RefreshValueQueue();
        valueQueue.Start();
    }

    /// <summary>
    /// Disposes and clears the queue only in asynchronous mode, the only mode in which
    /// StartValueQueue creates one.
    /// </summary>
    private void StopValueQueue() { if(( !isListening )) return; if(( HidDeviceMonitor.UpdatesAsynchronously )) { if(( valueQueue != null )) { valueQueue.Dispose(); valueQueue = null; } return; } }

    /// <summary>
    /// The HidInputDevice is created once with InputReportSize and reused; a failure to create or
    /// start it returns with isListening still false.
    /// </summary>
    private void StartReportListening() {
        if(( isListening )) return;
        if(inputDevice == null) {
            try {
                inputDevice = new HidInputDevice(deviceRef, InputReportSize);
            } catch {
                return;
            }
        }

        try {
            inputDevice.StartListening();
        } catch {
            return;
        }

        // The handler is attached only after StartListening succeeds, and StopReportListening
        // detaches it with an equal delegate before disposing the input device.
        inputDevice.InputReportReceived += new HidInputDevice.InputReportHandler(OnInputReport);
        isListening = true;
    }

    /// <summary>
    /// Errors from stopping or disposing the input device are swallowed so the reference is always
    /// cleared and isListening reset.
    /// </summary>
    private void StopReportListening() { if(!isListening) return; if(( inputDevice == null )) return; try { inputDevice.StopListening(); } catch {} inputDevice.InputReportReceived -= new HidInputDevice.InputReportHandler(OnInputReport); try { inputDevice.Dispose(); } catch {} inputDevice = null; isListening = false; }

    /// <summary>
    /// Requires a valid report, Reports mode and an open device; in any other state it returns
    /// false without calling the native API.
    /// </summary>
    private bool WriteReport(ref Rewired.HID.OutputReport report) {
        if ( !report.IsValid ) return false;

        if (mode != HidDevice.DeviceMode.Reports)
            return false;

        if ( !isOpen ) return false;

        // The first buffer byte is the report ID. For ID 0 that byte is not sent: a 4-byte report
        // [0, a, b, c] goes out as 3 bytes a, b, c with ID 0, while a nonzero ID sends the whole
        // buffer, ID byte included.
        byte reportId = System.Runtime.InteropServices.Marshal.ReadByte(report.buffer, 0);
        IntPtr data; int length;

        if(reportId == 0) {
            data = NativeTools.OffsetIntPtr(report.buffer, 1);
            length = report.reportLength - 1;
        } else {
            data = report.buffer;
            length = report.reportLength;
        }

        try {
            int result = IOHidNative.IOHIDDeviceSetReport(deviceRef, HidDictionaryKey.HidReportType.Output, (CFIndex)reportId, data, (CFIndex)length);
            return ( result == 0 );
        } catch {
            return false;
        }
    }

    /// <summary>
    /// Matches the Transport string case-insensitively; both Bluetooth variants map to Bluetooth,
    /// and anything else, including an empty string, maps to Unknown.
    /// </summary>
    private void ReadConnectionType() { string transport = Transport; if(transport.Equals("USB", StringComparison.OrdinalIgnoreCase)) connectionType = DeviceConnectionType.USB; else if(transport.Equals("Bluetooth", StringComparison.OrdinalIgnoreCase) || transport.Equals("BluetoothLowEnergy", StringComparison.OrdinalIgnoreCase)) connectionType = DeviceConnectionType.Bluetooth; else connectionType = DeviceConnectionType.Unknown; }

    /// <summary>
    /// Logs the usage page, usage, array flag, element type, collection type and cookie of each raw
    /// element, then releases the copied array; a null array throws.
    /// </summary>
    private void LogElements() { if(( deviceRef == IntPtr.Zero )) return; IntPtr elementArray = IOHidNative.IOHIDDeviceCopyMatchingElements(deviceRef, IntPtr.Zero, 0); if(( elementArray == IntPtr.Zero )) throw new Exception("Cannot get elements from device!"); CFIndex count = CoreFoundation.CFArrayGetCount(elementArray); for(int index = 0; index < (int)count; index++) { IntPtr element = CoreFoundation.CFArrayGetValueAtIndex(elementArray, (CFIndex)index); object[] parts = new object[] { "Element ", index, " usagePage = ", IOHidNative.IOHIDElementGetUsagePage(element), " usage = ", IOHidNative.IOHIDElementGetUsage(element), " isArray = ", IOHidNative.IOHIDElementIsArray(element), " elementType = ", IOHidNative.IOHIDElementGetType(element), " collectionType = ", IOHidNative.IOHIDElementGetCollectionType(element), "cookie = ", IOHidNative.IOHIDElementGetCookie(element) }; Logger.Log(string.Concat(parts)); } CoreFoundation.CFRelease(elementArray); }

    private bool Open() { return Open(0u); }

    /// <summary>
    /// When already open, returns true without applying the new options; isOpen is set only on a
    /// zero native result.
    /// </summary>
    private bool Open(UInt32 options) {
        if(isOpen) return true;

        try {
            int result = IOHidNative.IOHIDDeviceOpen(deviceRef, options);
            if(( result != 0 )) return false;
            isOpen = true;
        } catch {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Closes only when deviceRef still carries the IOHIDDevice type ID, and clears isOpen even if
    /// the native close throws.
    /// </summary>
    private void Close() { if(!isOpen) return; try { if(( (int)IOHidNative.IOHIDDeviceGetTypeID() == (int)CoreFoundation.CFGetTypeID(deviceRef) )) IOHidNative.IOHIDDeviceClose(deviceRef, 0); } catch {} isOpen = false; }
    private HidValueQueue CreateValueQueue(uint depth) { return HidValueQueue.Create(deviceRef, depth); }
    private void OnValueQueueUpdated(HidValueQueue queue) { if(( ValueReceived != null )) ValueReceived(queue); }

    /// <summary>
    /// The report ID argument is not forwarded; the driver parses the raw report before
    /// ReportReceived subscribers are notified.
    /// </summary>
    private void OnInputReport(UInt32 reportId, IntPtr report, Int32 reportLength, Double timestamp) { if(( driver != null )) driver.ParseInputReport(report, reportLength, timestamp); if(( ReportReceived != null )) ReportReceived(); }

    ~HidDevice() { Dispose(false); }
    public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }

    /// <summary>
    /// Only an explicit Dispose frees resources; the finalizer path just marks the object disposed.
    /// StopListening runs before deviceRef is released because it still closes the native device.
    /// </summary>
    private void Dispose(bool disposing) {
        if(( isDisposed )) return;
        if(disposing) {
            if(driver != null) driver.Dispose();
            if(outputReportHandler != null) outputReportHandler.Dispose();
            StopListening();
            if(deviceRef != IntPtr.Zero) { CoreFoundation.CFRelease(deviceRef); deviceRef = IntPtr.Zero; }
            // The service is released only if this object retained it, which covers a constructor
            // that failed before IOObjectRetain returned.
            if(deviceService != 0 && deviceServiceRetained) { IOKitObject.IOObjectRelease(deviceService); deviceService = 0; }
            if(retainedRef != IntPtr.Zero) { CoreFoundation.CFRelease(retainedRef); retainedRef = IntPtr.Zero; }
            properties = null;
        }
        isDisposed = true;
    }

    /// <summary>
    /// Returns null instead of throwing when the constructor fails, so callers must check the
    /// result.
    /// </summary>
    public static HidDevice Create(UInt32 deviceSvc, Int32 logicalDeviceIndex) { try { return new HidDevice(deviceSvc, logicalDeviceIndex); } catch { return null; } }

    /// <summary>
    /// The comparison orders by LocationId, then by LogicalDeviceIndex. Only when both are
    /// equal do the controller type and logical number decide, and a device with a number (&gt;= 0)
    /// sorts before one without (-1).
    /// </summary>
    public static Int32 Compare(HidDevice first, HidDevice second) {
        // Example: two devices at the same location with logical indices 0 and 1 return -1 here,
        // before controller type or number is considered.
        if(first.LocationId > second.LocationId) return 1;
        if(first.LocationId < second.LocationId) return -1;
        if(first.LogicalDeviceIndex > second.LogicalDeviceIndex) return 1;
        if(first.LogicalDeviceIndex < second.LogicalDeviceIndex) return -1;
        // Two devices with no controller type count as equal here; two different types sort by
        // type, and a typed device (it always has a number) sorts before one without below.
        if(( first.ControllerType == SteamControllerType.None ) && ( second.ControllerType == SteamControllerType.None )) return 0;
        if(( first.ControllerType != second.ControllerType ) && ( first.ControllerType != SteamControllerType.None ) && ( second.ControllerType != SteamControllerType.None )) return first.ControllerType.CompareTo(second.ControllerType);
        if(first.LogicalNumber >= 0 && second.LogicalNumber < 0) return -1;
        if(second.LogicalNumber >= 0 && first.LogicalNumber < 0) return 1;
        return first.LogicalNumber.CompareTo(second.LogicalNumber);
    }
}
