/*
 * Holds fixed column positions and section names for the slave configuration form, plus a lookup
 * that maps a PDO index back to the slot that declares it. The lookup walks the module's slot list
 * in order and resolves each occupied slot's module type. It then compares each declared PDO
 * index, shifted by that slot's offset, with the requested index.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Delta.ESIPaser;
using DevExpress.XtraTreeList.Nodes;
namespace ECATBuilder
{
    public partial class SlaveConfigForm : DevExpress.XtraEditors.XtraForm
    {
        #region IntConstant

        private static readonly int IO_MAPPING_COL_SYMBOL = 4;
        private static readonly int IO_MAPPING_COL_KEY    = 6;
        
        private static readonly int CURR_INDEX     = 0;
        private static readonly int CURR_FLAGS     = 2;
        private static readonly int CURR_DATATYPE  = 3;
        private static readonly int CURR_VALUE     = 4;

        public static readonly string SM_INPUT      = "Inputs";
        public static readonly string SM_OUTPUT     = "Outputs";

        private static readonly int INITCMD_INDEX    = 2;
        private static readonly int INITCMD_SECTION  = 6;

        private static readonly int PDO_MAPPING_COL_NAME_AND_SM = 0;
        private static readonly int PDO_MAPPING_COL_SECTION_NAME = 3;
        #endregion
        #region method
        /// <summary>
        /// Returns the first occupied slot in list order where a PDO of the requested direction
        /// matches pdoIndex. The PDO's declared Index is added to the offset
        /// EcatUtility.GetSlotPdoOffset computes from the slot index, the module and slot-spec
        /// increments, and the PDO's DependOnSlot and DependOnSlotGroup values. For example, a
        /// declared index of 0x1A00 with an offset of 0x10 matches a pdoIndex of 0x1A10.
        /// </summary>
        private SlotInfo FindPdoMappingSlot( PdoType pdoType, int pdoIndex )
        {
            foreach ( SlotInfo slot in ModuleEcat.Slots.SlotList )
            {
                // Skipping empty slots means GetModuleType is only called for occupied ones.
                if ( slot.Empty == true )
                    continue;

                ModuleType moduleType = this.ModuleEcat.GetModuleType(slot);

                // Any PdoType other than TxPdo is matched against RxPdos.
                if ( pdoType == PdoType.TxPdo )
                {
                    if (moduleType.TxPdos.Any(x => 
                                x.Index + EcatUtility.GetSlotPdoOffset(
                                            slot.SlotIndex, 
                                            ModuleEcat.Slots.SlotPdoIncrement, 
                                            slot.SlotSpec.SlotPdoIncrement, 
                                            ModuleEcat.Slots.SlotGroupPdoIncrement, 
                                            slot.SlotSpec.SlotGroupPdoIncrement, 
                                            x.DependOnSlot, 
                                            x.DependOnSlotGroup ) == pdoIndex ) )
                        return slot;
                }
                else
                {
                    if (moduleType.RxPdos.Any(x => 
                                x.Index + EcatUtility.GetSlotPdoOffset(
                                            slot.SlotIndex, 
                                            ModuleEcat.Slots.SlotPdoIncrement, 
                                            slot.SlotSpec.SlotPdoIncrement, 
                                            ModuleEcat.Slots.SlotGroupPdoIncrement, 
                                            slot.SlotSpec.SlotGroupPdoIncrement, 
                                            x.DependOnSlot, 
                                            x.DependOnSlotGroup) == pdoIndex ) )
                        return slot;
                }
            }
            // Null means no occupied slot declares the index, which includes the case where every
            // slot is empty, so callers must check for it.
            return null;
        }       
        #endregion
    }
}
