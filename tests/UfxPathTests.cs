/*
 * Runs ClientCmdApiImpl on the UFX path against a front of its own for each test, with the address
 * and a 100 ms heartbeat set through ServerConfig.Params. The constructor shows the call order:
 * Subscribe before Init returns -1, Init returns 0 before the link is up, and Subscribe is then
 * retried until it returns 0. Every test therefore starts logged in, with command pushes
 * collecting in the pushes queue. Dispose releases the api before stopping the front.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using Prironor.Api.CmdApi.Impl;
using Prironor.Api.Ufx.T2Conn;
using Prironor.DataModel.Common;
using Prironor.DataModel.TradeCmd;
using Xunit;
using static Prironor.Api.CmdApi.Tests.Replies;

namespace Prironor.Api.CmdApi.Tests
{
    /// <summary>The UFX path as a trading program runs it: ClientCmdApiImpl over Prironor.Api.Ufx.</summary>
    public class UfxPathTests : IDisposable
    {
        /// <summary>
        /// Account goes into UserID on every request, and the status switch reply echoes it back.
        /// </summary>
        private const string Account = "20001";
        private readonly Front front = new Front();
        private readonly ClientCmdApiImpl api;
        private readonly ConcurrentQueue<TradeCmd> pushes = new ConcurrentQueue<TradeCmd>();

        public UfxPathTests()
        {
            ServerConfig server = new ServerConfig();
            server.Params[UfxServerConfig.ServerAddress] = front.Address;
            // The short interval lets ConnectionEventsFollowTheFront see a heartbeat well within
            // WaitFor's 5 seconds.
            server.Params[UfxServerConfig.HeartbeatInterval] = "100";
            api = new ClientCmdApiImpl(new UserBase { AccountID = Account, Password = "secret" }, server);
            Assert.Equal(-1, api.Subscribe(pushes.Enqueue, null, null));
            Assert.Equal(0, api.Init());
            // A 0 from Init does not mean the link is up, so Subscribe is polled until the
            // connection accepts it.
            WaitFor(() => api.Subscribe(pushes.Enqueue, null, null) == 0);
        }

        public void Dispose()
        {
            api.Release();
            front.Dispose();
        }

        private TradeCmd Create(long amount = 100)
        {
            // ExecuteID and the extra bytes are sent so the tests can check that they are echoed
            // back.
            return One<TradeCmd>(cb => api.ReqCreateTradeCmd(new TradeCmdParam
            {
                UserID = Account, ExecuteID = "twap", ExchangeType = "SZ", EntrustCode = "000001", EntrustBs = '2',
                EntrustAmount = amount, EntrustPrice = 8.8, ExtraParam = new byte[] { 5, 6 }, ExtraParamLen = 2,
            }, cb));
        }

        [Fact]
        public void CreateRepliesAndPushesToTheSubscriber()
        {
            TradeCmd reply = Create();
            // The front is fresh, so the first command gets id 1.
            Assert.Equal((0, 1, "twap", "000001", '2', 100L, 8.8), (reply.ErrorNo, reply.CmdId, reply.ExecuteID, reply.EntrustCode, reply.EntrustBs, reply.EntrustAmount, reply.EntrustPrice));
            Assert.Equal(new byte[] { 5, 6 }, reply.ExtraParam);
            WaitFor(() => pushes.Count == 1);
            TradeCmd push = pushes.Single();
            Assert.Equal((1, "000001", 100L), (push.CmdId, push.EntrustCode, push.EntrustAmount));
        }

        [Fact]
        public void ModifySetsVolumeAndPrice()
        {
            int cmdId = Create().CmdId;
            RspActionTradeCmdFeild reply = One<RspActionTradeCmdFeild>(cb => api.ReqActionTradeCmd(new ReqActionTradeCmdFeild { UserID = Account, CmdID = cmdId, OrderVolume = 40, OrderPrice = 8.5 }, cb));
            Assert.Equal((0, cmdId, 40L, 8.5), (reply.ErrorNo, reply.CmdID, reply.OrderVolume, reply.OrderPrice));
            // The modify pushes the command again with amount 40. The earlier create push is still
            // queued, hence Any.
            WaitFor(() => pushes.Any(p => p.EntrustAmount == 40));
        }

        [Fact]
        public void ModifyOfAnUnknownCommandIsAnError()
        {
            // 99 is not a command this test created, so the reply has a nonzero ErrorNo and an
            // error text.
            RspActionTradeCmdFeild reply = One<RspActionTradeCmdFeild>(cb => api.ReqActionTradeCmd(new ReqActionTradeCmdFeild { UserID = Account, CmdID = 99, OrderVolume = 1 }, cb));
            Assert.NotEqual(0, reply.ErrorNo);
            Assert.False(string.IsNullOrEmpty(reply.ErrorInfo));
        }

        [Fact]
        public void StatusSwitchSetsTheRunStatus()
        {
            int cmdId = Create().CmdId;
            RspCmdStatusActionField reply = One<RspCmdStatusActionField>(cb => api.ReqCmdStatusAction(new ReqCmdStatusActionField { UserID = Account, CmdID = cmdId, CmdRunStatus = '2' }, cb));
            Assert.Equal((Account, cmdId, '2'), (reply.UserID, reply.CmdID, reply.CmdRunStatus));
        }

        [Fact]
        public void QueryPagesByReqNumAndPositionStr()
        {
            Create(100);
            Create(200);
            Create(300);
            // First asks for one row per page, starting after PositionStr. Traced: "" gives
            // command 1 with amount 100, "1" gives command 2 with amount 200, and "3" is past the
            // last command, which gives a single empty row with CmdId 0.
            TradeCmd First(string position) => One<TradeCmd>(cb => api.ReqQryTradeCmd(new ReqQryTradeCmdFeild { UserID = Account, ReqNum = 1, PositionStr = position }, cb));
            Assert.Equal((1, 100L), (First("").CmdId, First("").EntrustAmount));
            TradeCmd second = First("1");
            Assert.Equal((2, 200L, Account), (second.CmdId, second.EntrustAmount, second.UserID));
            Assert.Equal(new byte[] { 5, 6 }, second.ExtraParam);
            Assert.Equal(0, First("3").CmdId);
            // Without ReqNum all three rows come back, with only the last flagged.
            var all = Of<TradeCmd>(cb => api.ReqQryTradeCmd(new ReqQryTradeCmdFeild { UserID = Account }, cb));
            Assert.Equal(new[] { (1, false), (2, false), (3, true) }, all.Select(r => (r.Row.CmdId, r.IsLast)));
        }

        [Fact]
        public void ConnectionEventsFollowTheFront()
        {
            var events = new ConcurrentQueue<ApiStatus?>();
            // Heartbeats queue null and the other two events queue their status, so one queue
            // records all three kinds in order.
            api.OnHeartCalled += s => events.Enqueue(null);
            api.OnDisconnected += s => events.Enqueue(s.ApiStatus);
            api.OnConnected += s => events.Enqueue(s.ApiStatus);
            // Waiting for a heartbeat first makes sure the link is up before the front is stopped.
            WaitFor(() => events.Contains(null));
            front.Server.Stop();
            WaitFor(() => events.Contains(ApiStatus.DisConnected));
            front.Server.Start(front.Address);
            WaitFor(() => events.Contains(ApiStatus.Connected));
            Assert.Equal(0, Create().ErrorNo);
        }

        /// <summary>
        /// Exposes the protected WaitEvent so the test can check that Init's startup has finished,
        /// allowing up to 5 seconds.
        /// </summary>
        private sealed class Waiting : ClientCmdApiImpl
        {
            public Waiting(ServerConfig server) : base(new UserBase { AccountID = Account, Password = "secret" }, server) { }

            public bool InitDone() => WaitEvent.WaitOne(5000);
        }

        [Fact]
        public void InitEndsOnAMissingAddressAndSubscribesWhenTheServerComesLate()
        {
            // Without ServerAddress, Init still returns 0 and its startup ends, but every request
            // returns -1.
            Waiting noAddress = new Waiting(new ServerConfig());
            Assert.Equal(0, noAddress.Init());
            Assert.True(noAddress.InitDone());
            Assert.Equal(-1, noAddress.ReqQryTradeCmd(new ReqQryTradeCmdFeild(), (c, last) => { }));

            // The front is stopped before Init, so nothing answers at first. Once the front
            // starts, the connection comes up by itself and Subscribe returns 0.
            front.Server.Stop();
            ServerConfig server = new ServerConfig();
            server.Params[UfxServerConfig.ServerAddress] = front.Address;
            Waiting late = new Waiting(server);
            Assert.Equal(0, late.Init());
            Assert.True(late.InitDone());
            front.Server.Start(front.Address);
            WaitFor(() => late.Subscribe(pushes.Enqueue, null, null) == 0);
            // Dispose releases only api, so this instance is released here.
            late.Release();
        }

        [Fact]
        public void RequestsAfterReleaseReturnMinusOne()
        {
            // Release returns 0, and any request after it returns -1.
            Assert.Equal(0, api.Release());
            Assert.Equal(-1, api.ReqQryTradeCmd(new ReqQryTradeCmdFeild(), (c, last) => { }));
        }
    }
}
