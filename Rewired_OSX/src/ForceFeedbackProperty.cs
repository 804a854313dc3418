/// <summary>
/// AutoCenter shares bit 1 with FFGain, so an FFGain mask test matches both.
/// </summary>
internal enum ForceFeedbackProperty : uint {
    FFGain = 1,
    AutoCenter = 3,
}
