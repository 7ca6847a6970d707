/*
 * Owns one T2Connection and turns its events into this class's events and into per-request reply
 * callbacks. Send gives each request a fresh packet id and stores the row callback under it;
 * OnReply finds that callback by id for each row and drops it on the last row. The constructor
 * opens the connection and waits up to 5 seconds for the first connect or disconnect report. After
 * Release, Send and Subscribe return -1.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Prironor.Api.Ufx.Comm;
using Stubs;

namespace Prironor.Api.Ufx.T2Conn
{
    /// <summary>
    /// T2连接：发送请求包，按包号把应答交给回调；连接、断开、心跳以事件通知。
    /// </summary>
    public class CommunicationHelper
    {
        private const int FirstConnectWaitMs = 5000;

        private readonly string m_name;
        private T2Connection m_conn;
        private readonly DelegateContainer m_callbacks = new DelegateContainer();

        public event Action OnT2Connect;
        public event Action<int> OnT2Disconnected;
        public event Action OnT2HeartCalled;
        internal event Action<int, Dictionary<string, string>> OnT2Push;

        public CommunicationHelper(string name, UfxServerConfig cfg)
        {
            m_name = name;
            // Whichever of Connected or Disconnected comes first sets this and ends the
            // constructor's wait; later reports set it again without effect.
            ManualResetEventSlim firstAnswer = new ManualResetEventSlim();
            // A missing HeartbeatInterval falls back to 3000 ms; a value that is not a number
            // makes int.Parse throw.
            m_conn = new T2Connection(cfg.GetParams(UfxServerConfig.ServerAddress), int.Parse(cfg.GetParams(UfxServerConfig.HeartbeatInterval) ?? "3000"));
            m_conn.Connected += () =>
            {
                firstAnswer.Set();
                OnT2Connect?.Invoke();
            };
            m_conn.Disconnected += code =>
            {
                firstAnswer.Set();
                OnT2Disconnected?.Invoke(code);
            };
            m_conn.Heartbeat += () => OnT2HeartCalled?.Invoke();
            m_conn.Reply += OnReply;
            m_conn.Push += (issueType, row) => OnT2Push?.Invoke(issueType, row);
            m_conn.Open();
            firstAnswer.Wait(FirstConnectWaitMs);
        }

        public bool IsConnected()
        {
            return m_conn?.IsConnected == true;
        }

        public string GetT2Name()
        {
            return m_name;
        }

        public void Release()
        {
            m_conn?.Close();
            m_conn = null;
        }

        /// <summary>
        /// 发送请求包：已发送返回0，未连接返回-1。每行应答交给onRow，第二个参数标记最后一行。
        /// </summary>
        internal int Send(int function, Dictionary<string, string> fields, Action<Dictionary<string, string>, bool> onRow)
        {
            // Reads m_conn once, so a Release running at the same time cannot null it between the
            // check and the send.
            T2Connection conn = m_conn;
            if (conn == null || !conn.IsConnected)
                return -1;
            // The callback is stored before sending so that a reply arriving before conn.Send
            // returns still finds it.
            int packetId = m_callbacks.GetDlgID();
            m_callbacks.AddOnReceivedCallbackHandler(packetId.ToString(), onRow);
            if (conn.Send(function, packetId, fields))
                return 0;
            // A failed send removes the callback, since no reply will claim it.
            m_callbacks.GetOnReceivedCallbackHandler(packetId.ToString(), true);
            return -1;
        }

        internal int Subscribe(int issueType, Dictionary<string, string> filter, bool keep)
        {
            return m_conn?.Subscribe(issueType, filter, keep) ?? -1;
        }

        private void OnReply(int packetId, Dictionary<string, string> row, bool isLast)
        {
            Action<Dictionary<string, string>, bool> onRow = m_callbacks.GetOnReceivedCallbackHandler(packetId.ToString(), isLast) as Action<Dictionary<string, string>, bool>;
            // 无行的应答（如查询结果为空）以一个空行结束，调用方由此得知应答已完
            if (row != null || isLast)
                onRow?.Invoke(row ?? new Dictionary<string, string>(), isLast);
        }
    }
}
