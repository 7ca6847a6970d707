/*
 * Request and subscription packet layouts. UfxPacket reads each class's number from its name,
 * Req338511 as function 338511 and Sub33333 as topic 33333, and sends each public property as a
 * field of the same name. Renaming a class or a property therefore changes what is sent.
 */
namespace Prironor.Api.Ufx.Request.Cmd
{
    /// <summary>
    /// 指令录入
    /// </summary>
    public class Req338511
    {
        public string UserID { get; set; }
        public string StrategyType { get; set; }
        public string ProdAccount { get; set; }
        public string CombiNo { get; set; }
        public string TraderId { get; set; }
        public string ExchangeType { get; set; }
        public string EntrustCode { get; set; }
        public char EntrustBs { get; set; }
        public long EntrustAmount { get; set; }
        public double EntrustPrice { get; set; }
        /// <summary>
        /// ExtraParam goes out as base64 while this field stays the raw byte count: 15 bytes travel
        /// as 20 characters, with ExtraParamLen 15.
        /// </summary>
        public int ExtraParamLen { get; set; }
        public byte[] ExtraParam { get; set; }
    }

    /// <summary>
    /// 指令修改
    /// </summary>
    public class Req338512
    {
        public string UserID { get; set; }
        public string StrategyType { get; set; }
        public int CmdID { get; set; }
        public long OrderVolume { get; set; }
        public double OrderPrice { get; set; }
        public int ExtraParamLen { get; set; }
        public byte[] ExtraParam { get; set; }
    }

    /// <summary>
    /// 指令状态操作
    /// </summary>
    public class Req338513
    {
        public string UserID { get; set; }
        public int CmdID { get; set; }
        public char CmdRunStatus { get; set; }
    }

    /// <summary>
    /// 指令查询
    /// </summary>
    public class Req338514
    {
        public string UserID { get; set; }
        public string StrategyType { get; set; }
        public int CmdID { get; set; }
        /// <summary>
        /// ReqNum and PositionStr page a query; the example asks for 1 row after the last CmdID
        /// seen.
        /// </summary>
        public int ReqNum { get; set; }
        public string PositionStr { get; set; }
    }

    /// <summary>
    /// 指令主推订阅
    /// </summary>
    public class Sub33333
    {
        /// <summary>
        /// Sub33333's fields form the subscription filter; fields left unset are omitted from the
        /// packet.
        /// </summary>
        public string BranchNo { get; set; }
        public string OpBranchNo { get; set; }
        public string OpEntrustWay { get; set; }
        public string Password { get; set; }
        public string FundAccount { get; set; }
        public string UserToken { get; set; }
        public string OperatorNo { get; set; }
    }
}
