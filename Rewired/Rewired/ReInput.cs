/*
 * Holds the library's global state. It loads a platform layer by reflection, keeps the joysticks
 * the layer reports both in a global list and on player 0, and advances a frame counter and clock
 * on each tick. Only Initialize creates the manager; without one, Tick still counts frames and
 * updates time but reads no devices. Connect and disconnect events from the layer add and remove
 * Joystick objects. GetHardwareJoystickMap_InputManager builds the one-to-one map used for every
 * device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Rewired.Data;
using Rewired.Data.Mapping;
using Rewired.Platforms;
using Rewired.Utils;

namespace Rewired
{
    /// <summary>
    /// The library's entry point: players, controllers and the platform layer. InputManager
    /// initialises it once and ticks it every frame.
    /// </summary>
    public static partial class ReInput
    {
        static readonly PlayerHelper _players = new PlayerHelper();
        static readonly ControllerHelper _controllers = new ControllerHelper();
        static readonly TimeHelper _time = new TimeHelper();
        static readonly Utils.Classes.Utility.Stopwatch _clock = new Utils.Classes.Utility.Stopwatch();
        static ConfigVars _configVars = new ConfigVars();
        static PlatformInputManager _manager;
        /// <summary>
        /// Starts at -1 so that the first id GetNewJoystickId hands out is 0.
        /// </summary>
        static int _lastJoystickId = -1;

        public static PlayerHelper players { get { return _players; } }
        public static ControllerHelper controllers { get { return _controllers; } }
        public static TimeHelper time { get { return _time; } }
        public static ConfigVars configVars { get { return _configVars; } }
        public static bool isReady { get; private set; }
        public static Platform currentPlatform { get; private set; }
        public static UpdateLoopType currentUpdateLoop { get; private set; }
        public static uint absFrame { get; private set; }
        public static double realTime { get { return _clock.elapsedSeconds; } }
        public static double unscaledTime { get { return _time.unscaledTime; } }
        public static bool applicationRunInBackground { get { return true; } }
        public static event Action<bool> ApplicationFocusChangedEvent;

        public static bool IsInputAllowed(ControllerType controllerType)
        {
            return true;
        }

        /// <summary>
        /// Loads the platform layer assembly for the current platform ("Rewired_Linux" or
        /// "Rewired_OSX") and starts its input manager. Without a layer there are no joysticks.
        /// </summary>
        internal static void Initialize()
        {
            // The flag is set before any loading, so an unsupported platform or a missing layer
            // still counts as initialised, and later calls do nothing until Shutdown.
            if (isReady) return;
            isReady = true;
            currentPlatform = UnityTools.platform;
            // Any other platform gets null and returns with no manager.
            string name = currentPlatform == Platform.Linux ? "Linux" : currentPlatform == Platform.OSX ? "OSX" : null;
            if (name == null) return;
            Assembly layer;
            try
            {
                // Only FileNotFoundException is caught; a missing layer leaves the library running
                // without joysticks, and other load errors propagate to the caller.
                layer = Assembly.Load("Rewired_" + name);
            }
            catch (FileNotFoundException)
            {
                return;
            }
            // Passing true makes GetType throw if the Main type is absent; the static
            // GetPlatformInitializer is invoked with no instance and no arguments.
            object initializer = layer.GetType("Rewired.Utils.Platforms." + name + ".Main", true)
                .GetMethod("GetPlatformInitializer").Invoke(null, null);
            // Initialize returns object, and as yields null for anything that is not a
            // PlatformInputManager, which leaves _manager null and Tick idle.
            _manager = ((PlatformInitializer)initializer).Initialize(_configVars) as PlatformInputManager;
            if (_manager == null) return;
            // Subscribing before Initialize captures devices the layer reports while it
            // initialises.
            _manager._DeviceConnectedEvent += OnDeviceConnected;
            _manager._DeviceDisconnectedEvent += OnDeviceDisconnected;
            _manager.Initialize();
        }

        /// <summary>One frame: the layer reads its devices, then each joystick's values are filled.</summary>
        internal static void Tick()
        {
            // absFrame is a uint and wraps to 0 after its maximum.
            absFrame++;
            // Takes one snapshot of the clock per frame, so every read of unscaledTime within a
            // frame agrees.
            _time.unscaledTime = realTime;
            currentUpdateLoop = UpdateLoopType.Update;
            if (_manager == null) return;
            _manager.Update(currentUpdateLoop);
            // Fetched every frame and shared by all joysticks in the loop below.
            Action<int, ControllerDataUpdater> update = _manager.GetInputDataUpdateDelegate();
            foreach (Joystick j in _controllers.joysticks) j.UpdateData(update);
        }

        /// <summary>Stops the platform layer and forgets its joysticks; the next Initialize starts again (for tests).</summary>
        internal static void Shutdown()
        {
            if (_manager != null) _manager.OnDestroy();
            _manager = null;
            _controllers.joysticks.Clear();
            // Player 0's list is cleared too, because OnDeviceConnected adds every joystick to
            // both lists.
            _players.GetPlayer(0).joysticks.Clear();
            isReady = false;
        }

        static void OnDeviceConnected(BridgedController controller)
        {
            // The Joystick takes its id from the source's rewiredId, which is the id that
            // disconnect events later match.
            var joystick = new Joystick(controller);
            _controllers.joysticks.Add(joystick);
            _players.GetPlayer(0).joysticks.Add(joystick);
        }

        static void OnDeviceDisconnected(ControllerDisconnectedEventArgs args)
        {
            // Removes every joystick with that id from both lists; an unknown id removes nothing.
            _controllers.joysticks.RemoveAll(j => j.id == args.joystickId);
            _players.GetPlayer(0).joysticks.RemoveAll(j => j.id == args.joystickId);
        }

        public static int GetNewJoystickId()
        {
            // Pre-increment gives ids 0, 1, 2 and so on; Shutdown does not reset the counter, so
            // ids are not reissued in one run.
            return ++_lastJoystickId;
        }

        /// <summary>
        /// No controller definitions ship, so every device gets the unknown-controller map: its
        /// axes and buttons one to one with the hardware's. On macOS the axes are read from the
        /// first stick: X, Y, then its other axes. On both, each hat adds 8 buttons after the
        /// hardware's, one per direction clockwise from up (as the layer counts them).
        /// </summary>
        public static HardwareJoystickMap_InputManager GetHardwareJoystickMap_InputManager(BridgedControllerHWInfo info)
        {
            // Example on macOS with 6 axes, 10 buttons and 1 hat: axes 0 and 1 read X and Y, and
            // axes 2 to 5 read other axes 0 to 3. Buttons 0 to 9 are the hardware buttons, and 10
            // to 17 are hat 0, Up through UpLeft. The map reports 6 axes and 18 buttons.
            int axisCount = info.hardwareAxisCount;
            int buttonCount = info.hardwareButtonCount;
            HardwareJoystickMap.Platform map;
            if (UnityTools.platform == Platform.OSX)
            {
                var osx = new HardwareJoystickMap.Platform_OSX_Base();
                osx.Axes_orig = new HardwareJoystickMap.Platform_OSX_Base.Axis[axisCount];
                for (int i = 0; i < axisCount; i++)
                {
                    osx.Axes_orig[i] = new HardwareJoystickMap.Platform_OSX_Base.Axis
                    {
                        sourceType = HardwareElementSourceTypeWithHat.Axis,
                        sourceAxis = i == 0 ? OSXAxis.X : i == 1 ? OSXAxis.Y : OSXAxis.Other,
                        sourceOtherAxis = i - 2
                    };
                }
                // The length is the hardware buttons plus eight per hat; the two loops below fill
                // the two parts in order.
                osx.Buttons_orig = new HardwareJoystickMap.Platform_OSX_Base.Button[buttonCount + info.hardwareHatCount * 8];
                for (int i = 0; i < buttonCount; i++)
                {
                    osx.Buttons_orig[i] = new HardwareJoystickMap.Platform_OSX_Base.Button { sourceType = HardwareElementSourceTypeWithHat.Button, sourceButton = i };
                }
                for (int i = buttonCount; i < osx.Buttons_orig.Length; i++)
                {
                    // Integer division by 8 picks the hat, and the remainder picks the direction.
                    osx.Buttons_orig[i] = new HardwareJoystickMap.Platform_OSX_Base.Button { sourceType = HardwareElementSourceTypeWithHat.Hat, sourceHat = (i - buttonCount) / 8, sourceHatDirection = (HatDirection)((i - buttonCount) % 8) };
                }
                // Updated to include the hat buttons, so the result's buttonCount matches the
                // array length.
                buttonCount = osx.Buttons_orig.Length;
                map = osx;
            }
            else
            {
                // Every platform other than macOS, Linux included, gets this layout, where axis i
                // reads hardware axis i.
                var linux = new HardwareJoystickMap.Platform_Linux_Base();
                linux.Axes_orig = new HardwareJoystickMap.Platform_Linux_Base.Axis[axisCount];
                for (int i = 0; i < axisCount; i++)
                {
                    linux.Axes_orig[i] = new HardwareJoystickMap.Platform_Linux_Base.Axis { sourceType = HardwareElementSourceTypeWithHat.Axis, sourceAxis = i };
                }
                linux.Buttons_orig = new HardwareJoystickMap.Platform_Linux_Base.Button[buttonCount + info.hardwareHatCount * 8];
                for (int i = 0; i < buttonCount; i++)
                {
                    linux.Buttons_orig[i] = new HardwareJoystickMap.Platform_Linux_Base.Button { sourceType = HardwareElementSourceTypeWithHat.Button, sourceButton = i };
                }
                for (int i = buttonCount; i < linux.Buttons_orig.Length; i++)
                {
                    linux.Buttons_orig[i] = new HardwareJoystickMap.Platform_Linux_Base.Button { sourceType = HardwareElementSourceTypeWithHat.Hat, sourceHat = (i - buttonCount) / 8, sourceHatDirection = (HatDirection)((i - buttonCount) % 8) };
                }
                buttonCount = linux.Buttons_orig.Length;
                map = linux;
            }
            return new HardwareJoystickMap_InputManager
            {
                hardwareMapIdentifier = new HardwareJoystickMapIdentifier(),
                controllerName = "Unknown Controller",
                map = map,
                axisCount = axisCount,
                buttonCount = buttonCount,
                isUnknownController = true
            };
        }

        public sealed class PlayerHelper
        {
            /// <summary>
            /// Only player 0 exists; any other id makes the list indexer throw.
            /// </summary>
            readonly List<Player> _list = new List<Player> { new Player(0) };

            public Player GetPlayer(int playerId)
            {
                return _list[playerId];
            }
        }

        public sealed class ControllerHelper
        {
            /// <summary>
            /// Mutable internal list; outside code sees it only through Joysticks.
            /// </summary>
            internal readonly List<Joystick> joysticks = new List<Joystick>();
            readonly Keyboard _keyboard = new Keyboard();

            /// <summary>
            /// AsReadOnly wraps the live list, so the view reflects later additions and removals.
            /// </summary>
            public IList<Joystick> Joysticks { get { return joysticks.AsReadOnly(); } }
            public Keyboard Keyboard { get { return _keyboard; } }
        }

        public sealed class TimeHelper
        {
            /// <summary>The real time at the start of the current frame.</summary>
            public double unscaledTime { get; internal set; }
        }
    }
}
