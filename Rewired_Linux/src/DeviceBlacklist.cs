using System;
using System.Collections.Generic;
using System.Globalization;

/// <summary>
/// Devices left out of enumeration: the environment's SDL_GAMECONTROLLER_IGNORE_DEVICES list,
/// "0xVVVV/0xPPPP" entries separated by commas (the list the macOS layer reads too).
/// </summary>
internal static class DeviceBlacklist {
    private static readonly HashSet<int> devices = new HashSet<int>();

    public static void Load() {
        devices.Clear();
        string value = Environment.GetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES");
        if (string.IsNullOrEmpty(value)) return;
        foreach (string entry in value.Split(',')) {
            string[] ids = entry.Replace("0x", "").Split('/');
            ushort vendorId, productId;
            if (ids.Length == 2
                && ushort.TryParse(ids[0].Trim(), NumberStyles.HexNumber, null, out vendorId)
                && ushort.TryParse(ids[1].Trim(), NumberStyles.HexNumber, null, out productId)) {
                devices.Add(vendorId << 16 | productId);
            }
        }
    }

    public static bool IsBlacklisted(ushort vendorId, ushort productId) {
        return devices.Contains(vendorId << 16 | productId);
    }
}
