/*
 * Writes business log lines through one NLog logger named "Busi"; an error is written as its title
 * and message joined by a colon.
 */
using NLog;

namespace Prironor.Log
{
    /// <summary>
    /// 业务日志
    /// </summary>
    public static class NLogger
    {
        private static readonly Logger busiLogger = LogManager.GetLogger("Busi");

        public static void LogBusiDebug(string message)
        {
            busiLogger.Debug(message);
        }

        public static void LogBusiError(string title, string message)
        {
            busiLogger.Error("{0}: {1}", title, message);
        }
    }
}
