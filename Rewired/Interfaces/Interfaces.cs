using System;
using System.Collections.Generic;
using Rewired.Internal;

namespace Rewired.Interfaces
{
    /// <summary>A platform layer's device source.</summary>
    public interface IInputSource
    {
        [Obsolete]
        event Action DeviceChangedEvent;
        void Update();
        void UpdateDevices(UpdateLoopType updateLoop);
        void UpdateFinished();
        IList<T> GetJoysticks<T>() where T : class;
    }

    public interface IUnifiedMouseSource
    {
    }

    public interface IUnifiedKeyboardSource
    {
    }

    /// <summary>What a platform layer's joystick shows the game side.</summary>
    public interface IInputManagerJoystickPublic
    {
        int rewiredId { get; }
        string name { get; }
        long? systemId { get; }
        int unityId { get; }
        Guid instanceGuid { get; }
        Guid persistentGuid { get; }
        Controller.Extension extension { get; }
    }

    /// <summary>A platform layer's joystick as the core drives it.</summary>
    public interface IInputManagerJoystick : IInputManagerJoystickPublic
    {
        int inputManagerId { get; }
        void SetVibration(float amount, int motorIndex);
        void StopVibration();
        void Update();
        void FillData(ControllerDataUpdater dataUpdater);
        BridgedController ToBridgedController();
        ControllerDisconnectedEventArgs ToControllerDisconnectedEventArgs();
    }

    /// <summary>A tool that shows a device's raw elements, for building hardware maps.</summary>
    public interface IElementIdentifierTool
    {
        void Initialize(GUIText guiText);
        void Start();
        void Update();
        void OnDestroy();
    }
}
