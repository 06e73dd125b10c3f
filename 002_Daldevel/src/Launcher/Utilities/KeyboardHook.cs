using System;
using System.Diagnostics;
using Daldevel.Launcher.Native;

namespace Daldevel.Launcher.Utilities
{
    /// <summary>
    /// Raised for every key event of the system; a handler that clears callNextHook swallows the
    /// key.
    /// </summary>
    public delegate void KeyboardHookEventHandler(int nCode, IntPtr wParam, IntPtr lParam, ref bool callNextHook);

    /// <summary>
    /// The low-level keyboard hook of the process, installed when the first handler is added and
    /// removed with the last one. It must be added on a thread that pumps messages (the UI thread).
    /// </summary>
    public static class KeyboardHook
    {
        private static readonly Win32.LowLevelKeyboardProc hookProc = HookProc;
        private static KeyboardHookEventHandler handlers;
        private static IntPtr hook;

        public static event KeyboardHookEventHandler OnMessage
        {
            add
            {
                handlers += value;

                if (hook == IntPtr.Zero)
                {
                    using (var module = Process.GetCurrentProcess().MainModule)
                    {
                        hook = Win32.SetWindowsHookEx(Win32.WH_KEYBOARD_LL, hookProc, Win32.GetModuleHandle(module.ModuleName), 0);
                    }
                }
            }
            remove
            {
                handlers -= value;

                if (handlers == null && hook != IntPtr.Zero)
                {
                    Win32.UnhookWindowsHookEx(hook);
                    hook = IntPtr.Zero;
                }
            }
        }

        private static IntPtr HookProc(int nCode, IntPtr wParam, IntPtr lParam)
        {
            var callNextHook = true;

            // Only HC_ACTION (0) carries a key; other codes go straight to the next hook.
            if (nCode == 0)
            {
                handlers?.Invoke(nCode, wParam, lParam, ref callNextHook);
            }

            return callNextHook ? Win32.CallNextHookEx(hook, nCode, wParam, lParam) : new IntPtr(1);
        }
    }
}
