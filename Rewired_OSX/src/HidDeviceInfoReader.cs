/*
 * Reads identity properties of an IOKit HID device, and the tree of its elements, into plain
 * managed dictionaries keyed by fixed strings. CollectDeviceIdentity fills one dictionary by
 * calling AddStringProperty and AddNumericProperty. Each of those looks up a single device
 * property and converts it to a string or a long. CollectElements turns an array of element
 * references into one dictionary per element. It recurses into collection elements, so their
 * children appear nested under an "Elements" key instead of at the top level.
 */
using System;
using System.Collections.Generic;

internal static class HidDeviceInfoReader {

	/// <summary>
	/// Every key is added with requireProperty true, so a successful call leaves all twelve keys in
	/// the dictionary, with missing properties stored as an empty string or 0. The dictionary must
	/// not already contain any of these keys, because Add throws on duplicates.
	/// </summary>
	public static void CollectDeviceIdentity(IntPtr device, Dictionary<string, object> dictionary) {
		if(device == IntPtr.Zero) throw new ArgumentNullException();
		if(dictionary == null) throw new ArgumentNullException();
		AddStringProperty(device, dictionary, "Product", HidDictionaryKey.kIOHIDProductKey, true);
		AddStringProperty(device, dictionary, "Manufacturer", HidDictionaryKey.kIOHIDManufacturerKey, true);
		AddStringProperty(device, dictionary, "SerialNumber", HidDictionaryKey.kIOHIDSerialNumberKey, true);
		AddStringProperty(device, dictionary, "Transport", HidDictionaryKey.kIOHIDTransportKey, true);
		AddNumericProperty(device, dictionary, "VendorID", HidDictionaryKey.kIOHIDVendorIDKey, true);
		AddNumericProperty(device, dictionary, "ProductID", HidDictionaryKey.kIOHIDProductIDKey, true);
		AddNumericProperty(device, dictionary, "VersionNumber", HidDictionaryKey.kIOHIDVersionNumberKey, true);
		AddNumericProperty(device, dictionary, "LocationID", HidDictionaryKey.kIOHIDLocationIDKey, true);
		AddNumericProperty(device, dictionary, "PrimaryUsagePage", HidDictionaryKey.kIOHIDPrimaryUsagePageKey, true);
		AddNumericProperty(device, dictionary, "PrimaryUsage", HidDictionaryKey.kIOHIDPrimaryUsageKey, true);
		AddNumericProperty(device, dictionary, "MaxInputReportSize", HidDictionaryKey.kIOHIDMaxInputReportSizeKey, true);
		AddNumericProperty(device, dictionary, "MaxOutputReportSize", HidDictionaryKey.kIOHIDMaxOutputReportSizeKey, true);
	}

	/// <summary>
	/// Returns null only for a null array; otherwise it returns a list, possibly empty, with one
	/// dictionary per accepted element in input order.
	/// </summary>
	public static List<object> CollectElements(IntPtr[] ptrs, bool topLevel) {
		if(ptrs == null) return null;
		var elements = new List<object>();

		for(int i = 0; i < ptrs.Length; i++) {
			IntPtr currentRef = ptrs[i];

			if(currentRef == IntPtr.Zero) {
				continue;
			}
			CFIndex currType = CoreFoundation.CFGetTypeID(currentRef);

			// the element -MUST- be an IOHIDElementRef.
			if((int)currType != (int)IOHidNative.IOHIDElementGetTypeID()) {
				continue;
			}
			// If it has a parent, it shouldn't be on the top
			// level...it'll get hit by iterating through the
			// parent's children.
			bool hasParent = IOHidNative.IOHIDElementGetParent(currentRef) != IntPtr.Zero;
			// With topLevel true, elements that have a parent are dropped, since the recursive
			// call on their parent collection reaches them. With topLevel false every element
			// passes this check.
			if(topLevel && hasParent) {
				continue;
			}

			UInt32 usagePage = IOHidNative.IOHIDElementGetUsagePage(currentRef);
			UInt32 usage = IOHidNative.IOHIDElementGetUsage(currentRef);

			var dictionary = new Dictionary<string, object>();

			dictionary.Add("UsagePage", usagePage);
			dictionary.Add("Usage", usage);

			//element cookie, basically a unique ID
			dictionary.Add("ElementCookie", IOHidNative.IOHIDElementGetCookie(currentRef).Value);
			dictionary.Add("ElementRefPtr", currentRef);

			dictionary.Add("Name", CfDictionaryConverter.ReadStringSafe(IOHidNative.IOHIDElementGetName(currentRef)));

			dictionary.Add("HasNullState", IOHidNative.IOHIDElementHasNullState(currentRef));
			dictionary.Add("HasPreferredState", IOHidNative.IOHIDElementHasPreferredState(currentRef));
			dictionary.Add("IsArray", IOHidNative.IOHIDElementIsArray(currentRef));
			dictionary.Add("IsRelative", IOHidNative.IOHIDElementIsRelative(currentRef));
			dictionary.Add("IsWrapping", IOHidNative.IOHIDElementIsWrapping(currentRef));

			dictionary.Add("ReportSize", IOHidNative.IOHIDElementGetReportSize(currentRef));

			// Logical limits are read as 64-bit values, so an axis with range -127..127 stores Min
			// -127 and Max 127.
			dictionary.Add("Max", IOHidNative.IOHIDElementGetLogicalMax(currentRef).Int64Value);
			dictionary.Add("Min", IOHidNative.IOHIDElementGetLogicalMin(currentRef).Int64Value);

			if(IOHidNative.IOHIDElementGetType(currentRef) == HidDictionaryKey.ElementType.Collection) {
				IntPtr[] children = CfDictionaryConverter.ToIntPtrArray(IOHidNative.IOHIDElementGetChildren(currentRef));
				if(children != null) {
					// Children are collected with topLevel false so that nested elements, which
					// all have a parent, are kept. A collection whose children cannot be read gets
					// no "Elements" key at all.
					List<object> elementDictionaries = CollectElements(children, false);
					if(elementDictionaries != null) {
						dictionary.Add("Elements", elementDictionaries);
					}
				}
			}

			elements.Add(dictionary);
		}
		return elements;
	}

	public static void AddStringProperty(IntPtr device, Dictionary<string, object> dictionary, string key, CfString cfKey, bool requireProperty = false) {
		if(device == IntPtr.Zero) throw new ArgumentNullException();
		if(dictionary == null) throw new ArgumentNullException();
		if(string.IsNullOrEmpty(key)) throw new ArgumentNullException();
		if(cfKey == null || (IntPtr)cfKey == IntPtr.Zero) throw new ArgumentNullException();
		IntPtr obj = IOHidNative.IOHIDDeviceGetProperty(device, (IntPtr)cfKey);
		if(obj != IntPtr.Zero) {
			// A property that is present but has another Core Foundation type is treated as
			// missing.
			if((int)CoreFoundation.CFGetTypeID(obj) == CfString.GetTypeID()) {
				dictionary.Add(key, CfString.ToManagedString(obj));
				return;
			}
		}
		// When required, a missing or non-string property still produces the key, holding an empty
		// string, so callers can read every key without checking for it.
		if(requireProperty) {
			dictionary.Add(key, string.Empty);
		}
	}

	public static void AddNumericProperty(IntPtr device, Dictionary<string, object> dictionary, string key, CfString cfKey, bool requireProperty = false) {
		if(device == IntPtr.Zero) throw new ArgumentNullException();
		if(dictionary == null) throw new ArgumentNullException();
		if(string.IsNullOrEmpty(key)) throw new ArgumentNullException();
		if(cfKey == null || (IntPtr)cfKey == IntPtr.Zero) throw new ArgumentNullException();
		IntPtr obj = IOHidNative.IOHIDDeviceGetProperty(device, (IntPtr)cfKey);
		if(obj != IntPtr.Zero) {
			// Only values of 4 or 8 bytes are accepted, and both are widened to long, so a 32-bit
			// vendor ID of 1118 is stored as 1118L. A CFNumber of any other byte size, such as 2,
			// throws instead of being stored.
			if((int)CoreFoundation.CFGetTypeID(obj) == (int)CoreFoundation.CFNumberGetTypeID()) {
				long size = (long)CoreFoundation.CFNumberGetByteSize(obj);
				long value;
				if(size == 4) {
					value = (long)CoreFoundation.CFNumberGetInt32(obj);
				} else if(size == 8) {
					value = (long)CoreFoundation.CFNumberGetInt64(obj);
				} else {
					throw new Exception("Unexpected number of bytes in CFNumber: " + size);
				}
				dictionary.Add(key, value);
				return;
			}
		}
		// When required, a missing or non-number property is stored as 0L, so for example an
		// absent LocationID reads as 0 rather than being left out.
		if(requireProperty) {
			dictionary.Add(key, (long)0);
		}
	}
}
