/*
 * Exercises the main menu, reached with an empty scene argument, through Host runs. It covers
 * input cycling, buttons that only act in one input mode, quality, help and volume, the scene
 * buttons, quitting, and the demo build. Tests seed prefs when they need a starting state, click
 * buttons by name, and read labels, alpha values, prefs and the loaded scene from the output.
 * Prefs outlive a run on the same Host, which the quit test depends on.
 */
using Xunit;

public class MenuTests {
    [Fact]
    public void InputSelectCyclesTheInputAndFadesTheUsbOnlyButtons() {
        using var h = new Host();
        // From the default input, one click selects touchscreen with pref 1. The setup button
        // fades to alpha 0 and the touch mode button shows.
        var o = h.Run("", "click inputselect", "show");
        Assert.Equal("Input:\\r\\nTouchscreen controls", Host.Value(o, "button_inputselect/Text", "text"));
        Assert.Equal("1", Host.Pref(o, "keyboardinput"));
        Assert.Equal("0", Host.Value(o, "button_setup", "alpha"));
        Assert.Equal("1", Host.Value(o, "button_mode_touch", "alpha"));
        h.Prefs("keyboardinput=1");
        // From 1 a click gives keyboard. From 2 it wraps to pref 0, the USB controller, where the
        // dead zone button is shown. The input cycles 0, 1, 2 and back.
        o = h.Run("", "click inputselect", "show");
        Assert.Equal("Input: Keyboard\\r\\n(Not recommended)", Host.Value(o, "button_inputselect/Text", "text"));
        Assert.Equal("0", Host.Value(o, "button_mode_touch", "alpha"));
        h.Prefs("keyboardinput=2");
        o = h.Run("", "click inputselect", "show");
        Assert.Equal("Input:\\r\\nUSB Controller", Host.Value(o, "button_inputselect/Text", "text"));
        Assert.Equal("0", Host.Pref(o, "keyboardinput"));
        Assert.Equal("1", Host.Value(o, "button_deadzone", "alpha"));
    }

    [Fact]
    public void ControllerButtonsActOnlyInTheirInputMode() {
        using var h = new Host();
        // Under the default input, throttle zero goes to 0 (center) and two dead zone clicks reach
        // 2 (medium). The mode_touch click writes no pref at all.
        var o = h.Run("", "click throttlezeroselect", "click deadzone", "click deadzone", "click mode_touch", "show");
        Assert.Equal("Throttle\\r\\nzero at\\r\\ncenter", Host.Value(o, "button_throttlezeroselect/Text", "text"));
        Assert.Equal("0", Host.Pref(o, "throttlezero"));
        Assert.Equal("Dead\\r\\nzone\\r\\nmedium", Host.Value(o, "button_deadzone/Text", "text"));
        Assert.Equal("2", Host.Pref(o, "deadzone"));
        Assert.Null(Host.Pref(o, "mode_touch"));
        h.Prefs("keyboardinput=1", "deadzone=2", "throttlezero=0", "mode_touch=2");
        // With touch input seeded, three mode_touch clicks from 2 land on 1. The dead zone and
        // throttle zero clicks leave their seeded 2 and 0 untouched.
        o = h.Run("", "click mode_touch", "click mode_touch", "click mode_touch", "click deadzone", "click throttlezeroselect", "show");
        Assert.Equal("Touch\\r\\nMode 1", Host.Value(o, "button_mode_touch/Text", "text"));
        Assert.Equal("1", Host.Pref(o, "mode_touch"));
        Assert.Equal("2", Host.Pref(o, "deadzone"));
        Assert.Equal("0", Host.Pref(o, "throttlezero"));
    }

    [Fact]
    public void QualityHelpAndVolumeAreShownAndSaved() {
        using var h = new Host();
        // quality_2 makes its own button opaque and leaves quality 5 at 0.4. The first help click
        // puts the help image on Image, and the second brings the logo back. Slider value 80 is
        // saved as soundvolume.
        var o = h.Run("", "click quality_2", "click help", "slider Slidervolume 80", "show", "click help", "show");
        Assert.Equal("1", Host.Value(o, "button_quality2", "alpha"));
        Assert.Equal("0.4", Host.Value(o, "button_quality5", "alpha"));
        Assert.Equal("2", Host.Pref(o, "quality"));
        Assert.Equal("80", Host.Pref(o, "soundvolume"));
        Assert.Contains("Image: image helpscreenimage RGBA(0.000, 0.000, 0.000, 0.000)", o);
        Assert.StartsWith("logoimage", Host.Value(o, "Image", "image"));
    }

    [Theory]
    [InlineData("setup", "1")]
    [InlineData("settings", "2")]
    [InlineData("desert", "6")]
    [InlineData("generator", "12")]
    public void ButtonsLoadTheirScenes(string button, string scene) {
        using var h = new Host();
        // Each menu button must load the scene number given beside it in the data rows.
        Assert.Equal(scene, Host.Scene(h.Run("", "click " + button, "show")));
    }

    [Fact]
    public void QuitEndsTheProgramAndPrefsPersist() {
        using var h = new Host();
        h.Prefs("stabilizer=2");
        // After quit, the show prints no scene line at all. The next run still sees the quality 1
        // chosen before quitting.
        var o = h.Run("", "click quality_1", "click quit", "show");
        Assert.DoesNotContain(o, l => l.StartsWith("scene"));
        o = h.Run("", "show");
        Assert.Equal("1", Host.Value(o, "button_quality1", "alpha"));
        Assert.Equal("1", Host.Pref(o, "stabilizer"));
        // The end of input closes the game, and the prefs are written then too.
        h.Run("", "click quality_3");
        // quality 3 was clicked in a run with no quit, yet it is read back.
        Assert.Equal("3", Host.Pref(h.Run("", "show"), "quality"));
    }

    [Fact]
    public void DemoWritesItsFlightValuesLocksMapsAndCountsDesertRuns() {
        using var h = new Host();
        // In the demo, island does not leave the menu and shows its locked image, settings fades
        // to 0.3, and getthefullversion prints no url. The demo also writes yawrate 1000 and
        // demoversion 1.
        var o = h.Run("demo", "click island", "click settings", "click getthefullversion", "show");
        Assert.Equal("0", Host.Scene(o));
        Assert.DoesNotContain(o, l => l.StartsWith("url "));   // the promo button is hidden
        Assert.Equal("1000", Host.Pref(o, "yawrate"));
        Assert.Equal("1", Host.Pref(o, "demoversion"));
        Assert.StartsWith("button_island_fullversiononly", Host.Value(o, "button_island", "image"));
        Assert.Equal("0.3", Host.Value(o, "button_settings", "alpha"));
        h.Prefs("demonumrun=4");
        // A demo desert run counts demonumrun from 4 up to 5. A normal run loads island as scene 7
        // and leaves the count at 4.
        o = h.Run("demo", "click desert", "show");
        Assert.Equal("6", Host.Scene(o));
        Assert.Equal("5", Host.Pref(o, "demonumrun"));
        h.Prefs("demonumrun=4");
        o = h.Run("", "click island", "show");
        Assert.Equal("7", Host.Scene(o));
        Assert.Equal("4", Host.Pref(o, "demonumrun"));
    }
}
