// Stand-in: command line of the stand-in servers (see StandInServer.cs).
// dotnet run --project stubs/StandIn -- --port 8700 --data stubs/data
using System;
using System.Threading;

namespace StandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8700;
            string data = "stubs/data";
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                if (args[i] == "--data") data = args[i + 1];
            }
            using (var server = new StandInServer(port, data))
            {
                server.Start();
                Console.WriteLine($"Stand-in servers on {server.BaseUrl} (data: {server.DataPath}); Ctrl+C to stop.");
                var stop = new ManualResetEvent(false);
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.WaitOne();
            }
        }
    }
}
