using System;

namespace EcEniEngine
{
    /// <summary>
    /// Kind of a sync manager (ESI Sm text: MBoxOut, MBoxIn, Outputs, Inputs). The values match
    /// EcEniSlavePdo.ESyncManagerType, which casts them.
    /// </summary>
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

    /// <summary>
    /// Kind of an FMMU (ESI Fmmu text: Outputs, Inputs, MBoxState). The values match
    /// EcEniSlavePdo.EFmmuType, which casts them.
    /// </summary>
    public enum EcFmmuType
    {
        EUndefined = 0,
        EOutputs = 1,
        EInputs = 2,
        EMboxstate = 3
    }

    /// <summary>
    /// Direction of a PDO: TxPdo is an input of the master, RxPdo an output
    /// </summary>
    public enum EcPdoType
    {
        EInput,
        EOutput,
        EBoth
    }

    /// <summary>
    /// EtherCAT state transitions of init commands (ESI/ENI Transition text: IP, PS, ...); 0 is no
    /// transition.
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
        /// <summary>
        /// The two-letter ESI/ENI name, e.g. EPs gives "PS"
        /// </summary>
        public static string GetName(EcTransitionType transition)
        {
            return transition.ToString().Substring(1).ToUpperInvariant();
        }

        /// <summary>
        /// Parses the two-letter name, ignoring case; null when the text names no transition
        /// </summary>
        public static EcTransitionType? Parse(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            foreach (EcTransitionType t in Enum.GetValues(typeof(EcTransitionType)))
            {
                if (GetName(t).Equals(name.Trim(), StringComparison.OrdinalIgnoreCase))
                    return t;
            }
            return null;
        }
    }
}
