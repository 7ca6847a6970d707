// Stand-in for the T2 transport under the project's UFX layer, as small as that layer needs: a
// connection to the front stand-in at "host:port" with connect, disconnect and heartbeat
// callbacks, request packets whose reply rows come back by packet id, and subscriptions whose
// pushes come back by issue type. It reconnects by itself when a front starts at the address
// again. It is not the real transport's API or protocol.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Stubs
{
    public class T2Connection
    {
        private readonly FrontLink link;
        private readonly Timer heartbeat;
        private readonly List<Dictionary<string, string>> keptSubscriptions = new List<Dictionary<string, string>>();
        private int lastSubscriptionId;

        public event Action Connected;
        public event Action<int> Disconnected;
        public event Action Heartbeat;
        /// <summary>Packet id, the row (null for a reply without rows), and whether it is the last.</summary>
        public event Action<int, Dictionary<string, string>, bool> Reply;
        /// <summary>Issue type and the pushed row.</summary>
        public event Action<int, Dictionary<string, string>> Push;

        public T2Connection(string hostPort, int heartbeatMs)
        {
            link = new FrontLink(hostPort);
            link.Connected += () =>
            {
                lock (keptSubscriptions)
                    foreach (Dictionary<string, string> subscription in keptSubscriptions)
                        link.Send(subscription);
                Connected?.Invoke();
            };
            link.Disconnected += code => Disconnected?.Invoke(code);
            link.Received += OnReceived;
            heartbeat = new Timer(_ => link.Send(new Dictionary<string, string> { ["fn"] = "hb" }), null, heartbeatMs, heartbeatMs);
        }

        public bool IsConnected => link.IsConnected;

        public void Open()
        {
            link.Start();
        }

        public void Close()
        {
            heartbeat.Dispose();
            link.Close();
        }

        public bool Send(int function, int packetId, Dictionary<string, string> fields)
        {
            return link.Send(new Dictionary<string, string>(fields) { ["fn"] = function.ToString(), ["id"] = packetId.ToString() });
        }

        /// <summary>A positive subscription id when sent, -1 when not connected. A kept one is sent again on every reconnect.</summary>
        public int Subscribe(int issueType, Dictionary<string, string> filter, bool keep)
        {
            Dictionary<string, string> subscription = new Dictionary<string, string>(filter) { ["fn"] = "sub", ["issue"] = issueType.ToString() };
            if (!link.Send(subscription))
                return -1;
            if (keep)
                lock (keptSubscriptions)
                    keptSubscriptions.Add(subscription);
            return Interlocked.Increment(ref lastSubscriptionId);
        }

        private void OnReceived(Dictionary<string, string> message)
        {
            string fn = message["fn"];
            if (fn == "hb")
                Heartbeat?.Invoke();
            else if (fn == "push")
                Push?.Invoke(int.Parse(message["issue"]), message);
            else
                Reply?.Invoke(int.Parse(message["id"]), message.ContainsKey("end") ? null : message, message["last"] == "1");
        }
    }
}
