/*
 * Holds the register-based op mode model. OpModeEntry2 stores the two DC register bytes, plus
 * cycle and shift values and factors for each sync unit. Its RegHelper reads and writes single
 * bits, and the combined AssignActivate word, directly in those bytes. Sm and Pdo describe the
 * SmList kept with an entry. DcSettings and DcSettings2 pair a legacy or register-based op mode
 * with a DC-active flag, for Write and Write2 respectively.
 */
using System;
using System.Collections.Generic;
using EcResources;

namespace EcEniEngine
{
    public partial class EcEniSlaveDc
    {
        /// <summary>
        /// Gives OpModeEntryHelper access to the two register bytes it edits.
        /// </summary>
        public interface IOpModeEntry
        {
            byte RegLatch { get; set; }
            byte RegSyncControl { get; set; }
        }

        /// <summary>
        /// Keeps a reference to the entry, not a copy, so every setter writes straight into the
        /// entry's RegLatch and RegSyncControl.
        /// </summary>
        public class OpModeEntryHelper
        {
            private readonly IOpModeEntry _entry;

            private byte RegLatch
            {
                get { return _entry.RegLatch; }
                set { _entry.RegLatch = value; }
            }

            private byte RegSyncControl
            {
                get { return _entry.RegSyncControl; }
                set { _entry.RegSyncControl = value; }
            }

            /// <summary>
            /// RegSyncControl is the high byte and RegLatch the low byte. Example: RegSyncControl
            /// 0x07 and RegLatch 0x30 give 0x0730, and setting 0x0730 splits back into the same two
            /// bytes.
            /// </summary>
            public ushort AssignActivate
            {
                get { return (ushort)((RegSyncControl << 8) | RegLatch); }
                set
                {
                    RegLatch = (byte)value;
                    RegSyncControl = (byte)(value >> 8);
                }
            }

            /// <summary>
            /// Bit 0 of RegSyncControl. Bits 1 and 2 hold the Sync0 and Sync1 flags below, and
            /// clearing masks only the chosen bit before the cast back to byte.
            /// </summary>
            public bool SyncOutEnabled
            {
                get { return (RegSyncControl & (1 << 0)) != 0; }
                set
                {
                    if (value)
                        RegSyncControl |= 1 << 0;
                    else
                        RegSyncControl = (byte)(RegSyncControl & (~ (1 << 0)));
                }
            }

            public bool Sync0Enabled
            {
                get { return (RegSyncControl & (1 << 1)) != 0; }
                set
                {
                    if (value)
                        RegSyncControl |= 1 << 1;
                    else
                        RegSyncControl = (byte)(RegSyncControl & (~(1 << 1)));
                }
            }

            public bool Sync1Enabled
            {
                get { return (RegSyncControl & (1 << 2)) != 0; }
                set
                {
                    if (value)
                        RegSyncControl |= 1 << 2;
                    else
                        RegSyncControl = (byte)(RegSyncControl & (~(1 << 2)));
                }
            }

            /// <summary>
            /// Latch flags use bits 4 and 5 of RegLatch. The other bits of the byte are left as
            /// they are.
            /// </summary>
            public bool Latch0Enabled
            {
                get { return (RegLatch & (1 << 4)) != 0; }
                set
                {
                    if (value)
                        RegLatch |= 1 << 4;
                    else
                        RegLatch = (byte)(RegLatch & (~(1 << 4)));
                }
            }

            public bool Latch1Enabled
            {
                get { return (RegLatch & (1 << 5)) != 0; }
                set
                {
                    if (value)
                        RegLatch |= 1 << 5;
                    else
                        RegLatch = (byte)(RegLatch & (~(1 << 5)));
                }
            }

            public OpModeEntryHelper(IOpModeEntry entry)
            {
                _entry = entry;
            }
        }

        /// <summary>
        /// Represents an entry for the opmodes list box.
        /// </summary>
        public class OpModeEntry2 : IOpModeEntry
        {
            /// <summary>
            /// Created in the constructor with this entry, so RegHelper always edits this object's
            /// own register bytes.
            /// </summary>
            private readonly OpModeEntryHelper _helper;
            
            public bool IsUserDefined       { get; set; }
            public string Name              { get; set; }
            public string Description       { get; set; }

            public byte RegLatch            { get; set; }
            public byte RegSyncControl      { get; set; }

            /// <summary>
            /// ConvertOpMode2 reads the signs of these nullable factors. For sync unit 0, a
            /// negative value divides and a positive value multiplies the device cycle time. For
            /// sync unit 1, a positive value links to sync unit 0 and a negative value multiplies
            /// the device cycle. Null or zero counts as a multiplier of 1 for unit 0 and as
            /// user-defined for unit 1.
            /// </summary>
            public int?     FactorCycleTimeSync0    { get; set; }
            /// <summary>
            /// Raw times are 1000 times the scale of the legacy SyncUnit values, and ConvertOpMode2
            /// divides them by 1000.
            /// </summary>
            public uint     CycleTimeSync0          { get; set; }
            public int?     FactorShiftTimeSync0    { get; set; }
            public int      ShiftTimeSync0          { get; set; }
            public int?     FactorCycleTimeSync1    { get; set; }
            public uint     CycleTimeSync1          { get; set; }
            public int?     FactorShiftTimeSync1    { get; set; }
            public int      ShiftTimeSync1          { get; set; }

            public List<Sm> SmList                  { get; set; }

            public OpModeEntryHelper RegHelper
            {
                get { return _helper; }
            }

            /// <summary>
            /// Read, Write and Write2 use this key to match entries to slave-information op modes.
            /// It is "UserDefined" alone, or otherwise "X.Y" for Name X and Description Y; a null
            /// Description gives "X.". It returns null when AssertArgument returns true for the
            /// Name check.
            /// </summary>
            public string SearchKey
            {
                get
                {
                    if (Logger.InternalError.AssertArgument(Name != null, "EcEniSlaveDc.OpModeEntry2.SearchKey: Name is null!")) return null;

                    if (Name.Equals("UserDefined")) return Name;
                    return Name + "." + Description;
                }
            }

            public OpModeEntry2()
            {
                _helper = new OpModeEntryHelper(this);
                SmList = new List<Sm>();
            }

            public override string ToString()
            {
                return Description ?? Name;
            }
        }

        /// <summary>
        /// Represents the first part of the DC mask in XML.
        /// </summary>
        public class Sm
        {
            public int No { get; set; }

            /// <summary>
            /// Only the constructor or derived classes can replace the list; other callers add to
            /// it.
            /// </summary>
            public List<Pdo> Pdos { get; protected set; }

            public Sm()
            {
                Pdos = new List<Pdo>();
            }

            public class Pdo
            {
                public uint Index { get; set; }
                public int? OsFac { get; set; }
            }
        }

        /// <summary>
        /// Settings set by the UI.
        /// </summary>
        public class DcSettings
        {
            /// <summary>
            /// Write reads this. Only a user-defined OpMode is converted; a built-in one is looked
            /// up by SearchKey.
            /// </summary>
            public OpModeEntry OpMode { get; set; }
            public bool DcActive { get; set; }
        }

        /// <summary>
        /// Register-based counterpart read by Write2, and filled by Read from the slave
        /// information.
        /// </summary>
        public class DcSettings2
        {
            public OpModeEntry2 OpMode { get; set; }
            public bool DcActive { get; set; }
        }
    }
}
