/*
 * Carries what a platform layer reports about a connected device. BridgedControllerHWInfo holds
 * the hardware facts, and BridgedController adds the layer's joystick object, element counts and
 * extras. ReInput builds a Joystick from a BridgedController on connect. The two event-args
 * classes carry the joystick for an info update and the id for a disconnect.
 */
using System;
using Rewired.Interfaces;

namespace Rewired
{
    /// <summary>What a platform layer tells the core about a device's hardware.</summary>
    public class BridgedControllerHWInfo
    {
        public InputSource inputManagerSource;
        public InputSource inputSource;
        public ControlDeviceType deviceType;
        public string hardwareIdentifier;
        /// <summary>
        /// These are raw device counts: the unknown-controller map takes its axes from
        /// hardwareAxisCount and its buttons from hardwareButtonCount plus eight for each hat in
        /// hardwareHatCount.
        /// </summary>
        public int hardwareAxisCount;
        public int hardwareButtonCount;
        public int hardwareHatCount;
        public string hw_productName;
        public Guid hw_deviceGuid;
        public int hw_productId;
        public int hw_vendorId;
        public int hw_version;
        public string hw_manufacturer;
        public string hw_serialNumber;
        public PidVid hw_pidVid;
        public bool hw_isBluetoothDevice;
        public string hw_bluetoothDeviceName;
        public string hw_systemDeviceName;
        public bool hw_supportsVibration;
        public int hw_localVibrationMotorCount;
    }

    /// <summary>A connected device as a platform layer hands it to the core.</summary>
    public class BridgedController : BridgedControllerHWInfo
    {
        /// <summary>
        /// Joystick reads rewiredId, name and inputManagerId from this object and sends vibration
        /// calls to it.
        /// </summary>
        public IInputManagerJoystick sourceJoystick;
        public HardwareControllerMap_Game gameHardwareMap;
        public string instanceName;
        public string productName;
        public bool isXInputDevice;
        /// <summary>
        /// These counts size the Joystick's data buffer and calibration map, and they are kept
        /// apart from the hardware counts above.
        /// </summary>
        public int axisCount;
        public int buttonCount;
        public bool[] isButtonPressureSensitive;
        public UnknownControllerHat[] unknownControllerHats;
        public Guid controllerTypeGuid;
        public Controller.Extension controllerExtension;
    }

    /// <summary>A virtual hat of an unknown controller, made of eight buttons.</summary>
    public sealed class UnknownControllerHat
    {
        public readonly HatButtons buttons;

        public UnknownControllerHat(HatButtons buttons)
        {
            this.buttons = buttons;
        }

        public sealed class HatButtons
        {
            /// <summary>
            /// The array is stored as given, so later changes the caller makes to it show through
            /// here.
            /// </summary>
            public readonly int[] buttonIds;

            public HatButtons(int[] buttonIds)
            {
                this.buttonIds = buttonIds;
            }
        }
    }

    public sealed class UpdateControllerInfoEventArgs : EventArgs
    {
        public readonly IInputManagerJoystick joystick;

        public UpdateControllerInfoEventArgs(IInputManagerJoystick joystick)
        {
            this.joystick = joystick;
        }
    }

    public sealed class ControllerDisconnectedEventArgs : EventArgs
    {
        /// <summary>
        /// ReInput compares this value with Joystick.id, which comes from the source joystick's
        /// rewiredId.
        /// </summary>
        public readonly int joystickId;

        public ControllerDisconnectedEventArgs(int joystickId)
        {
            this.joystickId = joystickId;
        }
    }
}
