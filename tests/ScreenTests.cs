/*
 * Exercises the remaining scenes through scripted Host runs: settings (2), controller setup (1),
 * trim (3), calibration, the demo time limit, serial entry, the expired screen and a force toy.
 * Slider, click, stick and axis commands drive each scene. The tests read slider values, labels,
 * object positions and prefs back, and several read the prefs file named by PLAYERPREFS_FILE in
 * the Host's Env to see what was actually written. Stick commands take signed 16-bit raw values,
 * so 16384 is half travel; axis commands take values in -1..1, as the trim test's own comment
 * traces.
 */
using System.IO;
using System.Linq;
using Xunit;

public class ScreenTests {
    [Fact]
    public void SettingsSlidersLoadFromPrefsAndBackSavesThem() {
        using var h = new Host();
        h.Prefs("yawrate=2000", "expo_ny=30");
        // The first show loads the seeded yawrate and expo into their sliders, and the unseeded
        // throttle slider into 5000. Back returns to the menu and writes mass 120 next to the
        // unchanged yawrate.
        var o = h.Run("2", "show", "slider Slidermass 120", "click back", "show");
        Assert.Equal("2000", Host.Value(o, "Slideryaw", "slider"));
        Assert.Equal("30", Host.Value(o, "Sliderexpo", "slider"));
        Assert.Equal("5000", Host.Value(o, "Sliderthrottle", "slider"));
        Assert.Equal("0", Host.Scene(o));
        Assert.Contains("mass=120", File.ReadAllLines(h.Env["PLAYERPREFS_FILE"]));
        Assert.Contains("yawrate=2000", File.ReadAllLines(h.Env["PLAYERPREFS_FILE"]));
    }

    [Theory]
    [InlineData("resettodefault", "1442")]
    [InlineData("preset_snappy", "1355")]
    [InlineData("preset_snappy2", "2790")]
    [InlineData("preset_snappy3", "5220")]
    public void PresetsWriteTheirValuesAndReloadTheScene(string button, string yaw) {
        using var h = new Host();
        h.Prefs("yawrate=2000");
        // Mass is set to 200 first, so its changed value proves the button replaced every slider.
        // Each button reloads scene 2 with its own yaw, which is also stored as the yawrate pref.
        var o = h.Run("2", "slider Slidermass 200", "click " + button, "show");
        Assert.Equal("2", Host.Scene(o));
        Assert.Equal(yaw, Host.Value(o, "Slideryaw", "slider"));
        Assert.Equal(yaw, Host.Pref(o, "yawrate"));
        Assert.NotEqual("200", Host.Value(o, "Slidermass", "slider"));
    }

    [Fact]
    public void UserSlotsSaveTheSlidersAndLoadThemBack() {
        using var h = new Host();
        // Slot a stores yaw 3000 and slot b 4000. A preset then overwrites the sliders before slot
        // a is loaded back.
        var o = h.Run("2", "slider Slideryaw 3000", "click user_a_save", "slider Slideryaw 4000", "click user_b_save",
            "click preset_snappy3", "click user_a_load", "show");
        Assert.Equal("3000", Host.Value(o, "Slideryaw", "slider"));
        Assert.Equal("3000", Host.Pref(o, "user_a_yawrate"));
        Assert.Equal("4000", Host.Pref(o, "user_b_yawrate"));
        // A new run loads slot b and gets 4000, so slots survive the end of a run.
        o = h.Run("2", "click user_b_load", "show");
        Assert.Equal("4000", Host.Value(o, "Slideryaw", "slider"));   // the slot was kept at the end of the last run
    }

    [Fact]
    public void TogglesChangeLabelAndPrefAndSbsOptionsActOnlyWhileSbsIsOn() {
        using var h = new Host();
        // One click of each toggle changes its label and pref from the default. While side-by-side
        // view is off, gyro stays at alpha 0 and writes no pref.
        var o = h.Run("2", "click motionblur", "click autozoom", "click collision", "click groundsound", "click gyro", "show");
        Assert.Equal("Motion blur is off", Host.Value(o, "button_motionblur/Text", "text"));
        Assert.Equal("LOS autozoom is off", Host.Value(o, "button_autozoom/Text", "text"));
        Assert.Equal("Fast collision detection", Host.Value(o, "button_collision/Text", "text"));
        Assert.Equal("FPV ground sound is on", Host.Value(o, "button_groundsound/Text", "text"));
        Assert.Equal(new[] { "0", "0", "0", "1" }, new[] { "motionblur", "autozoom", "collision", "groundsound" }.Select(k => Host.Pref(o, k)));
        Assert.Null(Host.Pref(o, "gyro"));
        Assert.Equal("0", Host.Value(o, "button_gyro", "alpha"));
        // With sbs turned on first, gyro becomes visible and switches on. One click each leaves
        // stereo at 0 and sbs_stretched at 1.
        o = h.Run("2", "click sbs", "click gyro", "click stereo", "click sbs_stretched", "show");
        Assert.Equal("Side-by-side view is on", Host.Value(o, "button_sbs/Text", "text"));
        Assert.Equal("1", Host.Value(o, "button_gyro", "alpha"));
        Assert.Equal("LOS gyro headtracking on", Host.Value(o, "button_gyro/Text", "text"));
        Assert.Equal("Stereoscopic SBS FPV off", Host.Value(o, "button_stereo/Text", "text"));
        Assert.Equal("Stretched SBS on", Host.Value(o, "button_sbs_stretched/Text", "text"));
        Assert.Equal(new[] { "1", "1", "0", "1" }, new[] { "sbs", "gyro", "stereo", "sbs_stretched" }.Select(k => Host.Pref(o, k)));
    }

    [Fact]
    public void RateLabelsShowThePreviewQuadsMeasuredSpin() {
        using var h = new Host();
        // Before the slider moves, the labels read 40 and 22 deg/s. Yaw 2710 and cyclic 3400 make
        // the preview spin twice as fast after 50 frames, giving 80 and 44.
        var o = h.Run("2", "frames 50", "show", "slider Slideryaw 2710", "slider Slidercyclic 3400", "frames 50", "show");
        Assert.Contains("Slideryaw/Slidertext: text Yaw  40 deg/s", o);
        Assert.Contains("Slidercyclic/Slidertext: text Pitch/Roll  22 deg/s", o);
        Assert.Equal("Yaw  80 deg/s", Host.Value(o, "Slideryaw/Slidertext", "text"));
        Assert.Equal("Pitch/Roll  44 deg/s", Host.Value(o, "Slidercyclic/Slidertext", "text"));
    }

    [Fact]
    public void ExpoGraphIsDrawnAndRedrawnWhenExpoOrSuperexpoMoves() {
        using var h = new Host();
        var o = h.Run("2", "show", "slider Sliderexpo 0", "frames 1", "show", "slider Slidersuperexpo 0", "frames 1", "show",
            "slider Sliderexpo 50", "slider Slidersuperexpo 50", "frames 1", "show");
        // There is one texture line per show, so four in all. The first is already drawn past
        // "texture 0 drawn", the first three all differ, and the fourth, with both sliders back at
        // 50, equals the first.
        string[] graph = o.Where(l => l.StartsWith("expograf: texture ")).ToArray();
        Assert.Equal(4, graph.Length);
        Assert.DoesNotContain("texture 0 drawn", graph[0]);
        Assert.Equal(3, graph.Take(3).Distinct().Count());
        // Each redraw starts from the blank background, so the same values give the same graph.
        Assert.Equal(graph[0], graph[3]);
    }

    [Fact]
    public void ControllerSetupStoresClickedAxesAfterTheArmingClickThenGoesToTrim() {
        using var h = new Host();
        // The click on button 5 after 20 frames only arms the setup, so that button's label stays
        // empty. The next four clicks assign yaw, throttle, roll and pitch to axes 3, 0, 1 and 2.
        var o = h.Run("1", "frames 20", "click 5", "click 3", "click 0", "click 1", "click 2", "show", "frames 60", "show");
        Assert.Equal("", Host.Value(o, "Button 5/Text", "text"));
        Assert.Equal(new[] { "yaw", "thr", "roll", "pitch" }, new[] { 3, 0, 1, 2 }.Select(i => Host.Value(o, "Button " + i + "/Text", "text")));
        // Axis prefs store the axis number plus one, so yaw on axis 3 is saved as 4. This path
        // writes scale 20 with no inversion or trim, and 60 frames later the scene is trim (3).
        Assert.Equal(new[] { "4", "1", "2", "3" }, new[] { "lefthoriz", "leftvert", "righthoriz", "rightvert" }.Select(k => Host.Pref(o, k)));
        Assert.Equal("20", Host.Pref(o, "rightvert_multiplicera"));
        Assert.Equal("0", Host.Pref(o, "rightvert_invertera"));
        Assert.Equal("0", Host.Pref(o, "lefthoriz_trim"));
        Assert.Equal("3", Host.Scene(o));
    }

    [Theory]
    [InlineData("LinuxPlayer")]
    [InlineData("OSXPlayer")]
    public void ControllerSetupStoresEachHeldStickOnOk(string platform) {
        using var h = new Host();
        // Both platform names must yield identical stored prefs.
        h.Env["UNITY_PLATFORM"] = platform;
        // Rests: yaw (axis 3) at -0.05, throttle (axis 1) at 0.1; pitch (axis 2) is pulled back, throttle down.
        // An ok with no stick moved stores nothing.
        var o = h.Run("1", "stick axis 3 -1638", "stick axis 1 3277", "click ok", "frames 20", "click ok",
            "stick axis 3 16384", "frames 1", "stick axis 3 29491", "frames 1", "click ok",
            "stick axis 1 -16384", "frames 1", "stick axis 1 -29491", "frames 1", "click ok",
            "stick axis 0 10000", "frames 1", "stick axis 0 16384", "frames 1", "click ok",
            "stick axis 2 -10000", "frames 1", "stick axis 2 -19661", "frames 1", "click ok", "show");
        // Yaw (lefthoriz) rests at -1638, about -0.05, and ends at 29491, about 0.9: a travel of
        // 0.95, so scale 95. Its trim is -0.05/0.95 negated, about 5, then flipped for yaw to -5.
        // Throttle rests at 0.1 and is pulled to -0.9: travel 1.0, scale 100, inverted. -0.1
        // flipped for inversion gives 10. Roll reaches 0.5 (scale 50), and pitch is pulled to
        // about -0.6 (scale 60, inverted); both rest at 0, so their trim is 0.
        string[] sticks = { "lefthoriz", "leftvert", "righthoriz", "rightvert" };
        Assert.Equal(new[] { "yaw", "thr", "roll", "pitch" }, new[] { 3, 1, 0, 2 }.Select(i => Host.Value(o, "Button " + i + "/Text", "text")));
        // Each pref holds the axis number plus one: lefthoriz on axis 3 is 4, and leftvert on axis
        // 1 is 2.
        Assert.Equal(new[] { "4", "2", "1", "3" }, sticks.Select(k => Host.Pref(o, k)));
        Assert.Equal(new[] { "0", "1", "0", "1" }, sticks.Select(k => Host.Pref(o, k + "_invertera")));
        // Scale is the travel from the rest in percent.
        Assert.Equal(new[] { "95", "100", "50", "60" }, sticks.Select(k => Host.Pref(o, k + "_multiplicera")));
        // Trim is the rest over the scale, negated, and flipped again for yaw and for inverted axes.
        Assert.Equal(new[] { "-5", "10", "0", "0" }, sticks.Select(k => Host.Pref(o, k + "_trim")));
    }

    [Fact]
    public void ControllerSetupCancelGoesToTrim() {
        using var h = new Host();
        // Cancel skips the remaining setup and opens the trim scene directly.
        Assert.Equal("3", Host.Scene(h.Run("1", "click cancel", "show")));
    }

    [Fact]
    public void CalibrationWithUnityInputStoresTheMostMovedAxisPerStickThenGoesToTheMenu() {
        using var h = new Host();
        // A click with no axis moved stores nothing.
        var o = h.Run("kontrollscript", "frames 25", "click",
            "axis axis4 -0.5", "frames 1", "axis axis4 -0.9", "frames 1", "click",
            "axis axis2 0.5", "frames 1", "axis axis2 1", "frames 1", "click",
            "axis axis7 0.3", "frames 1", "axis axis7 0.6", "frames 1", "click",
            "axis axis9 0.2", "frames 1", "axis axis9 -0.2", "frames 1", "click", "show", "frames 60", "show");
        // Axis 4 peaks at -0.9, giving lefthoriz scale 90, inverted. Axis 2 peaks at 1, giving
        // 100, and axis 7 at 0.6, giving 60. Axis 9 swings only 0.2, so its scale is raised to the
        // floor of 50, and it is stored inverted. Axes are saved under their own numbers here.
        // Scene 4 shows after the last click, and 60 frames later the menu.
        Assert.Contains("scene 4", o);
        Assert.Equal("0", Host.Scene(o));
        Assert.Equal(new[] { "4", "2", "7", "9" }, new[] { "lefthoriz", "leftvert", "righthoriz", "rightvert" }.Select(k => Host.Pref(o, k)));
        Assert.Equal(new[] { "1", "0", "0", "1" }, new[] { "lefthoriz", "leftvert", "righthoriz", "rightvert" }.Select(k => Host.Pref(o, k + "_invertera")));
        // Scale is the peak in percent, floored at 50.
        Assert.Equal(new[] { "90", "100", "60", "50" }, new[] { "lefthoriz", "leftvert", "righthoriz", "rightvert" }.Select(k => Host.Pref(o, k + "_multiplicera")));
    }

    [Fact]
    public void TrimShowsTheSticksWithScaleInversionAndTrimAndInverseResetAndOkWork() {
        using var h = new Host();
        h.Prefs("leftvert_multiplicera=50", "leftvert_invertera=1", "leftvert_trim=10", "lefthoriz_trim=10", "rightvert_trim=-20");
        // Throttle (axis 0) at 0.25 over scale 0.5, inverted, plus trim 0.1: -0.4; yaw (axis 3) 0.5 plus trim 0.1: 0.6.
        var o = h.Run("3", "stick axis 0 8192", "stick axis 3 16384", "frames 1", "show", "click leftvert_inverse", "frames 1", "show");
        Assert.Contains("leftcircle: at (-205.00, -50.00, 0.00) rotation (0.00, 0.00, 0.00)", o);
        Assert.StartsWith("(-205.00, 130.00, 0.00)", Host.Value(o, "leftcircle", "at"));
        // The seeded leftvert_trim of 10 is shown on the slider as -10.
        Assert.Equal("-10", Host.Value(o, "leftverticaltrim", "slider"));
        Assert.StartsWith("(340.00, -5.00, 0.00)", Host.Value(o, "rightcircle", "at"));
        Assert.Contains("qav250: at (497.00, 333.90, -358.00) rotation (342.00, 54.00, 360.00)", o);
        // Reset reloads the saved scale and trim but keeps the flipped inversion.
        o = h.Run("3", "click rightvert_inverse", "slider leftverticalscale 80", "click reset", "show",
            "slider righthorizontaltrim 7", "frames 1", "click OK", "show");
        // Reset brings leftverticalscale back from 80 to the saved 50 and rightverticaltrim to
        // -20. OK then writes the flipped rightvert inversion, the unchanged trim, and the
        // righthoriz trim of 7 set after the reset.
        Assert.Equal("-20", Host.Value(o, "rightverticaltrim", "slider"));
        Assert.Equal("50", Host.Value(o, "leftverticalscale", "slider"));
        Assert.Equal("0", Host.Scene(o));
        string[] saved = File.ReadAllLines(h.Env["PLAYERPREFS_FILE"]);
        Assert.Contains("rightvert_invertera=1", saved);
        Assert.Contains("rightvert_trim=-20", saved);
        Assert.Contains("righthoriz_trim=7", saved);
    }

    [Fact]
    public void DemoTimeLimitShowsBackAfter500FramesAndOpensTheFullVersion() {
        using var h = new Host();
        // The back click at frame 3 does nothing. The back button is still hidden at frame 499
        // with scene 4 loaded, and shows at frame 500. getthefullversion prints a url line, and
        // back then returns to the menu.
        var o = h.Run("demo_time_limit_script", "frames 3", "click back", "frames 496", "show", "frames 1", "show", "click getthefullversion", "click back", "show");
        Assert.Contains("backbutton: alpha 0", o);
        Assert.Equal("4", Host.Scene(Host.BeforeLastShow(o)));
        Assert.Equal("1", Host.Value(o, "backbutton", "alpha"));
        Assert.Contains("url http://game-store.example/full-version", o);
        Assert.Equal("0", Host.Scene(o));
    }

    [Fact]
    public void SerialEntryShowsTheSerialRefusesWrongCodesAndKeepsTheSerial() {
        using var h = new Host();
        // Typing 1 and then submitting is refused. No code pref is written, the serial pref
        // matches the Texten text, and Escape quits, so only the first show prints a scene line.
        var o = h.Run("serialscript", "type 1", "type", "show", "key Escape", "frames 1", "show");
        string serial = Host.Pref(o, "serial");
        Assert.InRange(int.Parse(serial), 30201, 1030200);
        Assert.Equal("serial: " + serial, Host.Value(o, "Texten", "text"));
        Assert.Equal("4", Host.Scene(o));
        Assert.Null(Host.Pref(o, "code"));
        Assert.Single(o, l => l.StartsWith("scene"));
        // A fresh run shows the same serial, so it is kept in the prefs once created.
        o = h.Run("serialscript", "show");
        Assert.Equal("serial: " + serial, Host.Value(o, "Texten", "text"));
    }

    [Fact]
    public void F12WipesThePrefsAndEscapeQuits() {
        using var h = new Host();
        h.Prefs("quality=2", "lefthoriz=3");
        // F12 leaves the prefs file with no lines, and Escape then quits before any show prints a
        // scene.
        var o = h.Run("betaexpiredscript", "key F12", "frames 1", "key Escape", "frames 1", "show");
        Assert.DoesNotContain(o, l => l.StartsWith("scene"));
        Assert.Empty(File.ReadAllLines(h.Env["PLAYERPREFS_FILE"]));
    }

    [Fact]
    public void ForceToyPushesItsBodyWithTheHorizontalAndVerticalAxes() {
        using var h = new Host();
        // Horizontal 1 and Vertical -1 held for 50 frames must leave the body's velocity at 0.20
        // in x and -0.20 in z, with -9.81 in y.
        var o = h.Run("force", "axis Horizontal 1", "axis Vertical -1", "frames 50", "show");
        Assert.Contains(o, l => l.StartsWith("force: ") && l.Contains("velocity (0.20, -9.81, -0.20)"));
    }
}
