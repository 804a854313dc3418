/*
 * Hands out the Linux layer's one cached platform initializer, typed as object, hidden from editor
 * listings.
 */
namespace Rewired.Utils.Platforms.Linux {
    using System.ComponentModel;

    [EditorBrowsable(EditorBrowsableState.Never)]
    [Browsable(false)]
    public static class Main {

        public static object GetPlatformInitializer() {
            return InputManagers.Initializer.GetPlatformInitializer();
        }
    }
}
