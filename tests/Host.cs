using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Runs the start (example) as a process with its own prefs file, feeds it commands and returns what it printed.</summary>
public sealed class Host : IDisposable {
    public readonly string Dir = Directory.CreateTempSubdirectory("fpv-test").FullName;
    public readonly Dictionary<string, string> Env = new Dictionary<string, string>();

    public Host() {
        Env["PLAYERPREFS_FILE"] = Path.Combine(Dir, "prefs.txt");
        Env["JOYSTICK_STUB_FILE"] = Path.Combine(Dir, "joystick.txt");
        File.WriteAllText(Env["JOYSTICK_STUB_FILE"], "");
    }

    public string Prefs(params string[] lines) {
        File.WriteAllLines(Env["PLAYERPREFS_FILE"], lines);
        return Env["PLAYERPREFS_FILE"];
    }

    /// <summary>Starts the program with the arguments, sends the commands one a line, and returns its output lines.</summary>
    public string[] Run(string args, params string[] commands) {
        var psi = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "example.dll") + " " + args) {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false,
        };
        foreach (var e in Env) psi.Environment[e.Key] = e.Value;
        using Process p = Process.Start(psi);
        var err = p.StandardError.ReadToEndAsync();
        foreach (string c in commands) p.StandardInput.WriteLine(c);
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd();
        if (!p.WaitForExit(120000)) { p.Kill(); throw new TimeoutException(args); }
        LastErrors = err.Result;
        return output.Split('\n', StringSplitOptions.RemoveEmptyEntries);
    }

    public string LastErrors;

    /// <summary>The value after "name: " in the last `show` of the output (e.g. Value(o, "button_setup", "alpha")).</summary>
    public static string Value(string[] output, string name, string kind) {
        string prefix = name + ": " + kind + " ";
        string line = output.LastOrDefault(l => l.StartsWith(prefix));
        return line?.Substring(prefix.Length);
    }

    public static string Pref(string[] output, string key) {
        return output.LastOrDefault(l => l.StartsWith("pref " + key + " = "))?.Substring(key.Length + 8);
    }

    /// <summary>The lines of the last `show`.</summary>
    public static string[] LastShow(string[] output) {
        return output.Skip(Array.FindLastIndex(output, l => l.StartsWith("scene "))).ToArray();
    }

    /// <summary>The lines before the last `show`.</summary>
    public static string[] BeforeLastShow(string[] output) {
        return output.Take(Array.FindLastIndex(output, l => l.StartsWith("scene "))).ToArray();
    }

    /// <summary>All values of that kind for that object in the last `show` (e.g. its AudioSources in order).</summary>
    public static string[] Values(string[] output, string name, string kind) {
        return LastShow(output).Where(l => l.StartsWith(name + ": " + kind + " ")).Select(l => l.Substring(name.Length + kind.Length + 3)).ToArray();
    }

    public static string Scene(string[] output) { return output.Last(l => l.StartsWith("scene ")).Substring(6); }

    public void Dispose() { Directory.Delete(Dir, true); }
}
