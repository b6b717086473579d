using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// The engine's door to the ESI files: loads or builds the ESI cache (EcEsiCache.Instance, shared
    /// by all engines), adds ESI files to the ESI folder and finds devices in the cache. Notifications
    /// go to the engine it was created for.
    /// </summary>
    public class EcEsiManager
    {
        /// <summary>
        /// A device of the cache as callers list it
        /// </summary>
        public class Device
        {
            public uint VendorId { get; set; }
            public uint ProductCode { get; set; }
            public uint RevisionNo { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            /// <summary>
            /// The port physics of all revisions of this product, e.g. "YYE"; null if unknown
            /// </summary>
            public string AggregatePhysics { get; set; }
        }

        private readonly EcEniEngineApp _eniEngine;

        private EcEsiManager(EcEniEngineApp eniEngine)
        {
            _eniEngine = eniEngine;
        }

        public static EcEsiManager Create(EcEniEngineApp eniEngine)
        {
            return new EcEsiManager(eniEngine);
        }

        private static EcEsiCache Cache
        {
            get { return EcEsiCache.Instance; }
        }

        public EcEsiCacheDb Devices
        {
            get { return Cache.Devices; }
        }

        /// <summary>
        /// Loads the cache file; it is built when missing, of another version, or when the ESI folder
        /// changed since it was written (its hash differs). With tryOnly nothing is built and false
        /// means no valid cache is loaded.
        /// </summary>
        public bool LoadCache(string esiLanguageTag = "1033", bool tryOnly = false)
        {
            if (!Cache.LoadCache(_eniEngine, esiLanguageTag, tryOnly)) return false;
            if (Cache.Devices == null) return true;
            if (Cache.WasCacheChanged(esiLanguageTag) == true)
            {
                if (tryOnly) return false;
                BuildCache(esiLanguageTag);
            }
            return true;
        }

        public void BuildCache(string esiLanguageTag = "1033", EcEsiManagerEsiReferenceHandler esiReferenceHandler = null)
        {
            Cache.BuildCache(_eniEngine, esiLanguageTag, esiReferenceHandler);
        }

        /// <summary>
        /// Copies an ESI file into the ESI folder when it parses and holds devices; the cache is
        /// rebuilt by the caller.
        /// </summary>
        public bool AddEsi(string path, string esiLanguageTag = "1033")
        {
            var fileIo = EcEniFile.GlobalIoManager as EcDefaultFileIo;
            if (fileIo == null || !File.Exists(path)) return false;

            try
            {
                using (var stream = File.OpenRead(path))
                {
                    EcEsiFile esiFile = ParseEsiFile(stream, path, esiLanguageTag);
                    if (esiFile == null || esiFile.Devices.Count == 0) return false;
                }
                Directory.CreateDirectory(fileIo.EsiPath);
                File.Copy(path, Path.Combine(fileIo.EsiPath, Path.GetFileName(path)), true);
                return true;
            }
            catch (Exception e)
            {
                _eniEngine.Notify(EcEniEngineCode.EErrReadingEsiFileFailed, e.Message);
                return false;
            }
        }

        /// <summary>
        /// The devices of a product, of one revision or (revisionNo null) of all revisions
        /// </summary>
        public Device[] GetDevices(uint vendorId, uint productCode, uint? revisionNo)
        {
            if (Devices == null) return new Device[0];

            var rows = Devices.Device.Where(d => d.VendorId == vendorId && d.ProductCode == productCode).ToList();
            string aggregatePhysics = rows.Count == 0 ? null
                : new string(rows.SelectMany(d => d.Physics ?? "").Distinct().ToArray());
            return rows.Where(d => revisionNo == null || d.RevisionNo == revisionNo.Value)
                       .Select(d => new Device
                       {
                           VendorId = d.VendorId,
                           ProductCode = d.ProductCode,
                           RevisionNo = d.RevisionNo,
                           Name = d.Name,
                           Description = d.Description,
                           AggregatePhysics = aggregatePhysics
                       }).ToArray();
        }

        public EcEsiFile ParseEsiFile(Stream stream, string esiName, string esiLanguageTag = "1033",
                                      EcEsiManagerEsiReferenceHandler esiReferenceHandler = null,
                                      bool ignoreEsiSchema = false, EsiReferenceList infoReferences = null)
        {
            return Cache.ParseEsiFile(_eniEngine, stream, esiName, esiLanguageTag, esiReferenceHandler, ignoreEsiSchema, infoReferences);
        }

        internal EcDeviceData ReadEsiDevice(Stream stream, string esiName, uint deviceIdx, EsiReferenceList infoReferences = null)
        {
            return Cache.ReadDevice(_eniEngine, stream, esiName, deviceIdx, infoReferences);
        }

        internal EcDeviceData HitDevice(string esiName, uint deviceIdx)
        {
            return Cache.HitDevice(_eniEngine, esiName, deviceIdx);
        }

        public EcEsiCacheDb.DeviceRow FindFirstDevice(uint vendorId, uint productCode, uint revisionNo)
        {
            return Devices == null ? null : Cache.FindFirstDevice(vendorId, productCode, revisionNo);
        }

        public string FindEsiFileNameByFileId(int fileId)
        {
            if (Devices == null) return null;
            EcEsiCacheDb.FileRow file = Devices.File.FirstOrDefault(f => f.FileId == fileId);
            return file == null ? null : file.FileName;
        }

        /// <summary>
        /// Whether a file of the ESI folder is an ESI file (an .xml file)
        /// </summary>
        public static bool IsEsiFileFromEsiSet(string esiName, bool ignoreCase)
        {
            return esiName != null && esiName.EndsWith(".xml", ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal);
        }
    }

    /// <summary>
    /// Told about devices found twice while the cache is built: in another file (duplicate) or in
    /// the same file (invalid). Without one the engine is notified instead.
    /// </summary>
    public abstract class EcEsiManagerEsiReferenceHandler
    {
        public abstract void OnDuplicateDeviceFound(string esiName, string existingEsiName, uint vendorId, uint productCode,
                                                    uint revisionNo, string name, string existingName);

        public abstract void OnInvalidDeviceFound(string esiName, uint vendorId, uint productCode, uint revisionNo,
                                                  string name, string existingName);
    }

    /// <summary>
    /// Files an ESI refers to (module, dictionary, diagnosis, EDS files), given as streams by name
    /// instead of being read from the ESI folder
    /// </summary>
    public class EsiReferenceList : Dictionary<string, Stream>
    {
        public EsiReferenceList() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }

    /// <summary>
    /// Checks the sub devices of the built cache: a sub device row that names no device of the same
    /// vendor in the cache is dropped, so the cache lists only sub devices that can be created.
    /// </summary>
    internal class EcEsiSubDeviceManager
    {
        public void ProcessSubDevices()
        {
            EcEsiCacheDb db = EcEsiCache.Instance.Devices;
            if (db == null) return;

            foreach (EcEsiCacheDb.SubDeviceRow sub in db.SubDevice.ToList())
            {
                EcEsiCacheDb.DeviceRow parent = db.Device.FirstOrDefault(d => d.DeviceId == sub.DeviceId);
                if (parent == null || db.FindByVendorIdProductCodeRevisionNo(parent.VendorId, sub.ProductCode, sub.RevisionNo) == null)
                    db.SubDevice.Rows.Remove(sub);
            }
        }
    }
}
