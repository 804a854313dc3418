/*
 * Turns the engine's runtime platform value into the Rewired platform enum.
 */
using Rewired.Platforms;
using UnityEngine;

namespace Rewired.Utils
{
    public static class UnityTools
    {
        /// <summary>The platform the engine runs on.</summary>
        public static Platform platform
        {
            get
            {
                switch (Application.platform)
                {
                    case RuntimePlatform.LinuxPlayer: return Platform.Linux;
                    case RuntimePlatform.OSXPlayer: return Platform.OSX;
                    // Editors and every player other than Linux and macOS fall through to Unknown.
                    default: return Platform.Unknown;
                }
            }
        }
    }
}
