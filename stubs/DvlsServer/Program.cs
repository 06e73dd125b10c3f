// Stand-in for the DVLS server: the console program. Usage: DvlsServer.exe <port> [data file]
using System;
using System.IO;
using System.Threading;

namespace DvlsStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: DvlsServer.exe <port> [data file]");
                return 1;
            }

            var dataFile = Path.GetFullPath(args.Length > 1 ? args[1] : DvlsServer.DefaultDataFile);
            var data = DvlsData.Load(dataFile);
            var server = new DvlsServer(data) { OutboxFile = Path.Combine(Path.GetDirectoryName(dataFile), "dvls-outbox.txt") };
            server.Start(port);

            Console.WriteLine($"DVLS stand-in listening on {server.BaseAddress} (the launcher's server URL), data {dataFile}: "
                + $"{data.Users.Count} users, {data.Entries.Count} entries. Codes and Duo requests go to the console and {server.OutboxFile}. Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
