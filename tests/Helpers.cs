using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Stubs;
using Xunit;

namespace Prironor.Api.CmdApi.Tests
{
    /// <summary>A front stand-in on a free loopback port, stopped on Dispose.</summary>
    public sealed class Front : IDisposable
    {
        public readonly FrontServer Server = new FrontServer();
        public readonly string Address = FreeAddress();

        public Front()
        {
            Server.Start(Address);
        }

        public static string FreeAddress()
        {
            // Port 0 makes the OS pick a free port. The probe is stopped at once so that the front
            // can bind that port.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return "127.0.0.1:" + port;
        }

        public void Dispose()
        {
            Server.Stop();
        }
    }

    public static class Replies
    {
        /// <summary>Sends a request (it must return 0) and collects its rows up to the last.</summary>
        public static List<(T Row, bool IsLast)> Of<T>(Func<Action<T, bool>, int> request)
        {
            List<(T, bool)> rows = new List<(T, bool)>();
            ManualResetEventSlim done = new ManualResetEventSlim();
            Assert.Equal(0, request((row, isLast) =>
            {
                // Rows may arrive on the connection's thread while the test thread waits, so adds
                // are locked.
                lock (rows)
                    rows.Add((row, isLast));
                if (isLast)
                    done.Set();
            }));
            Assert.True(done.Wait(5000), "no last row");
            return rows;
        }

        public static T One<T>(Func<Action<T, bool>, int> request)
        {
            return Assert.Single(Of(request)).Row;
        }

        public static void WaitFor(Func<bool> condition)
        {
            // Up to 100 checks, 50 ms apart, which is about 5 seconds. The final assert tests the
            // condition once more after the loop ends.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(50);
            Assert.True(condition());
        }
    }
}
