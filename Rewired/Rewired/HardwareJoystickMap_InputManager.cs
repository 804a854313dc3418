using Rewired.Data.Mapping;

namespace Rewired
{
    /// <summary>The hardware map a platform layer applies to one device.</summary>
    public sealed class HardwareJoystickMap_InputManager
    {
        public HardwareJoystickMapIdentifier hardwareMapIdentifier { get; set; }
        public string controllerName { get; set; }
        public HardwareJoystickMap.Platform map { get; set; }
        public bool useSystemName { get; set; }
        public int axisCount { get; set; }
        public int buttonCount { get; set; }
        public bool isUnknownController { get; set; }

        public HardwareControllerMap_Game ToGameHardwareControllerMap()
        {
            return new HardwareControllerMap_Game();
        }
    }

    /// <summary>The game-side view of a hardware map; nothing here reads more than its presence.</summary>
    public sealed class HardwareControllerMap_Game
    {
    }
}
