/*
 * Checks that a Player reads an axis as the largest-magnitude value among its joysticks. The test
 * builds three one-axis joysticks that report 0.3, -0.7 and 0.5, and expects -0.7. It also expects
 * 0 for axis1 and axis29, which these one-axis joysticks never report.
 */
using System;
using Rewired;
using Rewired.Interfaces;
using Xunit;

public class CoreTests {
    // A platform layer's joystick with one axis; the stand-in devices give only one joystick.
    class OneAxisSource : IInputManagerJoystick {
        /// <summary>
        /// The value FillData writes into axis 0. Each joystick gets its own source, so each one
        /// holds its own value.
        /// </summary>
        public float Value;
        public int rewiredId { get { return 0; } }
        public int inputManagerId { get { return 0; } }
        public string name { get { return "pad"; } }
        public long? systemId { get { return null; } }
        public int unityId { get { return 0; } }
        public Guid instanceGuid { get { return Guid.Empty; } }
        public Guid persistentGuid { get { return Guid.Empty; } }
        public Controller.Extension extension { get { return null; } }
        public void SetVibration(float amount, int motorIndex) { }
        public void StopVibration() { }
        public void Update() { }
        public void FillData(ControllerDataUpdater data) { data.axisValues[0] = Value; }
        /// <summary>
        /// axisCount 1 gives the bridged joystick only axis0, which is the one slot FillData fills.
        /// </summary>
        public BridgedController ToBridgedController() { return new BridgedController { sourceJoystick = this, axisCount = 1 }; }
        public ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs() { return null; }
    }

    [Fact]
    public void GetAxisRawTakesTheLargestMagnitudeOverThePlayersJoysticks() {
        var player = new Player(0);
        foreach (float value in new[] { 0.3f, -0.7f, 0.5f }) {
            var source = new OneAxisSource { Value = value };
            var joystick = new Joystick(source.ToBridgedController());
            joystick.UpdateData((id, data) => source.FillData(data));
            player.joysticks.Add(joystick);
        }
        // The sign is kept. -0.7 wins because its magnitude 0.7 is above 0.5 and 0.3, not because
        // it is the largest value.
        Assert.Equal(-0.7f, player.GetAxisRaw("axis0"));
        Assert.Equal(0f, player.GetAxisRaw("axis1"));
        Assert.Equal(0f, player.GetAxisRaw("axis29"));
    }
}
