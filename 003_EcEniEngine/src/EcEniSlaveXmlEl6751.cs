/*
 * Turns a dictionary-driven description of a CAN interface and its CANopen modules into filter
 * settings, process-data PDOs and CoE init commands for one wrapped slave. Read appends generated
 * dictionary entries for modules, TxPDOs, RxPDOs, variables, SDOs and CAN filters, sized by counts
 * found in the slave's current entry 0x1000. ReadFilterData pairs those definitions with current
 * values and builds a tree: a read-only root filter first, then one filter per kept module.
 * ReadAndActivated walks that tree to rebuild the input and output PDOs and append init commands.
 * All state lives in the wrapped slave, and the tree shape and sub-entry positions are read by
 * index throughout, so the three methods must run in that order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// Overrides the XmlSlave hooks for one slave; everything it reads or writes is reached through
    /// the wrapped slave, so the only state the class keeps is that reference.
    /// </summary>
    class EcEniSlaveXmlEl6751 : EcEniSlaveXml.XmlSlave
    {
        /// <summary>
        /// Source of Entries (current values by index), XmlDataItemOrg and XmlDataItem
        /// (definitions), FilterData (the tree built here) and Slave.SlaveConfig (where PDOs and
        /// init commands are written).
        /// </summary>
        private readonly EcEniSlaveXml _slave;

        public EcEniSlaveXmlEl6751(EcEniSlaveXml slave)
        {
            _slave = slave;
        }

        /// <summary>
        /// Active only when FindValue for index 0x1, subindex 0x0 returns exactly the string "1";
        /// the comparison is ordinal and case-sensitive, so a null result, "01" or " 1" all count
        /// as inactive.
        /// </summary>
        public override bool IsActivated()
        {
            var value = _slave.FindValue(0x1, 0x0);
            return value != null && value.Equals("1");
        }

        /// <summary>
        /// Replaces XmlDataItem with the result of XmlDataItemOrg.Clone(), then appends generated
        /// dictionary entries to that result and leaves XmlDataItemOrg untouched. Returns false
        /// only when the clone is null; a count value that Convert.ToUInt32 cannot convert throws
        /// instead of returning false.
        /// </summary>
        public override bool Read()
        {
            //Override special settings and filter
            _slave.XmlDataItem = (EcEniSlaveXml.XmlData.Item)_slave.XmlDataItemOrg.Clone();
            // A null clone aborts before any feature flag or entry is added, leaving XmlDataItem
            // null for later callers.
            if (_slave.XmlDataItem == null) return false;

            // The feature flags are set before any entry is generated, so they are present even
            // when every count turns out to be zero.
            _slave.Features.Add(EcEniSlaveXml.EFeature.EFilterView);
            _slave.Features.Add(EcEniSlaveXml.EFeature.EFixedPdos);

            //Find configured nr of modules
            uint moduleCount = 0;
            // Each count stays 0 when entry 0x1000 or its named sub-entry is missing, and a zero
            // count makes the matching generation loop below add nothing.
            uint txPdoCount = 0;
            uint rxPdoCount = 0;
            uint varCount = 0;
            uint sdoCount = 0;
            uint filterCount = 0;

            // Counts are taken from current entry 0x1000 by exact, case-sensitive sub-entry name
            // rather than by position, so a renamed sub-entry silently leaves its count at 0.
            var moduleSpecEntry = _slave.Entries.FirstOrDefault(s => s.Index == 0x1000);
            if (moduleSpecEntry != null)
            {
                // When several sub-entries share a name, FirstOrDefault takes only the first.
                var subEntry = moduleSpecEntry.SubEntries.FirstOrDefault(ss => ss.Name.Equals("Number of Modules"));
                if (subEntry != null)
                {
                    // Convert.ToUInt32 turns a null Value into 0, accepts numbers and numeric
                    // strings, and throws FormatException for non-numeric text and
                    // OverflowException for negative values, which ends Read with an exception.
                    moduleCount = Convert.ToUInt32(subEntry.Value);
                }

                subEntry = moduleSpecEntry.SubEntries.FirstOrDefault(ss => ss.Name.Equals("Number of TxPDOs"));
                if (subEntry != null)
                {
                    txPdoCount = Convert.ToUInt32(subEntry.Value);
                }

                subEntry = moduleSpecEntry.SubEntries.FirstOrDefault(ss => ss.Name.Equals("Number of RxPDOs"));
                if (subEntry != null)
                {
                    rxPdoCount = Convert.ToUInt32(subEntry.Value);
                }

                subEntry = moduleSpecEntry.SubEntries.FirstOrDefault(ss => ss.Name.Equals("Number of Variables"));
                if (subEntry != null)
                {
                    varCount = Convert.ToUInt32(subEntry.Value);
                }

                subEntry = moduleSpecEntry.SubEntries.FirstOrDefault(ss => ss.Name.Equals("Number of SDOs"));
                if (subEntry != null)
                {
                    sdoCount = Convert.ToUInt32(subEntry.Value);
                }

                // The filter count sizes the 0x6001 range; those entries only become filters later
                // when the interface conditions checked in ReadFilterData hold.
                subEntry = moduleSpecEntry.SubEntries.FirstOrDefault(ss => ss.Name.Equals("Number of Filter"));
                if (subEntry != null)
                {
                    filterCount = Convert.ToUInt32(subEntry.Value);
                }
            }


            //Generate dictionary entries
            if (_slave.XmlDataItem.Dictionary.All(d => d.Index != 0x1001))
            {
                // The whole range is skipped when entry 0x1001 already exists, which keeps a clone
                // that already carries the entries from getting them twice; only the first index
                // is checked, so a dictionary holding 0x1001 but fewer modules than moduleCount
                // gets none added. Indices run from 0x1001 to 0x1000 + moduleCount, e.g. a count
                // of 3 adds 0x1001, 0x1002 and 0x1003.
                for (uint i = 1; i <= moduleCount; i++)
                {
                    // ReadFilterData treats only indices above 0x1000 and below 0x2000 as modules,
                    // so at most 0xFFF module entries fit this range before they reach the TxPDO
                    // range.
                    var dictEntry = new EcEniSlaveXml.XmlData.DictionaryEntry
                    {
                        Index = 0x1000 + i,
                        Name = "CANopen Module Settings",
                        Visible = true
                    };

                    // Sub-entry order is a contract: later code reads these by position as 0 Node
                    // Id, 1 Guard Time, 2 Life Time Factor, 3 Use Heartbeat, 4 SDO Timeout, 5 Boot
                    // Timeout, 6 Remove, 7 Name. Node Id defaults to the module number, so module
                    // 3 starts with node id 3, which the automatic COB-ID rule in ReadFilterData
                    // adds to its base.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Node Id",
                        Type = "UINT16",
                        BitSize = 16,
                        Access = "rw",
                        DefaultValue = i.ToString()
                    });

                    // Position 1; GetData0X80X0 writes it as a 16-bit word after the zeroed block.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Guard Time",
                        Type = "UINT16",
                        Access = "rw",
                        DefaultValue = "100"
                    });

                    // Position 2; written right after Guard Time by GetData0X80X0.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Life Time Factor",
                        Type = "UINT16",
                        Access = "rw",
                        DefaultValue = "3"
                    });

                    // Position 3; GetData0X80X0 skips this position when it serialises the module
                    // settings.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Use Heartbeat",
                        Type = "BOOL",
                        Access = "rw",
                        DefaultValue = "1",
                        Enum = "0 = false; 1 = true"
                    });

                    // Position 4; written as a 16-bit word by GetData0X80X0.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "SDO Timeout",
                        Type = "UINT16",
                        Access = "rw",
                        DefaultValue = "2000"
                    });

                    // Position 5; the last module value GetData0X80X0 writes before its fixed
                    // control bytes.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Boot Timeout",
                        Type = "UINT16",
                        Access = "rw",
                        DefaultValue = "2000"
                    });

                    // Position 6; any current value other than "0" makes ReadFilterData build no
                    // filter for the module, and the PDO and init-command builders also skip a
                    // module whose value here is "1".
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Remove",
                        Type = "BOOL",
                        Access = "rw",
                        DefaultValue = "0",
                        Enum = "0 = false; 1 = true"
                    });

                    // Position 7; a non-empty current value replaces the default "CANopen Module
                    // n" filter name.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Name",
                        Type = "STRING",
                        Access = "rw",
                        DefaultValue = ""
                    });

                    // Appended after whatever the clone already held, so ReadFilterData meets
                    // generated entries after the existing ones when it walks the dictionary in
                    // order.
                    _slave.XmlDataItem.Dictionary.Add(dictEntry);
                }
            }

            if (_slave.XmlDataItem.Dictionary.All(d => d.Index != 0x2001))
            {
                // Indices 0x2001 up to 0x2000 + txPdoCount; ReadFilterData takes 0x2001 to 0x2500
                // as TxPDOs, so counts above 0x500 would land in the RxPDO range.
                for (uint i = 1; i <= txPdoCount; i++)
                {
                    var dictEntry = new EcEniSlaveXml.XmlData.DictionaryEntry
                    {
                        Index = 0x2000 + i,
                        Name = "PDO Settings",
                        Visible = true
                    };

                    // Positions are read later as 0 Module Id, 1 COB Id, 2 Trans. Type, 3 Inhibit
                    // Time, 4 Event Time, 5 Remove, 6 Name, 7 Use own COB-Id; GetPdoData0X80Xx and
                    // GenerateAutoSdoForPdo depend on positions 1 to 4. Module Id is hidden and
                    // defaults to 0, which matches no top-level filter because module ids start at
                    // 1 and the root's id is 127, so a PDO left at 0 ends in the no-parent list.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Module Id",
                        Type = "UINT32",
                        BitSize = 32,
                        Access = "rw",
                        DefaultValue = "0",
                        Visible = false,
                    });

                    // The default 385 is 0x181, the value the automatic rule gives node 1's first
                    // TxPDO (0x180 + 1 + 0 * 0x100); it is overwritten whenever Use own COB-Id is
                    // "0" and the PDO finds its module.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "COB Id",
                        Type = "UINT32",
                        Access = "rw",
                        DefaultValue = "385"
                    });

                    // Position 2; GetPdoData0X80Xx writes it as one byte and GenerateAutoSdoForPdo
                    // copies it into a one-byte SDO for subindex 2.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Trans. Type",
                        Type = "BYTE",
                        Access = "rw",
                        DefaultValue = "255",
                    });

                    // Positions 3 and 4, Inhibit Time and Event Time, are written as 16-bit words
                    // in each PDO record.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Inhibit Time",
                        Type = "UINT16",
                        Access = "rw",
                        DefaultValue = "0"
                    });

                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Event Time",
                        Type = "UINT16",
                        Access = "rw",
                        DefaultValue = "0"
                    });

                    // Position 5; only the current value "0" keeps the PDO when ReadFilterData
                    // builds the tree.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Remove",
                        Type = "BOOL",
                        Access = "rw",
                        DefaultValue = "0",
                        Enum = "0 = false; 1 = true"
                    });

                    // Position 6; a non-empty value replaces the default "TxPDO n" name.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Name",
                        Type = "STRING",
                        Access = "rw",
                        DefaultValue = ""
                    });

                    // Position 7; only the string "0" lets ReadFilterData replace COB Id with the
                    // computed value, any other value keeps the configured COB Id.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Use own COB-Id",
                        Type = "BOOL",
                        Access = "rw",
                        DefaultValue = "0",
                        Enum = "0 = false; 1 = true"
                    });

                    _slave.XmlDataItem.Dictionary.Add(dictEntry);
                }
            }

            if (_slave.XmlDataItem.Dictionary.All(d => d.Index != 0x2501))
            {
                // RxPDO entries start at 0x2501; ReadFilterData accepts indices above 0x2500 and
                // below 0x3000.
                for (uint i = 1; i <= rxPdoCount; i++)
                {
                    var dictEntry = new EcEniSlaveXml.XmlData.DictionaryEntry
                    {
                        Index = 0x2500 + i,
                        Name = "PDO Settings",
                        Visible = true
                    };

                    // Same layout and positions as the TxPDO entries, so the same positional reads
                    // serve both directions.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Module Id",
                        Type = "UINT32",
                        BitSize = 32,
                        Access = "rw",
                        DefaultValue = "0",
                        Visible = false,
                    });

                    // 513 is 0x201, the automatic value for node 1's first RxPDO (0x200 + 1 + 0 *
                    // 0x100).
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "COB Id",
                        Type = "UINT32",
                        Access = "rw",
                        DefaultValue = "513"
                    });

                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Trans. Type",
                        Type = "BYTE",
                        Access = "rw",
                        DefaultValue = "255",
                    });

                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Inhibit Time",
                        Type = "UINT16",
                        Access = "rw",
                        DefaultValue = "0"
                    });

                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Event Time",
                        Type = "UINT16",
                        Access = "rw",
                        DefaultValue = "0"
                    });

                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Remove",
                        Type = "BOOL",
                        Access = "rw",
                        DefaultValue = "0",
                        Enum = "0 = false; 1 = true"
                    });

                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Name",
                        Type = "STRING",
                        Access = "rw",
                        DefaultValue = ""
                    });

                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Use own COB-Id",
                        Type = "BOOL",
                        Access = "rw",
                        DefaultValue = "0",
                        Enum = "0 = false; 1 = true"
                    });

                    _slave.XmlDataItem.Dictionary.Add(dictEntry);
                }
            }

            if (_slave.XmlDataItem.Dictionary.All(d => d.Index != 0x3001))
            {
                // Variable entries from 0x3001; each is later attached under the TxPDO or RxPDO
                // whose filter id equals its PDO Id.
                for (uint i = 1; i <= varCount; i++)
                {
                    var dictEntry = new EcEniSlaveXml.XmlData.DictionaryEntry
                    {
                        Index = 0x3000 + i,
                        Name = "Variable Settings",
                        Visible = true
                    };

                    // Positions: 0 PDO Id, 1 Type, 2 Remove, 3 Name. PDO Id must equal a TxPDO
                    // filter id (its index minus 0x2000, so 1 to 0x500) or an RxPDO filter id
                    // (also index minus 0x2000, so 0x501 upward); 0 matches neither and leaves the
                    // variable without a parent.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "PDO Id",
                        Type = "UINT32",
                        BitSize = 32,
                        Access = "rw",
                        DefaultValue = "0",
                        Visible = false,
                    });

                    // Type sets the variable's width when PDO lengths are summed: 0 adds 8 bits, 1
                    // adds 16, 2 adds 32, 3 adds 64, and any other value adds nothing.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Type",
                        Type = "UINT8_ENUM",
                        Enum = "0 = BYTE; 1 = UINT16; 2 = UINT32; 3 = UINT64",
                        Access = "rw",
                        DefaultValue = "0",
                    });

                    // Position 2; ReadFilterData keeps the variable only when this is "0".
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Remove",
                        Type = "BOOL",
                        Access = "rw",
                        DefaultValue = "0",
                        Enum = "0 = false; 1 = true"
                    });

                    // Position 3; a non-empty value replaces the default "Variable n" name.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Name",
                        Type = "STRING",
                        Access = "rw",
                        DefaultValue = ""
                    });

                    _slave.XmlDataItem.Dictionary.Add(dictEntry);
                }
            }

            if (_slave.XmlDataItem.Dictionary.All(d => d.Index != 0x4001))
            {
                // SDO entries from 0x4001; ReadFilterData accepts indices above 0x4000 and below
                // 0x6000.
                for (uint i = 1; i <= sdoCount; i++)
                {
                    var dictEntry = new EcEniSlaveXml.XmlData.DictionaryEntry
                    {
                        Index = 0x4000 + i,
                        Name = "SDO Settings",
                        Visible = true
                    };

                    // Positions: 0 Module Id, 1 Index, 2 SubIndex, 3 Length, 4 Value, 5 Remove, 6
                    // Name; GetSdoData80X3 reads 1 to 4, and GenerateAutoSdoForPdo builds
                    // positions 0 to 5 in the same order so both kinds serialise alike.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Module Id",
                        Type = "UINT32",
                        BitSize = 32,
                        Access = "rw",
                        DefaultValue = "0",
                        Visible = false,
                    });

                    // Index and SubIndex are written as a 16-bit word and a single byte by
                    // GetSdoData80X3, so a SubIndex above 255 makes Convert.ToByte throw there.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Index",
                        Type = "UINT16",
                        Access = "rw",
                        DefaultValue = "0"
                    });

                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "SubIndex",
                        Type = "UINT16",
                        Access = "rw",
                        DefaultValue = "0"
                    });

                    // Length is the number of value bytes GetSdoData80X3 writes after the record
                    // header, from 0 to 4.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Length",
                        Type = "UINT8_ENUM",
                        Enum = "0 = 0; 1 = 1; 2 = 2; 3 = 3; 4 = 4",
                        Access = "rw",
                        DefaultValue = "0",
                    });

                    // Position 4; GetSdoData80X3 writes only as many bytes of this value as Length
                    // asks for.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Value",
                        Type = "UINT32",
                        Access = "rw",
                        DefaultValue = "0",
                    });

                    // Position 5; only "0" keeps the SDO in the tree.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Remove",
                        Type = "BOOL",
                        Enum = "0 = false; 1 = true",
                        Access = "rw",
                        DefaultValue = "0",
                    });

                    // Position 6; a non-empty value replaces the default "SDO n" name.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Name",
                        Type = "STRING",
                        Access = "rw",
                        DefaultValue = ""
                    });

                    _slave.XmlDataItem.Dictionary.Add(dictEntry);
                }
            }

            if (_slave.XmlDataItem.Dictionary.All(d => d.Index != 0x6001))
            {
                // Filter entries from 0x6001; they only become filters when the interface
                // conditions checked in ReadFilterData hold.
                for (uint i = 1; i <= filterCount; i++)
                {
                    var dictEntry = new EcEniSlaveXml.XmlData.DictionaryEntry
                    {
                        Index = 0x6000 + i,
                        Name = "Filter settings",
                        Visible = true
                    };

                    // Positions: 0 Filter Id, 1 Acceptance start, 2 Acceptance end, 3 Remove;
                    // GetCanInterfaceFilterData writes positions 1 and 2 as a pair of 32-bit
                    // values.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Filter Id",
                        Type = "UINT32",
                        BitSize = 32,
                        Access = "rw",
                        DefaultValue = "0",
                        Visible = false
                    });

                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Acceptance start",
                        Type = "UINT32",
                        BitSize = 32,
                        Access = "rw",
                        DefaultValue = "0"
                    });

                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Acceptance end",
                        Type = "UINT32",
                        BitSize = 32,
                        Access = "rw",
                        DefaultValue = "0"
                    });

                    // Position 3; only "0" keeps the filter.
                    dictEntry.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry
                    {
                        Parent = dictEntry,
                        Name = "Remove",
                        Type = "BOOL",
                        Enum = "0 = false; 1 = true",
                        Access = "rw",
                        DefaultValue = "0",
                    });

                    _slave.XmlDataItem.Dictionary.Add(dictEntry);
                }
            }

            // Returns true even when every count was zero and nothing was generated.
            return true;
        }

        /// <summary>
        /// Builds the filter tree in three passes over XmlDataItem.Dictionary. The first pass
        /// creates the root filter, module filters, PDOs and variables; automatic SDOs are then
        /// generated from the attached PDOs; the second pass appends configured SDOs and the third
        /// adds CAN filters. Items whose parent cannot be found go to a separate list that ends in
        /// NoParentCollection.
        /// </summary>
        public override void ReadFilterData()
        {

            //Generate filters
            var filter1Collection = new List<EcEniSlaveXml.Filter>();
            // filter1Collection holds the top-level filters, the root first and then one per kept
            // module; cscFilterList collects PDOs, variables and SDOs whose parent id matches no
            // top-level filter or PDO.
            var cscFilterList = new List<EcEniSlaveXml.Filter>();

            // This pass depends on dictionary order: index 0x1 must come before 0x1000, which
            // reads filter1Collection[0], and each PDO must come after its module and before its
            // variables, because lookups only see filters added earlier. Automatic COB-IDs also
            // count the PDOs attached before the current one, so reordering changes them.
            foreach (var xmlSetting in _slave.XmlDataItem.Dictionary)
            {
                // The root filter is built from dictionary entry 0x1; its first child, Settings,
                // gets this entry as FilterSettings[0], and entry 0x1000 later becomes
                // FilterSettings[1], the position the PDO and init-command code reads interface
                // values from.
                if (xmlSetting.Index == 0x1)
                {
                    //8000 Module Settings
                    var filter1 = new EcEniSlaveXml.Filter
                    {
                        Name = "EL6751",
                        Id = 127,
                        ReadOnly = true
                    };
                    filter1Collection.Add(filter1);

                    var settings = new EcEniSlaveXml.Filter { Name = "Settings" };
                    filter1.FilterChildrenCollection.Add(settings);

                    //Create entry
                    var entry = new EcEniSlaveXml.Entry
                    {
                        Name = xmlSetting.Name,
                        Index = xmlSetting.Index
                    };

                    // Each definition sub-entry is paired with its current value: Value starts as
                    // the definition's default and is then replaced by ParseValue of the slave's
                    // string for that sub-entry, while ValueAsString keeps the string. The same
                    // pairing is repeated for every kind of entry below.
                    foreach (var subEntry in xmlSetting.SubEntries)
                    {
                        // ReadOnly is true only for the access string "ro"; every generated
                        // definition uses "rw".
                        var xmlSubEntry = new EcEniSlaveXml.SubEntry
                        {
                            BitSize = subEntry.BitSize,
                            Name = subEntry.Name,
                            Value = subEntry.DefaultValue,
                            EcSubEntry = subEntry,
                            EnumValues = EcEniSlaveXml.ReadEnumValue(subEntry.Enum),
                            ReadOnly = subEntry.Access.Equals("ro"),
                            Type = subEntry.Type,
                            Parent = entry
                        };

                        var valueAsStr = _slave.GetValueAsString(subEntry);
                        xmlSubEntry.Value = EcEniSlaveXml.ParseValue(subEntry, valueAsStr);
                        xmlSubEntry.ValueAsString = valueAsStr;

                        entry.SubEntries.Add(xmlSubEntry);
                    }

                    settings.FilterSettings.Add(entry);
                }

                // Requires the root from entry 0x1 to exist already, since filter1Collection[0] is
                // read without a check; entry 0x1000 becomes FilterSettings[1] of the root's
                // Settings child.
                if (xmlSetting.Index == 0x1000)
                {
                    //1000 Module Interface
                    var moduleSpecEntry = _slave.Entries.FirstOrDefault(m => m.Index == xmlSetting.Index);

                    // The Filter child is added only when current sub-entry 16 of entry 0x1000 is
                    // "1" and sub-entry 19 is "0"; the filter pass re-checks the same pair, and
                    // positions 16 to 19 are read again by the interface PDO and command builders.
                    if (moduleSpecEntry != null && 
                        moduleSpecEntry.SubEntries[16].ValueAsString.Equals("1") &&
                        moduleSpecEntry.SubEntries[19].ValueAsString.Equals("0"))
                    {
                        //CAN-Interface exist, RaW r0w0 is not used
                        var filter2 = new EcEniSlaveXml.Filter
                        {
                            Name = "Filter"
                        };

                        // When added, this child sits at root.FilterChildrenCollection[1];
                        // Generate8001Interface tests Count > 1 to know it exists, and the filter
                        // pass adds CAN filters to it.
                        filter1Collection[0].FilterChildrenCollection.Add(filter2);
                    }

                    //Read entry
                    var filter = filter1Collection[0];
                    var settings = filter.FilterChildrenCollection[0];

                    //Create entry
                    var entry = new EcEniSlaveXml.Entry
                    {
                        Name = xmlSetting.Name,
                        Index = xmlSetting.Index
                    };

                    foreach (var subEntry in xmlSetting.SubEntries)
                    {
                        // Visible is copied here but not in the root branch above, so root
                        // sub-entries keep whatever the SubEntry type starts with.
                        var xmlSubEntry = new EcEniSlaveXml.SubEntry
                        {
                            BitSize = subEntry.BitSize,
                            Name = subEntry.Name,
                            Value = subEntry.DefaultValue,//Str value
                            EcSubEntry = subEntry,
                            EnumValues = EcEniSlaveXml.ReadEnumValue(subEntry.Enum),
                            ReadOnly = subEntry.Access.Equals("ro"),
                            Type = subEntry.Type,
                            Parent = entry,
                            Visible = subEntry.Visible,
                        };

                        var valueAsStr = _slave.GetValueAsString(subEntry);
                        xmlSubEntry.Value = EcEniSlaveXml.ParseValue(subEntry, valueAsStr);
                        xmlSubEntry.ValueAsString = valueAsStr;

                        entry.SubEntries.Add(xmlSubEntry);
                    }

                    settings.FilterSettings.Add(entry);
                }

                // Module entries: the filter Id is the index minus 0x1000, so 0x1003 gives module
                // 3, and PDOs, variables and SDOs find their module by comparing their Module Id
                // with this Id.
                if (xmlSetting.Index > 0x1000 && xmlSetting.Index < 0x2000)
                {
                    // 0x1001 - 0x1FFF Module Settings
                    var moduleEntry = _slave.Entries.FirstOrDefault(m => m.Index == xmlSetting.Index);
                    // A module whose current Remove value (position 6) is anything but "0" gets no
                    // filter, so its PDOs and SDOs fall into the no-parent list. When the module
                    // has no current entry at all, it is kept.
                    if (moduleEntry != null && !moduleEntry.SubEntries[6].ValueAsString.Equals("0")) continue;

                    var index = xmlSetting.Index - 0x1000;//Offset
                    var filter2 = new EcEniSlaveXml.Filter
                    {
                        Name = "CANopen Module " + index,
                        Id = index
                    };
                    filter1Collection.Add(filter2);

                    // Children are fixed at positions 0 Settings, 1 TxPDOs, 2 RxPDOs, 3 SDOs; the
                    // auto COB-ID code, GenerateAutoSdoForPdo, the PDO builders and the
                    // init-command builders index them by these numbers.
                    var settings = new EcEniSlaveXml.Filter { Name = "Settings" };
                    var parentTxPdo = new EcEniSlaveXml.Filter { Name = "TxPDOs" };
                    var parentRxPdo = new EcEniSlaveXml.Filter { Name = "RxPDOs" };
                    var parentSdo = new EcEniSlaveXml.Filter { Name = "SDOs" };

                    filter2.FilterChildrenCollection.Add(settings);
                    filter2.FilterChildrenCollection.Add(parentTxPdo);
                    filter2.FilterChildrenCollection.Add(parentRxPdo);
                    filter2.FilterChildrenCollection.Add(parentSdo);           

                    //Read entry
                    var entry = new EcEniSlaveXml.Entry
                    {
                        Name = xmlSetting.Name,
                        Index = xmlSetting.Index
                    };


                    foreach (var subEntry in xmlSetting.SubEntries)
                    {
                        var xmlSubEntry = new EcEniSlaveXml.SubEntry
                        {
                            BitSize = subEntry.BitSize,
                            Name = subEntry.Name,
                            Value = subEntry.DefaultValue,
                            EcSubEntry = subEntry,
                            EnumValues = EcEniSlaveXml.ReadEnumValue(subEntry.Enum),
                            ReadOnly = subEntry.Access.Equals("ro"),
                            Type = subEntry.Type,
                            Parent = entry,
                            Visible = subEntry.Visible,
                        };

                        var valueAsStr = _slave.GetValueAsString(subEntry);
                        xmlSubEntry.Value = EcEniSlaveXml.ParseValue(subEntry, valueAsStr);
                        xmlSubEntry.ValueAsString = valueAsStr;

                        entry.SubEntries.Add(xmlSubEntry);
                    }

                    // A non-empty Name (position 7) replaces the default filter name;
                    // GenerateAutoSdoForPdo and GenerateCanOpenVarPdos tell the root apart by its
                    // name, so the name set here takes part in those checks.
                    if (moduleEntry != null && moduleEntry.SubEntries[7].Value.ToString() != string.Empty)
                        filter2.Name = moduleEntry.SubEntries[7].Value.ToString();

                    settings.FilterSettings.Add(entry);
                }

                // TxPDO entries 0x2001 to 0x2500; unlike modules, a PDO is kept only when its
                // current entry exists and its Remove value (position 5) is "0".
                if (xmlSetting.Index > 0x2000 && xmlSetting.Index < 0x2501)
                {
                    //0x2001 - 0x2500 - TxPDO
                    var pdoEntry = _slave.Entries.FirstOrDefault(s => s.Index == xmlSetting.Index);

                    if (pdoEntry != null && pdoEntry.SubEntries[5].ValueAsString.Equals("0"))
                    {
                        // Filter Id is the index minus 0x2000 (0x2003 gives 3) and ParentId is the
                        // current Module Id from position 0.
                        var pdo = new EcEniSlaveXml.Filter { Id = xmlSetting.Index - 0x2000, ParentId = (uint)pdoEntry.SubEntries[0].Value };
                        pdo.Name = "TxPDO " + pdo.Id;

                        // PDO children are Settings at position 0 with variables appended after
                        // it, so Count > 1 later means the PDO carries at least one variable.
                        var settings = new EcEniSlaveXml.Filter { Name = "Settings" };
                        pdo.FilterChildrenCollection.Add(settings);

                        //Read entry
                        var entry = new EcEniSlaveXml.Entry
                        {
                            Name = xmlSetting.Name,
                            Index = xmlSetting.Index
                        };

                        foreach (var subEntry in xmlSetting.SubEntries)
                        {
                            var xmlSubEntry = new EcEniSlaveXml.SubEntry
                            {
                                BitSize = subEntry.BitSize,
                                Name = subEntry.Name,
                                Value = subEntry.DefaultValue,
                                EcSubEntry = subEntry,
                                EnumValues = EcEniSlaveXml.ReadEnumValue(subEntry.Enum),
                                ReadOnly = subEntry.Access.Equals("ro"),
                                Type = subEntry.Type,
                                Parent = entry,
                                Visible = subEntry.Visible,
                            };

                            var valueAsStr = _slave.GetValueAsString(subEntry);
                            xmlSubEntry.Value = EcEniSlaveXml.ParseValue(subEntry, valueAsStr);
                            xmlSubEntry.ValueAsString = valueAsStr;
                            entry.SubEntries.Add(xmlSubEntry);
                        }

                        // A non-empty Name (position 6) replaces the default "TxPDO n" name.
                        if (pdoEntry.SubEntries[6].Value.ToString() != string.Empty)
                            pdo.Name = pdoEntry.SubEntries[6].Value.ToString();

                        settings.FilterSettings.Add(entry);

                        // The parent is looked up among top-level filters by id; a module removed
                        // above or a Module Id that matches no filter sends the PDO to the
                        // no-parent list.
                        var addTo = filter1Collection.FirstOrDefault(m => m.Id == pdo.ParentId);
                        if (addTo != null)
                        {
                            // When Use own COB-Id (position 7) is "0", COB Id becomes 0x180 + the
                            // module's Node Id + 0x100 times the number of TxPDOs already attached
                            // to that module. Example: node 3 gives 0x183 (387) for its first
                            // TxPDO and 0x283 (643) for its second.
                            if (pdoEntry.SubEntries[7].ValueAsString.Equals("0"))
                            {
                                //Not manual cobid set, set auto cob-id
                                settings.FilterSettings[0].SubEntries[1].Value = (uint)(0x180 + (ushort) addTo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[0].Value + addTo.FilterChildrenCollection[1].FilterChildrenCollection.Count*0x100);
                                // ValueAsString is rebuilt from the new value so string checks and
                                // display match it.
                                settings.FilterSettings[0].SubEntries[1].ValueAsString = settings.FilterSettings[0].SubEntries[1].Value.ToString();
                            }
                            // Attaching comes after the COB-ID step so the count used above does
                            // not yet include this PDO.
                            addTo.FilterChildrenCollection[1].FilterChildrenCollection.Add(pdo);
                        }
                        else
                        {
                            cscFilterList.Add(pdo);
                        }
                    }
                }
                // RxPDO entries 0x2501 to 0x2FFF follow the TxPDO steps with base 0x200 and the
                // RxPDOs child at position 2.
                if (xmlSetting.Index > 0x2500 && xmlSetting.Index < 0x3000)
                {
                    //0x2501 - 0x2FFF - RxPDO
                    var pdoEntry = _slave.Entries.FirstOrDefault(s => s.Index == xmlSetting.Index);

                    if (pdoEntry != null && pdoEntry.SubEntries[5].ValueAsString.Equals("0"))
                    {
                        // Id keeps the 0x2000 offset, so 0x2501 gets Id 0x501 and the name RxPDO
                        // 1; these ids never overlap TxPDO ids 1 to 0x500, which lets a variable
                        // find its PDO by id alone.
                        var pdo = new EcEniSlaveXml.Filter { Id = xmlSetting.Index - 0x2000, ParentId = (uint)pdoEntry.SubEntries[0].Value };
                        pdo.Name = "RxPDO " + (pdo.Id - 0x500);

                        var settings = new EcEniSlaveXml.Filter { Name = "Settings" };
                        pdo.FilterChildrenCollection.Add(settings);

                        //Read entry
                        var entry = new EcEniSlaveXml.Entry
                        {
                            Name = xmlSetting.Name,
                            Index = xmlSetting.Index
                        };

                        foreach (var subEntry in xmlSetting.SubEntries)
                        {
                            var xmlSubEntry = new EcEniSlaveXml.SubEntry
                            {
                                BitSize = subEntry.BitSize,
                                Name = subEntry.Name,
                                Value = subEntry.DefaultValue,
                                EcSubEntry = subEntry,
                                EnumValues = EcEniSlaveXml.ReadEnumValue(subEntry.Enum),
                                ReadOnly = subEntry.Access.Equals("ro"),
                                Type = subEntry.Type,
                                Parent = entry,
                                Visible = subEntry.Visible,
                            };

                            var valueAsStr = _slave.GetValueAsString(subEntry);
                            xmlSubEntry.Value = EcEniSlaveXml.ParseValue(subEntry, valueAsStr);
                            xmlSubEntry.ValueAsString = valueAsStr;
                            entry.SubEntries.Add(xmlSubEntry);
                        }

                        if (pdoEntry.SubEntries[6].Value.ToString() != string.Empty)
                            pdo.Name = pdoEntry.SubEntries[6].Value.ToString();

                        settings.FilterSettings.Add(entry);

                        var addTo = filter1Collection.FirstOrDefault(m => m.Id == pdo.ParentId);
                        if (addTo != null)
                        {
                            // Example: node 3 gives 0x203 (515) for its first RxPDO and 0x303
                            // (771) for its second.
                            if (pdoEntry.SubEntries[7].ValueAsString.Equals("0"))
                            {
                                //Not manual cobid set, set auto cob-id
                                settings.FilterSettings[0].SubEntries[1].Value = (uint)(0x200 + (ushort)addTo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[0].Value + addTo.FilterChildrenCollection[2].FilterChildrenCollection.Count * 0x100);
                                settings.FilterSettings[0].SubEntries[1].ValueAsString = settings.FilterSettings[0].SubEntries[1].Value.ToString();
                            }
                            addTo.FilterChildrenCollection[2].FilterChildrenCollection.Add(pdo);
                        }
                        else
                        {
                            cscFilterList.Add(pdo);
                        }
                    }
                }
                // Variable entries 0x3001 to 0x3FFF; kept only with a current entry whose Remove
                // value (position 2) is "0".
                if (xmlSetting.Index > 0x3000 && xmlSetting.Index < 0x4000)
                {
                    //0x3000 - 0x3FFF - VARs
                    var varEntry = _slave.Entries.FirstOrDefault(s => s.Index == xmlSetting.Index);

                    if (varEntry != null && varEntry.SubEntries[2].ValueAsString.Equals("0"))
                    {
                        // Variables hold their entry directly in FilterSettings rather than in a
                        // Settings child, which is why the PDO length code reads
                        // pdoVar.FilterSettings[0].SubEntries[1] for the Type.
                        var var = new EcEniSlaveXml.Filter { Id = xmlSetting.Index - 0x3000, ParentId = (uint)varEntry.SubEntries[0].Value };
                        var.Name = "Variable " + var.Id;

                        //Read entry
                        var entry = new EcEniSlaveXml.Entry
                        {
                            Name = xmlSetting.Name,
                            Index = xmlSetting.Index
                        };

                        foreach (var subEntry in xmlSetting.SubEntries)
                        {
                            var xmlSubEntry = new EcEniSlaveXml.SubEntry
                            {
                                BitSize = subEntry.BitSize,
                                Name = subEntry.Name,
                                Value = subEntry.DefaultValue,
                                EcSubEntry = subEntry,
                                EnumValues = EcEniSlaveXml.ReadEnumValue(subEntry.Enum),
                                ReadOnly = subEntry.Access.Equals("ro"),
                                Type = subEntry.Type,
                                Parent = entry,
                                Visible = subEntry.Visible,
                            };

                            var valueAsStr = _slave.GetValueAsString(subEntry);
                            xmlSubEntry.Value = EcEniSlaveXml.ParseValue(subEntry, valueAsStr);
                            xmlSubEntry.ValueAsString = valueAsStr;
                            entry.SubEntries.Add(xmlSubEntry);
                        }

                        // A non-empty Name (position 3) replaces the default "Variable n" name.
                        if (varEntry.SubEntries[3].Value.ToString() != string.Empty)
                            var.Name = varEntry.SubEntries[3].Value.ToString();

                        var.FilterSettings.Add(entry);

                        // Searches each module's TxPDOs and then its RxPDOs for a filter whose Id
                        // equals the variable's PDO Id; because the two id ranges do not overlap,
                        // only one list can match, and the outer loop stops at the first module
                        // with a match.
                        var added = false;
                        foreach (var filter in filter1Collection)
                        {
                            // Filters with fewer than four children are passed over, which is how
                            // the root, with one or two children, is left out of the search.
                            if (filter.FilterChildrenCollection.Count < 4) continue;
                            if (filter.FilterChildrenCollection[1].FilterChildrenCollection == null) continue;

                            foreach (var filter2 in filter.FilterChildrenCollection[1].FilterChildrenCollection)
                            {
                                if (filter2.Id != var.ParentId) continue;
                                filter2.FilterChildrenCollection.Add(var);
                                added = true;
                                break;
                            }

                            foreach (var filter2 in filter.FilterChildrenCollection[2].FilterChildrenCollection)
                            {
                                if (filter2.Id != var.ParentId) continue;
                                filter2.FilterChildrenCollection.Add(var);
                                added = true;
                                break;
                            }

                            if (added) break;
                        }

                        // A variable whose PDO was removed, has no module, or comes later in the
                        // dictionary ends up in the no-parent list.
                        if (!added)
                        {
                            cscFilterList.Add(var);
                        }
                    }
                }
            }

            // Runs after the first pass so every kept PDO is attached and carries its final COB
            // Id, and before the SDO pass so generated SDOs come first in each module's SDO list.
            GenerateAutoSdoForPdo(filter1Collection);

            foreach (var xmlSetting in _slave.XmlDataItem.Dictionary)
            {
                // SDO entries 0x4001 to 0x5FFF; kept only with a current entry whose Remove value
                // (position 5) is "0", then attached to the SDOs child at position 3 of the module
                // whose Id equals Module Id.
                if (xmlSetting.Index > 0x4000 && xmlSetting.Index < 0x6000)
                {
                    //0x4001 - 0x5FFF - SDOs
                    var sdoEntry = _slave.Entries.FirstOrDefault(s => s.Index == xmlSetting.Index);

                    if (sdoEntry != null && sdoEntry.SubEntries[5].ValueAsString.Equals("0"))
                    {
                        // Ids are the index minus 0x4000, so SDO entry 0x4002 gets Id 2.
                        var sdo = new EcEniSlaveXml.Filter { Id = xmlSetting.Index - 0x4000, ParentId = (uint)sdoEntry.SubEntries[0].Value };
                        sdo.Name = "SDO " + sdo.Id;

                        var settings = new EcEniSlaveXml.Filter { Name = "Settings" };
                        sdo.FilterChildrenCollection.Add(settings);

                        //Read entry
                        var entry = new EcEniSlaveXml.Entry
                        {
                            Name = xmlSetting.Name,
                            Index = xmlSetting.Index
                        };

                        foreach (var subEntry in xmlSetting.SubEntries)
                        {
                            var xmlSubEntry = new EcEniSlaveXml.SubEntry
                            {
                                BitSize = subEntry.BitSize,
                                Name = subEntry.Name,
                                Value = subEntry.DefaultValue,
                                EcSubEntry = subEntry,
                                EnumValues = EcEniSlaveXml.ReadEnumValue(subEntry.Enum),
                                ReadOnly = subEntry.Access.Equals("ro"),
                                Type = subEntry.Type,
                                Parent = entry,
                                Visible = subEntry.Visible,
                            };

                            var valueAsStr = _slave.GetValueAsString(subEntry);
                            xmlSubEntry.Value = EcEniSlaveXml.ParseValue(subEntry, valueAsStr);
                            xmlSubEntry.ValueAsString = valueAsStr;
                            entry.SubEntries.Add(xmlSubEntry);
                        }

                        // A non-empty Name (position 6) replaces the default "SDO n" name.
                        if (sdoEntry.SubEntries[6].Value.ToString() != string.Empty)
                            sdo.Name = sdoEntry.SubEntries[6].Value.ToString();

                        settings.FilterSettings.Add(entry);

                        var addTo = filter1Collection.FirstOrDefault(m => m.Id == sdo.ParentId);
                        if (addTo != null)
                        {
                            addTo.FilterChildrenCollection[3].FilterChildrenCollection.Add(sdo);
                        }
                        else
                        {
                            cscFilterList.Add(sdo);
                        }
                    }
                }
            }

            foreach (var xmlSetting in _slave.XmlDataItem.Dictionary)
            {
                // Filter entries 0x6001 to 0x6FFF become CAN filters under the root's Filter
                // child.
                if (xmlSetting.Index > 0x6000 && xmlSetting.Index < 0x7000)
                {
                    //0x6001 - 0x6FFF - Filtersettings
                    var moduleSpecEntry = _slave.Entries.FirstOrDefault(m => m.Index == 0x1000);
                    // The condition does not depend on the current entry, so when it fails the
                    // break ends the whole pass and no filter is created; when it holds, the
                    // Filter child added in the first pass exists at root position 1.
                    if (moduleSpecEntry == null || 
                        !moduleSpecEntry.SubEntries[16].ValueAsString.Equals("1") || 
                        !moduleSpecEntry.SubEntries[19].ValueAsString.Equals("0")) break;

                    var filterEntry = _slave.Entries.FirstOrDefault(s => s.Index == xmlSetting.Index);

                    // Kept only with a current entry whose Remove value (position 3) is "0";
                    // ParentId is recorded, but placement always goes to the root's Filter child.
                    if (filterEntry != null && filterEntry.SubEntries[3].ValueAsString.Equals("0"))
                    {
                        var filter = new EcEniSlaveXml.Filter { Id = xmlSetting.Index - 0x6000, ParentId = (uint)filterEntry.SubEntries[0].Value };
                        filter.Name = "Filter " + filter.Id;

                        var settings = new EcEniSlaveXml.Filter { Name = "Settings" };
                        filter.FilterChildrenCollection.Add(settings);

                        //Read entry
                        var entry = new EcEniSlaveXml.Entry
                        {
                            Name = xmlSetting.Name,
                            Index = xmlSetting.Index
                        };

                        foreach (var subEntry in xmlSetting.SubEntries)
                        {
                            var xmlSubEntry = new EcEniSlaveXml.SubEntry
                            {
                                BitSize = subEntry.BitSize,
                                Name = subEntry.Name,
                                Value = subEntry.DefaultValue,
                                EcSubEntry = subEntry,
                                EnumValues = EcEniSlaveXml.ReadEnumValue(subEntry.Enum),
                                ReadOnly = subEntry.Access.Equals("ro"),
                                Type = subEntry.Type,
                                Parent = entry,
                                Visible = subEntry.Visible,
                            };

                            var valueAsStr = _slave.GetValueAsString(subEntry);
                            xmlSubEntry.Value = EcEniSlaveXml.ParseValue(subEntry, valueAsStr);
                            xmlSubEntry.ValueAsString = valueAsStr;
                            entry.SubEntries.Add(xmlSubEntry);
                        }

                        settings.FilterSettings.Add(entry);

                        // filter1Collection[0] is the root, given that dictionary entry 0x1 came
                        // before any module.
                        var filter0 = filter1Collection[0];

                        filter0.FilterChildrenCollection[1].FilterChildrenCollection.Add(filter);                   
                    }
                }
            }

            //Add filters
            _slave.FilterData.FilterCollection = filter1Collection;
            // Together with the assignment above, this replaces what FilterData held before; the
            // builders in this class read only FilterCollection.
            _slave.FilterData.NoParentCollection = cscFilterList;
        }

        /// <summary>
        /// Rebuilds process data and CoE init commands from the filter tree and returns true. The
        /// PDO lists are cleared first so the Generate methods can find-or-create PDOs by index
        /// without meeting stale ones; the CAN data PDOs are made before GenerateCanOpenPdos looks
        /// up 0x1A02 and 0x1A03, so it reuses any PDO already at those indices; init commands are
        /// cleared and regenerated before the CAN-specific ones are appended.
        /// </summary>
        public override bool ReadAndActivated()
        {
            //Clear old data
            _slave.Slave.SlaveConfig.Information.InputPdos.Clear();
            // Both PDO lists must be empty here because the interface builder appends entries to
            // PDOs it finds, and would otherwise add them again on every call.
            _slave.Slave.SlaveConfig.Information.OutputPdos.Clear();

            //Create CAN-pdos
            GenerateCanOpenVarPdos();
            // Status PDOs come after the data PDOs, and the slave's own PDOs from GeneratePdos
            // follow both.
            GenerateCanOpenPdos();

            //Create Normal Pdos
            _slave.GeneratePdos(_slave.XmlDataItem);

            //Init commands
            _slave.RemoveAllInitCommands();
            // The regular init commands come first; the CAN-specific commands are appended after
            // them in the order 0x80n0 and 0x8001, PDO tables, then SDO lists.
            _slave.GenerateInitCommands(_slave.XmlDataItem);
            GenerateCanOpen80X0InitCmds();

            //Generate PDO Configuration commands
            GenerateCanOpenPdoInitCmds();

            //SDO Init cmds
            GenerateSdoInitCmds();

            // Runs after every command exists, so its removals also reach commands produced by
            // GenerateInitCommands.
            RemoveCanInterfaceInitCmds();

            return true;
        }

        /// <summary>
        /// Acts only when the tree holds nothing but the root, meaning no module was kept, and the
        /// interface flag is "1"; it then drops the commands RemoveInitCommandsForInterface matches
        /// for 0x1C32 with 2 and 0x1C33 with 3.
        /// </summary>
        private void RemoveCanInterfaceInitCmds()
        {
            // FilterSettings[1] of the root's Settings child holds the entry 0x1000 values;
            // position 16 is the flag that switches the interface PDOs and commands on elsewhere
            // in this class.
            if (_slave.FilterData.FilterCollection.Count == 1 &&
                _slave.FilterData.FilterCollection[0].FilterChildrenCollection[0].FilterSettings[1].SubEntries[16].ValueAsString.Equals("1"))
            {
                _slave.RemoveInitCommandsForInterface(0x1C32, 2);
                _slave.RemoveInitCommandsForInterface(0x1C33, 3);
            }
        }

        /// <summary>
        /// For each TxPDO and RxPDO attached to each module, adds two read-only SDO filters to the
        /// module's SDOs child: one writes the PDO's COB Id to subindex 1 with Length 4, the other
        /// its Trans. Type to subindex 2 with Length 1. TxPDOs use 0x1800 plus their position in
        /// the module, RxPDOs 0x1400 plus theirs. Example: a first module with two TxPDOs and one
        /// RxPDO gets ids 0 to 5 for 0x1800:1, 0x1800:2, 0x1801:1, 0x1801:2, 0x1400:1 and 0x1400:2.
        /// </summary>
        private void GenerateAutoSdoForPdo(IEnumerable<EcEniSlaveXml.Filter> filter1Collection)
        {
            // sdoId runs across all modules and gives both the filter Id and the entry index
            // 0x5000 + sdoId, so the second module continues where the first stopped.
            uint sdoId = 0;
            foreach (var module in filter1Collection)
            {
                // offset and offset2 restart at 0 for each module, so every module's first TxPDO
                // maps to 0x1800 and its first RxPDO to 0x1400.
                uint offset = 0;
                uint offset2 = 0;

                // Skips the root by name; it has no PDO children at positions 1 and 2.
                if (module.Name == "EL6751") continue;

                //TX-Pdo config
                foreach (var setting in module.FilterChildrenCollection[1].FilterChildrenCollection)
                {
                    var filter = new EcEniSlaveXml.Filter
                    {
                        Id = sdoId, 
                        ParentId = module.Id,
                        Name = "Generated SDO", 
                        ReadOnly = true
                    };

                    var settingsFilter = new EcEniSlaveXml.Filter { Name = "Settings" };
                    filter.FilterChildrenCollection.Add(settingsFilter);

                    var entry = new EcEniSlaveXml.Entry
                    {
                        Name = "Generated SDO Setting",
                        Index = 0x5000 + sdoId
                    };

                    // Sub-entries follow the dictionary SDO layout, 0 Module Id, 1 Index, 2
                    // SubIndex, 3 Length, 4 Value, 5 Remove, so GetSdoData80X3 reads generated and
                    // configured SDOs alike.
                    var subEntry1 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Module Id",
                        Value = module.Id,
                        ReadOnly = true,
                        Type = "UINT32",
                        Parent = entry
                    };

                    var subEntry2 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Index",
                        Value = (ushort) (0x1800 + offset),
                        ReadOnly = true,
                        Type = "UINT16",
                        Parent = entry
                    };
                    subEntry2.ValueAsString = subEntry2.Value.ToString();

                    var subEntry3 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "SubIndex",
                        Value = (ushort) 1,
                        ReadOnly = true,
                        Type = "UINT16",
                        Parent = entry
                    };
                    subEntry3.ValueAsString = subEntry3.Value.ToString();

                    var subEntry4 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Length",
                        Value = (ushort) 4,
                        ReadOnly = true,
                        Type = "UINT16",
                        Parent = entry
                    };
                    subEntry4.ValueAsString = subEntry4.Value.ToString();

                    // Value is the PDO's COB Id from position 1 of its settings entry, read after
                    // ReadFilterData may have replaced it with the automatic value.
                    var subEntry5 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Value",
                        Value = setting.FilterChildrenCollection[0].FilterSettings[0].SubEntries[1].Value,
                        ReadOnly = true,
                        Type = "UINT32",
                        Parent = entry
                    };
                    subEntry5.ValueAsString = subEntry5.Value.ToString();

                    var subEntry6 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Remove",
                        Value = 0,
                        ReadOnly = true,
                        Type = "BOOL",
                        Parent = entry
                    };
                    subEntry6.ValueAsString = subEntry6.Value.ToString();

                    entry.SubEntries.Add(subEntry1);
                    entry.SubEntries.Add(subEntry2);
                    entry.SubEntries.Add(subEntry3);
                    entry.SubEntries.Add(subEntry4);
                    entry.SubEntries.Add(subEntry5);
                    entry.SubEntries.Add(subEntry6);

                    settingsFilter.FilterSettings.Add(entry);

                    module.FilterChildrenCollection[3].FilterChildrenCollection.Add(filter);
                    // The counter advances between the two SDOs of one PDO, so each SDO gets its
                    // own id and 0x5000-based index.
                    sdoId++;

                    var filter2 = new EcEniSlaveXml.Filter
                    {
                        Id = sdoId, 
                        ParentId = module.Id, 
                        Name = "Generated SDO", 
                        ReadOnly = true
                    };

                    var settingsFilter2 = new EcEniSlaveXml.Filter { Name = "Settings" };
                    filter2.FilterChildrenCollection.Add(settingsFilter2);

                    var entry2 = new EcEniSlaveXml.Entry
                    {
                        Name = "Generated SDO Setting",
                        Index = 0x5000 + sdoId
                    };

                    var categorySubEntry1 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Module Id",
                        Value = module.Id,
                        ReadOnly = true,
                        Type = "UINT32",
                        Parent = entry
                    };

                    var categorySubEntry2 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Index",
                        Value = (ushort) (0x1800 + offset),
                        ReadOnly = true,
                        Type = "UINT16",
                        Parent = entry
                    };
                    categorySubEntry2.ValueAsString = categorySubEntry2.Value.ToString();

                    var categorySubEntry3 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "SubIndex",
                        Value = (ushort) 2,
                        ReadOnly = true,
                        Type = "UINT16",
                        Parent = entry
                    };
                    categorySubEntry3.ValueAsString = categorySubEntry3.Value.ToString();

                    var categorySubEntry4 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Length",
                        Value = (ushort) 1,
                        ReadOnly = true,
                        Type = "UINT16",
                        Parent = entry
                    };
                    categorySubEntry4.ValueAsString = categorySubEntry4.Value.ToString();

                    // Trans. Type from position 2 of the PDO's settings; Length 1 makes
                    // GetSdoData80X3 write it as one byte.
                    var categorySubEntry5 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Value",
                        Value = setting.FilterChildrenCollection[0].FilterSettings[0].SubEntries[2].Value,
                        ReadOnly = true,
                        Type = "UINT32",
                        Parent = entry
                    };
                    categorySubEntry5.ValueAsString = categorySubEntry5.Value.ToString();

                    var categorySubEntry6 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Remove",
                        Value = 0,
                        ReadOnly = true,
                        Type = "BOOL",
                        Parent = entry2
                    };
                    categorySubEntry6.ValueAsString = categorySubEntry6.Value.ToString();

                    entry2.SubEntries.Add(categorySubEntry1);
                    entry2.SubEntries.Add(categorySubEntry2);
                    entry2.SubEntries.Add(categorySubEntry3);
                    entry2.SubEntries.Add(categorySubEntry4);
                    entry2.SubEntries.Add(categorySubEntry5);
                    entry2.SubEntries.Add(categorySubEntry6);

                    settingsFilter2.FilterSettings.Add(entry2);

                    module.FilterChildrenCollection[3].FilterChildrenCollection.Add(filter2);
                    sdoId++;
                    // Advanced once per PDO, after both of its SDOs, so the pair addresses the
                    // same communication object.
                    offset++;
                }

                //Rx-Pdo config
                foreach (var setting in module.FilterChildrenCollection[2].FilterChildrenCollection)
                {
                    var filter = new EcEniSlaveXml.Filter
                    {
                        Id = sdoId, 
                        ParentId = module.Id, 
                        Name = "Generated SDO", 
                        ReadOnly = true
                    };

                    var settingsFilter = new EcEniSlaveXml.Filter { Name = "Settings" };
                    filter.FilterChildrenCollection.Add(settingsFilter);

                    var entry = new EcEniSlaveXml.Entry
                    {
                        Name = "Generated SDO Setting",
                        Index = 0x5000 + sdoId
                    };

                    var subEntry1 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Module Id",
                        Value = module.Id,
                        ReadOnly = true,
                        Type = "UINT32",
                        Parent = entry
                    };

                    // RxPDOs use 0x1400 + offset2; a module's third RxPDO gets 0x1402.
                    var subEntry2 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Index",
                        Value = (ushort) (0x1400 + offset2),
                        ReadOnly = true,
                        Type = "UINT16",
                        Parent = entry
                    };
                    subEntry2.ValueAsString = subEntry2.Value.ToString();

                    var subEntry3 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "SubIndex",
                        Value = (ushort) 1,
                        ReadOnly = true,
                        Type = "UINT16",
                        Parent = entry
                    };
                    subEntry3.ValueAsString = subEntry3.Value.ToString();

                    var subEntry4 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Length",
                        Value = (ushort) 4,
                        ReadOnly = true,
                        Type = "UINT16",
                        Parent = entry
                    };
                    subEntry4.ValueAsString = subEntry4.Value.ToString();

                    var subEntry5 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Value",
                        Value = setting.FilterChildrenCollection[0].FilterSettings[0].SubEntries[1].Value,
                        ReadOnly = true,
                        Type = "UINT32",
                        Parent = entry
                    };
                    subEntry5.ValueAsString = subEntry5.Value.ToString();

                    var subEntry6 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Remove",
                        Value = 0,
                        ReadOnly = true,
                        Type = "BOOL",
                        Parent = entry
                    };
                    subEntry6.ValueAsString = subEntry6.Value.ToString();

                    entry.SubEntries.Add(subEntry1);
                    entry.SubEntries.Add(subEntry2);
                    entry.SubEntries.Add(subEntry3);
                    entry.SubEntries.Add(subEntry4);
                    entry.SubEntries.Add(subEntry5);
                    entry.SubEntries.Add(subEntry6);

                    settingsFilter.FilterSettings.Add(entry);

                    module.FilterChildrenCollection[3].FilterChildrenCollection.Add(filter);
                    sdoId++;

                    var filter2 = new EcEniSlaveXml.Filter
                    {
                        Id = sdoId, 
                        ParentId = module.Id, 
                        Name = "Generated SDO", 
                        ReadOnly = true
                    };

                    var settingsFilter2 = new EcEniSlaveXml.Filter { Name = "Settings" };
                    filter2.FilterChildrenCollection.Add(settingsFilter2);

                    var entry2 = new EcEniSlaveXml.Entry
                    {
                        Name = "Generated SDO Setting",
                        Index = 0x5000 + sdoId
                    };

                    var categorySubEntry1 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Module Id",
                        Value = module.Id,
                        ReadOnly = true,
                        Type = "UINT32",
                        Parent = entry
                    };

                    var categorySubEntry2 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Index",
                        Value = (ushort) (0x1400 + offset2),
                        ReadOnly = true,
                        Type = "UINT16",
                        Parent = entry
                    };
                    categorySubEntry2.ValueAsString = categorySubEntry2.Value.ToString();

                    var categorySubEntry3 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "SubIndex",
                        Value = (ushort) 2,
                        ReadOnly = true,
                        Type = "UINT16",
                        Parent = entry
                    };
                    categorySubEntry3.ValueAsString = categorySubEntry3.Value.ToString();

                    var categorySubEntry4 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Length",
                        Value = (ushort) 1,
                        ReadOnly = true,
                        Type = "UINT16",
                        Parent = entry
                    };
                    categorySubEntry4.ValueAsString = categorySubEntry4.Value.ToString();

                    var categorySubEntry5 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Value",
                        Value = setting.FilterChildrenCollection[0].FilterSettings[0].SubEntries[2].Value,
                        ReadOnly = true,
                        Type = "UINT32",
                        Parent = entry
                    };
                    categorySubEntry5.ValueAsString = categorySubEntry5.Value.ToString();

                    var categorySubEntry6 = new EcEniSlaveXml.SubEntry
                    {
                        Name = "Remove",
                        Value = 0,
                        ReadOnly = true,
                        Type = "BOOL",
                        Parent = entry2
                    };
                    categorySubEntry6.ValueAsString = categorySubEntry6.Value.ToString();

                    entry2.SubEntries.Add(categorySubEntry1);
                    entry2.SubEntries.Add(categorySubEntry2);
                    entry2.SubEntries.Add(categorySubEntry3);
                    entry2.SubEntries.Add(categorySubEntry4);
                    entry2.SubEntries.Add(categorySubEntry5);
                    entry2.SubEntries.Add(categorySubEntry6);

                    settingsFilter2.FilterSettings.Add(entry2);

                    module.FilterChildrenCollection[3].FilterChildrenCollection.Add(filter2);
                    sdoId++;
                    // Counted per module like offset, so a module's RxPDO numbering does not
                    // depend on how many TxPDOs it has.
                    offset2++;
                }
            }
        }

        /// <summary>
        /// Adds one status bit and one status byte per kept CANopen module to two input PDOs,
        /// 0x1A02 and 0x1A03, creating each on first use. The entries go to 0xF103 and 0xF102 with
        /// subindex equal to the module's running number from 1. Afterwards both PDOs are padded to
        /// a byte or 16-bit boundary depending on position 6 of the interface entry.
        /// </summary>
        private void GenerateCanOpenPdos()
        {
            uint index = 0;
            foreach (var module in _slave.FilterData.FilterCollection)
            {
                // The root is the read-only top-level filter and gets no status entries.
                if (module.ReadOnly)
                {
                    //CanInterfaceSettings
                    continue;
                }

                // A module whose Remove value is "1" gets no status entries and does not advance
                // the running number.
                if (module.FilterChildrenCollection[0].FilterSettings[0].SubEntries[6].ValueAsString.Equals("1"))
                {
                    //Module removed
                    continue;
                }

                //Generate Diag-flags-pdo-entry
                var pdoInputList = _slave.Slave.SlaveConfig.Information.InputPdos;
                // Looked up on every pass, so each PDO is created once and then shared by all
                // modules.
                var diagFlagPdo = pdoInputList.FirstOrDefault(p => p.Index == 0x1A02);
                var nodeStatePdo = pdoInputList.FirstOrDefault(p => p.Index == 0x1A03);

                if (diagFlagPdo == null)
                {
                    var syncInfo = _slave.Slave.SlaveConfig.Information.SyncManagers;
                    // Picks the first input sync manager; only a result above 0 is assigned, so 0
                    // or below leaves Sm and Su unset.
                    var smIdx = EcInfoSyncManager.LookupFirstOf(syncInfo, EcSyncManagerType.EInputs);

                    diagFlagPdo = new EcInfoPdo(EcPdoType.EInput)
                    {
                        Index = 0x1A02,
                        Name = "Diag Flag CANopen Slaves",
                        Mandatory = true,
                        Fixed = true
                    };

                    if (smIdx > 0)
                    {
                        diagFlagPdo.Sm = (uint)smIdx;
                        var su = _slave.Slave.SlaveConfig.Information.GetSyncUnitForSm(diagFlagPdo.Sm.Value);
                        if (su != null) diagFlagPdo.Su = su;
                    }
                    

                    pdoInputList.Add(diagFlagPdo);
                }

                if (nodeStatePdo == null)
                {
                    var syncInfo = _slave.Slave.SlaveConfig.Information.SyncManagers;
                    var smIdx = EcInfoSyncManager.LookupFirstOf(syncInfo, EcSyncManagerType.EInputs);

                    nodeStatePdo = new EcInfoPdo(EcPdoType.EInput)
                    {
                        Index = 0x1A03,
                        Name = "Node State CANopen Slaves",
                        Mandatory = true,
                        Fixed = true
                    };

                    if (smIdx > 0)
                    {
                        nodeStatePdo.Sm = (uint)smIdx;
                        var su = _slave.Slave.SlaveConfig.Information.GetSyncUnitForSm(nodeStatePdo.Sm.Value);
                        if (su != null) nodeStatePdo.Su = su;
                    }


                    pdoInputList.Add(nodeStatePdo);
                }

                // index counts only modules reaching this line, so removed modules leave no gaps:
                // the third kept module gets subindex 3.
                index++;

                // One BOOL bit per module; with three modules the PDO holds 3 bits before padding.
                var diagFlagPdoEntry = new EcInfoPdoEntry
                {
                    BitLen = 1,
                    Name = "CANopen Slave " + index,
                    Datatype = "BOOL",
                    Index = 0xF103,
                    Subindex = index
                };

                diagFlagPdo.PdoEntries.Add(diagFlagPdoEntry);

                // One 8-bit USINT per module at the same subindex as its status bit.
                var nodeStartPdoEntry = new EcInfoPdoEntry
                {
                    BitLen = 8,
                    Name = "CANopen Slave " + index,
                    Datatype = "USINT",
                    Index = 0xF102,
                    Subindex = index,
                };

                nodeStatePdo.PdoEntries.Add(nodeStartPdoEntry);
            }

            // Looked up again after the loop; when no module was kept neither PDO exists and no
            // padding is added.
            var pdoInputList2 = _slave.Slave.SlaveConfig.Information.InputPdos;
            var diagFlagPdo2 = pdoInputList2.FirstOrDefault(p => p.Index == 0x1A02);

            //Add entries for alignment, only if CAN-Module is available! (word align)
            if (diagFlagPdo2 != null)
            {
                // The choice between byte and word padding reads position 6 of the entry 0x1000
                // values. Example: with a BitLen of 3, byte padding adds 8 - 3 = 5 bits and word
                // padding adds 16 - 3 = 13 bits.
                if (!_slave.FilterData.FilterCollection[0].FilterChildrenCollection[0].FilterSettings[1].SubEntries[6].ValueAsString.Equals("1"))
                {
                    //Byte align
                    if (diagFlagPdo2.BitLen%8 != 0)
                    {
                        AddAlignmentPdoEntry(diagFlagPdo2, 8 - (diagFlagPdo2.BitLen % 8));
                    }
                }
                else
                {
                    //Word align
                    if (diagFlagPdo2.BitLen%16 != 0)
                    {
                        AddAlignmentPdoEntry(diagFlagPdo2, 16 - (diagFlagPdo2.BitLen%16));
                    }
                }
            }

            var pdoInputList3 = _slave.Slave.SlaveConfig.Information.InputPdos;
            var nodeStatePdo2 = pdoInputList3.FirstOrDefault(p => p.Index == 0x1A03);

            // Entries here are 8 bits each, so only word alignment can need padding; with a BitLen
            // of 24, 24 % 16 = 8 and 16 - 8 = 8 bits are added.
            if (nodeStatePdo2 != null)
            {
                if (_slave.FilterData.FilterCollection[0].FilterChildrenCollection[0].FilterSettings[1].SubEntries[6].ValueAsString.Equals("1"))
                {
                    //Word align
                    if (nodeStatePdo2.BitLen%16 != 0)
                    {
                        AddAlignmentPdoEntry(nodeStatePdo2, 16 - (nodeStatePdo2.BitLen%16));
                    }
                }
            }
        }

        /// <summary>
        /// Creates the cyclic data PDOs: the interface's own PDOs at 0x1A00 and 0x1600 when the
        /// interface is active, then one input PDO per module for its TxPDOs and one output PDO for
        /// its RxPDOs. Each CAN PDO with variables becomes one array entry sized by the sum of its
        /// variable widths. moduleCountTx and moduleCountRx are separate slot counters that advance
        /// only when a module produced a PDO in that direction, so one module's input and output
        /// slots can differ.
        /// </summary>
        private void GenerateCanOpenVarPdos()
        {
            //Generate based upon filters
            //Calc module-id's here...
            uint moduleCountTx = 0;
            uint moduleCountRx = 0;

            // The root is recognised by name and bypasses the module removal check; a module whose
            // Remove value is "1" is skipped and takes no slot.
            foreach (var module in _slave.FilterData.FilterCollection)
            {
                //Filter away ecat interface and removed slaves
                if (module.Name != "EL6751")
                {
                    //This is a canopen module
                    if (module.FilterChildrenCollection[0].FilterSettings[0].SubEntries[6].ValueAsString.Equals("1"))
                    {
                        //Module removed
                        continue;
                    }
                }

                var pdoAdded = false;

                // The root is created read-only and goes through the interface branch, never
                // reaching the module PDO code below.
                if (module.ReadOnly)
                {
                    //Generate feature for ecat communication
                    if (!module.FilterChildrenCollection[0].FilterSettings[1].SubEntries[16].ValueAsString.Equals("1"))
                    {
                        // With sub-entry 16 not "1" no interface PDOs are made and both counters
                        // stay 0, so the first module takes slot 0 (0x1A00 and 0x6000).
                        continue; //Removed
                    }

                    // The interface takes slot 0 on both sides, so the first module's inputs
                    // start at 0x1A01/0x6010 and its outputs at 0x1601/0x7010.
                    GenerateCanInterfacePdos(module);
                    moduleCountTx++;
                    moduleCountRx++;
                    continue;//Filter away ecat interface from here...
                }

                //module.Id
                if (module.FilterChildrenCollection[1].FilterChildrenCollection != null)
                {
                    //Generate TxPdo
                    uint index = 1;
                    // index is the 1-based position in the TxPDOs list and advances for PDOs
                    // without variables too, so the subindex reflects the CAN PDO's position; if
                    // only the second TxPDO has variables, its entry gets subindex 2.
                    foreach (var txPdo in module.FilterChildrenCollection[1].FilterChildrenCollection)
                    {
                        // Count > 1 means the PDO has at least one variable besides its Settings
                        // child.
                        if (txPdo.FilterChildrenCollection.Count > 1)
                        {
                            pdoAdded = true;
                            var pdoInputList = _slave.Slave.SlaveConfig.Information.InputPdos;
                            // All TxPDOs of one module share the input PDO at 0x1A00 +
                            // moduleCountTx; it is created the first time and found again
                            // afterwards.
                            var pdo = pdoInputList.FirstOrDefault(p => p.Index == (0x1A00 + moduleCountTx));

                            if (pdo == null)
                            {
                                var syncInfo = _slave.Slave.SlaveConfig.Information.SyncManagers;
                                var smIdx = EcInfoSyncManager.LookupFirstOf(syncInfo, EcSyncManagerType.EInputs);

                                pdo = new EcInfoPdo(EcPdoType.EInput)
                                {
                                    Index = 0x1A00 + moduleCountTx,
                                    Name = module.Name + "_IN",
                                    Mandatory = true,
                                    Fixed = true
                                };

                                if (smIdx > 0)
                                {
                                    pdo.Sm = (uint)smIdx;
                                    var su = _slave.Slave.SlaveConfig.Information.GetSyncUnitForSm(pdo.Sm.Value);
                                    if (su != null) pdo.Su = su;
                                }
                                
                                pdoInputList.Add(pdo);
                            }

                            uint bitLen = 0;
                            foreach (var pdoVar in txPdo.FilterChildrenCollection)
                            {
                                // Children other than Settings are variables, and position 1 of a
                                // variable's entry is its Type. Example: a UINT16 and a BYTE
                                // variable give 16 + 8 = 24 bits.
                                if (pdoVar.Name.Equals("Settings")) continue;//Not a var...
                                switch (Convert.ToUInt32(pdoVar.FilterSettings[0].SubEntries[1].Value))
                                {
                                    case 0:
                                        bitLen += 8;
                                        break;
                                    case 1:
                                        bitLen += 16;
                                        break;
                                    case 2:
                                        bitLen += 32;
                                        break;
                                    case 3:
                                        bitLen += 64;
                                        break;
                                }
                            }

                            // For 24 bits the type is ARRAY [0..2] OF USINT; all entries of one
                            // module share the object 0x6000 + 0x10 * slot, e.g. slot 1 gives
                            // 0x6010.
                            var variable = new EcInfoPdoEntry
                            {
                                BitLen = bitLen,
                                Name = "CAN TxPDO " + index,
                                Datatype = "ARRAY [0.." + (((bitLen/8) - 1)) + "] OF USINT",
                                Index = (uint) (0x6000 + (moduleCountTx*0x10)),
                                Subindex = index
                            };


                            // When position 6 of the interface entry is "1", every entry is
                            // widened to a fixed 64 bits (8 bytes) regardless of its variables, so
                            // 24 bits becomes 64.
                            if (_slave.FilterData.FilterCollection[0].FilterChildrenCollection[0].FilterSettings[1].SubEntries[6].ValueAsString.Equals("1"))
                            {
                                //WordAlign - set data type to 64 bit
                                variable.BitLen = 64;
                                variable.Datatype = "ARRAY [0..7] OF USINT";
                            }


                            pdo.PdoEntries.Add(variable);
                        }

                        index++;
                    }
                }

                // Only a module that produced at least one input entry advances the input slot, so
                // a module without Tx variables does not use up an 0x1A0n index.
                if (pdoAdded)
                {
                    //PDO added
                    moduleCountTx++;
                }

                pdoAdded = false;

                // RxPDOs map the same way to output PDOs 0x1600 + moduleCountRx and objects 0x7000
                // + 0x10 * slot.
                if (module.FilterChildrenCollection[2].FilterChildrenCollection != null)
                {
                    //Generate RxPdo
                    uint index = 1;
                    foreach (var rxPdo in module.FilterChildrenCollection[2].FilterChildrenCollection)
                    {
                        if (rxPdo.FilterChildrenCollection.Count > 1)
                        {
                            pdoAdded = true;
                            var pdoInputList = _slave.Slave.SlaveConfig.Information.OutputPdos;
                            var pdo = pdoInputList.FirstOrDefault(p => p.Index == (0x1600 + moduleCountRx));

                            if (pdo == null)
                            {
                                var syncInfo = _slave.Slave.SlaveConfig.Information.SyncManagers;
                                var smIdx = EcInfoSyncManager.LookupFirstOf(syncInfo, EcSyncManagerType.EOutputs);

                                pdo = new EcInfoPdo(EcPdoType.EOutput)
                                {
                                    Index = 0x1600 + moduleCountRx,
                                    Name = module.Name + "_OUT",
                                    Mandatory = true,
                                    Fixed = true
                                };

                                if (smIdx > 0)
                                {
                                    pdo.Sm = (uint)smIdx;
                                    var su = _slave.Slave.SlaveConfig.Information.GetSyncUnitForSm(pdo.Sm.Value);
                                    if (su != null) pdo.Su = su;
                                }
                                
                                pdoInputList.Add(pdo);
                            }

                            uint bitLen = 0;
                            foreach (var pdoVar in rxPdo.FilterChildrenCollection)
                            {
                                if (pdoVar.Name.Equals("Settings")) continue;//Not a var...
                                switch (Convert.ToUInt32(pdoVar.FilterSettings[0].SubEntries[1].Value))
                                {
                                    case 0:
                                        bitLen += 8;
                                        break;
                                    case 1:
                                        bitLen += 16;
                                        break;
                                    case 2:
                                        bitLen += 32;
                                        break;
                                    case 3:
                                        bitLen += 64;
                                        break;
                                }
                            }

                            var variable = new EcInfoPdoEntry
                            {
                                BitLen = bitLen,
                                Name = "CAN RxPDO " + index,
                                Datatype = "ARRAY [0.." + (((bitLen / 8) - 1)) + "] OF USINT",
                                Index = (uint)(0x7000 + (moduleCountRx * 0x10)),
                                Subindex = index
                            };

                            if (_slave.FilterData.FilterCollection[0].FilterChildrenCollection[0].FilterSettings[1].SubEntries[6].ValueAsString.Equals("1"))
                            {
                                //WordAlign - set data type to 64 bit
                                variable.BitLen = 64;
                                variable.Datatype = "ARRAY [0..7] OF USINT";
                            }

                            pdo.PdoEntries.Add(variable);
                        }
                        index++;
                    }
                }

                // Advanced independently of moduleCountTx, so a module with only Rx variables
                // takes the next output slot while leaving the input slot for the next module.
                if (pdoAdded)
                {
                    //PDO added
                    moduleCountRx++;
                }
            }
        }

        /// <summary>
        /// Creates the interface's input PDO 0x1A00 and output PDO 0x1600 and fills them with three
        /// 16-bit counters each plus one 80-bit entry per configured message, reading positions 17,
        /// 18 and 19 of the interface entry and making them visible. The PDOs are created only when
        /// missing, but entries are appended on every call, which is why ReadAndActivated clears
        /// the PDO lists first.
        /// </summary>
        private void GenerateCanInterfacePdos(EcEniSlaveXml.Filter module)
        {
            module.FilterChildrenCollection[0].FilterSettings[1].SubEntries[17].Visible = true;
            module.FilterChildrenCollection[0].FilterSettings[1].SubEntries[18].Visible = true;
            module.FilterChildrenCollection[0].FilterSettings[1].SubEntries[19].Visible = true;

            var inputList = _slave.Slave.SlaveConfig.Information.InputPdos;
            var outputList = _slave.Slave.SlaveConfig.Information.OutputPdos;

            var pdoInput = inputList.FirstOrDefault(p => p.Index == 0x1A00);
            var pdoOutput = outputList.FirstOrDefault(p => p.Index == 0x1600);

            if (pdoInput == null)
            {
                var syncInfo = _slave.Slave.SlaveConfig.Information.SyncManagers;
                var smIdx = EcInfoSyncManager.LookupFirstOf(syncInfo, EcSyncManagerType.EInputs);

                // Position 19 decides the control byte of the first input sync manager: "1" clears
                // bit 0x02 (AND 0xFD), any other value sets it (OR 0x02). This happens only when
                // the PDO is newly created.
                if (module.FilterChildrenCollection[0].FilterSettings[1].SubEntries[19].ValueAsString.Equals("1"))
                {

                    //Disable raw access to syncmanager
                    _slave.Slave.SlaveConfig.Information.SyncManagers[smIdx].ControlByte &= 0xFD;
                }
                else
                {
                    _slave.Slave.SlaveConfig.Information.SyncManagers[smIdx].ControlByte |= 0x02;
                }

                pdoInput = new EcInfoPdo(EcPdoType.EInput)
                {
                    Index = 0x1A00,
                    Name = "CAN Interface_IN",
                    Mandatory = true,
                    Fixed = true
                };

                if (smIdx > 0)
                {
                    pdoInput.Sm = (uint) smIdx;
                    var su = _slave.Slave.SlaveConfig.Information.GetSyncUnitForSm(pdoInput.Sm.Value);
                    if (su != null) pdoInput.Su = su;
                }
                
                inputList.Add(pdoInput);
            }

            if (pdoOutput == null)
            {
                var syncInfo = _slave.Slave.SlaveConfig.Information.SyncManagers;
                var smIdx = EcInfoSyncManager.LookupFirstOf(syncInfo, EcSyncManagerType.EOutputs);

                // Same rule for the first output sync manager.
                if (module.FilterChildrenCollection[0].FilterSettings[1].SubEntries[19].ValueAsString.Equals("1"))
                {

                    //Disable raw access to syncmanager
                    _slave.Slave.SlaveConfig.Information.SyncManagers[smIdx].ControlByte &= 0xFD;
                }
                else
                {
                    _slave.Slave.SlaveConfig.Information.SyncManagers[smIdx].ControlByte |= 0x02;
                }

                pdoOutput = new EcInfoPdo(EcPdoType.EOutput)
                {
                    Index = 0x1600,
                    Name = "CAN Interface_OUT",
                    Mandatory = true,
                    Fixed = true
                };

                if (smIdx > 0)
                {
                    pdoOutput.Sm = (uint) smIdx;
                    var su = _slave.Slave.SlaveConfig.Information.GetSyncUnitForSm(pdoOutput.Sm.Value);
                    if (su != null) pdoOutput.Su = su;
                }

                outputList.Add(pdoOutput);
            }

            //Generate PDO entries
            EcInfoPdoEntry variable;

            //PDO 0x6000
            variable = new EcInfoPdoEntry
            {
                BitLen = 16,
                Name = "TxCounter",
                Datatype = "ARRAY [0..1] OF BYTE",
                Index = 0x6000,
                Subindex = 1
            };
            // Input and output entries are paired by subindex: 1 for TxCounter and 2 for RxCounter
            // on both objects 0x6000 and 0x7000.
            pdoInput.PdoEntries.Add(variable);

            variable = new EcInfoPdoEntry
            {
                BitLen = 16,
                Name = "TxCounter",
                Datatype = "ARRAY [0..1] OF BYTE",
                Index = 0x7000,
                Subindex = 1
            };
            pdoOutput.PdoEntries.Add(variable);

            variable = new EcInfoPdoEntry
            {
                BitLen = 16,
                Name = "RxCounter",
                Datatype = "ARRAY [0..1] OF BYTE",
                Index = 0x6000,
                Subindex = 2
            };
            pdoInput.PdoEntries.Add(variable);

            variable = new EcInfoPdoEntry
            {
                BitLen = 16,
                Name = "RxCounter",
                Datatype = "ARRAY [0..1] OF BYTE",
                Index = 0x7000,
                Subindex = 2
            };
            pdoOutput.PdoEntries.Add(variable);

            variable = new EcInfoPdoEntry
            {
                BitLen = 16,
                Name = "NoOfRxMessages",
                Datatype = "ARRAY [0..1] OF BYTE",
                Index = 0x6000,
                Subindex = 3
            };
            pdoInput.PdoEntries.Add(variable);

            variable = new EcInfoPdoEntry
            {
                BitLen = 16,
                Name = "NoOfTxMessages",
                Datatype = "ARRAY [0..1] OF BYTE",
                Index = 0x7000,
                Subindex = 3
            };
            pdoOutput.PdoEntries.Add(variable);

            //Rx Message
            uint index = 5;
            // Input message entries start at subindex 5 and their count comes from position 18; a
            // value of 2 gives RxMessage 1 at 0x6000:5 and RxMessage 2 at 0x6000:6, 10 bytes each.
            var rxNr = Convert.ToUInt16(module.FilterChildrenCollection[0].FilterSettings[1].SubEntries[18].Value);
            for (int i = 1; i <= rxNr; i++)
            {
                variable = new EcInfoPdoEntry
                {
                    BitLen = 80,
                    Name = "RxMessage " + i,
                    Datatype = "ARRAY [0..9] OF BYTE",
                    Index = 0x6000,
                    Subindex = index
                };
                pdoInput.PdoEntries.Add(variable);

                index++;
            }

            //Tx Message
            index = 4;
            // Output message entries start at subindex 4, straight after NoOfTxMessages, and their
            // count comes from position 17; a value of 3 gives 0x7000:4 to 0x7000:6.
            var txNr = Convert.ToUInt16(module.FilterChildrenCollection[0].FilterSettings[1].SubEntries[17].Value);
            for (int i = 1; i <= txNr; i++)
            {
                variable = new EcInfoPdoEntry
                {
                    BitLen = 80,
                    Name = "TxMessage " + i,
                    Datatype = "ARRAY [0..9] OF BYTE",
                    Index = 0x7000,
                    Subindex = index
                };
                pdoOutput.PdoEntries.Add(variable);

                index++;
            }
        }

        /// <summary>
        /// Appends two complete-access CoE commands per kept module for the EPs transition: its
        /// TxPDO table at 0x8006 + 0x10 * slot and its RxPDO table at 0x8008 + 0x10 * slot. The
        /// slot counter gives the active interface slot 0, so with the interface active the first
        /// module uses 0x8016 and 0x8018, without it 0x8006 and 0x8008.
        /// </summary>
        private void GenerateCanOpenPdoInitCmds()
        {
            uint index = 0;
            foreach (var module in _slave.FilterData.FilterCollection)
            {
                //Module entries for custom PDO config (80X6:00) TxPdo / (80X8:00) RxPdo
                if (module.ReadOnly)
                {
                    //CAN-Interface-module
                    if (!module.FilterChildrenCollection[0].FilterSettings[1].SubEntries[16].ValueAsString.Equals("1"))
                    {
                        continue; //Removed
                    }

                    // The active interface takes slot 0 although it gets no PDO table here, which
                    // keeps slot numbers equal to those in GenerateCanOpen80X0InitCmds and
                    // GenerateSdoInitCmds.
                    index ++;
                    continue;//Filter away ecat interface from here...
                }

                // Removed modules take no slot, so numbering counts only kept modules.
                if (module.FilterChildrenCollection[0].FilterSettings[0].SubEntries[6].ValueAsString.Equals("1"))
                {
                    //Module removed
                    continue;
                }

                // Example with the interface active: this module's index becomes 2, so its
                // commands target 0x8000 + 0x10 * 1 + 6 = 0x8016 and 0x8018.
                index++;
                //Create PDO-Mapping commands
                var initCmd = new EcInfoCoEInitCommand
                {
                    Fixed = true,
                    CompleteAccess = true,
                    Ccs = 1,
                    Comment = "CAN TxPDO Configuration (80" + (index - 1) + "6:00)",
                    Index = (uint) (0x8006 + (0x10*(index - 1))),
                    SubIndex = 0,
                    Transition = new List<EcTransitionType> {EcTransitionType.EPs},
                    Data = GetPdoData0X80Xx(module.FilterChildrenCollection[1].FilterChildrenCollection),//TxPdo's                   
                };

                // A module without TxPDOs still gets a command holding just a zero count, because
                // GetPdoData0X80Xx always writes the count word.
                if (initCmd.Data != null && initCmd.Data.Length != 0) 
                    _slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Add(initCmd);

                var initCmd2 = new EcInfoCoEInitCommand
                {
                    Fixed = true,
                    CompleteAccess = true,
                    Ccs = 1,
                    Comment = "CAN RxPDO Configuration (80" + (index - 1) + "8:00)",
                    Index = (uint)(0x8008 + (0x10 * (index - 1))),
                    SubIndex = 0,
                    Transition = new List<EcTransitionType> { EcTransitionType.EPs },
                    Data = GetPdoData0X80Xx(module.FilterChildrenCollection[2].FilterChildrenCollection),//RxPdo's
                };

                if (initCmd2.Data != null && initCmd2.Data.Length != 0) 
                    _slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Add(initCmd2);

            }
        }

        /// <summary>
        /// Appends the interface's 0x8000 configuration and 0x8001 filter table when the interface
        /// is active, then one communication-parameter command per kept module at 0x8000 + 0x10 *
        /// slot. With the interface active it holds slot 0, so the first module's command goes to
        /// 0x8010; without it the first module uses 0x8000.
        /// </summary>
        private void GenerateCanOpen80X0InitCmds()
        {
            uint index = 0;
            foreach (var module in _slave.FilterData.FilterCollection)
            {
                if (module.ReadOnly)
                {
                    //CAN-Interface
                    if (!module.FilterChildrenCollection[0].FilterSettings[1].SubEntries[16].ValueAsString.Equals("1"))
                    {
                        continue; //Removed
                    }

                    index ++;
                    //Create CAN-Interface commands
                    var initCmdInterface = new EcInfoCoEInitCommand
                    {
                        Fixed = true,
                        CompleteAccess = true,
                        Ccs = 1,
                        Comment = "CAN Interface configuration (8000:00)",
                        Index = (uint) (0x8000),
                        SubIndex = 0,
                        Transition = new List<EcTransitionType> {EcTransitionType.EPs},
                        Data = GetData0X8000Interface(module.FilterChildrenCollection[0].FilterSettings[1].SubEntries),                  
                    };

                    if (initCmdInterface.Data != null && initCmdInterface.Data.Length != 0) 
                        _slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Add(initCmdInterface);

                    // The filter table is appended right after the interface command and before
                    // any module command.
                    Generate8001Interface(module);

                    continue;//Filter away ecat interface from here...
                }

                if (module.FilterChildrenCollection[0].FilterSettings[0].SubEntries[6].ValueAsString.Equals("1"))
                {
                    //Module removed
                    continue;
                }

                // Same slot rule as the other builders: the second slot, the first module behind
                // an active interface, gives 0x8010.
                index++;
                //Create init commands
                var initCmd = new EcInfoCoEInitCommand
                {
                    Fixed = true,
                    CompleteAccess = true,
                    Ccs = 1,
                    Comment = "Communication Parameter (80" + (index - 1) + "0:00)",
                    Index = (uint)(0x8000 + (0x10 * (index - 1))),
                    SubIndex = 0,
                    Transition = new List<EcTransitionType> { EcTransitionType.EPs },
                    Data = GetData0X80X0(module.FilterChildrenCollection[0].FilterSettings[0].SubEntries),
                };

                if (initCmd.Data != null && initCmd.Data.Length != 0) 
                    _slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Add(initCmd);
            }
        }

        /// <summary>
        /// Appends the 0x8001 filter table only when position 19 is "0" and the root has a Filter
        /// child with at least one CAN filter, the same conditions under which ReadFilterData
        /// created those filters.
        /// </summary>
        private void Generate8001Interface(EcEniSlaveXml.Filter module)
        {
            if (!module.FilterChildrenCollection[0].FilterSettings[1].SubEntries[19].ValueAsString.Equals("0"))
                return;//Only if raw access is enabled

            if (module.FilterChildrenCollection.Count > 1)
            {
                if (module.FilterChildrenCollection[1].FilterChildrenCollection.Count > 0)
                {
                    var initCmdFilter = new EcInfoCoEInitCommand
                    {
                        Fixed = true,
                        CompleteAccess = true,
                        Ccs = 1,
                        Comment = "CAN Rx filter table (8001:00)",
                        Index = 0x8001,
                        SubIndex = 0,
                        Transition = new List<EcTransitionType> { EcTransitionType.EPs },
                        Data = GetCanInterfaceFilterData(module.FilterChildrenCollection[1].FilterChildrenCollection),
                    };

                    if (initCmdFilter.Data != null && initCmdFilter.Data.Length != 0) 
                        _slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Add(initCmdFilter);
                }
            }    
        }

        /// <summary>
        /// Serialises the CAN filters as a 16-bit count followed by each filter's acceptance start
        /// and end as 32-bit values, little-endian as BinaryWriter always writes. Two filters give
        /// 2 + 2 * 8 = 18 bytes; because the count is always written, the stream is never empty.
        /// </summary>
        private byte[] GetCanInterfaceFilterData(List<EcEniSlaveXml.Filter> filterList)
        {
            using (var binWriter = new BinaryWriter(new MemoryStream()))
            {
                binWriter.Write((ushort)filterList.Count);
                foreach (var filter in filterList)
                {
                    binWriter.Write((uint) filter.FilterChildrenCollection[0].FilterSettings[0].SubEntries[1].Value);
                    binWriter.Write((uint) filter.FilterChildrenCollection[0].FilterSettings[0].SubEntries[2].Value);
                }

                if (binWriter.BaseStream.Length == 0) return null;
                return ((MemoryStream) binWriter.BaseStream).ToArray();
            }
        }

        /// <summary>
        /// Builds the interface configuration block: a 16-bit length word, a zero word, two mode
        /// bytes chosen by position 19, one byte each from positions 18 and 17, and two 16-bit
        /// buffer sizes of 0x7F. For a mode of 0, 1 or 2 that is 12 bytes; any other mode writes no
        /// mode bytes and yields 10.
        /// </summary>
        private byte[] GetData0X8000Interface(List<EcEniSlaveXml.SubEntry> moduleSettings)
        {
            using (var binWriter = new BinaryWriter(new MemoryStream()))
            {
                //CAN-Interface
                binWriter.Write((ushort)0x24); //len = 36
                binWriter.Write((ushort)0x0);//Word 0
                // Convert.ToByte throws for values above 255 or non-numeric text, so position 19
                // must hold a small number.
                switch (Convert.ToByte(moduleSettings[19].Value))
                {
                    case 0:
                        //Auto-mode
                        binWriter.Write((byte)0x0);//InitNode
                        binWriter.Write((byte)0x8);//PreOp
                        break;
                    case 1:
                        //Info only
                        binWriter.Write((byte)0x0);//InitNode
                        binWriter.Write((byte)0xA); //PreOp
                        break;
                    case 2:
                        //Raw r0w1 mode
                        binWriter.Write((byte)0x0);//InitNode
                        binWriter.Write((byte)0x28);//PreOp
                        break;
                }

                binWriter.Write((byte)moduleSettings[18].Value);//SDO Timeout
                binWriter.Write((byte)moduleSettings[17].Value);//Response Timeout
                binWriter.Write((ushort)0x7F); //TxBufferSize
                binWriter.Write((ushort)0x7F); //RxBufferSize


                if (binWriter.BaseStream.Length == 0) return null;
                return ((MemoryStream)binWriter.BaseStream).ToArray();
            }
        }

        /// <summary>
        /// Serialises one module's communication parameters in a fixed layout: length word, Node
        /// Id, a zeroed block, then Guard Time, Life Time Factor, SDO Timeout and Boot Timeout from
        /// positions 0, 1, 2, 4 and 5 of the settings created in Read, four fixed control bytes and
        /// a zeroed tail. Use Heartbeat, Remove and Name are not written. Every field width is
        /// fixed, so changing one shifts all later fields.
        /// </summary>
        private byte[] GetData0X80X0(List<EcEniSlaveXml.SubEntry> moduleSettings)
        {
            using (var binWriter = new BinaryWriter(new MemoryStream()))
            {
                binWriter.Write((ushort)0x2E); //len = 46

                // Node Id from position 0 follows the length word directly.
                binWriter.Write((ushort)moduleSettings[0].Value);//Word 0

                binWriter.Write((uint)0);//DWord 2-3 Data Buffer
                binWriter.Write((uint)0);//DWord 4-5 Data Buffer
                binWriter.Write((uint)0);//DWord 6-7 Data Buffer
                binWriter.Write((uint)0);//DWord 8-9 Data Buffer
                binWriter.Write((uint)0);//DWord 10-11 Data Buffer

                binWriter.Write((ushort)0);//Word 12 ID
                binWriter.Write((ushort)0);//Word 13 Is Filter Active
                binWriter.Write((ulong)0);//QWord 7-14 MASK

                // Positions 3, 6 and 7 are passed over between these reads, so the settings order
                // from Read must stay as it is.
                binWriter.Write((ushort)moduleSettings[1].Value);//Word 15 Guard Time
                binWriter.Write((ushort)moduleSettings[2].Value);//Word 16 Life Time Factor
                binWriter.Write((ushort)moduleSettings[4].Value);//Word 17 SDO Timeout
                binWriter.Write((ushort)moduleSettings[5].Value);//Word 18 Boot Timeout
                binWriter.Write((byte)0x05);//Byte 0x26 Request Code
                binWriter.Write((byte)0x00);//Byte 0x27 Error Code
                binWriter.Write((byte)0x0A);//Byte 0x28 Init Cmd                            
                binWriter.Write((byte)0x00);//Byte 0x29 Cmd Flags

                binWriter.Write((uint)0);//DWord 0x2A - 0x2B MBX Send
                binWriter.Write((uint)0);//DWord 0x2C - 0x2D MBX Receive
                binWriter.Write((uint)0);//DWord 0x2E - 0x2F SDO Send
                binWriter.Write((uint)0);//Word 0x30 Sdo Index
                binWriter.Write((uint)0);//Byte 0x32 Sdo Subindex
                binWriter.Write((uint)0);//DWord 0x36 - 0x37 Sdo Receive
                binWriter.Write((uint)0);//DWord 0x38 - 0x39 Old Message


                if (binWriter.BaseStream.Length == 0) return null;
                return ((MemoryStream)binWriter.BaseStream).ToArray();
            }
        }

        /// <summary>
        /// Serialises a module's TxPDO or RxPDO list as a 16-bit count followed by one 12-byte
        /// record per PDO in tree order: COB Id (4 bytes), Trans. Type (1), data length in bytes
        /// (1), Inhibit Time (2), Event Time (2) and two stuffing bytes, or twelve zero bytes for a
        /// PDO without variables. Two PDOs give 2 + 2 * 12 = 26 bytes; empty PDOs are counted, so
        /// record positions match PDO positions.
        /// </summary>
        private byte[] GetPdoData0X80Xx(List<EcEniSlaveXml.Filter> pdoList)
        {
            using (var binWriter = new BinaryWriter(new MemoryStream()))
            {
                binWriter.Write((ushort)pdoList.Count);
                foreach (var pdo in pdoList)
                {
                    if (pdo.FilterChildrenCollection.Count > 1)
                    {
                        binWriter.Write((uint)pdo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[1].Value);//COB-ID
                        binWriter.Write((byte)pdo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[2].Value);//Trans. Type

                        var varLen = 0;
                        foreach (var pdoVar in pdo.FilterChildrenCollection)
                        {
                            if (pdoVar.Name.Equals("Settings")) continue;//Not a var...
                            switch (Convert.ToUInt32(pdoVar.FilterSettings[0].SubEntries[1].Value))
                            {
                                case 0:
                                    varLen += 8;
                                    break;
                                case 1:
                                    varLen += 16;
                                    break;
                                case 2:
                                    varLen += 32;
                                    break;
                                case 3:
                                    varLen += 64;
                                    break;
                            }
                        }

                        // The byte value is the summed width divided by 8, rounded up; a BYTE and
                        // a UINT32 give 40 bits, so 5. Convert.ToByte throws OverflowException
                        // once the total passes 255 bytes.
                        var varLen2 = varLen/8;
                        if (varLen%8 != 0) varLen2 += 1;

                        binWriter.Write(Convert.ToByte(varLen2));//Number of Vars

                        binWriter.Write((ushort)pdo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[3].Value);//Inhibit Time
                        binWriter.Write((ushort)pdo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[4].Value);//Event Time

                        binWriter.Write((ushort)0);//Stuffing
                    }
                    else
                    {
                        //Empty PDO, write zeros
                        binWriter.Write((uint)0);
                        binWriter.Write((uint)0);
                        binWriter.Write((uint)0);
                    }
                }

                if (binWriter.BaseStream.Length == 0) return null;
                return ((MemoryStream)binWriter.BaseStream).ToArray();
            }
        }

        /// <summary>
        /// Appends an unnamed padding entry at index 0, subindex 0 with the given width, then calls
        /// CalcBitLen on the PDO so its length is recomputed with the padding.
        /// </summary>
        private void AddAlignmentPdoEntry(EcInfoPdo pdo, uint bitLen)
        {
            var variable = new EcInfoPdoEntry
            {
                Index = 0,
                Subindex = 0,
                BitLen = bitLen,
                Name = null,
                Datatype = null,
                SortingOrder = 0
            };

            pdo.PdoEntries.Add(variable);

            pdo.CalcBitLen();
        }

        /// <summary>
        /// Appends one SDO list command per kept module that has any SDO filters, at 0x8003 + 0x10
        /// * slot, using the same slot numbering as the other builders. Since GenerateAutoSdoForPdo
        /// adds two SDOs per PDO, any module with a kept PDO gets this command.
        /// </summary>
        private void GenerateSdoInitCmds()
        {
            uint index = 0;
            foreach (var module in _slave.FilterData.FilterCollection)
            {
                if (module.ReadOnly)
                {
                    //CAN-Interface-module
                    if (!module.FilterChildrenCollection[0].FilterSettings[1].SubEntries[16].ValueAsString.Equals("1"))
                    {
                        continue; //Removed
                    }

                    index ++;
                    continue;//Filter away ecat interface from here...
                }

                if (module.FilterChildrenCollection[0].FilterSettings[0].SubEntries[6].ValueAsString.Equals("1"))
                {
                    //Module removed
                    continue;
                }

                index++;
                // A module with an empty SDOs child gets no command but has already taken its
                // slot.
                if (module.FilterChildrenCollection[3].FilterChildrenCollection.Count != 0)
                {
                    //Sdo Init commands
                    var initCmd = new EcInfoCoEInitCommand
                    {
                        Fixed = true,
                        CompleteAccess = true,
                        Ccs = 1,
                        Comment = "CAN SDO Init Cmds (80" + (index - 1) + "3:00)",
                        Index = (uint) (0x8003 + (0x10*(index - 1))),
                        SubIndex = 0,
                        Transition = new List<EcTransitionType> {EcTransitionType.EPs},
                        Data = GetSdoData80X3(module.FilterChildrenCollection[3].FilterChildrenCollection),
                    };

                    if (initCmd.Data != null && initCmd.Data.Length != 0)
                        _slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Add(initCmd);

                }
            }
        }

        /// <summary>
        /// Serialises SDOs as a 16-bit count followed by variable-length records: Index (2 bytes),
        /// SubIndex (1), Length (2), then Length value bytes. A generated COB-ID SDO for 0x1800:1
        /// with Length 4 takes 2 + 1 + 2 + 4 = 9 bytes, and its Trans. Type companion with Length 1
        /// takes 6. Records have no fixed stride, so a reader must use each Length to find the next
        /// record.
        /// </summary>
        private byte[] GetSdoData80X3(List<EcEniSlaveXml.Filter> sdoList)
        {
            using (var binWriter = new BinaryWriter(new MemoryStream()))
            {
                binWriter.Write((ushort) sdoList.Count);
                foreach (var sdo in sdoList)
                {
                    binWriter.Write(Convert.ToUInt16(sdo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[1].Value));//Index
                    binWriter.Write(Convert.ToByte(sdo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[2].Value));//SubIndex
                    binWriter.Write(Convert.ToUInt16(sdo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[3].Value));//Length
                    // Length 3 copies the first three bytes of ValueAsByteArray; a Length outside
                    // 0 to 4 is written as it is and followed by no value bytes.
                    switch (Convert.ToUInt16(sdo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[3].Value))
                    {
                        case 0:
                            break;
                        case 1:
                            binWriter.Write(Convert.ToByte(sdo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[4].Value));
                            break;
                        case 2:
                            binWriter.Write(Convert.ToUInt16(sdo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[4].Value));
                            break;
                        case 3:
                            binWriter.Write(sdo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[4].ValueAsByteArray,0,3);
                            break;
                        case 4:
                            binWriter.Write(Convert.ToUInt32(sdo.FilterChildrenCollection[0].FilterSettings[0].SubEntries[4].Value));
                            break;
                    }
                }

                if (binWriter.BaseStream.Length == 0) return null;
                return ((MemoryStream) binWriter.BaseStream).ToArray();
            }
        }
    }
}
