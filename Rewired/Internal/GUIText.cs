namespace Rewired.Internal
{
    /// <summary>A text the element identifier tool writes its page into.</summary>
    public sealed class GUIText
    {
        public string text { get; set; }
    }
}
