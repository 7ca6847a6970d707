/*
 * Reply and push layouts filled by UfxPacket.Unpack, which copies fields by exact property name
 * into a new object. Fields a row does not carry stay at 0, null or '\0'. The empty closing row of
 * a reply with no data therefore becomes an object with every property at its default.
 */
namespace Prironor.Api.Ufx.Response.Cmd
{
    /// <summary>
    /// 指令录入应答
    /// </summary>
    public class Rsp338511
    {
        public int ErrorNo { get; set; }
        public string ErrorInfo { get; set; }
        public string StrategyType { get; set; }
        public string ProdAccount { get; set; }
        public string CombiNo { get; set; }
        public string TraderId { get; set; }
        public string ExchangeType { get; set; }
        public string EntrustCode { get; set; }
        public char EntrustBs { get; set; }
        public long EntrustAmount { get; set; }
        public double EntrustPrice { get; set; }
        public int ExtraParamLen { get; set; }
        public byte[] ExtraParam { get; set; }
        /// <summary>
        /// Spelled CmdId here and in Rsp338512 and Rsp338513, but CmdID in Rsp338514 and Push33333;
        /// because names must match exactly, a row field named CmdID does not fill CmdId.
        /// </summary>
        public int CmdId { get; set; }
        public string Message { get; set; }
        public int InitDate { get; set; }
        public int OrderDate { get; set; }
        public int OrderTime { get; set; }
        /// <summary>
        /// Named CmdStatus here and in Rsp338513, but CmdRunStatus in Rsp338512, Rsp338514 and
        /// Push33333.
        /// </summary>
        public char CmdStatus { get; set; }
    }

    /// <summary>
    /// 指令修改应答
    /// </summary>
    public class Rsp338512
    {
        public int ErrorNo { get; set; }
        public string ErrorInfo { get; set; }
        public int CmdId { get; set; }
        public string StrategyType { get; set; }
        public long OrderVolume { get; set; }
        public double OrderPrice { get; set; }
        public char CmdRunStatus { get; set; }
    }

    /// <summary>
    /// 指令状态操作应答
    /// </summary>
    public class Rsp338513
    {
        /// <summary>
        /// Unlike the other replies, this layout has no ErrorNo or ErrorInfo, so error fields in
        /// its row are not kept.
        /// </summary>
        public string UserID { get; set; }
        public int CmdId { get; set; }
        public char CmdStatus { get; set; }
    }

    /// <summary>
    /// 指令查询应答
    /// </summary>
    public class Rsp338514
    {
        public string UserID { get; set; }
        public string StrategyID { get; set; }
        public string ProdAccount { get; set; }
        public string CombiNo { get; set; }
        public string TraderId { get; set; }
        public string ExchangeID { get; set; }
        public string InstrumentID { get; set; }
        public char Direction { get; set; }
        public long OrderVolume { get; set; }
        public double OrderPrice { get; set; }
        public int ExtraParamLen { get; set; }
        /// <summary>
        /// Decoded from base64 on unpacking; text that is not valid base64 throws FormatException.
        /// </summary>
        public byte[] ExtraParam { get; set; }
        public int CmdID { get; set; }
        public char CmdRunStatus { get; set; }
        public int OrderDate { get; set; }
        public int OrderTime { get; set; }
        public long TradeAmount { get; set; }
        public double TradePrice { get; set; }
        public long CancelAmount { get; set; }
    }

    /// <summary>
    /// 指令主推
    /// </summary>
    public class Push33333
    {
        /// <summary>
        /// Has the same fields as a Rsp338514 row, minus UserID and the extra parameters.
        /// </summary>
        public string StrategyID { get; set; }
        public string ProdAccount { get; set; }
        public string CombiNo { get; set; }
        public string TraderId { get; set; }
        public string ExchangeID { get; set; }
        public string InstrumentID { get; set; }
        public char Direction { get; set; }
        public long OrderVolume { get; set; }
        public double OrderPrice { get; set; }
        public int CmdID { get; set; }
        public char CmdRunStatus { get; set; }
        public int OrderDate { get; set; }
        public int OrderTime { get; set; }
        public long TradeAmount { get; set; }
        public double TradePrice { get; set; }
        public long CancelAmount { get; set; }
    }
}
