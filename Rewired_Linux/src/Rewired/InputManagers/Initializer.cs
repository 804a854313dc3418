namespace Rewired.InputManagers {
    using Rewired;
    using System;

    [CustomObfuscation(rename = false)]
    class Initializer : PlatformInitializer {

        private static PlatformInitializer _instance;

        public static PlatformInitializer GetPlatformInitializer() {
            if (_instance == null) _instance = new Initializer();
            return _instance;
        }

        public override object Initialize(Data.IConfigVars_Internal configVars) {

            // LINUX: joysticks only; the unified mouse and keyboard and custom drivers are not
            // provided by this layer.
            if (Utils.UnityTools.platform == Platforms.Platform.Linux) {
                return new JoystickInputManager(
                    (Data.ConfigVars)configVars,
                    new Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager>(ReInput.GetHardwareJoystickMap_InputManager),
                    new Func<int>(ReInput.GetNewJoystickId),
                    true, false, false, false
                );
            }

            // OTHER
            return null;
        }

        /// <summary>
        /// No element identifier tool ships for Linux.
        /// </summary>
        public override Interfaces.IElementIdentifierTool CreateTool(string inputSourceString) {
            return null;
        }
    }
}
