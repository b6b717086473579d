/*
 * Defines the legacy op-mode shape, where each of two sync units has a mode, a cycle time and a
 * shift time, and converts an OpModeEntry2 from the register-and-factor form into it.
 * ConvertOpMode2 can first return an existing non-user-defined entry from OpModes. Otherwise it
 * builds a new entry: it copies name, description and register flags through RegHelper, then
 * derives each sync unit's mode and times from the factors, the raw times and the device cycle
 * time. Read calls it for each OpModes2 entry before it reassigns OpModes and CycleTime, so the
 * reuse check sees the values from the previous Read.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using EcResources;

namespace EcEniEngine
{
    public partial class EcEniSlaveDc
    {
        /// <summary>
        /// Legacy sync unit mode. ConvertOpMode2 sets EMaster when the time comes from the device
        /// cycle time, ESyncUnit0 when it comes from sync unit 0, and EUserDef when it comes from a
        /// raw time.
        /// </summary>
        public enum ECylceTime
        {
            EOff,
            EMaster,
            ESyncUnit0,
            EUserDef
        }

        /// <summary>
        /// CycleTime and ShiftTime use the scale of the device's CycleTimeUs. The register form
        /// stores them multiplied by 1000.
        /// </summary>
        public class SyncUnit
        {
            public ECylceTime Mode      { get; set; }
            public double CycleTime     { get; set; }
            public double ShiftTime     { get; set; }
        }

        /// <summary>
        /// Only for compatibility with deprecated XML-Files.
        /// Use OpModeEntry2 instead!
        /// </summary>
        public class OpModeEntry
        {
            public bool IsUserDefined   { get; set; }
            public string Name          { get; set; }
            public string Description   { get; set; }
            public bool   UseSyncUnits  { get; set; }
            
            public SyncUnit SyncUnit0   { get; set; }
            public SyncUnit SyncUnit1   { get; set; }

            public ushort AssignActivate    { get; set; }
            public bool   Latch0Enabled     { get; set; }
            public bool   Latch1Enabled     { get; set; }

            /// <summary>
            /// Uses the same key format as OpModeEntry2.SearchKey, so Read can pair legacy and
            /// register-based entries. The key is "UserDefined" alone, or otherwise Name, a dot and
            /// Description. It returns null when AssertArgument returns true for the Name check.
            /// </summary>
            public string SearchKey
            {
                get 
                {
                    if (Logger.InternalError.AssertArgument(Name != null, "EcEniSlaveDc.OpModeEntry.SearchKey: Name is null!")) return null;

                    if (Name.Equals("UserDefined")) return Name;
                    return Name + "." + Description;
                }
            }

            /// <summary>
            /// Both sync units always exist, because both conversions read and write SyncUnit0 and
            /// SyncUnit1 members directly.
            /// </summary>
            public OpModeEntry()
            {
                SyncUnit0 = new SyncUnit();
                SyncUnit1 = new SyncUnit();
            }

            public override string ToString()
            {
                return Description ?? Name;
            }
        }

        /// <summary>
        /// Only for compatibility with deprecated XML-Files.
        /// Converts the object to OpModeEntry.
        /// </summary>
        private EcEniSlaveDc.OpModeEntry ConvertOpMode2(EcEniSlaveDc.OpModeEntry2 ecOpMode)
        {
            // A built-in entry is reused only when a cycle time was recorded and it still equals
            // the device cycle time. CycleTime starts at 0, so the first Read after construction
            // builds new entries unless CycleTime was set from outside.
            if (CycleTime > 0 && CycleTime == _slave.Device.SettingsData.CycleTimeUs)
            {
                OpModeEntry eqOpMode = OpModes.FirstOrDefault(o => !o.IsUserDefined && o.Name.Equals(ecOpMode.Name));
                if (eqOpMode != null) return eqOpMode;
            }

            OpModeEntry r_opMode = new OpModeEntry();
            r_opMode.IsUserDefined = ecOpMode.Name.Equals("UserDefined");
            r_opMode.Name = ecOpMode.Name;
            r_opMode.Description = ecOpMode.Description;
            r_opMode.UseSyncUnits = ecOpMode.RegHelper.SyncOutEnabled;

            r_opMode.AssignActivate = ecOpMode.RegHelper.AssignActivate;

            r_opMode.Latch0Enabled = ecOpMode.RegHelper.Latch0Enabled;
            r_opMode.Latch1Enabled = ecOpMode.RegHelper.Latch1Enabled;

            EcEniSlaveDc.OpModeEntry2 oldEntry = ecOpMode;
            bool sync0Enable = ecOpMode.RegHelper.Sync0Enabled;
            // A raw CycleTimeSync0 above zero makes sync unit 0 user-defined. Otherwise its time
            // follows the device cycle time.
            CycleTimeMode sync0Mode = oldEntry.CycleTimeSync0 > 0 ? CycleTimeMode.EUserDef : CycleTimeMode.ESyncUnit;
            double sync0Multi = 1;
            // The factor scales the device cycle time: a negative value divides, a positive value
            // multiplies, and null or zero means 1. Example: factor -4 with a device cycle time of
            // 1000 gives 0.25 * 1000 = 250, and factor 2 gives 2000.
            if (oldEntry.FactorCycleTimeSync0.HasValue && oldEntry.FactorCycleTimeSync0.Value != 0)
            {
                sync0Multi = oldEntry.FactorCycleTimeSync0.Value < 0 ? 1.0 / Math.Abs(oldEntry.FactorCycleTimeSync0.Value) : oldEntry.FactorCycleTimeSync0.Value;
            }
            double sync0CycleTime = sync0Multi * _slave.Device.SettingsData.CycleTimeUs;
            // Raw register times are divided by 1000 to reach the scale of CycleTimeUs. A zero raw
            // time falls back to the factor-derived value.
            double sync0UserDefCycleTime = oldEntry.CycleTimeSync0 > 0 ? oldEntry.CycleTimeSync0 / 1000.0 : sync0CycleTime;
            double sync0ShiftTime = oldEntry.ShiftTimeSync0 / 1000.0;

            // The unit stays EOff unless the Sync0 bit is set. The shift time is written only for
            // an enabled unit.
            r_opMode.SyncUnit0.Mode = ECylceTime.EOff;
            if (sync0Enable)
            {
                if (sync0Mode == CycleTimeMode.ESyncUnit)
                {
                    r_opMode.SyncUnit0.Mode = ECylceTime.EMaster;
                    r_opMode.SyncUnit0.CycleTime = sync0CycleTime;
                }

                if (sync0Mode == CycleTimeMode.EUserDef)
                {
                    r_opMode.SyncUnit0.Mode = ECylceTime.EUserDef;
                    r_opMode.SyncUnit0.CycleTime = sync0UserDefCycleTime;
                }

                r_opMode.SyncUnit0.ShiftTime = sync0ShiftTime;
            }

            bool sync1Enable = ecOpMode.RegHelper.Sync1Enabled;

            // The sign of the sync unit 1 factor picks the reference. A positive value links to
            // sync unit 0, a negative value refers to the device cycle, and null or zero leaves
            // the unit user-defined.
            CycleTimeMode sync1Mode = CycleTimeMode.EUserDef;
            if (oldEntry.FactorCycleTimeSync1.HasValue && oldEntry.FactorCycleTimeSync1.Value != 0)
            {
                sync1Mode = oldEntry.FactorCycleTimeSync1.Value >= 0 ? CycleTimeMode.ESyncUnit0 : CycleTimeMode.ESyncUnit;
            }
            double sync1Multi = 1;
            // Only a negative factor multiplies the cycle time read from
            // SlaveConfig.ConfigurationDevice.Settings. Example: factor -3 with 1000 gives 3000.
            if (oldEntry.FactorCycleTimeSync1.HasValue && oldEntry.FactorCycleTimeSync1.Value < 0)
            {
                sync1Multi = Math.Abs(oldEntry.FactorCycleTimeSync1.Value);
            }
            double sync1CycleTime = _slave.SlaveConfig.ConfigurationDevice.Settings.CycleTimeUs * sync1Multi;

            // Only a positive factor multiplies sync unit 0's time. Example: factor 2 with sync
            // unit 0 at 500 gives a linkedCycleTime of 1000.
            double multiFactor = 1;
            if (oldEntry.FactorCycleTimeSync1.HasValue && oldEntry.FactorCycleTimeSync1.Value > 0)
            {
                multiFactor = Math.Abs(oldEntry.FactorCycleTimeSync1.Value);
            }
            double linkedCycleTime = (sync0Mode == CycleTimeMode.ESyncUnit ? sync0CycleTime : sync0UserDefCycleTime) * multiFactor;
            // If there is no raw sync unit 1 time, a user-defined unit falls back to the linked
            // time.
            double sync1UserDefCycleTime = oldEntry.CycleTimeSync1 > 0 ? oldEntry.CycleTimeSync1 / 1000.0 : linkedCycleTime;
            double sync1ShiftTime = oldEntry.ShiftTimeSync1 / 1000.0;

            r_opMode.SyncUnit1.Mode = ECylceTime.EOff;
            if (sync1Enable)
            {
                if (sync1Mode == CycleTimeMode.ESyncUnit)
                {
                    r_opMode.SyncUnit1.Mode = ECylceTime.EMaster;
                    r_opMode.SyncUnit1.CycleTime = sync1CycleTime;
                }
                if (sync1Mode == CycleTimeMode.ESyncUnit0)
                {
                    r_opMode.SyncUnit1.Mode = ECylceTime.ESyncUnit0;
                    r_opMode.SyncUnit1.CycleTime = linkedCycleTime;
                }
                if (sync1Mode == CycleTimeMode.EUserDef)
                {
                    r_opMode.SyncUnit1.Mode = ECylceTime.EUserDef;
                    r_opMode.SyncUnit1.CycleTime = sync1UserDefCycleTime;
                }

                r_opMode.SyncUnit1.ShiftTime = sync1ShiftTime;
            }

            // If unit 1 is linked to a disabled unit 0, it becomes user-defined and keeps the
            // linked cycle time already stored.
            if (r_opMode.SyncUnit0.Mode == ECylceTime.EOff && r_opMode.SyncUnit1.Mode == ECylceTime.ESyncUnit0)
            {
                r_opMode.SyncUnit1.Mode = ECylceTime.EUserDef;
            }

            return r_opMode;
        }
    }
}
