/*
 * Describes slaves through embedded XML descriptions instead of their own device data and turns
 * those descriptions into CoE init commands and PDOs on the slave's config. XmlData parses each
 * embedded resource into an Item that holds devices, a dictionary, init commands, PDOs and
 * modules. The constructor finds the Item whose device matches the slave, and Create attaches a
 * type-specific XmlSlave helper. User edits are kept as strings in Values, keyed by object index
 * and sub-entry position. Read asks the helper to reload and clears the cached Entries,
 * slot/module data and filter data, so the next access rebuilds them from the Item plus Values.
 * The Generate, Remove and Merge methods then write the resulting init commands and PDO lists into
 * the slave's SlaveConfig.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

namespace EcEniEngine
{
    /// <summary>
    /// Class to interact with the xml based slaves.
    /// </summary>
    public class EcEniSlaveXml
    {
        /// <summary>
        /// The slave this wrapper configures; its Features, SlaveConfig, PdosData and Device are
        /// read and changed by the methods below.
        /// </summary>
        private readonly EcEniSlave _slave;

        /// <summary>
        /// Lazily built view of the dictionary plus the current Values; Read sets it back to null
        /// so the next access of Entries rebuilds it.
        /// </summary>
        private List<Entry> _entries;
        /// <summary>
        /// Type-specific helper chosen by Create from XmlDataItem.Type; it stays null for any other
        /// type, and then Read, SlotModData and FilterData fall back to empty results.
        /// </summary>
        private XmlSlave _xmlSlave;

        /// <summary>
        /// Cached slot/module data, created on first access of SlotModData and cleared again by
        /// Read.
        /// </summary>
        private XmlSlotMod _slotModData;

        /// <summary>
        /// Cached filter data, created on first access of FilterData and cleared again by Read.
        /// </summary>
        private XmlFilter _filterData;

        /// <summary>
        /// True only when the constructor found an XML Item for the slave.
        /// </summary>
        public bool IsSupported { get; private set; }

        /// <summary>
        /// Name of the device entry in the XML Item that matched the slave; it stays null when
        /// IsSupported is false.
        /// </summary>
        public string TabName { get; private set; }

        public List<Entry> Entries
        {
            get
            {
                // Builds the list on first use, and later calls return the same list until Read
                // resets the field. After a Write with skipUpdateDependencies, SubEntry.Value
                // therefore still shows the value parsed before that write.
                return _entries ?? (_entries = ReadEntries());
            }
        }

        /// <summary>
        /// User-set values as strings, keyed like "0x8000:02" (the object index as four hex digits
        /// and the sub-entry position as two); a missing key means the XML default applies.
        /// </summary>
        public Dictionary<string, string> Values { get; private set; }

        /// <summary>
        /// Flag if slave supports the activate feature
        /// </summary>
        public bool IsActivated
        {
            // Delegates to the helper, and is false whenever no helper was chosen.
            get { return _xmlSlave != null && _xmlSlave.IsActivated(); }
        }

        /// <summary>
        /// List with all supported features of the slaves
        /// </summary>
        public List<EFeature> Features { get; set; }

        internal EcEniSlave Slave
        {
            get { return _slave; }
        }

        /// <summary>
        /// Item returned by XmlData.GetItem for this slave; the constructor points XmlDataItem at
        /// this same object.
        /// </summary>
        internal XmlData.Item XmlDataItemOrg { get; set; }
        internal XmlData.Item XmlDataItem { get; set; }

        /// <summary>
        /// Checks if selected feature is supported for the current slave
        /// </summary>
        /// <param name="feature">selected feature to ask for</param>
        /// <returns>true if feature is supported, otherwise false</returns>
        public bool IsFeatureSupported(EFeature feature)
        {
            // Linear scan of Features, which only Read fills; before the first Read the list is
            // empty, so every feature reports unsupported.
            return Features.Any(f => f == feature);
        }

        public XmlSlotMod SlotModData
        {
            get
            {
                // The field is set before the helper is asked to read, so any access of
                // SlotModData during that read returns this same object instead of creating
                // another.
                if (_slotModData == null)
                {
                    _slotModData = new XmlSlotMod();
                    if (_xmlSlave != null)
                        _xmlSlave.ReadSlotModData();
                }
                return _slotModData;
            }

        }

        public XmlFilter FilterData
        {
            get
            {
                if (_filterData == null)
                {
                    // As with SlotModData, the empty container is stored first, so an access of
                    // FilterData during the helper's read returns this same object.
                    _filterData = new XmlFilter();
                    if (_xmlSlave != null)
                        _xmlSlave.ReadFilterData();
                }
                return _filterData;
            }
        }

        /// <summary>
        /// Protected so that instances come from Create, which also attaches the type helper. When
        /// no matching Item exists, IsSupported stays false and TabName and XmlDataItem stay null.
        /// </summary>
        protected EcEniSlaveXml(EcEniSlave slave)
        {
            Features = new List<EFeature>();
            _slave = slave;
            Values = new Dictionary<string, string>();

            // GetItem returns null for an empty slave type and for a vendor, product and revision
            // combination that no embedded description lists.
            XmlDataItemOrg = XmlData.GetItem(_slave);
            if (XmlDataItemOrg != null)
            {
                XmlDataItem = XmlDataItemOrg;

                IsSupported = true;
                // GetItem only returns an Item whose GetDevice matched this slave, so this lookup
                // finds that device again and Name can be read.
                TabName = XmlDataItem.GetDevice(_slave).Name;

                // remove PDO upload feature if needed (e.g. for EL6751, EL6731)
                if (_slave.Features.Contains(EcEniSlave.EFeature.ECoePdoUpload) && XmlDataItem.General.DeactivatePdoUpload)
                    _slave.Features.Remove(EcEniSlave.EFeature.ECoePdoUpload);
            }
        }

        /// <summary>
        /// Creates a new EcEniSlaveXml instance.
        /// </summary>
        public static EcEniSlaveXml Create(EcEniSlave slave)
        {
            // When AssertArgument returns true for this condition, Create returns null instead of
            // an instance.
            if (EcResources.Logger.InternalError.AssertArgument(slave != null, "EcEniSlaveXml: slave is null!")) return null;

            var eniSlaveXml = new EcEniSlaveXml(slave);

            // The comparisons are exact and case-sensitive, and each one tests a single resource
            // name; an Item whose Type matches none of them leaves _xmlSlave null.
            if (eniSlaveXml.XmlDataItem != null)
            {
                if (eniSlaveXml.XmlDataItem.Type.Equals("BK1120")) eniSlaveXml._xmlSlave = new EcEniSlaveXmlBk1120(eniSlaveXml);
                if (eniSlaveXml.XmlDataItem.Type.Equals("EL6224")) eniSlaveXml._xmlSlave = new EcEniSlaveXmlEl6224(eniSlaveXml);
                if (eniSlaveXml.XmlDataItem.Type.Equals("EL6751")) eniSlaveXml._xmlSlave = new EcEniSlaveXmlEl6751(eniSlaveXml);
                if (eniSlaveXml.XmlDataItem.Type.Equals("EL6751-0010")) eniSlaveXml._xmlSlave = new EcEniSlaveXmlEl67510010(eniSlaveXml);
                if (eniSlaveXml.XmlDataItem.Type.Equals("EL6631-0010")) eniSlaveXml._xmlSlave = new EcEniSlaveXmlEl66310010(eniSlaveXml);
                if (eniSlaveXml.XmlDataItem.Type.Equals("EL6731")) eniSlaveXml._xmlSlave = new EcEniSlaveXmlEl6731(eniSlaveXml);
                if (eniSlaveXml.XmlDataItem.Type.Equals("EL6731-0010")) eniSlaveXml._xmlSlave = new EcEniSlaveXmlEl67310010(eniSlaveXml);
            }

            return eniSlaveXml;
        }

        /// <summary>
        /// Replaces all current Values with the key/value pairs of src. Cached Entries, Features
        /// and any generated commands or PDOs are not touched, so they keep the old values until
        /// Read runs.
        /// </summary>
        public void Copy(EcEniSlaveXml src)
        {
            Values.Clear();
            foreach (var kvp in src.Values)
            {
                Values.Add(kvp.Key, kvp.Value);
            }
        }

        /// <summary>
        /// Turns each input module of the Item into a data type whose bit size is eight times the
        /// module's byte size; for example, Size 4 gives BitSize 32. Output and in/out modules are
        /// ignored.
        /// </summary>
        public List<EcEniSlaveCoe.OdDataType> GetDataTypes()
        {
            var result = new List<EcEniSlaveCoe.OdDataType>();
            foreach (var module in XmlDataItem.Modules)
            {
                if (module.Type != XmlData.Module.EType.EIn) continue;
                var odDataType = new EcEniSlaveCoe.OdDataType { BitSize = module.Size * 8, Name = module.Name };
                result.Add(odDataType);
            }
            // When there are no input modules, the default CoE data type list is returned instead
            // of an empty list.
            return result.Count > 0 ? result : EcEniSlaveCoe.OdDataType.BuildListWithDefaultDataTypes();
        }

        /// <summary>
        /// Rebuilds Features and the cached views through the helper. It returns true with an empty
        /// feature list when there is no helper or no Item. It returns false when the helper's Read
        /// fails, in which case the caches are left as they were. It also returns false when
        /// ReadAndActivated fails, but by then the caches have already been cleared.
        /// </summary>
        public bool Read()
        {
            // read list of supported features
            Features.Clear();
            // This is checked before the Item, so a supported slave of a type with no helper also
            // ends up with no features.
            if (_xmlSlave == null) return true;
            // Past this point the 16-bit alignment flag is added before the helper reads, so
            // anything that runs during that read already sees it through IsFeatureSupported.
            if (XmlDataItem == null) return true;

            // variables align 16bit feature
            if (XmlDataItem.General.VariablesAlign16Bit) Features.Add(EFeature.EVariablesAligment16Bit);

            // read slave
            if (!_xmlSlave.Read()) return false;

            // reset cached entries
            _entries = null;
            // Entries, slot/module data and filter data are then rebuilt lazily from the state the
            // helper just read.
            _slotModData = null;
            _filterData = null;

            // check if slave supports activation feature
            if (_xmlSlave.IsActivated())
            {
                // Second pass for activated slaves. If it fails, Read returns false after the
                // caches above were already cleared.
                if (!_xmlSlave.ReadAndActivated()) return false;

                // update slave dependencies once again
                _slave.Device.UpdateDependenciesNeededAgain = true;
            }

            return true;
        }

        /// <summary>
        /// Walks XmlDataItem.Dictionary in order and mirrors each entry and sub-entry, taking each
        /// value from Values if it is set and from the XML default otherwise. Value holds the
        /// parsed CLR value and ValueAsString the raw string; for example, a UINT16 sub-entry with
        /// a stored "300" gets Value (ushort)300 and ValueAsString "300". Without an Item the
        /// result is an empty list.
        /// </summary>
        private List<Entry> ReadEntries()
        {
            var result = new List<Entry>();
            if (XmlDataItem == null) return result;

            foreach (var dicEntry in XmlDataItem.Dictionary)
            {
                // EcEntry and EcSubEntry keep the XML objects, which later code casts back to
                // build keys into Values.
                var entry = new Entry { Parent = this, Index = dicEntry.Index, Name = dicEntry.Name, Visible = dicEntry.Visible, EcEntry = dicEntry };
                foreach (var dicSubEntry in dicEntry.SubEntries)
                {
                    // create entry and add it to sub entries
                    var subEntry = new SubEntry();
                    subEntry.Parent = entry;
                    subEntry.EcSubEntry = dicSubEntry;
                    subEntry.Name = dicSubEntry.Name;
                    subEntry.Type = dicSubEntry.Type;
                    subEntry.BitSize = dicSubEntry.BitSize;
                    // Only the exact access string "ro" marks a sub-entry read-only; any other
                    // string leaves it writable.
                    subEntry.ReadOnly = dicSubEntry.Access.Equals("ro");
                    string rawvalue = GetValueAsString(dicSubEntry);
                    // Parsing follows the sub-entry's type, and text that fails to parse becomes
                    // zero of that type.
                    subEntry.Value = ParseValue(dicSubEntry, rawvalue);
                    subEntry.ValueAsString = rawvalue;
                    subEntry.DefaultValue = dicSubEntry.DefaultValue;
                    // A null enum string yields an empty list rather than null, so callers can
                    // test Count.
                    subEntry.EnumValues = ReadEnumValue(dicSubEntry.Enum);
                    subEntry.Visible = dicSubEntry.Visible;
                    entry.SubEntries.Add(subEntry);
                }
                result.Add(entry);
            }

            return result;
        }

        /// <summary>
        /// Opens the file and reports whether its root element is named IODevice. Any exception
        /// while opening or reading, such as a missing file or malformed XML, makes it return
        /// false.
        /// </summary>
        public static bool IsIoddFile(string file)
        {
            try
            {
                using (Stream stream = File.OpenRead(file))
                {
                    XmlReader reader = XmlTextReader.Create(new StreamReader(stream));
                    // MoveToContent skips the declaration, comments and whitespace, so the reader
                    // then sits on the root element.
                    reader.MoveToContent();

                    // older iodd files doesn't have a namespace
                    if (reader.Name.Equals("IODevice")) return true;
                    return false;
                }
            }
            catch (Exception)
            {
            }
            return false;
        }

        /// <param name="skipUpdateDependencies">set to true to improve performance if Write should be called very often after eachother</param>
        public bool Write(uint index, uint subIndex, object newValue, bool skipUpdateDependencies = false)
        {
            // Finds the first entry with this index that also has more than subIndex sub-entries.
            // An entry with the right index but too few sub-entries is passed over, and the search
            // goes on. subIndex is a position in the sub-entry list, so 2 selects the third
            // sub-entry. Returns false when nothing matches.
            foreach (var entry in Entries)
            {
                if (entry.Index != index) continue;
                if (entry.SubEntries.Count > subIndex)
                {
                    // The cast to int is safe here because the count check above has already
                    // bounded subIndex.
                    return Write(entry.SubEntries[(int)subIndex], newValue, skipUpdateDependencies);
                }
            }
            return false;
        }

        /// <param name="skipUpdateDependencies">set to true to improve performance if Write should be called very often after eachother</param>
        public bool Write(SubEntry subEntry, object newValue, bool skipUpdateDependencies = false)
        {
            // Stores the string form of newValue in Values, so newValue must not be null. Unless
            // skipUpdateDependencies is set, Read then rebuilds the features and clears the cached
            // views, and the device recomputes its dependencies. With the flag set, only Values
            // changes. Always returns true.
            SetValueAsString((XmlData.DictionarySubEntry)subEntry.EcSubEntry, newValue.ToString());

            // update dependencies
            if(skipUpdateDependencies) return true;
            // Read's result is not checked; the write counts as done once the value is stored.
            Read();
            _slave.Device.UpdateDependencies();
            return true;
        }

        /// <summary>
        /// Splits a list such as "0=Off;1=On" into pairs, giving Name "Off" with Value "0" and Name
        /// "On" with Value "1"; both sides are trimmed. The result keeps the order of the string,
        /// and GenerateInitCommands uses that order as the position of a choice.
        /// </summary>
        internal static List<EnumEntry> ReadEnumValue(string enumValue)
        {
            var result = new List<EnumEntry>();
            if (enumValue == null) return result;

            string[] values = enumValue.Split(';');
            if (values.Length == 0) return result;

            foreach (var s in values)
            {
                string[] s2 = s.Split('=');
                // A part with no '=' or with more than one, such as "a" or "1=a=b", is skipped.
                if (s2.Length != 2) continue;
                var item = new EnumEntry { Name = s2[1].Trim(), Value = s2[0].Trim() };
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Builds the Values key from the parent entry's index and the sub-entry's position in the
        /// parent's list, not from a stored sub-index. For example, index 0x8000 and the third
        /// sub-entry give "0x8000:02". IndexOf compares references, so Parent must point at the
        /// list that holds this very object.
        /// </summary>
        private static string SubEntryToKey(XmlData.DictionarySubEntry subEntry)
        {
            return string.Format("0x{0:X4}:{1:X2}", subEntry.Parent.Index, subEntry.Parent.SubEntries.IndexOf(subEntry));
        }

        /// <summary>
        /// Returns the stored override when one exists, and otherwise the XML default, which is
        /// null if the sub-entry had no value element.
        /// </summary>
        internal string GetValueAsString(XmlData.DictionarySubEntry subEntry)
        {
            string x = SubEntryToKey(subEntry);
            return Values.ContainsKey(x) ? Values[x] : subEntry.DefaultValue;
        }

        /// <summary>
        /// Inserts or overwrites the override for this sub-entry without checking newValue against
        /// the type.
        /// </summary>
        internal void SetValueAsString(XmlData.DictionarySubEntry subEntry, string newValue)
        {
            string x = SubEntryToKey(subEntry);
            if (Values.ContainsKey(x))
                Values[x] = newValue;
            else
                Values.Add(x, newValue);
        }

        /// <summary>
        /// Maps the XML type name to a boxed CLR value. BOOL, UINT8_ENUM and INT32 give int; BYTE
        /// and UINT8 give byte; UINT16 gives ushort; UINT32 gives uint; UINT64 gives ulong; SBYTE
        /// gives sbyte; SHORT gives short; INT64 gives long. Comparisons are exact, and Type must
        /// be non-null.
        /// </summary>
        internal static object ParseValue(XmlData.DictionarySubEntry subEntry, string value)
        {
            string type = subEntry.Type;
            if (type.Equals("BOOL"))
            {
                int i;
                // A failed or out-of-range parse gives zero of the branch's type; for example,
                // UINT8 with "300" gives (byte)0 and BOOL with "true" gives 0.
                return int.TryParse(value, out i) ? i : 0;
            }
            if (type.Equals("BYTE"))
            {
                byte b;
                return byte.TryParse(value, out b) ? b : (byte)0;
            }
            if (type.Equals("UINT8"))
            {
                byte b;
                return byte.TryParse(value, out b) ? b : (byte)0;
            }
            if (type.Equals("UINT8_ENUM"))
            {
                int b;
                return int.TryParse(value, out b) ? b : 0;
            }
            if (type.Equals("UINT16"))
            {
                ushort s;
                return ushort.TryParse(value, out s) ? s : (ushort)0;
            }
            if (type.Equals("UINT32"))
            {
                uint ui;
                return uint.TryParse(value, out ui) ? ui : (uint)0;
            }
            if (type.Equals("UINT64"))
            {
                ulong l;
                return ulong.TryParse(value, out l) ? l : (ulong)0;
            }
            if (type.Equals("SBYTE"))
            {
                sbyte b;
                return sbyte.TryParse(value, out b) ? b : (sbyte)0;
            }
            if (type.Equals("SHORT"))
            {
                short s;
                return short.TryParse(value, out s) ? s : (short)0;
            }
            if (type.Equals("INT32"))
            {
                int i;
                return int.TryParse(value, out i) ? i : 0;
            }
            if (type.Equals("INT64"))
            {
                long l;
                return long.TryParse(value, out l) ? l : (long)0;
            }
            // Any other type name, such as an OCTET_STRING type, returns the string unchanged.
            return value;
        }

        /// <summary>
        /// Returns the XML sub-entry behind the first sub-entry in Entries whose name equals name,
        /// searching the entries in order. A null or empty name, or no match, gives null.
        /// </summary>
        internal XmlData.DictionarySubEntry GetDictionarySubEntry(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;

            foreach (var entry in Entries)
            {
                var subEntry = entry.SubEntries.Find((e) => e.Name == name);
                if (subEntry == null) continue;
                return (XmlData.DictionarySubEntry)subEntry.EcSubEntry;
            }
            return null;
        }

        /// <summary>
        /// Replaces the slave's CoE init commands for this Item in three steps. First it builds the
        /// new commands, then it removes every existing command whose index and sub-index match an
        /// XML init command, and then it appends the new ones. A command whose data came out empty
        /// is not generated, but its old counterpart is still removed.
        /// </summary>
        internal void GenerateInitCommands(EcEniSlaveXml.XmlData.Item item)
        {
            // generate new init commands
            var generatedInitCmds = new List<EcInfoCoEInitCommand>();
            GenerateInitCommands(item, generatedInitCmds);

            // remove all init commands which can be generated
            RemoveInitCommands(item);

            // add new generated init commands to the list
            AddGeneratedInitCommands(generatedInitCmds);
        }

        /// <summary>
        /// For each XML init command this removes at most one entry from the slave's list: the
        /// first one with the same index and sub-index.
        /// </summary>
        internal void RemoveInitCommands(EcEniSlaveXml.XmlData.Item item)
        {
            foreach (var initCmd in item.InitCmds)
            {
                foreach (var initCmdEc in _slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands)
                {
                    if (initCmdEc.Index != initCmd.Index || initCmdEc.SubIndex != initCmd.SubIndex) continue;
                    // Breaking right after Remove leaves the inner foreach before its enumerator
                    // advances over the changed list, which would throw.
                    _slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Remove(initCmdEc);
                    break;
                }
            }
        }

        /// <summary>
        /// Removes only the first command with this index and sub-index; any further duplicates
        /// stay.
        /// </summary>
        internal void RemoveInitCommandsForInterface(uint index, uint subindex)
        {
            foreach (var initCmdEc in _slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands)
            {
                if (initCmdEc.Index != index || initCmdEc.SubIndex != subindex) continue;
                _slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Remove(initCmdEc);
                break;
            }
        }

        /// <summary>
        /// Empties the slave's whole CoE init command list, including commands that the XML does
        /// not describe.
        /// </summary>
        internal void RemoveAllInitCommands()
        {
            _slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.Clear();
        }

        /// <summary>
        /// Appends without checking for duplicates, so any old command for the same object stays
        /// unless it was removed first.
        /// </summary>
        internal void AddGeneratedInitCommands(List<EcInfoCoEInitCommand> initCmds)
        {
            _slave.SlaveConfig.Information.Mailbox.CoE.CoEInitCommands.AddRange(initCmds);
        }

        /// <summary>
        /// Turns each XML init command into a fixed CoE init command with Ccs 1, transition EPs and
        /// the XML's complete-access flag. Its data is the concatenation of its values in order. A
        /// value that starts with object@ followed by an index and a sub-index is replaced by the
        /// encoded current value of that dictionary sub-entry. Any other value is converted as a
        /// byte string by EcTypeConverter.
        /// </summary>
        internal void GenerateInitCommands(XmlData.Item item, List<EcInfoCoEInitCommand> initCmds)
        {
            foreach (var initCmd in item.InitCmds)
            {
                var initCmdEc = new EcInfoCoEInitCommand
                                                {
                                                    Fixed = true,
                                                    Ccs = 1,
                                                    CompleteAccess = initCmd.CompleteAccess,
                                                    Comment = initCmd.Comment,
                                                    Index = initCmd.Index,
                                                    SubIndex = initCmd.SubIndex,
                                                    Transition = new List<EcTransitionType> { EcTransitionType.EPs }
                                                };
                using (var writer = new BinaryWriter(new MemoryStream()))
                {
                    foreach (string initCmdValue in initCmd.Values)
                    {
                        // Starts empty, so a value that cannot be resolved adds no bytes.
                        byte[] newData = new byte[0];
                        string val = initCmdValue;
                        if (val.StartsWith("object@"))
                        {
                            // The reference must split on ':' into exactly two parts. The index
                            // part is read as hex and the sub-index part with ParseUint, and a
                            // result of uint.MaxValue from either one skips the value.
                            string[] indices = val.Replace("object@", "").Split(':');
                            if (indices.Length != 2) continue;
                            uint index = EcXmlUtility.ParseHexInt(indices[0]);
                            uint subIndex = EcXmlUtility.ParseUint(indices[1]);
                            if (index == uint.MaxValue || subIndex == uint.MaxValue) continue;
                            // Only the first entry with the referenced index is used. The break
                            // below ends the search whether or not its sub-entry list is long
                            // enough.
                            foreach (var entry in Entries)
                            {
                                if (entry.Index != index) continue;
                                if (entry.SubEntries.Count > subIndex)
                                {
                                    // Reads the current override or default string. An empty
                                    // string skips this entry through continue, so the value adds
                                    // no bytes unless a later entry has the same index.
                                    string value = GetValueAsString((XmlData.DictionarySubEntry)entry.SubEntries[(int)subIndex].EcSubEntry);
                                    if (value.Length == 0) continue;
                                    switch (entry.SubEntries[(int)subIndex].Type)
                                    {
                                        case "UINT8":
                                            // Goes through a short and then keeps one byte; on a
                                            // little-endian host the value "5" gives {05, 00} and
                                            // then {05}.
                                            newData = BitConverter.GetBytes((short)Convert.ToByte(value));
                                            Array.Resize(ref newData, 1);
                                            break;
                                        case "UINT16":
                                            // Gives two bytes in host order; for example, "258"
                                            // gives {02, 01} on a little-endian host.
                                            newData = BitConverter.GetBytes(Convert.ToUInt16(value));
                                            break;
                                        case "UINT32":
                                            // Gives four bytes. Because the string is converted
                                            // with ToInt32, it must fit the signed 32-bit range,
                                            // or Convert throws.
                                            newData = BitConverter.GetBytes(Convert.ToInt32(value));
                                            break;
                                        default:
                                            // Octet string types take the stored string as a byte
                                            // string.
                                            if (entry.SubEntries[(int)subIndex].Type.StartsWith("OCTET_STRING"))
                                                newData = EcTypeConverter.ConvertStringToByteArray(value);
                                            // For sub-entries with enum choices, the parsed Value
                                            // from the cached Entries is used as a position in
                                            // EnumValues, and that choice's Value string is
                                            // encoded instead. With "0=Off;1=On" and Value 1, the
                                            // text "1" is encoded. A position at or past the end
                                            // of the list leaves newData as it was.
                                            if (entry.SubEntries[(int)subIndex].EnumValues != null && entry.SubEntries[(int)subIndex].EnumValues.Count > 0)
                                            {
                                                var ii = Convert.ToInt32(entry.SubEntries[(int)subIndex].Value);
                                                if (ii < entry.SubEntries[(int)subIndex].EnumValues.Count)
                                                {
                                                    switch (entry.SubEntries[(int)subIndex].Type)
                                                    {
                                                        // BOOL, BYTE, SBYTE and UINT8_ENUM all end as a
                                                        // single byte after the resize, while INT32 and
                                                        // UINT32 keep four bytes.
                                                        case "BOOL":
                                                            newData = BitConverter.GetBytes((short)Convert.ToByte(entry.SubEntries[(int)subIndex].EnumValues[ii].Value));
                                                            Array.Resize(ref newData, 1);
                                                            break;
                                                        case "BYTE":
                                                            newData = BitConverter.GetBytes((short)Convert.ToByte(entry.SubEntries[(int)subIndex].EnumValues[ii].Value));
                                                            Array.Resize(ref newData, 1);
                                                            break;
                                                        case "SBYTE":
                                                            newData = BitConverter.GetBytes((short)Convert.ToSByte(entry.SubEntries[(int)subIndex].EnumValues[ii].Value));
                                                            Array.Resize(ref newData, 1);
                                                            break;
                                                        case "INT32":
                                                            newData = BitConverter.GetBytes(Convert.ToInt32(entry.SubEntries[(int)subIndex].EnumValues[ii].Value));
                                                            break;
                                                        case "UINT8_ENUM":
                                                            newData = BitConverter.GetBytes(Convert.ToInt32(entry.SubEntries[(int)subIndex].EnumValues[ii].Value));
                                                            Array.Resize(ref newData, 1);
                                                            break;
                                                        case "UINT32":
                                                            newData = BitConverter.GetBytes(Convert.ToUInt32(entry.SubEntries[(int)subIndex].EnumValues[ii].Value));
                                                            break;
                                                    }
                                                }
                                            }
                                            break;
                                    }
                                }
                                // Reached for the first entry with a matching index, so later
                                // entries with the same index are not looked at.
                                break;
                            }
                        }
                        else
                        {
                            // Literal values are converted directly, without looking at the
                            // dictionary.
                            newData = EcTypeConverter.ConvertStringToByteArray(val);
                        }

                        // A null from the converter is skipped, so it adds nothing to the stream.
                        if (newData != null) writer.Write(newData);
                    }

                    // The bytes of all the values are laid end to end in the order of
                    // initCmd.Values, with nothing between them.
                    initCmdEc.Data = ((MemoryStream)writer.BaseStream).ToArray();
                }
                // Empty data means that no value produced bytes, and such a command is dropped.
                if(initCmdEc.Data != null && initCmdEc.Data.Length > 0)
                    initCmds.Add(initCmdEc);
            }
        }

        /// <summary>
        /// Uses the same search rule as Write: the first entry with the index and enough
        /// sub-entries. Returns null when none matches, and the XML default when no override
        /// exists.
        /// </summary>
        internal string FindValue(uint index, uint subIndex)
        {
            foreach (var entry in Entries)
            {
                if (entry.Index != index) continue;
                if (entry.SubEntries.Count > subIndex)
                {
                    return GetValueAsString((XmlData.DictionarySubEntry)entry.SubEntries[(int)subIndex].EcSubEntry);
                }
            }
            return null;
        }

        /// <summary>
        /// Like FindValue, but walks the Item's dictionary directly, so it does not build or use
        /// the cached Entries. XmlDataItem must not be null.
        /// </summary>
        internal string FindValueByDictionary(uint index, uint subIndex)
        {
            foreach (var entry in XmlDataItem.Dictionary)
            {
                if (entry.Index != index) continue;
                if (entry.SubEntries.Count > subIndex)
                    return GetValueAsString(entry.SubEntries[(int)subIndex]);
            }
            return null;
        }

        /// <summary>
        /// True only for an explicit override in Values, even one equal to the default. A sub-entry
        /// that uses its XML default returns false, and so does an unknown index or position.
        /// </summary>
        public bool IsValueSet(uint index, uint subIndex)
        {
            foreach (var entry in Entries)
            {
                if (entry.Index != index) continue;
                if (entry.SubEntries.Count > subIndex)
                {
                    var dicSubEntry = (XmlData.DictionarySubEntry)entry.SubEntries[(int)subIndex].EcSubEntry;
                    string key = SubEntryToKey(dicSubEntry);
                    return Values.ContainsKey(key);
                }
            }
            return false;
        }

        /// <summary>
        /// Works on the PDO pair of a port: portNr 1 uses 0x1A00 and 0x1600, and portNr 3 uses
        /// 0x1A02 and 0x1602. Each PDO that is found is passed to PdosData.Write with an empty
        /// entry list, and a missing PDO is skipped.
        /// </summary>
        internal void ClearPdoEntries(int portNr)
        {
            // clear pdo entry
            var pdo = _slave.PdosData.Pdos.FirstOrDefault((p) => p.Index == 0x1A00 + (portNr - 1));
            if (pdo != null)
            {
                // ToList makes a new list, so clearing it leaves pdo.PdoEntries itself unchanged
                // until Write acts on it.
                var oldPdoEntries = pdo.PdoEntries.ToList();
                oldPdoEntries.Clear();
                _slave.PdosData.Write(pdo, null, oldPdoEntries, false);
            }

            // The output-side PDO is handled the same way, independently of whether the input-side
            // one existed.
            pdo = _slave.PdosData.Pdos.FirstOrDefault((p) => p.Index == 0x1600 + (portNr - 1));
            if (pdo != null)
            {
                var oldPdoEntries = pdo.PdoEntries.ToList();
                oldPdoEntries.Clear();
                _slave.PdosData.Write(pdo, null, oldPdoEntries, false);
            }
        }

        /// <summary>
        /// Compares two lists by concatenating one string per command in list order, so the same
        /// commands in a different order count as different. Only the index, sub-index, comment and
        /// data go into the string; the flags, Ccs and transitions are ignored.
        /// </summary>
        internal static bool InitCmdsEquals(List<EcInfoCoEInitCommand> initCmds1, List<EcInfoCoEInitCommand> initCmds2)
        {
            string hash1 = initCmds1.Aggregate("", (current, initCmd) => current + InitCmdToHash(initCmd));
            string hash2 = initCmds2.Aggregate("", (current, initCmd) => current + InitCmdToHash(initCmd));
            return hash1.Equals(hash2);
        }

        /// <summary>
        /// The index and sub-index are appended in decimal without a separator, followed by the
        /// comment and the data as text from EcTypeConverter.
        /// </summary>
        private static string InitCmdToHash(EcInfoCoEInitCommand initCmd)
        {
            string hash = "";
            hash += initCmd.Index;
            hash += initCmd.SubIndex;
            hash += initCmd.Comment;
            hash += EcTypeConverter.ConvertByteArrayToString(initCmd.Data);
            return hash;
        }

        /// <summary>
        /// Compares in list order through per-PDO strings. Entry names and comments are left out,
        /// so PDOs whose entries were only renamed still compare equal.
        /// </summary>
        internal static bool PdosEquals(List<EcInfoPdo> pdos1, List<EcInfoPdo> pdos2)
        {
            string hash1 = pdos1.Aggregate("", (current, pdo) => current + PdoToHash(pdo));
            string hash2 = pdos2.Aggregate("", (current, pdo) => current + PdoToHash(pdo));
            return hash1.Equals(hash2);
        }

        private static string PdoToHash(EcInfoPdo pdo)
        {
            string hash = "";
            hash += pdo.Index;
            // A null flag is written as "(null)", so it differs from false.
            hash += pdo.Mandatory.HasValue ? pdo.Mandatory.Value.ToString() : "(null)";
            hash += pdo.Virtual.HasValue ? pdo.Virtual.Value.ToString() : "(null)";
            foreach (var pdoEntry in pdo.PdoEntries)
            {
                hash += pdoEntry.Index;
                hash += pdoEntry.Subindex;
                hash += pdoEntry.BitLen;
            }
            return hash;
        }

        /// <summary>
        /// Builds PDOs from the Item and adds those whose index is not yet in the target list,
        /// leaving PDOs that are already there untouched. The Settings lists are the target unless
        /// the slave supports EMdp, in which case the Information lists are used.
        /// </summary>
        internal void GeneratePdos(EcEniSlaveXml.XmlData.Item item)
        {
            var generatedPdos = new List<EcInfoPdo>();
            GeneratePdos(item, generatedPdos);

            // Add pdos, which haven't been imported
            foreach (var pdo in generatedPdos)
            {
                // Direction picks the list: output PDOs go to the output list and every other type
                // goes to the input list.
                var listPdos = pdo.Type == EcPdoType.EOutput ? _slave.SlaveConfig.Settings.OutputPdos : _slave.SlaveConfig.Settings.InputPdos;

                // For PDO Assigment use information tag
                if(_slave.IsSupported(EcEniSlave.EFeature.EMdp))
                    listPdos = pdo.Type == EcPdoType.EOutput ? _slave.SlaveConfig.Information.OutputPdos : _slave.SlaveConfig.Information.InputPdos;

                // The index alone decides, so an existing PDO with the same index keeps its old
                // entries.
                if (listPdos.Any((p) => p.Index == pdo.Index)) continue;
                listPdos.Add(pdo);
            }
        }

        /// <summary>
        /// Carries user-facing data over from old PDOs to newly generated ones with the same index.
        /// For each old entry that has a generated counterpart with the same index and sub-index,
        /// it copies the name, comment, custom variable name, root name and sort order, and appends
        /// the matching alias from aliasOrg to alias.
        /// </summary>
        internal static void MergeGeneratedPdos(List<EcInfoPdo> pdosOrg, List<EcInfoPdo> pdos, List<EcConfigVariableAlias> aliasOrg, List<EcConfigVariableAlias> alias)
        {
            // Merge old default pdo entry name to new ones
            foreach (var pdoOrg in pdosOrg)
            {
                var generatedPdo = pdos.FirstOrDefault(p => p.Index == pdoOrg.Index);
                if (generatedPdo == null)
                    continue;

                foreach (var pdoEntryOrg in pdoOrg.PdoEntries)
                {
                    if (!string.IsNullOrEmpty(pdoEntryOrg.RootVarName) && pdoEntryOrg.Datatype == null)
                        continue;       // would lead to assertion if name is set to a manual entered variables name (when user change to auto-based naming)

                    // Old entries without a generated counterpart are not carried over.
                    var generatedPdoEntry = generatedPdo.PdoEntries.FirstOrDefault(p => p.Index == pdoEntryOrg.Index && p.Subindex == pdoEntryOrg.Subindex);
                    if (generatedPdoEntry == null)
                    {
                        continue;
                    }
                    generatedPdoEntry.Name = pdoEntryOrg.Name;
                    generatedPdoEntry.Comment = pdoEntryOrg.Comment;
                    generatedPdoEntry.CustomProcessVariableName = pdoEntryOrg.CustomProcessVariableName;
                    generatedPdoEntry.RootVarName = pdoEntryOrg.RootVarName;
                    generatedPdoEntry.SortingOrder = pdoEntryOrg.SortingOrder;

                    var generatedPdoEntryAlias = aliasOrg.FirstOrDefault((a) => a.PdoIndex == pdoOrg.Index && a.PdoEntryIndex == pdoEntryOrg.Index && a.PdoEntrySubIndex == pdoEntryOrg.Subindex);
                    // The alias object itself is added, not a copy, so both lists then refer to
                    // it.
                    if (generatedPdoEntryAlias != null) alias.Add(generatedPdoEntryAlias);
                }
            }
        }

        /// <summary>
        /// Uses the same add rule as GeneratePdos(item), but for a list that has already been
        /// generated: existing indices are kept, and new PDOs go to the Settings or Information
        /// lists.
        /// </summary>
        internal void AddGeneratedPdos(XmlData.Item item, List<EcInfoPdo> pdos)
        {
            // Add pdos, which haven't been imported
            foreach (var pdo in pdos)
            {
                var listPdos = pdo.Type == EcPdoType.EOutput ? _slave.SlaveConfig.Settings.OutputPdos : _slave.SlaveConfig.Settings.InputPdos;

                // For PDO Assigment use information tag
                if(_slave.IsSupported(EcEniSlave.EFeature.EMdp))
                    listPdos = pdo.Type == EcPdoType.EOutput ? _slave.SlaveConfig.Information.OutputPdos : _slave.SlaveConfig.Information.InputPdos;

                if (listPdos.Any((p) => p.Index == pdo.Index)) continue;
                listPdos.Add(pdo);
            }
        }

        /// <summary>
        /// Emits all input PDOs first and then all outputs, each in XML order. Each PDO gets its
        /// flags from the XML, the first process-data sync manager of its direction with that
        /// manager's sync unit, its entries and its computed bit length. A PDO with no entries is
        /// forced to be virtual.
        /// </summary>
        internal void GeneratePdos(XmlData.Item item, List<EcInfoPdo> pdos, bool resetMandatoryAndVirtual = false)
        {
            var eTypesList = new[] { EcPdoType.EInput, EcPdoType.EOutput };
            foreach (var type in eTypesList)
            {
                foreach (var xmlPdo in item.Pdos)
                {
                    if (type == EcPdoType.EInput && xmlPdo.Output) continue;
                    if (type == EcPdoType.EOutput && !xmlPdo.Output) continue;

                    var pdo = new EcInfoPdo(xmlPdo.Output ? EcPdoType.EOutput : EcPdoType.EInput)
                    {
                        Index = xmlPdo.Index,
                        Name = xmlPdo.Name,
                        Fixed = xmlPdo.Fixed,
                        Mandatory = xmlPdo.Mandatory,
                        Virtual = xmlPdo.Virtual
                    };

                    // if Pdo hasn't any entries it must be declared as Virtual
                    if (xmlPdo.Entries.Count == 0) pdo.Virtual = true;

                    // With the reset, a false flag becomes null while true stays true; for
                    // example, Mandatory false and Virtual true become null and true.
                    if (resetMandatoryAndVirtual)
                    {
                        if (pdo.Mandatory == false) pdo.Mandatory = null;
                        if (pdo.Virtual == false) pdo.Virtual = null;
                    }

                    var sms = _slave.SlaveConfig.Information.SyncManagers;
                    int sm = EcInfoSyncManager.LookupFirstOf(sms, xmlPdo.Output ? EcSyncManagerType.EProcessDataOutput : EcSyncManagerType.EProcessDataInput);
                    // A result of zero or below leaves Sm and Su unset, so sync manager 0 is never
                    // assigned here.
                    if (sm > 0)
                    {
                        pdo.Sm = (uint)sm;
                        // Su stays unset when the config has no sync unit for this manager.
                        uint? su = _slave.SlaveConfig.Information.GetSyncUnitForSm((uint)pdo.Sm);
                        if (su != null) pdo.Su = su;
                    }

                    // Entries are copied field by field; the XML's UseForInit flag is not carried
                    // into the config entry.
                    foreach (var pdoEntry in xmlPdo.Entries.Select(pdoEntry => new EcInfoPdoEntry
                                                                                   {
                                                                                       Index = pdoEntry.Index,
                                                                                       Subindex = pdoEntry.SubIndex,
                                                                                       Name = pdoEntry.Name,
                                                                                       Datatype = pdoEntry.Type,
                                                                                       BitLen = pdoEntry.BitLen
                                                                                   }))
                    {
                        pdo.PdoEntries.Add(pdoEntry);
                    }

                    // calc bit len of the pdo
                    pdo.CalcBitLen();
                    pdos.Add(pdo);
                }
            }
        }

        /// <summary>
        /// Appends module variables to the existing PDOs 0x1A00 (input modules) and 0x1600 (output
        /// modules), or the other way round when changeInAndOut is set. A direction whose PDO is
        /// not in pdos is skipped. Entry indices start at 0x6000 on the 0x1A00 side and 0x7000 on
        /// the 0x1600 side, and each module takes the next one. In/out modules match neither
        /// direction.
        /// </summary>
        internal void GenerateModulePdos(XmlData.Item item, List<XmlData.Module> modules, List<EcInfoPdo> pdos, bool changeInAndOut = false)
        {
            // add modules
            var eTypesList = new[] { XmlData.Module.EType.EIn, XmlData.Module.EType.EOut };
            foreach (var type in eTypesList)
            {
                int pdoIndex = type == XmlData.Module.EType.EIn ? 0x1A00 : 0x1600;
                uint pdoEntryIndex = (uint)(type == XmlData.Module.EType.EIn ? 0x6000 : 0x7000);

                if (changeInAndOut)
                {
                    pdoIndex = type != XmlData.Module.EType.EIn ? 0x1A00 : 0x1600;
                    pdoEntryIndex = (uint)(type != XmlData.Module.EType.EIn ? 0x6000 : 0x7000);
                }

                var pdo = pdos.FirstOrDefault((p) => p.Index == pdoIndex);
                // The loop below moves the start index past any that are in use: if the PDO
                // already holds 0x6000 and 0x6001, the first module gets 0x6002.
                if (pdo == null) continue;

                while (pdo.PdoEntries.Any((e) => e.Index == pdoEntryIndex)) pdoEntryIndex++;

                // gotPdoEntries records whether any module of this direction was added; only then
                // are the PDO flags and alignment changed.
                var gotPdoEntries = false;
                uint i = 0;
                uint idx = 1;
                foreach (var module in modules)
                {
                    if (type != module.Type) continue;

                    // Module size is in bytes, so the bit length is eight times that.
                    var bitLen = module.Size * 8;

                    // PDO entries are limited to 30 byte in bitcoded mode
                    var pdoEntry = new EcInfoPdoEntry
                    {
                        Index = pdoEntryIndex++,
                        Subindex = idx,
                        Name = string.Format("Variable {0}", i++),
                        Datatype = module.Name,
                        BitLen = bitLen > 240 ? 240 : bitLen
                    };
                    if (pdoEntry.Name.IndexOf("%d", StringComparison.Ordinal) != -1)
                    {
                        pdoEntry.Name = string.Format(pdoEntry.Name.Replace("%d", "{0}"), idx + 1);
                    }
                    // The continuation entries below copy this RootVarName, which ties them to
                    // this variable.
                    pdoEntry.RootVarName = pdoEntry.Name;
                    pdo.PdoEntries.Add(pdoEntry);

                    // PDO entries are limited to 30byte in bitcoded mode, thus create one pdo entry ("MODULE") for each 30 byte data
                    for (uint ii = 1; ii < bitLen / 240; ii++)
                    {
                        // The continuation entries share the variable's index and use sub-index 1.
                        // A 70-byte module has 560 bits: the first entry takes 240, this loop adds
                        // one more 240-bit entry because 560/240 is 2, and the step below adds the
                        // remaining 80. A 60-byte module (480 bits) gets two 240-bit entries and
                        // no remainder.
                        pdo.PdoEntries.Add(new EcInfoPdoEntry { Index = pdoEntry.Index, Subindex = 1, BitLen = 240, Name = "---", RootVarName = pdoEntry.RootVarName });
                    }

                    // last pdo entry ("MODULE") has less bits than 30byte * 8 = 240bit
                    if (bitLen > 240 && bitLen % 240 != 0)
                    {
                        // This only applies to modules over 240 bits; a module of 240 bits or less
                        // fits entirely in the first entry.
                        pdo.PdoEntries.Add(new EcInfoPdoEntry { Index = pdoEntry.Index, Subindex = 1, BitLen = bitLen % 240, Name = "---", RootVarName = pdoEntry.RootVarName });
                    }

                    gotPdoEntries = true;
                }

                // A direction with no matching modules leaves its PDO exactly as it was found.
                if (gotPdoEntries && pdo.PdoEntries.Count > 0)
                {
                    // A PDO that received module variables becomes editable, and its Virtual flag
                    // is cleared to null.
                    pdo.Fixed = false;
                    pdo.Virtual = null;

                    if (IsFeatureSupported(EFeature.EVariablesAligment16Bit))
                    {
                        // Sums the bits of every entry in the PDO, including entries that were
                        // there before this call.
                        uint sum = pdo.PdoEntries.Aggregate<EcInfoPdoEntry, uint>(0, (current, pdoEntry) => current + pdoEntry.BitLen);

                        // The padding entry has index 0, no name and a length equal to the sum
                        // modulo 16; for example, a sum of 40 bits adds an 8-bit entry for 48 in
                        // total. A sum already divisible by 16 adds nothing.
                        uint alignBits = sum%16;
                        if (alignBits != 0)
                        {
                            var pdoEntry = new EcInfoPdoEntry { Index = 0x0, Subindex = 0x0, BitLen = alignBits, Name = null, Datatype = null, SortingOrder = 0 };
                            pdo.PdoEntries.Add(pdoEntry);
                        }
                    }

                    // The bit length is recalculated after entries were appended.
                    pdo.CalcBitLen();
                }
            }
        }

        /// <summary>
        /// Appends one "ident,subident" string per module to moduleMapping, with both numbers in
        /// decimal; for example, ModuleIdentNumber 10 and SubModuleIdentNumber 2 give "10,2". Only
        /// slaves whose TabName is EL6631-0010 or EL6731-0010 produce entries, and existing entries
        /// in the list are kept.
        /// </summary>
        public static void GenerateModuleMappingForUpgrade(EcEniSlave eniSlave, List<string> moduleMapping)
        {
            // EL6631 and EL6731 uses a different naming schema for module ident number mapping
            // It's too complicated to reconstruct this information from the given PDO mapping informations. Therefore this additionally information must be given for that devices.
            //
            // e.g.
            //      <Module Name="28 bits + 4 bits SyncData" SortOrder="0" InSlotNumber="0" ModuleIndexDistance="0x40">
            //         <ModuleIdentNumber>0x11002</ModuleIdentNumber>
            //         <SubModuleIdentNumber>0x2</SubModuleIdentNumber>
            //          [...]

            var modules = new List<XmlData.Module>();
            if (eniSlave.XmlSlaveData.TabName.Equals("EL6631-0010")) EcEniSlaveXmlEl66310010.GenerateModuleMapping(eniSlave, modules);
            if (eniSlave.XmlSlaveData.TabName.Equals("EL6731-0010")) EcEniSlaveXmlEl67310010.GenerateModuleMapping(eniSlave, modules);

            foreach (var module in modules)
            {
                // uint's default formatting writes decimal digits, not hex.
                var im = string.Format("{0},{1}", module.ModuleIdentNumber, module.SubModuleIdentNumber);
                moduleMapping.Add(im);
            }
        }

        /// <summary>
        /// Base for the per-type helpers. Every member here does nothing or returns false, so a
        /// helper that overrides nothing reports not activated and makes Read fail.
        /// </summary>
        internal class XmlSlave
        {
            public virtual bool IsActivated()
            {
                return false;
            }

            public virtual bool Read()
            {
                return false;
            }

            public virtual bool ReadAndActivated()
            {
                return false;
            }

            public virtual void ReadSlotModData()
            {
            }

            public virtual void ReadFilterData()
            {
            }
        }

        /// <summary>
        /// Parsed form of the embedded XML slave descriptions. The static IsSupportedDevice keeps
        /// one device list shared by all callers, while each XmlData instance caches its own parsed
        /// Items in _items.
        /// </summary>
        internal class XmlData
        {
            public class Device : ICloneable
            {
                public Device()
                {
                    ExcludedRevisionNo = new List<uint>();
                }

                /// <summary>
                /// Copies the excluded revision list, so changes to the copy's list do not reach
                /// the original.
                /// </summary>
                public object Clone()
                {
                    var device = (Device)MemberwiseClone();
                    device.ExcludedRevisionNo = new List<uint>();
                    foreach (var x in ExcludedRevisionNo) device.ExcludedRevisionNo.Add(x);
                    return device;
                }

                public string Name { get; set; }
                public uint VendorId { get; set; }
                public uint ProductCode { get; set; }
                public uint? RevisionNo { get; set; }
                public List<uint> ExcludedRevisionNo { get; set; }
            }

            public class General : ICloneable
            {
                public bool DeactivatePdoUpload { get; set; }
                
                public bool VariablesAlign16Bit { get; set; }
                
                public object Clone()
                {
                    return MemberwiseClone();
                }
            }

            public class DictionarySubEntry
            {
                public DictionarySubEntry()
                {
                    Visible = true;
                }

                /// <summary>
                /// Copies the sub-entry and points it at the new parent, so SubEntryToKey on the
                /// copy uses the copied entry's index and list.
                /// </summary>
                public object Clone(DictionaryEntry parent)
                {
                    var dictionarySubEntry = (DictionarySubEntry) MemberwiseClone();
                    dictionarySubEntry.Parent = parent;
                    return dictionarySubEntry;
                }

                public DictionaryEntry Parent { get; set; }
                public string Name { get; set; }
                public string Type { get; set; }
                public uint BitSize { get; set; }
                public string Access { get; set; }
                public string DefaultValue { get; set; }
                public string Enum { get; set; }
                public bool Visible { get; set; }
            }

            public class DictionaryEntry : ICloneable
            {
                public DictionaryEntry()
                {
                    SubEntries = new List<DictionarySubEntry>();
                    Visible = true;
                }

                /// <summary>
                /// Deep-copies the sub-entries through Clone(parent), so each copied sub-entry is
                /// found in the copied list, which key building relies on.
                /// </summary>
                public object Clone()
                {
                    var dictEntry = (DictionaryEntry)MemberwiseClone();
                    dictEntry.SubEntries = new List<DictionarySubEntry>();
                    foreach (var dictSubEntry in SubEntries) dictEntry.SubEntries.Add((DictionarySubEntry)dictSubEntry.Clone(dictEntry));
                    return dictEntry;
                }

                public uint Index { get; set; }
                public string Name { get; set; }
                public bool Visible { get; set; }
                public List<DictionarySubEntry> SubEntries { get; private set; }
            }

            public class InitCmd : ICloneable
            {
                public InitCmd()
                {
                    Values = new List<string>();
                }

                /// <summary>
                /// Gives the copy its own values list.
                /// </summary>
                public object Clone()
                {
                    var initCmd = (InitCmd)MemberwiseClone();
                    initCmd.Values = new List<string>();
                    foreach (var x in Values) initCmd.Values.Add((string)x.Clone());
                    return initCmd;
                }

                public string Comment { get; set; }
                public uint Index { get; set; }
                public uint SubIndex { get; set; }
                public List<string> Values { get; private set; }
                public bool CompleteAccess { get; set; }
            }

            public class PdoEntry : ICloneable
            {
                /// <summary>
                /// UseForInit is true unless the XML says otherwise.
                /// </summary>
                public PdoEntry()
                {
                    UseForInit = true;
                }

                public object Clone()
                {
                    return MemberwiseClone();
                }

                public uint Index { get; set; }
                public uint SubIndex { get; set; }
                public string Name { get; set; }
                public string Type { get; set; }
                public uint BitLen { get; set; }
                public bool UseForInit { get; set; }
            }

            public class Pdo : ICloneable
            {
                public Pdo()
                {
                    Entries = new List<PdoEntry>();
                }

                /// <summary>
                /// Copies the entry list and each entry in it.
                /// </summary>
                public object Clone()
                {
                    var pdo = (Pdo)MemberwiseClone();
                    pdo.Entries = new List<PdoEntry>();
                    foreach (var x in Entries) pdo.Entries.Add((PdoEntry)x.Clone());
                    return pdo;
                }

                public uint Index { get; set; }
                public string Name { get; set; }
                public bool Output { get; set; }
                public bool Fixed { get; set; }
                public bool Mandatory { get; set; }
                public bool Virtual { get; set; }
                public bool CfgData { get; set; }
                public List<PdoEntry> Entries { get; private set; }
            }

            public class Module : ICloneable
            {
                /// <summary>
                /// ParseModules casts the numeric type element into this enum, so XML 0 means EOut,
                /// 1 means EIn and 2 means EInOut; the order of the members must not change.
                /// </summary>
                public enum EType
                {
                    EOut,
                    EIn,
                    EInOut
                }

                public string Name;
                public EType Type;
                public string DataType;
                public uint Size;
                public uint ModuleIdentNumber;
                public uint SubModuleIdentNumber;

                public object Clone()
                {
                    return MemberwiseClone();
                }
            }

            public class Item : ICloneable
            {
                public Item()
                {
                    Devices = new List<Device>();
                    General = new General();
                    Dictionary = new List<DictionaryEntry>();
                    InitCmds = new List<InitCmd>();
                    Pdos = new List<Pdo>();
                    PdoTemplates = new List<Pdo>();
                    Modules = new List<Module>();
                }

                /// <summary>
                /// Builds a fresh Item and clones each part, so changes to the copy's lists and
                /// objects leave the original intact. Type must not be null.
                /// </summary>
                public object Clone()
                {
                    var item = new Item();

                    // create new strings for strings properties
                    item.Type = (string) Type.Clone();
                    
                    // manually clone this entries
                    foreach (var device in Devices) item.Devices.Add((Device) device.Clone());
                    item.General = (General)General.Clone();
                    foreach (var dicEntries in Dictionary) item.Dictionary.Add((DictionaryEntry) dicEntries.Clone());
                    foreach (var initCmd in InitCmds) item.InitCmds.Add((InitCmd) initCmd.Clone());
                    foreach (var pdo in Pdos) item.Pdos.Add((Pdo) pdo.Clone());
                    foreach (var pdoTemplate in PdoTemplates) item.PdoTemplates.Add((Pdo)pdoTemplate.Clone());
                    foreach (var module in Modules) item.Modules.Add((Module) module.Clone());
                    
                    return item;
                }

                public string Type { get; set; }

                public List<Device> Devices { get; private set; }
                public General General { get; private set; }
                public List<DictionaryEntry> Dictionary { get; private set; }
                public List<InitCmd> InitCmds { get; private set; }
                public List<Pdo> Pdos { get; private set; }
                public List<Pdo> PdoTemplates { get; private set; }
                public List<Module> Modules { get; private set; }

                /// <summary>
                /// Returns the first module whose name equals the variable's data type, whose byte
                /// size times eight equals the variable size, and whose direction fits. Input
                /// variables need EIn, while any other variable matches EOut or EInOut. Returns
                /// null when none fits.
                /// </summary>
                public Module GetModuleInfo(EcEniSlaveVariables.Variable variable)
                {
                    foreach (var module in Modules)
                    {
                        if (variable.DataType != module.Name) continue;
                        if (variable.Size != module.Size * 8) continue;
                        if (variable.IsInput != (module.Type == XmlData.Module.EType.EIn)) continue;
                        return module;
                    }
                    return null;
                }

                /// <summary>
                /// Returns the first device whose vendor ID, product code and name equal the
                /// slave's. A device that sets a revision number also needs an exact revision
                /// match, while one without a revision accepts any revision.
                /// </summary>
                public Device GetDevice(EcEniSlave slave)
                {
                    foreach (var device in Devices)
                    {
                        if (slave.VendorId != device.VendorId) continue;
                        if (slave.ProductCode != device.ProductCode) continue;
                        if (device.Name != slave.Type) continue;
                        // An excluded revision rejects this device even if it otherwise matches,
                        // so a later device entry may still be chosen.
                        if (device.ExcludedRevisionNo.Any(r => r == slave.RevisionNo)) continue;
                        if (device.RevisionNo != null)
                        {
                            uint r = device.RevisionNo ?? uint.MaxValue;
                            if (slave.RevisionNo != r) continue;
                        }
                        return device;
                    }
                    return null;
                }
            }

            /// <summary>
            /// Per-instance cache filled by CreateItems.
            /// </summary>
            private List<Item> _items;

            /// <summary>
            /// Shared by all instances and filled once on first use; after that it does not change,
            /// even if EnableGatewayMasters changes.
            /// </summary>
            private static List<Device> _devices;

            /// <summary>
            /// A coarse check on vendor ID, product code and, where the device gives one, revision.
            /// The slave type and excluded revisions are not checked here; GetDevice checks those.
            /// </summary>
            public static bool IsSupportedDevice(EcEniSlave slave)
            {
                if (_devices == null)
                {
                    var xmlData = new XmlData();
                    var dd = new List<Device>();
                    var x = xmlData.CreateItems();
                    foreach (var item in x)
                    {
                        foreach (var device in item.Devices)
                        {
                            dd.Add(device);
                        }
                    }
                    _devices = dd;
                }

                var knownDevice = _devices.Any(e => e.VendorId == slave.VendorId && e.ProductCode == slave.ProductCode && (e.RevisionNo == null || e.RevisionNo.Value == slave.RevisionNo));
                return knownDevice;
            }
            
            /// <summary>
            /// Returns the first Item with a device that matches the slave through GetDevice, after
            /// rejecting an empty slave type and an unknown vendor, product and revision. Each call
            /// parses the embedded descriptions again through a new XmlData.
            /// </summary>
            public static Item GetItem(EcEniSlave slave)
            {
                if (string.IsNullOrEmpty(slave.Type)) return null;
                if (!IsSupportedDevice(slave)) return null;

                var xmlData = new XmlData();
                var items = xmlData.CreateItems();
                foreach (var item in items)
                {
                    var xml = item.GetDevice(slave);
                    if (xml == null) continue;
                    return item;
                }
                return null;
            }

            public List<Item> CreateItems()
            {
                // Second and later calls on the same instance return the same list object.
                if (_items != null) return _items;

                var result = new List<Item>();
                // Resource names to load. The three gateway types are added only when
                // EnableGatewayMasters is set, so without it those slaves get no Item.
                var items = new List<string> { "EL6631-0010", "EL6731-0010", "EL6224", "BK1120" };

                if (EcEniEngineDefaults.EnableGatewayMasters)
                    items.AddRange(new []{"EL6751", "EL6751-0010", "EL6731"});

                foreach (var item in items)
                {
                    var item0 = CreateItem(item);
                    // A type without an embedded resource is skipped.
                    if (item0 == null) continue;
                    result.Add(item0);
                }

                _items = result;
                return _items;
            }

            /// <summary>
            /// Loads "&lt;type&gt;.xml" from the XmlSlaves resources and fills a new Item section
            /// by section. Returns null only when the resource is missing.
            /// </summary>
            public Item CreateItem(string type)
            {
                Stream stream = EcResources.EcResourcesHelper.GetEmbeddedResourceStream("XmlSlaves", type + ".xml");
                if (stream == null) return null;

                var item = new Item { Type = type };

                try
                {
                    using (XmlReader reader = XmlTextReader.Create(stream))
                    {
                        reader.MoveToContent();
                        // Each recognised section is copied with ReadSubtree into its own
                        // XPathDocument and handed to its parser; elements with other names are
                        // read past without effect.
                        while (reader.Read())
                        {
                            if (reader.NodeType != XmlNodeType.Element) continue;

                            if (reader.Name.Equals("devices"))
                            {
                                // SelectSingleNode on the section name finds the subtree's root,
                                // because the document starts at that element.
                                XPathNavigator nav = (new XPathDocument(reader.ReadSubtree())).CreateNavigator();
                                ParseDevices(nav.SelectSingleNode("devices"), item);
                            }
                            else if (reader.Name.Equals("general"))
                            {
                                XPathNavigator nav = (new XPathDocument(reader.ReadSubtree())).CreateNavigator();
                                ParseGeneral(nav.SelectSingleNode("general"), item);
                            }
                            else if (reader.Name.Equals("strings"))
                            {
                                XPathNavigator nav = (new XPathDocument(reader.ReadSubtree())).CreateNavigator();
                                ParseStrings(nav.SelectSingleNode("strings"), item);
                            }
                            else if (reader.Name.Equals("dictionary"))
                            {
                                XPathNavigator nav = (new XPathDocument(reader.ReadSubtree())).CreateNavigator();
                                ParseDictionary(nav.SelectSingleNode("dictionary"), item);
                            }
                            else if (reader.Name.Equals("initcmds"))
                            {
                                XPathNavigator nav = (new XPathDocument(reader.ReadSubtree())).CreateNavigator();
                                ParseInitCmds(nav.SelectSingleNode("initcmds"), item);
                            }
                            else if (reader.Name.Equals("pdos"))
                            {
                                XPathNavigator nav = (new XPathDocument(reader.ReadSubtree())).CreateNavigator();
                                ParsePdos(nav.SelectSingleNode("pdos"), item);
                            }
                            else if (reader.Name.Equals("modules"))
                            {
                                XPathNavigator nav = (new XPathDocument(reader.ReadSubtree())).CreateNavigator();
                                ParseModules(nav.SelectSingleNode("modules"), item);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // Failures are logged rather than thrown, so once the resource exists the
                    // caller gets an Item with whatever sections were read before the error.
                    EcResources.Logger.InternalError.Assert(false, e.Message);
                }
                return item;
            }

            /// <summary>
            /// Creates one Device per device element. Missing child elements keep the defaults: a
            /// null name, zero vendor and product, and a null revision.
            /// </summary>
            private static void ParseDevices(XPathNavigator devices, Item item)
            {
                XPathNodeIterator nodes = devices.Select("device");
                while (nodes.MoveNext())
                {
                    if (nodes.Current == null) continue;
                    var device = new Device();

                    XPathNavigator node = nodes.Current.SelectSingleNode("name");
                    if (node != null) device.Name = node.Value;

                    node = nodes.Current.SelectSingleNode("vendorid");
                    if (node != null) device.VendorId = EcXmlUtility.ParseUint(null, node);

                    node = nodes.Current.SelectSingleNode("productcode");
                    if (node != null) device.ProductCode = EcXmlUtility.ParseUint(null, node);

                    node = nodes.Current.SelectSingleNode("revisionno");
                    if (node != null) device.RevisionNo = EcXmlUtility.ParseUint(null, node);

                    // A comma-separated list; parts for which ParseUint returns uint.MaxValue are
                    // left out.
                    node = nodes.Current.SelectSingleNode("excluded_revisionno");
                    if (node != null)
                    {
                        var ints = node.Value.Split(',');
                        foreach (var s in ints)
                        {
                            uint ui = EcXmlUtility.ParseUint(s);
                            if (ui == uint.MaxValue) continue;
                            device.ExcludedRevisionNo.Add(ui);
                        }
                    }

                    item.Devices.Add(device);
                }
            }

            private static void ParseGeneral(XPathNavigator general, Item item)
            {
                XPathNavigator node = general.SelectSingleNode("deactivate_pdo_upload");
                if (node != null) item.General.DeactivatePdoUpload = EcXmlUtility.ParseBoolean(node.Value);

                node = general.SelectSingleNode("variables_align_16bit");
                if (node != null) item.General.VariablesAlign16Bit = EcXmlUtility.ParseBoolean(node.Value);
            }

            private static void ParseStrings(XPathNavigator strings, Item item)
            {
            }

            /// <summary>
            /// Dictionary entries and their sub-entries keep XML order, which SubEntryToKey and the
            /// position-based lookups rely on. The index is read as hex, the bit size with
            /// ParseUint, and the value element becomes the default.
            /// </summary>
            private static void ParseDictionary(XPathNavigator dictionary, Item item)
            {
                XPathNodeIterator entryNodes = dictionary.Select("entry");
                while (entryNodes.MoveNext())
                {
                    if (entryNodes.Current == null) continue;
                    var entry = new DictionaryEntry();

                    XPathNavigator node = entryNodes.Current.SelectSingleNode("index");
                    if (node != null) entry.Index = EcXmlUtility.ParseHexInt(null, node);

                    node = entryNodes.Current.SelectSingleNode("name");
                    if (node != null) entry.Name = node.Value;

                    node = entryNodes.Current.SelectSingleNode("visible");
                    // A missing visible element keeps the constructor default of true.
                    if (node != null) entry.Visible = EcXmlUtility.ParseBoolean(null, node.Value);

                    XPathNodeIterator subEntryNodes = entryNodes.Current.Select("subentry");
                    while (subEntryNodes.MoveNext())
                    {
                        if (subEntryNodes.Current == null) continue;
                        var subEntry = new DictionarySubEntry();
                        subEntry.Parent = entry;

                        node = subEntryNodes.Current.SelectSingleNode("name");
                        if (node != null) subEntry.Name = node.Value;

                        node = subEntryNodes.Current.SelectSingleNode("type");
                        if (node != null) subEntry.Type = node.Value;

                        node = subEntryNodes.Current.SelectSingleNode("bitsize");
                        if (node != null) subEntry.BitSize = EcXmlUtility.ParseUint(null, node);

                        node = subEntryNodes.Current.SelectSingleNode("access");
                        if (node != null) subEntry.Access = node.Value;

                        node = subEntryNodes.Current.SelectSingleNode("value");
                        if (node != null) subEntry.DefaultValue = node.Value;

                        node = subEntryNodes.Current.SelectSingleNode("enum");
                        if (node != null) subEntry.Enum = node.Value;

                        node = subEntryNodes.Current.SelectSingleNode("visible");
                        if (node != null) subEntry.Visible = EcXmlUtility.ParseBoolean(null, node.Value);

                        entry.SubEntries.Add(subEntry);
                    }

                    item.Dictionary.Add(entry);
                }
            }

            /// <summary>
            /// Init commands take their index and sub-index as hex, and their value strings are
            /// kept in XML order for GenerateInitCommands.
            /// </summary>
            private static void ParseInitCmds(XPathNavigator initcmds, Item item)
            {
                XPathNodeIterator initCmdNodes = initcmds.Select("initcmd");
                while (initCmdNodes.MoveNext())
                {
                    if (initCmdNodes.Current == null) continue;
                    var initCmd = new InitCmd();

                    XPathNavigator node = initCmdNodes.Current.SelectSingleNode("comment");
                    if (node != null) initCmd.Comment = node.Value;

                    node = initCmdNodes.Current.SelectSingleNode("index");
                    if (node != null) initCmd.Index = EcXmlUtility.ParseHexInt(null, node);

                    node = initCmdNodes.Current.SelectSingleNode("subindex");
                    if (node != null) initCmd.SubIndex = EcXmlUtility.ParseHexInt(null, node);

                    node = initCmdNodes.Current.SelectSingleNode("completeAccess");
                    if (node != null)
                    {
                        // ToString on an XPathNavigator gives the node's string value, the same
                        // text as Value.
                        initCmd.CompleteAccess = EcXmlUtility.ParseBoolean(null, node.ToString());
                    }
                    else
                    {
                        // When the element is missing, complete access defaults to true.
                        initCmd.CompleteAccess = true;
                    }

                    // Without a values element the command has no values, and GenerateInitCommands
                    // then drops it as empty.
                    XPathNavigator valuesNode = initCmdNodes.Current.SelectSingleNode("values");

                    if (valuesNode != null)
                    {
                        XPathNodeIterator valueNodes = valuesNode.Select("value");
                        while (valueNodes.MoveNext())
                        {
                            if (valueNodes.Current == null) continue;
                            initCmd.Values.Add(valueNodes.Current.Value);
                        }
                    }

                    item.InitCmds.Add(initCmd);
                }
            }

            /// <summary>
            /// Reads pdo elements into Pdos and pdo_template elements into PdoTemplates. Each pdo
            /// and each template needs an entries element; without one, entriesNode is null, Select
            /// throws, and CreateItem's catch ends the parsing of that file.
            /// </summary>
            private static void ParsePdos(XPathNavigator pdos, Item item)
            {
                XPathNodeIterator pdoNodes = pdos.Select("pdo");
                while (pdoNodes.MoveNext())
                {
                    if (pdoNodes.Current == null) continue;
                    var pdo = new Pdo();

                    XPathNavigator node = pdoNodes.Current.SelectSingleNode("index");
                    if (node != null) pdo.Index = EcXmlUtility.ParseHexInt(null, node);

                    node = pdoNodes.Current.SelectSingleNode("name");
                    if (node != null) pdo.Name = node.Value;

                    node = pdoNodes.Current.SelectSingleNode("output");
                    if (node != null) pdo.Output = EcXmlUtility.ParseBoolean(null, node.Value);

                    node = pdoNodes.Current.SelectSingleNode("fixed");
                    if (node != null) pdo.Fixed = EcXmlUtility.ParseBoolean(null, node.Value);

                    node = pdoNodes.Current.SelectSingleNode("mandatory");
                    if (node != null) pdo.Mandatory = EcXmlUtility.ParseBoolean(null, node.Value);

                    node = pdoNodes.Current.SelectSingleNode("virtual");
                    if (node != null) pdo.Virtual = EcXmlUtility.ParseBoolean(null, node.Value);

                    node = pdoNodes.Current.SelectSingleNode("CfgData");
                    if (node != null) pdo.CfgData = EcXmlUtility.ParseBoolean(null, node.Value);


                    XPathNavigator entriesNode = pdoNodes.Current.SelectSingleNode("entries");

                    XPathNodeIterator entryNodes = entriesNode.Select("entry");
                    while (entryNodes.MoveNext())
                    {
                        if (entryNodes.Current == null) continue;
                        var pdoEntry = new PdoEntry();

                        node = entryNodes.Current.SelectSingleNode("index");
                        if (node != null) pdoEntry.Index = EcXmlUtility.ParseHexInt(null, node);

                        node = entryNodes.Current.SelectSingleNode("subindex");
                        if (node != null) pdoEntry.SubIndex = EcXmlUtility.ParseHexInt(null, node);

                        node = entryNodes.Current.SelectSingleNode("name");
                        if (node != null) pdoEntry.Name = node.Value;

                        node = entryNodes.Current.SelectSingleNode("type");
                        if (node != null) pdoEntry.Type = node.Value;

                        node = entryNodes.Current.SelectSingleNode("bitlen");
                        // bitlen goes through ParseHexInt, the same parser as the indices.
                        if (node != null) pdoEntry.BitLen = EcXmlUtility.ParseHexInt(null, node);

                        node = entryNodes.Current.SelectSingleNode("useforinit");
                        if (node != null) pdoEntry.UseForInit = EcXmlUtility.ParseBoolean(null, node.Value);

                        pdo.Entries.Add(pdoEntry);
                    }

                    item.Pdos.Add(pdo);
                }
                // Templates keep only their index, their direction and their entry indices.
                pdoNodes = pdos.Select("pdo_template");
                while (pdoNodes.MoveNext())
                {
                    if (pdoNodes.Current == null) continue;
                    var pdo = new Pdo();

                    XPathNavigator node = pdoNodes.Current.SelectSingleNode("index");
                    if (node != null) pdo.Index = EcXmlUtility.ParseHexInt(null, node);

                    node = pdoNodes.Current.SelectSingleNode("output");
                    if (node != null) pdo.Output = EcXmlUtility.ParseBoolean(null, node.Value);

                    XPathNavigator entriesNode = pdoNodes.Current.SelectSingleNode("entries");

                    XPathNodeIterator entryNodes = entriesNode.Select("entry");
                    while (entryNodes.MoveNext())
                    {
                        if (entryNodes.Current == null) continue;
                        var pdoEntry = new PdoEntry();

                        node = entryNodes.Current.SelectSingleNode("index");
                        if (node != null) pdoEntry.Index = EcXmlUtility.ParseHexInt(null, node);

                        pdo.Entries.Add(pdoEntry);
                    }

                    item.PdoTemplates.Add(pdo);
                }
            }

            /// <summary>
            /// Takes the module name from the Name attribute, the ident numbers from hex elements,
            /// the type from a number cast to Module.EType, and the size in bytes.
            /// </summary>
            private static void ParseModules(XPathNavigator modules, Item item)
            {
                XPathNodeIterator moduleNodes = modules.Select("module");
                while (moduleNodes.MoveNext())
                {
                    if (moduleNodes.Current == null) continue;
                    var module = new Module();
                    // GetAttribute returns an empty string, not null, when the attribute is
                    // absent.
                    module.Name = moduleNodes.Current.GetAttribute("Name", "");

                    XPathNavigator node = moduleNodes.Current.SelectSingleNode("ModuleIdentNumber");
                    if (node != null) module.ModuleIdentNumber = EcXmlUtility.ParseHexUInt32(null, node);

                    node = moduleNodes.Current.SelectSingleNode("SubModuleIdentNumber");
                    if (node != null) module.SubModuleIdentNumber = EcXmlUtility.ParseHexUInt32(null, node);

                    node = moduleNodes.Current.SelectSingleNode("type");
                    if (node != null) module.Type = (XmlData.Module.EType)EcXmlUtility.ParseUint(null, node);

                    node = moduleNodes.Current.SelectSingleNode("datatype");
                    if (node != null) module.DataType = node.Value;

                    node = moduleNodes.Current.SelectSingleNode("size");
                    if (node != null) module.Size = EcXmlUtility.ParseUint(null, node);

                    item.Modules.Add(module);
                }
            }
        }

        /// <summary>
        /// Public view of one dictionary entry built by ReadEntries; EcEntry holds the XML
        /// DictionaryEntry it came from.
        /// </summary>
        public class Entry
        {
            public uint Index;
            public string Name;
            public bool Visible;

            public EcEniSlaveXml Parent { get; set; }
            public List<SubEntry> SubEntries { get; set; }
            public object EcEntry { get; set; }

            public Entry()
            {
                SubEntries = new List<SubEntry>();
                Visible = true;
            }
        }

        /// <summary>
        /// Public view of one sub-entry. EcSubEntry holds the XML DictionarySubEntry, which Write
        /// and the lookup methods cast back to find its key in Values.
        /// </summary>
        public class SubEntry
        {
            public string Name;
            public string Type;
            public uint BitSize;
            public bool ReadOnly;
            public bool Visible;

            /// <summary>
            /// Tree
            /// </summary>
            public Entry Parent { get; set; }

            /// <summary>
            /// Value as actual CLR type
            /// </summary>
            public object Value { get; set; }

            /// <summary>
            /// Value as string
            /// </summary>
            public string ValueAsString { get; set; }

            public string DefaultValue { get; set; }

            /// <summary>
            /// Encodes Value for BYTE, UINT8, UINT16, UINT32, SBYTE and INT32 with BitConverter and
            /// turns the bytes into text with EcTypeConverter; other types return ValueAsString.
            /// The one-byte types go through short, so they give two bytes; for example, UINT8
            /// value 5 encodes {05, 00} on a little-endian host.
            /// </summary>
            public string ValueAsHexString
            {
                get
                {
                    var tmp = new byte[0];
                    if (Type.Equals("BYTE"))
                    {
                        tmp = BitConverter.GetBytes((short)Convert.ToByte(Value));
                    }
                    else if (Type.Equals("UINT8"))
                    {
                        tmp = BitConverter.GetBytes((short)Convert.ToByte(Value));
                    }
                    else if (Type.Equals("UINT16"))
                    {
                        tmp = BitConverter.GetBytes(Convert.ToUInt16(Value));
                    }
                    else if (Type.Equals("UINT32"))
                    {
                        tmp = BitConverter.GetBytes(Convert.ToUInt32(Value));
                    }
                    else if (Type.Equals("SBYTE"))
                    {
                        tmp = BitConverter.GetBytes((short)Convert.ToSByte(Value));
                    }
                    else if (Type.Equals("INT32"))
                    {
                        tmp = BitConverter.GetBytes(Convert.ToInt32(Value));
                    }
                    return tmp.Length > 0 ? EcTypeConverter.ConvertByteArrayToString(tmp) : ValueAsString;
                }
            }

            /// <summary>
            /// Uses the same encodings as ValueAsHexString, plus octet string types taken from
            /// ValueAsString; any type not listed yields an empty array.
            /// </summary>
            public byte[] ValueAsByteArray
            {
                get
                {
                    byte[] tmp = new byte[0];
                    if(Type.Equals("BYTE"))
                    {
                        tmp = BitConverter.GetBytes((short) Convert.ToByte(Value));
                    }
                    else if (Type.Equals("UINT8"))
                    {
                        tmp = BitConverter.GetBytes((short)Convert.ToByte(Value));
                    }
                    else if (Type.Equals("UINT16"))
                    {
                        tmp = BitConverter.GetBytes(Convert.ToUInt16(Value));
                    }
                    else if (Type.Equals("UINT32"))
                    {
                        tmp = BitConverter.GetBytes(Convert.ToUInt32(Value));
                    }
                    else if (Type.Equals("SBYTE"))
                    {
                        tmp = BitConverter.GetBytes((short)Convert.ToSByte(Value));
                    }
                    else if (Type.Equals("INT32"))
                    {
                        tmp = BitConverter.GetBytes(Convert.ToInt32(Value));
                    }
                    else if (Type.StartsWith("OCTET_STRING"))
                    {
                        tmp = EcTypeConverter.ConvertStringToByteArray(ValueAsString);
                    }
                    return tmp;
                }
            }

            /// <summary>
            /// Choices from the XML enum string, in order; ReadEntries sets an empty list when the
            /// sub-entry has none.
            /// </summary>
            public List<EnumEntry> EnumValues { get; set; }

            public object EcSubEntry { get; set; }

            public SubEntry()
            {
                Visible = true;
            }
        }

        public class EnumEntry
        {
            public string Name { get; set; }
            public string Value { get; set; }

            /// <summary>
            /// Returns Name, so a list of choices shows the readable label.
            /// </summary>
            public override string ToString()
            {
                return Name;
            }
        }

        /// <summary>
        /// Slot, Module, ModuleEntry and XmlSlotMod carry the slot/module data exposed through
        /// SlotModData; Data holds helper-specific content.
        /// </summary>
        public class Slot
        {
            internal object Data { get; set; }

            public uint Index { get; set; }
            public string Name { get; set; }
            public ReadOnlyCollection<SubEntry> SubEntries { get; set; }

            public Slot()
            {
                SubEntries = new List<SubEntry>().AsReadOnly();
            }
        }

        public class Module
        {
            public string Name { get; set; }
            public ReadOnlyCollection<ModuleEntry> ModuleEntries { get; set; }

            public Module()
            {
                ModuleEntries = new List<ModuleEntry>().AsReadOnly();
            }
        }

        public class ModuleEntry
        {
            internal object Data { get; set; }

            public string Name { get; set; }
            public string[] Values { get; set; }

            public ModuleEntry()
            {
            }
        }

        public class XmlSlotMod
        {
            public ReadOnlyCollection<Slot> Slots { get; set; }
            public ReadOnlyCollection<Module> Modules { get; set; }
            /// <summary>
            /// Keyed by Slot reference, since Slot does not override equality.
            /// </summary>
            public Dictionary<Slot, ModuleEntry> Pairs { get; set; }

            public XmlSlotMod()
            {
                Slots = new List<Slot>().AsReadOnly();
                Modules = new List<Module>().AsReadOnly();
                Pairs = new Dictionary<Slot, ModuleEntry>();
            }
        }

        /// <summary>
        /// Filter data exposed through FilterData; both collections start empty.
        /// </summary>
        public class XmlFilter
        {
            public List<Filter> FilterCollection { get; set; }
            public List<Filter> NoParentCollection { get; set; }

            public XmlFilter()
            {
                FilterCollection = new List<Filter>();
                NoParentCollection = new List<Filter>();
            }
        }

        /// <summary>
        /// A node of the filter tree that holds its child filters and the dictionary entries it
        /// groups.
        /// </summary>
        public class Filter
        {
            public string Name { get; set; }
            public uint Id { get; set; }
            public uint ParentId { get; set; }
            public bool ReadOnly { get; set; }

            public List<Filter> FilterChildrenCollection { get; set; }
            public List<EcEniSlaveXml.Entry> FilterSettings { get; set; }

            public Filter()
            {
                FilterChildrenCollection = new List<Filter>();
                FilterSettings = new List<EcEniSlaveXml.Entry>();
            }
        }

        public enum EFeature
        {
            // supports the general settings
            EGeneralSettings,

            // supports the slot/mod feature
            ESlotModuleAssignment,

            // supports to edit slots and modules dynamically
            ECustomAssignment,

            // supports the csv filter view
            EFilterView,

            // allows to move and check modules
            EModuleSortOrder,

            // COE PDOs are fixed (not changeable) but will generated
            EFixedPdos,

            // supports renaming of pdos when the pdo entry names changed
            ERenamePdos,

            // "If you use 16-bit alignment, it always applies to the whole terminal." So enforce this here.
            EVariablesAligment16Bit
        }

        /// <summary>
        /// Caches slaves slotmod types
        /// </summary>
        internal class SlaveTypeCache
        {
            /// <summary>
            /// Created on first access of Instance and then shared by every caller.
            /// </summary>
            private static SlaveTypeCache _instance;

            public static SlaveTypeCache Instance
            {
                get
                {
                    return _instance ?? (_instance = new SlaveTypeCache());
                }
            }

            private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

            /// <summary>
            /// Overwrites any earlier value stored for the same type.
            /// </summary>
            public void Set(string slaveType, object e)
            {
                _cache[slaveType] = e;
            }

            public object Get(string slaveType)
            {
                // Returns null for a type that has nothing cached.
                return _cache.ContainsKey(slaveType) ? _cache[slaveType] : null;
            }

            public SlotModules GetAsSlotModules(string slaveType)
            {
                // Null when nothing is cached for the type or the cached object is not
                // SlotModules.
                return Get(slaveType) as SlotModules;
            }

            public class SlotModules
            {
                public List<Slot> Slots { get; set; }
                public List<Module> Modules { get; set; }
                /// <summary>
                /// Module entries looked up by a numeric id.
                /// </summary>
                public Dictionary<uint, ModuleEntry> ModuleEntriesToId { get; set; }
            }
        }
    }
}
