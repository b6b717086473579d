/*
 * Turns the slave's dictionary into CAN PDO and variable settings for this device, then into
 * EtherCAT process data and CoE init commands. Read starts from a clone of the original XML item,
 * reads the PDO and variable counts from entry 0x1000, and adds generated entries at 0x2001+,
 * 0x2501+ and 0x3001+. ReadFilterData builds a filter tree from these entries and the slave's
 * current values: a root with Settings, TxPDOs and RxPDOs children, and variables hung under the
 * PDO that their PDO Id names. ReadAndActivated reads that tree (FilterCollection[0]) to size the
 * PDO entries and to encode the 0x8006/0x8008 commands, so it must run after ReadFilterData. All
 * state lives in the shared slave object.
 */
namespace EcEniEngine
{
    #region Using Directives
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;
    using System.IO;
    using System;
    #endregion

    /// <summary>
    /// EL6751 Class.
    /// </summary>
    internal class EcEniSlaveXmlEl67510010 : EcEniSlaveXml.XmlSlave
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="EcEniSlaveXmlEl67510010"/> class.
        /// </summary>
        /// <param name="slave">The slave.</param>
        public EcEniSlaveXmlEl67510010(EcEniSlaveXml slave)
        {
            // Every method reads and changes state on this shared slave object.
            _slave = slave;
        }
        #endregion Constructor

        #region Public Methods
        /// <summary>
        /// Determines whether device is activated.
        /// </summary>
        /// <returns>
        /// <c>true</c> if [is activated]; otherwise, <c>false</c>.
        /// </returns>
        public override bool IsActivated()
        {
            // Only the exact string "1" at object 0x0001, subindex 0, counts as activated. A
            // missing value, "0" or any other text gives false.
            var s = _slave.FindValue(0x0001, 0x00);

            return (s != null && s.Equals("1"));
        }

        /// <summary>
        /// Reads slave data.
        /// </summary>
        /// <returns>
        /// Returns <c>true</c> if successful, otherwise <c>false</c>
        /// </returns>
        public override bool Read()
        {
            // Works on the clone of XmlDataItemOrg. The entries generated below are added to this
            // XmlDataItem, and a later Read starts again from XmlDataItemOrg.
            _slave.XmlDataItem = (EcEniSlaveXml.XmlData.Item)_slave.XmlDataItemOrg.Clone();

            // If the clone is null, Read returns false before adding any features or entries.
            if (_slave.XmlDataItem == null) return false;

            // enable filter view
            _slave.Features.Add(EcEniSlaveXml.EFeature.EFilterView);
            _slave.Features.Add(EcEniSlaveXml.EFeature.EFixedPdos);

            // The counts default to zero. If entry 0x1000 or one of its sub-entries is missing,
            // the matching loop below creates nothing.
            uint numTxPdos = 0;
            uint numRxPdos = 0;
            uint numVariables = 0;

            // The counts come from the slave's current Entries, not from the XML item. Sub-entries
            // are matched by exact, case-sensitive name, and a value that is not numeric makes
            // Convert.ToUInt32 throw.
            var entry = _slave.Entries.FirstOrDefault(s => s.Index == 0x1000);
            if (entry != null)
            {
                var subentry = entry.SubEntries.FirstOrDefault(ss=>ss.Name.Equals("Number of TxPDOs"));
                if (subentry != null)
                {
                    numTxPdos = Convert.ToUInt32(subentry.Value);
                }

                subentry = entry.SubEntries.FirstOrDefault(ss => ss.Name.Equals("Number of RxPDOs"));
                if (subentry != null)
                {
                    numRxPdos = Convert.ToUInt32(subentry.Value);
                }

                subentry = entry.SubEntries.FirstOrDefault(ss => ss.Name.Equals("Number of Variables"));
                if (subentry != null)
                {
                    numVariables = Convert.ToUInt32(subentry.Value);
                }
            }
            
            // Generation depends only on whether the first index is present. If 0x2001 already
            // exists, no TxPDO entries are generated, whatever numTxPdos says. Example: with
            // numTxPdos = 3 and no 0x2001, entries 0x2001, 0x2002 and 0x2003 are added.
            if (_slave.XmlDataItem.Dictionary.All(d => d.Index != 0x2001))
            {
                for (uint i = 1; i <= numTxPdos; i++)
                {
                    // The order of the sub-entries is a contract, because later code reads them by
                    // position: 0 COB Id, 1 Trans. Type, 2 Event Time, 3 Remove, 4 Name, 5 Use own
                    // COB-Id. Reordering them breaks ReadFilterData and GetPdoData0X80Xx.
                    var xmlEntryTxPdo = new EcEniSlaveXml.XmlData.DictionaryEntry { Index = 0x2000 + i, Name= "PDO Settings", Visible=true };
                    // The default of 385 equals the base 384 that ReadFilterData uses for computed
                    // TxPDO COB Ids, plus 1.
                    xmlEntryTxPdo.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent= xmlEntryTxPdo, Name = "COB Id", Type = "UINT32", Access = "rw", DefaultValue = "385" });
                    xmlEntryTxPdo.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent= xmlEntryTxPdo, Name = "Trans. Type", Type = "BYTE", Access = "rw", DefaultValue = "255" });
                    xmlEntryTxPdo.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent= xmlEntryTxPdo, Name = "Event Time", Type = "UINT16", Access = "rw", DefaultValue = "0" });
                    xmlEntryTxPdo.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent= xmlEntryTxPdo, Name = "Remove", Type = "BOOL", Access = "rw", DefaultValue = "0", Enum = "0 = false; 1 = true" });
                    xmlEntryTxPdo.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent= xmlEntryTxPdo, Name = "Name", Type = "STRING", Access = "rw", DefaultValue = "" });
                    xmlEntryTxPdo.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent= xmlEntryTxPdo, Name = "Use own COB-Id", Type = "BOOL", Access = "rw", DefaultValue = "0", Enum = "0 = false; 1 = true" });
                    _slave.XmlDataItem.Dictionary.Add(xmlEntryTxPdo);
                }
            }
                
            // Works the same way for RxPDOs, keyed on 0x2501, with entries at 0x2500 + i.
            if (_slave.XmlDataItem.Dictionary.All(d => d.Index != 0x2501))
            {
                for (uint i = 1; i <= numRxPdos; i++)
                {
                    var xmlEntryRxPdo = new EcEniSlaveXml.XmlData.DictionaryEntry { Index = 0x2500 + i, Name = "PDO Settings", Visible = true };
                    // The default of 513 equals the base 512 that ReadFilterData uses for computed
                    // RxPDO COB Ids, plus 1.
                    xmlEntryRxPdo.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent = xmlEntryRxPdo, Name = "COB Id", Type = "UINT32", Access = "rw", DefaultValue = "513" });
                    xmlEntryRxPdo.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent = xmlEntryRxPdo, Name = "Trans. Type", Type = "BYTE", Access = "rw", DefaultValue = "255" });
                    xmlEntryRxPdo.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent = xmlEntryRxPdo, Name = "Event Time", Type = "UINT16", Access = "rw", DefaultValue = "0" });
                    xmlEntryRxPdo.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent = xmlEntryRxPdo, Name = "Remove", Type = "BOOL", Access = "rw", DefaultValue = "0", Enum = "0 = false; 1 = true" });
                    xmlEntryRxPdo.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent = xmlEntryRxPdo, Name = "Name", Type = "STRING", Access = "rw", DefaultValue = "" });
                    xmlEntryRxPdo.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent = xmlEntryRxPdo, Name = "Use own COB-Id", Type = "BOOL", Access = "rw", DefaultValue = "0", Enum = "0 = false; 1 = true" });
                    _slave.XmlDataItem.Dictionary.Add(xmlEntryRxPdo);
                }
            }

            // Variable entries are keyed on 0x3001. A single existing 0x3001 entry stops all
            // variable generation.
            if (_slave.XmlDataItem.Dictionary.All(d => d.Index != 0x3001))
            {
                for (uint i = 1; i <= numVariables; i++)
                {
                    // Variable sub-entries are also read by position: 0 PDO Id (hidden, 32 bits),
                    // 1 Type, 2 Remove, 3 Name. Here Remove and Name sit one slot lower than in
                    // the PDO entries.
                    var xmlEntryVariable = new EcEniSlaveXml.XmlData.DictionaryEntry { Index = 0x3000 + i, Name = "Variable Settings", Visible = true };
                    xmlEntryVariable.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent = xmlEntryVariable, Name = "PDO Id", Type = "UINT32", BitSize = 32, Access = "rw", DefaultValue = "0", Visible = false });
                    // The Type values 0 to 3 are turned into 8, 16, 32 and 64 bits in
                    // GenerateCanOpenVarPdos and GetPdoData0X80Xx. Any other value adds no size.
                    xmlEntryVariable.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent = xmlEntryVariable, Name = "Type", Type = "UINT8_ENUM", Enum = "0 = BYTE; 1 = UINT16; 2 = UINT32; 3 = UINT64", Access = "rw", DefaultValue = "0" });
                    xmlEntryVariable.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent = xmlEntryVariable, Name = "Remove", Type = "BOOL", Access = "rw", DefaultValue = "0", Enum = "0 = false; 1 = true" });
                    xmlEntryVariable.SubEntries.Add(new EcEniSlaveXml.XmlData.DictionarySubEntry { Parent = xmlEntryVariable, Name = "Name", Type = "STRING", Access = "rw", DefaultValue = "" });
                    _slave.XmlDataItem.Dictionary.Add(xmlEntryVariable);
                }
            }

            // Returns true even when no counts were found and nothing was generated.
            return true;
        }
        
        /// <summary>
        /// Reads the filter data.
        /// </summary>
        public override void ReadFilterData()
        {
            // entities only ever receives the root filter. entitiesNoParent collects variables
            // whose PDO Id matches no TxPDO or RxPDO filter built so far.
            var entities = new List<EcEniSlaveXml.Filter>();
            var entitiesNoParent = new List<EcEniSlaveXml.Filter>();
            // The root has Id 1, which every PDO filter uses as its ParentId. Its children are
            // added in the order Settings [0], TxPDOs [1], RxPDOs [2], and the code below and in
            // ReadAndActivated indexes them by these positions.
            var filterRoot = new EcEniSlaveXml.Filter
            {
                Name = "EL6751-0010",
                Id =1,
                ReadOnly = true,
            };
            var filterSettings = new EcEniSlaveXml.Filter
            {
                Name = "Settings",
            };
            var filterInputs = new EcEniSlaveXml.Filter
            {
                Name = "TxPDOs",
            };
            var filterOutputs = new EcEniSlaveXml.Filter
            {
                Name = "RxPDOs",
            };

            // Dictionary order matters here. The root is published only when 0x0001 is met. The
            // COB Id computation reads Settings.FilterSettings[1], so it needs 0x0001 and then
            // 0x1000 to come first. A variable can attach only to a PDO filter added earlier in
            // the loop.
            foreach (var xmlSetting in _slave.XmlDataItem.Dictionary)
            {
                // Entry 0x0001 publishes the root and becomes Settings.FilterSettings[0]. Without
                // it, FilterCollection ends up empty and ReadAndActivated has no root to read.
                if (xmlSetting.Index == 0x0001)
                {
                    entities.Add(filterRoot);
                    filterRoot.FilterChildrenCollection.Add(filterSettings);
                    filterRoot.FilterChildrenCollection.Add(filterInputs);
                    filterRoot.FilterChildrenCollection.Add(filterOutputs);
                    

                    var settingsEntity = new EcEniSlaveXml.Entry
                    {
                        Name = xmlSetting.Name,
                        Index = xmlSetting.Index
                    };

                    // Each sub-entry starts with DefaultValue. The value is then replaced by the
                    // slave's current value from GetValueAsString, stored both parsed and as a
                    // string. Only an Access of exactly "ro" makes it read-only.
                    foreach (var subSetting in xmlSetting.SubEntries)
                    {
                        // Unlike the other branches, this one does not copy Visible.
                        var subEntry = new EcEniSlaveXml.SubEntry
                        {
                            BitSize = subSetting.BitSize,
                            Name = subSetting.Name,
                            Value = subSetting.DefaultValue,
                            EcSubEntry = subSetting,
                            EnumValues = EcEniSlaveXml.ReadEnumValue(subSetting.Enum),
                            ReadOnly = subSetting.Access.Equals("ro"),
                            Type = subSetting.Type,
                            Parent = settingsEntity
                        };

                        var sVal = _slave.GetValueAsString(subSetting);

                        subEntry.Value = EcEniSlaveXml.ParseValue(subSetting, sVal);
                        subEntry.ValueAsString = sVal;
                        settingsEntity.SubEntries.Add(subEntry);
                    }

                    filterSettings.FilterSettings.Add(settingsEntity);
                }

                // When it follows 0x0001, entry 0x1000 becomes Settings.FilterSettings[1]. Its
                // first sub-entry's parsed value is the offset used in the COB Id computations
                // below.
                if (xmlSetting.Index == 0x1000)
                {
                    var settingsEntity = new EcEniSlaveXml.Entry
                    {
                        Name = xmlSetting.Name,
                        Index = xmlSetting.Index,
                    };

                    foreach (var subSetting in xmlSetting.SubEntries)
                    {
                        var subEntry = new EcEniSlaveXml.SubEntry
                        {
                            BitSize = subSetting.BitSize,
                            Name = subSetting.Name,
                            Value = subSetting.DefaultValue,
                            EcSubEntry = subSetting,
                            EnumValues = EcEniSlaveXml.ReadEnumValue(subSetting.Enum),
                            ReadOnly = subSetting.Access.Equals("ro"),
                            Type = subSetting.Type,
                            Parent = settingsEntity,
                            Visible = subSetting.Visible
                        };

                        var sVal = _slave.GetValueAsString(subSetting);

                        subEntry.Value = EcEniSlaveXml.ParseValue(subSetting, sVal);
                        subEntry.ValueAsString = sVal;
                        settingsEntity.SubEntries.Add(subEntry);
                    }

                    filterSettings.FilterSettings.Add(settingsEntity);
                }

                // TxPDO settings entries cover 0x2001 through 0x2500.
                if (xmlSetting.Index > 0x2000 && xmlSetting.Index < 0X2501)
                {
                    // Current values are read by position: [3] Remove, [4] Name, [5] Use own
                    // COB-Id. A PDO gets a filter only when it has a current entry and its Remove
                    // is the string "0". Variables that point to a skipped PDO end up in the
                    // no-parent list.
                    var slaveValue = _slave.Entries.FirstOrDefault(s => s.Index == xmlSetting.Index);
                    if (slaveValue!=null && slaveValue.SubEntries[3].ValueAsString.Equals("0"))
                    {
                        var filterEntity = new EcEniSlaveXml.Filter
                        {
                            Id = (uint)(xmlSetting.Index - 0x2000),
                            ParentId = 1,
                        };
                        filterEntity.Name = "TxPDO " + filterEntity.Id.ToString();

                        var filterPdosSettings = new EcEniSlaveXml.Filter
                        {
                            Name = "Settings",
                        };

                        // The Settings child always sits at position 0. Variables are appended
                        // after it, so more than one child means the PDO has at least one
                        // variable.
                        filterEntity.FilterChildrenCollection.Add(filterPdosSettings);

                        var settingsEntity = new EcEniSlaveXml.Entry
                        {
                            Name = xmlSetting.Name,
                            Index = xmlSetting.Index,
                        };

                        foreach (var subSetting in xmlSetting.SubEntries)
                        {
                            var subEntry = new EcEniSlaveXml.SubEntry
                            {
                                BitSize = subSetting.BitSize,
                                Name = subSetting.Name,
                                Value = subSetting.DefaultValue,
                                EcSubEntry = subSetting,
                                EnumValues = EcEniSlaveXml.ReadEnumValue(subSetting.Enum),
                                ReadOnly = subSetting.Access.Equals("ro"),
                                Type = subSetting.Type,
                                Parent = settingsEntity,
                                Visible = subSetting.Visible
                            };

                            var sVal = _slave.GetValueAsString(subSetting);

                            subEntry.Value = EcEniSlaveXml.ParseValue(subSetting, sVal);
                            subEntry.ValueAsString = sVal;
                            settingsEntity.SubEntries.Add(subEntry);
                        }

                        // A non-empty user Name replaces the default "TxPDO n" label.
                        if (!slaveValue.SubEntries[4].Value.ToString().Equals(String.Empty))
                            filterEntity.Name = slaveValue.SubEntries[4].Value.ToString();

                        filterPdosSettings.FilterSettings.Add(settingsEntity);


                        // When Use own COB-Id is "0", the COB Id is computed as 384 plus the
                        // 0x1000 offset plus 256 times the number of TxPDO filters already kept.
                        // Example: offset 2, with two PDOs kept before this one, gives 384 + 2 +
                        // 512 = 898. The (byte) cast needs the offset to be parsed as a byte.
                        // Removed PDOs do not take up a slot.
                        if (slaveValue.SubEntries[5].ValueAsString.Equals("0"))
                        {
                            filterPdosSettings.FilterSettings[0].SubEntries[0].Value = 384u + (byte)filterRoot.FilterChildrenCollection[0].FilterSettings[1].SubEntries[0].Value + (uint)(filterRoot.FilterChildrenCollection[1].FilterChildrenCollection.Count * 256);
                            // Keeps the string form in step with the computed value, since other
                            // code reads ValueAsString.
                            filterPdosSettings.FilterSettings[0].SubEntries[0].ValueAsString = filterPdosSettings.FilterSettings[0].SubEntries[0].Value.ToString();
                        }

                        // The filter is added only after the COB Id is computed, so the count
                        // above does not include this PDO.
                        filterRoot.FilterChildrenCollection[1].FilterChildrenCollection.Add(filterEntity);
                    }
                    
                }

                // RxPDO settings entries cover 0x2501 through 0x2FFF. The handling matches the
                // TxPDO branch except for the COB Id base and the parent list.
                if (xmlSetting.Index > 0x2500 && xmlSetting.Index < 0X3000)
                {
                    var slaveValue = _slave.Entries.FirstOrDefault(s => s.Index == xmlSetting.Index);
                    if (slaveValue != null && slaveValue.SubEntries[3].ValueAsString.Equals("0"))
                    {
                        // Subtracting only 0x2000 makes RxPDO Ids start at 0x501, so they never
                        // collide with TxPDO Ids of 0x500 or less. A variable's PDO Id must use
                        // these values. Example: 0x2502 gets Id 0x502.
                        var filterEntity = new EcEniSlaveXml.Filter
                        {
                            Id = (uint)(xmlSetting.Index - 0x2000),
                            ParentId = 1,
                            
                        };

                        // Subtracting 0x500 gives the display number, so Id 0x502 becomes "RxPDO
                        // 2".
                        filterEntity.Name = "RxPDO " + (filterEntity.Id - 0x500).ToString();

                        var filterPdosSettings = new EcEniSlaveXml.Filter
                        {
                            Name = "Settings",
                        };

                        filterEntity.FilterChildrenCollection.Add(filterPdosSettings);

                        var settingsEntity = new EcEniSlaveXml.Entry
                        {
                            Name = xmlSetting.Name,
                            Index = xmlSetting.Index,
                        };

                        foreach (var subSetting in xmlSetting.SubEntries)
                        {
                            var subEntry = new EcEniSlaveXml.SubEntry
                            {
                                BitSize = subSetting.BitSize,
                                Name = subSetting.Name,
                                Value = subSetting.DefaultValue,
                                EcSubEntry = subSetting,
                                EnumValues = EcEniSlaveXml.ReadEnumValue(subSetting.Enum),
                                ReadOnly = subSetting.Access.Equals("ro"),
                                Type = subSetting.Type,
                                Parent = settingsEntity,
                                Visible = subSetting.Visible
                            };


                            var sVal = _slave.GetValueAsString(subSetting);

                            subEntry.Value = EcEniSlaveXml.ParseValue(subSetting, sVal);
                            subEntry.ValueAsString = sVal;
                            settingsEntity.SubEntries.Add(subEntry);
                        }

                        if (!slaveValue.SubEntries[4].Value.ToString().Equals(String.Empty))
                            filterEntity.Name = slaveValue.SubEntries[4].Value.ToString();

                        filterPdosSettings.FilterSettings.Add(settingsEntity);

                        if (slaveValue.SubEntries[5].ValueAsString.Equals("0"))
                        {
                            // The same formula as for TxPDOs, with base 512 and counting the RxPDO
                            // filters already kept. Example: offset 2 and one earlier RxPDO give
                            // 512 + 2 + 256 = 770.
                            filterPdosSettings.FilterSettings[0].SubEntries[0].Value = 512u + (byte)filterRoot.FilterChildrenCollection[0].FilterSettings[1].SubEntries[0].Value + (uint)(filterRoot.FilterChildrenCollection[2].FilterChildrenCollection.Count * 256);
                            filterPdosSettings.FilterSettings[0].SubEntries[0].ValueAsString = filterPdosSettings.FilterSettings[0].SubEntries[0].Value.ToString();
                        }

                            filterRoot.FilterChildrenCollection[2].FilterChildrenCollection.Add(filterEntity);
                    }

                }

                // Every entry above 0x3000 is treated as a variable.
                if (xmlSetting.Index > 0x3000)
                {
                    var slaveValue = _slave.Entries.FirstOrDefault(s => s.Index == xmlSetting.Index);
                    // A variable is kept only when its Remove, at [2], is "0". Its ParentId comes
                    // from PDO Id at [0], and the (uint) cast needs that value to be parsed as a
                    // uint.
                    if (slaveValue != null && slaveValue.SubEntries[2].ValueAsString.Equals("0"))
                    {
                        var filterEntity = new EcEniSlaveXml.Filter
                        {
                            Id = (uint)(xmlSetting.Index - 0x3000),
                            ParentId = (uint)slaveValue.SubEntries[0].Value,

                        };

                        // Example: 0x3004 gives "Variable 4", unless the user Name at [3]
                        // overrides it below.
                        filterEntity.Name = "Variable " + (filterEntity.Id).ToString();

                        var settingsEntity = new EcEniSlaveXml.Entry
                        {
                            Name = xmlSetting.Name,
                            Index = xmlSetting.Index,
                        };

                        foreach (var subSetting in xmlSetting.SubEntries)
                        {
                            var subEntry = new EcEniSlaveXml.SubEntry
                            {
                                BitSize = subSetting.BitSize,
                                Name = subSetting.Name,
                                Value = subSetting.DefaultValue,
                                EcSubEntry = subSetting,
                                EnumValues = EcEniSlaveXml.ReadEnumValue(subSetting.Enum),
                                ReadOnly = subSetting.Access.Equals("ro"),
                                Type = subSetting.Type,
                                Parent = settingsEntity,
                                Visible = subSetting.Visible
                            };

                            var sVal = _slave.GetValueAsString(subSetting);

                            subEntry.Value = EcEniSlaveXml.ParseValue(subSetting, sVal);
                            subEntry.ValueAsString = sVal;
                            settingsEntity.SubEntries.Add(subEntry);
                        }

                        if (!slaveValue.SubEntries[3].Value.ToString().Equals(String.Empty))
                            filterEntity.Name = slaveValue.SubEntries[3].Value.ToString();

                        // Variables have no Settings child. Their entry sits directly in
                        // FilterSettings[0], where SubEntries[1] is the Type that the size loops
                        // read.
                        filterEntity.FilterSettings.Add(settingsEntity);

                        bool variableAdded = false;

                        // Searches TxPDOs first, then RxPDOs, and stops at the first matching Id.
                        // Because the two Id ranges do not overlap, at most one PDO can match.
                        foreach (EcEniSlaveXml.Filter pdofilter in filterRoot.FilterChildrenCollection[1].FilterChildrenCollection)
                        {
                            if(pdofilter.Id == filterEntity.ParentId)
                            {
                                pdofilter.FilterChildrenCollection.Add(filterEntity);
                                variableAdded = true;
                                break;
                            }
                        }

                        if(!variableAdded)
                        {
                            foreach (EcEniSlaveXml.Filter pdofilter in filterRoot.FilterChildrenCollection[2].FilterChildrenCollection)
                            {
                                if (pdofilter.Id == filterEntity.ParentId)
                                {
                                    pdofilter.FilterChildrenCollection.Add(filterEntity);
                                    variableAdded = true;
                                    break;
                                }
                            }
                        }

                        if (!variableAdded)
                        {
                            // A variable is orphaned if its PDO Id names a removed, missing or
                            // not-yet-seen PDO. Such variables stay out of the PDO sizes and the
                            // init data.
                            entitiesNoParent.Add(filterEntity);
                        }
                    }

                }
            }

            // Replaces both collections wholesale on each call, so filters from an earlier call do
            // not remain.
            _slave.FilterData.FilterCollection = entities;
            _slave.FilterData.NoParentCollection = entitiesNoParent;
            
        }

        /// <summary>
        /// Reads the data when slave is activated.
        /// </summary>
        /// <returns>
        /// Returns <c>true</c> if successful, otherwise <c>false</c>
        /// </returns>
        public override bool ReadAndActivated()
        {
            // Clears both PDO lists first, so each activation rebuilds them. The CAN PDOs 0x1600
            // and 0x1A00 are added before the generic PDOs.
            _slave.Slave.SlaveConfig.Information.InputPdos.Clear();
            _slave.Slave.SlaveConfig.Information.OutputPdos.Clear();

            GenerateCanOpenVarPdos();
            _slave.GeneratePdos(_slave.XmlDataItem);
            _slave.GenerateInitCommands(_slave.XmlDataItem);
            // Runs after GenerateInitCommands, so any 0x8006:00 or 0x8008:00 command left in the
            // list is replaced by the ones built from the current filter tree.
            GenerateCanOpenPdoInitCmds();

            // Always returns true. Failures show up only as exceptions.
            return true;
        }

        /// <summary>
        /// Generates the can open variable pdos.
        /// </summary>
        private void GenerateCanOpenVarPdos()
        {
            // Requires ReadFilterData to have produced the root. Children [1] and [2] are the
            // TxPDOs and RxPDOs filters.
            EcEniSlaveXml.Filter rootFilter = _slave.FilterData.FilterCollection[0];

            if (rootFilter.FilterChildrenCollection[1].FilterChildrenCollection != null)
            {
                // pdoCount advances for every TxPDO filter, including those without variables, so
                // the sub-index reflects the PDO's position in the list. Example: if PDO 1 is
                // empty and PDO 2 has variables, one entry "CAN TxPDO 2" with sub-index 2 is
                // created.
                uint pdoCount = 1;
                foreach (EcEniSlaveXml.Filter pdoFilter in rootFilter.FilterChildrenCollection[1].FilterChildrenCollection)
                {
                    // More than one child means the PDO has at least one variable besides its
                    // Settings child.
                    if (pdoFilter.FilterChildrenCollection.Count > 1)
                    {
                        //Looks for SM3 Exists, if not created it
                        var outputPdos = _slave.Slave.SlaveConfig.Information.OutputPdos;
                        // CAN TxPDOs are collected into the EtherCAT output PDO 0x1600. It is
                        // created the first time it is needed, and every further CAN TxPDO adds
                        // one entry to it.
                        var txPdo = outputPdos.FirstOrDefault(p => p.Index == 0x1600);
                        //Is SM3 defined readd no SM added create one
                        if (txPdo == null)
                        {
                            List<EcInfoSyncManager> lSms = _slave.Slave.SlaveConfig.Information.SyncManagers;
                            var sm = EcInfoSyncManager.LookupFirstOf(lSms, EcSyncManagerType.EOutputs);
                            txPdo = new EcInfoPdo(EcPdoType.EOutput)
                                {
                                    Index = 0x1600,
                                    Name = rootFilter.Name + "_OUT",
                                    Mandatory = true,
                                    Fixed = true
                                };
                            // A sync manager is assigned only when the lookup returns a value
                            // above zero; otherwise Sm stays unset. The sync unit is set only if
                            // one exists for that sync manager.
                            if (sm > 0)
                            {
                                txPdo.Sm = (uint)sm;
                                uint? su = _slave.Slave.SlaveConfig.Information.GetSyncUnitForSm(txPdo.Sm.Value);
                                if (su.HasValue)
                                    txPdo.Su = su;
                            }
                            outputPdos.Add(txPdo);
                        }

                        uint bitSize = 0;
                        // Children are told apart by Name, so any child named Settings is left out
                        // of the size.
                        foreach (EcEniSlaveXml.Filter varFilter in pdoFilter.FilterChildrenCollection)
                        {
                            if(varFilter.Name.Equals("Settings"))
                            {
                                continue;
                            }
                            // Adds the size of each variable type. Example: a BYTE and a UINT32
                            // give 40 bits, which becomes the Datatype "ARRAY [0..4] OF USINT".
                            switch (Convert.ToUInt32(varFilter.FilterSettings[0].SubEntries[1].Value))
                            {
                                case 0:
                                    bitSize += 8;
                                    break;
                                case 1:
                                    bitSize += 16;
                                    break;
                                case 2:
                                    bitSize += 32;
                                    break;
                                case 3:
                                    bitSize += 64;
                                    break;
                            }
                        }

                        // Entries use index 0x7000 with the PDO's list position as sub-index. The
                        // bit length is the sum of the variable sizes.
                        var entry = new EcInfoPdoEntry
                            {
                                BitLen = bitSize,
                                Name = "CAN TxPDO " + pdoCount,
                                Datatype = "ARRAY [0.." + ((bitSize / 8) - 1).ToString() + "] OF USINT",
                                Index = 0x7000,
                                Subindex = pdoCount
                            };
                        txPdo.PdoEntries.Add(entry);
                    }
                    pdoCount++;
                }
            }

            if (rootFilter.FilterChildrenCollection[2].FilterChildrenCollection != null)
            {
                uint pdoCount = 1;
                foreach (EcEniSlaveXml.Filter pdoFilter in rootFilter.FilterChildrenCollection[2].FilterChildrenCollection)
                {
                    if (pdoFilter.FilterChildrenCollection.Count > 1)
                    {
                        //Looks for SM2 Exists, if not created it
                        var inputPdos = _slave.Slave.SlaveConfig.Information.InputPdos;
                        // CAN RxPDOs are collected into the input PDO 0x1A00, which is created the
                        // same way as 0x1600.
                        var rxPdo = inputPdos.FirstOrDefault(p => p.Index == 0x1A00);
                        //Is SM2 defined readd no SM added create one
                        if (rxPdo == null)
                        {
                            List<EcInfoSyncManager> lSms = _slave.Slave.SlaveConfig.Information.SyncManagers;
                            var sm = EcInfoSyncManager.LookupFirstOf(lSms, EcSyncManagerType.EInputs);
                            rxPdo = new EcInfoPdo(EcPdoType.EInput)
                            {
                                Index = 0x1A00,
                                Name = rootFilter.Name + "_IN",
                                Mandatory = true,
                                Fixed = true
                            };
                            if (sm > 0)
                            {
                                rxPdo.Sm = (uint)sm;
                                uint? su = _slave.Slave.SlaveConfig.Information.GetSyncUnitForSm(rxPdo.Sm.Value);
                                if (su.HasValue)
                                    rxPdo.Su = su;
                            }
                            inputPdos.Add(rxPdo);
                        }

                        uint bitSize = 0;
                        foreach (EcEniSlaveXml.Filter varFilter in pdoFilter.FilterChildrenCollection)
                        {
                            if (varFilter.Name.Equals("Settings"))
                            {
                                continue;
                            }
                            switch (Convert.ToUInt32(varFilter.FilterSettings[0].SubEntries[1].Value))
                            {
                                case 0:
                                    bitSize += 8;
                                    break;
                                case 1:
                                    bitSize += 16;
                                    break;
                                case 2:
                                    bitSize += 32;
                                    break;
                                case 3:
                                    bitSize += 64;
                                    break;
                            }
                        }

                        // The input entries use index 0x6000. The Datatype set here is then
                        // overwritten by the branch below.
                        var entry = new EcInfoPdoEntry
                        {
                            BitLen = bitSize,
                            Name = "CAN RxPDO "+ pdoCount,
                            Datatype = "ARRAY [0.." + ((bitSize / 8) - 1).ToString() + "] OF USINT",
                            Index = 0x6000,
                            Subindex = pdoCount
                        };
                        // Example: 16 bits gives [0..1]. 8 bits, or a sum of 0, gives [0..0].
                        if (bitSize > 8) // Assign minimum ARRAY as 1 byte
                        {
                            entry.Datatype = "ARRAY [0.." + ((bitSize / 8) - 1).ToString() + "] OF USINT";
                        }
                        else
                        {
                            entry.Datatype = "ARRAY [0..0] OF USINT";
                        }
                        rxPdo.PdoEntries.Add(entry);
                    }
                    // As on the Tx side, the count also advances for PDOs that have no variables.
                    pdoCount++;
                }
            }
        }

        /// <summary>
        /// Generates the can open pdo init commands.
        /// </summary>
        private void GenerateCanOpenPdoInitCmds()
        {
            EcEniSlaveXml.Filter rootFilter = _slave.FilterData.FilterCollection[0];
            // Removes only the first 0x8006:00 command. The break right after Remove matters,
            // because changing a List during foreach makes the next step of the loop throw.
            foreach (var c in _slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands)
            {
                if (c.Index == 0x8006 && c.SubIndex == 0x0)
                {
                    _slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Remove(c);
                    break;
                }
            }

            // Removes the first 0x8008:00 command in the same way.
            foreach (var c in _slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands)
            {
                if (c.Index == 0x8008 && c.SubIndex == 0x0)
                {
                    _slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Remove(c);
                    break;
                }
            }

            // A complete-access write of the encoded TxPDO table to 0x8006:00, run on the PS
            // transition.
            var txPdoInitCmd = new EcInfoCoEInitCommand
            {
                Fixed = true,
                CompleteAccess = true,
                Ccs = 1,
                Comment = "CAN TxPDO Configuration (8006:00)",
                Index = 0x8006,
                SubIndex = 0x0,
                Transition = new List<EcTransitionType> { EcTransitionType.EPs },
                Data = GetPdoData0X80Xx(rootFilter.FilterChildrenCollection[1].FilterChildrenCollection)
            };
            // With an empty PDO list, the data is just the two-byte count 0. That still passes
            // this check, so the command is added.
            if (txPdoInitCmd.Data != null && txPdoInitCmd.Data.Length != 0)
                _slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Add(txPdoInitCmd);

            // A complete-access write of the encoded RxPDO table to 0x8008:00, also run on the PS
            // transition.
            var rxPdoInitCmd = new EcInfoCoEInitCommand
            {
                Fixed = true,
                CompleteAccess = true,
                Ccs = 1,
                Comment = "CAN RxPDO Configuration (8008:00)",
                Index = 0x8008,
                SubIndex = 0x0,
                Transition = new List<EcTransitionType> { EcTransitionType.EPs },
                Data = GetPdoData0X80Xx(rootFilter.FilterChildrenCollection[2].FilterChildrenCollection)
            };
            if (rxPdoInitCmd.Data != null && rxPdoInitCmd.Data.Length != 0)
                _slave.Slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Add(rxPdoInitCmd);

        }

        /// <summary>
        /// Gets the pdo data as byte array to be using in init group.
        /// </summary>
        /// <param name="pdoList">The pdo list.</param>
        /// <returns></returns>
        private byte[] GetPdoData0X80Xx(List<EcEniSlaveXml.Filter> pdoList)
        {
            // Layout: a UInt16 PDO count, then one 12-byte record per PDO in list order. A PDO
            // with variables writes COB Id (4), Trans. Type (1), byte length (1), zero (2), Event
            // Time (2) and zero (2). A PDO without variables writes 12 zero bytes. Example: three
            // PDOs give 2 + 36 = 38 bytes.
            using (var writer = new BinaryWriter(new MemoryStream()))
            {
                // write number of pdos
                writer.Write(Convert.ToUInt16(pdoList.Count));
                foreach (EcEniSlaveXml.Filter pdoFilter in pdoList)
                {
                    if (pdoFilter.FilterChildrenCollection.Count > 1)
                    {
                        // write COB Id
                        writer.Write((uint)pdoFilter.FilterChildrenCollection[0].FilterSettings[0].SubEntries[0].Value);
                        //write Trans Type
                        writer.Write((byte)pdoFilter.FilterChildrenCollection[0].FilterSettings[0].SubEntries[1].Value);
                        
                        
                        int PdoBitSize = 0;
                        foreach (EcEniSlaveXml.Filter varFilter in pdoFilter.FilterChildrenCollection)
                        {
                            if(varFilter.Name.Equals("Settings"))
                            {
                                continue;
                            }
                            switch (Convert.ToUInt32(varFilter.FilterSettings[0].SubEntries[1].Value))
                            {
                                case 0:
                                    PdoBitSize += 8;
                                    break;
                                case 1:
                                    PdoBitSize += 16;
                                    break;
                                case 2:
                                    PdoBitSize += 32;
                                    break;
                                case 3:
                                    PdoBitSize += 64;
                                    break;
                            }
                        }
                        // Rounds up to whole bytes. Example: 40 bits becomes 5 bytes.
                        int PdoByteSize = PdoBitSize / 8;
                        if (PdoBitSize % 8 != 0) PdoByteSize++;

                        // The byte count must fit in one byte, since Convert.ToByte throws above
                        // 255. For example, 32 UINT64 variables make 256 bytes.
                        writer.Write(Convert.ToByte(PdoByteSize));
                        writer.Write((ushort)0);
                        // write event time
                        writer.Write((ushort)pdoFilter.FilterChildrenCollection[0].FilterSettings[0].SubEntries[2].Value);
                        writer.Write((ushort)0);
                    }
                    else
                    {
                        // write 0
                        writer.Write(Convert.ToUInt32(0));
                        // write 0
                        writer.Write(Convert.ToUInt32(0));
                        // write 0
                        writer.Write(Convert.ToUInt32(0));
                    }
                }
                if (writer.BaseStream.Length == 0)
                    return null;
                // ToArray returns the whole stream content whatever the current position.
                return ((MemoryStream)writer.BaseStream).ToArray();
            }
        }
        #endregion Public Methods

        #region Members
        /// <summary>
        /// Slave instance reference
        /// </summary>
        private readonly EcEniSlaveXml _slave;
        #endregion Members
    }
}
