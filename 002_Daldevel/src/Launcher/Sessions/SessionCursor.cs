/*
 * Holds a cursor image as a managed byte array plus an unmanaged copy of the same bytes, together
 * with its size and hotspot. One constructor adopts an existing unmanaged buffer after copying it
 * into Data; the other allocates the unmanaged copy from a managed array. Dispose frees the
 * unmanaged memory and zeroes every field, and ToBitmap turns Data into a 32-bit ARGB bitmap.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Daldevel.Launcher.Sessions
{
    public class SessionCursor : IDisposable
    {
        public byte[] Data { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int HotX { get; private set; }
        public int HotY { get; private set; }

        internal IntPtr Handle { get; private set; }
        internal int Length { get; private set; }

        /// <summary>
        /// Takes ownership of buffer: it becomes Handle, and Dispose frees it with FreeHGlobal, so
        /// it must come from an allocation that FreeHGlobal can release.
        /// </summary>
        public SessionCursor(IntPtr buffer, int length, int width, int height, int hotX, int hotY)
        {
            var data = new byte[length];
            Marshal.Copy(buffer, data, 0, length);

            this.Initialize(data, buffer, width, height, hotX, hotY);
        }

        public SessionCursor(byte[] data, int width, int height, int hotX, int hotY)
        {
            this.Initialize(data, IntPtr.Zero, width, height, hotX, hotY);
        }

        public void Dispose()
        {
            Marshal.FreeHGlobal(this.Handle);
            
            this.Handle = IntPtr.Zero;
            this.Data = null;
            this.Length = 0;
            this.Width = 0;
            this.Height = 0;
            this.HotX = 0;
            this.HotY = 0;
        }

        /// <summary>
        /// Copies Data as one block into the locked bits. This needs 4 bytes per pixel with no row
        /// padding and at most Width*Height*4 bytes, for example 4096 for a 32 by 32 cursor. Data
        /// is null after Dispose, so call this before disposing.
        /// </summary>
        internal Bitmap ToBitmap()
        {
            var bmp = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
            var bitmapData = bmp.LockBits(new Rectangle(0, 0, Width, Height), System.Drawing.Imaging.ImageLockMode.WriteOnly, bmp.PixelFormat);
            Marshal.Copy(Data, 0, bitmapData.Scan0, Data.Length);

            bmp.UnlockBits(bitmapData);

            return bmp;
        }

        private void Initialize(byte[] data, IntPtr buffer, int width, int height, int hotX, int hotY)
        {
            this.Data = data;
            this.Length = data.Length;
            this.Width = width;
            this.Height = height;
            this.HotX = hotX;
            this.HotY = hotY;

            if (buffer == IntPtr.Zero)
            {
                this.Handle = Marshal.AllocHGlobal(data.Length);
                Marshal.Copy(this.Data, 0, this.Handle, data.Length);
            }
            else
            {
                this.Handle = buffer;
            }
        }
    }
}
