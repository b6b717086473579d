using NLog;

namespace Delta.PLC.Common.Logger
{
    /// <summary>
    /// Log levels; callers use both spellings, which name the same level.
    /// </summary>
    public enum Level
    {
        Trace,
        Debug,
        Info,
        Warn,
        Error,
        Fatal,
        TRACE = Trace,
        INFO = Info,
        ERROR = Error,
    }

    /// <summary>
    /// Writes to the NLog logger "ECAT", which LoggerFactory also hands out, so the NLog
    /// configuration decides where entries go.
    /// </summary>
    public static class Log
    {
        private static readonly NLog.Logger logger = LogManager.GetLogger("ECAT");

        public static void Write(Level level, string message)
        {
            logger.Log(LogLevel.FromOrdinal((int)level), message);
        }
    }
}
