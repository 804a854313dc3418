/*
 * Shared enums. The order of UpdateLoopType matters because ButtonLoopSet maps bit i of an
 * update-loop setting to value i.
 */
namespace Rewired
{
    public enum UpdateLoopType { Update, FixedUpdate, OnGUI }

    public enum InputSource { Unknown, Native, Joystick, OSX, HID }

    public enum InputPlatform { Unknown, Linux, OSX, InternalDriver }

    public enum ControlDeviceType { Unknown, Gamepad, Wheel, Joystick, Other }

    public enum ControllerKind { Unknown, Gamepad, Wheel, Joystick }

    public enum ControllerType { Keyboard, Mouse, Joystick }

    public enum Pole { Positive, Negative }

    public enum AxisRange { Full, Positive, Negative }
}
