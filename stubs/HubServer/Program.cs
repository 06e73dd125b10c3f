// Stand-in for the Hub server: the console program. Usage: HubServer.exe <port> [data file]
using System;
using System.IO;
using System.Threading;

namespace HubStandIn
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out var port))
            {
                Console.Error.WriteLine("Usage: HubServer.exe <port> [data file]");
                return 1;
            }

            var dataFile = Path.GetFullPath(args.Length > 1 ? args[1] : HubServer.DefaultDataFile);
            var data = HubData.Load(dataFile);
            var server = new HubServer(data);
            server.Start(port);

            Console.WriteLine($"Hub stand-in listening on {server.BaseAddress} (the Hub URL and the sign-in authority), data {dataFile}: "
                + $"{data.Users.Count} users, {data.Vaults.Count} vaults. Approve a sign-in at {server.BaseAddress}/device. Ctrl+C stops.");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
