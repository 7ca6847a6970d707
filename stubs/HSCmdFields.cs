// Stand-in for the field classes of the native command SDK (see HSCmdApi.cs): only the members
// that SDKCmdApiImpl reads or writes.
namespace HSCMDAPI_CLR
{
    public class CSHSRspInfoField : CSHSField
    {
        public int ErrorID { get; set; }
        public string ErrorMsg { get; set; }
    }

    public class CSHSReqCmdLoginField : CSHSField
    {
        public string AccountID { get; set; }
        public string Password { get; set; }
    }

    public class CSHSRspCmdLoginField : CSHSField
    {
    }

    public unsafe class CSHSReqCmdInsertField : CSHSField
    {
        public string ExchangeID { get; set; }
        public string InstrumentID { get; set; }
        public sbyte Direction { get; set; }
        public sbyte OffsetFlag { get; set; }
        public sbyte HedgeType { get; set; }
        public double OrderPrice { get; set; }
        public int OrderVolume { get; set; }
        public string TriggerID { get; set; }
        public int TriggerExtraParamLen { get; set; }
        public string ExecuteID { get; set; }
        public int ExecuteExtraParamLen { get; set; }
        public string ProductID { get; set; }
        public string StrategyKey { get; set; }
        public string StrategyInfo { get; set; }

        public void SetExecuteParamByCopy(int len, byte* data) => Copy("ExecuteExtraParam", len, data);

        public void SetTriggerParamByCopy(int len, byte* data) => Copy("TriggerExtraParam", len, data);
    }

    public unsafe class CSHSReqCmdActionField : CSHSField
    {
        public int CmdID { get; set; }
        public double OrderPrice { get; set; }
        public int OrderVolume { get; set; }
        public int TriggerExtraParamLen { get; set; }
        public int ExecuteExtraParamLen { get; set; }
        public string Remarks { get; set; }
        public string StrategyKey { get; set; }
        public string StrategyInfo { get; set; }

        public void SetExecuteParamByCopy(int len, byte* data) => Copy("ExecuteExtraParam", len, data);

        public void SetTriggerParamByCopy(int len, byte* data) => Copy("TriggerExtraParam", len, data);
    }

    public class CSHSReqCmdStatusActionField : CSHSField
    {
        public int CmdID { get; set; }
        public sbyte CmdRunStatus { get; set; }
    }

    public class CSHSReqQryCmdField : CSHSField
    {
        public int CmdID { get; set; }
        public string TriggerID { get; set; }
        public string ExecuteID { get; set; }
    }

    public class CSHSReqQryCmdOrderField : CSHSField
    {
        public int CmdID { get; set; }
        public string TriggerID { get; set; }
        public string ExecuteID { get; set; }
    }

    public unsafe class CSHSRspCmdInsertField : CSHSField
    {
        public string AccountID { get; set; }
        public int CmdID { get; set; }
        public string ExchangeID { get; set; }
        public string InstrumentID { get; set; }
        public sbyte Direction { get; set; }
        public sbyte OffsetFlag { get; set; }
        public sbyte HedgeType { get; set; }
        public double OrderPrice { get; set; }
        public int OrderVolume { get; set; }
        public string Remarks { get; set; }
        public int OrderDate { get; set; }
        public int OrderTime { get; set; }
        public sbyte CmdRunStatus { get; set; }
        public sbyte StrategyStatus { get; set; }
        public string TriggerID { get; set; }
        public int TriggerExtraParamLen { get; set; }
        public void* TriggerExtraParam => Buffer("TriggerExtraParam");
        public string ExecuteID { get; set; }
        public int ExecuteExtraParamLen { get; set; }
        public void* ExecuteExtraParam => Buffer("ExecuteExtraParam");
        public string ProductID { get; set; }
        public string StrategyKey { get; set; }
        public string StrategyInfo { get; set; }
    }

    public unsafe class CSHSRspCmdActionField : CSHSField
    {
        public string AccountID { get; set; }
        public int CmdID { get; set; }
        public sbyte CmdRunStatus { get; set; }
        public double OrderPrice { get; set; }
        public int OrderVolume { get; set; }
        public string Remarks { get; set; }
        public int TriggerExtraParamLen { get; set; }
        public void* TriggerExtraParam => Buffer("TriggerExtraParam");
        public int ExecuteExtraParamLen { get; set; }
        public void* ExecuteExtraParam => Buffer("ExecuteExtraParam");
        public string StrategyKey { get; set; }
        public string StrategyInfo { get; set; }
    }

    public class CSHSRspCmdStatusActionField : CSHSField
    {
        public string AccountID { get; set; }
        public int CmdID { get; set; }
        public sbyte CmdRunStatus { get; set; }
    }

    public unsafe class CSHSCmdField : CSHSField
    {
        public string AccountID { get; set; }
        public int CmdID { get; set; }
        public string ExchangeID { get; set; }
        public string InstrumentID { get; set; }
        public sbyte Direction { get; set; }
        public sbyte OffsetFlag { get; set; }
        public sbyte HedgeType { get; set; }
        public double OrderPrice { get; set; }
        public int OrderVolume { get; set; }
        public int TradeAmount { get; set; }
        public double TradePrice { get; set; }
        public int CancelAmount { get; set; }
        public string Remarks { get; set; }
        public sbyte CmdRunStatus { get; set; }
        public sbyte StrategyStatus { get; set; }
        public string CmdMessage { get; set; }
        public int MessageExtraParamLen { get; set; }
        public void* MessageExtraParam => Buffer("MessageExtraParam");
        public int OrderDate { get; set; }
        public int OrderTime { get; set; }
        public int UpdateTime { get; set; }
        public string TriggerID { get; set; }
        public int TriggerExtraParamLen { get; set; }
        public void* TriggerExtraParam => Buffer("TriggerExtraParam");
        public string ExecuteID { get; set; }
        public int ExecuteExtraParamLen { get; set; }
        public void* ExecuteExtraParam => Buffer("ExecuteExtraParam");
        public string ProductID { get; set; }
        public string StrategyKey { get; set; }
        public string StrategyInfo { get; set; }
    }

    public class CSHSCmdOrderField : CSHSField
    {
        public string AccountID { get; set; }
        public int CmdID { get; set; }
        public int ChildCmdID { get; set; }
        public string ExchangeID { get; set; }
        public string InstrumentID { get; set; }
        public string OrderSysID { get; set; }
        public string BrokerOrderID { get; set; }
        public int SessionID { get; set; }
        public string OrderRef { get; set; }
        public sbyte Direction { get; set; }
        public sbyte OffsetFlag { get; set; }
        public sbyte HedgeType { get; set; }
        public double OrderPrice { get; set; }
        public int OrderVolume { get; set; }
        public sbyte OrderStatus { get; set; }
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
        public sbyte SwapOrderFlag { get; set; }
        public sbyte ForceCloseReason { get; set; }
        public string ErrorMsg { get; set; }
        public string UnderlyingInstrID { get; set; }
        public sbyte OrderSource { get; set; }
        public string TriggerID { get; set; }
        public string ExecuteID { get; set; }
    }

    public class CSHSCmdRiskField : CSHSField
    {
        public sbyte RiskType { get; set; }
        public string RiskContent { get; set; }
    }
}
