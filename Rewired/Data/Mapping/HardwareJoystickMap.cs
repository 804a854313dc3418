/*
 * Describes, for each input platform, how a joystick map's axes and buttons take their values from
 * hardware elements. Each Axis or Button entry names a source type (button, axis or hat) and the
 * index and options for that source. Each platform subclass sets its InputPlatform value in its
 * constructor. The Linux, macOS and internal-driver variants keep parallel Axes_orig and
 * Buttons_orig arrays, where an entry's position is the map element's index.
 * ReInput.GetHardwareJoystickMap_InputManager fills the Linux and macOS variants, while the custom
 * variant's elements carry an integer source type instead of this enum.
 */
using System;
using Rewired.Platforms;

namespace Rewired.Data.Mapping
{
    /// <summary>
    /// Declaration order fixes the values at 0, 1 and 2, the same numbering that
    /// Platform_Custom.Element.sourceType uses.
    /// </summary>
    public enum HardwareElementSourceTypeWithHat { Button, Axis, Hat }

    /// <summary>A hat's axis: 002 names it Horizontal/Vertical, 003 Positive/Negative.</summary>
    public enum AxisDirection { Horizontal = 0, Vertical = 1, Positive = Horizontal, Negative = Vertical }

    /// <summary>
    /// Eight directions in clockwise order from Up, so ReInput can cast an offset % 8 straight to
    /// this enum; offset 10 gives 10 % 8 = 2, which is Right.
    /// </summary>
    public enum HatDirection { Up, UpRight, Right, DownRight, Down, DownLeft, Left, UpLeft }

    /// <summary>FourWay (1) counts a hat direction only at its exact angle.</summary>
    public enum HatType { EightWay = 0, FourWay = 1 }

    /// <summary>
    /// Names a hardware map by guid; the unknown-controller map built by ReInput uses a
    /// default-constructed instance and sets no guid.
    /// </summary>
    public sealed class HardwareJoystickMapIdentifier
    {
        public Guid guid { get; set; }
    }

    /// <summary>The per-platform element lists of a hardware map.</summary>
    public static class HardwareJoystickMap
    {
        /// <summary>
        /// Base of the per-platform maps; each concrete constructor sets platform, so code holding
        /// only a Platform can tell which variant's arrays to read.
        /// </summary>
        public abstract class Platform
        {
            public InputPlatform platform;
        }

        public class Platform_Linux_Base : Platform
        {
            /// <summary>
            /// One entry per map axis, indexed by the map's axis index; ReInput sizes it to the
            /// hardware axis count.
            /// </summary>
            public Axis[] Axes_orig;
            /// <summary>
            /// The hardware buttons come first, followed by eight entries per hat, one for each
            /// HatDirection.
            /// </summary>
            public Button[] Buttons_orig;

            public Platform_Linux_Base()
            {
                platform = InputPlatform.Linux;
            }

            /// <summary>
            /// ReInput fills only sourceType and sourceAxis here; the rest keep their defaults:
            /// Positive pole, Horizontal, Full range and no invert.
            /// </summary>
            public class Axis
            {
                public HardwareElementSourceTypeWithHat sourceType;
                public int sourceAxis;
                public int sourceButton;
                public int sourceHat;
                public Pole buttonAxisContribution;
                public AxisDirection sourceHatDirection;
                public AxisRange sourceHatRange;
                public bool invert;
            }

            /// <summary>
            /// ReInput sets sourceType and either sourceButton or sourceHat with
            /// sourceHatDirection; sourceHatType stays EightWay (0) and both button-id arrays stay
            /// null.
            /// </summary>
            public class Button
            {
                public HardwareElementSourceTypeWithHat sourceType;
                public bool ignoreIfButtonsActive;
                public int[] ignoreIfButtonsActiveButtons;
                public bool requireMultipleButtons;
                public int[] requiredButtons;
                public int sourceButton;
                public int sourceAxis;
                public int sourceHat;
                public float axisDeadZone;
                public Pole sourceAxisPole;
                public HatDirection sourceHatDirection;
                public HatType sourceHatType;
            }
        }

        public class Platform_OSX_Base : Platform
        {
            public Axis[] Axes_orig;
            public Button[] Buttons_orig;

            public Platform_OSX_Base()
            {
                platform = InputPlatform.OSX;
            }

            /// <summary>
            /// sourceStick stays 0, the first stick; sourceAxis picks X, Y or Other, and for Other,
            /// sourceOtherAxis indexes the stick's other axes, e.g. map axis 3 reads other axis 1.
            /// </summary>
            public class Axis
            {
                public HardwareElementSourceTypeWithHat sourceType;
                public int sourceStick;
                public OSXAxis sourceAxis;
                public int sourceOtherAxis;
                public int sourceButton;
                public int sourceHat;
                public Pole buttonAxisContribution;
                public AxisDirection sourceHatDirection;
                public AxisRange sourceHatRange;
                public bool invert;
                public bool calibrateAxis;
                public float axisZero;
            }

            /// <summary>
            /// Filled as the Linux Button is, with the stick fields left at stick 0.
            /// </summary>
            public class Button
            {
                public HardwareElementSourceTypeWithHat sourceType;
                public bool ignoreIfButtonsActive;
                public int[] ignoreIfButtonsActiveButtons;
                public bool requireMultipleButtons;
                public int[] requiredButtons;
                public int sourceStick;
                public OSXAxis sourceAxis;
                public int sourceOtherAxis;
                public int sourceButton;
                public int sourceHat;
                public float axisDeadZone;
                public Pole sourceAxisPole;
                public HatDirection sourceHatDirection;
                public HatType sourceHatType;
            }
        }

        /// <summary>Elements of a map for a custom driver; sourceType 0 button, 1 axis, 2 hat.</summary>
        public class Platform_Custom : Platform
        {
            /// <summary>
            /// Fields shared by the custom Axis and Button through inheritance.
            /// </summary>
            public class Element
            {
                public int sourceType;
                public int sourceAxis;
                public int sourceButton;
                public float axisDeadZone;
            }

            public class Axis : Element
            {
                public Pole buttonAxisContribution;
                public bool invert;
            }

            public class Button : Element
            {
                public Pole sourceAxisPole;
            }
        }

        /// <summary>
        /// Internal-driver variant: it adds hat fields to the custom elements through its own
        /// nested Axis and Button, and its arrays hold those hat-aware types.
        /// </summary>
        public class Platform_InternalDriver_Base : Platform_Custom
        {
            public Axis[] Axes_orig;
            public Button[] Buttons_orig;

            public Platform_InternalDriver_Base()
            {
                platform = InputPlatform.InternalDriver;
            }

            /// <summary>
            /// new hides Platform_Custom.Axis, so inside this class Axis means this hat-aware type,
            /// and the base type is reachable only by its qualified name.
            /// </summary>
            public new class Axis : Platform_Custom.Axis
            {
                public int sourceHat;
                public AxisDirection sourceHatDirection;
                public AxisRange sourceHatRange;
            }

            public new class Button : Platform_Custom.Button
            {
                public int sourceHat;
                public HatDirection sourceHatDirection;
                public HatType sourceHatType;
            }
        }
    }
}
