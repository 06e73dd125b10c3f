using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace Daldevel.Protocols
{
    /// <summary>
    /// Texts that a terminal sends one after the other, each with the delay in milliseconds that
    /// goes with it. GetSequence lays them out in one buffer for TerminalSendSequence: an Int32
    /// count of commands, then for each command its Int32 delay followed by its text as
    /// NUL-terminated UTF-8, like every other string handed to the native library.
    /// </summary>
    public class CommandSequence
    {
        readonly List<KeyValuePair<string, int>> commands = new List<KeyValuePair<string, int>>();

        public void AddCommand(string text, int delay)
        {
            commands.Add(new KeyValuePair<string, int>(text, delay));
        }

        /// <summary>
        /// The buffer comes from AllocHGlobal; the caller frees it with Marshal.FreeHGlobal.
        /// </summary>
        public IntPtr GetSequence()
        {
            List<byte[]> texts = commands.ConvertAll(command => Encoding.UTF8.GetBytes(command.Key));
            int size = sizeof(int);
            foreach (byte[] text in texts)
            {
                size += sizeof(int) + text.Length + 1;
            }

            IntPtr sequence = Marshal.AllocHGlobal(size);
            Marshal.WriteInt32(sequence, commands.Count);
            int offset = sizeof(int);
            for (int i = 0; i < commands.Count; i++)
            {
                Marshal.WriteInt32(sequence, offset, commands[i].Value);
                offset += sizeof(int);
                Marshal.Copy(texts[i], 0, sequence + offset, texts[i].Length);
                offset += texts[i].Length;
                Marshal.WriteByte(sequence, offset++, 0);
            }
            return sequence;
        }
    }
}
