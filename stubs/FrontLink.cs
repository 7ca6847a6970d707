// Stand-in plumbing shared by the replacements of the native command SDK and of the T2 transport:
// the wire (one JSON object of named strings a line over TCP) and a client link to the front
// stand-in that reconnects by itself. It is not the real protocol of either product.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text.Json;
using System.Threading;

namespace Stubs
{
    public static class Wire
    {
        public static void Write(TextWriter writer, Dictionary<string, string> message)
        {
            lock (writer)
            {
                writer.WriteLine(JsonSerializer.Serialize(message));
                writer.Flush();
            }
        }

        public static Dictionary<string, string> Read(TextReader reader)
        {
            string line = reader.ReadLine();
            return line == null ? null : JsonSerializer.Deserialize<Dictionary<string, string>>(line);
        }

        /// <summary>Splits "host:port"; false when it is not of that form.</summary>
        public static bool Split(string hostPort, out string host, out int port)
        {
            int colon = hostPort?.LastIndexOf(':') ?? -1;
            host = colon > 0 ? hostPort.Substring(0, colon) : null;
            port = 0;
            return host != null && int.TryParse(hostPort.Substring(colon + 1), out port);
        }
    }

    /// <summary>
    /// A link to the front stand-in. All its events are raised on its one background thread, in
    /// the order the front sent the messages.
    /// </summary>
    public class FrontLink
    {
        public const int ConnectFailed = 4097;
        public const int ConnectionLost = 4098;

        private readonly string host;
        private readonly int port;
        private TcpClient client;
        private volatile StreamWriter writer;
        private volatile bool closed;

        public event Action Connected;
        public event Action<int> Disconnected;
        public event Action<Dictionary<string, string>> Received;

        public FrontLink(string hostPort)
        {
            if (!Wire.Split(hostPort, out host, out port))
                throw new ArgumentException("not host:port: " + hostPort);
        }

        public bool IsConnected => writer != null;

        public void Start()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        public bool Send(Dictionary<string, string> message)
        {
            StreamWriter w = writer;
            if (w == null)
                return false;
            try
            {
                Wire.Write(w, message);
                return true;
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
                return false;
            }
        }

        public void Close()
        {
            closed = true;
            client?.Dispose();
        }

        private void Run()
        {
            // A failed first attempt and a lost connection are reported once each; the link then
            // keeps trying until a front answers at the address again.
            bool reported = false;
            while (!closed)
            {
                TcpClient c = new TcpClient();
                try
                {
                    c.Connect(host, port);
                }
                catch (SocketException)
                {
                    c.Dispose();
                    if (!reported && !closed)
                        Disconnected?.Invoke(ConnectFailed);
                    reported = true;
                    Thread.Sleep(100);
                    continue;
                }
                client = c;
                if (closed)
                {
                    c.Dispose();
                    break;
                }
                writer = new StreamWriter(c.GetStream());
                reported = false;
                Connected?.Invoke();
                try
                {
                    StreamReader reader = new StreamReader(c.GetStream());
                    Dictionary<string, string> message;
                    while ((message = Wire.Read(reader)) != null)
                        Received?.Invoke(message);
                }
                catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                }
                writer = null;
                c.Dispose();
                if (!closed)
                {
                    reported = true;
                    Disconnected?.Invoke(ConnectionLost);
                }
            }
        }
    }
}
