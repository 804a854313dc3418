/*
 * Hands out the OS X initializer as a plain object, hidden from editor browsing, by forwarding to
 * Initializer's shared instance.
 */
namespace Rewired.Utils.Platforms.OSX {
    using System.ComponentModel;
    using Rewired;
    using Rewired.Utils;
    using Rewired.Platforms;

    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public static class Main {

        public static object GetPlatformInitializer() {
            return InputManagers.Initializer.GetPlatformInitializer();
        }
    }
}
