/*
 * Keeps one shared command API object. Init creates it on first use with a command.dll path and
 * wires the connect callback, a later Init only reinitialises it, and ReleaseApi discards it so
 * the next Init starts over.
 */
using Prironor.Api.CmdApi.Api;
using Prironor.Api.CmdApi.Impl;
using Prironor.DataModel.Common;

namespace Prironor.Api.CmdApi.Mgr
{
    public class ClientCmdApiMgr
    {
        private ClientCmdApi m_api;
        private string m_connectCmddir;
        private static ClientCmdApiMgr m_singleton = new ClientCmdApiMgr();

        /// <summary>
        /// 获取单例
        /// </summary>
        public static ClientCmdApiMgr GetIntance()
        {
            return m_singleton;
        }

        public ClientCmdApiMgr()
        {
            // Built once, from the current directory at the moment the singleton is created.
            m_connectCmddir = System.Environment.CurrentDirectory + "\\command.dll";
        }
        
        public void Init(UserBase user, ServerConfig server, System.Action<ConnectStatus> OnRtnCmdConnected)
        {
            if (m_api == null)
            {
                m_api = new SDKCmdApiImpl(user, server, m_connectCmddir);

                // The callback is attached only when the API is first created.
                m_api.OnConnected -= OnRtnCmdConnected;
                m_api.OnConnected += OnRtnCmdConnected;
                m_api.Init();
            }
            else
            {
                m_api.Init();
            }
        }

        public ClientCmdApi GetCmdApi()
        {
            return m_api;
        }

        public void ReleaseApi()
        {
            if (m_api != null)
            {
                m_api.Release();
                m_api = null;
            }
        }
    }
}
