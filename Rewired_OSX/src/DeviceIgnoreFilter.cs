/*
 * Decides whether a device, by vendor and product id, should be ignored, using two lists parsed
 * from environment variables. Loading is lazy: the first read of IsEnabled fills both lists, so
 * EnsureLoaded or any IsDeviceIgnored call triggers it. Calling LoadIgnoreLists again clears both
 * lists and reparses them from the current environment.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Rewired;

/// <summary>
/// Reads the game controller ignore lists from the environment and tells whether a device is ignored.
/// </summary>
internal static class DeviceIgnoreFilter {
    internal static bool IsDeviceIgnored(UInt16 vendorId, UInt16 productId)
    {
        if (!IsEnabled) return false;

        int fCount = IgnoreExceptList.Count;
        // A non-empty except list takes precedence: the device is ignored unless its vendor
        // matches SteamVendorId or both ids match an except entry, and the plain ignore list is
        // not consulted.
        if (fCount > 0)
        {
            if (vendorId == SteamVendorId) return false;

            for (int i = 0; i < fCount; i++)
            {
                var e = IgnoreExceptList[i];
                if (e.productId == productId && e.vendorId == vendorId) return false;
            }
            return true;
        }

        // With no except entries, a device is ignored only when both ids match an ignore list
        // entry.
        fCount = IgnoreList.Count;
        for (int i = 0; i < fCount; i++)
        {
            var e = IgnoreList[i];
            if (e.productId != productId) continue;
            if (e.vendorId != vendorId) continue;
            return true;
        }
        return false;
    }

    internal static void EnsureLoaded()
    {
        // Reading the property runs the one-time load of both lists.
        var _ = IsEnabled; // initialize
    }

    internal static void LoadIgnoreLists()
    {
        ParseDeviceList(Environment.GetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES"), IgnoreList);
        ParseDeviceList(Environment.GetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES_EXCEPT"), IgnoreExceptList);
    }

    private static void ParseDeviceList(string value, List<PidVid> list)
    {
        if (!IsEnabled) return;

        list.Clear();
        if (string.IsNullOrEmpty(value)) return;

        // Each comma-separated entry must reduce to exactly eight hex digits once every "0x" and
        // every non-hex character is removed; other entries are skipped silently.
        var s = value.Split(',');
        if (s.Length == 0) return;
        for (int i = 0; i < s.Length; i++)
        {
            var e = s[i];
            e = Regex.Replace(e, "0x", "");
            e = Regex.Replace(e, "[^a-fA-F0-9]", "");
            if (string.IsNullOrEmpty(e)) continue;
            if (e.Length != 8) continue;

            PidVid v;
            try
            {
                // The last four digits become the first PidVid argument and the first four the
                // second; for example "0x045e0x028e" reduces to "045e028e", giving 0x028e and then
                // 0x045e.
                v = new PidVid(UInt16.Parse(e.Substring(4, 4), System.Globalization.NumberStyles.HexNumber), UInt16.Parse(e.Substring(0, 4), System.Globalization.NumberStyles.HexNumber));
            }
            catch (Exception)
            {
                continue;
            }

            list.Add(v);
        }
    }

    /// <summary>
    /// The attribute removes calls to Log unless the DEBUG_THIS symbol is defined.
    /// </summary>
    [System.Diagnostics.Conditional("DEBUG_THIS")]
    private static void Log(object message)
    {
        Logger.Log(message, true);
    }

    private static readonly List<PidVid> IgnoreList = new List<PidVid>();
    private static readonly List<PidVid> IgnoreExceptList = new List<PidVid>();

    private const UInt16 SteamVendorId = 10462;
    private static bool _isEnabled;
    private static bool _initialized;
    private static bool IsEnabled
    {
        get
        {
            if (_initialized) return _isEnabled;
            _initialized = true; // IMPORTANT: Must be set first, because loading the lists reads this property again.
            _isEnabled = true;
            if (_isEnabled) LoadIgnoreLists();
            return _isEnabled;
        }
    }
}
