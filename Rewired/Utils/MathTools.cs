/*
 * These are small float and int helpers. Approximately uses a tolerance that scales with the
 * larger magnitude, and ValueInNewRange rescales linearly without clamping.
 */
using System;

namespace Rewired.Utils
{
    public static class MathTools
    {
        public static float Abs(float value) { return Math.Abs(value); }
        public static int Abs(int value) { return Math.Abs(value); }
        public static int Min(int a, int b) { return Math.Min(a, b); }
        /// <summary>
        /// Zero and NaN both give 1, because only a value below zero gives -1.
        /// </summary>
        public static float Sign(float value) { return value < 0f ? -1f : 1f; }
        public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
        public static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }
        public static float Clamp01(float value) { return Clamp(value, 0f, 1f); }

        public static bool Approximately(float a, float b)
        {
            // Example: 1000 and 1000.0005 differ by 0.0005, which is under 1e-6 × 1000 = 0.001, so
            // the result is true. The float.Epsilon × 8 floor keeps values near zero comparable.
            return Math.Abs(b - a) < Math.Max(1E-06f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8f);
        }

        /// <summary>Maps value from [oldMin, oldMax] to [newMin, newMax].</summary>
        public static float ValueInNewRange(float value, float oldMin, float oldMax, float newMin, float newMax)
        {
            if (oldMax == oldMin) return newMin;
            // Example: 5 in [0, 10] mapped to [0, 100] gives 50. An input of 15 gives 150, because
            // values outside the old range are not clamped.
            return newMin + (value - oldMin) * (newMax - newMin) / (oldMax - oldMin);
        }
    }
}
