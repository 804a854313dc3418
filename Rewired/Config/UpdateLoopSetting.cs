using System;

namespace Rewired.Config
{
    /// <summary>The update loops in which input is read.</summary>
    [Flags]
    public enum UpdateLoopSetting
    {
        None = 0,
        Update = 1,
        FixedUpdate = 2,
        OnGUI = 4
    }
}
