/*
 * Holds the ESI cache as a DataSet of nine tables, each a Table<TRow> whose row factory makes
 * NewRow return the matching typed row class. Typed row properties read columns through Get, which
 * turns DBNull into null or zero. DeviceRow reaches its file, vendor, group and image rows by
 * lookups in the same DataSet. Most rows are made with a New…Row method, filled, then attached
 * with the matching Add method; AddGeneralRow, AddReferenceRow and AddImageRow do both steps in
 * one call. Primary keys on File, Vendor, Group, Image and Device let Find work and make Rows.Add
 * reject duplicates.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// The ESI cache as a typed DataSet, written to and read from the engine's ESICache.xml:
    /// General (Version, Hash of the ESI folder), File, Reference (files an ESI names), Vendor,
    /// Group, Image, Device, SubDevice and HideType. Devices are unique by vendor, product code and
    /// revision.
    /// </summary>
    public class EcEsiCacheDb : DataSet
    {
        /// <summary>
        /// A table of typed rows that can be enumerated (from X row in table)
        /// </summary>
        public class Table<TRow> : DataTable, IEnumerable<TRow> where TRow : DataRow
        {
            /// <summary>
            /// DataTable calls this through NewRowFromBuilder, so NewRow yields a TRow.
            /// </summary>
            private readonly Func<DataRowBuilder, TRow> _create;

            public Table(string name, Func<DataRowBuilder, TRow> create) : base(name)
            {
                _create = create;
            }

            /// <summary>
            /// Tells DataTable which row class the table holds, matching what _create builds.
            /// </summary>
            protected override Type GetRowType()
            {
                return typeof(TRow);
            }

            protected override DataRow NewRowFromBuilder(DataRowBuilder builder)
            {
                return _create(builder);
            }

            /// <summary>
            /// The cast holds because NewRowFromBuilder returns the factory's TRow. The row stays
            /// detached until it is added to Rows.
            /// </summary>
            public TRow NewTypedRow()
            {
                return (TRow)NewRow();
            }

            public IEnumerator<TRow> GetEnumerator()
            {
                // Cast needs every row to be a TRow, which the factory provides.
                return Rows.Cast<TRow>().GetEnumerator();
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }

            /// <summary>
            /// Columns are added in call order. Auto-increment columns number rows from 1 in steps
            /// of 1; for example, the first image gets id 1 and the second gets 2. Other value-type
            /// columns get their type's default, 0 or false, so an unset one reads as 0 rather than
            /// DBNull. String and byte array columns get no default and stay DBNull until set.
            /// </summary>
            internal DataColumn Column<T>(string name, bool autoIncrement = false)
            {
                var column = Columns.Add(name, typeof(T));
                if (autoIncrement)
                {
                    column.AutoIncrement = true;
                    column.AutoIncrementSeed = 1;
                }
                else if (typeof(T).IsValueType)
                {
                    column.DefaultValue = Activator.CreateInstance(typeof(T));
                }
                return column;
            }
        }

        /// <summary>
        /// Value of a column; a DBNull string or byte array is null
        /// </summary>
        private static T Get<T>(DataRow row, string column)
        {
            object value = row[column];
            // The cast unboxes, so the stored value has to be exactly T; the typed columns keep it
            // that way. For number columns, DBNull gives 0.
            return value == DBNull.Value ? default(T) : (T)value;
        }

        public class GeneralRow : DataRow
        {
            internal GeneralRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// General has no primary key, so the same key can be added more than once.
            /// </summary>
            public string Key { get { return Get<string>(this, "Key"); } set { this["Key"] = value; } }
            public string Value { get { return Get<string>(this, "Value"); } set { this["Value"] = value; } }
        }

        public class FileRow : DataRow
        {
            internal FileRow(DataRowBuilder builder) : base(builder) { }
            public int FileId { get { return Get<int>(this, "FileId"); } set { this["FileId"] = value; } }
            public string FileName { get { return Get<string>(this, "FileName"); } set { this["FileName"] = value; } }
            public int FileVersion { get { return Get<int>(this, "FileVersion"); } set { this["FileVersion"] = value; } }
        }

        public class ReferenceRow : DataRow
        {
            internal ReferenceRow(DataRowBuilder builder) : base(builder) { }
            public int FileId { get { return Get<int>(this, "FileId"); } set { this["FileId"] = value; } }
            public string ReferenceName { get { return Get<string>(this, "ReferenceName"); } set { this["ReferenceName"] = value; } }
        }

        public class VendorRow : DataRow
        {
            internal VendorRow(DataRowBuilder builder) : base(builder) { }
            public uint VendorId { get { return Get<uint>(this, "VendorId"); } set { this["VendorId"] = value; } }
            public string VendorName { get { return Get<string>(this, "VendorName"); } set { this["VendorName"] = value; } }
            public int ImageId { get { return Get<int>(this, "ImageId"); } set { this["ImageId"] = value; } }
        }

        public class GroupRow : DataRow
        {
            internal GroupRow(DataRowBuilder builder) : base(builder) { }
            public string GroupId { get { return Get<string>(this, "GroupId"); } set { this["GroupId"] = value; } }
            public uint VendorId { get { return Get<uint>(this, "VendorId"); } set { this["VendorId"] = value; } }
            public string Description { get { return Get<string>(this, "Description"); } set { this["Description"] = value; } }
            public int ImageId { get { return Get<int>(this, "ImageId"); } set { this["ImageId"] = value; } }
        }

        public class ImageRow : DataRow
        {
            internal ImageRow(DataRowBuilder builder) : base(builder) { }
            public int ImageId { get { return Get<int>(this, "ImageId"); } set { this["ImageId"] = value; } }
            public byte[] Data { get { return Get<byte[]>(this, "Data"); } set { this["Data"] = value; } }
        }

        public class DeviceRow : DataRow
        {
            internal DeviceRow(DataRowBuilder builder) : base(builder) { }
            /// <summary>
            /// Table.DataSet is this EcEsiCacheDb because the constructor adds every table to it.
            /// </summary>
            private EcEsiCacheDb Db { get { return (EcEsiCacheDb)Table.DataSet; } }
            public int DeviceId { get { return Get<int>(this, "DeviceId"); } set { this["DeviceId"] = value; } }
            /// <summary>
            /// Position of the device among the devices of its file
            /// </summary>
            public uint DeviceIdx { get { return Get<uint>(this, "DeviceIdx"); } set { this["DeviceIdx"] = value; } }
            public int FileId { get { return Get<int>(this, "FileId"); } set { this["FileId"] = value; } }
            public uint VendorId { get { return Get<uint>(this, "VendorId"); } set { this["VendorId"] = value; } }
            public uint ProductCode { get { return Get<uint>(this, "ProductCode"); } set { this["ProductCode"] = value; } }
            public uint RevisionNo { get { return Get<uint>(this, "RevisionNo"); } set { this["RevisionNo"] = value; } }
            public string Name { get { return Get<string>(this, "Name"); } set { this["Name"] = value; } }
            public string Physics { get { return Get<string>(this, "Physics"); } set { this["Physics"] = value; } }
            public string GroupId { get { return Get<string>(this, "GroupId"); } set { this["GroupId"] = value; } }
            public int ImageId { get { return Get<int>(this, "ImageId"); } set { this["ImageId"] = value; } }
            public string Url { get { return Get<string>(this, "Url"); } set { this["Url"] = value; } }
            public string Description { get { return Get<string>(this, "Description"); } set { this["Description"] = value; } }

            /// <summary>
            /// A linear search over File; null when no row has this id.
            /// </summary>
            public FileRow FileRow { get { return Db.File.FirstOrDefault(f => f.FileId == FileId); } }
            /// <summary>
            /// A keyed lookup on Vendor; null for an unknown vendor.
            /// </summary>
            public VendorRow VendorRow { get { return Db.FindByVendorId(VendorId); } }
            /// <summary>
            /// Null when GroupId is null or when no group matches both the group id and the vendor.
            /// </summary>
            public GroupRow GroupRow { get { return Db.FindByGroupIdVendorId(GroupId, VendorId); } }

            /// <summary>
            /// The image with the given id, null for id 0 or an unknown id
            /// </summary>
            public byte[] GetImageData(int imageId)
            {
                // Ids handed out by the auto-increment column start at 1, so id 0, which
                // AddImageRow returns for no image, finds nothing.
                ImageRow image = Db.Image.FirstOrDefault(i => i.ImageId == imageId);
                return image == null ? null : image.Data;
            }
        }

        public class SubDeviceRow : DataRow
        {
            internal SubDeviceRow(DataRowBuilder builder) : base(builder) { }
            public int DeviceId { get { return Get<int>(this, "DeviceId"); } set { this["DeviceId"] = value; } }
            public uint ProductCode { get { return Get<uint>(this, "ProductCode"); } set { this["ProductCode"] = value; } }
            public uint RevisionNo { get { return Get<uint>(this, "RevisionNo"); } set { this["RevisionNo"] = value; } }
            public uint PreviousDevice { get { return Get<uint>(this, "PreviousDevice"); } set { this["PreviousDevice"] = value; } }
            public uint PreviousPortNo { get { return Get<uint>(this, "PreviousPortNo"); } set { this["PreviousPortNo"] = value; } }
        }

        public class HideTypeRow : DataRow
        {
            internal HideTypeRow(DataRowBuilder builder) : base(builder) { }
            public int DeviceId { get { return Get<int>(this, "DeviceId"); } set { this["DeviceId"] = value; } }
            public uint ProductCode { get { return Get<uint>(this, "ProductCode"); } set { this["ProductCode"] = value; } }
            public uint RevisionNo { get { return Get<uint>(this, "RevisionNo"); } set { this["RevisionNo"] = value; } }
        }

        public Table<GeneralRow> General { get; private set; }
        public Table<FileRow> File { get; private set; }
        public Table<ReferenceRow> Reference { get; private set; }
        public Table<VendorRow> Vendor { get; private set; }
        public Table<GroupRow> Group { get; private set; }
        public Table<ImageRow> Image { get; private set; }
        public Table<DeviceRow> Device { get; private set; }
        public Table<SubDeviceRow> SubDevice { get; private set; }
        public Table<HideTypeRow> HideType { get; private set; }

        public EcEsiCacheDb() : base("EcEsiCacheDb")
        {
            General = new Table<GeneralRow>("General", b => new GeneralRow(b));
            General.Column<string>("Key");
            General.Column<string>("Value");

            File = new Table<FileRow>("File", b => new FileRow(b));
            // FileId is both the key and auto-increment, so the table sets a file row's id rather
            // than the caller.
            File.PrimaryKey = new[] { File.Column<int>("FileId", true) };
            File.Column<string>("FileName");
            File.Column<int>("FileVersion");

            Reference = new Table<ReferenceRow>("Reference", b => new ReferenceRow(b));
            Reference.Column<int>("FileId");
            Reference.Column<string>("ReferenceName");

            Vendor = new Table<VendorRow>("Vendor", b => new VendorRow(b));
            // VendorId is the key but is not auto-increment. Adding a second row with the same id
            // throws, so ContainsVendor can be checked first.
            Vendor.PrimaryKey = new[] { Vendor.Column<uint>("VendorId") };
            Vendor.Column<string>("VendorName");
            Vendor.Column<int>("ImageId");

            Group = new Table<GroupRow>("Group", b => new GroupRow(b));
            // A group is unique by the pair, so one group id can appear once for each vendor.
            Group.PrimaryKey = new[] { Group.Column<string>("GroupId"), Group.Column<uint>("VendorId") };
            Group.Column<string>("Description");
            Group.Column<int>("ImageId");

            Image = new Table<ImageRow>("Image", b => new ImageRow(b));
            Image.PrimaryKey = new[] { Image.Column<int>("ImageId", true) };
            Image.Column<byte[]>("Data");

            Device = new Table<DeviceRow>("Device", b => new DeviceRow(b));
            // DeviceId is numbered automatically but isn't the key; SubDevice and HideType rows
            // carry it.
            Device.Column<int>("DeviceId", true);
            Device.Column<uint>("DeviceIdx");
            Device.Column<int>("FileId");
            // The key columns are created inside the array, so they sit between FileId and Name in
            // column order. Their order here is the value order Find expects.
            Device.PrimaryKey = new[] { Device.Column<uint>("VendorId"), Device.Column<uint>("ProductCode"), Device.Column<uint>("RevisionNo") };
            Device.Column<string>("Name");
            Device.Column<string>("Physics");
            Device.Column<string>("GroupId");
            Device.Column<int>("ImageId");
            Device.Column<string>("Url");
            Device.Column<string>("Description");

            SubDevice = new Table<SubDeviceRow>("SubDevice", b => new SubDeviceRow(b));
            // SubDevice and HideType have no primary key, so Find can't be used on them and
            // duplicate rows are accepted.
            SubDevice.Column<int>("DeviceId");
            SubDevice.Column<uint>("ProductCode");
            SubDevice.Column<uint>("RevisionNo");
            SubDevice.Column<uint>("PreviousDevice");
            SubDevice.Column<uint>("PreviousPortNo");

            HideType = new Table<HideTypeRow>("HideType", b => new HideTypeRow(b));
            HideType.Column<int>("DeviceId");
            HideType.Column<uint>("ProductCode");
            HideType.Column<uint>("RevisionNo");

            // Only after this do the tables belong to the DataSet, which DeviceRow's lookups
            // through Table.DataSet need.
            Tables.AddRange(new DataTable[] { General, File, Reference, Vendor, Group, Image, Device, SubDevice, HideType });
        }

        public void AddGeneralRow(string key, string value)
        {
            var row = General.NewTypedRow();
            row.Key = key;
            row.Value = value;
            General.Rows.Add(row);
        }

        public FileRow NewFileRow() { return File.NewTypedRow(); }
        public void AddFileRow(FileRow row) { File.Rows.Add(row); }

        public void AddReferenceRow(int fileId, string referenceName)
        {
            var row = Reference.NewTypedRow();
            row.FileId = fileId;
            row.ReferenceName = referenceName;
            // No relation is defined, so FileId is not checked against File.
            Reference.Rows.Add(row);
        }

        public VendorRow NewVendorRow() { return Vendor.NewTypedRow(); }
        public void AddVendorRow(VendorRow row) { Vendor.Rows.Add(row); }
        public bool ContainsVendor(uint vendorId) { return FindByVendorId(vendorId) != null; }
        public VendorRow FindByVendorId(uint vendorId) { return (VendorRow)Vendor.Rows.Find(vendorId); }

        public GroupRow NewGroupRow() { return Group.NewTypedRow(); }
        public void AddGroupRow(GroupRow row) { Group.Rows.Add(row); }
        public bool ContainsGroup(string groupId, uint vendorId) { return FindByGroupIdVendorId(groupId, vendorId) != null; }

        public GroupRow FindByGroupIdVendorId(string groupId, uint vendorId)
        {
            // A null group id returns null at once without reaching Find.
            return groupId == null ? null : (GroupRow)Group.Rows.Find(new object[] { groupId, vendorId });
        }

        /// <summary>
        /// Stores an image and returns its id; no image gives 0 and stores nothing.
        /// </summary>
        public int AddImageRow(byte[] data)
        {
            if (data == null || data.Length == 0) return 0;
            var row = Image.NewTypedRow();
            row.Data = data;
            Image.Rows.Add(row);
            // The id is read after Rows.Add from the auto-increment column; for example, it is 1
            // for the first image added to an empty table.
            return row.ImageId;
        }

        public DeviceRow NewDeviceRow() { return Device.NewTypedRow(); }
        /// <summary>
        /// Adding a device whose vendor, product code and revision are already present throws.
        /// </summary>
        public void AddDeviceRow(DeviceRow row) { Device.Rows.Add(row); }

        public DeviceRow FindByVendorIdProductCodeRevisionNo(uint vendorId, uint productCode, uint revisionNo)
        {
            // The values have to be in key order: vendor, product code, revision. Null when no
            // device matches.
            return (DeviceRow)Device.Rows.Find(new object[] { vendorId, productCode, revisionNo });
        }

        public SubDeviceRow NewSubDeviceRow() { return SubDevice.NewTypedRow(); }
        public void AddSubDeviceRow(SubDeviceRow row) { SubDevice.Rows.Add(row); }

        public HideTypeRow NewHideTypeRow() { return HideType.NewTypedRow(); }
        public void AddHideTypeRow(HideTypeRow row) { HideType.Rows.Add(row); }
    }
}
