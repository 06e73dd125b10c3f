using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using Daldevel.Protocols;
using Xunit;

namespace Daldevel.Tests.Protocols
{
    public class CommandSequenceTests
    {
        [Fact]
        public void TheSequenceHoldsTheCountThenEachDelayAndItsTextAsNulTerminatedUtf8()
        {
            var sequence = new CommandSequence();
            sequence.AddCommand("ls", 0);
            sequence.AddCommand("cd /tmp/é", 500);

            byte[] expected = BitConverter.GetBytes(2)
                .Concat(BitConverter.GetBytes(0)).Concat(Encoding.UTF8.GetBytes("ls\0"))
                .Concat(BitConverter.GetBytes(500)).Concat(Encoding.UTF8.GetBytes("cd /tmp/é\0"))
                .ToArray();
            IntPtr buffer = sequence.GetSequence();
            try
            {
                var actual = new byte[expected.Length];
                Marshal.Copy(buffer, actual, 0, actual.Length);
                Assert.Equal(expected, actual);
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }
    }
}
