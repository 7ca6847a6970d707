/*
 * Data passed between a caller and the command API: the parameters for creating a command, the
 * command itself, the orders placed under a command, and the request and reply pairs for modifying
 * a command, changing its run status and querying commands or their orders. Every reply type
 * carries ErrorNo and ErrorInfo next to its data. Each extra-parameter byte array travels with a
 * separate length field that the caller fills in, as the example does with the array's Length.
 */
namespace Prironor.DataModel.TradeCmd
{
    /// <summary>
    /// 指令录入信息
    /// </summary>
    public class TradeCmdParam
    {
        public string UserID { get; set; }
        public string ProdAccount { get; set; }
        public string CombiNo { get; set; }
        public string TraderId { get; set; }
        public string ExchangeType { get; set; }
        public string EntrustCode { get; set; }
        public char EntrustBs { get; set; }
        public char EntrustKp { get; set; }
        public char HedgeType { get; set; }
        /// <summary>
        /// Volume is a long here, while TradeCmdOrder counts its volumes as int.
        /// </summary>
        public long EntrustAmount { get; set; }
        public double EntrustPrice { get; set; }
        public string TriggerID { get; set; }
        /// <summary>
        /// Byte count of TriggerExtraParam, set by the caller rather than computed from the array.
        /// </summary>
        public int TriggerExtraParamLen { get; set; }
        public byte[] TriggerExtraParam { get; set; }
        public string ExecuteID { get; set; }
        /// <summary>
        /// Byte count of ExtraParam, set by the caller; for the example's {"algo":"twap"} it is 15.
        /// </summary>
        public int ExtraParamLen { get; set; }
        public byte[] ExtraParam { get; set; }
        public string ProductID { get; set; }
        public string StrategyKey { get; set; }
        public string StrategyInfo { get; set; }
    }

    /// <summary>
    /// 指令
    /// </summary>
    public class TradeCmd : TradeCmdParam
    {
        /// <summary>
        /// TradeCmd inherits every creation parameter and adds the server's state, so one object
        /// shows both what was asked and how the command stands. An ErrorNo left at 0 is omitted
        /// from the example's printout.
        /// </summary>
        public int ErrorNo { get; set; }
        public string ErrorInfo { get; set; }
        public bool IsServer { get; set; }
        public string AccountID { get; set; }
        /// <summary>
        /// The example's paging loop takes a nonzero CmdId as the next PositionStr. A row with
        /// CmdId 0, such as the empty closing row of a finished query, ends the loop.
        /// </summary>
        public int CmdId { get; set; }
        public long TradeAmount { get; set; }
        public double TradePrice { get; set; }
        public long CancelAmount { get; set; }
        public string Remark { get; set; }
        public char RunStatus { get; set; }
        public char StrategyStatus { get; set; }
        public string Message { get; set; }
        public int MessageExtraParamLen { get; set; }
        public byte[] MessageExtraParam { get; set; }
        public int InitDate { get; set; }
        public int OrderDate { get; set; }
        public int OrderTime { get; set; }
        public int UpdateTime { get; set; }
    }

    /// <summary>
    /// 指令委托
    /// </summary>
    public class TradeCmdOrder
    {
        /// <summary>
        /// One order placed under a command; CmdID ties the order to that command, and the order
        /// query selects orders by it.
        /// </summary>
        public int ErrorNo { get; set; }
        public string ErrorInfo { get; set; }
        public string ExchangeID { get; set; }
        public string InstrumentID { get; set; }
        public string OrderSysID { get; set; }
        public string BrokerOrderID { get; set; }
        public int SessionID { get; set; }
        public string OrderRef { get; set; }
        public char Direction { get; set; }
        public char OffsetFlag { get; set; }
        public char HedgeType { get; set; }
        public double OrderPrice { get; set; }
        public int OrderVolume { get; set; }
        public char OrderStatus { get; set; }
        public int TradeVolume { get; set; }
        public int CancelVolume { get; set; }
        public double TradePrice { get; set; }
        public int TradingDay { get; set; }
        public int InsertDate { get; set; }
        public int InsertTime { get; set; }
        public int ReportTime { get; set; }
        public string OrderCommand { get; set; }
        public int MinVolume { get; set; }
        public double SpringPrice { get; set; }
        public char SwapOrderFlag { get; set; }
        public char ForceCloseReason { get; set; }
        public string ErrorMsg { get; set; }
        public string UnderlyingInstrID { get; set; }
        public char OrderSource { get; set; }
        public int CmdID { get; set; }
        public int ChildCmdID { get; set; }
        public string AccountID { get; set; }
        public string TriggerID { get; set; }
        public string ExecuteID { get; set; }
    }

    /// <summary>
    /// 指令修改请求
    /// </summary>
    public class ReqActionTradeCmdFeild
    {
        public string UserID { get; set; }
        public string ExecuteID { get; set; }
        /// <summary>
        /// Names the command to modify; OrderVolume and OrderPrice carry the volume and price sent
        /// with the change.
        /// </summary>
        public int CmdID { get; set; }
        public long OrderVolume { get; set; }
        public double OrderPrice { get; set; }
        public int ExtraParamLen { get; set; }
        public byte[] ExtraParam { get; set; }
        public int TriggerExtraParamLen { get; set; }
        public byte[] TriggerExtraParam { get; set; }
        public string Remark { get; set; }
        public string StrategyKey { get; set; }
        public string StrategyInfo { get; set; }
    }

    /// <summary>
    /// 指令修改应答
    /// </summary>
    public class RspActionTradeCmdFeild
    {
        public int ErrorNo { get; set; }
        public string ErrorInfo { get; set; }
        public string UserID { get; set; }
        public string ExecuteID { get; set; }
        public int CmdID { get; set; }
        public char CmdRunStatus { get; set; }
        public long OrderVolume { get; set; }
        public double OrderPrice { get; set; }
        public int ExtraParamLen { get; set; }
        public byte[] ExtraParam { get; set; }
        public int TriggerExtraParamLen { get; set; }
        public byte[] TriggerExtraParam { get; set; }
        public string Remark { get; set; }
        public string StrategyKey { get; set; }
        public string StrategyInfo { get; set; }
    }

    /// <summary>
    /// 指令状态操作请求
    /// </summary>
    public class ReqCmdStatusActionField
    {
        public string UserID { get; set; }
        public int CmdID { get; set; }
        /// <summary>
        /// The run status the command is asked to take; the example sends '2'.
        /// </summary>
        public char CmdRunStatus { get; set; }
    }

    /// <summary>
    /// 指令状态操作应答
    /// </summary>
    public class RspCmdStatusActionField
    {
        public int ErrorNo { get; set; }
        public string ErrorInfo { get; set; }
        public string UserID { get; set; }
        public int CmdID { get; set; }
        public char CmdRunStatus { get; set; }
    }

    /// <summary>
    /// 指令查询请求
    /// </summary>
    public class ReqQryTradeCmdFeild
    {
        /// <summary>
        /// The example pages with ReqNum 1 and PositionStr set to the last CmdId seen, so
        /// successive requests carry "", "1" and "2" until a page adds no new id.
        /// </summary>
        public string UserID { get; set; }
        public string ExecuteID { get; set; }
        /// <summary>
        /// 指令编号，0查全部
        /// </summary>
        public int CmdID { get; set; }
        /// <summary>
        /// 每次返回的最大条数，0不限
        /// </summary>
        public int ReqNum { get; set; }
        /// <summary>
        /// 定位串：从此指令编号之后开始
        /// </summary>
        public string PositionStr { get; set; }
    }

    /// <summary>
    /// 指令委托查询请求
    /// </summary>
    public class ReqQryTradeCmdOrderFeild
    {
        /// <summary>
        /// The only filter of an order query: the command whose orders are wanted, for example 3 in
        /// the example.
        /// </summary>
        public int CmdID { get; set; }
    }
}
