/*
 * Runs the stand-in for the Valkyrie web service (StandInServer) on 127.0.0.1 until the process is
 * ended. Usage: ValkyrieServer.exe [port] (default 8780).
 */
using System;
using System.Threading;

namespace ValkyrieServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8780;
            var server = new StandInServer();
            server.Start(port);
            Console.WriteLine($"Valkyrie stand-in listening on {server.BaseUri} (Ctrl+C ends it)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
