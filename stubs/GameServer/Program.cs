// Stand-in for the game's HTTP server: the command line start (dotnet run --project stubs/GameServer -- --port N [--patchables DIR]).
using System;
using System.Threading;

namespace GameHttpServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port = 8080;
            Server server = new Server();
            for (int i = 0; i + 1 < args.Length; i++)
            {
                if (args[i] == "--port" && !int.TryParse(args[i + 1], out port))
                {
                    Console.Error.WriteLine("--port needs a number");
                    return 2;
                }
                if (args[i] == "--patchables")
                    server.PatchablesFolder = args[i + 1];
            }
            server.Start(port);
            Console.WriteLine("Game server stand-in listening on " + server.Address + " (Ctrl+C to stop)");
            ManualResetEvent quit = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; quit.Set(); };
            quit.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
