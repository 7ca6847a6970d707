// Stand-in for the trading front that the command SDK and the T2 transport talk to: started
// in-process at a "host:port", it keeps an in-memory book of commands and their orders. It answers
// the SDK's named requests (after a login) and the T2 function numbers 338511-338514 on the same
// book, and pushes every change to the SDK sessions of the command's account and to the T2
// subscribers of 33333 whose FundAccount is that account.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Stubs
{
    public class FrontServer
    {
        /// <summary>T2 field names and the book's (SDK) names they stand for.</summary>
        private static readonly string[][] Aliases =
        {
            new[] { "UserID", "AccountID" }, new[] { "StrategyType", "ExecuteID" }, new[] { "StrategyID", "ExecuteID" },
            new[] { "ExchangeType", "ExchangeID" }, new[] { "EntrustCode", "InstrumentID" }, new[] { "EntrustBs", "Direction" },
            new[] { "EntrustAmount", "OrderVolume" }, new[] { "EntrustPrice", "OrderPrice" }, new[] { "ExtraParam", "ExecuteExtraParam" },
            new[] { "ExtraParamLen", "ExecuteExtraParamLen" }, new[] { "CmdId", "CmdID" }, new[] { "CmdStatus", "CmdRunStatus" },
            new[] { "Message", "CmdMessage" }, new[] { "InitDate", "OrderDate" }, new[] { "ErrorNo", "ErrorID" }, new[] { "ErrorInfo", "ErrorMsg" },
        };

        private static readonly Dictionary<string, string> T2Functions = new Dictionary<string, string>
        {
            ["338511"] = "ReqCmdInsert", ["338512"] = "ReqCmdAction", ["338513"] = "ReqCmdStatusAction", ["338514"] = "ReqQryCmd",
        };

        private static readonly string[] ActionFields =
        {
            "OrderVolume", "OrderPrice", "Remarks", "ExecuteExtraParam", "ExecuteExtraParamLen", "TriggerExtraParam", "TriggerExtraParamLen",
        };

        private static readonly string[] OrderFields =
        {
            "AccountID", "CmdID", "ExchangeID", "InstrumentID", "Direction", "OffsetFlag", "HedgeType", "OrderPrice", "OrderVolume", "TriggerID", "ExecuteID",
        };

        private class Session
        {
            public TcpClient Client;
            public StreamWriter Writer;
            public string Account;
            public Dictionary<string, Dictionary<string, string>> Subscriptions = new Dictionary<string, Dictionary<string, string>>();
        }

        private readonly object book = new object();
        private readonly SortedDictionary<int, Dictionary<string, string>> commands = new SortedDictionary<int, Dictionary<string, string>>();
        private readonly Dictionary<int, List<Dictionary<string, string>>> orders = new Dictionary<int, List<Dictionary<string, string>>>();
        private readonly List<Session> sessions = new List<Session>();
        private TcpListener listener;
        private int lastCmdId;
        private int lastOrderSysId;

        public void Start(string hostPort)
        {
            if (!Wire.Split(hostPort, out string host, out int port))
                throw new ArgumentException("not host:port: " + hostPort);
            TcpListener l = new TcpListener(IPAddress.Parse(host), port);
            l.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            l.Start();
            listener = l;
            new Thread(() => Accept(l)) { IsBackground = true }.Start();
        }

        /// <summary>Stops listening and drops every connection; the book is kept for a later Start.</summary>
        public void Stop()
        {
            listener?.Stop();
            lock (sessions)
            {
                foreach (Session s in sessions)
                    s.Client.Dispose();
                sessions.Clear();
            }
        }

        private void Accept(TcpListener l)
        {
            try
            {
                while (true)
                {
                    TcpClient c = l.AcceptTcpClient();
                    Session s = new Session { Client = c, Writer = new StreamWriter(c.GetStream()) };
                    lock (sessions)
                        sessions.Add(s);
                    new Thread(() => Serve(s)) { IsBackground = true }.Start();
                }
            }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
        }

        private void Serve(Session s)
        {
            try
            {
                StreamReader reader = new StreamReader(s.Client.GetStream());
                Dictionary<string, string> message;
                while ((message = Wire.Read(reader)) != null)
                    Handle(s, message);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException || e is InvalidOperationException)
            {
            }
            lock (sessions)
                sessions.Remove(s);
            s.Client.Dispose();
        }

        private static void Send(Session s, Dictionary<string, string> message)
        {
            try
            {
                Wire.Write(s.Writer, message);
            }
            catch (Exception e) when (e is IOException || e is ObjectDisposedException)
            {
            }
        }

        private static Dictionary<string, string> With(Dictionary<string, string> fields, string fn)
        {
            return new Dictionary<string, string>(fields) { ["fn"] = fn };
        }

        /// <summary>A row as T2 reads it: the book's fields under their T2 names too.</summary>
        private static Dictionary<string, string> ForT2(Dictionary<string, string> row)
        {
            Dictionary<string, string> t2 = new Dictionary<string, string>(row);
            foreach (string[] alias in Aliases)
                if (row.TryGetValue(alias[1], out string value))
                    t2[alias[0]] = value;
            return t2;
        }

        private static double Number(Dictionary<string, string> fields, string name)
        {
            double.TryParse(fields.GetValueOrDefault(name), NumberStyles.Float, CultureInfo.InvariantCulture, out double value);
            return value;
        }

        private void Handle(Session s, Dictionary<string, string> message)
        {
            string fn = message["fn"];
            if (fn == "hb")
            {
                Send(s, message);
                return;
            }
            bool t2 = char.IsDigit(fn[0]);
            Dictionary<string, string> req = new Dictionary<string, string>(message);
            req.Remove("fn");
            req.Remove("id");
            if (t2)
                foreach (string[] alias in Aliases)
                    if (message.TryGetValue(alias[0], out string value))
                        req[alias[1]] = value;
            string op = t2 ? T2Functions.GetValueOrDefault(fn) : fn;
            int cmdId = (int)Number(req, "CmdID");

            lock (book)
            {
                if (fn == "sub")
                {
                    s.Subscriptions[message["issue"]] = req;
                    return;
                }
                List<Dictionary<string, string>> rows = new List<Dictionary<string, string>>();
                List<(Session, Dictionary<string, string>)> pushes = new List<(Session, Dictionary<string, string>)>();
                Dictionary<string, string> changed = null;
                Dictionary<string, string> newOrder = null;
                int errorId = 0;
                string errorMsg = null;
                if (op == "ReqUserLogin")
                {
                    if (string.IsNullOrEmpty(req.GetValueOrDefault("Password")))
                        (errorId, errorMsg) = (1, "登录失败：密码不能为空");
                    else
                    {
                        s.Account = req.GetValueOrDefault("AccountID");
                        rows.Add(new Dictionary<string, string> { ["AccountID"] = s.Account });
                    }
                }
                else if (op == null)
                    (errorId, errorMsg) = (5, "不支持的功能号：" + fn);
                else if (!t2 && s.Account == null)
                    (errorId, errorMsg) = (2, "未登录");
                else if (op == "ReqCmdInsert")
                {
                    if (Number(req, "OrderVolume") <= 0 || Number(req, "OrderPrice") < 0)
                    {
                        (errorId, errorMsg) = (3, "指令被拒绝：数量须大于0，价格不能小于0");
                        if (!t2)
                        {
                            Dictionary<string, string> risk = With(req, "OnRtnCmdRisk");
                            risk["AccountID"] = s.Account;
                            risk["RiskType"] = "1";
                            risk["RiskContent"] = errorMsg;
                            pushes.Add((s, risk));
                        }
                    }
                    else
                    {
                        changed = req;
                        cmdId = ++lastCmdId;
                        changed["CmdID"] = cmdId.ToString();
                        if (s.Account != null)
                            changed["AccountID"] = s.Account;
                        changed["CmdRunStatus"] = "0";
                        changed["OrderDate"] = DateTime.Now.ToString("yyyyMMdd");
                        changed["OrderTime"] = DateTime.Now.ToString("HHmmss");
                        commands[cmdId] = changed;
                        newOrder = new Dictionary<string, string>();
                        foreach (string name in OrderFields)
                            if (changed.TryGetValue(name, out string value))
                                newOrder[name] = value;
                        newOrder["OrderSysID"] = (++lastOrderSysId).ToString();
                        newOrder["OrderStatus"] = "0";
                        newOrder["TradingDay"] = newOrder["InsertDate"] = changed["OrderDate"];
                        newOrder["InsertTime"] = changed["OrderTime"];
                        orders[cmdId] = new List<Dictionary<string, string>> { newOrder };
                    }
                }
                else if (cmdId != 0 && !commands.ContainsKey(cmdId))
                    (errorId, errorMsg) = (4, "指令不存在：" + cmdId);
                else if (op == "ReqQryCmd")
                {
                    int after = (int)Number(req, "PositionStr");
                    int most = (int)Number(req, "ReqNum");
                    rows.AddRange(commands.Where(c => (cmdId == 0 || c.Key == cmdId) && c.Key > after)
                        .Take(most > 0 ? most : int.MaxValue).Select(c => c.Value));
                }
                else if (op == "ReqQryCmdOrder")
                    rows.AddRange(orders.Where(o => cmdId == 0 || o.Key == cmdId).OrderBy(o => o.Key).SelectMany(o => o.Value));
                else if (cmdId == 0)
                    (errorId, errorMsg) = (4, "指令不存在：0");
                else if (op == "ReqCmdAction")
                {
                    changed = commands[cmdId];
                    foreach (string name in ActionFields)
                        if (req.TryGetValue(name, out string value))
                            changed[name] = value;
                        else if (req.ContainsKey(name + "Len"))
                            changed.Remove(name); // a length without bytes: no extra param any more
                }
                else if (op == "ReqCmdStatusAction")
                {
                    changed = commands[cmdId];
                    changed["CmdRunStatus"] = req.GetValueOrDefault("CmdRunStatus");
                }
                else
                    (errorId, errorMsg) = (5, "不支持的功能号：" + fn);

                if (changed != null)
                {
                    changed["UpdateTime"] = DateTime.Now.ToString("HHmmss");
                    rows.Add(changed);
                    lock (sessions)
                        foreach (Session other in sessions)
                        {
                            if (other.Account != null && other.Account == changed.GetValueOrDefault("AccountID"))
                            {
                                pushes.Add((other, With(changed, "OnRtnCmdInfoEx")));
                                if (newOrder != null)
                                    pushes.Add((other, With(newOrder, "OnRtnCmdOrderInfoEx")));
                            }
                            if (other.Subscriptions.TryGetValue("33333", out Dictionary<string, string> filter)
                                && filter.GetValueOrDefault("FundAccount") == changed.GetValueOrDefault("AccountID"))
                            {
                                Dictionary<string, string> push = ForT2(With(changed, "push"));
                                push["issue"] = "33333";
                                pushes.Add((other, push));
                            }
                        }
                }

                // The reply first, one message a row (an empty one marks a reply without rows),
                // then the pushes.
                if (errorMsg != null)
                    rows = new List<Dictionary<string, string>> { new Dictionary<string, string> { ["ErrorID"] = errorId.ToString(), ["ErrorMsg"] = errorMsg } };
                else if (rows.Count == 0)
                    rows.Add(new Dictionary<string, string> { ["end"] = "1" });
                for (int i = 0; i < rows.Count; i++)
                {
                    Dictionary<string, string> reply = With(rows[i], fn);
                    reply["id"] = message.GetValueOrDefault("id");
                    reply["last"] = i == rows.Count - 1 ? "1" : "0";
                    Send(s, t2 ? ForT2(reply) : reply);
                }
                foreach ((Session to, Dictionary<string, string> push) in pushes)
                    Send(to, push);
            }
        }
    }
}
