/*
 * Routes pushes by topic number. Subscriber stores a handler that unpacks a row into TPush, under
 * the topic read from the filter's class name, and then subscribes with the filter's fields.
 * OnPush runs that handler once InitSubscriber has attached it to the connection's push event;
 * before that, no push reaches any handler.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Prironor.Api.Ufx.T2Conn;

namespace Prironor.Api.Ufx.Impl
{
    /// <summary>
    /// 订阅：按订阅类名所带的主题号订阅，每条主推解成TPush交给回调。
    /// </summary>
    public class SubscriberHelper
    {
        private readonly CommunicationHelper m_comm;
        private readonly ConcurrentDictionary<int, Action<Dictionary<string, string>>> m_pushHandlers = new ConcurrentDictionary<int, Action<Dictionary<string, string>>>();

        public SubscriberHelper(CommunicationHelper comm)
        {
            m_comm = comm;
        }

        /// <summary>
        /// 在连接上建立订阅者
        /// </summary>
        public void InitSubscriber(string name)
        {
            // Detaching first keeps a repeated InitSubscriber from attaching OnPush twice, which
            // would deliver each push twice.
            m_comm.OnT2Push -= OnPush;
            m_comm.OnT2Push += OnPush;
        }

        /// <summary>
        /// 订阅：sub的成员为过滤条件；成功返回正的订阅号，失败返回0或负数。
        /// </summary>
        /// <param name="isReSubscribe">重连后是否重新订阅</param>
        public int Subscriber<TPush>(object sub, Action<object> callback, bool isReSubscribe) where TPush : new()
        {
            int issueType = UfxPacket.NumberOf(sub.GetType());
            // A later subscription to the same topic replaces this handler.
            m_pushHandlers[issueType] = row => callback?.Invoke(UfxPacket.Unpack<TPush>(row));
            return m_comm.Subscribe(issueType, UfxPacket.Pack(sub), isReSubscribe);
        }

        private void OnPush(int issueType, Dictionary<string, string> row)
        {
            // Pushes for a topic with no handler are dropped.
            if (m_pushHandlers.TryGetValue(issueType, out Action<Dictionary<string, string>> handler))
                handler(row);
        }
    }
}
