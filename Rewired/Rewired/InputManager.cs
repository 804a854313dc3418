namespace Rewired
{
    /// <summary>The scene component: Awake initialises the library once, Update ticks it.</summary>
    public class InputManager
    {
        void Awake()
        {
            ReInput.Initialize();
        }

        void Update()
        {
            ReInput.Tick();
        }
    }
}
