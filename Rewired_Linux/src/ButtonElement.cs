/*
 * Tracks one button. SetValue stores the raw integer and passes "value above zero" to a
 * ButtonLoopSet for the configured update loop. IsPressed reads the effective state.
 */
using Rewired;

internal class ButtonElement :
    InputAxisBase {
    private readonly ButtonLoopSet loopSet;

    public bool IsPressed => loopSet.Current.effectiveValue[0];

    public ButtonElement(int keyCode, int initialValue) : base(keyCode) {
        loopSet = new ButtonLoopSet(ReInput.configVars.updateLoop, 1);
        SetValue(initialValue, ReInput.realTime);
    }

    public void ChangeUpdateLoop(UpdateLoopType updateLoop) {
        loopSet.SetUpdateLoop(updateLoop);
    }

    public void ResetWasTrueThisFrame() {
        loopSet.Current.ClearWasTrueThisFrame();
    }

    public void SetValue(int value, double time) {
        RawValue = value;
        // Started is set only by a positive value.
        if (!Started && value > 0) Started = true;
        loopSet.SetValue(0, value > 0, time);
    }
}
