using System;
using System.Runtime.InteropServices;
using Rewired.Utils.Classes.Data;

/// <summary>open(2), fcntl(2) and close(2) on device nodes.</summary>
internal static class NativeDeviceApi {
    [DllImport("libc", EntryPoint = "open", SetLastError = true)]
    public static extern int Open([MarshalAs(UnmanagedType.LPUTF8Str)] string path, int flags, int mode);

    [DllImport("libc", EntryPoint = "fcntl", SetLastError = true)]
    public static extern int SetFlags(int fd, int command, int flags);

    [DllImport("libc", EntryPoint = "close", SetLastError = true)]
    public static extern int Close(int fd);
}

/// <summary>ioctl(2) and read(2) on an evdev node.</summary>
internal static class NativeRead {
    [DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
    public static extern int Ioctl(int fd, ulong request, IntPtr arg);

    [DllImport("libc", EntryPoint = "ioctl", SetLastError = true)]
    public static extern int Ioctl(int fd, ulong request, out long arg);

    [DllImport("libc", EntryPoint = "read", SetLastError = true)]
    private static extern IntPtr read(int fd, [Out] NativeQuery.InputEvent[] buffer, IntPtr count);

    /// <summary>Returns the number of bytes read, or -1 (EAGAIN when nothing is queued).</summary>
    public static int Read(int fd, NativeQuery.InputEvent[] buffer, int count) {
        return (int)read(fd, buffer, (IntPtr)count);
    }
}

/// <summary>write(2) of a buffer to an evdev node.</summary>
internal static class NativeWrite {
    [DllImport("libc", EntryPoint = "write", SetLastError = true)]
    private static extern IntPtr write(int fd, IntPtr buffer, IntPtr count);

    public static int Write(int fd, NativeBuffer buffer, int count) {
        return (int)write(fd, (IntPtr)buffer, (IntPtr)count);
    }
}

/// <summary>The evdev request codes (linux/input.h) and struct input_event.</summary>
internal static class NativeQuery {
    [StructLayout(LayoutKind.Sequential)]
    public struct InputEvent {
        public IntPtr Seconds;
        public IntPtr Microseconds;
        public ushort Type;
        public ushort Code;
        public int Value;
    }

    /// <summary>EVIOCGBIT(eventType, length): the capability bitmap of one event type.</summary>
    public static ulong GetBitsRequest(int eventType, int length) { return Request(2, 0x20 + eventType, length); }

    /// <summary>EVIOCGABS(code): struct input_absinfo of one absolute axis.</summary>
    public static ulong GetAbsInfoRequest(int code) { return Request(2, 0x40 + code, AxisCalibration2.DataSize); }

    /// <summary>EVIOCGKEY(length): the key state bitmap.</summary>
    public static ulong GetKeyStateRequest(int length) { return Request(2, 0x18, length); }

    /// <summary>EVIOCGEFFECTS: how many effects can play at once.</summary>
    public static ulong GetEffectCountRequest() { return Request(2, 0x84, sizeof(int)); }

    /// <summary>EVIOCSFF: upload a force-feedback effect (the report ReportBuffer holds).</summary>
    public static ulong UploadEffectRequest() { return Request(1, 0x80, EvdevStructs.FfEffect.Size); }

    private static ulong Request(uint direction, int number, int size) {
        return (ulong)(direction << 30 | (uint)size << 16 | (uint)'E' << 8 | (uint)number);
    }
}

/// <summary>Bitmaps of C longs, as the evdev bitmap requests fill them.</summary>
internal static class NativeMemory {
    public static readonly int LongSize = IntPtr.Size;
    public static readonly int BitsPerWord = LongSize * 8;

    /// <summary>How many longs hold bits 0..maxBit.</summary>
    public static int GetLongCount(int maxBit) { return maxBit / BitsPerWord + 1; }

    public static bool TestBit(int bit, IntPtr bits) {
        long word = (long)Marshal.ReadIntPtr(bits, bit / BitsPerWord * LongSize);
        return (word >> bit % BitsPerWord & 1) != 0;
    }
}

internal static class BufferConstants {
    public static class InputEvent {
        /// <summary>offsetof(struct input_event, type): after the struct timeval.</summary>
        public static readonly int TypeOffset = Timeval.Size;
    }

    public static class Timeval {
        public static readonly int Size = 2 * IntPtr.Size;
    }
}

/// <summary>select(2) and its fd_set.</summary>
internal static class EvdevNative {
    private const int FdSetSize = 1024 / 8;

    public static NativeBuffer CreateFdSet() { return new NativeBuffer(FdSetSize); }

    public static void FdZero(NativeBuffer set) {
        for (int i = 0; i < set.Length; i++) set[i] = 0;
    }

    public static void FdSet(int fd, NativeBuffer set) { set[fd / 8] |= (byte)(1 << fd % 8); }

    public static bool FdIsSet(int fd, NativeBuffer set) { return (set[fd / 8] & 1 << fd % 8) != 0; }

    [DllImport("libc", EntryPoint = "select", SetLastError = true)]
    public static extern int Select(int nfds, IntPtr readfds, IntPtr writefds, IntPtr exceptfds, IntPtr timeout);
}
