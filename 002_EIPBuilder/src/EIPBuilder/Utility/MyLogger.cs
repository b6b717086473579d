/*
 * Sends leveled log messages through the shared NLog logger that LoggerFactory.GetLog returns.
 * Each of the six level methods takes the same path: fetch the logger, then drop the message if
 * the logger is null, if EnableLogger is false, or if the protocol is neither EIP nor ECAT.
 * Otherwise it wraps the text in a LogEventInfo at its level and logs it. EnableLogger is static
 * state shared by every caller.
 */
using NLog;

namespace EIPBuilder.Utility
{
    class MyLogger
    {

        /// <summary>
        /// Defaults to false, so each method below discards its message until some caller sets this
        /// to true; one switch covers all levels and protocols.
        /// </summary>
        public static bool EnableLogger { get; set; }

        public static void Trace(NodeProtocol protocol, string message)
        {
            // The event's logger name comes from the factory, so it is tagged "ECAT" whichever of
            // EIP or ECAT is passed.
            Logger logger = LoggerFactory.GetLog(protocol);
            if (null == logger) return;
            if (EnableLogger)
            {
                if (protocol == NodeProtocol.EIP || protocol == NodeProtocol.ECAT)
                {
                    LogEventInfo info = new LogEventInfo(LogLevel.Trace, logger.Name, message);
                    // Passing typeof(MyLogger) as the wrapper type lets NLog skip this class's
                    // frames when it resolves the call site, so caller details in layouts point at
                    // the code that called MyLogger.
                    logger.Log(typeof(MyLogger), info);
                }
            }
        }
        /// <summary>
        /// Same gate and path as Trace, at Debug level.
        /// </summary>
        public static void Debug(NodeProtocol protocol, string message)
        {
            Logger logger = LoggerFactory.GetLog(protocol);
            if (null == logger) return;
            if (EnableLogger)
            {
                if (protocol == NodeProtocol.EIP || protocol == NodeProtocol.ECAT)
                {
                    LogEventInfo info = new LogEventInfo(LogLevel.Debug, logger.Name, message);
                    logger.Log(typeof(MyLogger), info);
                }
            }
        }
        public static void Info(NodeProtocol protocol, string message)
        {
            Logger logger = LoggerFactory.GetLog(protocol);
            if (null == logger) return;
            if (EnableLogger)
            {
                if (protocol == NodeProtocol.EIP || protocol == NodeProtocol.ECAT)
                {
                    LogEventInfo info = new LogEventInfo(LogLevel.Info, logger.Name, message);
                    logger.Log(typeof(MyLogger), info);
                }
            }
        }
        public static void Warn(NodeProtocol protocol, string message)
        {
            Logger logger = LoggerFactory.GetLog(protocol);
            if (null == logger) return;
            if (EnableLogger)
            {
                if (protocol == NodeProtocol.EIP || protocol == NodeProtocol.ECAT)
                {
                    LogEventInfo info = new LogEventInfo(LogLevel.Warn, logger.Name, message);
                    logger.Log(typeof(MyLogger), info);
                }
            }
        }
        public static void Error(NodeProtocol protocol, string message)
        {
            Logger logger = LoggerFactory.GetLog(protocol);
            if (null == logger) return;
            if (EnableLogger)
            {
                if (protocol == NodeProtocol.EIP || protocol == NodeProtocol.ECAT)
                {
                    LogEventInfo info = new LogEventInfo(LogLevel.Error, logger.Name, message);
                    logger.Log(typeof(MyLogger), info);
                }
            }
        }
        /// <summary>
        /// Fatal gets no bypass: with EnableLogger false, fatal messages are dropped like the rest.
        /// </summary>
        public static void Fatal(NodeProtocol protocol, string message)
        {
            Logger logger = LoggerFactory.GetLog(protocol);
            if (null == logger) return;
            if (EnableLogger)
            {
                if (protocol == NodeProtocol.EIP || protocol == NodeProtocol.ECAT)
                {
                    LogEventInfo info = new LogEventInfo(LogLevel.Fatal, logger.Name, message);
                    logger.Log(typeof(MyLogger), info);
                }
            }
        }
    }
}
