/// <summary>
/// Extended shares bit 1 with Basic, so a Basic mask test matches both.
/// </summary>
internal enum HidPrimaryFlags : uint {
    Basic = 1,
    Extended = 3,
}
