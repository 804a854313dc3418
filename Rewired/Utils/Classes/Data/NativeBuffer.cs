/*
 * Owns a fixed-size block of unmanaged memory. The constructor allocates and zeroes it, each typed
 * read or write first checks bounds and disposal, and Dispose or the finalizer frees it exactly
 * once. The implicit conversion lets a buffer go wherever an IntPtr is expected.
 */
using System;
using System.Runtime.InteropServices;

namespace Rewired.Utils.Classes.Data
{
    /// <summary>A block of unmanaged memory, zeroed on allocation, freed on Dispose.</summary>
    /// <remarks>Sequential, so layer classes with sequential layout (ReportBuffer) can derive from it.</remarks>
    [StructLayout(LayoutKind.Sequential)]
    public class NativeBuffer : IDisposable
    {
        IntPtr _pointer;
        readonly int _length;

        public NativeBuffer(int length)
        {
            _length = length;
            _pointer = Marshal.AllocHGlobal(length);
            // AllocHGlobal does not clear memory, so each byte is zeroed here.
            for (int i = 0; i < length; i++) Marshal.WriteByte(_pointer, i, 0);
        }

        ~NativeBuffer()
        {
            Free();
        }

        public int Length { get { return _length; } }
        public IntPtr Pointer { get { return _pointer; } }

        public byte this[int index]
        {
            get { return Marshal.ReadByte(_pointer, Check(index, 1)); }
            set { Marshal.WriteByte(_pointer, Check(index, 1), value); }
        }

        public void Write(byte value, int offset) { Marshal.WriteByte(_pointer, Check(offset, 1), value); }
        /// <summary>
        /// The cast to short keeps the bit pattern, e.g. 65535 is stored as -1, and ReadUShort
        /// casts it back.
        /// </summary>
        public void Write(ushort value, int offset) { Marshal.WriteInt16(_pointer, Check(offset, 2), (short)value); }
        public void Write(short value, int offset) { Marshal.WriteInt16(_pointer, Check(offset, 2), value); }
        public void Write(int value, int offset) { Marshal.WriteInt32(_pointer, Check(offset, 4), value); }
        public ushort ReadUShort(int offset) { return (ushort)Marshal.ReadInt16(_pointer, Check(offset, 2)); }
        public short ReadShort(int offset) { return Marshal.ReadInt16(_pointer, Check(offset, 2)); }

        public static implicit operator IntPtr(NativeBuffer buffer)
        {
            // A null buffer converts to IntPtr.Zero, and so does a disposed one, because Free
            // resets the pointer.
            return buffer == null ? IntPtr.Zero : buffer._pointer;
        }

        public void Dispose()
        {
            Free();
            // The memory is already freed, so the finalizer has nothing left to do.
            GC.SuppressFinalize(this);
        }

        void Free()
        {
            // Repeat calls return early, so Dispose and the finalizer never free the block twice.
            if (_pointer == IntPtr.Zero) return;
            Marshal.FreeHGlobal(_pointer);
            _pointer = IntPtr.Zero;
        }

        int Check(int offset, int size)
        {
            if (_pointer == IntPtr.Zero) throw new ObjectDisposedException("NativeBuffer");
            // offset + size must fit within the length, e.g. a 4-byte buffer accepts an int at
            // offset 0 but not at offset 1.
            if (offset < 0 || offset + size > _length) throw new ArgumentOutOfRangeException("offset");
            return offset;
        }
    }
}
