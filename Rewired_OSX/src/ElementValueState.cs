/// <summary>
/// Three-way state of an element value: neutral, positive or negative.
/// </summary>
internal enum ElementValueState : uint {
    Neutral = 0,
    Positive = 1,
    Negative = 2,
}
