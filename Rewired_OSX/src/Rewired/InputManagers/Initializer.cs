/*
 * Supplies the OS X joystick input manager through one lazily created, shared initializer.
 * Initialize builds a JoystickInputManager only when the running platform is OSX, handing it
 * ReInput delegates for hardware map lookup and new joystick ids; other platforms get null.
 */
namespace Rewired.InputManagers {
	using Rewired;
	using Rewired.Config;
	using Rewired.Interfaces;
	using System;
	using Rewired.InputManagers;
	using Rewired.Utils;
    using Rewired.Utils.Classes.Utility;

    [CustomObfuscation(rename = false)]
    [CustomClassObfuscation(renamePrivateMembers = true, renamePubIntMembers = false)]
    class Initializer : PlatformInitializer {

        private static PlatformInitializer _instance;

        public static PlatformInitializer GetPlatformInitializer() {
            if (_instance == null) _instance = new Initializer();
            return _instance;
        }

        public override object Initialize(Data.IConfigVars_Internal configVars) {

            // MAC OS X
            if (Utils.UnityTools.platform == Platforms.Platform.OSX) {
                // The cast throws if configVars is not a Data.ConfigVars.
                return new JoystickInputManager(
                    (Data.ConfigVars)configVars,
                    new Func<BridgedControllerHWInfo, HardwareJoystickMap_InputManager>(ReInput.GetHardwareJoystickMap_InputManager),
                    new Func<int>(ReInput.GetNewJoystickId)
                );
            }

            // OTHER
            return null;
        }

        public override Interfaces.IElementIdentifierTool CreateTool(string inputSourceString) {
            // inputSourceString is ignored; each call returns a fresh identifier.
            return new OsxJoystickElementIdentifier();
        }
    }
}
