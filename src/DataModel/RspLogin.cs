/*
 * Carries the error number and error text of a login reply.
 */
namespace Prironor.DataModel.Rsponse
{
    /// <summary>
    /// 登录应答
    /// </summary>
    public class RspLogin
    {
        public int ErrorNo { get; set; }
        public string ErrorInfo { get; set; }
    }
}
