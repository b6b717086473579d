/*
 * Value structs for uploaded network data: a module with station, port and adapter records, and an
 * RTU module's info with a config map from index to label.
 */
using System;
using System.Collections.Generic;
using static EIPBuilder.NetworkNode.NodeInfo;
namespace EIPBuilder.EIP
{
    public struct AdaterData
    {
         //Network Info
        public string IpAddr;

        //AdapterInfo;
        public UInt16 Vendor;
        public UInt16 ProdType;
        public UInt16 ProCode;
        public UInt16 Major;
        public UInt16 Minor;
        public string LabelName;
        public bool isRTUDevice;
        public string EDSFileName;
    }

    public struct RTUData
    {
        // By ModeInfo & EDSFile
        public NetworkNode.ModuleInfo ModInfo;
        public NetworkNode.NodeInfo NodeInfo;
        public string ChassisEdsPath;
        public Dictionary<int/*Inx*/, string/*Label*/> Config;
    }

    public struct UploadData 
    {
        // ModeInfo & child adapter
        public NetworkNode.ModuleInfo ModInfo;
        public int StationId;
        public int PortInx;

        /////附帶的選填資訊
        public int NetworkId;

        /// <summary>
        /// These are structs, so every copy shares this same List reference, and changing an item
        /// through one copy shows in all copies.
        /// </summary>
        public List<AdaterData> Adapters;
    }
}
