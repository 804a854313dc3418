/*
 * Debug-only logging helpers that tag each message with "[PDEBUG] " and pass it to Rewired.Logger
 * at info, warning or error level. The Conditional attribute makes the compiler drop every call
 * unless PDEBUG is defined.
 */
using System.Diagnostics;

internal static class DebugLog {

    [Conditional("PDEBUG")]
    public static void LogDebug(object message) {
        // Casting to object tests for a true null reference, which then becomes an empty string so
        // only the tag is logged.
        if ((object)message == null) {
            message = string.Empty;
        }
        Rewired.Logger.Log("[PDEBUG] " + message, true);
    }

    [Conditional("PDEBUG")]
    public static void LogDebugWarning(object message) {
        if ((object)message == null) {
            message = string.Empty;
        }
        Rewired.Logger.LogWarning("[PDEBUG] " + message, true);
    }

    [Conditional("PDEBUG")]
    public static void LogDebugError(object message) {
        if ((object)message == null) {
            message = string.Empty;
        }
        Rewired.Logger.LogError("[PDEBUG] " + message, true);
    }
}
