using System;
using System.Net;
using System.Net.Sockets;
using ValkyrieServer;

namespace Security.Tests
{
    /// <summary>
    /// Runs the Valkyrie stand-in server in-process on a free 127.0.0.1 port for one test.
    /// </summary>
    public sealed class ServerHost : IDisposable
    {
        public ServerHost()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Server = new StandInServer();
            Server.Start(port);
        }

        public StandInServer Server { get; }

        public Uri BaseUri => Server.BaseUri;

        public void Dispose() => Server.Stop();
    }
}
