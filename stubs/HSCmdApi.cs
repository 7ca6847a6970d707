// Stand-in for the native command SDK (namespace HSCMDAPI_CLR), which no registry serves: a small
// managed replacement that talks to the front stand-in (FrontServer) over its own wire. It keeps
// only the members SDKCmdApiImpl uses. It does not read the licence, flow or certificate files.
// Extra params live in native memory that the replacement owns: a request's is freed once it is
// sent, a reply's or push's once the callback returns.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using Stubs;

namespace HSCMDAPI_CLR
{
    public interface CSHSCmdSpi
    {
        void OnFrontConnected();
        void OnFrontDisconnected(int nResult);
        void OnRspUserLogin(CSHSRspCmdLoginField pRspUserLogin, CSHSRspInfoField pRspInfo, int nRequestID, bool bIsLast);
        void OnRspCmdInsert(CSHSRspCmdInsertField pRspCmdInsert, CSHSRspInfoField pRspInfo, int nRequestID, bool bIsLast);
        void OnRspCmdAction(CSHSRspCmdActionField pRspCmdAction, CSHSRspInfoField pRspInfo, int nRequestID, bool bIsLast);
        void OnRspCmdStatusAction(CSHSRspCmdStatusActionField pRspCmdStatusAction, CSHSRspInfoField pRspInfo, int nRequestID, bool bIsLast);
        void OnRspQryCmd(CSHSCmdField pRspQryCmd, CSHSRspInfoField pRspInfo, int nRequestID, bool bIsLast);
        void OnRspQryCmdOrder(CSHSCmdOrderField pRspQryCmdOrder, CSHSRspInfoField pRspInfo, int nRequestID, bool bIsLast);
        void OnRtnCmdInfoEx(CSHSCmdField pRtnCmd);
        void OnRtnCmdOrderInfoEx(CSHSCmdOrderField pRtnCmdOrder);
        void OnRtnCmdRisk(CSHSCmdField pCmd, CSHSCmdRiskField pCmdRisk);
    }

    public class CSHSCmdApi
    {
        public const int NotConnected = -1;
        public const int BadFront = 1001;
        public const int NoFront = 1002;

        private static readonly Dictionary<int, string> ErrorMsgs = new Dictionary<int, string>
        {
            [NotConnected] = "未连接报盘机，请求未发送",
            [BadFront] = "前置地址无效，应为tcp://host:port",
            [NoFront] = "未注册前置地址",
            [FrontLink.ConnectFailed] = "连接报盘机失败",
            [FrontLink.ConnectionLost] = "与报盘机的连接已断开",
        };

        private CSHSCmdSpi spi;
        private FrontLink link;

        public CSHSCmdApi(string flowPath)
        {
        }

        public void RegisterSpi(CSHSCmdSpi pSpi)
        {
            spi = pSpi;
        }

        public int RegisterFront(string pszFrontAddress)
        {
            const string scheme = "tcp://";
            if (pszFrontAddress == null || !pszFrontAddress.StartsWith(scheme)
                || !Wire.Split(pszFrontAddress.Substring(scheme.Length), out _, out _))
                return BadFront;
            link = new FrontLink(pszFrontAddress.Substring(scheme.Length));
            link.Connected += () => spi?.OnFrontConnected();
            link.Disconnected += code => spi?.OnFrontDisconnected(code);
            link.Received += OnReceived;
            return 0;
        }

        public int Init(string licenseFile, string flowPath, string caCertFile, string privateKeyFile, string trustKeyFile)
        {
            if (link == null)
                return NoFront;
            link.Start();
            return 0;
        }

        public string GetApiErrorMsg(int nErrorCode)
        {
            return ErrorMsgs.TryGetValue(nErrorCode, out string msg) ? msg : "未知错误：" + nErrorCode;
        }

        public int ReqUserLogin(CSHSReqCmdLoginField pReqUserLogin, int nRequestID) => Send("ReqUserLogin", pReqUserLogin, nRequestID);

        public int ReqCmdInsert(CSHSReqCmdInsertField pReqCmdInsert, int nRequestID) => Send("ReqCmdInsert", pReqCmdInsert, nRequestID);

        public int ReqCmdAction(CSHSReqCmdActionField pReqCmdAction, int nRequestID) => Send("ReqCmdAction", pReqCmdAction, nRequestID);

        public int ReqCmdStatusAction(CSHSReqCmdStatusActionField pReqCmdStatusAction, int nRequestID) => Send("ReqCmdStatusAction", pReqCmdStatusAction, nRequestID);

        public int ReqQryCmd(CSHSReqQryCmdField pReqQryCmd, int nRequestID) => Send("ReqQryCmd", pReqQryCmd, nRequestID);

        public int ReqQryCmdOrder(CSHSReqQryCmdOrderField pReqQryCmdOrder, int nRequestID) => Send("ReqQryCmdOrder", pReqQryCmdOrder, nRequestID);

        private int Send(string fn, CSHSField field, int nRequestID)
        {
            Dictionary<string, string> message = field.ToWire();
            field.Free();
            message["fn"] = fn;
            message["id"] = nRequestID.ToString();
            return link != null && link.Send(message) ? 0 : NotConnected;
        }

        private void OnReceived(Dictionary<string, string> message)
        {
            List<CSHSField> made = new List<CSHSField>();
            T Make<T>(bool present = true) where T : CSHSField, new()
            {
                if (!present)
                    return null;
                T field = CSHSField.FromWire<T>(message);
                made.Add(field);
                return field;
            }
            CSHSRspInfoField info = Make<CSHSRspInfoField>();
            int id = int.Parse(message.GetValueOrDefault("id") ?? "0");
            bool last = message.GetValueOrDefault("last") == "1";
            bool body = info.ErrorID == 0 && !message.ContainsKey("end");
            try
            {
                switch (message["fn"])
                {
                    case "ReqUserLogin": spi.OnRspUserLogin(Make<CSHSRspCmdLoginField>(body), info, id, last); break;
                    case "ReqCmdInsert": spi.OnRspCmdInsert(Make<CSHSRspCmdInsertField>(body), info, id, last); break;
                    case "ReqCmdAction": spi.OnRspCmdAction(Make<CSHSRspCmdActionField>(body), info, id, last); break;
                    case "ReqCmdStatusAction": spi.OnRspCmdStatusAction(Make<CSHSRspCmdStatusActionField>(body), info, id, last); break;
                    case "ReqQryCmd": spi.OnRspQryCmd(Make<CSHSCmdField>(body), info, id, last); break;
                    case "ReqQryCmdOrder": spi.OnRspQryCmdOrder(Make<CSHSCmdOrderField>(body), info, id, last); break;
                    case "OnRtnCmdInfoEx": spi.OnRtnCmdInfoEx(Make<CSHSCmdField>()); break;
                    case "OnRtnCmdOrderInfoEx": spi.OnRtnCmdOrderInfoEx(Make<CSHSCmdOrderField>()); break;
                    case "OnRtnCmdRisk": spi.OnRtnCmdRisk(Make<CSHSCmdField>(), Make<CSHSCmdRiskField>()); break;
                }
            }
            finally
            {
                foreach (CSHSField field in made)
                    field.Free();
            }
        }
    }

    /// <summary>
    /// Base of the field classes: the public members travel by name; flags (sbyte) as one
    /// character, extra params as base64 of their bytes.
    /// </summary>
    public abstract unsafe class CSHSField
    {
        private readonly Dictionary<string, (IntPtr Data, int Len)> buffers = new Dictionary<string, (IntPtr, int)>();

        protected void* Buffer(string name)
        {
            return buffers.TryGetValue(name, out var buffer) ? (void*)buffer.Data : null;
        }

        protected void Copy(string name, int len, byte* data)
        {
            if (buffers.Remove(name, out var old))
                Marshal.FreeHGlobal(old.Data);
            if (len <= 0 || data == null)
                return;
            IntPtr copy = Marshal.AllocHGlobal(len);
            System.Buffer.MemoryCopy(data, (void*)copy, len, len);
            buffers[name] = (copy, len);
        }

        internal void Free()
        {
            foreach (var buffer in buffers.Values)
                Marshal.FreeHGlobal(buffer.Data);
            buffers.Clear();
        }

        internal Dictionary<string, string> ToWire()
        {
            Dictionary<string, string> message = new Dictionary<string, string>();
            foreach (var property in GetType().GetProperties())
            {
                if (property.PropertyType.IsPointer)
                    continue;
                object value = property.GetValue(this);
                if (value is sbyte flag)
                    message[property.Name] = ((char)flag).ToString();
                else if (value != null)
                    message[property.Name] = Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            foreach (var buffer in buffers)
            {
                byte[] bytes = new byte[buffer.Value.Len];
                Marshal.Copy(buffer.Value.Data, bytes, 0, bytes.Length);
                message[buffer.Key] = Convert.ToBase64String(bytes);
            }
            return message;
        }

        internal static T FromWire<T>(Dictionary<string, string> message) where T : CSHSField, new()
        {
            T field = new T();
            foreach (var property in typeof(T).GetProperties())
            {
                if (!message.TryGetValue(property.Name, out string text) || text == null)
                    continue;
                if (property.PropertyType.IsPointer)
                {
                    byte[] bytes = Convert.FromBase64String(text);
                    fixed (byte* data = bytes)
                        field.Copy(property.Name, bytes.Length, data);
                }
                else if (property.PropertyType == typeof(sbyte))
                    property.SetValue(field, (sbyte)text[0]);
                else
                    property.SetValue(field, Convert.ChangeType(text, property.PropertyType, CultureInfo.InvariantCulture));
            }
            return field;
        }
    }
}
