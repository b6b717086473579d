using System;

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

    /// <summary>
    /// State transitions of init commands, in the order of ETG.2100; numbered as
    /// EcEniSlaveInitCmd.ETransition (0 there is "none"), which is cast to this type.
    /// </summary>
    public enum EcTransitionType
    {
        EIp = 1,
        EPs,
        EPi,
        ESp,
        ESo,
        ESi,
        EOs,
        EOp,
        EOi,
        EIb,
        EBi,
        EIi,
        EPp,
        ESs
    }

    public static class EcTransitionTypeHelper
    {
        /// <summary>The ETG name, e.g. "PS".</summary>
        public static string GetName(EcTransitionType transition)
        {
            return transition.ToString().Substring(1).ToUpperInvariant();
        }

        /// <summary>The transition of an ETG name ("PS", any case); null for an unknown name.</summary>
        public static EcTransitionType? Parse(string name)
        {
            EcTransitionType transition;
            if (name == null || name.Trim().Length != 2 ||
                !Enum.TryParse("E" + name.Trim(), true, out transition)) return null;
            return transition;
        }
    }

    /// <summary>FMMU use, numbered as EcEniSlavePdo.EFmmuType.</summary>
    public enum EcFmmuType
    {
        EUndefined = 0,
        EOutputs = 1,
        EInputs = 2,
        EMboxstate = 3
    }

    /// <summary>Sync manager use, numbered as EcEniSlavePdo.ESyncManagerType.</summary>
    public enum EcSyncManagerType
    {
        EUndefined = 0,
        EMboxOut = 1,
        EMboxIn = 2,
        EOutputs = 3,
        EInputs = 4,
        EProcessDataOutput = EOutputs,
        EProcessDataInput = EInputs
    }

    /// <summary>Direction of process data.</summary>
    public enum EcPdoType
    {
        EInput,
        EOutput,
        EBoth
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
