using System;
using System.Windows;
using System.Windows.Interop;
using Daldevel.Launcher.Native;

namespace Daldevel.Launcher.Utilities
{
    /// <summary>
    /// Reports the text copied to the local clipboard. It listens from the first handler on, in a
    /// message-only window of the thread that adds it (the UI thread).
    /// </summary>
    public static class ClipboardUtility
    {
        private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);
        private static HwndSource source;

        public static event ClipboardTextUpdateEventHandler OnClipboardTextUpdate
        {
            add
            {
                handlers += value;

                if (source == null)
                {
                    source = new HwndSource(new HwndSourceParameters("ClipboardUtility") { ParentWindow = HWND_MESSAGE });
                    source.AddHook(WndProc);
                    Win32.AddClipboardFormatListener(source.Handle);
                }
            }
            remove
            {
                handlers -= value;
            }
        }

        private static ClipboardTextUpdateEventHandler handlers;

        private static IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == (int)Win32.WindowMessage.WM_CLIPBOARDUPDATE && Clipboard.ContainsText())
            {
                handlers?.Invoke(Clipboard.GetText());
            }

            return IntPtr.Zero;
        }
    }
}
