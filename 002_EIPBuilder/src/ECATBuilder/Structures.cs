/*
 * Serializable data types for a device's slot layout, the identity checks made at startup and a
 * node with a cycle time, plus conversion of CheckType values to and from fixed text tokens. Slots
 * groups the slot limits and increments together with one SlotInfo per slot. A SlotInfo counts as
 * empty until it has a ModuleIdent.
 */
using System;
using System.Collections.Generic;
using Delta.ESIPaser;

namespace ECATBuilder
{
    [Serializable]
    public class Slots
    {
        /// <summary>
        /// Each limit and increment may be null; the constructor sets none of them.
        /// </summary>
        public uint? MaxSlotCount { get; set; }
        public uint? MaxSlotGroupCount { get; set; }
        public uint? SlotPdoIncrement { get; set; }
        public uint? SlotGroupPdoIncrement { get; set; }
        public uint? SlotIndexIncrement { get; set; }
        public uint? SlotGroupIndexIncrement { get; set; }
        //length 等於 MaxSlotCount 存放Slots定義在ESI裡面的 Module Ident
        public List<SlotInfo> SlotList { get; set; }

        public Slots()
        {
            SlotList = new List<SlotInfo>();
        }
    }

    [Serializable]
    public class SlotInfo
    {
        public uint? ModuleIdent { get; set; } = null;

        /// <summary>
        /// 存放 Slot的編號 用來取得 SlotIndex
        /// Slot1 Slot2 Slot3
        /// </summary>
        public uint SlotIndex { get; set; }

        /// <summary>
        /// 存放 Slot資訊 
        /// </summary>
        public Slot SlotSpec { get; set; }

        /// <summary>
        /// True exactly when ModuleIdent is null. The two-argument constructor leaves it null, so a
        /// newly built slot starts out empty.
        /// </summary>
        public bool Empty
        {
            get
            {
                if (ModuleIdent.HasValue == false)
                    return true;

                return false;
            }
        }

        public SlotInfo(uint slotIndex, Slot slotSpec)
        {
            SlotIndex = slotIndex;
            SlotSpec = slotSpec;
        }

        public SlotInfo() 
        {
        }
    }

    [Serializable]
    public class StartupChecking
    {
        /// <summary>
        /// By default the vendor id and product code are checked and the revision number is not
        /// (ENone).
        /// </summary>
        public bool CheckVendorId { get; set; } = true;
        public bool CheckProductCode { get; set; } = true;
        public CheckType CheckRevisionNo { get; set; } = CheckType.ENone;
    }

    static class CheckTypeHelper
    {
        /// <summary>
        /// Maps each of the seven known values to its token; any other value gives "UNDEF".
        /// </summary>
        public static string GetName(this CheckType input)
        {
            switch (input)
            {
                case CheckType.ENone:
                    return "NONE";

                case CheckType.EEq:
                    return "EQ";

                case CheckType.ELwEq:
                    return "LW_EQ";

                case CheckType.EHwEq:
                    return "HW_EQ";

                case CheckType.EEqOrG:
                    return "EQ_OR_G";

                case CheckType.ELwEqHwEqOrG:
                    return "LW_EQ_HW_EQ_OR_G";

                case CheckType.EHwEqLwEqOrG:
                    return "HW_EQ_LW_EQ_OR_G";

                default:
                    return "UNDEF";
            }
        }

        /// <summary>
        /// Ignores the receiver and matches the exact, case-sensitive token. Unknown text,
        /// including "UNDEF" and "eq", gives ENone, so an undefined value that GetName turned into
        /// text comes back as ENone.
        /// </summary>
        public static CheckType Parse(this CheckType input, string value)
        {
            switch (value)
            {
                case "NONE":
                    return CheckType.ENone;

                case "EQ":
                    return CheckType.EEq;

                case "LW_EQ":
                    return CheckType.ELwEq;

                case "HW_EQ":
                    return CheckType.EHwEq;

                case "EQ_OR_G":
                    return CheckType.EEqOrG;

                case "LW_EQ_HW_EQ_OR_G":
                    return CheckType.ELwEqHwEqOrG;

                case "HW_EQ_LW_EQ_OR_G":
                    return CheckType.EHwEqLwEqOrG;

                default:
                    return CheckType.ENone;
            }
        }

    }

    [Serializable]
    public class NodeECAT : EIPBuilder.NodeBase
    {
        /// <summary>
        /// Not set by the constructor, so it starts at 0.
        /// </summary>
        public uint CycleTimeUs { get; set; }

        public NodeECAT()
        {
        }
    }
}
