// Stand-in for the game server, as a program: dotnet run --project stubs/GameServer -- [dataDir] [port]
using System;
using System.IO;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var dataDir = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "data");
            var port = args.Length > 1 ? int.Parse(args[1]) : 8765;
            var server = new StubServer(dataDir, port).Start();
            Console.WriteLine("Game server stand-in on " + server.BaseUrl + " serving " + server.DataDir + " (Ctrl+C stops)");
            var done = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
            done.Wait();
            server.Stop();
        }
    }
}
