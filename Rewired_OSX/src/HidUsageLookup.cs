/*
 * Turns a HID usage page and usage number into a readable name for display. A shared instance,
 * built on first access, holds an array of UsagePage tables, each mapping usage ids to names.
 * GetUsageName scans that array for the page, then looks the usage up in that page's dictionary,
 * falling back to numeric text. Callers can also supply their own tables through the public
 * constructor instead of the built-in set.
 */
using System;
using System.Collections.Generic;

internal sealed class HidUsageLookup
{
    /// <summary>
    /// Holds the built-in tables once they are created; nothing resets it.
    /// </summary>
    private static HidUsageLookup instance;

    private UsagePage[] lookupTables;

    /// <summary>
    /// Lazily created on first access with no locking.
    /// </summary>
    public static HidUsageLookup Instance
    {
        get
        {
            if (HidUsageLookup.instance == null)
            {
                HidUsageLookup.instance = new HidUsageLookup(HidUsageLookup.CreateLookupTables());
            }
            return HidUsageLookup.instance;
        }
    }

    public HidUsageLookup(UsagePage[] lookupTables)
    {
        this.lookupTables = lookupTables;
    }

    /// <summary>
    /// A known page with an unknown usage returns the plain decimal number; an unknown page returns
    /// the usage in hex with a prefix.
    /// </summary>
    public string GetUsageName(uint usagePage, uint usage)
    {
        // The scan is linear and stops at the first table whose page id matches, so if page ids
        // repeat, only the earliest entry is used.
        for (int i = 0; i < this.lookupTables.Length; i++)
        {
            if (this.lookupTables[i].UsagePageId == usagePage)
            {
                string result;
                // With the built-in table, page 1 usage 48 gives "X" and page 1 usage 57 gives
                // "Hat Switch".
                if (this.lookupTables[i].Usages.TryGetValue(usage, out result))
                {
                    return this.lookupTables[i].Usages[usage];
                }
                // Page 1 usage 200 is not in the dictionary, so the result is "200".
                return usage.ToString();
            }
        }
        // Page 9 usage 255 matches no table and returns "Unknown usage: 0xff"; the hex is
        // lower-case and unpadded, and the page number is not shown.
        return "Unknown usage: 0x" + usage.ToString("x");
    }

    /// <summary>
    /// Only the Generic Desktop page is defined, so every other page falls through to the
    /// unknown-usage text.
    /// </summary>
    private static UsagePage[] CreateLookupTables()
    {
        UsagePage[] array = new UsagePage[1];
        UsagePage genericDesktopPage = new UsagePage();
        genericDesktopPage.UsagePageId = 1u;
        genericDesktopPage.UsagePageName = "Generic Desktop";
        array[0] = genericDesktopPage;
        // Dictionary.Add throws on a repeated key, so each usage id may appear only once; ids left
        // out, such as 9 to 47 or 61 to 63, get the decimal fallback.
        Dictionary<uint, string> dictionary = new Dictionary<uint, string>();
        dictionary.Add(0u, "Undefined");
        dictionary.Add(1u, "Pointer");
        dictionary.Add(2u, "Mouse");
        dictionary.Add(3u, "Reserved");
        dictionary.Add(4u, "Joystick");
        dictionary.Add(5u, "Game Pad");
        dictionary.Add(6u, "Keyboard");
        dictionary.Add(7u, "Keypad");
        dictionary.Add(8u, "Multi-axis Controller");
        dictionary.Add(48u, "X");
        dictionary.Add(49u, "Y");
        dictionary.Add(50u, "Z");
        dictionary.Add(51u, "Rx");
        dictionary.Add(52u, "Ry");
        dictionary.Add(53u, "Rz");
        dictionary.Add(54u, "Slider");
        dictionary.Add(55u, "Dial");
        dictionary.Add(56u, "Wheel");
        dictionary.Add(57u, "Hat Switch");
        dictionary.Add(58u, "Counted Buffer");
        dictionary.Add(59u, "Byte Count");
        dictionary.Add(60u, "Motion Wakeup");
        dictionary.Add(64u, "Vx");
        dictionary.Add(65u, "Vy");
        dictionary.Add(66u, "Vz");
        dictionary.Add(67u, "Vbrx");
        dictionary.Add(68u, "Vbry");
        dictionary.Add(69u, "Vbrz");
        dictionary.Add(70u, "Vno");
        dictionary.Add(128u, "System Control");
        dictionary.Add(129u, "System Power Down");
        dictionary.Add(130u, "System Sleep");
        dictionary.Add(131u, "System Wake Up");
        dictionary.Add(132u, "System Context Menu");
        dictionary.Add(133u, "System Main Menu");
        dictionary.Add(134u, "System App Menu");
        dictionary.Add(135u, "System Menu Help");
        dictionary.Add(136u, "System Menu Exit");
        dictionary.Add(137u, "System Menu Select");
        dictionary.Add(138u, "System Menu Right");
        dictionary.Add(139u, "System Menu Left");
        dictionary.Add(140u, "System Menu Up");
        dictionary.Add(141u, "System Menu Down");
        dictionary.Add(144u, "D-pad Up");
        dictionary.Add(145u, "D-pad Down");
        dictionary.Add(146u, "D-pad Right");
        dictionary.Add(147u, "D-pad Left");
        // The dictionary is attached to the same object already stored in the array, so assigning
        // it last still reaches the lookup tables.
        genericDesktopPage.Usages = dictionary;
        return array;
    }
}
/// <summary>
/// A plain data holder: a page id, its display name, and the usage names keyed by usage id;
/// GetUsageName reads UsagePageId and Usages but never the page name.
/// </summary>
internal class UsagePage
{
    public uint UsagePageId;

    public string UsagePageName;

    public Dictionary<uint, string> Usages;
}
