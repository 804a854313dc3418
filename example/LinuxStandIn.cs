// The start's part for the Linux input stand-ins (stubs/linux-input): on Linux the program runs
// again with their build first on LD_LIBRARY_PATH, and with a joystick file (JOYSTICK_STUB_FILE)
// for the `stick` command when none is set.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

static class LinuxStandIn {
    /// <summary>The exit code of the program run again with the stand-ins, or null when they are in place (or not on Linux).</summary>
    public static int? Restart(string[] args) {
        string lib = null;
        for (string dir = AppContext.BaseDirectory; lib == null && dir != null; dir = Path.GetDirectoryName(dir)) {
            string candidate = Path.Combine(dir, "stubs/linux-input/build");
            if (Directory.Exists(candidate)) lib = candidate;
        }
        string path = Environment.GetEnvironmentVariable("LD_LIBRARY_PATH") ?? "";
        if (!OperatingSystem.IsLinux() || lib == null || path.StartsWith(lib)) return null;
        var psi = new ProcessStartInfo(Environment.ProcessPath) { UseShellExecute = false };
        if (Path.GetFileNameWithoutExtension(Environment.ProcessPath) == "dotnet") psi.ArgumentList.Add(Assembly.GetEntryAssembly().Location);
        foreach (string a in args) psi.ArgumentList.Add(a);
        psi.Environment["LD_LIBRARY_PATH"] = lib + ":" + path;
        if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("JOYSTICK_STUB_FILE"))) psi.Environment["JOYSTICK_STUB_FILE"] = Path.GetTempFileName();
        using Process p = Process.Start(psi);
        p.WaitForExit();
        return p.ExitCode;
    }
}
