// The host's part when the stand-in platform is macOS (UNITY_PLATFORM=OSXPlayer on a machine that
// is not a Mac): the macOS layer's framework paths load the stand-in of stubs/macos-input, the OS
// reports a macOS version, and each frame runs the main run loop once, as the engine's player loop
// does on a Mac. Also the joining of the layer's element identifier tool (script name "identifier").
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Loader;
using Rewired;
using Rewired.Interfaces;
using UnityEngine;

static class MacStandIn {
    const string Frameworks = "/System/Library/Frameworks/";

    [DllImport(Frameworks + "CoreFoundation.framework/CoreFoundation")]
    static extern int CFRunLoopRunInMode(IntPtr mode, double seconds, bool returnAfterSourceHandled);

    static bool Active { get { return Application.platform == RuntimePlatform.OSXPlayer && !OperatingSystem.IsMacOS(); } }

    public static void Setup() {
        if (!Active) return;
        string lib = Environment.GetEnvironmentVariable("MACOS_INPUT_LIB");
        for (string dir = AppContext.BaseDirectory; lib == null && dir != null; dir = Path.GetDirectoryName(dir)) {
            string candidate = Path.Combine(dir, "stubs/macos-input/build/libmacos-input.so");
            if (File.Exists(candidate)) lib = candidate;
        }
        AssemblyLoadContext.Default.ResolvingUnmanagedDll += (assembly, name) => name.StartsWith(Frameworks) ? NativeLibrary.Load(lib) : IntPtr.Zero;
        // The layer takes power assertions from macOS 10.7 on.
        typeof(Environment).GetField("s_osVersion", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new OperatingSystem(PlatformID.MacOSX, new Version(14, 0)));
    }

    public static void RunLoop() {
        if (Active) CFRunLoopRunInMode(IntPtr.Zero, 0, true);
    }
}

/// <summary>Runs the element identifier tool that the macOS layer offers; `show` prints its page.</summary>
public class ElementIdentifier : MonoBehaviour {
    public readonly Rewired.Internal.GUIText page = new Rewired.Internal.GUIText();
    IElementIdentifierTool tool;

    void Awake() {
        tool = ((PlatformInitializer)Rewired.Utils.Platforms.OSX.Main.GetPlatformInitializer()).CreateTool("");
        tool.Initialize(page);
    }

    void Start() { tool.Start(); }

    void Update() { tool.Update(); }

    void OnDestroy() { tool.OnDestroy(); }
}
