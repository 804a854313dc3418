/// <summary>
/// Holds a 32-bit element identifier as a value type that compares, hashes and prints by that
/// number, and converts implicitly to and from uint so it can stand in for a plain uint.
/// </summary>
internal struct ElementCookie {
  private uint cookieValue;
  public uint Value {
    get {
      return cookieValue;
    }
  }
  public ElementCookie(uint cookieUInt) {
    cookieValue = cookieUInt;
  }
  public ElementCookie(System.IntPtr cookie_ptr) {
    if (cookie_ptr == System.IntPtr.Zero) {
      cookieValue = 0;
      return;
    }
    // The signed int from ToInt32 is reinterpreted as unsigned, so -1 becomes 4294967295.
    cookieValue = (uint)cookie_ptr.ToInt32();
  }
  public override string ToString() {
    return cookieValue.ToString();    
  }
  public override bool Equals(System.Object obj) {
    // Null or an object of any other type compares unequal.
    if (!(obj is ElementCookie)) return false;
    return cookieValue == ((ElementCookie)obj).cookieValue;
  }
  public override int GetHashCode() {
    return cookieValue.GetHashCode();
  }
  public static bool operator == (ElementCookie a, ElementCookie b) {
    if (System.Object.ReferenceEquals(a, b)) return true;
    return a.cookieValue == b.cookieValue;
  }
  public static bool operator != (ElementCookie a, ElementCookie b) {
    return !(a == b);
  }
  public static implicit operator uint(ElementCookie cookie) { return cookie.cookieValue; }
  public static implicit operator ElementCookie(uint cookie) { return new ElementCookie(cookie); }
}
