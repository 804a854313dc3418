using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using Rewired;
using Xunit;

/// <summary>
/// The Linux layer driven through the core in this process, on the stand-in joystick of
/// stubs/linux-input (the test command puts its build first on LD_LIBRARY_PATH): 4 axes, 12
/// buttons and a hat, fed from the file named by JOYSTICK_STUB_FILE.
/// </summary>
public sealed class LinuxLayerTests : IDisposable {
    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    static readonly string file;

    // The stand-in reads the process's own environment, which Environment.SetEnvironmentVariable
    // does not change.
    static LinuxLayerTests() {
        file = Environment.GetEnvironmentVariable("JOYSTICK_STUB_FILE");
        if (string.IsNullOrEmpty(file)) {
            file = Path.GetTempFileName();
            setenv("JOYSTICK_STUB_FILE", file, 1);
        }
    }

    public LinuxLayerTests() {
        Assert.True(OperatingSystem.IsLinux());
        ReInput.Shutdown();
        ReInput.Initialize();
    }

    public void Dispose() {
        ReInput.Shutdown();
    }

    static void Send(params string[] lines) {
        File.AppendAllLines(file, lines);
    }

    static Joystick Stick { get { return ReInput.controllers.Joysticks.SingleOrDefault(); } }

    // Hot-plug is polled every 250 ms, so some changes take a few frames.
    static bool TickUntil(Func<bool> done) {
        for (int i = 0; i < 150; i++) {
            ReInput.Tick();
            if (done()) return true;
            Thread.Sleep(20);
        }
        return false;
    }

    [Fact]
    public void TheJoystickAppearsWithItsNameAndCounts() {
        Assert.NotNull(Stick);
        Assert.Equal("Stand-in USB Joystick", Stick.name);
        Assert.Equal(4, Stick.calibrationMap.Axes.Count);
        Assert.Equal(12 + 8, Stick.buttonCount);
    }

    [Fact]
    public void AxesReachThePlayersActionsScaled() {
        Player player = ReInput.players.GetPlayer(0);
        Send("axis 0 32767", "axis 1 -32767", "axis 2 0", "axis 3 16384");
        ReInput.Tick();
        Assert.Equal(1f, player.GetAxisRaw("axis0"));
        Assert.Equal(-1f, player.GetAxisRaw("axis1"));
        Assert.Equal(0f, player.GetAxisRaw("axis2"));
        Assert.Equal(0.5f, player.GetAxisRaw("axis3"), 3);
        Send("axis 0 0", "axis 2 1");
        ReInput.Tick();
        Assert.Equal(0f, player.GetAxisRaw("axis0"));
        // One step off the centre of -32767..32767 (which is 0) is not read as the centre.
        Assert.True(player.GetAxisRaw("axis2") > 0f);
    }

    [Fact]
    public void ButtonsAndTheHatReachTheJoysticksButtons() {
        Send("button 3 1", "button 11 0", "hat 0 0");
        ReInput.Tick();
        Assert.True(Stick.GetButton(3));
        Assert.False(Stick.GetButton(11));
        // The hat's buttons follow the 12 buttons, one per direction clockwise from up; a hat
        // ignores its first second.
        Assert.True(TickUntil(() => { Send("hat 1 0"); return Stick.GetButton(12 + 2); }));
        Assert.False(Stick.GetButton(12 + 6));
        Send("button 3 0", "hat 0 0");
        ReInput.Tick();
        Assert.False(Stick.GetButton(3));
        Assert.False(Stick.GetButton(12 + 2));
    }

    // The stand-in's device node is open as /dev/null.
    static int NodesOpen() {
        return new DirectoryInfo("/proc/self/fd").GetFiles().Count(f => f.LinkTarget == "/dev/null");
    }

    [Fact]
    public void UnpluggingRemovesTheJoystickAndReplugGivesItsIdBack() {
        int id = Stick.id;
        int open = NodesOpen();
        Send("unplug");
        Assert.True(TickUntil(() => Stick == null));
        Assert.True(NodesOpen() < open);
        Send("plug");
        Assert.True(TickUntil(() => Stick != null));
        Assert.Equal(id, Stick.id);
    }

    [Fact]
    public void ADeviceOnTheIgnoreListIsLeftOut() {
        Environment.SetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES", "0x1234/0x5678");
        try {
            ReInput.Shutdown();
            ReInput.Initialize();
            Assert.Null(Stick);
        } finally {
            Environment.SetEnvironmentVariable("SDL_GAMECONTROLLER_IGNORE_DEVICES", null);
        }
    }

    [Fact]
    public void VibrationArrivesAsARumbleEffectAndAPlayEvent() {
        Stick.SetVibration(0, 0.5f);
        Stick.SetVibration(1, 1f);
        ReInput.Tick();
        string[] lines = File.ReadAllLines(file);
        Match rumble = Regex.Match(lines.Last(l => l.StartsWith("rumble ")), @"^rumble (\d+) 32767 65535$");
        Assert.True(rumble.Success);
        Assert.Equal("play " + rumble.Groups[1].Value + " 1", lines.Last(l => l.StartsWith("play ")));
    }
}
