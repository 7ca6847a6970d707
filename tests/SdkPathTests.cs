using System;
using System.Collections.Concurrent;
using System.Linq;
using Prironor.Api.CmdApi.Api;
using Prironor.Api.CmdApi.Impl;
using Prironor.Api.CmdApi.Mgr;
using Prironor.DataModel.Common;
using Prironor.DataModel.TradeCmd;
using Stubs;
using Xunit;
using static Prironor.Api.CmdApi.Tests.Replies;

namespace Prironor.Api.CmdApi.Tests
{
    /// <summary>The SDK path as a trading program runs it: ClientCmdApiMgr over SDKCmdApiImpl.</summary>
    public class SdkPathTests : IDisposable
    {
        private readonly Front front = new Front();
        /// <summary>
        /// The count is used to spot a reconnect: it reaches 2 after one stop and restart of the
        /// front.
        /// </summary>
        private readonly ConcurrentQueue<ConnectStatus> connects = new ConcurrentQueue<ConnectStatus>();
        /// <summary>
        /// Extra and Trigger go out with every create and are compared byte for byte with the
        /// fields that come back.
        /// </summary>
        private static readonly byte[] Extra = { 1, 2, 3, 4 };
        private static readonly byte[] Trigger = { 9, 8 };

        private ClientCmdApi Connect(string password = "secret")
        {
            // The third argument is the status callback. Calling Init again on the manager keeps
            // the same ClientCmdApi, as the first test checks.
            ClientCmdApiMgr.GetIntance().Init(new UserBase { AccountID = "10001", Password = password }, new ServerConfig { IP = front.Address }, connects.Enqueue);
            return ClientCmdApiMgr.GetIntance().GetCmdApi();
        }

        private static TradeCmd Create(ClientCmdApi api, long amount = 100)
        {
            // One asserts that the request returns 0 and that exactly one reply row arrives.
            return One<TradeCmd>(cb => api.ReqCreateTradeCmd(new TradeCmdParam
            {
                ExchangeType = "SH", EntrustCode = "600000", EntrustBs = '1', EntrustAmount = amount, EntrustPrice = 10.5,
                ExtraParam = Extra, ExtraParamLen = Extra.Length, TriggerExtraParam = Trigger, TriggerExtraParamLen = Trigger.Length,
            }, cb));
        }

        public void Dispose()
        {
            // The api goes first because the manager outlives this instance and would otherwise
            // still hold a link to the stopped front.
            ClientCmdApiMgr.GetIntance().ReleaseApi();
            front.Dispose();
        }

        [Fact]
        public void InitConnectsLogsInAndReinitsTheSameInstance()
        {
            ClientCmdApi api = Connect();
            // The first Init reports exactly one status, Connected, and that status carries the
            // same api object.
            ConnectStatus status = Assert.Single(connects);
            Assert.Equal(ApiStatus.Connected, status.ApiStatus);
            Assert.Equal(ConstDefine.SystemEffect.投顾交易, status.SysEffect);
            Assert.Same(api, status.api);
            // Init on an api that is already connected returns 0.
            Assert.Equal(0, api.Init());
            Connect();
            Assert.Same(api, ClientCmdApiMgr.GetIntance().GetCmdApi());
            Assert.Equal(0, Create(api).ErrorNo);
            ClientCmdApiMgr.GetIntance().ReleaseApi();
            // After ReleaseApi the manager hands out null until the next Init.
            Assert.Null(ClientCmdApiMgr.GetIntance().GetCmdApi());
        }

        [Fact]
        public void InitReturnsTheCodeWhenNoFrontAnswersOrTheAddressIsBad()
        {
            UserBase user = new UserBase { AccountID = "10001", Password = "secret" };
            // Nothing listens at a fresh free address, so Init returns FrontLink.ConnectFailed.
            // The address "no-port" has no ":port" part and returns BadFront instead.
            Assert.Equal(FrontLink.ConnectFailed, new SDKCmdApiImpl(user, new ServerConfig { IP = Front.FreeAddress() }, "").Init());
            Assert.Equal(HSCMDAPI_CLR.CSHSCmdApi.BadFront, new SDKCmdApiImpl(user, new ServerConfig { IP = "no-port" }, "").Init());
        }

        [Fact]
        public void RefusedLoginLeavesRequestsRefused()
        {
            // An empty password has the login refused. Requests still get their callback, but with
            // a nonzero ErrorNo and CmdId 0.
            TradeCmd reply = Create(Connect(password: ""));
            Assert.NotEqual(0, reply.ErrorNo);
            Assert.Equal(0, reply.CmdId);
        }

        [Fact]
        public void CreateReturnsTheNumberedCommandWithItsFields()
        {
            ClientCmdApi api = Connect();
            TradeCmd first = Create(api);
            TradeCmd second = Create(api, 300);
            // Ids start at 1 on a fresh front and rise by one per create: the first create gets 1
            // and the second gets 2.
            Assert.Equal((0, 1, 2), (first.ErrorNo, first.CmdId, second.CmdId));
            Assert.Equal(("SH", "600000", '1', 300L, 10.5), (second.ExchangeType, second.EntrustCode, second.EntrustBs, second.EntrustAmount, second.EntrustPrice));
            Assert.Equal(Extra, second.ExtraParam);
            Assert.Equal(Trigger, second.TriggerExtraParam);
            Assert.True(second.OrderDate > 20000000);
        }

        [Fact]
        public void ModifySetsVolumePriceAndExtraParams()
        {
            ClientCmdApi api = Connect();
            int cmdId = Create(api).CmdId;
            byte[] newExtra = { 7, 7, 7 };
            RspActionTradeCmdFeild reply = One<RspActionTradeCmdFeild>(cb => api.ReqActionTradeCmd(new ReqActionTradeCmdFeild
            {
                CmdID = cmdId, OrderVolume = 50, OrderPrice = 9.9, Remark = "改", ExtraParam = newExtra, ExtraParamLen = newExtra.Length,
            }, cb));
            // The reply echoes the new volume, price and remark along with the command id.
            Assert.Equal((0, cmdId, 50L, 9.9, "改"), (reply.ErrorNo, reply.CmdID, reply.OrderVolume, reply.OrderPrice, reply.Remark));
            Assert.Equal(newExtra, reply.ExtraParam);
        }

        [Fact]
        public void StatusSwitchOnAKnownAndAnUnknownCommand()
        {
            ClientCmdApi api = Connect();
            int cmdId = Create(api).CmdId;
            RspCmdStatusActionField reply = One<RspCmdStatusActionField>(cb => api.ReqCmdStatusAction(new ReqCmdStatusActionField { CmdID = cmdId, CmdRunStatus = '2' }, cb));
            Assert.Equal((0, cmdId, '2'), (reply.ErrorNo, reply.CmdID, reply.CmdRunStatus));
            // No create in this test made command 99, so the reply carries an error code and a
            // non-empty text.
            RspCmdStatusActionField unknown = One<RspCmdStatusActionField>(cb => api.ReqCmdStatusAction(new ReqCmdStatusActionField { CmdID = 99, CmdRunStatus = '2' }, cb));
            Assert.NotEqual(0, unknown.ErrorNo);
            Assert.False(string.IsNullOrEmpty(unknown.ErrorInfo));
        }

        [Fact]
        public void QueryGivesARowACommandAndFlagsOnlyTheLast()
        {
            ClientCmdApi api = Connect();
            // With no commands, the query still answers with one row, and that row has CmdId 0.
            Assert.Equal(0, One<TradeCmd>(cb => api.ReqQryTradeCmd(new ReqQryTradeCmdFeild(), cb)).CmdId);
            Create(api);
            Create(api);
            Create(api);
            // Three creates come back as three rows in creation order. Only the third row is
            // flagged as last.
            var rows = Of<TradeCmd>(cb => api.ReqQryTradeCmd(new ReqQryTradeCmdFeild(), cb));
            Assert.Equal(new[] { 1, 2, 3 }, rows.Select(r => r.Row.CmdId));
            Assert.Equal(new[] { false, false, true }, rows.Select(r => r.IsLast));
            Assert.Equal(Extra, rows[2].Row.ExtraParam);
            // With CmdID set, only that command comes back. Asking for an unknown id gives a
            // nonzero ErrorNo.
            Assert.Equal(2, One<TradeCmd>(cb => api.ReqQryTradeCmd(new ReqQryTradeCmdFeild { CmdID = 2 }, cb)).CmdId);
            Assert.NotEqual(0, One<TradeCmd>(cb => api.ReqQryTradeCmd(new ReqQryTradeCmdFeild { CmdID = 99 }, cb)).ErrorNo);
        }

        [Fact]
        public void QueryOrdersGivesTheCommandsOrder()
        {
            ClientCmdApi api = Connect();
            // As with the command query, an empty order query answers with a single row whose
            // CmdID is 0.
            Assert.Equal(0, One<TradeCmdOrder>(cb => api.ReqQryTradeCmdOrder(new ReqQryTradeCmdOrderFeild(), cb)).CmdID);
            Create(api);
            int cmdId = Create(api, 700).CmdId;
            TradeCmdOrder order = One<TradeCmdOrder>(cb => api.ReqQryTradeCmdOrder(new ReqQryTradeCmdOrderFeild { CmdID = cmdId }, cb));
            // The order carries the command's amount as OrderVolume, its code as InstrumentID, its
            // side as Direction, and the logged-in account.
            Assert.Equal((cmdId, 700, "600000", '1', "10001"), (order.CmdID, order.OrderVolume, order.InstrumentID, order.Direction, order.AccountID));
        }

        [Fact]
        public void PushesReachTheSubscriber()
        {
            ClientCmdApi api = Connect();
            var cmds = new ConcurrentQueue<TradeCmd>();
            var orders = new ConcurrentQueue<TradeCmdOrder>();
            var risks = new ConcurrentQueue<(TradeCmd, char, string)>();
            // Subscribe takes separate callbacks for commands, orders and risk notices.
            Assert.Equal(0, api.Subscribe(cmds.Enqueue, orders.Enqueue, (c, type, text) => risks.Enqueue((c, type, text))));
            int cmdId = Create(api).CmdId;
            // Pushes arrive apart from the reply, so the test polls. One create pushes one command
            // and one order.
            WaitFor(() => cmds.Count == 1 && orders.Count == 1);
            Assert.Equal(Extra, cmds.Single().ExtraParam);
            Assert.Equal(cmdId, orders.Single().CmdID);
            // An amount of 0 is refused, and the refusal also raises one risk callback with the
            // refused command, a type and a text.
            Assert.NotEqual(0, Create(api, amount: 0).ErrorNo);
            WaitFor(() => risks.Count == 1);
            (TradeCmd refused, char riskType, string riskText) = risks.Single();
            Assert.Equal(("600000", '1'), (refused.EntrustCode, riskType));
            Assert.False(string.IsNullOrEmpty(riskText));
        }

        [Fact]
        public void ReconnectLogsInAgainAndRaisesOnConnected()
        {
            ClientCmdApi api = Connect();
            // The front restarts at the same address. The connection reconnects and logs in by
            // itself, which queues a second status.
            front.Server.Stop();
            front.Server.Start(front.Address);
            WaitFor(() => connects.Count == 2);
            Assert.Equal(0, Create(api).ErrorNo);
            // After the reconnect, both requests and Init work without a new Connect.
            Assert.Equal(0, api.Init());
        }
    }
}
