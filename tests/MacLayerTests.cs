using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using System.Threading;
using Rewired;
using Rewired.Interfaces;
using Xunit;

/// <summary>
/// The macOS layer driven through the core in this process, on the stand-in of stubs/macos-input
/// (one HID gamepad: X, Y, Z, Rz, a hat and 12 buttons, with the 360-controller driver's rumble),
/// fed from the file named by JOYSTICK_STUB_FILE, where the stand-in also records what it is sent.
/// </summary>
public sealed class MacLayerTests : IDisposable {
    const string Frameworks = "/System/Library/Frameworks/";

    [DllImport("libc")]
    static extern int setenv(string name, string value, int overwrite);

    [DllImport("libc")]
    static extern IntPtr getenv(string name);

    [DllImport("libc")]
    static extern int unsetenv(string name);

    // The engine's player loop runs the main run loop once a frame on a Mac.
    [DllImport(Frameworks + "CoreFoundation.framework/CoreFoundation")]
    static extern int CFRunLoopRunInMode(IntPtr mode, double seconds, bool returnAfterSourceHandled);

    static readonly string file = Path.GetTempFileName();
    readonly string hostFile;

    // The framework paths of the DllImports load the stand-in.
    static MacLayerTests() {
        string lib = Environment.GetEnvironmentVariable("MACOS_INPUT_LIB");
        for (string dir = AppContext.BaseDirectory; lib == null && dir != null; dir = Path.GetDirectoryName(dir)) {
            string candidate = Path.Combine(dir, "stubs/macos-input/build/libmacos-input.so");
            if (File.Exists(candidate)) lib = candidate;
        }
        AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) => name.StartsWith(Frameworks) ? NativeLibrary.Load(lib) : IntPtr.Zero;
    }

    // The stand-in reads the process's own environment, which Environment.SetEnvironmentVariable
    // does not change; the Linux stand-in's file is given back afterwards.
    public MacLayerTests() {
        hostFile = Marshal.PtrToStringAnsi(getenv("JOYSTICK_STUB_FILE"));
        setenv("JOYSTICK_STUB_FILE", file, 1);
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", "OSXPlayer");
        ReInput.Shutdown();
        // The layer takes power assertions from macOS 10.7 on; the stand-in OS is macOS 14 while
        // the layer starts.
        FieldInfo osVersion = typeof(Environment).GetField("s_osVersion", BindingFlags.NonPublic | BindingFlags.Static);
        object hostVersion = osVersion.GetValue(null);
        osVersion.SetValue(null, new OperatingSystem(PlatformID.MacOSX, new Version(14, 0)));
        ReInput.Initialize();
        osVersion.SetValue(null, hostVersion);
        Frames(2);
    }

    public void Dispose() {
        ReInput.Shutdown();
        Environment.SetEnvironmentVariable("UNITY_PLATFORM", null);
        if (hostFile == null) unsetenv("JOYSTICK_STUB_FILE"); else setenv("JOYSTICK_STUB_FILE", hostFile, 1);
    }

    static void Send(params string[] lines) {
        File.AppendAllLines(file, lines);
    }

    static string[] Sent() {
        return File.ReadAllLines(file);
    }

    static void Frames(int count) {
        for (int i = 0; i < count; i++) {
            CFRunLoopRunInMode(IntPtr.Zero, 0, true);
            ReInput.Tick();
        }
    }

    // For what runs on the layer's own clocks and threads (the motor queue, the keep-alive).
    static bool FramesUntil(Func<bool> done) {
        for (int i = 0; i < 150; i++) {
            Frames(1);
            if (done()) return true;
            Thread.Sleep(20);
        }
        return false;
    }

    static Joystick Pad { get { return ReInput.controllers.Joysticks.SingleOrDefault(); } }

    // The pad's gamepad collection follows a vendor collection (its logical index counts only the
    // joystick collections), and queued values find their element by the element's cookie.
    [Fact]
    public void TheGamepadAppearsAndItsSticksMoveThePlayersAxes() {
        Assert.NotNull(Pad);
        Assert.Equal("Stand-in Gamepad", Pad.name);
        Assert.Equal(4, Pad.calibrationMap.Axes.Count);
        Player player = ReInput.players.GetPlayer(0);
        Send("axis 0 32767", "axis 1 -32767", "axis 2 16384", "axis 3 0");
        Frames(1);
        Assert.Equal(1f, player.GetAxisRaw("axis0"));
        Assert.Equal(-1f, player.GetAxisRaw("axis1"));
        Assert.Equal(0.5f, player.GetAxisRaw("axis2"), 3);
        Assert.Equal(0f, player.GetAxisRaw("axis3"));
        Send("axis 0 0");
        Frames(1);
        Assert.Equal(0f, player.GetAxisRaw("axis0"));
    }

    [Fact]
    public void ButtonsAndTheHatReachTheJoysticksButtons() {
        Assert.Equal(12 + 8, Pad.buttonCount);
        Send("button 0 1", "button 11 1", "hat 1 0");
        Frames(1);
        Assert.True(Pad.GetButton(0));
        Assert.True(Pad.GetButton(11));
        Assert.False(Pad.GetButton(5));
        // The hat's buttons follow the 12, clockwise from up: 12 up, 14 right.
        Assert.True(Pad.GetButton(14));
        Assert.False(Pad.GetButton(12));
        Send("button 0 0", "button 11 0", "hat 0 -1");
        Frames(1);
        Assert.False(Pad.GetButton(0));
        Assert.False(Pad.GetButton(11));
        Assert.False(Pad.GetButton(14));
        Assert.True(Pad.GetButton(12));
    }

    [Fact]
    public void UnplugAndReplugKeepTheId() {
        int id = Pad.id;
        Send("unplug");
        Frames(2);
        Assert.Empty(ReInput.controllers.Joysticks);
        Send("plug");
        Frames(2);
        Assert.Equal(id, Pad.id);
        Send("axis 1 32767");
        Frames(1);
        Assert.Equal(1f, ReInput.players.GetPlayer(0).GetAxisRaw("axis1"));
    }

    // A device without a stored record no longer stops the stored ids of the devices after it.
    [Fact]
    public void AKnownPadKeepsItsIdWhenAnUnknownPadSortsBeforeIt() {
        int id = Pad.id;
        Send("unplug");
        Frames(2);
        Send("plug 1", "plug", "axis 0 32767");
        Frames(3);
        Joystick[] pads = ReInput.controllers.Joysticks.ToArray();
        Assert.Equal(2, pads.Length);
        Assert.Equal(id, pads.Single(j => j.GetAxisRaw(0) == 1f).id);
        Assert.NotEqual(id, pads.Single(j => j.GetAxisRaw(0) == 0f).id);
    }

    [Fact]
    public void APadWithoutSticksTakesItsButtons() {
        Send("unplug", "plug 2");
        Frames(2);
        Assert.Equal("Stand-in Button Box", Pad.name);
        Assert.Empty(Pad.calibrationMap.Axes);
        Send("button 5 1");
        Frames(1);
        Assert.True(Pad.GetButton(5));
    }

    [Fact]
    public void VibrationReachesTheDriverAsMotorCommandsResentWhileOnAndZeroedOnStop() {
        int before = Sent().Length;
        Func<string, int> count = line => Sent().Skip(before).Count(l => l == line);
        Pad.SetVibration(0, 1f);
        Assert.True(FramesUntil(() => count("ff 1 255 0") == 1));
        // While a motor is on, the level is sent again every 1.5 s.
        Assert.True(FramesUntil(() => count("ff 1 255 0") == 2));
        Pad.StopVibration();
        Assert.True(FramesUntil(() => count("ff 1 0 0") == 1));
        Thread.Sleep(1600);
        Frames(1);
        Assert.Equal(2, count("ff 1 255 0"));
    }

    [Fact]
    public void InputKeepsTheDisplayAwakeUntil30SecondsAfterTheLastInput() {
        Send("axis 0 32767");
        Frames(2);
        string create = Sent().Last(l => l.StartsWith("assertion"));
        Assert.Matches("^assertion create [0-9]+ PreventUserIdleDisplaySleep$", create);
        string id = create.Split(' ')[2];
        Frames(5);
        Assert.DoesNotContain("assertion release " + id, Sent());
        // The layer's clock is real time: move its last input 30 s into the past.
        object manager = typeof(ReInput).GetField("_manager", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        object sleep = manager.GetType().GetField("_sleepHelper", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        FieldInfo lastInput = sleep.GetType().GetField("lastInputTime", BindingFlags.NonPublic | BindingFlags.Instance);
        lastInput.SetValue(sleep, (double)lastInput.GetValue(sleep) - 30);
        Frames(1);
        Assert.Equal("assertion release " + id, Sent().Last(l => l.StartsWith("assertion")));
        Send("axis 0 0");
        Frames(2);
        Assert.StartsWith("assertion create ", Sent().Last(l => l.StartsWith("assertion")));
    }

    [Fact]
    public void TheElementIdentifierShowsTheGamepad() {
        IElementIdentifierTool tool = ((PlatformInitializer)Rewired.Utils.Platforms.OSX.Main.GetPlatformInitializer()).CreateTool("");
        var page = new Rewired.Internal.GUIText();
        tool.Initialize(page);
        tool.Start();
        CFRunLoopRunInMode(IntPtr.Zero, 0, true);
        tool.Update();
        Send("axis 1 32767", "button 3 1", "button 7 1");
        CFRunLoopRunInMode(IntPtr.Zero, 0, true);
        tool.Update();
        tool.OnDestroy();
        string[] lines = page.text.Split('\n');
        foreach (string line in new[] { "Product Name = Stand-in Gamepad", "Vendor Id = 1118", "Product Id = 654", "Stick Count = 1",
                "Axis Count = 4", "Button Count = 12", "Hat Count = 1", "Stick 0 Axis X: = 0", "Stick 0 Axis Y: = 65536",
                "Stick 0 Axis Other 1 = 0", "Stick 0 Hat 0 = -1", "Buttons  = 3, 7" })
            Assert.Contains(line, lines);
    }

    [Fact]
    public void TheStartRunsTheIdentifierOnTheStandIn() {
        using var h = new Host();
        h.Env["UNITY_PLATFORM"] = "OSXPlayer";
        var o = h.Run("identifier", "frames 2", "stick axis 0 -32767", "stick hat 1 1", "frames 1", "show");
        string page = Host.Value(o, "identifier", "page");
        Assert.Contains("\\nProduct Name = Stand-in Gamepad\\n", page);
        Assert.Contains("\\nStick 0 Axis X: = -65536\\n", page);
        Assert.Contains("\\nStick 0 Hat 0 = 13500\\n", page);
        // A device without sticks (the button box) takes its buttons; + moves to it.
        o = h.Run("identifier", "frames 2", "stick plug 2", "frames 2", "stick button 1 1", "frames 2", "key Equals", "frames 1", "show");
        page = Host.Value(o, "identifier", "page");
        Assert.Contains("\\nProduct Name = Stand-in Button Box\\n", page);
        Assert.Contains("\\nButtons  = 1\\n", page);
    }
}
