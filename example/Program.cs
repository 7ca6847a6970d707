// 示例：交易程序如何使用指令API。先在给定地址（缺省127.0.0.1:17001）起报盘机替身，
// 再走SDK路径（ClientCmdApiMgr）和UFX路径（ClientCmdApiImpl），打印收到的每个回调。
using System;
using System.Linq;
using System.Text;
using System.Threading;
using Prironor.Api.CmdApi.Impl;
using Prironor.Api.CmdApi.Mgr;
using Prironor.Api.Ufx.T2Conn;
using Prironor.DataModel.Common;
using Prironor.DataModel.TradeCmd;
using Stubs;

// Starts a front server at the address given as the first argument. It then drives the UFX client
// (ClientCmdApiImpl), and afterwards the SDK client (ClientCmdApiMgr and SDKCmdApiImpl), through
// create, modify, status, query, restart and release calls, printing each return code and
// callback. Call and Reply work together through the replied event: Call issues a request and
// waits, and the callback that gets the last row of the reply sets the event. The front is stopped
// and started again partway through each path, and stopped once more at the end.
string address = args.Length > 0 ? args[0] : "127.0.0.1:17001";
FrontServer front = new FrontServer();
front.Start(address);
// Auto reset: each Set releases one WaitOne and then clears, so the last row of one reply ends the
// wait of one Call.
AutoResetEvent replied = new AutoResetEvent(false);

// Prints public properties as Name=Value. It leaves out nulls, empty strings and value-type
// defaults such as 0, '\0' and false, and decodes byte[] as UTF-8 text. For a reply with CmdId 3
// and ErrorNo 0, only CmdId=3 is printed of the two.
string Show(object o) => string.Join(" ", o.GetType().GetProperties()
    .Select(p => (p.Name, Value: p.GetValue(o)))
    .Where(p => p.Value != null && !"".Equals(p.Value) && !(p.Value.GetType().IsValueType && p.Value.Equals(Activator.CreateInstance(p.Value.GetType()))))
    .Select(p => p.Name + "=" + (p.Value is byte[] b ? Encoding.UTF8.GetString(b) : p.Value)));
// Builds a typed reply callback for one request; rows before the last are marked (more), and only
// the last row sets replied.
Action<T, bool> Reply<T>(string name) => (rsp, isLast) =>
{
    Console.WriteLine($"  {name}{(isLast ? "" : " (more)")}: {Show(rsp)}");
    if (isLast) replied.Set();
};
// A nonzero return code means the request was not sent and no reply will come, so it is printed
// without waiting; a zero code waits up to waitMs for the last reply row.
void Call(string name, Func<int> request, int waitMs = 3000)
{
    Console.WriteLine(name);
    int rc = request();
    if (rc != 0) Console.WriteLine($"  -> {rc}");
    else if (!replied.WaitOne(waitMs)) Console.WriteLine("  (no reply)");
}
// Sent as ExtraParam, with ExtraParamLen set to its byte count, which is 15 for this text.
byte[] extra = Encoding.UTF8.GetBytes("{\"algo\":\"twap\"}");

Console.WriteLine("== UFX path: ClientCmdApiImpl ==");
UserBase ufxUser = new UserBase { AccountID = "20001", Password = "123456" };
ServerConfig ufxServer = new ServerConfig();
// The UFX path takes its address and its heartbeat interval, here 1000 ms, from the named Params
// rather than from IP.
ufxServer.Params[UfxServerConfig.ServerAddress] = address;
ufxServer.Params[UfxServerConfig.HeartbeatInterval] = "1000";
ClientCmdApiImpl ufx = new ClientCmdApiImpl(ufxUser, ufxServer);
ufx.OnConnected += s => Console.WriteLine($"  OnConnected: {s.ApiStatus} {s.SysEffect}");
ufx.OnDisconnected += s => Console.WriteLine($"  OnDisconnected: {s.ApiStatus} {s.SysEffect}");
ufx.OnHeartCalled += s => Console.WriteLine("  OnHeartCalled");
Action<TradeCmd> onPush = c => Console.WriteLine("  push 33333: " + Show(c));
Console.WriteLine($"Subscribe before Init -> {ufx.Subscribe(onPush, null, null)}");
Console.WriteLine($"Init -> {ufx.Init()}");
int subscribed = -1;
// Retries until Subscribe returns 0, at most 50 times with a 100 ms pause after each failed try,
// about five seconds in all. subscribed starts at -1, so the first try always runs.
for (int i = 0; i < 50 && subscribed != 0; i++, Thread.Sleep(100))
    subscribed = ufx.Subscribe(onPush, null, null);
Console.WriteLine($"Subscribe -> {subscribed}");
Call("ReqCreateTradeCmd", () => ufx.ReqCreateTradeCmd(new TradeCmdParam { UserID = ufxUser.AccountID, ExchangeType = "SH", EntrustCode = "600036", EntrustBs = '1', EntrustAmount = 300, EntrustPrice = 35.2 }, Reply<TradeCmd>("TradeCmd")));
Call("ReqCreateTradeCmd (extra params)", () => ufx.ReqCreateTradeCmd(new TradeCmdParam { UserID = ufxUser.AccountID, ExecuteID = "twap", ExchangeType = "SZ", EntrustCode = "000002", EntrustBs = '2', EntrustAmount = 200, EntrustPrice = 8.8, ExtraParam = extra, ExtraParamLen = extra.Length }, Reply<TradeCmd>("TradeCmd")));
Call("ReqActionTradeCmd", () => ufx.ReqActionTradeCmd(new ReqActionTradeCmdFeild { UserID = ufxUser.AccountID, CmdID = 2, OrderVolume = 250, OrderPrice = 8.7 }, Reply<RspActionTradeCmdFeild>("RspActionTradeCmdFeild")));
Call("ReqCmdStatusAction", () => ufx.ReqCmdStatusAction(new ReqCmdStatusActionField { UserID = ufxUser.AccountID, CmdID = 2, CmdRunStatus = '2' }, Reply<RspCmdStatusActionField>("RspCmdStatusActionField")));
// Pages through the commands one at a time. Each page asks for ReqNum 1 after PositionStr, and the
// callback moves position to the CmdId of any row that carries one. The loop stops when a page
// leaves position unchanged, such as an empty reply whose closing row has CmdId 0. With commands 1
// and 2, position runs "", "1", "2", and the third page ends the loop.
string position = "";
for (int page = 1; ; page++)
{
    string last = position;
    Call($"ReqQryTradeCmd (page {page}, ReqNum 1, PositionStr \"{position}\")", () => ufx.ReqQryTradeCmd(new ReqQryTradeCmdFeild { UserID = ufxUser.AccountID, ReqNum = 1, PositionStr = position },
        (c, isLast) => { if (c.CmdId != 0) position = c.CmdId.ToString(); Reply<TradeCmd>("TradeCmd")(c, isLast); }), 1000);
    if (position == last) break;
}
Call("ReqActionTradeCmd (unknown CmdID 99)", () => ufx.ReqActionTradeCmd(new ReqActionTradeCmdFeild { UserID = ufxUser.AccountID, CmdID = 99, OrderVolume = 1 }, Reply<RspActionTradeCmdFeild>("RspActionTradeCmdFeild")));
Console.WriteLine("front stops and starts again");
// Stops the front, waits 500 ms, starts it again and waits 1.5 s more, so the client has time to
// see the drop and connect again before Release.
front.Stop();
Thread.Sleep(500);
front.Start(address);
Thread.Sleep(1500);
Console.WriteLine($"Release -> {ufx.Release()}");
Console.WriteLine($"ReqQryTradeCmd after Release -> {ufx.ReqQryTradeCmd(new ReqQryTradeCmdFeild(), Reply<TradeCmd>("TradeCmd"))}");

Console.WriteLine("== SDK path: ClientCmdApiMgr / SDKCmdApiImpl ==");
UserBase user = new UserBase { AccountID = "10001", Password = "123456" };
ClientCmdApiMgr mgr = ClientCmdApiMgr.GetIntance();
Action<ConnectStatus> onConnected = s => Console.WriteLine($"  OnConnected: {s.ApiStatus} {s.SysEffect}");
mgr.Init(user, new ServerConfig { IP = address }, onConnected);
var api = mgr.GetCmdApi();
api.Subscribe(c => Console.WriteLine("  OnRtnCmdInfoEx: " + Show(c)), o => Console.WriteLine("  OnRtnCmdOrderInfoEx: " + Show(o)),
    (c, type, text) => Console.WriteLine($"  OnRtnCmdRisk: {type} {text}: {Show(c)}"));
Call("ReqCreateTradeCmd", () => api.ReqCreateTradeCmd(new TradeCmdParam { ExchangeType = "SH", EntrustCode = "600000", EntrustBs = '1', EntrustKp = '0', EntrustAmount = 1000, EntrustPrice = 10.5 }, Reply<TradeCmd>("TradeCmd")));
Call("ReqCreateTradeCmd (extra params)", () => api.ReqCreateTradeCmd(new TradeCmdParam { ExchangeType = "SZ", EntrustCode = "000001", EntrustBs = '2', EntrustAmount = 500, EntrustPrice = 12.3, ExecuteID = "twap", ExtraParam = extra, ExtraParamLen = extra.Length }, Reply<TradeCmd>("TradeCmd")));
// EntrustAmount and EntrustPrice are left at 0 to show the reply to a zero-volume command.
Call("ReqCreateTradeCmd (volume 0)", () => api.ReqCreateTradeCmd(new TradeCmdParam { ExchangeType = "SH", EntrustCode = "600000", EntrustBs = '1' }, Reply<TradeCmd>("TradeCmd")));
byte[] newExtra = Encoding.UTF8.GetBytes("{\"algo\":\"vwap\"}");
Call("ReqActionTradeCmd", () => api.ReqActionTradeCmd(new ReqActionTradeCmdFeild { CmdID = 4, OrderVolume = 800, OrderPrice = 12.1, Remark = "改量", ExtraParam = newExtra, ExtraParamLen = newExtra.Length }, Reply<RspActionTradeCmdFeild>("RspActionTradeCmdFeild")));
Call("ReqCmdStatusAction", () => api.ReqCmdStatusAction(new ReqCmdStatusActionField { CmdID = 4, CmdRunStatus = '2' }, Reply<RspCmdStatusActionField>("RspCmdStatusActionField")));
Call("ReqQryTradeCmd (all)", () => api.ReqQryTradeCmd(new ReqQryTradeCmdFeild(), Reply<TradeCmd>("TradeCmd")));
Call("ReqQryTradeCmdOrder (CmdID 3)", () => api.ReqQryTradeCmdOrder(new ReqQryTradeCmdOrderFeild { CmdID = 3 }, Reply<TradeCmdOrder>("TradeCmdOrder")));
Call("ReqCmdStatusAction (unknown CmdID 99)", () => api.ReqCmdStatusAction(new ReqCmdStatusActionField { CmdID = 99, CmdRunStatus = '2' }, Reply<RspCmdStatusActionField>("RspCmdStatusActionField")));
Console.WriteLine("front stops and starts again");
front.Stop();
Thread.Sleep(500);
front.Start(address);
Thread.Sleep(1000);
Console.WriteLine($"Init after the reconnect -> {api.Init()}");
Console.WriteLine("second Init on the same instance");
// A second Init on the manager; the next line prints whether GetCmdApi still hands back the object
// fetched earlier.
mgr.Init(user, new ServerConfig { IP = address }, onConnected);
Console.WriteLine($"same instance: {ReferenceEquals(api, mgr.GetCmdApi())}");
mgr.ReleaseApi();
Console.WriteLine($"after ReleaseApi: GetCmdApi() is {(mgr.GetCmdApi() == null ? "null" : "set")}");
Console.WriteLine("Init with an empty password");
mgr.Init(new UserBase { AccountID = "10002", Password = "" }, new ServerConfig { IP = address }, onConnected);
Call("ReqQryTradeCmd (not logged in)", () => mgr.GetCmdApi().ReqQryTradeCmd(new ReqQryTradeCmdFeild(), Reply<TradeCmd>("TradeCmd")));
mgr.ReleaseApi();
Console.WriteLine("Init at an address with no front");
Wire.Split(address, out string host, out int port);
ServerConfig nowhere = new ServerConfig { IP = host + ":" + (port + 1) };
Console.WriteLine($"SDKCmdApiImpl.Init -> {new SDKCmdApiImpl(user, nowhere, "").Init()}");

front.Stop();
