/*
 * Drives gamepad rumble motors and an LED on macOS through force-feedback escape commands sent to
 * the native device. Each command goes through one native report block: it holds a pointer to a
 * small input buffer, and each send sets the command code and the number of valid input bytes.
 * Callers set motor levels in ValueBuffer and mark it dirty. Commit hands a frame of byte levels
 * to a threaded queue, whose callback writes the bytes and sends them. Update re-commits while any
 * motor is on so output keeps refreshing, and sends are serialized by a shared lock.
 */
using Rewired;
using Rewired.Utils;
using Rewired.Utils.Classes.Data;
using Rewired.Utils.Classes.Utility;
using System;
using System.Runtime.InteropServices;

internal class GamepadVibrationDevice : ForceFeedbackDeviceBase, IForceFeedbackDevice {
    private const int MotorBufferSize = 2;
    private const uint InitializeInBufferSize = 1u;
    private const uint SetMotorsInBufferSize = 2u;
    private const uint SetLedInBufferSize = 1u;
    private const uint ShutdownInBufferSize = 0u;
    private const float KeepAliveInterval = 1.5f;
    private const float ReinitializeInterval = 5f;
    private const int QueueCapacity = 1;
    private const int QueueIdleTime = 0;
    private const int QueueUpdateRate = 60;
    private const bool QueueOptionEnabled = false;
    /// <summary>
    /// Unscaled-time deadline after which RefreshVibration re-sends the current nonzero levels;
    /// each SendMotorLevels call moves it 1.5 seconds ahead.
    /// </summary>
    private double nextKeepAliveTime;
    /// <summary>
    /// Real-time deadline after which OnMotorFrame sends Initialize again before the next motor
    /// frame, then pushes it 5 seconds ahead.
    /// </summary>
    private double nextReinitializeTime;
    private object syncLock;
    /// <summary>
    /// Native block shaped as FFEFFESCAPE; it is reused for every command, with only the size and
    /// command fields changed per send.
    /// </summary>
    private NativeBuffer reportBuffer;
    private NativeBuffer inBuffer;
    private ThreadedMessageQueue<MotorFrame> motorFrameQueue;
    private bool disposed;
    public unsafe GamepadVibrationDevice(IntPtr deviceRef, FFCAPABILITIES capabilities) : base(deviceRef, capabilities){
        try {
            syncLock = new object();
            // Two bytes: left and right motor levels, or a single byte for the Initialize and LED
            // commands.
            inBuffer = new NativeBuffer(MotorBufferSize);
            reportBuffer = new NativeBuffer(Marshal.SizeOf(typeof(FFEFFESCAPE)));
            FFEFFESCAPE* report = (FFEFFESCAPE*)(void*)(IntPtr)reportBuffer.Pointer;
            (*report).DwSize = (uint)Marshal.SizeOf(typeof(FFEFFESCAPE));
            (*report).LpvInBuffer = (IntPtr)inBuffer;
            SendInitializeCommand();
            nextReinitializeTime = ReInput.realTime + ReinitializeInterval;
            // The queue is created last, so sends made during construction go straight to the
            // device.
            motorFrameQueue = new ThreadedMessageQueue<MotorFrame>(QueueCapacity, QueueUpdateRate, QueueIdleTime, QueueOptionEnabled, OnMotorFrame);
        } catch (Exception) {
            throw;
        }
    }
    /// <summary>
    /// Nothing happens when MotorCount is 0. rightLevel is stored only when MotorCount exceeds 1, and both values are
    /// clamped to 0..1 for the next Commit.
    /// </summary>
    public void SetMotorLevels(float leftLevel, float rightLevel) {
        if (HasDeviceHandle) {
            if (MotorCount == 0) {
                return;
            }
            if (MotorCount > 1) {
                ValueBuffer[1] = MathTools.Clamp01(rightLevel);
            }
            ValueBuffer[0] = MathTools.Clamp01(leftLevel);
            IsDirty = true;
        }
    }
    /// <summary>
    /// The LED byte is written and sent under the lock so a motor frame sent from the queue
    /// callback cannot overwrite byte 0 in between.
    /// </summary>
    public void SendLedCommand(byte ledValue) {
        if (HasDeviceHandle) {
            lock (syncLock) {
                inBuffer.Write(ledValue, 0);
                SendCommand(DeviceCommand.SetLed);
            }
        }
    }
    public void SendShutdownCommand() {
        if (HasDeviceHandle) {
            lock (syncLock) {
                SendCommand(DeviceCommand.Shutdown);
            }
        }
    }
    public override void Update() {
        base.Update();
        RefreshVibration();
    }
    /// <summary>
    /// Queues the current levels before the base commit runs.
    /// </summary>
    protected override void Commit() {
        SendMotorLevels();
        base.Commit();
    }
    public void SetVibration(int index, float strength, bool clearOtherMotors) {
        if (HasDeviceHandle && index >= 0) {
            // Indices at or past MotorCount are ignored without error.
            if (index >= MotorCount) {
                return;
            }
            if (clearOtherMotors) {
                // Clears every stored level, including the one about to be set, so only the chosen
                // motor stays on.
                Array.Clear(ValueBuffer, 0, ValueBuffer.Length);
            }
            ValueBuffer[index] = MathTools.Clamp01(strength);
            IsDirty = true;
        }
    }
    public void StopVibration() {
        if (HasDeviceHandle) {
            if (MotorCount != 0) {
                Array.Clear(ValueBuffer, 0, ValueBuffer.Length);
                Commit();
            }
        }
    }
    /// <summary>
    /// Zeroes the levels and sends them at once, bypassing the queue. Dispose uses this after the
    /// queue is gone.
    /// </summary>
    public void ClearMotorsAndCommit() {
        if (HasDeviceHandle) {
            if (MotorCount != 0) {
                Array.Clear(ValueBuffer, 0, ValueBuffer.Length);
                lock (syncLock) {
                    base.Commit();
                    SendMotorLevels(false);
                }
            }
        }
    }
    private void SendMotorLevels(bool useQueue = true) {
        if (HasDeviceHandle) {
            if (MotorCount != 0) {
                // Direct path: sends Initialize, then writes up to two level bytes and sends
                // SetMotors, all under one lock.
                if (!useQueue) {
                    lock (syncLock) {
                        SendInitializeCommand();
                        for (int i = 0; i < ValueBuffer.Length; i++) {
                            if (i >= inBuffer.Length) { break; }
                            // Levels are scaled to 0..255 and truncated. For example 0.5 becomes
                            // 127.5, which is stored as 127, and 1.0 becomes 255.
                            inBuffer.Write((byte)MathTools.Clamp((int)(ValueBuffer[i] * 255f), 0, 255), i);
                        }
                        SendCommand(DeviceCommand.SetMotors);
                    }
                } else {
                    // Motors beyond MotorCount are sent as 0. With one motor, the right byte is
                    // always 0.
                    float leftLevel = MotorCount > 0 ? ValueBuffer[0] : 0f;
                    float rightLevel = MotorCount > 1 ? ValueBuffer[1] : 0f;
                    MotorFrame frame = new MotorFrame((byte)MathTools.Clamp((int)(leftLevel * 255f), 0, 255), (byte)MathTools.Clamp((int)(rightLevel * 255f), 0, 255));
                    motorFrameQueue.Enqueue(frame);
                }
                nextKeepAliveTime = ReInput.unscaledTime + KeepAliveInterval;
            }
        }
    }
    private void SendInitializeCommand() {
        lock (syncLock) {
            inBuffer[0] = 1;
            SendCommand(DeviceCommand.Initialize);
        }
    }
    /// <summary>
    /// Keep-alive. Once the deadline has passed and some motor level is above zero, Commit re-sends
    /// the same levels. Zero levels are never repeated.
    /// </summary>
    private void RefreshVibration() {
        if (HasDeviceHandle) {
            bool anyMotorOn = false;
            for (int i = 0; i < ValueBuffer.Length; i++) {
                if (MotorCount == 0) { break; }
                if (ValueBuffer[i] >= 0f && !MathTools.Approximately(ValueBuffer[i], 0f)) {
                    anyMotorOn = true;
                    break;
                }
            }
            if (!anyMotorOn) {
                return;
            }
            if (ReInput.unscaledTime < nextKeepAliveTime) {
                return;
            }
            Commit();
        }
    }
    /// <summary>
    /// Sets CbInBuffer, the count of valid bytes in inBuffer for each command: 1 for Initialize, 2
    /// for SetMotors, 1 for SetLed and 0 for Shutdown.
    /// </summary>
    private uint GetInBufferSize(DeviceCommand command) {
        switch (command) {
            case DeviceCommand.Initialize:
                return InitializeInBufferSize;
            case DeviceCommand.SetMotors:
                return SetMotorsInBufferSize;
            case DeviceCommand.SetLed:
                return SetLedInBufferSize;
            case DeviceCommand.Shutdown:
                return ShutdownInBufferSize;
            default:
                // Any command value not listed throws instead of sending a guessed size.
                throw new ArgumentOutOfRangeException("command");
        }
    }
    /// <summary>
    /// Callback for each dequeued frame. It may re-initialize first when the 5-second real-time
    /// interval has elapsed, then writes both bytes and sends SetMotors.
    /// </summary>
    private void OnMotorFrame(MotorFrame frame) {
        lock (syncLock) {
            double now = ReInput.realTime;
            if (now >= nextReinitializeTime) {
                SendInitializeCommand();
                nextReinitializeTime = now + ReinitializeInterval;
            }
            inBuffer[0] = frame.LeftLevel;
            inBuffer[1] = frame.RightLevel;
            SendCommand(DeviceCommand.SetMotors);
        }
    }
    private unsafe void SendCommand(DeviceCommand command) {
        if (!HasDeviceHandle) {
            return;
        }
        // The report and input buffers are shared by all commands, so filling the fields and
        // sending happen under one lock.
        lock (syncLock) {
            FFEFFESCAPE* report = (FFEFFESCAPE*)(void*)(IntPtr)reportBuffer.Pointer;
            (*report).CbInBuffer = GetInBufferSize(command);
            (*report).DwCommand = (uint)command;
            try {
                // Any exception from the native escape call is caught and discarded, so a failed
                // send is dropped.
                NativeEffectApi.FFDeviceEscape(DeviceHandle, (IntPtr)reportBuffer);
            } catch (Exception) {
            }
        }
    }
    ~GamepadVibrationDevice() {
        Dispose(false);
    }
    /// <summary>
    /// With disposing true, the queue is stopped first so that ClearMotorsAndCommit's zero levels
    /// are sent directly. The native buffers are freed only after that last send.
    /// </summary>
    protected override void Dispose(bool disposing) {
        if (disposed) {
            return;
        }
        if (disposing) {
            ThreadedMessageQueue<MotorFrame> queue = motorFrameQueue;
            if (queue != null) {
                queue.Dispose();
            }
            // Zeroes the motors so they do not keep running after disposal.
            ClearMotorsAndCommit();
            lock (syncLock) {
                NativeBuffer input = inBuffer;
                if (input != null) {
                    input.Dispose();
                }
                NativeBuffer report = reportBuffer;
                if (report != null) {
                    report.Dispose();
                }
            }
        }
        disposed = true;
        base.Dispose(disposing);
    }
    private enum DeviceCommand : uint {
        Initialize = 0u,
        SetMotors = 1u,
        SetLed = 2u,
        Shutdown = 3u
    }
    private enum PacketType : byte {
        Field0 = 0,
        Field1 = 1,
        Field2 = 2,
        Field3 = 3,
        Field4 = 4,
        Field5 = 5,
        Field6 = 6,
        Field7 = 7,
        Field8 = 8,
        Field9 = 9,
        Field10 = 10,
        Field11 = 11
    }
    /// <summary>
    /// Byte levels for one SetMotors send, copied so the queue callback does not read ValueBuffer.
    /// </summary>
    private struct MotorFrame {
        public byte LeftLevel;
        public byte RightLevel;
        public MotorFrame(byte leftLevel, byte rightLevel) {
            LeftLevel = leftLevel;
            RightLevel = rightLevel;
        }
    }
}
