using System;
using System.IO;
using Daldevel.Launcher.Input;
using Daldevel.Launcher.Sessions;

namespace Daldevel.Launcher.Extensions
{
    public static class RenderedSessionExtensions
    {
        /// <summary>
        /// A copy of length items starting at index.
        /// </summary>
        public static T[] SubArray<T>(this T[] array, int index, int length)
        {
            var result = new T[length];
            Array.Copy(array, index, result, 0, length);
            return result;
        }

        public static MouseButtons ToMouseButton(this System.Windows.Input.MouseButton button)
        {
            switch (button)
            {
                case System.Windows.Input.MouseButton.Left:
                    return MouseButtons.Left;
                case System.Windows.Input.MouseButton.Right:
                    return MouseButtons.Right;
                case System.Windows.Input.MouseButton.Middle:
                    return MouseButtons.Middle;
                default:
                    return MouseButtons.None;
            }
        }

        /// <summary>
        /// Builds a WPF cursor from the session's 32bpp ARGB pixels and hot spot, through an
        /// in-memory .cur file (a 32-bit bitmap, bottom-up, with an empty AND mask).
        /// </summary>
        public static System.Windows.Input.Cursor SessionCursorToCursor(this SessionCursor cursor)
        {
            var maskStride = ((cursor.Width + 31) / 32) * 4;
            var pixelSize = cursor.Width * cursor.Height * 4;
            var maskSize = maskStride * cursor.Height;

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // ICONDIR and its one entry: type 2 is a cursor, whose entry carries the hot spot.
                writer.Write((short)0);
                writer.Write((short)2);
                writer.Write((short)1);
                writer.Write((byte)cursor.Width);
                writer.Write((byte)cursor.Height);
                writer.Write((short)0);
                writer.Write((short)cursor.HotX);
                writer.Write((short)cursor.HotY);
                writer.Write(40 + pixelSize + maskSize);
                writer.Write(22);

                // BITMAPINFOHEADER: the height counts the pixel rows and the mask rows.
                writer.Write(40);
                writer.Write(cursor.Width);
                writer.Write(cursor.Height * 2);
                writer.Write((short)1);
                writer.Write((short)32);
                writer.Write(0);
                writer.Write(pixelSize + maskSize);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);
                writer.Write(0);

                for (var row = cursor.Height - 1; row >= 0; row--)
                {
                    writer.Write(cursor.Data, row * cursor.Width * 4, cursor.Width * 4);
                }

                writer.Write(new byte[maskSize]);
                writer.Flush();
                stream.Position = 0;

                return new System.Windows.Input.Cursor(stream);
            }
        }
    }
}
