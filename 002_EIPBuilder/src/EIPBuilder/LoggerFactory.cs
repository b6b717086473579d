/*
 * Maps any protocol to the single NLog logger named "ECAT", ignoring the protocol argument.
 */
using EIPBuilder.Utility;
using NLog;

namespace EIPBuilder
{
    public class LoggerFactory
    {
        #region Methods
        public static Logger GetLog(NodeProtocol protocol)
        {
            return LogManager.GetLogger("ECAT");
        }
        #endregion
    }
}
