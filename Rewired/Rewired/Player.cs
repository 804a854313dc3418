using System;
using System.Collections.Generic;

namespace Rewired
{
    /// <summary>A player. The input configuration: actions "axis0".."axis28", action "axisN" bound to joystick axis N.</summary>
    public sealed class Player
    {
        const string axisActionPrefix = "axis";
        const int axisActionCount = 29;

        internal readonly List<Joystick> joysticks = new List<Joystick>();

        public int id { get; private set; }

        internal Player(int id)
        {
            this.id = id;
        }

        /// <summary>The bound axis's raw value, the largest magnitude over the player's joysticks; 0 for an unknown action.</summary>
        public float GetAxisRaw(string actionName)
        {
            int axis;
            if (actionName == null || !actionName.StartsWith(axisActionPrefix, StringComparison.Ordinal)
                || !int.TryParse(actionName.Substring(axisActionPrefix.Length), out axis)
                || axis < 0 || axis >= axisActionCount) return 0f;
            float value = 0f;
            foreach (Joystick j in joysticks)
            {
                float v = j.GetAxisRaw(axis);
                if (Math.Abs(v) > Math.Abs(value)) value = v;
            }
            return value;
        }
    }
}
