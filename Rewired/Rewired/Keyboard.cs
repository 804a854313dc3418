namespace Rewired
{
    /// <summary>The keyboard, read through the engine's input.</summary>
    public sealed class Keyboard
    {
        internal Keyboard()
        {
        }

        public bool GetKeyDown(UnityEngine.KeyCode key)
        {
            return UnityEngine.Input.GetKeyDown(key);
        }
    }
}
