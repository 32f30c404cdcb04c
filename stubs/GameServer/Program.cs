// Stand-in of the game's server: run it alone, on 127.0.0.1 and the port of the first argument.
using System;
using System.Threading;

namespace GameServer
{
    static class Program
    {
        static void Main(string[] args)
        {
            Server server = new Server(args.Length > 0 ? int.Parse(args[0]) : 5000);
            server.Start();
            Console.WriteLine("Game server stand-in at http://127.0.0.1:" + server.Port + "/ (Ctrl+C stops it)");

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.WaitOne();
            server.Stop();
        }
    }
}
