/*
 * Defines what the core asks of a platform layer: initialise, update once per loop, supply a
 * delegate that fills a joystick's data buffer, and shut down. The layer reports devices by
 * invoking the protected-internal event delegates. ReInput subscribes to the connect and
 * disconnect delegates before calling Initialize. PlatformInitializer is the layer's entry object
 * and makes the manager.
 */
using System;
using Rewired.Data;
using Rewired.Interfaces;

namespace Rewired
{
    /// <summary>A platform layer's input manager, as the core drives it.</summary>
    public abstract class PlatformInputManager
    {
        protected internal Action _SystemDeviceConnectedEvent;
        protected internal Action _SystemDeviceDisconnectedEvent;
        protected internal Action<UpdateControllerInfoEventArgs> _UpdateControllerInfoEvent;
        protected internal Action<BridgedController> _DeviceConnectedEvent;
        protected internal Action<ControllerDisconnectedEventArgs> _DeviceDisconnectedEvent;

        public abstract int deviceCount { get; }
        public abstract PlatformInputManager primaryInputManager { get; }
        public abstract IInputSource inputSource { get; }
        public abstract InputSource inputSourceType { get; }

        public abstract void Initialize();
        public abstract void Update(UpdateLoopType updateLoop);
        public abstract void OnDestroy();
        /// <summary>
        /// ReInput.Tick asks for this delegate once per frame and calls it with each joystick's
        /// input-manager id and data buffer.
        /// </summary>
        public abstract Action<int, ControllerDataUpdater> GetInputDataUpdateDelegate();
        public abstract void UpdateControllerData(int inputManagerId, ControllerDataUpdater data);
        public abstract void SystemDeviceConnected();
        public abstract void SystemDeviceDisconnected();
        public abstract void SetUnityJoystickId(int joystickId, int unityJoystickId);
        public abstract IUnifiedMouseSource GetUnifiedMouseSource();
        public abstract IUnifiedKeyboardSource GetUnifiedKeyboardSource();
    }

    /// <summary>A platform layer's entry object: makes its input manager and its element identifier tool.</summary>
    public abstract class PlatformInitializer
    {
        public abstract object Initialize(IConfigVars_Internal configVars);
        public abstract IElementIdentifierTool CreateTool(string inputSourceString);
    }
}
