/*
 * Defines the notification codes the engine reports and turns each into a message. A code and its
 * arguments travel together through EcEniEngineApp.Notify to the listeners, and a listener gets
 * readable text by passing the arguments to string.Format with the pattern that GetName returns.
 * The numbers in each pattern are positions in that argument array. That is why a pattern can skip
 * some arguments or use them in a different order.
 */
namespace EcEniEngine
{
    /// <summary>
    /// Notification codes of the engine: 0 is OK, below 200 debug and status, 200s warnings,
    /// 300s severe warnings, from Error (400) on errors.
    /// </summary>
    public enum EcEniEngineCode
    {
        ENIENGINE_OK = 0,
        EDebug = 1,

        EStatUpdateDependenciesStarted = 100,
        EStatUpdateDependenciesStopped = 101,
        /// <summary>
        /// Takes one argument, the number of errors, shown in front of "error(s) occurred".
        /// </summary>
        EStatEniErrorsOccurred = 102,

        // Warnings
        EInfDuplicateEsiDeviceFound = 200,
        EWrnDuplicateEsiDeviceInEsiFound = 201,
        EWrnEsiDeviceGroupNotFound = 202,
        EWrnDcOversamplingNotSupported = 203,
        EWrnEniImportCheckSettings = 204,
        EWrnEniImportCheckSlaves = 205,

        // Severe warnings
        EWrnParsingEsiFileFailed = 300,
        EWrnParsingExtModuleFailed = 301,
        EWrnProcessingExtModuleFailed = 302,

        // Errors
        Error = 400,
        EErrFileNotFound = 401,
        EErrReadingEsiDirectoryFailed = 402,
        EErrReadingEsiFileFailed = 403,
        EErrLoadingEsiFileCacheFailed = 404,
        EErrNoEsiEntryFoundInCache = 405,
        EErrParsingEniFileFailed = 406,
        EErrCopySlaveFailed = 407,
        EErrSlaveCfgData = 408,
        EErrSlavesWithSamePhyAddressFound = 409,
        EErrSlavesWithSameStationAliasAddressFound = 410,
        EErrSlavesWithSameNameFound = 411,
        EErrVariableWithSameNameFound = 412,
        EErrMasterHasNoDcSupport = 413,
        EErrNoMailboxOutSyncMgrConfigured = 414,
        EErrNoMailboxInSyncMgrConfigured = 415,
        EErrLrwActivatedForSlaveOfGroup = 416,
        EErrOverlappingOffsets = 417,
        EniFileWrite_SlaveNotFound5 = 418
    }

    public static class EcEniEngineCodeHelper
    {
        /// <summary>
        /// The message of a code, as a format string for the arguments its notification carries.
        /// </summary>
        public static string GetName(this EcEniEngineCode code)
        {
            // Values that are not defined by the enum fall to the default branch. For them
            // Enum.ToString gives the number as text, so (EcEniEngineCode)999 yields "999".
            switch (code)
            {
                case EcEniEngineCode.ENIENGINE_OK: return "OK";
                // The whole message is the first argument, so a debug notification needs at least
                // one argument.
                case EcEniEngineCode.EDebug: return "Debug: {0}";
                case EcEniEngineCode.EStatUpdateDependenciesStarted: return "Updating dependencies started";
                case EcEniEngineCode.EStatUpdateDependenciesStopped: return "Updating dependencies stopped";
                case EcEniEngineCode.EStatEniErrorsOccurred: return "{0} error(s) occurred";
                // The arguments are not used in order. Positions 0 and 1 are the two ESI files, 2
                // to 4 are the identity numbers and 5 and 6 are the two device names. X8 shows an
                // integer as eight hex digits, so a vendor of 2 becomes 00000002.
                case EcEniEngineCode.EInfDuplicateEsiDeviceFound: return "ESI file '{0}': device '{5}' (vendor #x{2:X8}, product code #x{3:X8}, revision #x{4:X8}) is already defined in '{1}' as '{6}'; the rest of the file is skipped";
                // The positions differ from the code above: here the identity starts at position
                // 1, and positions 4 and 5 are the two names.
                case EcEniEngineCode.EWrnDuplicateEsiDeviceInEsiFound: return "ESI file '{0}': device '{4}' (vendor #x{1:X8}, product code #x{2:X8}, revision #x{3:X8}) is defined twice (also as '{5}')";
                case EcEniEngineCode.EWrnEsiDeviceGroupNotFound: return "ESI file '{0}': group '{2}' of device '{1}' not found";
                case EcEniEngineCode.EWrnDcOversamplingNotSupported: return "Slave '{0}': DC oversampling is not supported";
                case EcEniEngineCode.EWrnEniImportCheckSettings: return "ENI import: check the {0} settings of slave '{1}'";
                case EcEniEngineCode.EWrnEniImportCheckSlaves: return "ENI import: check the slaves";
                // The second argument follows "failed " directly, with no separator written by the
                // pattern.
                case EcEniEngineCode.EWrnParsingEsiFileFailed: return "Parsing ESI file '{0}' failed {1}";
                // Four arguments: the file, the message, then the line and position numbers.
                case EcEniEngineCode.EWrnParsingExtModuleFailed: return "Parsing referenced file '{0}' failed: {1} (line {2}, position {3})";
                case EcEniEngineCode.EWrnProcessingExtModuleFailed: return "Processing referenced file '{0}' failed: {1}";
                case EcEniEngineCode.Error: return "Error";
                case EcEniEngineCode.EErrFileNotFound: return "File not found: {0}";
                case EcEniEngineCode.EErrReadingEsiDirectoryFailed: return "Reading the ESI directory failed";
                case EcEniEngineCode.EErrReadingEsiFileFailed: return "Reading ESI file failed: {0}";
                case EcEniEngineCode.EErrLoadingEsiFileCacheFailed: return "Loading the ESI cache failed: {0}";
                // The first argument, the slave, is followed by vendor, product code and revision.
                // All three must be integers for X8 to print hex.
                case EcEniEngineCode.EErrNoEsiEntryFoundInCache: return "Slave {0}: no ESI entry found (vendor #x{1:X8}, product code #x{2:X8}, revision #x{3:X8})";
                case EcEniEngineCode.EErrParsingEniFileFailed: return "Parsing the ENI file failed: {0} (line {1}, position {2})";
                case EcEniEngineCode.EErrCopySlaveFailed: return "Copying slave {0} failed";
                // The third argument appears before the second in the text.
                case EcEniEngineCode.EErrSlaveCfgData: return "Slave '{0}': no module for configuration data '{2}' ({1})";
                case EcEniEngineCode.EErrSlavesWithSamePhyAddressFound: return "Slaves '{0}' and '{1}' have the same physical address";
                // The third argument is the identification value that both groups share.
                case EcEniEngineCode.EErrSlavesWithSameStationAliasAddressFound: return "Hot connect groups '{0}' and '{1}' have the same identification value {2}";
                case EcEniEngineCode.EErrSlavesWithSameNameFound: return "Slaves {0} and {1} have the same name";
                case EcEniEngineCode.EErrVariableWithSameNameFound: return "Variables at offsets {0} and {1} have the same name '{2}'";
                case EcEniEngineCode.EErrMasterHasNoDcSupport: return "Slave '{0}' uses distributed clocks, but the master has no DC support";
                case EcEniEngineCode.EErrNoMailboxOutSyncMgrConfigured: return "Slave {0}: no mailbox out sync manager configured";
                case EcEniEngineCode.EErrNoMailboxInSyncMgrConfigured: return "Slave {0}: no mailbox in sync manager configured";
                case EcEniEngineCode.EErrLrwActivatedForSlaveOfGroup: return "Slave '{0}': LRW is activated, but the slave belongs to group '{1}'";
                case EcEniEngineCode.EErrOverlappingOffsets: return "{0} offsets of slaves {1} and {2} overlap";
                // Uses the same four-argument layout as EErrNoEsiEntryFoundInCache.
                case EcEniEngineCode.EniFileWrite_SlaveNotFound5: return "Slave {0}: no ESI device found (vendor #x{1:X8}, product code #x{2:X8}, revision #x{3:X8})";
                default: return code.ToString();
            }
        }
    }
}
