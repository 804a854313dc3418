/*
 * Sequential layout keeps the fields in their declared order so the struct can be passed to
 * unmanaged code expecting that layout. It describes a command with an input buffer and an output
 * buffer, each given as a pointer and byte count.
 */
using System;

#pragma warning disable 1591

[System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
struct FFEFFESCAPE {
    public uint DwSize;
    public uint DwCommand;
    public System.IntPtr LpvInBuffer;
    public uint CbInBuffer;
    public System.IntPtr LpvOutBuffer;
    public uint CbOutBuffer;

    /// <summary>
    /// Puts each field on its own line, with no newline after the last, for diagnostic output.
    /// </summary>
    public override string ToString() {
        string s = "";
        s += "dwSize = " + this.DwSize + "\n";
        s += "dwCommand = " + this.DwCommand + "\n";
        s += "lpvInBuffer = " + this.LpvInBuffer + "\n";
        s += "cbInBuffer = " + this.CbInBuffer + "\n";
        s += "lpvOutBuffer = " + this.LpvOutBuffer + "\n";
        s += "cbOutBuffer = " + this.CbOutBuffer;
        return s;
    }
}
#pragma warning restore 1591
