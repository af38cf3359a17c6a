/*
 * Polling and free-port helpers for the socket tests.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DataCollection.Tests
{
    internal static class TestSupport
    {
        public static bool WaitFor(Func<bool> cond, int ms = 3000)
        {
            // Returns false if cond is still false after ms milliseconds.
            return SpinWait.SpinUntil(cond, ms);
        }

        /// <summary>
        /// The listener is stopped before returning, so connections to the port are refused.
        /// </summary>
        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
