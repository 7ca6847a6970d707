/*
 * Keeps reply callbacks under string request ids so the reply thread can find what the sender
 * registered. The map is concurrent and the ids come from an interlocked counter starting at 1, so
 * many threads may add and take callbacks at once.
 */
using System.Collections.Concurrent;
using System.Threading;

namespace Prironor.Api.Ufx.Comm
{
    /// <summary>
    /// 回调容器：按请求编号保存回调，应答线程取出。
    /// </summary>
    public class DelegateContainer
    {
        private int m_lastId;
        private readonly ConcurrentDictionary<string, object> m_handlers = new ConcurrentDictionary<string, object>();

        public int GetDlgID()
        {
            return Interlocked.Increment(ref m_lastId);
        }

        public void AddOnReceivedCallbackHandler(string key, object handler)
        {
            m_handlers[key] = handler;
        }

        /// <summary>
        /// 取回调，没有时为null；remove为true时一并删除。
        /// </summary>
        public object GetOnReceivedCallbackHandler(string key, bool remove)
        {
            object handler;
            // Reply rows before the last read the callback without removing it, and the last row
            // removes it, so a multi-row reply keeps its callback until the reply ends.
            if (remove)
                m_handlers.TryRemove(key, out handler);
            else
                m_handlers.TryGetValue(key, out handler);
            return handler;
        }
    }
}
