namespace Rewired
{
    /// <summary>The scene component: Awake initialises the library once, Update ticks it, quitting shuts it down.</summary>
    public class InputManager : UnityEngine.MonoBehaviour
    {
        void Awake()
        {
            ReInput.Initialize();
        }

        void Update()
        {
            ReInput.Tick();
        }

        void OnApplicationQuit()
        {
            ReInput.Shutdown();
        }
    }
}
