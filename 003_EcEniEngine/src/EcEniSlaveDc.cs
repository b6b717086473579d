/*
 * Manages the distributed-clock settings of one slave and keeps two views of its op modes in step.
 * OpModes2 is converted field by field from the slave information, and OpModes is the legacy view
 * derived from OpModes2. Create builds the object and registers the DC features. Read must run
 * before the lists and Settings hold data. Write and Write2 push a chosen op mode back by making
 * it the slave information's SelectedOpMode and updating device dependencies. Built-in op modes
 * are matched by SearchKey, while user-defined ones are written into the single "UserDefined" op
 * mode that the constructor adds for DC-capable slaves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using EcResources;

namespace EcEniEngine
{
    public partial class EcEniSlaveDc
    {
        /// <summary>
        /// The slave whose SlaveConfig and Device every conversion reads and writes.
        /// </summary>
        readonly EcEniSlave _slave;

        public ReadOnlyCollection<OpModeEntry> OpModes { get; set; }

        public ReadOnlyCollection<OpModeEntry2> OpModes2 { get; set; }

        public DcSettings Settings { get; set; }

        /// <summary>
        /// Device cycle time captured at the last Read. ConvertOpMode2 reuses built-in legacy
        /// entries only while it still matches.
        /// </summary>
        public uint     CycleTime       { get; set; }

        public DcSettings2 Settings2 { get; set; }

        /// <summary>
        /// Starts with empty lists and settings that hold no op mode. For a DC-capable slave it
        /// adds a "UserDefined" op mode, described "User-Defined", to the slave information if none
        /// exists, because both user-defined conversions return null without it.
        /// </summary>
        private EcEniSlaveDc(EcEniSlave slave) 
        {
            _slave = slave;

            OpModes = new List<OpModeEntry>().AsReadOnly();
            Settings = new DcSettings();

            
            OpModes2 = new List<OpModeEntry2>().AsReadOnly();
            Settings2 = new DcSettings2();

            if (_slave.SlaveConfig.Information.DcSupported)
            {
                if (_slave.SlaveConfig.Information.Dc.OpModes.FirstOrDefault(o => o.Name.Equals("UserDefined")) == null)
                {
                    _slave.SlaveConfig.Information.Dc.OpModes.Add(new EcInfoDcOpMode(_slave.SlaveConfig.Information.Dc) { Name = "UserDefined", Desc = "User-Defined" });
                }
            }
        }

        public static EcEniSlaveDc Create(EcEniSlave slave) 
        {
            // Returns null when AssertArgument returns true for the slave check.
            if (Logger.InternalError.AssertArgument(slave != null, "EcSlaveDc: slave is null!")) return null;

            EcEniSlaveDc slaveDc = new EcEniSlaveDc(slave);
            if (slave.SlaveConfig.Information.DcSupported) slave.Features.Add(EcEniSlave.EFeature.EDc);
            if (slave.SlaveConfig.Information.DcWithOversampling) slave.Features.Add(EcEniSlave.EFeature.EDcWithOversampling);
            return slaveDc;
        }
        
        public void Read()
        {
            List<OpModeEntry2> opModes = new List<OpModeEntry2>();

            // For each SearchKey the first op mode wins, and later duplicates are skipped.
            foreach (EcInfoDcOpMode opMode in _slave.SlaveConfig.Information.Dc.OpModes)
            {
                if (opModes.FirstOrDefault(o => o.SearchKey.Equals(opMode.SearchKey)) != null) continue;
                
                opModes.Add(ConvertOpMode(opMode));
            }

            OpModes2 = opModes.AsReadOnly();
            // Uses the list entry whose key matches the selected op mode. If none matches, it uses
            // a fresh conversion of the selected op mode that is not part of OpModes2.
            Settings2.OpMode = OpModes2.FirstOrDefault(o => o.SearchKey.Equals(_slave.SlaveConfig.Information.Dc.SelectedOpMode.SearchKey));
            if (Settings2.OpMode == null)
            { 
                // set user defined mode
                Settings2.OpMode = ConvertOpMode(_slave.SlaveConfig.Information.Dc.SelectedOpMode);
            }
            Settings2.DcActive = _slave.SlaveConfig.Information.Dc.DcEnabled();





            // OpModes and CycleTime are assigned only after the Select runs, so ConvertOpMode2
            // still sees the values from the previous Read when it decides whether to reuse
            // entries.
            OpModes = OpModes2.Select(ConvertOpMode2).ToList().AsReadOnly();
            CycleTime = _slave.Device.SettingsData.CycleTimeUs;

            // The legacy OpMode is matched by SearchKey and can be null, for example when
            // Settings2.OpMode came from the fresh conversion above.
            Settings = new DcSettings
            {
                OpMode = OpModes.FirstOrDefault(o => o.SearchKey.Equals(Settings2.OpMode.SearchKey)),
                DcActive = Settings2.DcActive
            };
        }

        public bool Write(DcSettings settings, bool skipUpdateDependencies = false)
        {
            // Built-in modes are looked up in the slave information by SearchKey, and the method
            // returns false when none matches.
            if (!settings.OpMode.IsUserDefined)
            {
                EcInfoDcOpMode opMode = _slave.SlaveConfig.Information.Dc.OpModes.FirstOrDefault(o => o.SearchKey.Equals(settings.OpMode.SearchKey));
                if (opMode == null) return false;

                _slave.SlaveConfig.Information.Dc.SelectedOpMode = opMode;
                // This branch calls UpdateDependencies without reading skipUpdateDependencies;
                // only the user-defined branch passes the flag on.
                _slave.Device.UpdateDependencies();
                
                return true;
            }
            else
            {
                // User-defined legacy settings are converted into OpModes2's "UserDefined" entry,
                // which is changed in place, and handed to Write2 with DcActive copied along.
                DcSettings2 settings2 = new DcSettings2();
                settings2.OpMode = ConvertOpMode2(settings.OpMode);
                settings2.DcActive = settings.DcActive;

                return Write2(settings2, skipUpdateDependencies);
            }
        }

        public bool Write2(DcSettings2 settings, bool skipUpdateDependencies = false)
        {
            // Neither branch reads skipUpdateDependencies, and both call UpdateDependencies after
            // selecting the op mode.
            if (!settings.OpMode.IsUserDefined)
            {
                EcInfoDcOpMode opMode = _slave.SlaveConfig.Information.Dc.OpModes.FirstOrDefault(o => o.SearchKey.Equals(settings.OpMode.SearchKey));
                if (opMode == null) return false;

                _slave.SlaveConfig.Information.Dc.SelectedOpMode = opMode;
                _slave.Device.UpdateDependencies();
                
                return true;
            }
            else
            {
                OpModeEntry2 userDefined = settings.OpMode;
                // ConvertOpMode rewrites the slave information's "UserDefined" op mode and returns
                // it. It returns null when none exists, which makes Write2 return false.
                EcInfoDcOpMode opMode = ConvertOpMode(userDefined);
                if (opMode == null) return false;

                _slave.SlaveConfig.Information.Dc.SelectedOpMode = opMode;
                _slave.Device.UpdateDependencies();

                return true;
            }
        }

        /// <summary>
        /// Updates a user defined OpMode. (No check for src.Name)
        /// </summary>
        private static void UpdateUserDefinedOpMode(EcInfoDcOpMode src, EcInfoDcOpMode dst)
        {
            dst.Desc = src.Desc;

            dst.RegLatch = src.RegLatch;
            dst.RegSyncControl = src.RegSyncControl;

            dst.FactorCycleTimeSync0  = src.FactorCycleTimeSync0;
            dst.CycleTimeSync0  = src.CycleTimeSync0;

            dst.FactorShiftTimeSync0  = src.FactorShiftTimeSync0;
            dst.ShiftTimeSync0  = src.ShiftTimeSync0;

            dst.FactorCycleTimeSync1  = src.FactorCycleTimeSync1;
            dst.CycleTimeSync1  = src.CycleTimeSync1;

            dst.FactorShiftTimeSync1  = src.FactorShiftTimeSync1;
            dst.ShiftTimeSync1  = src.ShiftTimeSync1;

            // SmList is replaced by a new list holding the same Sm objects. A null source list
            // leaves the destination's list unchanged.
            if (src.SmList != null)
            {
                dst.SmList = new List<EcInfoDcOpMode.Sm>();
                foreach (EcInfoDcOpMode.Sm sm in src.SmList)
                {
                    dst.SmList.Add(sm);
                }
            }
        }

        /// <summary>
        /// Updates a user defined OpMode. (No check for src.Name)
        /// </summary>
        private static void UpdateUserDefinedOpMode(OpModeEntry2 src, OpModeEntry2 dst)
        {
            dst.Description = src.Description;

            dst.RegLatch = src.RegLatch;
            dst.RegSyncControl = src.RegSyncControl;

            dst.FactorCycleTimeSync0 = src.FactorCycleTimeSync0;
            dst.CycleTimeSync0 = src.CycleTimeSync0;

            dst.FactorShiftTimeSync0 = src.FactorShiftTimeSync0;
            dst.ShiftTimeSync0 = src.ShiftTimeSync0;

            dst.FactorCycleTimeSync1 = src.FactorCycleTimeSync1;
            dst.CycleTimeSync1 = src.CycleTimeSync1;

            dst.FactorShiftTimeSync1 = src.FactorShiftTimeSync1;
            dst.ShiftTimeSync1 = src.ShiftTimeSync1;

            // The destination's existing list is cleared and refilled with the same Sm objects, so
            // it stays the same list instance.
            if (src.SmList != null)
            {
                dst.SmList.Clear();
                foreach (EcEniSlaveDc.Sm sm in src.SmList)
                {
                    dst.SmList.Add(sm);
                }
            }
        }

        /// <summary>
        /// Internal choice of sync unit timing in ConvertOpMode2. ESyncUnit follows the device
        /// cycle time, EUserDef uses raw register times, and ESyncUnit0 follows sync unit 0.
        /// </summary>
        private enum CycleTimeMode
        {
            ESyncUnit   = 0,
            EUserDef    = 1,
            ESyncUnit0  = 2
        }

        /// <summary>
        /// Returns the integer ratio between two cycle times. It is positive and truncated when
        /// cycleTime is larger, negated and truncated when it is smaller, and 1 when they are
        /// equal. Example with base 1000: 2500 gives 2, 250 gives -4, and 300 gives -3.
        /// </summary>
        public static int CalcMultiplicator(double baseCycleTime, double cycleTime)
        {
            // m = 250 * 1000 ns / cycle
            //        10 * 1000 ns / base
            //      m = 250 / 10 = 25
            if (cycleTime > baseCycleTime)
            {
                int multi = (int) (cycleTime / baseCycleTime);
                return multi;
            }
            else
            {
                if (baseCycleTime > cycleTime)
                {
                    return ((int)(baseCycleTime / cycleTime)) * -1;
                }
            }

            return 1;
        }

        /// <summary>
        /// Converts an OpMode of the slave information to an OpModeEntry2.
        /// </summary>
        private OpModeEntry2 ConvertOpMode(EcInfoDcOpMode ecOpMode)
        {
            // Plain field copy. SmList is not copied, so the new entry starts with the empty list
            // from the OpModeEntry2 constructor.
            OpModeEntry2 r_opMode = new OpModeEntry2();

            // User-defined status comes from the name alone.
            r_opMode.IsUserDefined = ecOpMode.Name.Equals("UserDefined");
            r_opMode.Name = ecOpMode.Name;
            r_opMode.Description = ecOpMode.Desc;

            r_opMode.RegLatch = ecOpMode.RegLatch;
            r_opMode.RegSyncControl = ecOpMode.RegSyncControl;

            r_opMode.FactorCycleTimeSync0 = ecOpMode.FactorCycleTimeSync0;
            r_opMode.CycleTimeSync0 = ecOpMode.CycleTimeSync0;

            r_opMode.FactorShiftTimeSync0 = ecOpMode.FactorShiftTimeSync0;
            r_opMode.ShiftTimeSync0 = ecOpMode.ShiftTimeSync0;

            r_opMode.FactorCycleTimeSync1 = ecOpMode.FactorCycleTimeSync1;
            r_opMode.CycleTimeSync1 = ecOpMode.CycleTimeSync1;

            r_opMode.FactorShiftTimeSync1 = ecOpMode.FactorShiftTimeSync1;
            r_opMode.ShiftTimeSync1 = ecOpMode.ShiftTimeSync1;

            return r_opMode;
        }
    }
}
