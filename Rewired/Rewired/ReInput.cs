using System.Collections.Generic;

namespace Rewired
{
    /// <summary>The library's entry point: players, controllers and the platform layer.</summary>
    public static partial class ReInput
    {
        static readonly PlayerHelper _players = new PlayerHelper();
        static readonly ControllerHelper _controllers = new ControllerHelper();

        public static PlayerHelper players { get { return _players; } }
        public static ControllerHelper controllers { get { return _controllers; } }
        public static bool isReady { get; private set; }

        internal static void Initialize()
        {
            if (isReady) return;
            isReady = true;
        }

        internal static void Tick()
        {
        }

        public sealed class PlayerHelper
        {
            readonly List<Player> _list = new List<Player> { new Player(0) };

            public Player GetPlayer(int playerId)
            {
                return _list[playerId];
            }
        }

        public sealed partial class ControllerHelper
        {
            internal readonly List<Joystick> joysticks = new List<Joystick>();

            public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }
        }
    }
}
