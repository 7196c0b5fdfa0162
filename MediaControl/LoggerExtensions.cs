using log4net.Core;
using log4net.Repository.Hierarchy;

namespace MediaControl
{
    /// <summary>
    /// The two-argument Log that the MCEAccess code calls: a message without an exception.
    /// </summary>
    internal static class LoggerExtensions
    {
        public static void Log(this Logger logger, Level level, object message)
        {
            logger.Log(level, message, null);
        }
    }
}
