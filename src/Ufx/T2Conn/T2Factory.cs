/*
 * One process-wide factory; each GetT2Comm call builds a new CommunicationHelper, so two calls
 * with the same name open two connections.
 */
namespace Prironor.Api.Ufx.T2Conn
{
    /// <summary>
    /// T2连接工厂，进程内唯一
    /// </summary>
    public class T2Factory
    {
        private static readonly T2Factory m_instance = new T2Factory();

        public static T2Factory Instance()
        {
            return m_instance;
        }

        /// <summary>
        /// 创建名为name的连接；服务器在线时返回前已连上。
        /// </summary>
        public CommunicationHelper GetT2Comm(string name, UfxServerConfig cfg)
        {
            return new CommunicationHelper(name, cfg);
        }
    }
}
