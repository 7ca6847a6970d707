/*
 * Plain data for logging in and connecting: the user's account and credentials, the server address
 * kept either in IP or in named Params, and the status shown with connect and disconnect reports.
 */
using System.Collections.Generic;
using Prironor.Api.CmdApi.Api;

namespace Prironor.DataModel.Common
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserBase
    {
        public string AccountID { get; set; }
        public string Password { get; set; }
        public string BranchNo { get; set; }
        public string OpBranchNo { get; set; }
        public string OpEntrustWay { get; set; }
        public string UserToken { get; set; }
        public string OperatorNo { get; set; }
    }

    /// <summary>
    /// 服务器信息
    /// </summary>
    public class ServerConfig
    {
        /// <summary>
        /// 报盘机地址，"host:port"
        /// </summary>
        public string IP { get; set; }
        public string LicenseFile { get; set; }
        /// <summary>
        /// 命名参数
        /// </summary>
        public Dictionary<string, string> Params { get; set; } = new Dictionary<string, string>();

        /// <summary>
        /// Returns null both for a name that was never set and when Params has been replaced by
        /// null. Params starts as an empty dictionary, so a new ServerConfig answers null for every
        /// name.
        /// </summary>
        public string GetParams(string name)
        {
            return Params != null && Params.TryGetValue(name, out string value) ? value : null;
        }
    }

    public enum ApiStatus
    {
        Connected,
        DisConnected,
    }

    /// <summary>
    /// 连接状态
    /// </summary>
    public class ConnectStatus
    {
        public ClientCmdApi api { get; set; }
        public ApiStatus ApiStatus { get; set; }
        public ConstDefine.SystemEffect SysEffect { get; set; }
    }

    public static class ConstDefine
    {
        public enum SystemEffect
        {
            TradeCmdMgr,
            投顾交易,
        }
    }
}
