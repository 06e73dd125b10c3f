/*
 * Owns a block of unmanaged process-heap memory and exposes an address inside it moved up to a
 * chosen alignment. Resize allocates or reallocates the block and recomputes the offset. Pointer
 * and Length describe the aligned part, and Dispose or the finalizer frees the block.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Launcher.Misc
{
    public class MemoryBuffer : IDisposable
    {
        private IntPtr ptr;
        private long offset;
        private long length;

        public MemoryBuffer(int alignment = 0)
        {
            Alignment = alignment;
        }

        ~MemoryBuffer()
        {
            Dispose();
        }

        public bool IsAllocated => ptr != IntPtr.Zero && length > 0;
        public IntPtr Pointer => (IntPtr)((long)ptr + offset);
        public int Alignment { get; }
        public long Length => length - offset;

        public void Dispose()
        {
            if (IsAllocated) {
                Marshal.FreeHGlobal(ptr);
            }

            ptr = IntPtr.Zero;
            offset = 0;
            length = 0;
        }

        public void Resize(int size)
        {
            // Alignment extra bytes are reserved so that moving the start forward to an aligned
            // address still leaves at least size usable bytes.
            length = size + Alignment;

            if (IsAllocated) {
                ptr = Marshal.ReAllocHGlobal(ptr, (IntPtr)(length));
            }
            else {
                ptr = Marshal.AllocHGlobal((IntPtr)(length));
            }

            if (Alignment > 0) {
                int t = (int)((long)ptr % Alignment);

                // Example: with Alignment 16 and a raw address whose remainder is 4, offset is 12,
                // so Pointer lies 12 bytes in and Length is size + 4.
                offset = t > 0 ? Alignment - t : 0;
            }
            else {
                offset = 0;
            }
        }

        public override string ToString()
        {
            return string.Format("Address: {0}, Alignment: {1}, Length: {2}, Internal Address: {3}, Internal Offset: {4}, Internal Length: {5}",
                                 Pointer, Alignment, Length, ptr, offset, length);
        }
    }
}
