using System;
using System.Runtime.InteropServices;

internal static class EvdevStructs {
    /// <summary>Six 32-bit values in the order of struct input_absinfo.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct InputAbsInfo {
        public int Value;
        public int Minimum;
        public int Maximum;
        public int Fuzz;
        public int Flat;
        public int Resolution;
    }

    internal static class FfEffect {
        /// <summary>The size of the report ReportBuffer holds: struct ff_effect, 48 bytes on 64-bit.</summary>
        public static readonly int Size = IntPtr.Size == 8 ? 48 : 44;
    }
}
