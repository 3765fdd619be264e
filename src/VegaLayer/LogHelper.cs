/*
 * Passes a message to a log4net logger at Info level.
 */
using log4net;

namespace RalleTor.VegaLayer
{
    public static class LogHelper
    {
        public static void LogInfo(ILog log, string message)
        {
            log.Info(message);
        }
    }
}
