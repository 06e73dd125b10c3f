/*
 * Declares cdecl P/Invoke bindings into the DaldevelProtocols library for a terminal context,
 * covering text access, input, mouse, sizing, grouping, recording and lifecycle. Every call after
 * CreateContext takes the IntPtr it returns, and Release frees it. Flags go over as Byte rather
 * than bool, since bool would marshal as a four-byte Win32 BOOL by default. Strings go over as
 * IntPtr, so callers build and free the native copies themselves.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows;

namespace Daldevel.Protocols
{
    internal class TerminalNativeAPI
    {
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalClearScrollback", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ClearScrollback(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalLockText", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Lock(IntPtr context, Byte isAll, out int headDeleteCount, out int charIndex);

        /// <summary>
        /// text and attributes come back as raw native pointers that this binding does not copy;
        /// the character count and byte size are reported separately.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalGetText", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte GetLine(IntPtr context, out IntPtr text, out IntPtr attributes, out int charCount, out int textSize);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalGetCursor", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetCursor(IntPtr context, out uint offset, out uint lineOffset);

        /// <summary>
        /// Returns the context that SyntaxColoringNativeAPI calls take, obtained from this terminal
        /// context.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalGetSyntaxSearchContext", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetSyntaxColoringContext(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalUnlockText", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Unlock(IntPtr context);

        /// <summary>
        /// text is passed as a pointer with an explicit byte count, so the caller owns the native
        /// buffer. Key details travel alongside it as isNumPad, modifiers and keyCode.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalSend", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte Send(IntPtr context, IntPtr text, int textSize, Byte isNumPad, Byte modifiers, int keyCode);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalJoinGroup", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte JoinGroup(IntPtr context, int group);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalLeaveGroup", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte LeaveGroup(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalSendPaste", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte Paste(IntPtr context, IntPtr text);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalWantsMouse", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte WantsMouse(IntPtr context, Byte mouseEvent);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalSendMouse", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte SendMouse(IntPtr context, Byte button, Byte mouseEvent, int column, int row);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalSetSize", CallingConvention = CallingConvention.Cdecl)]
        public static extern Byte SetSize(IntPtr context, int width, int height);

        /// <summary>
        /// The file path is an IntPtr, so the caller converts it to a native string and frees it.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalStartRecording", CallingConvention = CallingConvention.Cdecl)]
        public static extern int RecordStart(IntPtr context, IntPtr recordFilePath);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalStopRecording", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RecordStop(IntPtr context);

        /// <summary>
        /// The delegate reaches native code only as a function pointer, so the caller must keep it
        /// reachable for as long as the context can call it, as TftpClient does with its static
        /// callback field.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "TerminalNew", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr CreateContext(UInt16 handle, CallbackFromNative callback);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Release(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalReset", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Reset(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalConfig", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Config(IntPtr context);


        [DllImport("DaldevelProtocols", EntryPoint = "TerminalLockRecordData", CallingConvention = CallingConvention.Cdecl)]
        public static extern Int64 LockRecordData(IntPtr context, out IntPtr data, out int size);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalUnlockRecordData", CallingConvention = CallingConvention.Cdecl)]
        public static extern void UnlockRecordData(IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "TerminalSendSequence", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SendSequence(IntPtr context, IntPtr sequence);

        /// <summary>
        /// Uses the default sequential layout: a 32-bit flags word, then the background colour
        /// byte, then the text colour byte, in that order.
        /// </summary>
        public struct Attribute
        {
            public uint flags;
            public byte backColor;
            public byte textColor;
        };
    }
}
