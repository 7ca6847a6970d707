/*
 * Named string parameters for a UFX connection. GetParams returns null for a name never added,
 * which CommunicationHelper turns into a 3000 ms heartbeat for HeartbeatInterval. Adding a name
 * again replaces its value.
 */
using System.Collections.Generic;

namespace Prironor.Api.Ufx.T2Conn
{
    /// <summary>
    /// UFX连接参数
    /// </summary>
    public class UfxServerConfig
    {
        /// <summary>
        /// 服务器地址，"host:port"
        /// </summary>
        public const string ServerAddress = "ServerAddress";
        /// <summary>
        /// 心跳间隔（毫秒），缺省3000
        /// </summary>
        public const string HeartbeatInterval = "HeartbeatInterval";

        private readonly Dictionary<string, string> m_params = new Dictionary<string, string>();

        public void AddParams(string name, string value)
        {
            m_params[name] = value;
        }

        public string GetParams(string name)
        {
            return m_params.TryGetValue(name, out string value) ? value : null;
        }
    }
}
