namespace Rewired
{
    /// <summary>Base of the library's controllers; only its extension type is used here.</summary>
    public abstract class Controller
    {
        /// <summary>Device-specific extra features; none ship.</summary>
        public abstract class Extension
        {
        }
    }
}
