/*
 * Drives the game through Host runs of scripted commands and checks flight, racing, course
 * generation and the ground camera against the printed output lines. Each test creates a
 * disposable Host, may seed prefs with Prefs, then calls Run with a scene name and a command list,
 * and reads the result back through Value, Values, Pref, Scene, BeforeLastShow and LastShow.
 * Vector and Craft turn the craft's printed "at" text into position and rotation arrays. Signed
 * lets turns in either direction be compared with plain thresholds. Prefs seeded on a Host hold
 * for its later runs, so a test that reseeds between runs changes only what follows.
 */
using System.Globalization;
using System.Linq;
using Xunit;

public class FlightTests {
    /// <summary>
    /// Parses printed text such as "(0.00, 3.00, -10.00)" into three floats. The parentheses are
    /// trimmed, the parts are split on comma-space, and the invariant culture keeps the dot as the
    /// decimal point on any machine locale.
    /// </summary>
    static float[] Vector(string v) {
        return v.Trim('(', ')').Split(", ").Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
    }

    /// <summary>Position and Euler rotation of the craft in the last show.</summary>
    static (float[] position, float[] rotation) Craft(string[] o) {
        // The at value has the position in its first parenthesised group and the rotation in its
        // last. For "(0.00, 3.00, -10.00) rotation (0.00, 340.00, 0.00)", cutting up to the first
        // ')' gives [0, 3, -10], and cutting from the last '(' gives [0, 340, 0].
        string at = Host.Value(o, "qav250", "at");
        return (Vector(at.Substring(0, at.IndexOf(')') + 1)), Vector(at.Substring(at.LastIndexOf('('))));
    }

    /// <summary>
    /// Euler angles print in 0..360. Mapping values above 180 to angle - 360 makes 340 read as -20,
    /// so a small turn keeps its sign. Exactly 180 stays 180.
    /// </summary>
    static float Signed(float angle) { return angle > 180 ? angle - 360 : angle; }

    [Fact]
    public void KeyboardThrottleLiftsAndTheSticksTurnTheCraftWithMotorSound() {
        using var h = new Host();
        h.Prefs("keyboardinput=2", "stabilizer=1");
        // Scene 6 is shown once after 10 idle frames. Then W and three stick axes are applied
        // together, and the second show, which Craft reads, comes after 50 more frames.
        var o = h.Run("6", "frames 10", "show", "key W", "axis LeftHorizontal 1", "axis RightVertical 0.5", "axis RightHorizontal -0.5", "frames 50", "show");
        var (position, rotation) = Craft(o);
        Assert.True(position[1] > 3, "throttle lifts");
        Assert.True(Signed(rotation[1]) > 10, "yaw");
        Assert.True(Signed(rotation[0]) > 1, "pitch");
        Assert.True(Signed(rotation[2]) > 1, "roll");
        // A fresh run with no input must show the first audio field as 0.00, while the throttled
        // run must not. That ties the motor sound to the input.
        Assert.Equal("0.00", Host.Values(h.Run("6", "frames 10", "show"), "qav250", "audio")[0].Split(' ')[0]);
        Assert.NotEqual("0.00", Host.Values(o, "qav250", "audio")[0].Split(' ')[0]);
        // In 3D mode the keyboard's throttle rests at zero, and W arms and lifts the craft.
        h.Prefs("keyboardinput=2", "stabilizer=2");
        // The 150 idle frames come before W, so the show before the last one proves the craft sits
        // at exactly height 0 until the key is pressed.
        o = h.Run("6", "frames 150", "show", "key W", "frames 50", "show");
        Assert.Equal(0f, Craft(Host.BeforeLastShow(o)).position[1]);
        Assert.True(Craft(o).position[1] > 3);
    }

    [Fact]
    public void UsbThrottleStickLiftsTheCraft() {
        using var h = new Host();
        // 32767 is the top of a signed 16-bit range, so axis 0 is at full deflection. Before it,
        // the craft must be below height 0.1.
        var o = h.Run("6", "frames 30", "show", "stick axis 0 32767", "frames 50", "show");
        Assert.True(Craft(Host.BeforeLastShow(o)).position[1] < 0.1f);
        Assert.True(Craft(o).position[1] > 3);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    [InlineData(2)]
    public void TouchSticksFlyInEachStabilizerMode(int stabilizer) {
        using var h = new Host();
        h.Prefs("keyboardinput=1", "stabilizer=" + stabilizer);
        // The same two touches must lift the craft above 3 and roll it below -1 degree in each
        // stabilizer mode, 0, 1 and 2.
        var (position, rotation) = Craft(h.Run("6", "touch left 0 100", "touch right 50 0", "frames 50", "show"));
        Assert.True(position[1] > 3);
        Assert.True(Signed(rotation[2]) < -1);
    }

    [Fact]
    public void FlightButtonsCycleStabilizerRatesAndLapsAndGoBackToTheMenu() {
        using var h = new Host();
        // Two stabilizer clicks give the label "3D mode" in the first show. A third click brings
        // the pref to 0, so the setting wraps around. One rates click gives 2 and "Rates x1.5",
        // two laps clicks give 3, and menu returns to scene 0.
        var o = h.Run("6", "click stabilizer", "click stabilizer", "click rates", "click laps", "click laps", "show", "click stabilizer", "click menu", "show");
        Assert.Equal("3D mode", Host.Value(Host.BeforeLastShow(o), "button_stabilizer/Text", "text"));
        Assert.Equal("Rates x1.5", Host.Value(o, "button_rates/Text", "text"));
        Assert.Equal("Laps: 3", Host.Value(o, "button_laps/Text", "text"));
        Assert.Equal(new[] { "0", "2", "3" }, new[] { "stabilizer", "rates", "laps" }.Select(k => Host.Pref(o, k)));
        Assert.Equal("0", Host.Scene(o));
    }

    [Fact]
    public void HigherRatesTurnFaster() {
        using var h = new Host();
        h.Prefs("keyboardinput=2", "stabilizer=1", "rates=1");
        // Both runs hold the same full left-horizontal axis for 20 frames. The rates=3 yaw must be
        // more than one and a half times the rates=1 yaw; the failure message prints both values.
        float slow = Signed(Craft(h.Run("6", "axis LeftHorizontal 1", "frames 20", "show")).rotation[1]);
        h.Prefs("keyboardinput=2", "stabilizer=1", "rates=3");
        float fast = Signed(Craft(h.Run("6", "axis LeftHorizontal 1", "frames 20", "show")).rotation[1]);
        Assert.True(fast > slow * 1.5f, slow + " " + fast);
    }

    [Fact]
    public void CanvasAndCursorHideAfter400IdleStepsAndComeBackOnMouseMove() {
        using var h = new Host();
        // After 398 frames the canvas is still shown and the cursor line reads True. Two more
        // frames reach 400, after which the canvas alpha is 0 and the cursor reads False.
        var o = h.Run("6", "frames 398", "show", "frames 2", "show");
        Assert.Contains("cursor True quality 5 volume 1", o);
        Assert.Equal("0", Host.Value(o, "Canvas", "alpha"));
        Assert.Contains("cursor False quality 5 volume 1", o);
        // A single mouse move after 400 idle frames brings both Canvas and Racebutton back to
        // alpha 1 within one frame.
        o = h.Run("6", "frames 400", "mouse 10 10", "frames 1", "show");
        Assert.Equal("1", Host.Value(o, "Canvas", "alpha"));
        Assert.Equal("1", Host.Value(o, "Racebutton", "alpha"));
    }

    [Theory]
    [InlineData("0 -1 0 0 0 0", true)]      // steep: upside down on the ground
    [InlineData("0.8 0.2 0 25 0 0", true)]  // moderate angle, fast sideways
    [InlineData("0.8 0.2 0 10 0 0", false)] // moderate angle, slow
    [InlineData("0 1 0 0 -30 0", false)]    // level landing, however hard
    public void SteepOrFastCollisionsCrashAndTheSceneReloads(string collision, bool crash) {
        using var h = new Host();
        // The collision comes after 10 frames and is followed by one frame. In that show, the
        // third audio entry says whether the crash sound played. After 100 more frames it must
        // read "played 0" again, and only a crashing row leaves the craft above height 0.9. By the
        // row comments, the two rows that differ only in the fourth number (25 against 10) split
        // crash from no crash. A level contact with -30 in the fifth number does not crash.
        var o = h.Run("6", "frames 10", "collide " + collision, "frames 1", "show", "frames 100", "show");
        Assert.Equal(crash ? "1.00 played 1" : "1.00 played 0", Host.Values(Host.BeforeLastShow(o), "qav250", "audio")[2]);
        Assert.Equal("1.00 played 0", Host.Values(o, "qav250", "audio")[2]);
        Assert.Equal(crash, Craft(o).position[1] > 0.9f);
    }
}

public class RaceTests {
    /// <summary>
    /// Builds one trigger command per gate passage, numbering gates from 1 and wrapping every lap.
    /// For laps 2 with 38 gates this gives 76 commands, Gate 1 to Gate 38 twice.
    /// </summary>
    static string[] Triggers(int laps, int gates = 38) {
        return Enumerable.Range(0, laps * gates).Select(i => "trigger Gate " + (i % gates + 1)).ToArray();
    }

    [Fact]
    public void RaceCountsDownAndCountsGatesFlownForwardWithLapTimes() {
        using var h = new Host();
        h.Prefs("keyboardinput=2", "stabilizer=1", "laps=2");
        // The race is shown after 1 frame and after 90 frames. The craft then rises with W and
        // pitch -1, and is triggered through Gate 1 while pitched that way. The pitch then flips
        // and two full laps of triggers end the race.
        var o = h.Run("6", new[] { "click race", "frames 1", "show", "frames 89", "show", "key W", "axis RightVertical -1", "frames 30",
            "trigger Gate 1", "frames 1", "show", "axis RightVertical 1", "frames 60" }.Concat(Triggers(2)).Append("frames 1").Append("show").ToArray());
        // Splits the output into one block per show, each running from a "scene " line to just
        // before the next. shows[0] is the countdown, shows[1] is GO, shows[2] follows the
        // backward Gate 1 pass, and the last block is the finished race.
        var shows = Enumerable.Range(0, o.Length).Where(i => o[i].StartsWith("scene ")).Select(i => o.Skip(i).TakeWhile((l, j) => j == 0 || !l.StartsWith("scene ")).ToArray()).ToArray();
        Assert.Equal("Get ready", Host.Value(shows[0], "Timer", "text"));
        Assert.Equal("1", Host.Value(shows[0], "Lampa 1", "alpha"));
        Assert.Equal("Abort Race", Host.Value(shows[0], "Racebutton/Text", "text"));
        Assert.Equal("GO!", Host.Value(shows[1], "Timer", "text"));
        Assert.Contains(shows[1], l => l.StartsWith("Gate 1: at"));
        Assert.Contains(shows[2], l => l.StartsWith("Gate 1: at"));   // flown through backwards: not counted
        Assert.Matches(@"^Time: \d+\.\d\ds$", Host.Value(o, "Timer", "text"));
        // Lap times carry a literal backslash-r backslash-n after each lap, hence the doubled
        // escapes. With laps=2 there must be exactly two lines, each with two decimals.
        Assert.Matches(@"^Lap 1: \d+\.\d\ds\\r\\nLap 2: \d+\.\d\ds\\r\\n$", Host.Value(o, "laptimes", "text"));
        Assert.Equal("Timed Race", Host.Value(o, "Racebutton/Text", "text"));
        Assert.Equal("0", Host.Pref(o, "race"));
        // Once the race is over, the race pref is 0 again and the last show lists no gate objects.
        Assert.DoesNotContain(Host.LastShow(o), l => l.StartsWith("Gate "));
    }

    [Fact]
    public void ARaceInTheGeneratorSceneIsItsFiveGates() {
        using var h = new Host();
        h.Prefs("laps=2");
        // Scene 12 has five gates, so Triggers(2, 5) gives ten passages, Gate 1 to Gate 5 twice.
        // They follow 100 frames, more than the 90 the scene 6 race waits before GO.
        var o = h.Run("12", new[] { "click race", "frames 100" }.Concat(Triggers(2, 5)).Append("frames 1").Append("show").ToArray());
        Assert.Matches(@"^Time: \d+\.\d\ds$", Host.Value(o, "Timer", "text"));
        Assert.Matches(@"^Lap 1: \d+\.\d\ds\\r\\nLap 2: \d+\.\d\ds\\r\\n$", Host.Value(o, "laptimes", "text"));
        Assert.Equal("0", Host.Pref(o, "race"));
    }

    [Fact]
    public void MovingBeforeGoIsAFalseStart() {
        using var h = new Host();
        h.Prefs("keyboardinput=2");
        // W is pressed 30 frames into the countdown, before GO. That must print "False start",
        // light Lampa 5, reset the race pref and restore the race button label.
        var o = h.Run("6", "click race", "frames 30", "key W", "frames 40", "show", "frames 1", "show");
        Assert.Contains("Timer: text False start", o);
        Assert.Equal("1", Host.Value(o, "Lampa 5", "alpha"));
        Assert.Equal("0", Host.Pref(o, "race"));
        Assert.Equal("Timed Race", Host.Value(o, "Racebutton/Text", "text"));
    }

    [Fact]
    public void AbortEndsTheRaceAndHidesTheGates() {
        using var h = new Host();
        // A second race click 100 frames in aborts the race. The gates disappear from the next
        // show.
        var o = h.Run("6", "click race", "frames 100", "click race", "frames 1", "show");
        Assert.Equal("Timed Race", Host.Value(o, "Racebutton/Text", "text"));
        Assert.Equal("0", Host.Pref(o, "race"));
        Assert.DoesNotContain(Host.LastShow(o), l => l.StartsWith("Gate "));
    }
}

public class CourseAndCameraTests {
    /// <summary>
    /// Keeps only the gate, tree, cone, flag and craft lines of the last show, so two generated
    /// courses can be compared line by line.
    /// </summary>
    static string[] Course(string[] o) {
        return Host.LastShow(o).Where(l => l.StartsWith("Port ") || l.StartsWith("Tree ") || l.StartsWith("Cone") || l.StartsWith("Flagga") || l.StartsWith("qav250: at")).ToArray();
    }

    [Fact]
    public void TheSameSeedGivesTheSameCourseAndANewCourseAnother() {
        using var h = new Host();
        string[] first = Course(h.Run("12", "show"));
        Assert.Contains(first, l => l.StartsWith("Port 5: at"));
        Assert.Contains(first, l => l.StartsWith("Cone: at"));
        // A second run of scene 12 with unchanged prefs must reproduce the course exactly. The
        // newcourse click must store a different random_seed and give a different course.
        Assert.Equal(first, Course(h.Run("12", "show")));
        var o = h.Run("12", "click newcourse", "show");
        Assert.NotEqual("162972199", Host.Pref(o, "random_seed"));
        Assert.NotEqual(first, Course(o));
    }

    [Fact]
    public void LosCameraLooksAtTheCraftAndZoomsWithDistanceUnlessAutozoomIsOff() {
        using var h = new Host();
        h.Prefs("keyboardinput=2");
        var o = h.Run("6", "frames 1", "show", "key W", "frames 100", "show");
        // Before takeoff the field of view lies between 54 and 56. After 100 frames of climb it
        // must be more than 5 narrower. The camera stays at (0, 3, -10) and its first rotation
        // angle lands in 280..289.
        float near = float.Parse(Host.Value(Host.BeforeLastShow(o), "CameraGround", "fov"), System.Globalization.CultureInfo.InvariantCulture);
        float far = float.Parse(Host.Value(o, "CameraGround", "fov"), System.Globalization.CultureInfo.InvariantCulture);
        Assert.InRange(near, 54, 56);
        Assert.True(far < near - 5);
        Assert.Matches(@"^\(0\.00, 3\.00, -10\.00\) rotation \(28\d\.\d\d, 0\.00, 0\.00\)$", Host.Value(o, "CameraGround", "at"));
        h.Prefs("keyboardinput=2", "autozoom=0");
        // With autozoom=0 the field of view is a fixed 40 from the first frame.
        Assert.Equal("40", Host.Value(h.Run("6", "frames 1", "show"), "CameraGround", "fov"));
    }

    [Fact]
    public void GyroHeadTrackingTurnsTheLosCameraByTheRotationRate() {
        using var h = new Host();
        h.Prefs("gyro=1");
        // A rate of 2 on the second gyro axis for 10 frames turns the camera to 340 on that axis,
        // which is 20 degrees the other way from 0.
        Assert.Equal("(0.00, 3.00, -10.00) rotation (0.00, 340.00, 0.00)", Host.Value(h.Run("6", "gyro 0 2 0", "frames 10", "show"), "CameraGround", "at"));
    }
}
