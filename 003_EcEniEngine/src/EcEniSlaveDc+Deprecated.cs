/*
 * Converts op modes back toward the slave information. ConvertOpMode writes an OpModeEntry2 into
 * the slave information's "UserDefined" op mode and returns it. ConvertOpMode2 turns a legacy
 * OpModeEntry into an OpModeEntry2: either an existing built-in entry from OpModes2, or that
 * list's "UserDefined" entry rewritten in place. Both return null when no "UserDefined" op mode
 * exists; the constructor adds one to the slave information for DC-capable slaves, and Read
 * carries it into OpModes2. Write chains them for a user-defined legacy entry: ConvertOpMode2 runs
 * first, then Write2 calls ConvertOpMode, and the result becomes SelectedOpMode.
 */
using System;
using System.Linq;
using System.Linq.Expressions;

namespace EcEniEngine
{
    public partial class EcEniSlaveDc
    {
        /// <summary>
        /// Writes the OpModeEntry2 into the user defined OpMode of the slave information.
        /// </summary>
        private EcInfoDcOpMode ConvertOpMode(EcEniSlaveDc.OpModeEntry2 ecOpMode)
        {
            EcInfoDcOpMode userDefinedOpMode = _slave.SlaveConfig.Information.Dc.OpModes.FirstOrDefault(o => o.Name.Equals("UserDefined"));
            if (userDefinedOpMode == null) return null;

            // An op mode whose Desc matches the entry's Description is copied in first. The
            // assignments below overwrite every copied field except SmList, so the net effect is
            // that this op mode's SmList is carried over.
            EcInfoDcOpMode eqEcOpMode = _slave.SlaveConfig.Information.Dc.OpModes.FirstOrDefault(o => o.Desc.Equals(ecOpMode.Description));
            if (eqEcOpMode != null)
            {
                UpdateUserDefinedOpMode(eqEcOpMode, userDefinedOpMode);
            }

            // update userDefinedOpMode with ecOpMode
            userDefinedOpMode.Desc = ecOpMode.Description;
            userDefinedOpMode.RegLatch = ecOpMode.RegLatch;
            userDefinedOpMode.RegSyncControl = ecOpMode.RegSyncControl;
            userDefinedOpMode.FactorCycleTimeSync0 = ecOpMode.FactorCycleTimeSync0;
            userDefinedOpMode.CycleTimeSync0 = ecOpMode.CycleTimeSync0;
            userDefinedOpMode.FactorShiftTimeSync0 = ecOpMode.FactorShiftTimeSync0;
            userDefinedOpMode.ShiftTimeSync0 = ecOpMode.ShiftTimeSync0;
            userDefinedOpMode.FactorCycleTimeSync1 = ecOpMode.FactorCycleTimeSync1;
            userDefinedOpMode.CycleTimeSync1 = ecOpMode.CycleTimeSync1;
            userDefinedOpMode.FactorShiftTimeSync1 = ecOpMode.FactorShiftTimeSync1;
            userDefinedOpMode.ShiftTimeSync1 = ecOpMode.ShiftTimeSync1;

            // The returned object is the shared "UserDefined" op mode of the slave information,
            // changed in place. Write2 then makes it SelectedOpMode.
            return userDefinedOpMode;
        }

        /// <summary>
        /// Only for compatibility with deprecated XML-Files.
        /// Converts the object to OpModeEntry2.
        /// </summary>
        private EcEniSlaveDc.OpModeEntry2 ConvertOpMode2(EcEniSlaveDc.OpModeEntry ecOpMode)
        {
            // search for existing opMode in deprecated xml
            OpModeEntry2 eqOpMode = OpModes2.FirstOrDefault(o => !o.IsUserDefined && o.Name.Equals(ecOpMode.Name));
            // A built-in match by Name is returned unchanged, so sync times and flags set on the
            // legacy entry are not applied to it.
            if (eqOpMode != null) return eqOpMode;
            
            // update opMode
            OpModeEntry2 userDefinedOpMode = OpModes2.FirstOrDefault(o => o.Name.Equals("UserDefined"));
            // Returns null when Read put no "UserDefined" entry into OpModes2.
            if (userDefinedOpMode == null) return null;

            // Only the match's SmList survives the assignments that follow. RegLatch, the factor
            // shift times and the RegSyncControl bits not set below keep their values, either from
            // this copy or from earlier calls.
            OpModeEntry2 eqUserDef = OpModes2.FirstOrDefault(o => o.Description.Equals(ecOpMode.Description));
            if (eqUserDef != null)
            {
                UpdateUserDefinedOpMode(eqUserDef, userDefinedOpMode);
            }

            // update userDefinedOpMode with ecOpMode
            OpModeEntry oldEntry = ecOpMode;
            userDefinedOpMode.Description = oldEntry.Description;
            // Each RegHelper setter changes one bit of RegSyncControl and leaves the other bits as
            // they were.
            userDefinedOpMode.RegHelper.SyncOutEnabled = ecOpMode.UseSyncUnits;

            

            if (oldEntry.SyncUnit0.Mode != ECylceTime.EOff)
            {
                userDefinedOpMode.RegHelper.Sync0Enabled = true;
                // Legacy times are multiplied by 1000 and truncated into the raw register fields.
                userDefinedOpMode.ShiftTimeSync0 = (int)(oldEntry.SyncUnit0.ShiftTime * 1000);

                // A zero cycle time is replaced by the device cycle time on the caller's legacy
                // entry itself, before the factor is computed.
                if (oldEntry.SyncUnit0.CycleTime == 0) oldEntry.SyncUnit0.CycleTime = _slave.Device.SettingsData.CycleTimeUs;

                // Master mode stores a zero raw time plus a factor. Example: a device cycle of
                // 1000 and a unit time of 250 give CalcMultiplicator -4, which the reverse
                // ConvertOpMode2 turns back into 250.
                if (oldEntry.SyncUnit0.Mode == ECylceTime.EMaster)
                {
                    userDefinedOpMode.CycleTimeSync0 = 0;
                    userDefinedOpMode.FactorCycleTimeSync0 = CalcMultiplicator(_slave.Device.SettingsData.CycleTimeUs, oldEntry.SyncUnit0.CycleTime);
                }
                else if (oldEntry.SyncUnit0.Mode == ECylceTime.EUserDef)
                {
                    userDefinedOpMode.CycleTimeSync0 = (uint)(oldEntry.SyncUnit0.CycleTime * 1000);
                    userDefinedOpMode.FactorCycleTimeSync0 = null;
                }
            }
            else
            {
                userDefinedOpMode.RegHelper.Sync0Enabled = false;
            }

            if (oldEntry.SyncUnit1.Mode != ECylceTime.EOff)
            {
                userDefinedOpMode.RegHelper.Sync1Enabled = true;
                userDefinedOpMode.ShiftTimeSync1 = (int)(oldEntry.SyncUnit1.ShiftTime * 1000);

                if (oldEntry.SyncUnit1.CycleTime == 0) oldEntry.SyncUnit1.CycleTime = _slave.Device.SettingsData.CycleTimeUs;

                if (oldEntry.SyncUnit1.Mode == ECylceTime.EMaster)
                {
                    userDefinedOpMode.CycleTimeSync1 = 0;
                    // Unit 1's factor is negated because a negative sign means the time is
                    // relative to the device cycle. Example: 1000 and 3000 give -3. A non-negative
                    // result, which comes from a unit time at or below the device cycle, is forced
                    // to -1.
                    userDefinedOpMode.FactorCycleTimeSync1 = CalcMultiplicator(_slave.Device.SettingsData.CycleTimeUs, oldEntry.SyncUnit1.CycleTime) * -1;

                    if (userDefinedOpMode.FactorCycleTimeSync1 >= 0) userDefinedOpMode.FactorCycleTimeSync1 = -1;
                }
                else if (oldEntry.SyncUnit1.Mode == ECylceTime.ESyncUnit0)
                {
                    userDefinedOpMode.CycleTimeSync1 = 0;
                    // Linked mode stores a positive factor relative to sync unit 0. Example: 500
                    // and 1000 give 2. A unit 1 time shorter than unit 0 gives a non-positive
                    // value, which is replaced by 1.
                    userDefinedOpMode.FactorCycleTimeSync1 = CalcMultiplicator(oldEntry.SyncUnit0.CycleTime, oldEntry.SyncUnit1.CycleTime);

                    if (userDefinedOpMode.FactorCycleTimeSync1 <= 0) userDefinedOpMode.FactorCycleTimeSync1 = 1;
                }
                else if (oldEntry.SyncUnit1.Mode == ECylceTime.EUserDef)
                {
                    // A null factor makes the reverse conversion pick user-defined mode for sync
                    // unit 1.
                    userDefinedOpMode.CycleTimeSync1 = (uint)(oldEntry.SyncUnit1.CycleTime * 1000);
                    userDefinedOpMode.FactorCycleTimeSync1 = null;
                }
            }
            else
            {
                userDefinedOpMode.RegHelper.Sync1Enabled = false;
            }

            // The returned object is the "UserDefined" entry held in OpModes2, so that list
            // reflects every change made here.
            return userDefinedOpMode;
        }

    }
}
