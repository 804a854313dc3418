using System;
using System.Runtime.InteropServices;

internal static class pWoBlnpzDggEkJhWFtonQNltitq {
    /// <summary>Six 32-bit values in the order of struct input_absinfo.</summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct INlMVPfzUoYsqsyJwjkZIarEVxM {
        public int IOqfetyZgTWaFWCvKNqxKmJAPtT;
        public int gByNZuTtkAoMuBGEzCIFjKbPvSR;
        public int eLtojAxkFvDeeGmwMTTcigcukgr;
        public int eKTcnymTYygneGPIXAcEoZbNsCbQ;
        public int OTTikpsvJyTIPALpQzVmjUcNpQj;
        public int hoYNvUEtzsaqOBMpgxsbrVYvotb;
    }

    internal static class eUoXfsbpHaLkxzuxsVteOCrRcDE {
        /// <summary>The size of the report ReportBuffer holds: struct ff_effect, 48 bytes on 64-bit.</summary>
        public static readonly int MxsKsjNbCvzmZAiQUhmrdCBaEylC = IntPtr.Size == 8 ? 48 : 44;
    }
}
