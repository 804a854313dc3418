/*
 * Writes messages to standard error with a different prefix for each level; the thread-safety flag
 * is accepted and has no effect on the output.
 */
using System;

namespace Rewired
{
    /// <summary>The library's log: messages go to standard error.</summary>
    public static class Logger
    {
        public static void Log(object message, bool requiredThreadSafety = false)
        {
            Console.Error.WriteLine("Rewired: " + message);
        }

        public static void LogWarning(object message, bool requiredThreadSafety = false)
        {
            Console.Error.WriteLine("Rewired Warning: " + message);
        }

        public static void LogError(object message, bool requiredThreadSafety = false)
        {
            Console.Error.WriteLine("Rewired Error: " + message);
        }
    }
}
