/*
 * A pixel target that sessions draw into. Buffer, Width, Height and Stride describe the memory,
 * and Stride (bytes per row) can exceed Width times the pixel size.
 */
using System;

namespace Daldevel.Launcher.Rendering
{
    public delegate void BufferHandleChangedEventHandler(IntPtr handle);

    public interface IRenderer
    {
        event BufferHandleChangedEventHandler OnBufferChanged;

        int Width { get; }

        int Height { get; }

        int Stride { get; }

        IntPtr Buffer { get; }

        void Resize(int width, int height);

        void Invalidate(int x, int y, int width, int height);
    }
}
