/*
 * Hosts the HTTP API with Kestrel on the given port, wiring services and routes through
 * WebApiStartup. Start builds and starts the host and keeps it so Stop can dispose it; calling
 * Stop before Start does nothing.
 */
using System;
using System.Net;

using Microsoft.AspNetCore;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;

using Codice.Client.Api.Attributes;
using Codice.LogWrapper;

namespace Codice.Client.Api
{
    internal class RESTListener
    {
        internal RESTListener(bool bAreRemoteConnectionsAllowed, int port)
        {
            mHost = GetHost(bAreRemoteConnectionsAllowed);
            mPort = port;
        }

        internal void Start()
        {
            mLog.InfoFormat("Starting API endpoint on http://{0}:{1}", mHost, mPort);

            IHost host = Host.CreateDefaultBuilder()
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder
                    .ConfigureKestrel(serverOptions => {
                        serverOptions.Listen(mHost, mPort);
                    })
                    .UseStartup<WebApiStartup>();
                }).Build();

            // Returns once the server has started rather than blocking until shutdown.
            host.Start();

            mServer = host;
        }

        internal void Stop()
        {
            mServer?.Dispose();
        }

        static IPAddress GetHost(bool bAreRemoteConnectionsAllowed)
        {
            // With remote access off, only the loopback address is bound; with it on,
            // IPAddress.Any binds all IPv4 interfaces.
            if (!bAreRemoteConnectionsAllowed)
                return IPAddress.Loopback;

            return IPAddress.Any;
        }

        readonly IPAddress mHost;
        readonly int mPort;
        IDisposable mServer;

        static readonly ILog mLog = LogManager.GetLogger("APIListener");
    }
}
