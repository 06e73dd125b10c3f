using System;
using System.Runtime.InteropServices;

namespace Daldevel.Protocols
{
    /// <summary>
    /// P/Invoke entry points into DaldevelProtocols for the word-highlighting search attached to a
    /// terminal context; every flag is passed as a byte.
    /// </summary>
    class SyntaxColoringNativeAPI
    {
        [DllImport("DaldevelProtocols", EntryPoint = "SyntaxSearchAddWord", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AddWord(IntPtr context, IntPtr word, Byte textColor, Byte backColor, Byte isUnderlined, Byte isComplete, Byte isCaseSensitive, Byte isRegex);

        [DllImport("DaldevelProtocols", EntryPoint = "SyntaxSearchClear", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Clear(IntPtr context);

        /// <summary>
        /// Returns the native check result, with the error and its position in the pattern handed
        /// back through the out parameters.
        /// </summary>
        [DllImport("DaldevelProtocols", EntryPoint = "SyntaxSearchIsRegexGood", CallingConvention = CallingConvention.Cdecl)]
        public static extern int IsRegexGood(IntPtr regex, out int error, out int index);
    }
}
