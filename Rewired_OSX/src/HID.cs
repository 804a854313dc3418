/*
 * Wraps a HID usage as a page/ID pair and sorts HID elements into X, Y, other-axis and hat-switch
 * slots. TryAddElement routes each element by its usage. A fixed-range element becomes X or Y the
 * first time that Generic Desktop usage appears; otherwise it joins the other-axis list. A
 * non-fixed-range element is kept only if the mapper calls it a hat switch. The getters and
 * BuildDescription read the four slots back in X, Y, other, POV order, and HidUsage resolves its
 * readable name through a shared lookup on every read.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Both fields are set only in the constructor, so a usage never changes after creation; Page and
/// Id return the same values as UsagePage and UsageId.
/// </summary>
internal sealed class HidUsage {
    private ushort m_page;
    private ushort m_usageId;

    public static HidUsage Create(ushort usagePage, ushort usageId) {
        return new HidUsage(usagePage, usageId);
    }

    public HidUsage(ushort usagePage, ushort usageId) {
        m_page = usagePage;
        m_usageId = usageId;
    }

    public ushort UsagePage {
        get {
            return m_page;
        }
    }

    public ushort UsageId {
        get {
            return m_usageId;
        }
    }

    /// <summary>
    /// The name is not cached: each read calls the lookup again, so Description and Label each
    /// trigger one lookup.
    /// </summary>
    public string UsageName {
        get {
            var table = HidUsageLookup.Instance;
            return table.GetUsageName(m_page, m_usageId);
        }
    }

    public string Description {
        get {
            // Page and ID print in uppercase hex without padding, so page 1 and ID 48 give "(0x1 :
            // 0x30)" after the name.
            return string.Format("{0} (0x{1:X} : 0x{2:X})", UsageName, m_page, m_usageId);
        }
    }

    public string Label {
        get {
            return string.Format("HID Usage: {0}", UsageName);
        }
    }

    /// <summary>
    /// Both page and ID must be equal; the same ID on another page does not match.
    /// </summary>
    public bool Matches(ushort usagePage, ushort usageId) {
        return m_page == usagePage && m_usageId == usageId;
    }

    public ushort Page { get { return m_page; } }
    public ushort Id { get { return m_usageId; } }
}

// Class encapsulates a collection of HID elements.
internal sealed class HidElementCollection {
    /// <summary>
    /// Only the first X and the first Y on usage page 1 get these slots; later ones are treated as
    /// other axes.
    /// </summary>
    private HidElement elementX = null;
    private HidElement elementY = null;
    private List<HidElement> otherAxisElements = new List<HidElement>();
    private List<HidElement> povElements = new List<HidElement>(); // hat switch elements

    ~HidElementCollection() {
        Clear();
    }

    /// <summary>
    /// All four slots are set to null, the lists included rather than emptied.
    /// </summary>
    public void Clear() {
        elementX = null;
        elementY = null;
        otherAxisElements = null;
        povElements = null;
    }

    // Insert a new element into the collection.
    public bool TryAddElement(HidElement element) {
        var usage = element.Usage;
        ushort usagePage = usage.UsagePage;
        // Elements on pages the mapper rejects are refused before anything is stored, and the
        // caller gets false.
        if(!HidUsageMapper.IsAnalogPage(usagePage)) return false; // unsupported usage page

        bool isUsed = false;
        ushort usageId = usage.UsageId;

        // Every fixed-range element on an accepted page ends up used, either as X, as Y or in the
        // other-axis list.
        if(element.IsFixedRange) {
            // Usage page 1 is the HID Generic Desktop page, where 48 (0x30) is X and 49 (0x31) is
            // Y. A second element with usage 48 finds elementX taken and leaves the switch with
            // isUsed still false, so it goes to the other-axis list.
            if(usagePage == 1) {
                switch(usageId) {
                    case 48: // X
                        if(elementX == null) {
                            elementX = element;
                            isUsed = true;
                        }
                        break;
                    case 49: // Y
                        if(elementY == null) {
                            elementY = element;
                            isUsed = true;
                        }
                        break;
                }
            }
            if(!isUsed) {
                otherAxisElements.Add(element);
                isUsed = true;
            }
        } else if(HidUsageMapper.IsHatSwitch(usagePage, usageId)) {
            povElements.Add(element);
            isUsed = true;
        }
        return isUsed;
    }

    /// <summary>
    /// The order is always X, Y, other axes, then POVs.
    /// </summary>
    public List<HidElement> GetAllElements() {
        // A new list is built on each call, so callers may change it without touching the
        // collection.
        var output = new List<HidElement>();

        if(elementX != null) output.Add(elementX);
        if(elementY != null) output.Add(elementY);
        for(int i = 0; i < otherAxisElements.Count; i++) {
            output.Add(otherAxisElements[i]);
        }
        for(int i = 0; i < povElements.Count; i++) {
            output.Add(povElements[i]);
        }
        return output;
    }

    // Gets the X element
    public HidElement XAxis {
        get {
            return elementX;
        }
    }

    // Gets the Y element
    public HidElement YAxis {
        get {
            return elementY;
        }
    }

    public int OtherAxisCount {
        get {
            return otherAxisElements.Count;
        }
    }

    /// <summary>
    /// Indexes follow the order in which elements were added to the other-axis list, and an
    /// out-of-range index throws from List.
    /// </summary>
    public HidElement GetOtherAxis(int index) {
        return otherAxisElements[index];
    }

    public int TotalElementCount {
        get {
            // Counts axes only and leaves hat switches out, unlike HasElements. For example, X, Y,
            // two other axes and one POV give 4.
            int output = otherAxisElements.Count;

            output += elementX != null ? 1 : 0;
            output += elementY != null ? 1 : 0;
            return output;
        }
    }

    public int PovCount {
        get {
            return povElements.Count;
        }
    }

    /// <summary>
    /// Indexes follow the order in which hat-switch elements were added.
    /// </summary>
    public HidElement GetPov(int index) {
        return povElements[index];
    }

    // Checks if this instance has any axis, buttons or other elements.
    public bool HasElements {
        get {
            if(elementX != null) return true;
            if(elementY != null) return true;
            if(otherAxisElements.Count > 0) return true;
            if(povElements.Count > 0) return true;
            return false;
        }
    }

    // Build a string description.
    public String BuildDescription() {
        // Each entry shows page and usage in decimal and then in lowercase hex, so usage 48 prints
        // as "48 (0x30)".
        String output = "";
        if(elementX != null) {
            output = output + "    X Axis:\n" +
                "        usagePage = " + elementX.Usage.UsagePage + " (0x" + elementX.Usage.UsagePage.ToString("x") + ")\n" +
                "        usage = " + elementX.Usage.UsageId + " (0x" + elementX.Usage.UsageId.ToString("x") + ")\n";
        }
        if(elementY != null) {
            output = output + "    Y Axis:\n" +
                "        usagePage = " + elementY.Usage.UsagePage + " (0x" + elementY.Usage.UsagePage.ToString("x") + ")\n" +
                "        usage = " + elementY.Usage.UsageId + " (0x" + elementY.Usage.UsageId.ToString("x") + ")\n";
        }
        for(int i = 0; i < otherAxisElements.Count; i++) {
            var element = otherAxisElements[i];
            if(element == null) continue;
            // The "Other Axis" entries are the same list that OtherAxisCount and GetOtherAxis expose.
            output = output + "    Other Axis " + i + ":\n" +
                "        usagePage = " + element.Usage.UsagePage + " (0x" + element.Usage.UsagePage.ToString("x") + ")\n" +
                "        usage = " + element.Usage.UsageId + " (0x" + element.Usage.UsageId.ToString("x") + ")\n";
        }
        for(int i = 0; i < povElements.Count; i++) {
            var element = povElements[i];
            // A null entry is skipped but i still advances, so the printed numbers keep the list
            // positions.
            if(element == null) continue;
            output = output + "    POV " + i + ":\n" +
                "        usagePage = " + element.Usage.UsagePage + " (0x" + element.Usage.UsagePage.ToString("x") + ")\n" +
                "        usage = " + element.Usage.UsageId + " (0x" + element.Usage.UsageId.ToString("x") + ")\n";
        }
        return output;
    }
}
