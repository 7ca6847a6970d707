/*
 * Bridges the program's command-API abstraction to a native command SDK. Each request method
 * converts a model object into an SDK request field, stores the caller's callback in a
 * DelegateContainer under a fresh request id, and sends the request with that id. The SDK later
 * calls back into the OnRsp methods with the same id; they look the callback up by the id's string
 * form and convert SDK fields back into model objects. Unsolicited OnRtn pushes go to the three
 * delegates set by Subscribe. Init must run before any request, because it creates the SDK object
 * and waits for the connect or disconnect callback, which also starts an automatic login.
 */
using System;
using System.Security.Cryptography;
using Prironor.DataModel.Common;
using Prironor.Api.Ufx;
using Prironor.Api.CmdApi.Api;
using HSCMDAPI_CLR;
using System.Runtime.InteropServices;
using Prironor.DataModel.TradeCmd;
using Prironor.DataModel.Rsponse;
using Prironor.Api.Ufx.Comm;
using System.Threading;
using Prironor.Log;

namespace Prironor.Api.CmdApi.Impl
{
    /// <summary>
    /// One instance plays both roles: it sends requests as a ClientCmdApi and, because Init
    /// registers it as the SDK's callback interface, it also receives the replies and pushes for
    /// those requests.
    /// </summary>
    public class SDKCmdApiImpl : ClientCmdApi, CSHSCmdSpi
    {
        /// <summary>
        /// Null until Init creates it. Every request method and OnFrontDisconnected dereference it,
        /// so calling them before Init throws a NullReferenceException.
        /// </summary>
        CSHSCmdApi cmdApi;
        /// <summary>
        /// Pending callbacks, keyed by the decimal string of a request id. A request method stores
        /// the callback under invokeId.ToString(), and the matching OnRsp method looks it up with
        /// nRequestID.ToString(), so both sides must keep the same key format.
        /// </summary>
        DelegateContainer _m_DelegateContainer;
        private ServerConfig serverConfig;
        private UserBase user;
        /// <summary>
        /// Handshake between Init and the front callbacks. If a callback sets it while nothing is
        /// waiting, it stays signaled, and the next WaitOne returns at once.
        /// </summary>
        private AutoResetEvent autoResetEvent;
        /// <summary>
        /// Written by OnFrontConnected (0) or OnFrontDisconnected (nResult) before they set the
        /// event, and read by Init after its wait succeeds, so Init sees the code of whichever
        /// callback released it.
        /// </summary>
        private int fErrorCode;
        /// <summary>
        /// Passed to the CSHSCmdApi constructor in Init. It is separate from the "FlowPath"
        /// parameter that Init reads from the server config.
        /// </summary>
        private String flowRootPath;

        /// <summary>
        /// 指令收到
        /// </summary>
        public Action<TradeCmd> RtnTradeCmd;
        /// <summary>
        /// 指令委托
        /// </summary>
        public Action<TradeCmdOrder> RtnTradeCmdOrder;
        /// <summary>
        /// 指令风控
        /// </summary>
        public Action<TradeCmd, char, string> RtnCmdRisk;

        /// <summary>
        /// Raised only from OnFrontConnected, and only with a Connected status. A disconnect does
        /// not raise it.
        /// </summary>
        public override event Action<ConnectStatus> OnConnected;

        /// <summary>
        /// 通用CMDapi构造
        /// </summary>
        /// <param name="user"></param>
        /// <param name="config"></param>
        public SDKCmdApiImpl(UserBase user, ServerConfig config, string flowPath)
        {
            // The constructor only stores settings and opens no connection. All SDK and network
            // work is deferred to Init.
            flowRootPath = flowPath;
            this.serverConfig = config;
            this.user = user;
            this.fErrorCode = 0;
            // Created unsignaled, so Init's WaitOne blocks until a front callback sets it.
            this.autoResetEvent = new AutoResetEvent(false);
            this._m_DelegateContainer = new DelegateContainer();
        }

        /// <summary>
        /// The steps run in order: create the SDK, register this object for callbacks, register the
        /// front address, start the SDK, then wait for the connection result. The first two failing
        /// calls print the SDK's message for the code and return that code at once, without
        /// waiting.
        /// </summary>
        public override int Init()
        {
            this.cmdApi = new CSHSCmdApi(flowRootPath);
            // Registration comes before RegisterFront and Init, so a connect callback fired while
            // the SDK starts already reaches this object.
            this.cmdApi.RegisterSpi(this);
            //报盘机不需要证书，可为空
            String serverIP = "tcp://" + this.serverConfig.IP;//IP带port
            int iRet = cmdApi.RegisterFront(serverIP);
            if (iRet != 0)
            {
                Console.WriteLine(cmdApi.GetApiErrorMsg(iRet));
                return iRet;
            }
            // Optional settings that are absent from the config are passed as empty strings rather
            // than null.
            iRet = cmdApi.Init(serverConfig.LicenseFile, serverConfig.GetParams("FlowPath") ?? "", serverConfig.GetParams("CACertFile") ?? "", serverConfig.GetParams("PrivateKeyFile") ?? "", serverConfig.GetParams("TrustKeyFile") ?? "");
            if (iRet != 0)
            {
                Console.WriteLine(cmdApi.GetApiErrorMsg(iRet));
                return iRet;
            }
            // Blocks up to 5000 ms for OnFrontConnected or OnFrontDisconnected to set the event.
            // On connect fErrorCode is reset to 0, so Init returns 0; on disconnect it returns the
            // code that callback stored. A timeout returns -1.
            if (autoResetEvent.WaitOne(5000))
            {
                return fErrorCode;
            }
            // A timeout does not cancel the connection. If the SDK connects later,
            // OnFrontConnected still sends the login and raises OnConnected, even though Init has
            // already returned -1.
            return -1;
        }
        /// <summary>
        /// Each call replaces all three push delegates rather than adding to them. Passing null for
        /// one silences that push, since each OnRtn handler checks for null before invoking. The
        /// method always returns 0.
        /// </summary>
        public override int Subscribe(Action<TradeCmd> cmdRtn, Action<TradeCmdOrder> cmdOrderRtn, Action<TradeCmd, char, string> cmdRiskRtn)
        {
            this.RtnTradeCmd = cmdRtn;
            this.RtnTradeCmdOrder = cmdOrderRtn;
            this.RtnCmdRisk = cmdRiskRtn;
            return 0;
        }
        /// <summary>
        /// Sends the account id and password taken from the UserBase given to the constructor.
        /// OnFrontConnected calls this automatically on every connect, and the callback receives
        /// only the error number and text. The return value is the SDK's send result, not the login
        /// outcome.
        /// </summary>
        public override int ReqLogin(Action<RspLogin> callback)
        {
            CSHSReqCmdLoginField pReqUserLogin = new CSHSReqCmdLoginField();
            pReqUserLogin.AccountID = this.user.AccountID;
            pReqUserLogin.Password = this.user.Password;
            // The callback is stored before the request is sent, so a reply that arrives at once
            // still finds it.
            int invokeId = _m_DelegateContainer.GetDlgID();
            _m_DelegateContainer.AddOnReceivedCallbackHandler(invokeId.ToString(), callback);
            return cmdApi.ReqUserLogin(pReqUserLogin, invokeId);
        }
        /// <summary>
        /// 投顾指令录入
        /// </summary>
        /// <param name="req"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public override int ReqCreateTradeCmd(TradeCmdParam req, Action<TradeCmd, bool> callback)
        {
            // Narrowing casts: each char flag is cast to sbyte, which in the default unchecked
            // context keeps only the low 8 bits, so 'B' (66) stays 66. EntrustAmount is narrowed
            // to int with an (int) cast.
            CSHSReqCmdInsertField pConvertibleInsertReqField = new CSHSReqCmdInsertField();
            pConvertibleInsertReqField.Direction = (sbyte)req.EntrustBs;
            pConvertibleInsertReqField.ExchangeID = req.ExchangeType;
            pConvertibleInsertReqField.InstrumentID = req.EntrustCode;
            pConvertibleInsertReqField.OrderPrice = req.EntrustPrice;
            pConvertibleInsertReqField.OrderVolume = (int)req.EntrustAmount;
            pConvertibleInsertReqField.TriggerID = req.TriggerID;
            pConvertibleInsertReqField.HedgeType = (sbyte)req.HedgeType;
            pConvertibleInsertReqField.OffsetFlag = (sbyte)req.EntrustKp;
            // Execution extra bytes are sent only when the length is positive and the array
            // exists. fixed pins the array so the GC cannot move it while the SDK copies
            // ExtraParamLen bytes from it, which means ExtraParamLen must not exceed the array's
            // length.
            if (req.ExtraParamLen > 0 && req.ExtraParam != null)
            {
                pConvertibleInsertReqField.ExecuteExtraParamLen = req.ExtraParamLen;
                unsafe
                {
                    fixed (byte* p = req.ExtraParam)
                        pConvertibleInsertReqField.SetExecuteParamByCopy(req.ExtraParamLen, p);
                }
            }
            else
            {
                // With no execution extra bytes, a zero length and null pointer are set
                // explicitly. ExecuteExtraParamLen is left at whatever the new field object holds.
                unsafe
                {
                    pConvertibleInsertReqField.SetExecuteParamByCopy(0, null);
                }
            }
            // Trigger extra bytes follow the same rule as the execution bytes: they are sent only
            // when the length is positive and the array is non-null, with the array pinned during
            // the copy.
            if (req.TriggerExtraParamLen > 0 && req.TriggerExtraParam != null)
            {
                pConvertibleInsertReqField.TriggerExtraParamLen = req.TriggerExtraParamLen;
                unsafe
                {
                    fixed (byte* p = req.TriggerExtraParam)
                        pConvertibleInsertReqField.SetTriggerParamByCopy(req.TriggerExtraParamLen, p);
                }
            }
            else
            {
                unsafe
                {
                    pConvertibleInsertReqField.SetTriggerParamByCopy(0, null);
                }
            }
            pConvertibleInsertReqField.ExecuteID = req.ExecuteID;
            pConvertibleInsertReqField.ProductID = req.ProductID;
            pConvertibleInsertReqField.StrategyInfo = req.StrategyInfo;
            pConvertibleInsertReqField.StrategyKey = req.StrategyKey;
            // Same register-then-send order as ReqLogin. The SDK's return code goes straight back
            // to the caller, and a nonzero code leaves the stored callback with no reply to take
            // it.
            int invokeId = _m_DelegateContainer.GetDlgID();
            _m_DelegateContainer.AddOnReceivedCallbackHandler(invokeId.ToString(), callback);
            return cmdApi.ReqCmdInsert(pConvertibleInsertReqField, invokeId);
        }
        /// <summary>
        /// 可转债投顾组合指令撤销
        /// </summary>
        /// <param name="req"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public override int ReqActionTradeCmd(ReqActionTradeCmdFeild req, Action<RspActionTradeCmdFeild, bool> callback)
        {
            // Identifies the command by CmdID and carries the new price and volume. Volume is
            // narrowed to int, and both extra byte blocks are handled exactly as in
            // ReqCreateTradeCmd.
            CSHSReqCmdActionField pCSHSReqCmdActionField = new CSHSReqCmdActionField();
            pCSHSReqCmdActionField.CmdID = req.CmdID;
            pCSHSReqCmdActionField.OrderPrice = req.OrderPrice;
            pCSHSReqCmdActionField.OrderVolume = (int)req.OrderVolume;
            if (req.ExtraParamLen > 0 && req.ExtraParam != null)
            {
                pCSHSReqCmdActionField.ExecuteExtraParamLen = req.ExtraParamLen;
                unsafe
                {
                    fixed (byte* p = req.ExtraParam)
                        pCSHSReqCmdActionField.SetExecuteParamByCopy(req.ExtraParamLen, p);
                }
            }
            else
            {
                unsafe
                {
                    pCSHSReqCmdActionField.SetExecuteParamByCopy(0, null);
                }
            }
            if (req.TriggerExtraParamLen > 0 && req.TriggerExtraParam != null)
            {
                pCSHSReqCmdActionField.TriggerExtraParamLen = req.TriggerExtraParamLen;
                unsafe
                {
                    fixed (byte* p = req.TriggerExtraParam)
                        pCSHSReqCmdActionField.SetTriggerParamByCopy(req.TriggerExtraParamLen, p);
                }
            }
            else
            {
                unsafe
                {
                    pCSHSReqCmdActionField.SetTriggerParamByCopy(0, null);
                }
            }
            // req.Remark is copied into the request's Remarks field.
            pCSHSReqCmdActionField.Remarks = req.Remark;
            pCSHSReqCmdActionField.StrategyKey = req.StrategyKey;
            pCSHSReqCmdActionField.StrategyInfo = req.StrategyInfo;
            int invokeId = _m_DelegateContainer.GetDlgID();
            _m_DelegateContainer.AddOnReceivedCallbackHandler(invokeId.ToString(), callback);
            return cmdApi.ReqCmdAction(pCSHSReqCmdActionField, invokeId);
        }
        /// <summary>
        /// 可转债投顾组合指令状态操作
        /// </summary>
        /// <param name="req"></param>
        /// <param name="callback"></param>
        /// <returns></returns>
        public override int ReqCmdStatusAction(ReqCmdStatusActionField req, Action<RspCmdStatusActionField, bool> callback)
        {
            // Carries only the command id and the requested run status, narrowed from char to
            // sbyte. The reply comes back through OnRspCmdStatusAction.
            CSHSReqCmdStatusActionField pCSHSReqCmdStatusActionField = new CSHSReqCmdStatusActionField();
            pCSHSReqCmdStatusActionField.CmdID = req.CmdID;
            pCSHSReqCmdStatusActionField.CmdRunStatus = (sbyte)req.CmdRunStatus;
            int invokeId = _m_DelegateContainer.GetDlgID();
            _m_DelegateContainer.AddOnReceivedCallbackHandler(invokeId.ToString(), callback);
            return cmdApi.ReqCmdStatusAction(pCSHSReqCmdStatusActionField, invokeId);
        }
        public override int ReqQryTradeCmd(ReqQryTradeCmdFeild req, Action<TradeCmd, bool> callback)
        {
            // Only CmdID comes from req, and TriggerID and ExecuteID are always sent as empty
            // strings. The reply may arrive as several OnRspQryCmd calls, and the same callback is
            // invoked once per call with its bIsLast flag.
            CSHSReqQryCmdField pCSHSReqQryCmdField = new CSHSReqQryCmdField();
            pCSHSReqQryCmdField.CmdID = req.CmdID;
            pCSHSReqQryCmdField.TriggerID = String.Empty;
            pCSHSReqQryCmdField.ExecuteID = String.Empty;
            int invokeId = _m_DelegateContainer.GetDlgID();
            _m_DelegateContainer.AddOnReceivedCallbackHandler(invokeId.ToString(), callback);
            return cmdApi.ReqQryCmd(pCSHSReqQryCmdField, invokeId);
        }
        public override int ReqQryTradeCmdOrder(ReqQryTradeCmdOrderFeild req, Action<TradeCmdOrder, bool> callback)
        {
            // Built the same way as ReqQryTradeCmd: only CmdID comes from req, and TriggerID and
            // ExecuteID are sent empty. Rows come back through OnRspQryCmdOrder.
            CSHSReqQryCmdOrderField pCSHSReqQryCmdOrderField = new CSHSReqQryCmdOrderField();
            pCSHSReqQryCmdOrderField.CmdID = req.CmdID;
            pCSHSReqQryCmdOrderField.TriggerID = String.Empty;
            pCSHSReqQryCmdOrderField.ExecuteID = String.Empty;
            int invokeId = _m_DelegateContainer.GetDlgID();
            _m_DelegateContainer.AddOnReceivedCallbackHandler(invokeId.ToString(), callback);
            return cmdApi.ReqQryCmdOrder(pCSHSReqQryCmdOrderField, invokeId);
        }
        /// <summary>
        /// The order is: queue the login, notify OnConnected handlers, clear the error code, then
        /// release Init. Because the event is set last, a waiting Init returns only after the login
        /// request has been sent and the handlers have run. Init's result therefore says nothing
        /// about whether the login succeeded.
        /// </summary>
        public void OnFrontConnected()
        {
            Console.WriteLine("连接上报盘机");
            // A failed login is only printed to the console. No status is raised and fErrorCode is
            // not changed.
            this.ReqLogin((rsp) =>
            {
                if (rsp.ErrorNo != 0)
                {
                    Console.WriteLine("ErrorInfo:" + rsp.ErrorInfo);
                }
            });
            if (this.OnConnected != null)
            {
                // The status names this object as its source and marks the connection as connected
                // for the system effect given here.
                this.OnConnected(new ConnectStatus
                {
                    api = this,
                    ApiStatus = ApiStatus.Connected,
                    SysEffect = DataModel.Common.ConstDefine.SystemEffect.投顾交易
                });

            }
            // A connect clears the code of an earlier disconnect, so a waiting Init returns 0.
            fErrorCode = 0;
            autoResetEvent.Set();
        }
        public void OnFrontDisconnected(int nResult)
        {
            // The code is stored before the event is set, so a disconnect that arrives while Init
            // waits makes Init return nResult. No reconnect or status event happens here.
            fErrorCode = nResult;
            Console.WriteLine("OnFrontDisconnected: 断开与报盘机连接 Error:" + cmdApi.GetApiErrorMsg(fErrorCode));
            autoResetEvent.Set();
        }
        /// <summary>
        /// The lookup passes true as its second argument whatever bIsLast is, and the callback is
        /// likewise always invoked with true. If no callback is stored for the id, or it is not an
        /// Action&lt;RspActionTradeCmdFeild, bool&gt;, the 'as' cast yields null and the reply is
        /// dropped.
        /// </summary>
        public void OnRspCmdAction(CSHSRspCmdActionField pRspCmdAction, CSHSRspInfoField pRspInfo, int nRequestID, bool bIsLast)
        {
            object obj = _m_DelegateContainer.GetOnReceivedCallbackHandler(nRequestID.ToString(), true);
            Action<RspActionTradeCmdFeild, bool> action = obj as Action<RspActionTradeCmdFeild, bool>;
            if (action != null)
            {
                RspActionTradeCmdFeild result = new RspActionTradeCmdFeild();

                result.ErrorNo = pRspInfo.ErrorID;
                result.ErrorInfo = pRspInfo.ErrorMsg;

                // Without a reply body, the callback gets a result that carries only the error
                // number and text.
                if (pRspCmdAction != null)
                {
                    result.UserID = pRspCmdAction.AccountID;
                    result.CmdID = pRspCmdAction.CmdID;
                    result.CmdRunStatus = (char)pRspCmdAction.CmdRunStatus;
                    result.OrderPrice = pRspCmdAction.OrderPrice;
                    result.OrderVolume = pRspCmdAction.OrderVolume;
                    result.Remark = pRspCmdAction.Remarks;
                    // The length is copied even when no bytes are. The bytes are copied only when
                    // the length is positive and the pointer is non-null; otherwise
                    // TriggerExtraParam keeps its default.
                    result.TriggerExtraParamLen = pRspCmdAction.TriggerExtraParamLen;
                    unsafe
                    {
                        if (pRspCmdAction.TriggerExtraParamLen > 0 && (IntPtr)pRspCmdAction.TriggerExtraParam != IntPtr.Zero)
                        {
                            result.TriggerExtraParam = CopyData(pRspCmdAction.TriggerExtraParam, pRspCmdAction.TriggerExtraParamLen);
                        }
                    }
                    // The execution extra bytes follow the same rule as the trigger bytes: the
                    // length is copied every time, the bytes only when the length is positive and
                    // the pointer is non-null.
                    result.ExtraParamLen = pRspCmdAction.ExecuteExtraParamLen;
                    unsafe
                    {
                        if (pRspCmdAction.ExecuteExtraParamLen > 0 && (IntPtr)pRspCmdAction.ExecuteExtraParam != IntPtr.Zero)
                        {
                            result.ExtraParam = CopyData(pRspCmdAction.ExecuteExtraParam, pRspCmdAction.ExecuteExtraParamLen);
                        }
                    }
                    result.StrategyKey = pRspCmdAction.StrategyKey;
                    result.StrategyInfo = pRspCmdAction.StrategyInfo;
                }
                action(result, true);
            }
        }
        /// <summary>
        /// IsServer is set before the error fields, so even a failed insert reports IsServer true.
        /// A reply body fills the result fields from the SDK insert field.
        /// </summary>
        public void OnRspCmdInsert(CSHSRspCmdInsertField pRspCmdInsert, CSHSRspInfoField pRspInfo, int nRequestID, bool bIsLast)
        {

            object obj = _m_DelegateContainer.GetOnReceivedCallbackHandler(nRequestID.ToString(), true);
            Action<TradeCmd, bool> action = obj as Action<TradeCmd, bool>;
            if (action != null)
            {
                TradeCmd result = new TradeCmd();
                result.IsServer = true;

                result.ErrorNo = pRspInfo.ErrorID;
                result.ErrorInfo = pRspInfo.ErrorMsg;

                if (pRspCmdInsert != null)
                {
                    // The single account id is copied into four fields (UserID, ProdAccount,
                    // TraderId and AccountID), and CombiNo is always empty.
                    result.UserID = pRspCmdInsert.AccountID;
                    result.ProdAccount = pRspCmdInsert.AccountID;
                    result.CombiNo = "";
                    result.TraderId = pRspCmdInsert.AccountID;
                    result.ExchangeType = pRspCmdInsert.ExchangeID;
                    result.EntrustCode = pRspCmdInsert.InstrumentID;
                    result.EntrustBs = (char)pRspCmdInsert.Direction;
                    result.EntrustKp = (char)pRspCmdInsert.OffsetFlag;
                    result.HedgeType = (char)pRspCmdInsert.HedgeType;
                    result.EntrustAmount = pRspCmdInsert.OrderVolume;
                    result.EntrustPrice = pRspCmdInsert.OrderPrice;
                    result.Remark = pRspCmdInsert.Remarks;
                    result.CmdId = pRspCmdInsert.CmdID;
                    result.OrderDate = pRspCmdInsert.OrderDate;
                    result.OrderTime = pRspCmdInsert.OrderTime;
                    result.RunStatus = (char)pRspCmdInsert.CmdRunStatus;
                    result.StrategyStatus = (char)pRspCmdInsert.StrategyStatus;
                    result.AccountID = pRspCmdInsert.AccountID;
                    result.TriggerID = pRspCmdInsert.TriggerID;
                    // The extra byte blocks follow the same rule as in OnRspCmdAction: the lengths
                    // are copied every time, the bytes only when the length is positive and the
                    // pointer is non-null.
                    result.TriggerExtraParamLen = pRspCmdInsert.TriggerExtraParamLen;
                    unsafe
                    {
                        if (pRspCmdInsert.TriggerExtraParamLen > 0 && (IntPtr)pRspCmdInsert.TriggerExtraParam != IntPtr.Zero)
                        {
                            result.TriggerExtraParam = CopyData(pRspCmdInsert.TriggerExtraParam, pRspCmdInsert.TriggerExtraParamLen);
                        }
                    }
                    result.ExtraParamLen = pRspCmdInsert.ExecuteExtraParamLen;
                    unsafe
                    {
                        if (pRspCmdInsert.ExecuteExtraParamLen > 0 && (IntPtr)pRspCmdInsert.ExecuteExtraParam != IntPtr.Zero)
                        {
                            result.ExtraParam = CopyData(pRspCmdInsert.ExecuteExtraParam, pRspCmdInsert.ExecuteExtraParamLen);
                        }
                    }
                    result.StrategyKey = pRspCmdInsert.StrategyKey;
                    result.ExecuteID = pRspCmdInsert.ExecuteID;
                    result.ProductID = pRspCmdInsert.ProductID;
                    result.StrategyInfo = pRspCmdInsert.StrategyInfo;
                }
                action(result, true);
            }
        }

        /// <summary>
        /// Copies len bytes from unmanaged memory into a new managed array, so the result outlives
        /// the SDK's buffer. For len 3 it returns a 3-byte array. A negative len makes the array
        /// allocation throw OverflowException, and every caller here checks for a positive length
        /// and a non-null pointer first.
        /// </summary>
        public static unsafe byte[] CopyData(void* data, int len)
        {
            byte[] buffer = new byte[len];
            Marshal.Copy((IntPtr)data, buffer, 0, len);
            return buffer;
        }

        /// <summary>
        /// Handles a single reply, like OnRspCmdAction: the callback is looked up with true and
        /// invoked with true.
        /// </summary>
        public void OnRspCmdStatusAction(CSHSRspCmdStatusActionField pRspCmdStatusAction, CSHSRspInfoField pRspInfo, int nRequestID, bool bIsLast)
        {
            Console.WriteLine("OnRspCmdStatusAction");

            object obj = _m_DelegateContainer.GetOnReceivedCallbackHandler(nRequestID.ToString(), true);
            Action<RspCmdStatusActionField, bool> action = obj as Action<RspCmdStatusActionField, bool>;
            if (action != null)
            {
                RspCmdStatusActionField result = new RspCmdStatusActionField();
                result.ErrorInfo = pRspInfo.ErrorMsg;
                result.ErrorNo = pRspInfo.ErrorID;

                // Without a reply body, only the error text and number reach the callback.
                if (pRspCmdStatusAction != null)
                {
                    result.UserID = pRspCmdStatusAction.AccountID;
                    result.CmdID = pRspCmdStatusAction.CmdID;
                    result.CmdRunStatus = (char)pRspCmdStatusAction.CmdRunStatus;
                }
                action(result, true);
            }
        }

        /// <summary>
        /// Unlike the single-reply handlers, the lookup passes bIsLast, so the same callback is
        /// found for every row of a multi-row answer. Each row gets a fresh TradeCmd.
        /// </summary>
        public void OnRspQryCmd(CSHSCmdField pRspQryCmd, CSHSRspInfoField pRspInfo, int nRequestID, bool bIsLast)
        {
            if (pRspQryCmd != null)
            {
                Console.WriteLine("OnRspQryCmd:" + pRspQryCmd.CmdID);
            }
            object obj = _m_DelegateContainer.GetOnReceivedCallbackHandler(nRequestID.ToString(), bIsLast);
            Action<TradeCmd, bool> action = obj as Action<TradeCmd, bool>;
            if (action != null)
            {
                TradeCmd result = new TradeCmd();
                // The error number decides the shape of the result. On success, the row is mapped
                // into the result; on failure, only the error fields are set, and bIsLast is still
                // forwarded.
                if (pRspInfo.ErrorID == 0)
                {
                    // A successful row with no body, as with an empty result, is skipped; if it is
                    // the last one, the callback still gets an empty result, so the caller learns
                    // the query has finished.
                    if (pRspQryCmd == null)
                    {
                        if (bIsLast)
                            action(result, bIsLast);
                        return;
                    }
                    // Unlike OnRspCmdInsert, this mapping does not fill UserID, ProdAccount,
                    // TraderId or CombiNo. The account appears only in AccountID.
                    result.IsServer = true;
                    result.CmdId = pRspQryCmd.CmdID;
                    result.EntrustCode = pRspQryCmd.InstrumentID;
                    result.ExchangeType = pRspQryCmd.ExchangeID;
                    result.EntrustBs = (char)pRspQryCmd.Direction;
                    result.EntrustPrice = pRspQryCmd.OrderPrice;
                    result.EntrustAmount = pRspQryCmd.OrderVolume;
                    result.TradeAmount = pRspQryCmd.TradeAmount;
                    result.TradePrice = pRspQryCmd.TradePrice;
                    result.CancelAmount = pRspQryCmd.CancelAmount;
                    result.TriggerID = pRspQryCmd.TriggerID;
                    result.TriggerExtraParamLen = pRspQryCmd.TriggerExtraParamLen;
                    unsafe
                    {
                        if (pRspQryCmd.TriggerExtraParamLen > 0 && (IntPtr)pRspQryCmd.TriggerExtraParam != IntPtr.Zero)
                        {
                            result.TriggerExtraParam = CopyData(pRspQryCmd.TriggerExtraParam, pRspQryCmd.TriggerExtraParamLen);
                        }
                    }
                    result.ExecuteID = pRspQryCmd.ExecuteID;
                    result.ExtraParamLen = pRspQryCmd.ExecuteExtraParamLen;
                    unsafe
                    {
                        if (pRspQryCmd.ExecuteExtraParamLen > 0 && (IntPtr)pRspQryCmd.ExecuteExtraParam != IntPtr.Zero)
                        {
                            result.ExtraParam = CopyData(pRspQryCmd.ExecuteExtraParam, pRspQryCmd.ExecuteExtraParamLen);
                        }
                    }
                    result.StrategyKey = pRspQryCmd.StrategyKey;
                    result.ProductID = pRspQryCmd.ProductID;
                    result.StrategyInfo = pRspQryCmd.StrategyInfo;
                    // Query rows also carry message extra bytes, which are copied under the same
                    // length-and-pointer check as the other two byte blocks.
                    result.MessageExtraParamLen = pRspQryCmd.MessageExtraParamLen;
                    unsafe
                    {
                        if (pRspQryCmd.MessageExtraParamLen > 0 && (IntPtr)pRspQryCmd.MessageExtraParam != IntPtr.Zero)
                        {
                            result.MessageExtraParam = CopyData(pRspQryCmd.MessageExtraParam, pRspQryCmd.MessageExtraParamLen);
                        }
                    }
                    result.RunStatus = (char)pRspQryCmd.CmdRunStatus;
                    result.StrategyStatus = (char)pRspQryCmd.StrategyStatus;
                    result.OrderDate = pRspQryCmd.OrderDate;
                    result.OrderTime = pRspQryCmd.OrderTime;
                    result.UpdateTime = pRspQryCmd.UpdateTime;
                    result.Message = pRspQryCmd.CmdMessage;
                    result.Remark = pRspQryCmd.Remarks;
                    result.EntrustKp = (char)pRspQryCmd.OffsetFlag;
                    result.HedgeType = (char)pRspQryCmd.HedgeType;
                    result.AccountID = pRspQryCmd.AccountID;
                    action(result, bIsLast);
                }
                else
                {
                    result.ErrorInfo = pRspInfo.ErrorMsg;
                    result.ErrorNo = pRspInfo.ErrorID;
                    action(result, bIsLast);
                }
            }
        }
        /// <summary>
        /// This is the streaming order query. Its lookup, its null-body handling and its error path
        /// mirror OnRspQryCmd, and each row becomes a fresh TradeCmdOrder.
        /// </summary>
        public void OnRspQryCmdOrder(CSHSCmdOrderField pRspQryCmdOrder, CSHSRspInfoField pRspInfo, int nRequestID, bool bIsLast)
        {
            object obj = _m_DelegateContainer.GetOnReceivedCallbackHandler(nRequestID.ToString(), bIsLast);
            Action<TradeCmdOrder, bool> action = obj as Action<TradeCmdOrder, bool>;
            if (action != null)
            {
                TradeCmdOrder result = new TradeCmdOrder();
                if (pRspInfo.ErrorID == 0)
                {
                    // A successful reply without an order body is handled as in OnRspQryCmd.
                    if (pRspQryCmdOrder == null)
                    {
                        if (bIsLast)
                            action(result, bIsLast);
                        return;
                    }
                    // Each SDK flag is cast from sbyte to char, which sign-extends, so a negative
                    // sbyte becomes a char above 0xFF00. Other fields are copied as they are.
                    result.ExchangeID = pRspQryCmdOrder.ExchangeID;
                    result.InstrumentID = pRspQryCmdOrder.InstrumentID;
                    result.OrderSysID = pRspQryCmdOrder.OrderSysID;
                    result.BrokerOrderID = pRspQryCmdOrder.BrokerOrderID;
                    result.SessionID = pRspQryCmdOrder.SessionID;
                    result.OrderRef = pRspQryCmdOrder.OrderRef;
                    result.Direction = (char)pRspQryCmdOrder.Direction;
                    result.OffsetFlag = (char)pRspQryCmdOrder.OffsetFlag;
                    result.HedgeType = (char)pRspQryCmdOrder.HedgeType;
                    result.OrderPrice = pRspQryCmdOrder.OrderPrice;
                    result.OrderVolume = pRspQryCmdOrder.OrderVolume;
                    result.OrderStatus = (char)pRspQryCmdOrder.OrderStatus;
                    result.TradeVolume = pRspQryCmdOrder.TradeVolume;
                    result.CancelVolume = pRspQryCmdOrder.CancelVolume;
                    result.TradePrice = pRspQryCmdOrder.TradePrice;
                    result.TradingDay = pRspQryCmdOrder.TradingDay;
                    result.InsertDate = pRspQryCmdOrder.InsertDate;
                    result.InsertTime = pRspQryCmdOrder.InsertTime;
                    result.ReportTime = pRspQryCmdOrder.ReportTime;
                    result.OrderCommand = pRspQryCmdOrder.OrderCommand;
                    result.MinVolume = pRspQryCmdOrder.MinVolume;
                    result.SpringPrice = pRspQryCmdOrder.SpringPrice;
                    result.SwapOrderFlag = (char)pRspQryCmdOrder.SwapOrderFlag;
                    result.ForceCloseReason = (char)pRspQryCmdOrder.ForceCloseReason;
                    result.ErrorMsg = pRspQryCmdOrder.ErrorMsg;
                    result.UnderlyingInstrID = pRspQryCmdOrder.UnderlyingInstrID;
                    result.OrderSource = (char)pRspQryCmdOrder.OrderSource;
                    result.CmdID = pRspQryCmdOrder.CmdID;
                    result.ChildCmdID = pRspQryCmdOrder.ChildCmdID;
                    result.AccountID = pRspQryCmdOrder.AccountID;
                    result.TriggerID = pRspQryCmdOrder.TriggerID;
                    result.ExecuteID = pRspQryCmdOrder.ExecuteID;
                    action(result, bIsLast);
                }
                else
                {
                    result.ErrorInfo = pRspInfo.ErrorMsg;
                    result.ErrorNo = pRspInfo.ErrorID;
                    action(result, bIsLast);
                }
            }
        }
        /// <summary>
        /// The login body in pRspUserLogin is ignored, so the callback receives only the error
        /// number and text. The callback is looked up with true, as a single reply.
        /// </summary>
        public void OnRspUserLogin(CSHSRspCmdLoginField pRspUserLogin, CSHSRspInfoField pRspInfo, int nRequestID, bool bIsLast)
        {
            Console.WriteLine("OnRspUserLogin");

            object obj = _m_DelegateContainer.GetOnReceivedCallbackHandler(nRequestID.ToString(), true);
            Action<RspLogin> action = obj as Action<RspLogin>;
            if (action != null)
            {
                RspLogin result = new RspLogin();
                result.ErrorNo = pRspInfo.ErrorID;
                result.ErrorInfo = pRspInfo.ErrorMsg;
                action(result);
            }
        }


        /// <summary>
        /// This is an unsolicited push, so no request id or stored callback is involved. A null
        /// body is logged and dropped. The mapping matches OnRspCmdInsert except that it also
        /// copies the trade, cancel and message fields.
        /// </summary>
        public void OnRtnCmdInfoEx(CSHSCmdField pRtnCmd)
        {
            if (pRtnCmd == null)
            {
                NLogger.LogBusiError("OnRtnCmdInfoEx", "pRtnCmd为空");
                return;
            }

            TradeCmd result = new TradeCmd();
            result.IsServer = true;
            result.UserID = pRtnCmd.AccountID;
            result.ProdAccount = pRtnCmd.AccountID;
            result.CombiNo = "";
            result.TraderId = pRtnCmd.AccountID;
            result.ExchangeType = pRtnCmd.ExchangeID;
            result.EntrustCode = pRtnCmd.InstrumentID;
            result.EntrustBs = (char)pRtnCmd.Direction;
            result.EntrustAmount = pRtnCmd.OrderVolume;
            result.EntrustPrice = pRtnCmd.OrderPrice;
            result.TradeAmount = pRtnCmd.TradeAmount;
            result.TradePrice = pRtnCmd.TradePrice;
            result.CancelAmount = pRtnCmd.CancelAmount;
            result.Remark = pRtnCmd.Remarks;
            result.CmdId = pRtnCmd.CmdID;
            result.RunStatus = (char)pRtnCmd.CmdRunStatus;
            result.StrategyStatus = (char)pRtnCmd.StrategyStatus;
            result.Message = pRtnCmd.CmdMessage;
            result.OrderDate = pRtnCmd.OrderDate;
            result.OrderTime = pRtnCmd.OrderTime;
            result.UpdateTime = pRtnCmd.UpdateTime;
            result.TriggerID = pRtnCmd.TriggerID;
            result.HedgeType = (char)pRtnCmd.HedgeType;
            result.EntrustKp = (char)pRtnCmd.OffsetFlag;
            result.StrategyKey = pRtnCmd.StrategyKey;
            unsafe
            {
                // Here each length is assigned only inside the copy check, so a positive length
                // with a null pointer leaves both the length and the bytes at their defaults. The
                // reply handlers above copy the length in that case.
                if (pRtnCmd.TriggerExtraParamLen > 0 && (IntPtr)pRtnCmd.TriggerExtraParam != IntPtr.Zero)
                {
                    result.TriggerExtraParamLen = pRtnCmd.TriggerExtraParamLen;
                    result.TriggerExtraParam = CopyData(pRtnCmd.TriggerExtraParam, pRtnCmd.TriggerExtraParamLen);
                }
            }
            result.ExecuteID = pRtnCmd.ExecuteID;
            result.StrategyInfo = pRtnCmd.StrategyInfo;
            result.AccountID = pRtnCmd.AccountID;
            unsafe
            {
                if (pRtnCmd.ExecuteExtraParamLen > 0 && (IntPtr)pRtnCmd.ExecuteExtraParam != IntPtr.Zero)
                {
                    result.ExtraParamLen = pRtnCmd.ExecuteExtraParamLen;
                    result.ExtraParam = CopyData(pRtnCmd.ExecuteExtraParam, pRtnCmd.ExecuteExtraParamLen);
                }
            }
            unsafe
            {
                if (pRtnCmd.MessageExtraParamLen > 0 && (IntPtr)pRtnCmd.MessageExtraParam != IntPtr.Zero)
                {
                    result.MessageExtraParamLen = pRtnCmd.MessageExtraParamLen;
                    result.MessageExtraParam = CopyData(pRtnCmd.MessageExtraParam, pRtnCmd.MessageExtraParamLen);
                }
            }

            // The push is delivered only if Subscribe has set RtnTradeCmd. Otherwise the converted
            // command is discarded.
            if (RtnTradeCmd != null)
                RtnTradeCmd(result);
        }
        /// <summary>
        /// This is an unsolicited order push, mapped field for field as in OnRspQryCmdOrder. It has
        /// no error fields, because no error info arrives with it.
        /// </summary>
        public void OnRtnCmdOrderInfoEx(CSHSCmdOrderField pRtnCmdOrder)
        {
            if (pRtnCmdOrder == null)
            {
                NLogger.LogBusiError("OnRtnCmdOrderInfoEx", "pRtnCmdOrder为空");
                return;
            }

            TradeCmdOrder result = new TradeCmdOrder();
            result.ExchangeID = pRtnCmdOrder.ExchangeID;
            result.InstrumentID = pRtnCmdOrder.InstrumentID;
            result.OrderSysID = pRtnCmdOrder.OrderSysID;
            result.BrokerOrderID = pRtnCmdOrder.BrokerOrderID;
            result.SessionID = pRtnCmdOrder.SessionID;
            result.OrderRef = pRtnCmdOrder.OrderRef;
            result.Direction = (char)pRtnCmdOrder.Direction;
            result.OffsetFlag = (char)pRtnCmdOrder.OffsetFlag;
            result.HedgeType = (char)pRtnCmdOrder.HedgeType;
            result.OrderPrice = pRtnCmdOrder.OrderPrice;
            result.OrderVolume = pRtnCmdOrder.OrderVolume;
            result.OrderStatus = (char)pRtnCmdOrder.OrderStatus;
            result.TradeVolume = pRtnCmdOrder.TradeVolume;
            result.CancelVolume = pRtnCmdOrder.CancelVolume;
            result.TradePrice = pRtnCmdOrder.TradePrice;
            result.TradingDay = pRtnCmdOrder.TradingDay;
            result.InsertDate = pRtnCmdOrder.InsertDate;
            result.InsertTime = pRtnCmdOrder.InsertTime;
            result.ReportTime = pRtnCmdOrder.ReportTime;
            result.OrderCommand = pRtnCmdOrder.OrderCommand;
            result.MinVolume = pRtnCmdOrder.MinVolume;
            result.SpringPrice = pRtnCmdOrder.SpringPrice;
            result.SwapOrderFlag = (char)pRtnCmdOrder.SwapOrderFlag;
            result.ForceCloseReason = (char)pRtnCmdOrder.ForceCloseReason;
            result.ErrorMsg = pRtnCmdOrder.ErrorMsg;
            result.UnderlyingInstrID = pRtnCmdOrder.UnderlyingInstrID;
            result.OrderSource = (char)pRtnCmdOrder.OrderSource;
            result.CmdID = pRtnCmdOrder.CmdID;
            result.ChildCmdID = pRtnCmdOrder.ChildCmdID;
            result.AccountID = pRtnCmdOrder.AccountID;
            result.TriggerID = pRtnCmdOrder.TriggerID;
            result.ExecuteID = pRtnCmdOrder.ExecuteID;

            // The push is delivered only if Subscribe has set RtnTradeCmdOrder.
            if (RtnTradeCmdOrder != null)
                RtnTradeCmdOrder(result);
        }
        /// <summary>
        /// This is a risk push. It converts the command the same way as OnRtnCmdInfoEx and hands
        /// the risk type (cast to char) and the risk text to RtnCmdRisk along with it. Only a null
        /// pCmd is logged and dropped here.
        /// </summary>
        public void OnRtnCmdRisk(CSHSCmdField pCmd, CSHSCmdRiskField pCmdRisk)
        {
            if (pCmd == null)
            {
                NLogger.LogBusiError("OnRtnCmdRisk", "pCmd为空");
                return;
            }
            TradeCmd result = new TradeCmd();
            result.IsServer = true;
            result.UserID = pCmd.AccountID;
            result.ProdAccount = pCmd.AccountID;
            result.CombiNo = "";
            result.TraderId = pCmd.AccountID;
            result.ExchangeType = pCmd.ExchangeID;
            result.EntrustCode = pCmd.InstrumentID;
            result.EntrustBs = (char)pCmd.Direction;
            result.EntrustAmount = pCmd.OrderVolume;
            result.EntrustPrice = pCmd.OrderPrice;
            result.TradeAmount = pCmd.TradeAmount;
            result.TradePrice = pCmd.TradePrice;
            result.CancelAmount = pCmd.CancelAmount;
            result.Remark = pCmd.Remarks;
            result.CmdId = pCmd.CmdID;
            result.RunStatus = (char)pCmd.CmdRunStatus;
            result.StrategyStatus = (char)pCmd.StrategyStatus;
            result.Message = pCmd.CmdMessage;
            result.OrderDate = pCmd.OrderDate;
            result.OrderTime = pCmd.OrderTime;
            result.UpdateTime = pCmd.UpdateTime;
            result.TriggerID = pCmd.TriggerID;
            result.HedgeType = (char)pCmd.HedgeType;
            result.EntrustKp = (char)pCmd.OffsetFlag;
            unsafe
            {
                if (pCmd.TriggerExtraParamLen > 0 && (IntPtr)pCmd.TriggerExtraParam != IntPtr.Zero)
                {
                    result.TriggerExtraParamLen = pCmd.TriggerExtraParamLen;
                    result.TriggerExtraParam = CopyData(pCmd.TriggerExtraParam, pCmd.TriggerExtraParamLen);
                }
            }
            result.ExecuteID = pCmd.ExecuteID;
            unsafe
            {
                if (pCmd.ExecuteExtraParamLen > 0 && (IntPtr)pCmd.ExecuteExtraParam != IntPtr.Zero)
                {
                    result.ExtraParamLen = pCmd.ExecuteExtraParamLen;
                    result.ExtraParam = CopyData(pCmd.ExecuteExtraParam, pCmd.ExecuteExtraParamLen);
                }
            }
            unsafe
            {
                if (pCmd.MessageExtraParamLen > 0 && (IntPtr)pCmd.MessageExtraParam != IntPtr.Zero)
                {
                    result.MessageExtraParamLen = pCmd.MessageExtraParamLen;
                    result.MessageExtraParam = CopyData(pCmd.MessageExtraParam, pCmd.MessageExtraParamLen);
                }
            }
            result.StrategyKey = pCmd.StrategyKey;
            result.StrategyInfo = pCmd.StrategyInfo;
            result.AccountID = pCmd.AccountID;

            // The push is delivered only if Subscribe has set RtnCmdRisk. Otherwise the converted
            // command and the risk details are discarded.
            if (RtnCmdRisk != null)
                RtnCmdRisk(result, (char)pCmdRisk.RiskType, pCmdRisk.RiskContent);
        }
    }
}
