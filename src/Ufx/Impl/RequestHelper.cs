/*
 * Sends one typed request. The function number comes from the request's class name, so Req338514
 * goes out as 338514, and the request's public properties become the packet fields. Each reply row
 * is unpacked into a fresh TRsp before the stored callback gets it, together with the last-row
 * flag.
 */
using System;
using Prironor.Api.Ufx.T2Conn;

namespace Prironor.Api.Ufx.Impl
{
    /// <summary>
    /// 一次UFX请求：按TReq类名所带的功能号发送，每行应答解成TRsp交给回调。
    /// </summary>
    public class RequestHelper<TReq, TRsp> where TRsp : new()
    {
        private readonly TReq m_req;
        private readonly Action<object, bool> m_callback;

        /// <param name="req">请求</param>
        /// <param name="callback">应答回调，第二个参数标记最后一行</param>
        /// <param name="timeout">应答超时（毫秒），-1不限时：本层只等不超时</param>
        /// <param name="retryTimes">重发次数，-1不重发：本层只发一次</param>
        public RequestHelper(TReq req, Action<object, bool> callback, int timeout, int retryTimes)
        {
            m_req = req;
            m_callback = callback;
        }

        /// <summary>
        /// 发送：已发送返回0，连接为空或未连接返回-1。
        /// </summary>
        public int Execute(CommunicationHelper comm)
        {
            // A null connection gives -1, the same code Send returns when the connection is not
            // up.
            if (comm == null)
                return -1;
            return comm.Send(UfxPacket.NumberOf(typeof(TReq)), UfxPacket.Pack(m_req),
                (row, isEnd) => m_callback?.Invoke(UfxPacket.Unpack<TRsp>(row), isEnd));
        }
    }
}
