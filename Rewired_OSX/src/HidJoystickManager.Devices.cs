using System;
using System.Collections.Generic;

internal sealed partial class HidJoystickManager {

    /// <summary>
    /// Lists the IOHIDDevice services and opens, in each, the top-level collections of the usage.
    /// The matching dictionary is consumed by the service lookup.
    /// </summary>
    private List<HidDevice> FindDevicesByUsage(uint usagePage, uint usage, bool skipUnstarted) {
        IntPtr matchingDictionary = IOKitObject.IOServiceMatching("IOHIDDevice");
        if (matchingDictionary == IntPtr.Zero) return new List<HidDevice>();
        return FindCompatibleHIDJoystickServices(matchingDictionary, usagePage, usage, skipUnstarted);
    }
}
