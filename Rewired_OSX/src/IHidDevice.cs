/*
 * Declares a HID device's identity and description properties (ids, names, GUIDs, transport,
 * usage, location), its driver and extension, and the calls to update it, signal update
 * completion, start and stop listening, and dispose of it.
 */
using System;
using System.Runtime.InteropServices;
using Rewired;
using Rewired.HID;

internal interface IHidDevice {
    UInt32 Service { get; }
    DeviceConnectionType ConnectionType { get; }
    string SerialNumber { get; }
    string ProductName { get; }
    int VendorId { get; }
    int ProductId { get; }
    Guid InstanceGuid { get; }
    Guid ProductGuid { get; }
    Rewired.HID.Drivers.HIDDeviceDriver Driver { get; }
    Rewired.Controller.Extension Extension { get; }
    string ManufacturerName { get; }
    string Transport { get; }
    Int64 VersionNumber { get; }
    UInt16 PrimaryUsagePage { get; }
    UInt16 PrimaryUsage { get; }
    Int64 LocationId { get; }

    void Update();
    void Update(UpdateLoopType updateLoop);
    void UpdateFinished();
    void StartListening();
    void StopListening();
    void Dispose();
}
