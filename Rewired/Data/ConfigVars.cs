using Rewired.Config;

namespace Rewired.Data
{
    /// <summary>The configuration that the core hands to a platform layer.</summary>
    public interface IConfigVars_Internal
    {
    }

    /// <summary>The input configuration: input is read in Update, and no enhanced device support ships.</summary>
    public sealed class ConfigVars : IConfigVars_Internal
    {
        public UpdateLoopSetting updateLoop = UpdateLoopSetting.Update;

        public bool GetPlatformVar_useEnhancedDeviceSupport()
        {
            return false;
        }
    }
}
