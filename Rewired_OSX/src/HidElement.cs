/*
 * Wraps a property dictionary describing one HID element, and through CreateElements turns its
 * nested "Elements" list into a tree of child HidElement objects built depth-first. The
 * constructor works out the usage, bit size and unsigned span. For axis usages and multi-bit
 * button usages it then replaces the reported range with a normalized one, which MinValue and
 * MaxValue return from then on. Other properties read the dictionary on each access, DumpTree and
 * ToString walk the tree recursively, and CompareByUsage orders elements for sorting.
 */
using System.Collections.Generic;

internal sealed class HidElement {

    #region Element Property Keys
    public const string ElementRefPtrKey = "ElementRefPtr";
    #endregion
        
    #region Private Fields

    private Dictionary<string, object> _properties; // original properties dictionary
    private HidUsage _usage;
    private List<HidElement> _elements;
    private nint _elementRef;
    /// <summary>
    /// True only for usages that HidUsageMapper.IsAxisUsage accepts, once their range has been
    /// recalculated; MinValue and MaxValue then return the stored fields.
    /// </summary>
    private readonly bool _isMinMaxKnown;
    /// <summary>
    /// Filled through the out argument of _IsUsagePage, so it is true only for button usages wider
    /// than one bit.
    /// </summary>
    private readonly bool _isMinMaxSet;
    private long _minValue;
    private long _maxValue;
    /// <summary>
    /// Set only by _RecalculateMinMax and read by ApplySignCorrection; it is separate from the
    /// IsWrapping property, which reads the dictionary.
    /// </summary>
    private bool _isWrapping;
    /// <summary>
    /// Two to the power of the bit size, for example 256 for 8 bits; it stays 0 when the size is 0
    /// or 32 or more.
    /// </summary>
    private int _unsignedMax;
    private uint _bitSize;
    #endregion
    
    #region Public Properties

    public string UsageName { get { return _usage.Description; } }
    public uint Cookie { get { return !_properties.ContainsKey("ElementCookie") ? 0 : (uint)_properties["ElementCookie"]; } }
    public HidUsage Usage { get { return _usage; } }
    public List<HidElement> Children { get { return _elements; } }
    /// <summary>
    /// These getters look the key up on every call and unbox it, so the dictionary must hold each
    /// key with exactly the cast type, or the access throws.
    /// </summary>
    public string Name { get { return (string)_properties["Name"]; } }
    public bool HasNullState { get { return (bool)_properties["HasNullState"]; } }
    public bool HasPreferredState { get { return (bool)_properties["HasPreferredState"]; } }
    public bool IsArray { get { return (bool)_properties["IsArray"]; } }
    public bool IsRelative { get { return (bool)_properties["IsRelative"]; } }
    public bool IsWrapping { get { return (bool)_properties["IsWrapping"]; } }
    /// <summary>
    /// Before the range is recalculated, and for elements that are neither axis nor multi-bit
    /// button, the raw "Max" entry is returned.
    /// </summary>
    public long MaxValue { get { return (_isMinMaxKnown || _isMinMaxSet) ? _maxValue : (long)_properties["Max"]; } }
    public long MinValue { get { return (_isMinMaxKnown || _isMinMaxSet) ? _minValue : (long)_properties["Min"]; } }
    public uint ReportSize { get { return (uint)_properties["ReportSize"]; } }
    public nint ElementRef { get { return _elementRef; } }
    public bool IsFixedRange { get { return _isMinMaxKnown; } }
    public bool IsMinMaxSet { get { return _isMinMaxSet; } }
    /// <summary>
    /// A button usage wider than one bit, whose range is set in the constructor.
    /// </summary>
    public bool IsPressureSensitive { get { return _isMinMaxSet; } }
    #endregion

    #region Constructors

    public HidElement(Dictionary<string, object> properties) {
        
        _properties = properties;
        uint su = Rewired.Utils.CollectionTools.GetDictionaryValueSafe<uint>(_properties, "UsagePage");
        uint u = Rewired.Utils.CollectionTools.GetDictionaryValueSafe<uint>(_properties, "Usage");
        _usage = new HidUsage((ushort)su, (ushort)u);

        if(properties.ContainsKey(ElementRefPtrKey)) {
            nint eRef = (nint)properties[ElementRefPtrKey];
            _elementRef = eRef;
        }

        if(_properties.ContainsKey("Elements")) {
            List<object> prop_elements = (List<object>)_properties["Elements"];
            _elements = CreateElements(prop_elements);
        } else _elements = new List<HidElement>();
		
        // Must be set before _IsUsagePage runs, because _IsDesktopUsage and _RecalculateMinMax
        // read _bitSize.
        _bitSize = ReportSize;
        if(_bitSize > 0 && _bitSize < 32) _unsignedMax = 1 << (int)_bitSize;

        // The out argument writes _isMinMaxSet directly, so during _RecalculateMinMax a multi-bit
        // button reads MinValue and MaxValue from the still-zero fields and always takes the reset
        // branch.
        if(_IsUsagePage((ushort)su, (ushort)u, out _isMinMaxSet)) {
            _RecalculateMinMax();
            if(!_isMinMaxSet) _isMinMaxKnown = true;
        }
    }
    #endregion
    
    #region Static Methods

    public static List<HidElement> CreateElements(List<object> prop) {
        List<HidElement> elements = new List<HidElement>();
        for(int i=0; i<prop.Count; i++) {
            Dictionary<string, object> p = (Dictionary<string, object>)prop[i];
            HidElement element = new HidElement(p);
            elements.Add(element);
        }
        return elements;
    }
    #endregion

    #region Public Methods

    public Dictionary<string, object> Properties { get { return _properties; } } // Original properties dictionary backing object
    public string Identity(string str) { return str; }
    /// <summary>
    /// Only when _isWrapping is set, a negative reading is moved into the unsigned span, for
    /// example -1 with 8 bits becomes 256 - 1 = 255; with _unsignedMax 0 the value comes back
    /// unchanged.
    /// </summary>
    public int ApplySignCorrection(int val) { if(_isWrapping && val < 0) val = _unsignedMax + val; return val; }

    /// <summary>
    /// str is the heading for this element; each child is appended with a heading naming its index
    /// and an indent four spaces deeper.
    /// </summary>
    public string DumpTree(string str, string indent) {
        str = str + ":\n" + indent + "DDHidElement:\n" +
            indent + "usagePage = " + Usage.UsagePage + "\n" +
            indent + "usage = " + Usage.UsageName + "\n" +
            indent + "cookie = " + Cookie + "\n" +
            indent + "name = " + Name + "\n" +
            indent + "hasNullState = " + HasNullState + "\n" +
            indent + "hasPreferredState = " + HasPreferredState + "\n" +
            indent + "isArray = " + IsArray + "\n" +
            indent + "isRelative = " + IsRelative + "\n" +
            indent + "isWrapping = " + IsWrapping + "\n" +
            indent + "maxValue = " + MaxValue + "\n" +
            indent + "minValue = " + MinValue + "\n" +
            indent + "elementRef = " + ElementRef + "\n" +
            indent + "bitSize = " + ReportSize + "\n" +
            indent + "unsignedMax = " + _unsignedMax + "\n";
        for(int i=0; i<_elements.Count; i++) {
            str = str + _elements[i].DumpTree(indent + "Child element [" + i + "]", indent + "    ");
        }
        return str;
    }

    public override string ToString() {
        string str = "";
        str = str + "DDHidElement:\n" +
            "usagePage = " + Usage.UsagePage + "\n" +
            "usage = " + Usage.UsageName + "\n" +
            "cookie = " + Cookie + "\n" +
            "name = " + Name + "\n" +
            "hasNullState = " + HasNullState + "\n" +
            "hasPreferredState = " + HasPreferredState + "\n" +
            "isArray = " + IsArray + "\n" +
            "isRelative = " + IsRelative + "\n" +
            "isWrapping = " + IsWrapping + "\n" +
            "maxValue = " + MaxValue + "\n" +
            "minValue = " + MinValue + "\n" +
            "elementRef = " + ElementRef + "\n" +
            "bitSize = " + ReportSize + "\n" +
            "unsignedMax = " + _unsignedMax + "\n";
        // Each node's text ends with a newline, so the extra newline leaves a blank line between
        // elements; children are not indented.
        for(int i=0; i<_elements.Count; i++) {
            str = str + "\n";
            str = str + _elements[i].ToString();
        }
        return str;
    }
    #endregion
    
    #region Private Methods

    /// <summary>
    /// Axis usages return true with the flag false; everything else is decided by _IsDesktopUsage.
    /// </summary>
    bool _IsUsagePage(ushort page, ushort usage, out bool minMaxKnown) {
        minMaxKnown = false;

        if(HidUsageMapper.IsAxisUsage(page, usage)) return true;

        return _IsDesktopUsage(page, usage, out minMaxKnown);
    }

    bool _IsDesktopUsage(ushort page, ushort usage, out bool minMaxKnown) {

        minMaxKnown = false;
        // The do-while(false) block only lets break skip to return false for elements of one bit
        // or less.
        do { // Used to break out to skip axis calc
            if(_bitSize <= 1) break;

            // Reads the usage from _usage, which the constructor built from the same page and id
            // passed in here.
            minMaxKnown = HidUsageMapper.IsButtonUsage(_usage.UsagePage, _usage.UsageId);
            return minMaxKnown;
        } while(false);
        return false;
    }

    void _RecalculateMinMax() {

        // A reversed or too narrow range is replaced by the full unsigned span of the bit size,
        // for example raw Min 0 and Max 1 on a 10-bit element become 0 to 1023 with wrapping on,
        // while raw -127 to 127 is kept as is.
        if(MinValue > MaxValue || MaxValue - MinValue < 2) {

            _minValue = 0;
            if(_bitSize > 1 && _bitSize < 32) _maxValue = (1 << (int)_bitSize) - 1;
            else _maxValue = 0xFFFF; // Default max 16 bit unsigned
            _isWrapping = true;

        } else {

            _minValue = MinValue;
            _maxValue = MaxValue;
        }
    }
    #endregion

    #region Sort Methods

    /// <summary>
    /// Orders by usage page, then usage id; usable as a Comparison for List.Sort, which does not
    /// keep the order of elements that compare equal.
    /// </summary>
    public static int CompareByUsage(HidElement x, HidElement y) {

        uint usagePageX = x.Usage.UsagePage;
        uint usagePageY = y.Usage.UsagePage;

        if(usagePageX < usagePageY) return -1;
        if(usagePageX > usagePageY) return 1;

        uint usageX = x.Usage.UsageId;
        uint usageY = y.Usage.UsageId;

        if(usageX < usageY) return -1;
        if(usageX > usageY) return 1;
        return 0; // same page, same usage
    }
    #endregion
}
