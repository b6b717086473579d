/*
 * Holds a cache of device, vendor and module records and reloads it from an XML file. Parse hands
 * the whole file text to XmlObjectSerializer, which builds a temporary ESICache. It then moves
 * that object's three lists into this instance. Device, Module and Vendor are plain records: their
 * string properties start as empty strings rather than null, and their numeric ones start at zero.
 */
namespace Delta.ESIPaser.EsiCache
{
    using System.Collections.Generic;
    using System.IO;
    using Delta.General.IO;

    /// <summary>
    /// Esi檔快取檔
    /// </summary>
    public class ESICache
    {
        /// <summary>
        /// Device資訊列表
        /// </summary>
        public List<Device> Devices = new List<Device>();

        /// <summary>
        /// Vendor資訊列表
        /// </summary>
        public List<Vendor> Vendors = new List<Vendor>();

        /// <summary>
        /// Module資訊列表
        /// </summary>
        public List<Module> Modules = new List<Module>();

        /// <summary>
        /// 讀取Esi快取檔
        /// </summary>
        /// <param name="filePath">快取路徑</param>
        /// <returns></returns>
        public bool Parse(string filePath)
        {
            // A missing file returns false at once and leaves the current lists as they are.
            if (File.Exists(filePath))
            {
                string content = File.ReadAllText(filePath);
                try
                {
                    // The lists of this instance are replaced only after deserialization returns.
                    // If it throws, the catch below returns false and the earlier contents stay in
                    // place.
                    var tempCache = XmlObjectSerializer.Deserialize<ESICache>(content);
                    this.Devices = tempCache.Devices;
                    this.Vendors = tempCache.Vendors;
                    this.Modules = tempCache.Modules;
                    return true;
                }
                catch
                {
                    // Any exception from deserialization or from reading the result's lists ends
                    // here as a plain false, so the caller gets no detail about why parsing
                    // failed.
                    return false;
                }
            }
            else
            {
                return false;
            }
        }
    }

    /// <summary>
    /// 裝置資訊
    /// </summary>
    public class Device
    {
        public uint VendorID { get; set; }

        public uint ProductCode { get; set; }

        public uint RevisionNo { get; set; }

        public string Physics { get; set; } = "";

        public uint DeviceIdx { get; set; }

        public string Name { get; set; } = "";

        public string Description { get; set; } = "";

        public string GroupID { get; set; } = "";

        public string GroupImage { get; set; } = "";

        public string DeviceImage { get; set; } = "";

        public string IniPath { get; set; } = "";

        public string XmlPath { get; set; } = "";

        /// <summary>
        /// 模塊是否支持MDP
        /// </summary>
        public bool SupportMdp { get; set; }
    }

    /// <summary>
    /// 模塊資訊
    /// </summary>
    public class Module
    {
        public uint VendorID { get; set; }

        public string Name { get; set; } = "";

        public uint ModuleIndent { get; set; }

        public string ModuleClass { get; set; } = "";

        public string ModuleImage { get; set; } = "";

        public int ModulePDOGroup { get; set; } = 0;

        public string DBPath { get; set; } = "";

        public string XmlPath { get; set; } = "";
    }

    /// <summary>
    /// Vendor資訊
    /// </summary>
    public class Vendor
    {
        public uint VendorID { get; set; }

        public string VendorName { get; set; } = "";

        public string CompanyImage { get; set; } = "";

        public string XmlPath { get; set; } = "";
    }
}
