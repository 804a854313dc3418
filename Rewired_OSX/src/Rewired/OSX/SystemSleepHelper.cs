/*
 * Keeps the Mac from idling into display sleep while controller input keeps arriving. Callers
 * report input through HadInput and call Update regularly. Update takes one of two paths, chosen
 * once per process from the OS version. On 10.7 and later it holds an IOKit power assertion from
 * the first new input until 30 seconds pass without input. On older systems it calls the legacy
 * UpdateSystemActivity at most every 30 seconds while input continues. All times are seconds from
 * the shared Stopwatch.Global clock, and after Dispose both methods do nothing.
 */
namespace Rewired.OSX {

    using System;
    using System.Runtime.InteropServices;
    using Rewired.Utils.Classes.Utility;

    public class SystemSleepHelper : IDisposable {

        private const uint AssertionLevelOff = 0u;
        private const uint AssertionLevelOn = 255u;
        /// <summary>
        /// Seconds without input before a held assertion is released, and also the minimum gap
        /// between legacy activity calls.
        /// </summary>
        private const double inputTimeout = 30d;

        /// <summary>
        /// IOKit reports success as zero, so call results are compared against this value.
        /// </summary>
        private static IntPtr returnSuccess;
        private static readonly CfString assertionReason;
        private static readonly CfString assertionType;
        private static readonly bool useAssertions;

        private double lastInputTime;
        private double lastActivityTime;
        private bool assertionHeld;
        private uint assertionId;
        private bool disposed;

        [DllImport("/System/Library/Frameworks/CoreServices.framework/Frameworks/OSServices.framework/OSServices", EntryPoint = "UpdateSystemActivity", CallingConvention = CallingConvention.Cdecl)]
        [CustomObfuscation(rename = false)]
        private static extern short UpdateSystemActivity(byte OverallAct);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOPMAssertionRelease", CallingConvention = CallingConvention.Cdecl)]
        [CustomObfuscation(rename = false)]
        private static extern IntPtr IOPMAssertionRelease(uint AssertionID);

        [DllImport("/System/Library/Frameworks/IOKit.framework/IOKit", EntryPoint = "IOPMAssertionCreateWithDescription", CallingConvention = CallingConvention.Cdecl)]
        [CustomObfuscation(rename = false)]
        private static extern IntPtr IOPMAssertionCreateWithDescription(IntPtr AssertionType, IntPtr Name, IntPtr Details, IntPtr HumanReadableReason, IntPtr LocalizationBundlePath, double Timeout, IntPtr TimeoutAction, out uint AssertionID);

        static SystemSleepHelper() {
            returnSuccess = IntPtr.Zero;
            assertionReason = new CfString("Controller Input");
            Version version = Environment.OSVersion.Version;
            // For example, 10.6 gives false and uses the legacy path, while 10.7 or 11.0 gives
            // true. assertionType is created only in the true case, which is the only path that
            // reads it.
            useAssertions = version.Major > 10 || (version.Major == 10 && version.Minor >= 7);
            if (useAssertions) {
                assertionType = new CfString("PreventUserIdleDisplaySleep");
            }
        }

        public SystemSleepHelper() {
        }

        ~SystemSleepHelper() {
            Dispose(false);
        }

        public void HadInput() {
            if (disposed) return;
            lastInputTime = Stopwatch.Global.elapsedSeconds;
        }

        public void Update() {
            if (disposed) return;
            if (useAssertions) {
                UpdateAssertion();
                return;
            }
            UpdateSystemActivityLegacy();
        }

        private void UpdateSystemActivityLegacy() {
            double now = Stopwatch.Global.elapsedSeconds;
            // Example: with lastActivityTime 0 and input at 5 s, calls from 5 s through 29 s
            // return early. The call at 30 s notifies the system and sets lastActivityTime to 30.
            if (lastInputTime <= lastActivityTime) return;
            if (now - lastActivityTime < inputTimeout) return;
            UpdateSystemActivity(0);
            lastActivityTime = now;
        }

        private void UpdateAssertion() {
            if (assertionHeld) {
                // The assertion stays held while input keeps refreshing lastInputTime. It is
                // released once 30 s have passed since the most recent input.
                if (Stopwatch.Global.elapsedSeconds - lastInputTime >= inputTimeout) {
                    ReleaseAssertion();
                }
                return;
            }
            // On this path lastActivityTime holds the time of the last release, so only input that
            // arrived after the previous release starts a new assertion.
            if (lastInputTime > lastActivityTime) {
                CreateAssertion();
            }
        }

        private void CreateAssertion() {
            if (assertionHeld) return;
            IntPtr result = IOPMAssertionCreateWithDescription((IntPtr)assertionType, (IntPtr)assertionReason, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, 0d, IntPtr.Zero, out assertionId);
            // On failure the helper stays unheld, so the next Update with the same pending input
            // tries to create the assertion again.
            if (result == returnSuccess) {
                assertionHeld = true;
            }
        }

        private void ReleaseAssertion() {
            if (!assertionHeld) return;
            IntPtr result = IOPMAssertionRelease(assertionId);
            // A failed release leaves the assertion marked held, so UpdateAssertion keeps retrying
            // the release on later updates.
            if (result == returnSuccess) {
                assertionHeld = false;
                lastActivityTime = Stopwatch.Global.elapsedSeconds;
                assertionId = 0u;
            }
        }

        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing) {
            if (disposed) return;
            // The finalizer passes false and so never releases a held assertion; only an explicit
            // Dispose call does.
            if (disposing && useAssertions) {
                ReleaseAssertion();
            }
            disposed = true;
        }

        private enum AssertionState : byte {
            Idle = 0,
            Requested = 1,
            Held = 2,
            Released = 3,
            Failed = 4
        }
    }
}
