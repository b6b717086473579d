/*
 * Turns the object dictionary of a slave's ESI profile into EcEniCoeOdObject instances. CreateOd
 * walks the profile's objects, and CreateObject expands a complex type into one entry per sub
 * item, or one entry per element for an array sub item. CreateEntry resolves enumeration types to
 * their base type and fills in default bytes, and MapFlags turns the ESI's read/write access with
 * state restrictions into access per state. MapAccessRestrictions does the reverse, and both
 * directions rely on the States array for the order PreOp, SafeOp, Op.
 */
using System.Collections.Generic;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// Builds the CoE object dictionary of a slave (objects with their entries, types, flags and
    /// default values) from the dictionary of its ESI profile.
    /// </summary>
    internal class EcEniCoeOdCreator
    {
        public class CoeOd
        {
            public CoeOd()
            {
                Objects = new SortedDictionary<uint, EcEniCoeOdObject>();
            }

            public SortedDictionary<uint, EcEniCoeOdObject> Objects { get; private set; }
        }

        /// <summary>
        /// Positions 0, 1 and 2 of this array match the PreOp, SafeOp and Op access fields in both
        /// flag conversions; changing the order would swap the states.
        /// </summary>
        private static readonly EcInfoOdAccessRestrictions[] States =
            { EcInfoOdAccessRestrictions.EPreOp, EcInfoOdAccessRestrictions.ESafeOp, EcInfoOdAccessRestrictions.EOp };

        private readonly EcEniSlave _slave;

        public EcEniCoeOdCreator(EcEniSlave slave)
        {
            _slave = slave;
        }

        /// <summary>
        /// The dictionary of the slave's profile, or null without one. With
        /// <paramref name="groupSearchOnly"/> the entries carry no values (RawValue null).
        /// </summary>
        public CoeOd CreateOd(bool groupSearchOnly)
        {
            var profile = _slave.SlaveConfig.Settings.Profile;
            // No profile or no dictionary yields null rather than an empty CoeOd, so callers must
            // check for it.
            if (profile == null || profile.ObjectDictionary == null) return null;
            var od = profile.ObjectDictionary;
            var result = new CoeOd();
            // Objects are keyed by index, so if two profile objects share an index, the later one
            // replaces the earlier.
            foreach (var obj in od.Objects.Values) result.Objects[obj.Index] = CreateObject(od, obj, groupSearchOnly);
            return result;
        }

        /// <summary>
        /// Returns null for a null or unknown name. Callers test the kind of type with "as", so a
        /// missing type and a type of another kind both come out as null.
        /// </summary>
        private static EcInfoOdDataType Lookup(EcInfoOd od, string typeName)
        {
            EcInfoOdDataType dt;
            return typeName != null && od.DataTypes.TryGetValue(typeName, out dt) ? dt : null;
        }

        private static EcEniCoeOdObject CreateObject(EcInfoOd od, EcInfoOdObject obj, bool noValues)
        {
            var result = new EcEniCoeOdObject
            {
                Index = obj.Index,
                Name = obj.Name,
                BitSize = obj.BitSize,
                DependOnSlot = obj.DependOnSlot,
                DependOnSlotGroup = obj.DependOnSlotGroup
            };
            var complex = Lookup(od, obj.TypeName) as EcInfoOdDataTypeComplex;
            // A simple type, an unknown type or a complex type without sub items gives a single
            // entry at sub index 0. That entry takes the object's own name, type, size, flags and
            // info.
            if (complex == null || complex.SubItems.Count == 0)
            {
                result.Entries[0] = CreateEntry(od, 0, obj.Name, obj.TypeName, obj.BitSize, obj.Flags, obj.Info, noValues);
                return result;
            }

            uint next = 0;
            foreach (var si in complex.SubItems.Values)
            {
                // An explicit sub index resets the count, so items with SubIndex null, 5 and null
                // get 0, 5 and 6.
                uint subIndex = si.SubIndex ?? next;
                var array = Lookup(od, si.TypeName) as EcInfoOdDataTypeArray;
                // Only implicit sub items of an array type with a dimension are expanded. Arrays
                // with BYTE or USINT elements stay a single entry, which Parse reads as an octet
                // string. An unparsable base type gives null, which is not EByte, so such an array
                // does expand.
                if (si.SubIndex == null && array != null && array.Dim.Count > 0 && EcEniCoeOdDataTypeHelper.Parse(array.BaseTypeName) != EcEniCoeOdDataType.EByte
                    && array.BaseTypeName != "USINT")
                {
                    // the elements of an array object each have a sub index of their own
                    uint elements = array.Dim[0].Elements;
                    // The element size is the item's size divided by the element count, as an
                    // integer: 64 bits over 4 elements gives 16, and zero elements gives 0 with
                    // the loop adding nothing.
                    uint elemBits = elements == 0 ? 0 : si.BitSize / elements;
                    for (uint e = 0; e < elements; e++)
                    {
                        // The generated name, for example "SubIndex 003", is also the key
                        // SubItemInfo uses to find the element's info.
                        var name = string.Format("SubIndex {0:D3}", subIndex + e);
                        result.Entries[subIndex + e] = CreateEntry(od, subIndex + e, name, array.BaseTypeName, elemBits, si.Flags ?? obj.Flags,
                            SubItemInfo(obj, name), noValues);
                    }
                    // Counting resumes after the last element: starting at sub index 1 with 3
                    // elements, the entries are 1, 2 and 3, and the next implicit item gets 4.
                    next = subIndex + elements;
                    continue;
                }
                result.Entries[subIndex] = CreateEntry(od, subIndex, si.Name, si.TypeName, si.BitSize, si.Flags ?? obj.Flags, SubItemInfo(obj, si.Name), noValues);
                next = subIndex + 1;
            }
            return result;
        }

        private static EcInfoOdObjectInfo SubItemInfo(EcInfoOdObject obj, string name)
        {
            if (obj.Info == null) return null;
            // Takes the first info sub item with the same name; the result is null if the object
            // has no info or no name matches.
            var subItem = obj.Info.SubItems.FirstOrDefault(s => s.Name == name);
            return subItem == null ? null : subItem.Info;
        }

        private static EcEniCoeOdEntry CreateEntry(EcInfoOd od, uint subIndex, string name, string typeName, uint bitSize, EcInfoOdFlags flags,
            EcInfoOdObjectInfo info, bool noValues)
        {
            var entry = new EcEniCoeOdEntry
            {
                SubIndex = subIndex,
                Name = name,
                BitSize = bitSize,
                Flags = MapFlags(flags),
                Unit = info == null ? null : info.Unit
            };
            var baseName = typeName;
            var enumType = Lookup(od, typeName) as EcInfoOdDataTypeEnum;
            if (enumType != null)
            {
                baseName = enumType.BaseTypeName;
                entry.CoeOdEnumDescription = new EcEniCoeOdEntry.EnumDescription
                {
                    Name = enumType.Name,
                    Constants = enumType.Constants.Select(c => new EcEniCoeOdEnumConstant { Name = c.Text, Value = c.Enum }).ToList()
                };
            }
            // A type name Parse does not know leaves the value typed as an octet string.
            entry.Value.Type = EcEniCoeOdDataTypeHelper.Parse(baseName) ?? EcEniCoeOdDataType.EOctetString;
            if (!noValues) entry.Value.RawValue = DefaultData(info, bitSize);
            return entry;
        }

        /// <summary>The default of the ESI (DefaultData, else DefaultValue, else DefaultString), else zeros.</summary>
        private static byte[] DefaultData(EcInfoOdObjectInfo info, uint bitSize)
        {
            // The byte count for the size is at least one: 12 bits give 2, and 0 bits give 1.
            int len = (int)System.Math.Max(1, (bitSize + 7) / 8);
            // DefaultData is returned as it is, even if its length differs from the entry size.
            if (info != null && info.DefaultData != null) return info.DefaultData;
            var data = new byte[len];
            if (info != null && info.DefaultValue.HasValue)
            {
                // Stores the lowest byte first, at most eight bytes: 0x1234 in 16 bits gives 0x34,
                // 0x12.
                for (int i = 0; i < len && i < 8; i++) data[i] = (byte)(info.DefaultValue.Value >> (8 * i));
            }
            else if (info != null && info.DefaultString != null)
            {
                // Replaces the zeroed buffer, so the result has the string's length;
                // Encoding.ASCII turns characters outside ASCII into '?'.
                data = System.Text.Encoding.ASCII.GetBytes(info.DefaultString);
            }
            return data;
        }

        private static bool Allows(EcInfoOdAccessRestrictions restrictions, EcInfoOdAccessRestrictions state)
        {
            // Each two-state restriction excludes the one remaining state, and any single-state
            // value allows only itself.
            switch (restrictions)
            {
                case EcInfoOdAccessRestrictions.ENoRestrictions: return true;
                case EcInfoOdAccessRestrictions.EPreOpSafeOp: return state != EcInfoOdAccessRestrictions.EOp;
                case EcInfoOdAccessRestrictions.EPreOpOp: return state != EcInfoOdAccessRestrictions.ESafeOp;
                case EcInfoOdAccessRestrictions.ESafeOpOp: return state != EcInfoOdAccessRestrictions.EPreOp;
                default: return restrictions == state;
            }
        }

        /// <summary>The ESI's access (read/write with their state restrictions) as access per state.</summary>
        private static EcEniCoeOdFlags MapFlags(EcInfoOdFlags flags)
        {
            var result = new EcEniCoeOdFlags();
            // Without ESI flags, the entry keeps the defaults of a new EcEniCoeOdFlags: EReadOnly
            // in every state and no PDO mapping.
            if (flags == null) return result;
            var access = flags.Access ?? new EcInfoOdAccess();
            var perState = States.Select(state =>
            {
                // Read needs access other than write-only and a read restriction that allows the
                // state, and write works the same way. A state with neither still shows as
                // read-only. For example, rw with no read restriction and write restriction EPreOp
                // gives rw,ro,ro.
                bool read = access.AccessFlags != EcInfoOdAccessFlags.EWo && Allows(access.ReadRestrictions, state);
                bool write = access.AccessFlags != EcInfoOdAccessFlags.ERo && Allows(access.WriteRestrictions, state);
                return read && write ? EcEniCoeOdAccessFlags.EReadWrite : write ? EcEniCoeOdAccessFlags.EWriteOnly : EcEniCoeOdAccessFlags.EReadOnly;
            }).ToArray();
            result.PreOpAccess = perState[0];
            result.SafeOpAccess = perState[1];
            result.OpAccess = perState[2];
            // A missing PDO mapping counts as none, so neither direction is set.
            var mapping = flags.PdoMapping ?? EcInfoOdPdoMapping.ENone;
            result.RxPdoMapping = mapping == EcInfoOdPdoMapping.ERxPdo || mapping == EcInfoOdPdoMapping.ETxOrRxPdo;
            result.TxPdoMapping = mapping == EcInfoOdPdoMapping.ETxPdo || mapping == EcInfoOdPdoMapping.ETxOrRxPdo;
            result.Backup = flags.Backup;
            result.Setting = flags.Setting;
            return result;
        }

        /// <summary>Access per state back to the ESI's access with its read and write restrictions.</summary>
        public static EcInfoOdFlags MapAccessRestrictions(EcEniCoeOdFlags flags)
        {
            var result = new EcInfoOdFlags();
            result.InitDefaults();
            if (flags == null) return result;
            var access = new[] { flags.PreOpAccess, flags.SafeOpAccess, flags.OpAccess };
            // A state is readable unless it is write-only and writable unless it is read-only; the
            // index parameter of Where pairs each state with its access.
            var readStates = States.Where((s, i) => access[i] != EcEniCoeOdAccessFlags.EWriteOnly).ToList();
            var writeStates = States.Where((s, i) => access[i] != EcEniCoeOdAccessFlags.EReadOnly).ToList();
            // For rw,ro,ro, reads in all three states and writes only in PreOp give ERw, no read
            // restriction and write restriction EPreOp, which MapFlags turns back into rw,ro,ro.
            result.Access.AccessFlags = writeStates.Count == 0 ? EcInfoOdAccessFlags.ERo : readStates.Count == 0 ? EcInfoOdAccessFlags.EWo : EcInfoOdAccessFlags.ERw;
            result.Access.ReadRestrictions = Restriction(readStates);
            result.Access.WriteRestrictions = Restriction(writeStates);
            result.PdoMapping = flags.RxPdoMapping && flags.TxPdoMapping ? EcInfoOdPdoMapping.ETxOrRxPdo
                : flags.RxPdoMapping ? EcInfoOdPdoMapping.ERxPdo : flags.TxPdoMapping ? EcInfoOdPdoMapping.ETxPdo : EcInfoOdPdoMapping.ENone;
            result.Backup = flags.Backup;
            result.Setting = flags.Setting;
            return result;
        }

        private static EcInfoOdAccessRestrictions Restriction(List<EcInfoOdAccessRestrictions> states)
        {
            // Zero or three states need no restriction; an empty list occurs only when the access
            // flag already rules out that direction. A pair of states is named by the one state it
            // leaves out.
            if (states.Count == 0 || states.Count == 3) return EcInfoOdAccessRestrictions.ENoRestrictions;
            if (states.Count == 1) return states[0];
            if (!states.Contains(EcInfoOdAccessRestrictions.EOp)) return EcInfoOdAccessRestrictions.EPreOpSafeOp;
            if (!states.Contains(EcInfoOdAccessRestrictions.ESafeOp)) return EcInfoOdAccessRestrictions.EPreOpOp;
            return EcInfoOdAccessRestrictions.ESafeOpOp;
        }
    }
}
