/*
 * Wraps the CoE part of one slave's configuration and exposes it for display, editing and export.
 * Create sets the slave's mailbox and CoE feature flags. Read copies the dependency's CoE init
 * commands into read-only InitCmd wrappers and takes over the profile's diagnostic messages.
 * OdEntries builds a flattened offline object dictionary the first time it is read. The
 * init-command editing methods change the Information list of CoEInitCommands, or the Settings
 * object for removals, and then call Slave.Device.UpdateDependencies; InitCmds itself is only
 * rebuilt by Read or its public setter. ExportOd first registers data types through
 * FillInDatatypes, then builds the objects and writes them as indented XML.
 */
using System;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace EcEniEngine
{
    /// <summary>
    /// Instances come only from Create, because the constructor is private; Create also records the
    /// slave's CoE capabilities in Slave.Features as a side effect.
    /// </summary>
    public class EcEniSlaveCoe
    {
        /// <summary>
        /// Flattened flag set produced by ConvertFlags: each access level is split into separate
        /// Read and Write members, so a read-write entry contributes two members for that level.
        /// </summary>
        public enum ECoeOdFlags
        {
            /// <summary>
            /// Members count up from zero in declaration order, and ConvertFlags adds them in this
            /// same order.
            /// </summary>
            ERxPdoMapping = 0,
            ETxPdoMapping,
            EPreOpAccessRead,
            EPreOpAccessWrite,
            ESafeOpAccessRead,
            ESafeOpAccessWrite,
            EOpAccessRead,
            EOpAccessWrite,
            EBackup,
            ESetting
        }

        /// <summary>
        /// The numeric values equal the profile numbers, so casting a member to int gives, for
        /// example, 402 for ECia402.
        /// </summary>
        public enum EProfileNo
        {
            ENone   = 0,
            ECia402 = 402,
            EMdp5001= 5001,
        }

        /// <summary>
        /// Reference to EcEniSlave.
        /// </summary>
        public EcEniSlave Slave { get; private set; }

        /// <summary>
        /// List of init commands.
        /// </summary>
        public ReadOnlyCollection<EcEniSlaveCoe.InitCmd> InitCmds { get; set; }

        /// <summary>
        /// List of Od entries.
        /// </summary>
        private List<EcEniSlaveCoe.CoeOdEntry> _odEntries;

        /// <summary>
        /// List of Od entries.
        /// </summary>
        public List<EcEniSlaveCoe.CoeOdEntry> OdEntries
        {
            get 
            {
                // The null-coalescing assignment builds the list on first access and caches it.
                // Read sets the field back to null, so the next access rebuilds the list from the
                // current settings. ReadOfflineOd never returns null, so an empty result is cached
                // too and is not retried until Read runs again.
                return _odEntries ?? (_odEntries = ReadOfflineOd());
            }
        }

        /// <summary>
        /// Starts as an empty dictionary from the constructor. Read may replace it with the
        /// profile's own dictionary object; that is a reference assignment, so changes made through
        /// either reference are seen by both.
        /// </summary>
        public Dictionary<uint, string> DiagMessages { get; private set; }

        /// <summary>
        /// MDP/CoE profile number.
        /// </summary>
        public EProfileNo ProfileNo
        {
            get 
            {
                // Without a first profile in the Information section, the profile number is ENone.
                if (Slave.SlaveConfig.Information.FirstProfile != null)
                {
                    // Only the two known profile ids are mapped; any other id also gives ENone.
                    switch(Slave.SlaveConfig.Information.FirstProfile.ProfileId)
                    {
                        case EcInfoProfileId.ECia402: return EProfileNo.ECia402;
                        case EcInfoProfileId.EMdp5001: return EProfileNo.EMdp5001;
                        default: return EProfileNo.ENone;
                    }
                }
                return EProfileNo.ENone;
            }
        }

        /// <summary>
        /// Number of channels for MDP.
        /// </summary>
        public uint? ChannelCount
        {
            get
            {
                // Returns null when there is no first profile; otherwise the profile's
                // ChannelCount is passed through unchanged.
                if (Slave.SlaveConfig.Information.FirstProfile != null)
                {
                    return Slave.SlaveConfig.Information.FirstProfile.ChannelCount;
                }

                return null;
            }
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        private EcEniSlaveCoe(EcEniSlave slave)
        {
            // InitCmds starts as an empty read-only list, so callers can enumerate it before Read
            // has run.
            Slave = slave;
            var emptyList = new List<EcEniSlaveCoe.InitCmd>();
            InitCmds = emptyList.AsReadOnly();
            DiagMessages = new Dictionary<uint, string>();
        }

        /// <summary>
        /// Create new instance of this class.
        /// </summary>
        public static EcEniSlaveCoe Create(EcEniSlave slave)
        {
            // When this argument check reports a failure, Create returns null instead of an
            // instance, so callers must handle a null result.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "EcSlaveCoe: slave is null!"))
                return null;

            var newCoe = new EcEniSlaveCoe(slave);
            // Without mailbox information, the instance is returned and no features are added.
            // Each later check runs only if the level above it exists, so CoE features are added
            // only when both the mailbox and its CoE block are present.
            if (slave.SlaveConfig.Information.Mailbox == null)
                return newCoe;

            // Features are only added here, never removed, so calling Create twice for the same
            // slave adds the same flags again to whatever collection Features is.
            slave.Features.Add(EcEniSlave.EFeature.EMailBox);

            if(slave.SlaveConfig.Information.Mailbox.MboxStateSupported)
                slave.Features.Add(EcEniSlave.EFeature.EMailBoxState);

            if (slave.SlaveConfig.Information.Mailbox.CoE == null)
                return newCoe;

            slave.Features.Add(EcEniSlave.EFeature.ECoe);

            if (slave.SlaveConfig.Information.Mailbox.CoE.SdoInfo)
                slave.Features.Add(EcEniSlave.EFeature.ECoeSdoInfo);

            if (slave.SlaveConfig.Information.Mailbox.CoE.PdoUpload)
                slave.Features.Add(EcEniSlave.EFeature.ECoePdoUpload);

            if (slave.SlaveConfig.Information.Mailbox.CoE.PdoAssign)
                slave.Features.Add(EcEniSlave.EFeature.ECoePdoAssign);

            if (slave.SlaveConfig.Information.Mailbox.CoE.PdoConfig)
                slave.Features.Add(EcEniSlave.EFeature.ECoePdoConfig );

            if (slave.SlaveConfig.Information.Mailbox.CoE.CompleteAccess)
                slave.Features.Add(EcEniSlave.EFeature.ECoeCompleteAccess);

            if (slave.SlaveConfig.Information.Mailbox.CoE.DiagHistory)
                slave.Features.Add(EcEniSlave.EFeature.ECoeDiagHistory);

            // The offline-OD feature has two rules. For MDP slaves, an object dictionary on the
            // first profile is enough. For other slaves, the dictionary must also hold at least
            // one object. For example, an empty dictionary sets ECoeOfflineOd only when
            // MdpSupported is true.
            if (slave.SlaveConfig.Information.MdpSupported)
            {
                if (slave.SlaveConfig.Information.FirstProfile != null
                    && slave.SlaveConfig.Information.FirstProfile.ObjectDictionary != null)
                {
                    slave.Features.Add(EcEniSlave.EFeature.ECoeOfflineOd);
                }
            }
            else
            {
                if (slave.SlaveConfig.Information.FirstProfile != null 
                    && slave.SlaveConfig.Information.FirstProfile.ObjectDictionary != null
                    && slave.SlaveConfig.Information.FirstProfile.ObjectDictionary.Objects.Count > 0)
                {
                    slave.Features.Add(EcEniSlave.EFeature.ECoeOfflineOd);
                }
            }
            return newCoe;
        }

        /// <summary>
        /// Converts the configuration flag object into a list of ECoeOdFlags. It returns null if
        /// the assertion on a null argument reports a failure.
        /// </summary>
        public static List<EcEniSlaveCoe.ECoeOdFlags> ConvertFlags(EcEniCoeOdFlags flags)
        {
            if (EcResources.Logger.InternalError.Assert(flags != null, "ConvertFlags: flags is null!"))
                return null;

            // Members are appended in enum order. For example, PreOpAccess = EReadWrite, OpAccess
            // = EReadOnly and Backup = true give [EPreOpAccessRead, EPreOpAccessWrite,
            // EOpAccessRead, EBackup].
            var outFlags = new List<EcEniSlaveCoe.ECoeOdFlags>();
            if (flags.RxPdoMapping)
                outFlags.Add(EcEniSlaveCoe.ECoeOdFlags.ERxPdoMapping);

            if (flags.TxPdoMapping)
                outFlags.Add(EcEniSlaveCoe.ECoeOdFlags.ETxPdoMapping);

            // Each access level maps EReadOnly to Read, EWriteOnly to Write and EReadWrite to
            // both. Any other access value adds nothing for that level.
            if (flags.PreOpAccess == EcEniCoeOdAccessFlags.EReadOnly
                || flags.PreOpAccess == EcEniCoeOdAccessFlags.EReadWrite)
            {
                outFlags.Add(EcEniSlaveCoe.ECoeOdFlags.EPreOpAccessRead);
            }

            if (flags.PreOpAccess == EcEniCoeOdAccessFlags.EWriteOnly
                || flags.PreOpAccess == EcEniCoeOdAccessFlags.EReadWrite)
            {
                outFlags.Add(EcEniSlaveCoe.ECoeOdFlags.EPreOpAccessWrite);
            }

            if (flags.SafeOpAccess == EcEniCoeOdAccessFlags.EReadOnly
                || flags.SafeOpAccess == EcEniCoeOdAccessFlags.EReadWrite)
            {
                outFlags.Add(EcEniSlaveCoe.ECoeOdFlags.ESafeOpAccessRead);
            }

            if (flags.SafeOpAccess == EcEniCoeOdAccessFlags.EWriteOnly
                || flags.SafeOpAccess == EcEniCoeOdAccessFlags.EReadWrite)
            {
                outFlags.Add(EcEniSlaveCoe.ECoeOdFlags.ESafeOpAccessWrite);
            }

            if (flags.OpAccess == EcEniCoeOdAccessFlags.EReadOnly
                || flags.OpAccess == EcEniCoeOdAccessFlags.EReadWrite)
            {
                outFlags.Add(EcEniSlaveCoe.ECoeOdFlags.EOpAccessRead);
            }

            if (flags.OpAccess == EcEniCoeOdAccessFlags.EWriteOnly
                || flags.OpAccess == EcEniCoeOdAccessFlags.EReadWrite)
            {
                outFlags.Add(EcEniSlaveCoe.ECoeOdFlags.EOpAccessWrite);
            }

            // Backup and Setting are nullable, and a missing value counts the same as false.
            if (flags.Backup.HasValue
                && flags.Backup.Value)
            {
                outFlags.Add(EcEniSlaveCoe.ECoeOdFlags.EBackup);
            }

            if (flags.Setting.HasValue
                && flags.Setting.Value)
            {
                outFlags.Add(EcEniSlaveCoe.ECoeOdFlags.ESetting);
            }

            return outFlags;
        }

        /// <summary>
        /// Read CoE infos from ENI config.
        /// </summary>
        public void Read()
        {
            // Read init commands...
            if (Slave.SlaveConfig.Dependency.Mailbox.CoE.CoEInitCommands != null)
            {
                // The new list is built separately and assigned once at the end, so InitCmds never
                // shows a partly filled list.
                var localInitCmds = new List<EcEniSlaveCoe.InitCmd>();
                var infoInitCmds = Slave.SlaveConfig.Dependency.Mailbox.CoE.CoEInitCommands;
                foreach (EcDependencyCoEInitCommand dependCmd in infoInitCmds)
                {
                    // Dependency entries without an Information object have no data to wrap and
                    // are skipped, so InitCmds can hold fewer items than the dependency list.
                    if (dependCmd.Information == null)
                        continue;

                    EcInfoCoEInitCommand infoCmd = dependCmd.Information;
                    // InfoCommandObject keeps the source Information object. EditInitCmd,
                    // CanMoveInitCmd, MoveInitCmd and RemoveInitCmd reach that object through
                    // InitCmd.InfoCommand, so wrappers made elsewhere cannot be edited, moved or
                    // removed this way.
                    var initCmd = new EcEniSlaveCoe.InitCmd
                    {
                        Fixed = infoCmd.Fixed,
                        CompleteAccess = infoCmd.CompleteAccess,
                        Ccs = infoCmd.Ccs,
                        Index = infoCmd.Index,
                        SubIndex = infoCmd.SubIndex,
                        Data = infoCmd.Data,
                        Comment = infoCmd.Comment,
                        InfoCommandObject = infoCmd
                    };
                    // Transitions are cast numerically between the two enum types, so both enums
                    // must give the same transition the same underlying value.
                    foreach (EcTransitionType trans in infoCmd.Transition)
                    {
                        initCmd.Transition.Add((EcEniSlaveInitCmd.ETransition) trans);
                    }
                    localInitCmds.Add(initCmd);
                }
                // InitCmds is replaced only when the dependency has a CoEInitCommands list;
                // otherwise the previous InitCmds stay as they were.
                InitCmds = localInitCmds.AsReadOnly();
            }

            if (Slave.SlaveConfig.Information.FirstProfile != null
                && Slave.SlaveConfig.Information.FirstProfile.DiagMessages != null)
            {
                // DiagMessages is replaced only when the profile provides messages; otherwise the
                // earlier dictionary is kept.
                DiagMessages = Slave.SlaveConfig.Information.FirstProfile.DiagMessages;
            }

            // Clears the cached offline dictionary so that the next OdEntries access rebuilds it
            // from the configuration just read.
            _odEntries = null;
        }

        /// <summary>
        /// Reads the dictionary from Settings.Profile. ProfileNo and Create look at
        /// Information.FirstProfile instead, so these two sources can differ.
        /// </summary>
        public EcInfoOd GetEcInfoOd()
        {
            if (Slave.SlaveConfig.Settings.Profile == null)
                return null;

            return Slave.SlaveConfig.Settings.Profile.ObjectDictionary;

        }


        /// <summary>
        /// Builds the flattened dictionary from Settings.Profile. It needs a non-null profile and
        /// object dictionary with at least one object; otherwise it returns an empty list. The
        /// creator's CreateOd result is walked object by object, and one CoeOdEntry with its
        /// CoeOdSubEntry children is produced for each object.
        /// </summary>
        private List<EcEniSlaveCoe.CoeOdEntry> ReadOfflineOd()
        {
            var ret = new List<EcEniSlaveCoe.CoeOdEntry>();
            if (Slave.SlaveConfig.Settings.Profile != null
             && Slave.SlaveConfig.Settings.Profile.ObjectDictionary != null
             && Slave.SlaveConfig.Settings.Profile.ObjectDictionary.Objects.Count > 0)
            {
                var creator = new EcEniCoeOdCreator(Slave);
                var od = creator.CreateOd(false);
                // If the creator returns null, the empty list is returned and then cached by
                // OdEntries.
                if (od != null)
                {
                    foreach (var o in od.Objects)
                    {
                        var entry = new EcEniSlaveCoe.CoeOdEntry();
                        entry.Name = o.Value.Name;
                        entry.Index = o.Value.Index;
                        entry.BitSize = o.Value.BitSize;
                        entry.DependOnSlot = o.Value.DependOnSlot;
                        entry.DependOnSlotGroup = o.Value.DependOnSlotGroup;
                        foreach (var s in o.Value.Entries)
                        {
                            var sub = s.Value;
                            var subEntry = new EcEniSlaveCoe.CoeOdSubEntry();
                            subEntry.Name = sub.Name;
                            subEntry.SubIndex = sub.SubIndex;
                                  
                            // Value, enum constants, the string form and the type name all come
                            // from EcTypeConverter using the same source entry. They are snapshots
                            // taken at build time and are not refreshed when Value is later set.
                            subEntry.Value = EcTypeConverter.ConvertCoeOdEntry(sub);
                            // The raw unit code is turned into a symbol string by
                            // UnitHelper.ConvertUnit; codes it cannot resolve fall back to their
                            // decimal text.
                            subEntry.Unit  = EcEniSlaveCoe.UnitHelper.ConvertUnit( sub.Unit );
                            subEntry.EnumValues = EcTypeConverter.ConvertEnumConstants(sub);
                            subEntry.ValueAsString = EcTypeConverter.ConvertCoeOdEntryToString(sub);
                                              
                            subEntry.Type = sub.Value.Type;
                            subEntry.TypeAsString = EcTypeConverter.ConvertCoeOdEntryToType(sub);

                            // Flags holds the converted list for code use, while FlagsAsString
                            // keeps the source flag object's own ToString text for display.
                            subEntry.Flags = ConvertFlags(sub.Flags);
                            subEntry.FlagsAsString = sub.Flags.ToString();
                            subEntry.BitSize = sub.BitSize;
                            // Keeping the source entry lets the CoeOdSubEntry conversion methods
                            // work against the original typed entry rather than the display
                            // copies.
                            subEntry.CoeOdObject = sub;

                            entry.SubEntries.Add(subEntry);
                        }
                        ret.Add(entry);
                    }
                }
            }

            return ret;
        }
        
        /// <summary>
        /// Turns a packed unit code into a symbol string by looking up its bytes in two fixed
        /// tables.
        /// </summary>
        public class UnitHelper
        {
            /// <summary>
            /// Keyed by the top byte of the unit code. A byte value missing here makes ConvertUnit
            /// fall back to the raw number.
            /// </summary>
            private static readonly Dictionary<uint, string> PrefixDict = new Dictionary<uint, string>
                                                                          {
                                                                              { 0  , "" },
                                                                              { 18, "E" },
                                                                              { 15, "P" },
                                                                              { 12, "T" },
                                                                              { 9 , "G" },
                                                                              { 6 , "M" },
                                                                              { 3 , "k" },
                                                                              { 2 , "h" },
                                                                              { 1 , "da" },
                                                                              { 255, "d" },
                                                                              { 254, "c" },
                                                                              { 253, "m" },
                                                                              { 250, "u" },
                                                                              { 247, "n" },
                                                                              { 244, "p" },
                                                                              { 241, "f" },
                                                                              { 238, "a" },
                                                                          };
            /// <summary>
            /// Used for both the numerator and the denominator byte. Key 0 maps to an empty string,
            /// so a zero numerator contributes no text.
            /// </summary>
            private static readonly Dictionary<uint, string> NumAndDenomDict = new Dictionary<uint, string>
                                                                               {
                                                                              { 0   , "" },
                                                                              { 1   , "m"},    
                                                                              { 2   , "kg"},
                                                                              { 3   , "s"},
                                                                              { 4   , "A"},
                                                                              { 5   , "K"},
                                                                              { 6   , "mol"},
                                                                              { 7   , "cd"},
                                                                              { 16  , "rad"},
                                                                              { 17  , "sr"},
                                                                              { 32  , "Hz"},
                                                                              { 33  , "N"},
                                                                              { 34  , "Pa"},
                                                                              { 35  , "J"},
                                                                              { 36  , "W"},
                                                                              { 37  , "C"},
                                                                              { 38  , "V"},
                                                                              { 39  , "F"},
                                                                              { 40  , "Ω"},
                                                                              { 41  , "S"},
                                                                              { 42  , "Wb"},
                                                                              { 43  , "T"},
                                                                              { 44  , "H"},
                                                                              { 45  , "°C"},
                                                                              { 46  , "lm"},
                                                                              { 47  , "lx"},
                                                                              { 48  , "Bq"},
                                                                              { 49  , "Gy"},
                                                                              { 50  , "Sv"},
                                                                              { 51  , "kat"},
                                                                              { 64  , "g*"},
                                                                              { 65  , "°"},
                                                                              { 66  , "'"},
                                                                              { 67  , "''"},
                                                                              { 68  , "l"},
                                                                              { 69  , "a"},
                                                                              { 70  , "ha"},
                                                                              { 71  , "min"},
                                                                              { 72  , "h"},
                                                                              { 73  , "d"},
                                                                              { 74  , "a"},
                                                                              { 75  , "g"},
                                                                              { 76  , "t"},
                                                                              { 78  , "bar"},
                                                                              { 79  , "P"},
                                                                              { 80  , "St"},
                                                                              { 81  , "eV"},
                                                                              { 82  , "u"},
                                                                              { 83  , "AU"},
                                                                              { 84  , "pc"},
                                                                              { 85  , "m/s²"},
                                                                              { 86  , "Nm"},
                                                                              { 87  , "s²"},
                                                                              { 88  , "m²"},
                                                                              { 89  , "m³"},
                                                                              { 90  , "Pa s"},
                                                                              { 91  , "J/(kg K)"},
                                                                              { 92  , "W/(m K)"},
                                                                              { 93  , "J/(m K)"},
                                                                              { 94  , "W/(m² sr)"},
                                                                              { 95  , "kat/m³"},
                                                                          };

            /// <summary>
            /// Returns an empty string for a null unit. For a value it joins prefix, numerator and,
            /// when present, "/" plus denominator, and the lowest byte is never read. For example,
            /// 0x03010000 gives "k" + "m" = "km", and 0x00010300 gives "" + "m" + "/" + "s" =
            /// "m/s".
            /// </summary>
            internal static string ConvertUnit(uint? unit)
            {
                if (unit.HasValue)
                {
                    try
                    {
                        // The byte casts keep only the low eight bits of each shifted value, so
                        // every lookup key is between 0 and 255.
                        var prefIdx = (byte)(unit.Value >> 24);
                        var numIdx  = (byte)(unit.Value >> 16);
                        var denIdx  = (byte)(unit.Value >> 8);
                        var converted = PrefixDict[prefIdx] + NumAndDenomDict[numIdx];
                        // A denominator byte of zero means there is no denominator, so no "/" is
                        // added.
                        if (denIdx != 0)
                        {
                            converted += "/" + NumAndDenomDict[denIdx];
                        }
                        return converted;
                    }
                    catch (KeyNotFoundException)
                    {
                        // Any missing key falls back to the decimal value of the whole code. For
                        // example, 0x04000000 has prefix byte 4, which is not in PrefixDict, so
                        // the result is "67108864".
                        return unit.ToString();
                    }
                }
                else return "";
            }
        }

        /// <summary>
        /// Display form of one sub-index of an object, filled by ReadOfflineOd. The conversion
        /// methods need CoeOdObject, which only ReadOfflineOd sets.
        /// </summary>
        public class CoeOdSubEntry
        {

            /// <summary>
            /// The source entry that all conversion methods pass to EcTypeConverter; it is internal
            /// so outside callers cannot swap it.
            /// </summary>
            internal EcEniCoeOdEntry CoeOdObject { get; set; }

            /// <summary>
            /// Name.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// SubIndex.
            /// </summary>
            public uint SubIndex { get; set; }

            /// <summary>
            /// Value.
            /// </summary>
            public object Value { get; set; }

            /// <summary>
            /// Units.
            /// </summary>
            public string Unit { get; set; }

            /// <summary>
            /// The value formatted once, when the entry was built; assigning Value later does not
            /// update this string.
            /// </summary>
            public string ValueAsString { get; set; }

            /// <summary>
            /// Data type.
            /// </summary>
            public EcEniCoeOdDataType Type { get; set; }

            /// <summary>
            /// Data type as string.
            /// </summary>
            public string TypeAsString { get; set; }

            /// <summary>
            /// List of flags.
            /// </summary>
            public List<EcEniSlaveCoe.ECoeOdFlags> Flags { get;set; }

            /// <summary>
            /// List of flags as string.
            /// </summary>
            public string FlagsAsString { get; set; }

            /// <summary>
            /// Enum constants of the entry as returned by EcTypeConverter.ConvertEnumConstants.
            /// </summary>
            public IEnumerable<EcEniCoeOdEnumConstant> EnumValues { get; set; }

            /// <summary>
            /// Bit Size.
            /// </summary>
            public uint BitSize { get; set; }

            /// <summary>
            /// Convert SubEntry to String.
            /// </summary>
            public override string ToString()
            {
                // "D2" pads the sub-index to at least two digits. For example, SubIndex 3, Name
                // "Gain" and TypeAsString "UINT" give "03 Gain (UINT)".
                return string.Format("{0:D2} {1} ({2})", SubIndex, Name, TypeAsString);
            }

            /// <summary>
            /// Convert the specified value to a byte array string 
            /// </summary>
            public string ValueToByteArrayString(object newValue)
            {
                // This method and the three below it convert a caller-supplied value or string
                // through EcTypeConverter using the stored source entry. They return the result
                // and leave Value and ValueAsString unchanged.
                return EcTypeConverter.CoeOdEntryValueToByteArrayString(this.CoeOdObject, newValue);
            }

            public object ByteArrayStringToValue(string newValue)
            {
                return EcTypeConverter.CoeOdEntryByteArrayStringToValue(this.CoeOdObject, newValue);
            }

            public string ValueToString(object newValue)
            {
                return EcTypeConverter.CoeOdEntryValueToString(this.CoeOdObject, newValue);
            }

            public string ValueToFormattedString(object newValue)
            {
                return EcTypeConverter.CoeOdEntryValueToFormattedString(this.CoeOdObject, newValue);
            }
        }

        /// <summary>
        /// Editable wrapper of one CoE init command. Read fills it from the dependency's
        /// Information objects, and the editing methods on the outer class write it back through
        /// InfoCommand.
        /// </summary>
        public class InitCmd : EcEniSlaveInitCmd
        {
            public bool Fixed { get; set; }
            public bool CompleteAccess { get; set; }
            public uint Ccs { get; set; }
            public uint Index { get; set; }
            public uint SubIndex { get; set; }
            /// <summary>
            /// Typed as object but always treated as an EcInfoCoEInitCommand by InfoCommand.
            /// </summary>
            public object InfoCommandObject { get; set; }

            internal EcInfoCoEInitCommand InfoCommand {
                // An explicit cast: it yields null when InfoCommandObject is null and throws
                // InvalidCastException when it holds any other type.
                get { return (EcInfoCoEInitCommand)InfoCommandObject; }
            }

            public InitCmd()
            {
                // Ccs defaults to 1 for wrappers made with this constructor; Read's object
                // initializer then overwrites it with the source value.
                Ccs = 1;
            }

            public override string ToListItem()
            {
                // Index is shown as four uppercase hex digits and SubIndex as three decimal
                // digits. For example, Index 0x1C12 with SubIndex 1 gives "0x1C12:001".
                return string.Format( "0x{0:X4}:{1:D3}", Index, SubIndex );
            }

            /// <summary>
            /// Builds one string from the base hash and this class's Fixed, CompleteAccess, Ccs,
            /// Index and SubIndex, then hashes that string. Comment and InfoCommandObject are not
            /// part of the string. String.GetHashCode is not guaranteed to be stable across
            /// processes, so the result should not be stored.
            /// </summary>
            public override int ToHashItem()
            {
                var hashValue = string.Empty;
                hashValue += base.ToHashItem();
                hashValue += this.Fixed.ToString();
                hashValue += this.CompleteAccess.ToString();
                hashValue += this.Ccs;
                hashValue += this.Index;
                hashValue += this.SubIndex;
                return hashValue.GetHashCode();
            }
        }

        /// <summary>
        /// Adapts a read-only list of InitCmd to the EcListHelper item-list interface without
        /// copying it.
        /// </summary>
        public class ItemListInitCmd : EcListHelper.IItemList
        {
            private readonly ReadOnlyCollection<EcEniSlaveCoe.InitCmd> _list;
            
            public ItemListInitCmd(ReadOnlyCollection<EcEniSlaveCoe.InitCmd> list)
            {
                // A null list reported by the assertion helper ends construction with
                // ArgumentNullException, so every instance holds a list.
                if (EcResources.Logger.InternalError.AssertListArgument(list, "EcEniSlaveCoe.ItemListInitCmd: list is null!"))
                    throw new ArgumentNullException("list");
                
                _list = list;
            }
            public EcListHelper.IItem Get(int idx)
            {
                // An index outside 0 to Size() - 1 throws ArgumentOutOfRangeException from
                // ReadOnlyCollection.
                return _list[idx];
            }
            public int Size()
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// Appends a new Information-level command built from the wrapper's fields. It returns
        /// false only when there is no Information list. A command whose Index and SubIndex already
        /// exist in the dependency is not added, yet true is still returned.
        /// </summary>
        public bool AddInitCmd(EcEniSlaveCoe.InitCmd initCmd)
        {
            var infoCmds = Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands;
            if (infoCmds == null)
                return false;

            //
            // The Dependency information takes precedence over the Information information. See also "ENI-1446".
            //
            if (Slave.SlaveConfig.Dependency.Mailbox != null && Slave.SlaveConfig.Dependency.Mailbox.CoE != null && Slave.SlaveConfig.Dependency.Mailbox.CoE.CoEInitCommands != null)
            {
                if (Slave.SlaveConfig.Dependency.Mailbox.CoE.CoEInitCommands.Any(c => c.Information != null && c.Information.Index == initCmd.Index && c.Information.SubIndex == initCmd.SubIndex))
                    return true;
            }

            // The passed wrapper's InfoCommandObject is not set, so the wrapper stays unlinked;
            // the new command appears in InitCmds only after Read runs again.
            var infoCmd = new EcInfoCoEInitCommand();
            infoCmd.Fixed = initCmd.Fixed;
            infoCmd.Index = initCmd.Index;
            infoCmd.SubIndex = initCmd.SubIndex;
            infoCmd.Ccs = initCmd.Ccs;
            infoCmd.Data = initCmd.Data;
            infoCmd.Comment = initCmd.Comment;
            infoCmd.CompleteAccess = initCmd.CompleteAccess;
            foreach (EcEniSlaveInitCmd.ETransition trans in initCmd.Transition)
            {
                infoCmd.Transition.Add( (EcTransitionType) trans );
            }
            // New commands always go to the end of the Information list, so their order among
            // existing commands is changed only through the move methods.
            infoCmds.Add(infoCmd);

            // Called after the list has changed so that the device recomputes the dependency data
            // that Read reads.
            Slave.Device.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// Writes the wrapper's fields back into the Information object it was created from. Fixed
        /// is not copied, so a command's Fixed state cannot be changed here.
        /// </summary>
        public bool EditInitCmd(EcEniSlaveCoe.InitCmd initCmd)
        {
            if (initCmd.InfoCommand == null)
            {
                EcResources.Logger.InternalError.ShowAssertion();
                return false;
            }

            var infoCmd = initCmd.InfoCommand;
            infoCmd.Index = initCmd.Index;
            infoCmd.SubIndex = initCmd.SubIndex;
            infoCmd.Ccs = initCmd.Ccs;
            infoCmd.Data = initCmd.Data;
            infoCmd.Comment = initCmd.Comment;
            infoCmd.CompleteAccess = initCmd.CompleteAccess;
            // The transition list is cleared and rebuilt rather than merged, so removed
            // transitions really disappear; the same numeric enum cast as in Read applies.
            infoCmd.Transition.Clear();
            foreach (EcEniSlaveInitCmd.ETransition trans in initCmd.Transition)
            {
                infoCmd.Transition.Add((EcTransitionType)trans);
            }

            Slave.Device.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// Reports whether MoveInitCmd with the same step would succeed and the target position is
        /// not Fixed. The target must lie inside the list. For example, in a list of 3 with the
        /// command at position 2, step +1 reaches 3 and returns false, while step -1 checks the
        /// Fixed flag of position 1. Only the target's Fixed flag is checked, not the moving
        /// command's own.
        /// </summary>
        public bool CanMoveInitCmd(EcEniSlaveCoe.InitCmd initCmd, int step)
        {
            var infoCmds = Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands;
            if (infoCmds == null)
                return false;

            if (initCmd.InfoCommand == null)
                return false;

            var infoCmd = initCmd.InfoCommand;
            // The position is found with List.IndexOf on the Information object, so the wrapper
            // must have come from Read and its object must still be in this list.
            var index = infoCmds.IndexOf(infoCmd);
            if (index == -1)
                return false;

            if (index + step >= 0 && index + step < infoCmds.Count)
            {
                return !infoCmds[index + step].Fixed;
            }

            return false;
        }

        /// <summary>
        /// Rebuilds the Information list in the order of initCmds. Each input takes the first
        /// Information command with the same Index and SubIndex; a Fixed candidate also needs an
        /// equal Comment. Inputs without a match are skipped, and Information commands matched by
        /// no input are left out of the rebuilt list. The method always returns true.
        /// </summary>
        public bool MoveInitCmds(IEnumerable<EcEniSlaveCoe.InitCmd> initCmds)
        {
            var infoCmds = Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands;
            var newInfoCmds = new List<EcInfoCoEInitCommand>();

            foreach (var initCmd in initCmds)
            {
            	var foundInfoCmd = infoCmds.FirstOrDefault(p => p.Index == initCmd.Index &&
                                                                p.SubIndex == initCmd.SubIndex &&
                                                                (!p.Fixed || p.Comment.Equals(initCmd.Comment)));
                if (foundInfoCmd == null)
                    continue;

                newInfoCmds.Add(foundInfoCmd);
            }
            // The list is cleared and refilled in place, so any other holder of this list object
            // sees the new order.
            Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Clear();
            Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.AddRange(newInfoCmds);
            // UpdateDependency on the slave config runs before the device-wide UpdateDependencies;
            // this method is the only one here that calls both.
            Slave.SlaveConfig.UpdateDependency();
            Slave.Device.UpdateDependencies();
            return true;
        }
        
        /// <summary>
        /// Swaps the command with the one step positions away rather than shifting the others. For
        /// example, [A, B, C] with A and step 2 becomes [C, B, A]. Fixed is not checked here, so
        /// callers use CanMoveInitCmd first to respect Fixed commands.
        /// </summary>
        public bool MoveInitCmd(EcEniSlaveCoe.InitCmd initCmd, int step)
        {
            var infoCmds = Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands;
            if (infoCmds == null)
                return false;

            if (initCmd.InfoCommand == null)
                return false;

            var infoCmd = initCmd.InfoCommand;
            var index = infoCmds.IndexOf(infoCmd);
            if (index == -1)
                return false;

            if (index + step >= 0 && index + step < infoCmds.Count)
            {
                var tmp = infoCmds[index];
                infoCmds[index] = infoCmds[index + step];
                infoCmds[index + step] = tmp;
                
                Slave.Device.UpdateDependencies();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Delegates removal to the settings object and returns how many commands it removed.
        /// Without settings it returns 0, and the device is updated only when something was
        /// removed.
        /// </summary>
        public uint RemoveNonFixedInitCmds()
        {
            var slaveSettings = Slave.SlaveConfig.Settings;
            if(slaveSettings == null)
               return 0;

            var nofOfRemovedCmds = slaveSettings.RemoveNonFixedInitCmds();
            if(nofOfRemovedCmds != 0)
            {
                Slave.Device.UpdateDependencies();
            }
            return nofOfRemovedCmds;
        }

        /// <summary>
        /// Removal goes through the settings object using the wrapper's linked Information object.
        /// The device is updated and true returned only when the settings report a removal.
        /// </summary>
        public bool RemoveInitCmd(EcEniSlaveCoe.InitCmd initCmd)
        {
            var infoCmd = initCmd.InfoCommand;
            var slaveSettings = Slave.SlaveConfig.Settings;
            if (slaveSettings == null)
                return false;
            if (slaveSettings.RemoveCoEInitCommand(infoCmd))
            {
                Slave.Device.UpdateDependencies();
                return true;
            }
            return false;
        }

        public bool IsGeneratedOnlyInitCmd( EcEniSlaveCoe.InitCmd initCmd )
        {
            //
            // We need to distinguish between the "real" CoE-InitCmds aggregated by the MDP configuration and the generated CoE-InitCmds.
            // Here we check, if the CoE-InitCmd is present in both aggregation lists (and return false) or in the CoE-InitCmds list only (and return true). See also "ENI-5898".
            //
            if (Slave.IsSupported(EcEniSlave.EFeature.EMdp) && Slave.SlaveConfig.Settings.HasMdpFeature(EcConfigSlaveSettings.MdpFeatureFlag.EMdpCoeInitCmds))
            {
                // MDP path: a command counts as generated only when the dependency has it but the
                // MDP settings list does not hold that same Information object.
                var mdpCoeInitCmds = Slave.SlaveConfig.Settings.CoEInitCommands;
                if (mdpCoeInitCmds == null)
                    return false;
                // Entries without Information are skipped, as in AddInitCmd.
                var infoCmds = Slave.SlaveConfig.Dependency.Mailbox.CoE.CoEInitCommands.FirstOrDefault( c => c.Information != null && c.Information.Index == initCmd.Index && c.Information.SubIndex == initCmd.SubIndex );
                // No dependency command with this Index and SubIndex means the command cannot be
                // identified, so it is not reported as generated.
                if (infoCmds == null)
                    return false;
                // Contains compares against the Information object found in the dependency, so a
                // command counts as coming from MDP when the settings list holds that object.
                if (mdpCoeInitCmds.Contains(infoCmds.Information))
                    return false;
                else
                    return true;
            }
            else
            {
                // Non-MDP path: a command counts as generated when no Information command has its
                // Index and SubIndex. For example, a wrapper for 0x8000:001 with no such
                // Information entry returns true; a missing list returns false.
                var infoCmds = Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands;
                if (infoCmds == null)
                    return false;
                if (infoCmds.Any(i => i.Index == initCmd.Index && i.SubIndex == initCmd.SubIndex))
                    return false;
                else
                    return true;
            }
         }


        /// <summary>
        /// Pairs of data type name and a fixed index number; names come from
        /// EcEniCoeOdDataTypeHelper.GetName with element count 0.
        /// </summary>
        internal class OdIndex
        {
            public string Name { get; set; }
            public uint Index { get; set; }

            private static OdIndex CreateOdIndex(EcEniCoeOdDataType type, uint odIndex)
            {
                var idx = new OdIndex
                {
                    Name = EcEniCoeOdDataTypeHelper.GetName(type, 0),
                    Index = odIndex
                };
                return idx;
            }

            public static List<OdIndex> CoeGenOdIndexOfDataTypes()
            {
                // Entries are grouped by kind of type, not sorted by Index, so callers that need
                // index order must sort the list themselves.
                return new List<OdIndex> {
                                    CreateOdIndex( EcEniCoeOdDataType.EBoolean             , 0x00000001 ),

                                    CreateOdIndex( EcEniCoeOdDataType.EByte                , 0x0000001E ),
                                    CreateOdIndex( EcEniCoeOdDataType.EWord                , 0x0000001F ),
                                    CreateOdIndex( EcEniCoeOdDataType.EDword               , 0x00000020 ),

                                    CreateOdIndex( EcEniCoeOdDataType.EBit1                , 0x00000030 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EBit2                , 0x00000031 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EBit3                , 0x00000032 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EBit4                , 0x00000033 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EBit5                , 0x00000034 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EBit6                , 0x00000035 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EBit7                , 0x00000036 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EBit8                , 0x00000037 ),

                                    CreateOdIndex( EcEniCoeOdDataType.EBitArr8             , 0x0000002D ),
                                    CreateOdIndex( EcEniCoeOdDataType.EBitArr16            , 0x0000002E ),
                                    CreateOdIndex( EcEniCoeOdDataType.EBitArr32            , 0x0000002F ),

                                    CreateOdIndex( EcEniCoeOdDataType.EInteger8            , 0x00000002 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EInteger16           , 0x00000003 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EInteger24           , 0x00000010 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EInteger32           , 0x00000004 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EInteger40           , 0x00000012 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EInteger48           , 0x00000013 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EInteger56           , 0x00000014 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EInteger64           , 0x00000015 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EUnsigned8           , 0x00000005 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EUnsigned16          , 0x00000006 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EUnsigned24          , 0x00000016 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EUnsigned32          , 0x00000007 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EUnsigned40          , 0x00000018 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EUnsigned48          , 0x00000019 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EUnsigned56          , 0x0000001A ),
                                    CreateOdIndex( EcEniCoeOdDataType.EUnsigned64          , 0x0000001B ),

                                    CreateOdIndex( EcEniCoeOdDataType.EReal32              , 0x00000008 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EReal64              , 0x00000011 ),

                                    CreateOdIndex( EcEniCoeOdDataType.EVisibleString       , 0x00000009 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EOctetString         , 0x0000000A ),
                                    CreateOdIndex( EcEniCoeOdDataType.EUnicodeString       , 0x0000000B ),

                                    CreateOdIndex( EcEniCoeOdDataType.ETimeOfDay           , 0x0000000C ),
                                    CreateOdIndex( EcEniCoeOdDataType.ETimeDifference      , 0x0000000D ),

                                    CreateOdIndex( EcEniCoeOdDataType.EArrayOfInteger16    , 0x00000260 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EArrayOfInteger8     , 0x00000261 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EArrayOfInteger32    , 0x00000262 ),
                                    CreateOdIndex( EcEniCoeOdDataType.EArrayOfUnsigned32   , 0x00000263 ),
                };
            }
        }

        /// <summary>
        /// Name and bit size of one data type offered for generated dictionary entries; ToString
        /// returns Name so list controls show the name.
        /// </summary>
        public class OdDataType
        {
            /// <summary>
            /// Name of datatype.
            /// </summary>
            public string Name { get; set; }

            /// <summary>
            /// BitSize.
            /// </summary>
            public uint BitSize { get; set; }

            public override string ToString()
            {
                return Name;
            }

            private static OdDataType CreateDataTypeSimple(EcEniCoeOdDataType type, uint bitSize)
            {
                var idx = new OdDataType
                {
                    Name    = EcEniCoeOdDataTypeHelper.GetName(type, 0),
                    BitSize = bitSize
                };
                return idx;
            }
            /// <summary>
            /// Passes the element count to GetName so that string types get a length-specific name,
            /// while the bit size is taken from the caller as given.
            /// </summary>
            private static OdDataType CreateDataTypeArray( EcEniCoeOdDataType type, int elemCnt, uint bitSize )
            {
                var idx = new OdDataType
                {
                    Name = EcEniCoeOdDataTypeHelper.GetName( type, elemCnt ),
                    BitSize = bitSize
                };
                return idx;
            }
            /// <summary>
            /// Get default CoE data types.
            /// </summary>
            public static List<OdDataType> BuildListWithDefaultDataTypes()
            {
                // Fixed fallback list, used by CoeGenOdDataTypes when the slave has no profile
                // dictionary. Every bit size is given explicitly in the call rather than derived,
                // so changing a size means changing its literal here.
                return new List<OdDataType> {
                        EcEniSlaveCoe.OdDataType.CreateDataTypeSimple( EcEniCoeOdDataType.EBoolean , 1 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EBit     , 1 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EByte    , 8 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EWord    , 16 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EDword   , 32 ),

                        CreateDataTypeSimple( EcEniCoeOdDataType.EBit1    , 1 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EBit2    , 2 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EBit3    , 3 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EBit4    , 4 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EBit5    , 5 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EBit6    , 6 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EBit7    , 7 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EBit8    , 8 ),

                        CreateDataTypeSimple( EcEniCoeOdDataType.EBitArr8  , 8 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EBitArr16 , 16 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EBitArr32 , 32 ),

                        CreateDataTypeSimple( EcEniCoeOdDataType.EInteger8    , 8 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EInteger16   , 16 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EInteger24   , 24 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EInteger32   , 32 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EInteger40   , 40 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EInteger48   , 48 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EInteger56   , 56 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EInteger64   , 64 ),

                        CreateDataTypeSimple( EcEniCoeOdDataType.EUnsigned8   , 8 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EUnsigned16  , 16 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EUnsigned24  , 24 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EUnsigned32  , 32 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EUnsigned40  , 40 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EUnsigned48  , 48 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EUnsigned56  , 56 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EUnsigned64  , 64 ),

                        CreateDataTypeSimple( EcEniCoeOdDataType.EReal32      , 32 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.EReal64      , 64 ),

                        CreateDataTypeSimple( EcEniCoeOdDataType.ETimeOfDay     , 48 ),
                        CreateDataTypeSimple( EcEniCoeOdDataType.ETimeDifference, 48 ),

                        CreateDataTypeArray ( EcEniCoeOdDataType.EVisibleString , 2, 24 ),
                        CreateDataTypeArray ( EcEniCoeOdDataType.EVisibleString , 8, 72 ),

                        CreateDataTypeArray ( EcEniCoeOdDataType.EOctetString  , 2, 24 ),
                        CreateDataTypeArray ( EcEniCoeOdDataType.EOctetString  , 8, 72 ),

                        CreateDataTypeArray ( EcEniCoeOdDataType.EUnicodeString  , 2,  48 ),
                        CreateDataTypeArray ( EcEniCoeOdDataType.EUnicodeString  , 8,  144 ),

                        CreateDataTypeArray ( EcEniCoeOdDataType.EUnicodeString  , 16, 272 ),
                        CreateDataTypeArray ( EcEniCoeOdDataType.EUnicodeString  , 32, 528 ),

                };
            }

            /// <summary>
            /// Makes one OdDataType per map entry, taking Name from the key and BitSize from the
            /// value's BitSize, in the map's enumeration order.
            /// </summary>
            internal static List<EcEniSlaveCoe.OdDataType> BuildDataTypesInternal(EcInfoOdDataTypeMap datatypeMap)
            {
                var odDataTypes = new List<EcEniSlaveCoe.OdDataType>();

                foreach (var item in datatypeMap.Select(item => new EcEniSlaveCoe.OdDataType
                    {
                        Name = item.Key,
                        BitSize = item.Value.BitSize
                    }))
                {
                    odDataTypes.Add(item);
                }

                return odDataTypes;
            }
        }

        /// <summary>
        /// Returns null if the slave assertion reports a failure. Otherwise the data types of
        /// Settings.Profile's dictionary are returned when one exists, and the default list when
        /// not.
        /// </summary>
        public static List<EcEniSlaveCoe.OdDataType> CoeGenOdDataTypes(EcEniSlave slave)
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "CoeGenOdDataTypes: slave is null!"))
                return null;

            var profile = slave.SlaveConfig.Settings.Profile;
          
            if (profile != null && profile.ObjectDictionary != null)
            {
                var datatypeMap = profile.ObjectDictionary.DataTypes;

                return EcEniSlaveCoe.OdDataType.BuildDataTypesInternal(datatypeMap);
            }

            return  EcEniSlaveCoe.OdDataType.BuildListWithDefaultDataTypes();
        }

        /// <summary>
        /// Writes the given objects to an XML file as an object dictionary. FillInDatatypes must
        /// run first so that the simple, array, enum and complex data types are in od before the
        /// objects refer to them by TypeName.
        /// </summary>
        public void ExportOd(List<EcEniCoeOdObject> odEntries, string filename)
        {
            var od = new EcInfoOd();

            FillInDatatypes(odEntries, od);

            foreach (var o in odEntries)
            {
                
                // Starts as a simple object whose default data, type name and size come from the
                // first entry; entries with no sub-entries give null type name and size 0.
                var infoObject = new EcInfoOdObject(od)
                    {
                        Index   = o.Index,
                        Name    = o.Name,
                        Info    = new EcInfoOdObjectInfo
                        {
                            DefaultData = o.Entries.Count > 0 ? o.Entries[0].Value.RawValue : null
                        },
                        TypeName    =  o.Entries.Count > 0 ? EcEniCoeOdDataTypeHelper.GetName( o.Entries[0].Value.Type, (int)o.Entries[0].BitSize / 8 ) : null,
                        BitSize     =  (uint) (o.Entries.Count > 0 ? o.Entries[0].BitSize : 0)
                    };
                infoObject.Flags = EcEniCoeOdCreator.MapAccessRestrictions( o.Entries[0].Flags );
                // Objects with exactly one entry are added here at once; if such an object also
                // meets the complex condition below, the ContainsKey check further down keeps it
                // from being added twice.
                if (o.Entries.Count == 1)
                {
                    od.Objects.Add(infoObject.Index, infoObject);

                }
                // This condition must match the one in FillInDatatypes, because that method
                // creates the "DT" + index data type this branch refers to. It holds for several
                // entries, a first entry named "SubIndex...", or an enum description.
                if (o.Entries.Count > 1 || o.Entries[0].Name.StartsWith("SubIndex") || o.Entries[0].CoeOdEnumDescription != null)
                {
                    // Defaults move to the individual sub-items, and the size is rebuilt from 8 to
                    // match the starting dtSize of 8 used in FillInDatatypes.
                    infoObject.Info.DefaultData = null;
                    infoObject.BitSize = 8;           

                    // The type name is "DT" plus the index in uppercase hex; for example, index
                    // 0x1c12 gives "DT1C12".
                    infoObject.TypeName = "DT" + infoObject.Index.ToString("x").ToUpper();

                    foreach (var s in o.Entries)
                    {                        
                        EcInfoOdSubItem infoSubItem = new EcInfoOdSubItem( infoObject.Info ) {
                            Name = s.Value.Name, 
                            Info = new EcInfoOdObjectInfo { 
                                DefaultData = s.Value.Value.RawValue } };


                        // BIT-named types add the width taken from their name through BitBitSize;
                        // other types add the entry's BitSize. For example, 8 + BIT3 + BIT2 gives
                        // 13 before alignment, and 8 + 16 + 16 gives 40.
                        if(!EcEniCoeOdDataTypeHelper.GetName(s.Value.Value.Type, 0).StartsWith("BIT"))
                        {
                            infoObject.BitSize = infoObject.BitSize + s.Value.BitSize;
                        }
                        else
                        {
                            infoObject.BitSize = infoObject.BitSize + BitBitSize(EcEniCoeOdDataTypeHelper.GetName(s.Value.Value.Type, 0));
                        }

                        infoObject.Info.SubItems.Add(infoSubItem);
                    }

                    infoObject.BitSize = EcDependencyProcessImage.ByteAlignUp(infoObject.BitSize);

                    // Declared outside the loop, but the loop stops after the first candidate, so
                    // it is only counted for that one candidate.
                    int arrayCount = 0; 
                    // To recycle old data types, check if there is one with the exact same values in all subitems.
                    foreach (var dt in od.Objects.Values)
                    {                                  
                       // A candidate is another object with Info, the same total BitSize, the same
                       // number of sub-items and the same first four characters of TypeName. For
                       // example, "DT1C12" and "DT1C13" share "DT1C".
                       if( dt != infoObject && dt.Info != null && 
                       ( dt.BitSize == infoObject.BitSize                    &&
                         dt.Info.SubItems.Count == infoObject.Info.SubItems.Count  && 
                         infoObject.TypeName[0] == dt.TypeName[0]            && 
                         infoObject.TypeName[1] == dt.TypeName[1]            && 
                         infoObject.TypeName[2] == dt.TypeName[2]            && 
                         infoObject.TypeName[3] == dt.TypeName[3]
                         ) )
                      {
                            // Counts matching sub-item names from the start and stops at the first
                            // mismatch, so only a full run of matches counts for reuse.
                            for (int j = 0; j < dt.Info.SubItems.Count; j++)
                            {
                                if (dt.Info.SubItems[j].Name == infoObject.Info.SubItems[j].Name)
                                {
                                    arrayCount++;
                                }
                                else
                                {
                                    break;
                                }
                            }
                            // Reuse old datatype
                            // "SubIndex" patch = If number of entries are 1 and name starts with "SubIndexXXXXXXXX"
                            if (arrayCount == dt.Info.SubItems.Count &&
                                    (o.Entries.Count != 1 || !o.Entries[0].Name.StartsWith("SubIndex")))
                            {

                                RemoveDatatypeEntry(od, infoObject.TypeName);

                                infoObject.TypeName = dt.TypeName;
                            }
                            // The search ends after the first candidate even if it was not reused,
                            // so later matching objects are never tried.
                            break;
                        }
                    }
                    if(!od.Objects.ContainsKey(infoObject.Index))
                    {
                        od.Objects.Add(infoObject.Index, infoObject);
                    }
                }
                else
                {
                    // For simple objects without default data, the empty Info object is removed.
                    if (infoObject.Info.DefaultData == null)
                    {
                        infoObject.Info = null;
                    }
                }
            }
            var fileName = filename;
            var settings = new XmlWriterSettings
                           {
                               Indent = true,
                               IndentChars = "   "
                           };

            // XmlWriter.Create creates or overwrites the file, and disposing the writer at the end
            // of the using block flushes and closes it.
            using (var xmlDoc = XmlWriter.Create(fileName, settings))
            {
                xmlDoc.WriteStartDocument();
                od.SerializeToXml(xmlDoc);
                xmlDoc.WriteEndDocument();
            }
        }

        /// <summary>
        /// Adds to od.DataTypes every type the objects need. Simple objects add one simple type.
        /// Complex objects add a "DT" + index complex type with offsets for each sub-item, plus any
        /// base, array and enum types those sub-items use. Existing names are never replaced.
        /// </summary>
        private void FillInDatatypes(List<EcEniCoeOdObject> odEntries, EcInfoOd od)
        {
            // Shared across all objects and used as the key in each complex type's SubItems, so
            // keys stay unique for the whole export; the first key used is 1.
            uint globalEntryIndex = 0;
            foreach (var o in odEntries)
            {
               

                // Count for unique enum data type names
                int countSubx = 0;
                if (o.Entries.Count > 1 || o.Entries[0].Name.StartsWith("SubIndex") || o.Entries[0].CoeOdEnumDescription != null)
                {
                    int subItemCount = 0;
                    uint newOffset = 0;
                    // create a Complex DataType-entry
                    var complex = new EcInfoOdDataTypeComplex(od)
                    {
                        Name = "DT" + o.Index.ToString("x").ToUpper()
                    };

                    // calculate size of all subitems and boolean ( byteSize )
                    uint dtSize = 8;

                    foreach (EcEniCoeOdEntry sub in o.Entries.Values)
                    {
                        if (!EcEniCoeOdDataTypeHelper.GetName(sub.Value.Type, 0).StartsWith("BIT"))
                        {
                            dtSize += sub.BitSize;
                        }
                        else
                        {
                        dtSize += BitBitSize(EcEniCoeOdDataTypeHelper.GetName(sub.Value.Type, 0));
                        }
                    }
                    
                    dtSize = EcDependencyProcessImage.ByteAlignUp(dtSize); 

                    foreach (var sub in o.Entries.Values)
                    {
                        var subItem = new EcInfoOdDataTypeSimple(od)
                        {
                            BitSize = sub.BitSize,
                            Name = EcEniCoeOdDataTypeHelper.GetName(sub.Value.Type, (int)sub.BitSize / 8)
                        };
                        
                        // Registers the sub-item's own simple type once. "Unknown" names are never
                        // registered. ARRAY names are replaced by an array type from GetArray plus
                        // that array's base type.
                        if (od.DataTypes.Keys.Contains(EcEniCoeOdDataTypeHelper.GetName(sub.Value.Type, (int)sub.BitSize / 8)) == false)
                        {
                            if (!subItem.Name.Equals("Unknown") && !subItem.Name.StartsWith("ARRAY"))
                            {
                                od.DataTypes.Add(EcEniCoeOdDataTypeHelper.GetName(sub.Value.Type, (int)sub.BitSize / 8), subItem);
                            }
                            else if (subItem.Name.StartsWith("ARRAY"))
                            {
                                var arrayEntry = GetArray(sub, od);
                                
                                if (od.DataTypes.Keys.Contains(arrayEntry.Name) == false)
                                {
                                    od.DataTypes.Add(arrayEntry.Name, arrayEntry);
                                }

                                // The sub-item is retyped to the array's element type and size.
                                // For example, a 64-bit octet string gives 8 elements of "BYTE",
                                // and the sub-item BitSize becomes 64 / 8 = 8.
                                subItem.Name = arrayEntry.BaseTypeName;
                                subItem.BitSize = arrayEntry.BitSize / arrayEntry.Dim[0].Elements;

                                if (od.DataTypes.Keys.Contains(subItem.Name) == false)
                                {
                                    od.DataTypes.Add(subItem.Name, subItem);
                                }
                            }
                            
                        }

                        globalEntryIndex++;

                        var complexSubItem = new EcInfoOdDataTypeSubItem(complex)
                        {
                            TypeName = EcEniCoeOdDataTypeHelper.GetName(sub.Value.Type, (int)sub.BitSize/8),
                            Flags = new EcInfoOdFlags(),
                            Name = sub.Name,
                            SubIndex = sub.SubIndex,
                            BitSize = sub.BitSize
                        };
                        // if it's a enum, make enum datatype


                        if (sub.CoeOdEnumDescription != null)
                        {
                            // Enum type names are "DT080", the per-object enum counter, "EN" and
                            // the bit size padded to two digits. For example, the first enum of 16
                            // bits gives "DT0800EN16", and one of 8 bits gives "DT0800EN08".
                            if (complexSubItem.BitSize > 9)
                            {
                                complexSubItem.TypeName = "DT080" + countSubx + "EN" + complexSubItem.BitSize;
                            }
                            else
                            {
                                complexSubItem.TypeName = "DT080" + countSubx + "EN0" + complexSubItem.BitSize;
                            }
                            countSubx++;
                            var enm = new EcInfoOdDataTypeEnum(od)
                            {
                                BaseTypeName = EcEniCoeOdDataTypeHelper.GetName(sub.Value.Type, (int)sub.BitSize / 8),
                                BitSize = sub.BitSize,
                                Name = complexSubItem.TypeName,
                            };

                            // fill in all enumconstants...
                            int i = 0;
                            // Constants are numbered by their position from 0, not by any value
                            // they carried in the source description.
                            foreach (var enumerator in sub.CoeOdEnumDescription.Constants)
                            {
                                var enumConstant = new EcInfoOdDataTypeEnumConstant()
                                {
                                            Text = enumerator.Name,
                                            Enum = i
                                };
                                enm.Constants.Add(enumConstant);
                                i++;
                            }

                            if (od.DataTypes.Keys.Contains(complexSubItem.TypeName) == false)
                            {
                                od.DataTypes.Add(complexSubItem.TypeName, enm);
                            }
                            // The first sub-item (count 0) keeps its default offset; the second
                            // starts at bit 16 and each later one follows at the running offset.
                            if (subItemCount == 1)
                            {
                                complexSubItem.BitOffs = 16;
                                newOffset = complexSubItem.BitOffs + complexSubItem.BitSize;
                            }
                            else if (subItemCount > 1)
                            {
                                complexSubItem.BitOffs = newOffset;
                                newOffset = newOffset + complexSubItem.BitSize;
                            }
                            if (complex.SubItems.Keys.Contains(globalEntryIndex) == false)
                            {
                                complex.SubItems.Add(globalEntryIndex, complexSubItem);
                            }
                        }
                        else
                        {
                            // check if it's one of the Max subidx, Compcount, FoeName
                            if (complex.Name.Equals("DT1C12") || 
                                complex.Name.Equals("DT1C00") || 
                                complex.Name.Equals("DT1011") ||
                                complex.Name.Equals("DTF010") || 
                                complex.Name.Equals("DT1C13"))
                            {
                                if (subItemCount == 0)
                                {
                                    if (complex.SubItems.Keys.Contains(globalEntryIndex) == false)
                                    {
                                        complex.SubItems.Add(globalEntryIndex, complexSubItem);
                                    }
                                }

                                if (subItemCount == 1)
                                {
                                    // Elements is the entry count minus the first entry, counted
                                    // from 1. For example, a first entry of 8 bits and three
                                    // 16-bit entries give a dtSize of 64, an array of 3 elements,
                                    // BitSize 64 - 8 - 8 = 48 and BitOffs 8 + 8 = 16.
                                    EcInfoOdDataTypeArrayInfo arrayDim = new EcInfoOdDataTypeArrayInfo()
                                    {
                                        Elements = (uint)o.Entries.Count - 1,
                                        LBound = 1
                                    };

                                    EcInfoOdDataTypeArray arrayEntry = new EcInfoOdDataTypeArray(od)
                                    {
                                        BaseTypeName = EcEniCoeOdDataTypeHelper.GetName(sub.Value.Type, 0),
                                        BitSize = dtSize - 8 - o.Entries[0].BitSize,
                                        Name = "DT" + o.Index.ToString("x").ToUpper() + "ARR"
                                    };

                                    arrayEntry.Dim[0] = arrayDim;

                                    complexSubItem.SubIndex = null;
                                    complexSubItem.Name = "Elements";
                                    complexSubItem.BitOffs = 8 + o.Entries[0].BitSize;
                                    complexSubItem.TypeName = "DT" + o.Index.ToString("x").ToUpper() + "ARR";
                                    complexSubItem.BitSize = dtSize - 8 - o.Entries[0].BitSize;
                                    

                                    if (complex.SubItems.Keys.Contains(globalEntryIndex) == false)
                                    {
                                        complex.SubItems.Add(globalEntryIndex, complexSubItem);
                                    }
                                    if (od.DataTypes.Keys.Contains(arrayEntry.Name) == false)
                                    {
                                        od.DataTypes.Add(arrayEntry.Name, arrayEntry);
                                    }
                                }
                            }
                            else
                            {
                                // The second sub-item is placed at bit 16; a BIT-named sub-item's
                                // size is replaced by the width in its name before the running
                                // offset is advanced.
                                if (subItemCount == 1)
                                {
                                    complexSubItem.BitOffs = 16;
                                    if (!complexSubItem.TypeName.StartsWith("BIT"))
                                    {
                                    newOffset = complexSubItem.BitOffs + complexSubItem.BitSize;
                                }
                                else
                                {
                                        complexSubItem.BitSize = BitBitSize(complexSubItem.TypeName);
                                        newOffset = complexSubItem.BitOffs + complexSubItem.BitSize;
                                    }
                                }
                                else if (subItemCount > 1)
                                {
                                    // A following sub-item is placed right at the running offset
                                    // when that offset is byte aligned or the type is BOOL or
                                    // BIT-named; otherwise padding is added first. For example,
                                    // offset 19 followed by a UINT moves to 19 + (8 - 3) = 24.
                                    if ((newOffset % 8 == 0) || complexSubItem.TypeName == "BOOL" || complexSubItem.TypeName.StartsWith("BIT"))
                                    {
                                        complexSubItem.BitOffs = newOffset;
                                        if (!complexSubItem.TypeName.StartsWith("BIT"))
                                        {
                                        newOffset = complexSubItem.BitOffs + complexSubItem.BitSize;
                                    }
                                    else
                                    {
                                        complexSubItem.BitSize = BitBitSize(complexSubItem.TypeName);
                                        newOffset = complexSubItem.BitOffs + complexSubItem.BitSize;										
										}
                                    }
                                    else
                                    {
										// add empty space until next byte boundary					
										newOffset = newOffset + (8 - (newOffset % 8));
                                        complexSubItem.BitOffs = newOffset;
                                        if (!complexSubItem.TypeName.StartsWith("BIT"))
                                        {
	                                        newOffset = complexSubItem.BitOffs + complexSubItem.BitSize;
										 }
                                        else
                                        {
                                            complexSubItem.BitSize = BitBitSize(complexSubItem.TypeName);
                                            newOffset = complexSubItem.BitOffs + complexSubItem.BitSize;
                                        }
                                    }
                                }
                                if (complex.SubItems.Keys.Contains(globalEntryIndex) == false)
                                {
                                    complex.SubItems.Add(globalEntryIndex, complexSubItem);
                                }
                            }
                        }
                        // Flags are set for every sub-item, including those not added to SubItems;
                        // the counter drives the offset rules above.
                        complexSubItem.Flags = EcEniCoeOdCreator.MapAccessRestrictions(sub.Flags);
                        subItemCount++;
                    }
                    // The complex type takes the aligned total computed before the loop, not the
                    // final running offset.
                    complex.BitSize = dtSize;
                    if (od.DataTypes.Keys.Contains(complex.Name) == false)
                    {
                        od.DataTypes.Add(complex.Name, complex);
                    }
                }
                else
                {
                    // Objects outside the complex condition register only the first entry's type,
                    // named with its byte length; with no entries the name is null.
                    var eniEntry = new EcInfoOdDataTypeSimple(od)
                        {
                            Name = (o.Entries.Count > 0 ? EcEniCoeOdDataTypeHelper.GetName(o.Entries[0].Value.Type, (int)o.Entries[0].BitSize / 8) : null),
                            BitSize =  (uint) (o.Entries.Count > 0 ? o.Entries[0].BitSize : 0)
                        };
                    if (od.DataTypes.Keys.Contains(eniEntry.Name) == false)
                    {
                        od.DataTypes.Add(eniEntry.Name, eniEntry);
                    }
                }
            }
        }

        /// <summary>
        /// Describes string and integer-array entries as arrays with a lower bound of 0. The
        /// element count is BitSize divided by the element width: 8 for BYTE and SINT, 16 for UINT
        /// and INT, 32 for DINT and UDINT. Any other type gives null.
        /// </summary>
        private EcInfoOdDataTypeArray GetArray(EcEniCoeOdEntry entry, EcInfoOd od)
        {
            if (entry.Value.Type == EcEniCoeOdDataType.EOctetString)
            {
                EcInfoOdDataTypeArrayInfo arrayDim = new EcInfoOdDataTypeArrayInfo()
                {
                    Elements = entry.BitSize / 8,
                    LBound = 0
                };

                EcInfoOdDataTypeArray arrayEntry = new EcInfoOdDataTypeArray(od)
                {
                    BaseTypeName = "BYTE",
                    BitSize = entry.BitSize,
                    Name = EcEniCoeOdDataTypeHelper.GetName(entry.Value.Type, (int)entry.BitSize / 8)
                };
                arrayEntry.Dim[0] = arrayDim;
                return arrayEntry;
            }
            else if (entry.Value.Type == EcEniCoeOdDataType.EUnicodeString)
            {
                EcInfoOdDataTypeArrayInfo arrayDim = new EcInfoOdDataTypeArrayInfo()
                {
                    Elements = entry.BitSize / 16,
                    LBound = 0
                };

                EcInfoOdDataTypeArray arrayEntry = new EcInfoOdDataTypeArray(od)
                {
                    BaseTypeName = "UINT",
                    BitSize = entry.BitSize,
                    Name = EcEniCoeOdDataTypeHelper.GetName(entry.Value.Type, (int)entry.BitSize / 16)
                };

                arrayEntry.Dim[0] = arrayDim;
                return arrayEntry;
            }
            else if (entry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger8)
            {
                EcInfoOdDataTypeArrayInfo arrayDim = new EcInfoOdDataTypeArrayInfo()
                {
                    Elements = entry.BitSize / 8,
                    LBound = 0
                };

                EcInfoOdDataTypeArray arrayEntry = new EcInfoOdDataTypeArray(od)
                {
                    BaseTypeName = "SINT",
                    BitSize = entry.BitSize,
                    Name = EcEniCoeOdDataTypeHelper.GetName(entry.Value.Type, (int)entry.BitSize / 8)
                };
                
                arrayEntry.Dim[0] = arrayDim;
                return arrayEntry;
            }
            else if (entry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger16)
            {
                EcInfoOdDataTypeArrayInfo arrayDim = new EcInfoOdDataTypeArrayInfo()
                {
                    Elements = entry.BitSize / 16,
                    LBound = 0
                };

                EcInfoOdDataTypeArray arrayEntry = new EcInfoOdDataTypeArray(od)
                {
                    BaseTypeName = "INT",
                    BitSize = entry.BitSize,
                    Name = EcEniCoeOdDataTypeHelper.GetName(entry.Value.Type, (int)entry.BitSize / 16)
                };

                arrayEntry.Dim[0] = arrayDim;

                return arrayEntry;
            }
            else if (entry.Value.Type == EcEniCoeOdDataType.EArrayOfInteger32)
            {
                EcInfoOdDataTypeArrayInfo arrayDim = new EcInfoOdDataTypeArrayInfo()
                {
                    Elements = entry.BitSize / 32,
                    LBound = 0
                };

                EcInfoOdDataTypeArray arrayEntry = new EcInfoOdDataTypeArray(od)
                {
                    BaseTypeName = "DINT",
                    BitSize = entry.BitSize,
                    Name = EcEniCoeOdDataTypeHelper.GetName(entry.Value.Type, (int)entry.BitSize / 32)
                };

                arrayEntry.Dim[0] = arrayDim;
                return arrayEntry;
            }
            else if (entry.Value.Type == EcEniCoeOdDataType.EArrayOfUnsigned32)
            {
                EcInfoOdDataTypeArrayInfo arrayDim = new EcInfoOdDataTypeArrayInfo()
                {
                    Elements = entry.BitSize / 32,
                    LBound = 0
                };

                EcInfoOdDataTypeArray arrayEntry = new EcInfoOdDataTypeArray(od)
                {
                    BaseTypeName = "UDINT",
                    BitSize = entry.BitSize,
                    Name = EcEniCoeOdDataTypeHelper.GetName(entry.Value.Type, (int)entry.BitSize / 32)
                };

                arrayEntry.Dim[0] = arrayDim;
                return arrayEntry;
            }
            else
            {
                return null;
            }
        }
        /// <summary>
        /// Returns the width for exact, case-sensitive names "BIT1" to "BIT8" and 0 for any other
        /// name, including other names that start with "BIT".
        /// </summary>
        private uint BitBitSize(string p)
        {
            if(p.Equals("BIT1"))
            {
                return 1;
            }
            if (p.Equals("BIT2"))
            {
                return 2;
            }
            if (p.Equals("BIT3"))
            {
                return 3;
            }
            if (p.Equals("BIT4"))
            {
                return 4;
            }
            if (p.Equals("BIT5"))
            {
                return 5;
            }            
            if (p.Equals("BIT6"))
            {
                return 6;
            }
            if (p.Equals("BIT7"))
            {
                return 7;
            }
            if (p.Equals("BIT8"))
            {
                return 8;
            }
            return 0;
        }
        /// <summary>
        /// Removes the first data type whose Name equals the given name, which can differ from its
        /// dictionary key. The break right after Remove ends the enumeration before the changed
        /// dictionary would be enumerated again.
        /// </summary>
        private void RemoveDatatypeEntry(EcInfoOd od, string entry)
        {
            foreach (var dataType in od.DataTypes)
            {
                if (dataType.Value.Name == entry)
                {
                    od.DataTypes.Remove(dataType.Key);
                    break;
                }
            }
        }

        /// <summary>
        /// One object of the flattened offline dictionary, with its sub-indexes, as built by
        /// ReadOfflineOd.
        /// </summary>
        public class CoeOdEntry
        {
            /// <summary>
            /// Name.
            /// </summary>
            public string Name { get; set; }


            /// <summary>
            /// Index.
            /// </summary>
            public uint Index { get; set; }

            /// <summary>
            /// Bit Size.
            /// </summary>
            public uint BitSize { get; set; }

            /// <summary>
            /// True if value can vary from module to module.
            /// </summary>
            public bool DependOnSlot { get; set; }
            /// <summary>
            /// True if value can vary from group to group.
            /// </summary>
            public bool DependOnSlotGroup { get; set; }

            public List<EcEniSlaveCoe.CoeOdSubEntry> SubEntries { get;set; }

            public CoeOdEntry()
            {
                // SubEntries starts empty, so ReadOfflineOd can add sub-entries without a null
                // check.
                SubEntries = new List<EcEniSlaveCoe.CoeOdSubEntry>();
            }

            public override string ToString()
            {
                // For example, Index 0x1018, Name "Identity" and four sub-entries give
                // "0x1018:Identity (4)".
                return string.Format("0x{0:X}:{1} ({2})", Index, Name, SubEntries.Count);
            }
        }

        /// <summary>
        /// True only when the slave's first profile in Information.Configuration.Information is
        /// ECia402, the index passes EcDependencyMailboxCoE.IsCia402Index and the sub-index is 1 or
        /// 2. Every other case, including a null slave, returns false.
        /// </summary>
        public static bool IsGeneratedByCia402( EcEniSlave slave, uint index, uint subIndex )
        {
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "EcEniSlaveCoe.IsGeneratedByCia402: slave is null!"))
                return false;

            EcInfoProfile profile = slave.SlaveConfig.Information.Configuration.Information.FirstProfile;
            if (profile == null || profile.ProfileId != EcInfoProfileId.ECia402)
                return false;

            if (!EcDependencyMailboxCoE.IsCia402Index(index))
                return false;

            if (subIndex == 0x1)
                return true;

            if (subIndex == 0x2)
                return true;

            return false;
        }
    }
}
