/*
 * Adapts a UFX T2 connection to the ClientCmdApi contract for trade commands. Init builds the
 * connection from the server parameters on a background task, creates a push subscriber once the
 * link is up, and relays connect, disconnect and heartbeat notifications as ConnectStatus events.
 * Subscribe turns Push33333 messages into TradeCmd objects. Each Req method maps a request model
 * onto a Req3385xx message, sends it through RequestHelper on T2Comm, and maps every response back
 * for the caller's callback. T2Comm and T2Suber are shared by all of these; they stay null until
 * Init's task assigns them and are null again after Release.
 */
using Prironor.Api.Ufx.Impl;
using Prironor.Api.Ufx.Request.Cmd;
using Prironor.Api.Ufx.Response.Cmd;
using Prironor.Api.Ufx.T2Conn;
using Prironor.DataModel.Common;
using Prironor.DataModel.TradeCmd;
using System;
using System.Threading.Tasks;

namespace Prironor.Api.CmdApi.Impl
{
    public class ClientCmdApiImpl : Api.ClientCmdApi
    {
        /// <summary>
        /// Server settings whose Params are copied into the UFX configuration; they are read only
        /// inside Init's background task.
        /// </summary>
        protected ServerConfig _server;

        /// <summary>
        /// Connection assigned by Init's task and cleared by Release; every request method sends
        /// through it.
        /// </summary>
        protected CommunicationHelper T2Comm;

        /// <summary>
        /// Push subscriber built on T2Comm, either by Init when the link is already up or later by
        /// OnT2Connect; Subscribe refuses to run while it is null.
        /// </summary>
        protected SubscriberHelper T2Suber;

        /// <summary>
        /// Signalled when Init's work ends, whether it succeeded or failed; as an AutoResetEvent it
        /// releases one waiter per Set and then resets itself.
        /// </summary>
        protected System.Threading.AutoResetEvent WaitEvent;

        /// <summary>
        /// Backing delegates for the three public events; the custom accessors below update them
        /// without locks, and the T2 handlers invoke them.
        /// </summary>
        private System.Action<ConnectStatus> OnConnectEvent;
        private System.Action<ConnectStatus> OnDisConnectEvent;
        private System.Action<ConnectStatus> OnHeartCalledEvent;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="user">用户信息</param>
        /// <param name="server">服务器信息</param>
        public ClientCmdApiImpl(UserBase user, ServerConfig server)
        {
            // Starts unsignalled, so a waiter blocks until Init sets it.
            WaitEvent = new System.Threading.AutoResetEvent(false);
            _server = server;
            User = user;
        }

        /// <summary>
        /// 初始化连接
        /// </summary>
        public override int Init()
        {
            // With a live connection there is nothing to build, so the event is signalled at once
            // and the existing connection and subscriber are kept.
            if (T2Comm?.IsConnected() == true)
            {
                WaitEvent.Set();
                return 0;
            }
            else
            {
                // The connection is built off the calling thread, so Init returns 0 straight away
                // whatever happens. Success or failure shows only through WaitEvent, the log and
                // the connect event.
                Task.Factory.StartNew(()=>
                {
                    UfxServerConfig cfg = new UfxServerConfig();
                    // A null _server makes the foreach throw inside the task; the continuation
                    // below logs the exception and sets WaitEvent.
                    foreach(var pair in _server?.Params)
                    {
                        cfg.AddParams(pair.Key, pair.Value);
                    }

                    // The factory is given a fixed connection name and the collected parameters,
                    // and its result replaces any earlier T2Comm.
                    T2Comm = T2Factory.Instance().GetT2Comm("SYNUFXV6", cfg);
                    // The subscriber is created here if the connection is up at this point, else
                    // by OnT2Connect once it connects.
                    if(T2Comm.IsConnected())
                    {
                        T2Suber = new SubscriberHelper(T2Comm);
                        T2Suber.InitSubscriber(T2Comm.GetT2Name());
                    }
                    //链接成功
                    T2Comm.OnT2Connect -= OnT2Connect;
                    // Removing the handler before adding it keeps it attached only once if a later
                    // Init gets back the same connection object, so one connect does not raise
                    // OnConnected twice.
                    T2Comm.OnT2Connect += OnT2Connect;

                    //断开链接
                    T2Comm.OnT2Disconnected -= OnT2Disconnected;
                    // Same remove-then-add as for the connect handler.
                    T2Comm.OnT2Disconnected += OnT2Disconnected;

                    //链接心跳
                    T2Comm.OnT2HeartCalled -= OnT2HeartCalled;
                    // Same remove-then-add, for the heartbeat handler.
                    T2Comm.OnT2HeartCalled += OnT2HeartCalled;

                    //初始化成功
                    WaitEvent.Set();
                }).ContinueWith(task =>
                {
                    //初始化失败
                    Prironor.Log.NLogger.LogBusiError("Init", task.Exception.InnerException.Message);
                    // Signalled on failure too, so a waiter is released either way; OnlyOnFaulted
                    // skips this continuation when the task succeeds.
                    WaitEvent.Set();
                }, TaskContinuationOptions.OnlyOnFaulted);
            }
            return 0;
        }

        /// <summary>
        /// 释放
        /// </summary>
        public override int Release()
        {
            // With no connection this only clears the fields.
            T2Comm?.Release();
            T2Comm = null;
            // Clearing the subscriber makes Subscribe return -1 until OnT2Connect or the next Init
            // creates a new one.
            T2Suber = null;
            return 0;
        }

        /// <summary>
        /// 连接成功
        /// </summary>
        public override event System.Action<ConnectStatus> OnConnected
        {
            // Lock-free add. Delegate.Combine builds a new invocation list from the snapshot, and
            // CompareExchange stores it only if the field still holds that snapshot. If another
            // thread changed the field in the meantime, CompareExchange returns the newer value,
            // which becomes the next snapshot, and the loop retries. Example: threads A and B both
            // read null; A stores its handler first; B's exchange returns A's handler, so B
            // combines A with B and stores that.
            add
            {
                System.Action<ConnectStatus> observed = OnConnectEvent;
                System.Action<ConnectStatus> current;
                do
                {
                    current = observed;
                    System.Action<ConnectStatus> combined = (System.Action<ConnectStatus>)System.Delegate.Combine(current, value);
                    observed = System.Threading.Interlocked.CompareExchange(ref OnConnectEvent, combined, current);
                }
                while (observed != current);
            }
            // Same retry loop using Delegate.Remove. Removing a handler that is not in the list
            // leaves the list unchanged, and removing the last one leaves the field null.
            remove
            {
                System.Action<ConnectStatus> observed = OnConnectEvent;
                System.Action<ConnectStatus> current;
                do
                {
                    current = observed;
                    System.Action<ConnectStatus> remaining = (System.Action<ConnectStatus>)System.Delegate.Remove(current, value);
                    observed = System.Threading.Interlocked.CompareExchange(ref OnConnectEvent, remaining, current);
                }
                while (observed != current);
            }
        }
        /// <summary>
        /// 断开连接
        /// </summary>
        public override event System.Action<ConnectStatus> OnDisconnected
        {
            // Same compare-and-swap add as OnConnected, applied to OnDisConnectEvent.
            add
            {
                System.Action<ConnectStatus> observed = OnDisConnectEvent;
                System.Action<ConnectStatus> current;
                do
                {
                    current = observed;
                    System.Action<ConnectStatus> combined = (System.Action<ConnectStatus>)System.Delegate.Combine(current, value);
                    observed = System.Threading.Interlocked.CompareExchange(ref OnDisConnectEvent, combined, current);
                }
                while (observed != current);
            }
            remove
            {
                System.Action<ConnectStatus> observed = OnDisConnectEvent;
                System.Action<ConnectStatus> current;
                do
                {
                    current = observed;
                    System.Action<ConnectStatus> remaining = (System.Action<ConnectStatus>)System.Delegate.Remove(current, value);
                    observed = System.Threading.Interlocked.CompareExchange(ref OnDisConnectEvent, remaining, current);
                }
                while (observed != current);
            }
        }
        /// <summary>
        /// 心跳事件
        /// </summary>
        public override event System.Action<ConnectStatus> OnHeartCalled
        {
            // Same compare-and-swap add as OnConnected, applied to OnHeartCalledEvent.
            add
            {
                System.Action<ConnectStatus> observed = OnHeartCalledEvent;
                System.Action<ConnectStatus> current;
                do
                {
                    current = observed;
                    System.Action<ConnectStatus> combined = (System.Action<ConnectStatus>)System.Delegate.Combine(current, value);
                    observed = System.Threading.Interlocked.CompareExchange(ref OnHeartCalledEvent, combined, current);
                }
                while (observed != current);
            }
            remove
            {
                System.Action<ConnectStatus> observed = OnHeartCalledEvent;
                System.Action<ConnectStatus> current;
                do
                {
                    current = observed;
                    System.Action<ConnectStatus> remaining = (System.Action<ConnectStatus>)System.Delegate.Remove(current, value);
                    observed = System.Threading.Interlocked.CompareExchange(ref OnHeartCalledEvent, remaining, current);
                }
                while (observed != current);
            }
        }

        /// <summary>
        /// T2连接成功
        /// </summary>
        private void OnT2Connect()
        {
            // The subscriber is created only if Init did not already create one, so a later
            // connect keeps using the existing subscriber.
            if (T2Suber == null)
            {
                T2Suber = new SubscriberHelper(T2Comm);
                T2Suber.InitSubscriber(T2Comm.GetT2Name());
            }
            // The null-conditional invoke reads the delegate field once, so a handler removed
            // concurrently cannot lead to a call on null.
            OnConnectEvent?.Invoke(new ConnectStatus()
            {
                api = this,
                ApiStatus = ApiStatus.Connected,
                SysEffect = ConstDefine.SystemEffect.TradeCmdMgr,
            });
        }

        /// <summary>
        /// T2断开链接
        /// </summary>
        private void OnT2Disconnected(int DiscCode)
        {
            // The disconnect code is not forwarded; listeners see only the DisConnected status.
            OnDisConnectEvent?.Invoke(new ConnectStatus()
            {
                api = this,
                ApiStatus = ApiStatus.DisConnected,
                SysEffect = ConstDefine.SystemEffect.TradeCmdMgr,
            });
        }

        /// <summary>
        /// T2链接心跳
        /// </summary>
        private void OnT2HeartCalled()
        {
            // A heartbeat status carries only the api reference; ApiStatus and SysEffect keep
            // their default values.
            OnHeartCalledEvent?.Invoke(new ConnectStatus()
            {
                api = this,
            });
        }

        /// <summary>
        /// 订阅母指令主推变化
        /// </summary>
        public override int Subscribe(Action<TradeCmd> cmdRtn, Action<TradeCmdOrder> cmdOrderRtn, Action<TradeCmd, char, string> cmdRiskRtn)
        {
            // Returns -1 when the subscriber was never created, for example when Init has not
            // finished or the server has not connected yet.
            if (T2Suber == null)
            {
                return -1;
            }

            // Collects the subscriber's return value; zero or below is treated as failure at the
            // end.
            int rc = 0;
            Sub33333 sub = new Sub33333();
            // Subscription identity and credentials all come from the User given to the
            // constructor.
            sub.BranchNo = User.BranchNo;
            sub.OpBranchNo = User.OpBranchNo;
            sub.OpEntrustWay = User.OpEntrustWay;
            sub.Password = User.Password;
            sub.FundAccount = User.AccountID;
            sub.UserToken = User.UserToken;
            sub.OperatorNo = User.OperatorNo;
            Prironor.Log.NLogger.LogBusiDebug("操作员编号：" + User.OperatorNo);
            // Each push on this subscription that is a Push33333 is mapped to a TradeCmd and
            // passed to cmdRtn; any other object is ignored.
            rc += T2Suber.Subscriber<Push33333>(sub, (rsppush) =>
            {
                if (rsppush is Push33333 push)
                {
                    TradeCmd data = new TradeCmd();
                    // Every TradeCmd built from server data in this class has IsServer set to
                    // true.
                    data.IsServer = true;

                    // The field names differ between the push and TradeCmd: StrategyID becomes
                    // ExecuteID, ExchangeID becomes ExchangeType, InstrumentID becomes
                    // EntrustCode, Direction becomes EntrustBs, and OrderVolume and OrderPrice
                    // become the entrust amount and price.
                    data.ExecuteID = push.StrategyID;
                    data.ProdAccount = push.ProdAccount;
                    data.CombiNo = push.CombiNo;
                    data.TraderId = push.TraderId;
                    data.ExchangeType = push.ExchangeID;
                    data.EntrustCode = push.InstrumentID;
                    data.EntrustBs = push.Direction;
                    data.EntrustAmount = push.OrderVolume;
                    data.EntrustPrice = push.OrderPrice;
                    // The push carries no extra parameters here, so the length is fixed at 0 and
                    // ExtraParam is left unset.
                    data.ExtraParamLen = 0;



                    data.CmdId = push.CmdID;
                    data.RunStatus = push.CmdRunStatus;
                    data.Message = "";
                    data.OrderDate = push.OrderDate;
                    data.OrderTime = push.OrderTime;
                    data.TradeAmount = push.TradeAmount;
                    data.TradePrice = push.TradePrice;
                    data.CancelAmount = push.CancelAmount;
                    cmdRtn?.Invoke(data);
                }
            }, true);

            // A result of 0 or below from Subscriber is reported as -1.
            if (rc <= 0) return -1;
            return 0;
        }

        /// <summary>
        /// 创建命令
        /// </summary>
        /// <param name="req">命令创建信息</param>
        /// <param name="callback">回调信息</param>
        public override int ReqCreateTradeCmd(TradeCmdParam req, Action<TradeCmd, bool> callback)
        {
            // Request fields are copied one to one, except that ExecuteID is sent as StrategyType.
            Req338511 op = new Req338511();

            op.UserID = req.UserID;
            op.StrategyType = req.ExecuteID;
            op.ProdAccount = req.ProdAccount;
            op.CombiNo = req.CombiNo;
            op.TraderId = req.TraderId;
            op.ExchangeType = req.ExchangeType;
            op.EntrustCode = req.EntrustCode;
            op.EntrustBs = req.EntrustBs;
            op.EntrustAmount = req.EntrustAmount;
            op.EntrustPrice = req.EntrustPrice;
            op.ExtraParam = req.ExtraParam;
            op.ExtraParamLen = req.ExtraParamLen;

            // RequestHelper sends op on T2Comm and calls the lambda with each response object.
            // isEnd is forwarded unchanged so the caller can tell which callback is the last. The
            // method returns whatever Execute returns.
            return new RequestHelper<Req338511, Rsp338511>(op, (obj, isEnd) =>
            {
                var rsp = obj as Rsp338511;
                TradeCmd data = new TradeCmd();

                // The error number and text travel with the mapped command, so the caller checks
                // ErrorNo inside the callback.
                data.ErrorNo = rsp.ErrorNo;
                data.ErrorInfo = rsp.ErrorInfo;

                data.IsServer = true;

                data.ExecuteID = rsp.StrategyType;
                data.ProdAccount = rsp.ProdAccount;
                data.TraderId = rsp.TraderId;
                data.CombiNo = rsp.CombiNo;
                data.ExchangeType = rsp.ExchangeType;
                data.EntrustCode = rsp.EntrustCode;
                data.EntrustBs = rsp.EntrustBs;
                data.EntrustAmount = rsp.EntrustAmount;
                data.EntrustPrice = rsp.EntrustPrice;
                data.ExtraParamLen = rsp.ExtraParamLen;
                data.ExtraParam = rsp.ExtraParam;


                data.CmdId = rsp.CmdId;
                data.Message = rsp.Message;
                data.InitDate = rsp.InitDate;
                data.OrderDate = rsp.OrderDate;
                data.OrderTime = rsp.OrderTime;

                // CmdStatus on the response becomes TradeCmd.RunStatus.
                data.RunStatus = rsp.CmdStatus;
                callback?.Invoke(data, isEnd);
            },
            -1, -1).Execute(T2Comm);
        }

        /// <summary>
        /// 命令操作
        /// </summary>
        /// <param name="req">命令操作信息</param>
        /// <param name="callback">回调信息</param>
        public override int ReqActionTradeCmd(ReqActionTradeCmdFeild req, Action<RspActionTradeCmdFeild, bool> callback)
        {
            // Identifies the command by CmdID and sends volume, price and extra parameters with
            // it; ExecuteID again goes out as StrategyType.
            Req338512 op = new Req338512();

            op.UserID = req.UserID;
            op.StrategyType = req.ExecuteID;
            op.CmdID = req.CmdID;
            op.OrderVolume = req.OrderVolume;
            op.OrderPrice = req.OrderPrice;
            op.ExtraParam = req.ExtraParam;
            op.ExtraParamLen = req.ExtraParamLen;

            return new RequestHelper<Req338512, Rsp338512>(op, (obj, isEnd) =>
            {
                var rsp = obj as Rsp338512;
                RspActionTradeCmdFeild data = new RspActionTradeCmdFeild();

                data.ErrorNo = rsp.ErrorNo;
                data.ErrorInfo = rsp.ErrorInfo;

                data.CmdID = rsp.CmdId;
                data.ExecuteID = rsp.StrategyType;
                data.OrderVolume = rsp.OrderVolume;
                data.OrderPrice = rsp.OrderPrice;
                // Extra parameters are echoed from the request rather than read from the response;
                // the closure keeps req alive until the callback runs.
                data.ExtraParamLen = req.ExtraParamLen;
                data.ExtraParam = req.ExtraParam;
                data.CmdRunStatus = rsp.CmdRunStatus;

                callback?.Invoke(data, isEnd);
            },
            -1, -1).Execute(T2Comm);
        }

        /// <summary>
        /// 命令操作
        /// </summary>
        /// <param name="req">命令操作信息</param>
        /// <param name="callback">回调信息</param>
        public override int ReqCmdStatusAction(ReqCmdStatusActionField req, Action<RspCmdStatusActionField, bool> callback)
        {
            Req338513 op = new Req338513();

            op.UserID = req.UserID;
            op.CmdID = req.CmdID;
            op.CmdRunStatus = req.CmdRunStatus;

            // Only the user id, command id and status are passed back to the caller.
            return new RequestHelper<Req338513, Rsp338513>(op, (obj, isEnd) =>
            {
                var rsp = obj as Rsp338513;
                RspCmdStatusActionField data = new RspCmdStatusActionField();

                data.UserID = rsp.UserID;
                data.CmdID = rsp.CmdId;
                data.CmdRunStatus = rsp.CmdStatus;


                callback?.Invoke(data, isEnd);
            },
            -1, -1).Execute(T2Comm);
        }

        /// <summary>
        /// 查询创建命令
        /// </summary>
        /// <param name="req">查询命令信息</param>
        /// <param name="callback">回调信息</param>
        public override int ReqQryTradeCmd(ReqQryTradeCmdFeild req, Action<TradeCmd, bool> callback)
        {
            // ReqNum and PositionStr are passed through unchanged along with the ids.
            Req338514 op = new Req338514();

            op.UserID = req.UserID;
            op.StrategyType = req.ExecuteID;
            op.CmdID = req.CmdID;
            op.ReqNum = req.ReqNum;
            op.PositionStr = req.PositionStr;

            // Each response object becomes a separate TradeCmd, passed to the callback with its
            // isEnd flag.
            return new RequestHelper<Req338514, Rsp338514>(op, (obj, isEnd) =>
            {
                var rsp = obj as Rsp338514;
                TradeCmd data = new TradeCmd();

                data.IsServer = true;
                data.UserID = rsp.UserID;
                data.ExecuteID = rsp.StrategyID;
                data.ProdAccount = rsp.ProdAccount;
                data.CombiNo = rsp.CombiNo;
                data.TraderId = rsp.TraderId;
                data.ExchangeType = rsp.ExchangeID;
                data.EntrustCode = rsp.InstrumentID;
                data.EntrustBs = rsp.Direction;
                data.EntrustAmount = rsp.OrderVolume;
                data.EntrustPrice = rsp.OrderPrice;
                data.ExtraParamLen = rsp.ExtraParamLen;
                data.ExtraParam = rsp.ExtraParam;

                data.CmdId = rsp.CmdID;
                data.RunStatus = rsp.CmdRunStatus;
                data.Message = "";
                data.OrderDate = rsp.OrderDate;
                data.OrderTime = rsp.OrderTime;
                data.TradeAmount = rsp.TradeAmount;
                data.TradePrice = rsp.TradePrice;
                data.CancelAmount = rsp.CancelAmount;
                callback?.Invoke(data, isEnd);
            },
            -1, -1).Execute(T2Comm);
        }
    }
}
