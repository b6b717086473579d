namespace EcEniEngine
{
    /// <summary>
    /// EtherCAT datagram commands (ETG.1000.4), with their command numbers.
    /// </summary>
    public enum EcCommandType
    {
        ENop = 0,
        EAprd = 1,
        EApwr = 2,
        EAprw = 3,
        EFprd = 4,
        EFpwr = 5,
        EFprw = 6,
        EBrd = 7,
        EBwr = 8,
        EBrw = 9,
        ELrd = 10,
        ELwr = 11,
        ELrw = 12,
        EArmw = 13,
        EFrmw = 14
    }

    public static class EcCommandTypeHelper
    {
        /// <summary>The command's name as in the ENI comments, e.g. "LRW".</summary>
        public static string GetName(EcCommandType cmd)
        {
            return cmd.ToString().Substring(1).ToUpperInvariant();
        }
    }

    /// <summary>
    /// What a cyclic command is for.
    /// </summary>
    public enum ECmdId
    {
        EPdLogical,
        EPdFixed,
        EDcRecvTime,
        EDcSystemTime1,
        EDcSystemTime2,
        EDcSystemTimeDifference,
        EMboxState,
        EAlStatus,
        ETraceData
    }

    /// <summary>
    /// The logical command that carries a sync unit's process data.
    /// </summary>
    public enum EcProcessDataCommandType
    {
        ELrd,
        ELwr,
        ELrw
    }

    /// <summary>
    /// EtherCAT states in which a cyclic command is sent.
    /// </summary>
    public enum EcStateType
    {
        EInit,
        EPreop,
        EBootstrap,
        ESafeop,
        EOp
    }

    /// <summary>How the master learns that a mailbox holds data.</summary>
    public enum EcMboxStateModeType
    {
        EMboxState,
        EPolling,
        EcMboxStateModeTypeMboxState = EMboxState,
        EcMboxStateModeTypePolling = EPolling
    }

    /// <summary>Port of a slave.</summary>
    public enum EcPortNumber
    {
        EPortA,
        EPortB,
        EPortC,
        EPortD,
        EPortUndef
    }
}
