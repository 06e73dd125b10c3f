/*
 * Declares the platform-invoke entry points of the DaldevelProtocols native library for drawing
 * the terminal and passing it input, all with the Cdecl calling convention. Create makes a paint
 * context for a window handle, and Release frees it. Most other calls take that paint context
 * together with a terminal context, and pass window message wparam and lparam values through
 * unchanged as IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    /// <summary>
    /// PInvoke access to the native rendering methods.
    /// </summary>
    internal class TerminalNativeRenderAPI
    {
        /// <summary>
        /// KeyDown, KeyUp, Char and DeadChar forward keyboard message parameters unchanged to the
        /// native code together with both contexts.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintKeyDown", CallingConvention = CallingConvention.Cdecl)]
        public static extern void KeyDown(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam, IntPtr lparam);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintKeyUp", CallingConvention = CallingConvention.Cdecl)]
        public static extern void KeyUp(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam, IntPtr lparam);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintChar", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Char(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam, IntPtr lparam);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintDeadChar", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DeadChar(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam, IntPtr lparam);

        /// <summary>
        /// isDown is a byte flag, 1 for press and 0 for release, and it is shared by the left,
        /// middle and right button calls.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintButtonLeft", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ButtonLeft(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam, IntPtr lparam,
            byte isDown);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintButtonLeftDouble", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ButtonLeftDouble(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam,
            IntPtr lparam);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintButtonMiddle", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ButtonMiddle(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam,
            IntPtr lparam, byte isDown);

        /// <summary>
        /// Unlike the other button calls, the right-button call returns an int from the native
        /// code.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintButtonRight", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ButtonRight(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam, IntPtr lparam,
            byte isDown);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintConfigCursor", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ConfigCursor(IntPtr paintContext, int cursorType, int isBlinking);

        /// <summary>
        /// fontName is marshalled with the default DllImport character set, and isBold is an int
        /// flag.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintConfigFont", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ConfigFont(IntPtr paintContext, string fontName, int fontHeight, int fontQuality,
            int isBold);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintCopySelection", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Copy(IntPtr paintContext, IntPtr terminalContext);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintCopyAll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void CopyAll(IntPtr paintContext, IntPtr terminalContext);

        /// <summary>
        /// A paint context is created per window handle. isPlayer defaults to 0 when the caller
        /// omits it.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintContextNew", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Create(IntPtr hwnd, byte isPlayer = 0);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintGetColor", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetColor(IntPtr paintContext, int colorIndex);

        /// <summary>
        /// Both contexts are needed, so the terminal context must still be alive when this is
        /// called.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintInvalidate", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Invalidate(IntPtr paintContext, IntPtr terminalContext);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintMouseMove", CallingConvention = CallingConvention.Cdecl)]
        public static extern void MouseMove(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam, IntPtr lparam);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintTimer", CallingConvention = CallingConvention.Cdecl)]
        public static extern void MouseTimer(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaint", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Paint(IntPtr paintContext, IntPtr terminalContext, IntPtr hdc, int width, int height);

        /// <summary>
        /// Returns a native pointer; its meaning and ownership depend on the native side.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintPaste", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr Paste(IntPtr paintContext, IntPtr terminalContext);

        /// <summary>
        /// Only the paint context is freed; the terminal context is released separately through
        /// TerminalNativeAPI.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintContextRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Release(IntPtr paintContext);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintScroll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Scroll(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintScrollHorizontal", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ScrollHorizontal(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintSendCodePoint", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendCodepoint(IntPtr paintContext, IntPtr terminalContext, int codePoint);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintSetColor", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetColor(IntPtr paintContext, int colorIndex, int colorIn);

        /// <summary>
        /// The delimiter string is passed as a raw pointer, so the caller marshals it and keeps it
        /// valid for the call.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintSetDelimiters", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetDelimiters(IntPtr paintContext, IntPtr delimiterString);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintSetFocus", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetFocus(IntPtr paintContext, byte isFocus);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintSetMouseType", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMouseType(IntPtr paintContext, int mouseType);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintSetScrollReset", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetScrollReset(IntPtr paintContext, int isScrollReset);

        /// <summary>
        /// Takes the pixel width and height and returns an int from the native code.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintSize", CallingConvention = CallingConvention.Cdecl)]
        public static extern int Size(IntPtr paintContext, IntPtr terminalContext, int width, int height);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintWheel", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Wheel(IntPtr paintContext, IntPtr terminalContext, IntPtr wparam,
            byte isControlDisabled);

        /// <summary>
        /// Column and row counts go in, and the matching pixel width and height come back through
        /// the out parameters.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintGetSize", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetSize(IntPtr paintContext, int columnCount, int rowCount, out int width,
            out int height);

        /// <summary>
        /// isLineEndDetect is a byte flag, 1 or 0, passed with both contexts.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalPaintSetCopyMode", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetSelectionMode(IntPtr paintContext, IntPtr terminalContext,
            byte isLineEndDetect);
    }
}
