/*
 * Declares P/Invoke bindings to the native DaldevelProtocols library, all using cdecl. The SSH
 * client calls take the IntPtr context returned by CreateContext, which Release also takes. The
 * key converter calls take the context from CreateKeyConverter, which ReleaseKeyConverter also
 * takes. Text crosses only as IntPtr, so callers marshal strings to and from native memory
 * themselves.
 */
using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    internal static class DsshNativeAPI
    {
        /// <summary>
        /// EntryPoint binds each managed name to a differently named native export, so the managed
        /// name can change freely but the EntryPoint string must match the export exactly. A
        /// mismatch raises EntryPointNotFoundException on the first call.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "DsshClientConnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern short Connect(System.IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "DsshClientAbort", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Abort(System.IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "DsshClientDisconnect", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Disconnect(System.IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "DsshClientRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Release(System.IntPtr context);

        /// <summary>
        /// isLogToTerminal is one byte, unlike a default-marshalled bool, which takes four bytes;
        /// pass 0 or 1. terminalContext is a separate native context supplied by the caller.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "DsshClientNew", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr CreateContext(System.IntPtr terminalContext, byte isLogToTerminal);

        [DllImport("DaldevelProtocols", EntryPoint = "DsshClientBreak", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr SendBreak(System.IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "DsshClientSignal", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr SendSignal(System.IntPtr context, Int32 signal);

        /// <summary>
        /// The interactive getters return pointers to native text. The managed side gets no string
        /// object, so convert each pointer with a Marshal.PtrToString method.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "SshInteractiveGetBanner", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr InteractiveGetBanner(System.IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "SshInteractiveGetName", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr InteractiveGetName(System.IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "SshInteractiveGetInstruction", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr InteractiveGetInstruction(System.IntPtr context);

        /// <summary>
        /// The prompt count bounds the index for InteractiveGetPrompt: with a count of 3, the valid
        /// indexes are 0, 1 and 2.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "SshInteractivePromptCount", CallingConvention = CallingConvention.Cdecl)]
        public static extern int InteractiveGetPromptCount(System.IntPtr context);

        /// <summary>
        /// isEcho comes back as a single byte, like the other flag parameters here.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "SshInteractiveGetPrompt", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr InteractiveGetPrompt(System.IntPtr context, int index, out byte isEcho);

        /// <summary>
        /// response is a raw pointer, so the caller must marshal the answer into native memory
        /// before the call and keep it allocated until the call returns.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "SshInteractiveAddResponse", CallingConvention = CallingConvention.Cdecl)]
        public static extern void InteractiveAddResponse(System.IntPtr context, System.IntPtr response);

        /// <summary>
        /// Starts the key converter group, whose context is separate from an SSH client context.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "KeyConverterNew", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr CreateKeyConverter();

        /// <summary>
        /// format and rounds cross as 64-bit integers. password, sourceText and sourcePassword are
        /// native string pointers the caller prepares.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "KeyConverterMakeKey", CallingConvention = CallingConvention.Cdecl)]
        public static extern int ConvertKey(
            System.IntPtr context,
            Int64 format,
            System.IntPtr password,
            Int64 rounds,
            System.IntPtr sourceText,
            System.IntPtr sourcePassword);

        /// <summary>
        /// Returns a native pointer to the key text, held by the converter context.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "KeyConverterGetKeyText", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr GetKeyText(System.IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "KeyConverterGetLogText", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr GetLogText(System.IntPtr context);

        [DllImport("DaldevelProtocols", EntryPoint = "KeyConverterRelease", CallingConvention = CallingConvention.Cdecl)]
        public static extern void ReleaseKeyConverter(System.IntPtr context);

        /// <summary>
        /// Each Supported function reads one entry of an algorithm table by index. It returns the
        /// entry's name as a native pointer and writes its deprecated mark to isDeprecated as a
        /// byte.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "SupportedAlgoKex", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr SupportedAlgoKex(Int32 index, out byte isDeprecated);

        [DllImport("DaldevelProtocols", EntryPoint = "SupportedAlgoHostKey", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr SupportedAlgoHostKey(Int32 index, out byte isDeprecated);

        [DllImport("DaldevelProtocols", EntryPoint = "SupportedAlgoCipher", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr SupportedAlgoCipher(Int32 index, out byte isDeprecated);

        [DllImport("DaldevelProtocols", EntryPoint = "SupportedAlgoMac", CallingConvention = CallingConvention.Cdecl)]
        public static extern System.IntPtr SupportedAlgoMac(Int32 index, out byte isDeprecated);
    }
}
