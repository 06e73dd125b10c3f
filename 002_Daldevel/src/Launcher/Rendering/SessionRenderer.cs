using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace Daldevel.Launcher.Rendering
{
    /// <summary>
    /// Carries the renderer's new width and height after a resize.
    /// </summary>
    public delegate void SessionRendererResizeEvent(SessionRenderer renderer, int width, int height);

    /// <summary>
    /// A renderer over a WPF bitmap: the session writes 32bpp pixels into Buffer (the bitmap's back
    /// buffer) from any thread, and each Invalidate shows the changed block. The bitmap belongs to
    /// the thread that created the renderer (the UI thread); Resize and Invalidate run there.
    /// </summary>
    public class SessionRenderer : IRenderer, IDisposable
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;

        public event BufferHandleChangedEventHandler OnBufferChanged;

        /// <summary>
        /// Raised on the UI thread with the new bitmap in place.
        /// </summary>
        public event SessionRendererResizeEvent OnResize;

        public WriteableBitmap Bitmap { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public int Stride { get; private set; }

        public IntPtr Buffer { get; private set; }

        public void Resize(int width, int height)
        {
            dispatcher.Invoke(() =>
            {
                Bitmap = new WriteableBitmap(Math.Max(width, 1), Math.Max(height, 1), 96, 96, PixelFormats.Bgr32, null);
                Width = width;
                Height = height;
                Stride = Bitmap.BackBufferStride;
                Buffer = Bitmap.BackBuffer;
                OnBufferChanged?.Invoke(Buffer);
                OnResize?.Invoke(this, width, height);
            });
        }

        public void Invalidate(int x, int y, int width, int height)
        {
            dispatcher.BeginInvoke(new Action(() =>
            {
                var bitmap = Bitmap;
                if (bitmap == null)
                {
                    return;
                }

                // Clipped to the bitmap, which may have been resized since the session wrote.
                var rect = new Int32Rect(Math.Max(0, x), Math.Max(0, y), 0, 0);
                rect.Width = Math.Max(0, Math.Min(x + width, bitmap.PixelWidth) - rect.X);
                rect.Height = Math.Max(0, Math.Min(y + height, bitmap.PixelHeight) - rect.Y);

                bitmap.Lock();
                if (rect.Width > 0 && rect.Height > 0)
                {
                    bitmap.AddDirtyRect(rect);
                }
                bitmap.Unlock();
            }));
        }

        public void Dispose()
        {
            Bitmap = null;
            Buffer = IntPtr.Zero;
        }
    }
}
