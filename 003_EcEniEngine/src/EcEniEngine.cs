/*
 * Keeps one ENI configuration workspace together: a constructor builds an engine app, an ESI
 * manager, a device and a cache of template slaves, and hooks the engine's notifications into an
 * optional handler and an error list. Slaves are looked up or created through the nested cache,
 * which stores templates either by vendor, product and revision or by a nonzero unique id, and
 * serializes itself into bytes or XML on demand. `Write` and `Equals` produce ENI output through
 * the device. The second namespace block builds module groups and slot entries for modular devices
 * from module type, module class and slot descriptions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using EcResources;

namespace EcEniEngine
{
 
    public partial class EcEniFile : IDisposable
    {
        // ..........................................................
        private readonly IErrorHandler _errorHandler;

        public EcEniEngineApp EniEngine { get; private set; }
        public EcEsiManager EsiManager { get; private set; }

        /// <summary>
        /// Set in the constructor, then passed to ESI parsing and to `LoadEsiDefaults` when a slave
        /// is built from an ESI file.
        /// </summary>
        public string LanguageTag { get; set; }
        
        /// <summary>
        /// Filled by the notification handler with formatted texts of codes at or above `Error`;
        /// `CreateEsiSlaveFromEsiFile` clears it and moves what loading produced into the slave.
        /// </summary>
        public List<string> EniEngineErrors { get; private set; }

        public EcEniDevice Device { get; private set; }

        // ..........................................................
        // Esi Cache

        public interface IErrorHandler
        {
            /// <summary>
            /// Called for every engine notification while `HideErrors` is false, before the level
            /// filter, so it also receives codes below `Error`.
            /// </summary>
            void HandleEniEngineNotification(EcEniEngineCode code, params object[] args);
        }

        /// <summary>
        /// Cache of template slaves bound to one device; entries with `UniqueId` 0 are found by
        /// vendor, product and revision, the others by id, and the `Modified` flag decides whether
        /// the stored serialization must be rebuilt.
        /// </summary>
        public class EsiSlaveCacheImpl : IDisposable
        {
            private EcEniDevice _device;

            /// <summary>
            /// Live list of cached templates; list order decides which entry `FirstOrDefault`
            /// lookups return when several match.
            /// </summary>
            private List<EcEniSlave> _esiSlaves;
            /// <summary>
            /// Memo of normalized byte images keyed by slave instance, filled only by
            /// `EsiSlaveToBytes` with `useCache` set and emptied by `Clear`.
            /// </summary>
            private Dictionary<EcEniSlave, byte[]> _esiSlavesAsBytes;
            /// <summary>
            /// Highest id handed out or found; `UpdateUniqueId` sets it to the maximum present
            /// after `Set`.
            /// </summary>
            private uint _uniqueId;
            /// <summary>
            /// Last serialized configuration; `GetAsBytes` returns it unchanged while it exists and
            /// `Modified` is false.
            /// </summary>
            private byte[] _cacheAsByteArray;

            public uint NextUniqueId
            {
                // Pre-increment, so after `Clear` the first id is 1 and 0 stays free to mean "no
                // unique id"; after `Set` with ids 3 and 7 the next call returns 8.
                get { return ++_uniqueId; }
            }

            /// <summary>
            /// Set by `Add`, `Remove`, `Set` and the reload methods; cleared only by `Clear` and
            /// `SetAsBytes`.
            /// </summary>
            public bool Modified { get; set; }

            public int Count
            {
                get { return _esiSlaves.Count; }
            }

            // ..........................................................

            public EsiSlaveCacheImpl(EcEniDevice device)
            {
                // Reuses `Clear` so construction and reset give the same empty state.
                Clear(device);
            }

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            protected virtual void Dispose(bool disposing)
            {
                // Only the explicit dispose path does work; the finalizer path returns at once.
                if (!disposing) return;

                Clear(_device);
                _device = null;
            }

            // ..........................................................

            public void Clear(EcEniDevice device)
            {
                // Drops all entries, the byte memo and the serialization, and rebinds the cache to
                // the given device.
                Modified = false;
                _device = device;
                
                _esiSlaves = new List<EcEniSlave>();
                _esiSlavesAsBytes = new Dictionary<EcEniSlave, byte[]>();
                _cacheAsByteArray = null;
                // With the counter at 0, `NextUniqueId` starts again at 1.
                _uniqueId = 0;
            }

            public EcEniSlave Add(uint esiSlaveId, EcEniSlave slave)
            {
                // The stored and returned object is the result of `Copy()` tagged with the given
                // id, so later changes to the argument do not reach the cache.
                EcEniSlave s = slave.Copy();
                s.UniqueId = esiSlaveId;
                Add(s);
                return s;
            }

            public void Add(EcEniSlave slave)
            {
                // No duplicate check: adding the same slave twice stores it twice.
                Modified = true;
                _esiSlaves.Add(slave);
            }

            public void Remove(EcEniSlave slave)
            {
                Modified = true;
                // `List.Remove` drops the first equal entry and is a no-op when none matches, yet
                // `Modified` is set either way.
                _esiSlaves.Remove(slave);
            }

            public EcEniSlave Get(int idx)
            {
                // An index outside 0..Count-1 throws `ArgumentOutOfRangeException`.
                return _esiSlaves[idx];
            }

            public List<EcEniSlave> Get()
            {
                // Returns the internal list itself; changes made through it do not set `Modified`.
                return _esiSlaves;
            }

            public byte[] GetAsBytes(bool repackModulesCache = true)
            {
                if ((_cacheAsByteArray == null) || Modified)
                {
                    // Orphaned module entries are removed first so the saved configuration only
                    // carries modules still referenced.
                    if (repackModulesCache) RepackModulesCache();

                    using (MemoryStream stream = new MemoryStream())
                    {
                        // Serialization goes through the owning app instance, not through this
                        // list alone.
                        EcEsiConfiguration.Save(_device.AppInstance, stream);
                        _cacheAsByteArray = stream.ToArray();
                    }
                }

                return _cacheAsByteArray;
            }

            public void RepackModulesCache()
            {
                if ((_cacheAsByteArray == null) || Modified)
                {
                    // Delegates to `EcEniFile.RepackModulesCache`, which keeps only module entries
                    // referenced by the device's config device.
                    _device.AppInstance.RepackModulesCache();
                }
            }

            public void ReloadEsiData(EcEniSlave slave)
            {
                // Resolves the cache's own entry, by id when the slave has one, otherwise by
                // identity among id-0 entries; with no match nothing changes and `Modified` stays
                // as it was.
                EcEniSlave orgSlave = FindOrgEsiSlave(slave);
                if (orgSlave != null)
                {
                    orgSlave.ReloadEsiDefaults();
                    Modified = true;
                }
            }

            public bool CanReloadEsiData()
            {
                // Probes each non-fake entry by creating a slave from its vendor, product and
                // revision; the first null result gives false, and an empty cache gives true.
                foreach (EcEniSlave esiSlave in _esiSlaves)
                {
                    if (esiSlave.IsFakeEsiSlave) continue;
                    EcEniSlave slave = EcEniSlave.CreateSlave(_device, esiSlave.VendorId,
                        esiSlave.ProductCode, esiSlave.RevisionNo, true);
                    if (slave == null) return false;
                }

                return true;
            }

            public void ReloadEsiData(bool resetModulesCache)
            {
                // Aborts without touching anything when any entry can no longer be created.
                if (Logger.InternalError.Assert(CanReloadEsiData(), "EcSlave.ReloadEsiData()")) return;

                if (resetModulesCache)
                {
                    // The modules cache is emptied, and the engine's
                    // `SkipRemoveOrphanedCacheEntries` flag set, before any entry reloads its
                    // defaults.
                    _device.AppInstance.ClearModulesCache();
                    _device.AppInstance.EniEngine.ModulesCache.SkipRemoveOrphanedCacheEntries = true;
                }

                foreach (EcEniSlave esiSlave in _esiSlaves)
                {
                    // Every entry is reloaded, fake placeholders included, since only
                    // `CanReloadEsiData` skips them.
                    esiSlave.ReloadEsiDefaults();
                }

                Modified = true;
            }

            public void Dump(string name = "")
            {
                // Writes to `Trace` the slave types sorted by `Type`, then the keys of the
                // engine's modules cache.
                Trace.WriteLine(@"ESI Cache ... " + name);

                List<EcEniSlave> esiCache = _device.AppInstance.EsiSlaveCache.Get();

                List<EcEniSlave> slaves = esiCache.OrderBy(s => s.Type).ToList();
                Trace.WriteLine(@"  Slaves: " + slaves.Count);

                foreach (EcEniSlave slave in slaves)
                {
                    Trace.WriteLine(@"    " + slave.Type);
                }

                Dictionary<string, EcInfoModuleTypeList> moduleTypeList = _device.AppInstance.EniEngine.ModulesCache.ModulesCache;
                Trace.WriteLine(@"  Modules: " + moduleTypeList.Count);
                if (moduleTypeList.Count > 0)
                {
                    foreach (var item in moduleTypeList)
                    {
                        Trace.WriteLine(@"    " + item.Key);
                    }
                }

                Trace.WriteLine(@"ESI Cache ... done");
            }

            public void DumpToFile(string fname)
            {
                // `XmlDocument.Save` creates or overwrites the file at the given path.
                XmlDocument doc = GetAsXmlDocument();
                doc.Save(fname);
            }

            // ..........................................................

            public XmlDocument GetAsXmlDocument()
            {
                // Builds a new document on each call; the byte cache is neither read nor updated.
                return EcEsiConfiguration.Save(_device.AppInstance);
            }

            public void Set(List<EcEniSlave> esiSlaves)
            {
                // Keeps the given list reference itself, then raises the id counter to the highest
                // id in it.
                Modified = true;
                _esiSlaves = esiSlaves;
                UpdateUniqueId();
            }

            public void SetAsBytes(byte[] esiSlaves)
            {
                Set(EcEsiConfiguration.Load(_device.AppInstance, esiSlaves));
                // The loaded bytes become the stored serialization and `Modified` is cleared, so
                // `GetAsBytes` returns this same array until the next change.
                _cacheAsByteArray = esiSlaves;
                Modified = false;
            }

            public void SetAsXmlDocument(XmlDocument esiSlaves)
            {
                // `Modified` stays true from `Set`, so the next `GetAsBytes` serializes again.
                Set(EcEsiConfiguration.Load(_device.AppInstance, esiSlaves));
            }

            private void UpdateUniqueId()
            {
                // Example: ids 0, 3 and 7 leave the counter at 7; an empty list leaves it at 0.
                _uniqueId = 0;

                foreach (EcEniSlave esiSlave in _esiSlaves)
                {
                    if (esiSlave.UniqueId > _uniqueId)
                        _uniqueId = esiSlave.UniqueId;
                }
            }

            // ..........................................................

            private byte[] EsiSlaveToBytes(EcEniSlave slave, bool useCache)
            {
                // Instance-specific fields (id, address, name, ESI file name, previous port) are
                // reset on a copy so templates that differ only in these give equal bytes.
                if (useCache && _esiSlavesAsBytes.ContainsKey(slave)) return _esiSlavesAsBytes[slave];

                EcEniSlave s = slave.Copy();
                s.UniqueId = 0;
                s.Address = 0;
                s.Name = "Slave";
                s.SlaveConfig.Id.EsiFileName = "";
                s.SlaveConfig.Settings.HasPreviousPort = false;
                s.SlaveConfig.Settings.PreviousPort.PhysAddr = 0;
                s.SlaveConfig.Settings.PreviousPort.Port = EcPortNumber.EPortUndef;
                byte[] rv = s.ToBytes();
                // The `ContainsKey` check above keeps `Dictionary.Add` from meeting an existing
                // key.
                if (useCache) _esiSlavesAsBytes.Add(slave, rv);

                return rv;
            }

            public EcEniSlave FindEsiSlaveByContent(EcEniSlave slave)
            {
                // The probe slave is serialized without the memo, so it leaves no entry behind.
                byte[] sb = EsiSlaveToBytes(slave, false);

                // Only entries with the same vendor, product and revision are compared; unique ids
                // are ignored, and the first byte-equal entry wins, else null.
                IEnumerable<EcEniSlave> slaves = _esiSlaves.Where(s => s.VendorId == slave.VendorId
                    && s.ProductCode == slave.ProductCode && s.RevisionNo == slave.RevisionNo);

                foreach (EcEniSlave actSlave in slaves)
                {
                    byte[] asb = EsiSlaveToBytes(actSlave, true);

                    if (!sb.SequenceEqual(asb)) continue;

                    return actSlave;
                }

                return null;
            }

            public EcEniSlave FindEsiSlaveById(uint uniqueId, bool forTryOnly = false)
            {
                // Id 0 marks a plain template, so it never selects an id entry.
                if (uniqueId == 0) return null;

                EcEniSlave slave = _esiSlaves.FirstOrDefault(s => s.UniqueId == uniqueId);
                // With `forTryOnly` the cached instance itself is returned; otherwise the device's
                // `CopySlave` result, which callers can change without touching the cache.
                if (slave != null) return forTryOnly ? slave : _device.CopySlave(slave);

                return null;
            }

            public EcEniSlave FindOrgEsiSlave(EcEniSlave slave)
            {
                // A nonzero id matches on id alone; id 0 matches on vendor, product and revision
                // among id-0 entries.
                if (slave.UniqueId != 0)
                {
                    return _esiSlaves.FirstOrDefault(s => s.UniqueId == slave.UniqueId);
                }

                return _esiSlaves.FirstOrDefault(s => (s.UniqueId == 0) &&
                    (s.VendorId == slave.VendorId) && (s.ProductCode == slave.ProductCode)
                    && (s.RevisionNo == slave.RevisionNo));
            }

            public EcEniSlave FindEsiSlave(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false, bool ignoreUniqueId = false)
            {
                // A null `revisionNo` matches any revision, so with revisions 1 and 2 cached the
                // earlier in list order is taken; `ignoreUniqueId` lets id entries match too.
                EcEniSlave slave = _esiSlaves.FirstOrDefault(s => (ignoreUniqueId || (s.UniqueId == 0))
                    && (s.VendorId == vendorId) && (s.ProductCode == productCode)
                    && (!revisionNo.HasValue || (s.RevisionNo == revisionNo.Value)));

                if (slave != null)
                {
                    return forTryOnly ? slave : _device.CopySlave(slave);
                }

                // Cache miss: the device creates the slave, and on success a fake placeholder for
                // the same identity is dropped.
                slave = _device.CreateSlave(vendorId, productCode, revisionNo, false);
                if (slave != null)
                {
                    Modified = true;

                    EcEniSlave fakeSlave = FindFakeEsiSlave(vendorId, productCode, revisionNo, true);
                    if (fakeSlave != null) _esiSlaves.Remove(fakeSlave);

                    // Only a slave with valid ESI info is cached, but an invalid one is still
                    // returned to the caller.
                    if (slave.IsEsiInfoValid) Add(slave);
                }

                return slave != null ? (forTryOnly ? slave : _device.CopySlave(slave)) : null;
            }

            public EcEniSlave FindEsiSlaveOnly(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false)
            {
                // Unlike `FindEsiSlave`, id entries never match, `forTryOnly` is passed on to
                // creation, and a created slave without valid ESI info yields null.
                EcEniSlave slave = _esiSlaves.FirstOrDefault(s => (s.UniqueId == 0)
                    && (s.VendorId == vendorId) && (s.ProductCode == productCode)
                    && (!revisionNo.HasValue || (s.RevisionNo == revisionNo.Value)));

                if (slave != null)
                {
                    return forTryOnly ? slave : _device.CopySlave(slave);
                }

                slave = _device.CreateSlave(vendorId, productCode, revisionNo, forTryOnly);
                if (slave != null && slave.IsEsiInfoValid)
                {
                    Add(slave);
                }

                return slave != null && slave.IsEsiInfoValid ? (forTryOnly ? slave : _device.CopySlave(slave)) : null;
            }

            public EcEniSlave FindFakeEsiSlave(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false)
            {
                // Fake placeholders are recognized by an ESI file name equal to the generated fake
                // name; entries with a null name are skipped.
                EcEniSlave slave = _esiSlaves.FirstOrDefault(s => s.SlaveConfig.Id.EsiFileName != null &&
                    s.SlaveConfig.Id.EsiFileName.Equals(EcEniSlave.GenerateFakeEsiFileName(vendorId, productCode, revisionNo)));

                if (slave != null)
                    return forTryOnly ? slave : _device.CopySlave(slave);

                return null;
            }

            public bool IsEsiSlaveAvailable(EcEniSlave slave)
            {
                // Counts as available when an id-0 template with the same identity exists or,
                // failing that, a fake placeholder for it.
                EcEniSlave s = _esiSlaves.FirstOrDefault(e => (e.UniqueId == 0)
                    && (e.VendorId == slave.VendorId)
                    && (e.ProductCode == slave.ProductCode)
                    && (e.RevisionNo == slave.RevisionNo));

                if (s != null) return true;

                s = _esiSlaves.FirstOrDefault(e => (e.SlaveConfig.Id.EsiFileName != null) &&
                    e.SlaveConfig.Id.EsiFileName.Equals(EcEniSlave.GenerateFakeEsiFileName(slave.VendorId,
                        slave.ProductCode, slave.RevisionNo)));

                return (s != null);
            }
        }

        // ..........................................................

        public EsiSlaveCacheImpl EsiSlaveCache { get; private set; }

        /// <summary>
        /// When true, notifications reach neither the handler nor `EniEngineErrors`.
        /// </summary>
        public bool HideErrors { get; set; }

        // ..........................................................

        public EcEniFile(IErrorHandler errorHandler = null, IEcDataIo ioManager = null)
        {
            // A null argument leaves `_ioManager` as it is.
            if (ioManager != null) _ioManager = ioManager;
            _errorHandler = errorHandler;

            EniEngineErrors = new List<string>();
            LanguageTag = "1033";
            // The engine comes first so the notification handler is attached before the ESI
            // manager, device and cache are created from it.
            EniEngine = new EcEniEngineApp();

            EniEngine.NotificationEvent += EniEngineNotificationHandler;

            EsiManager = EcEsiManager.Create(EniEngine);
            Device = EcEniDevice.CreateDevice(this);
            // The cache is bound to the device just created; `Clear` rebinds it when the device is
            // replaced.
            EsiSlaveCache = new EsiSlaveCacheImpl(Device);
        }
        
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposing) return;

            // Engine and manager are only dereferenced; the cache is disposed before the device it
            // points to.
            EniEngine = null;
            EsiManager = null;

            EsiSlaveCache.Dispose();
            EsiSlaveCache = null;
            
            Device.Dispose();
            Device = null;
        }

        private void EniEngineNotificationHandler(EcEniEngineCode code, params object[] args)
        {
            if (HideErrors) return;

            if (_errorHandler != null)
                _errorHandler.HandleEniEngineNotification(code, args);
            
            // Codes ordered below `Error` stop here after reaching the handler; the rest are
            // formatted with `code.GetName()` as format string and `args`.
            if (code < EcEniEngineCode.Error) return;
            EniEngineErrors.Add(string.Format(code.GetName(), args));
        }

        // ..........................................................

        public void ClearModulesCache()
        {
            // `AssertArgument` returns true when the condition fails, which turns each check into
            // an early return.
            if (Logger.InternalError.AssertArgument(EniEngine != null, "ClearModulesCache: EniEngine is null!")) return;
            EniEngine.ModulesCache.Clear();
        }

        public void CopyModulesCache(EcEniFile appInstance)
        {
            if (Logger.InternalError.AssertArgument(appInstance != null, "CopyModulesCache: appInstance is null!")) return;
            if (Logger.InternalError.AssertArgument(EniEngine != null, "CopyModulesCache: EniEngine is null!")) return;
            EniEngine.ModulesCache.Copy(appInstance.EniEngine.ModulesCache);
        }

        /// called before eni generation to removed unused module entries
        public void RepackModulesCache()
        {
            if (Logger.InternalError.AssertArgument(EniEngine != null, "RepackModulesCache: EniEngine is null!")) return;
            // Only this instance's single config device counts when deciding which module entries
            // are still referenced.
            List<EcConfigDevice> devices = new List<EcConfigDevice> { Device.ConfigDevice };
            EniEngine.ModulesCache.RemoveOrphanedCacheEntries(devices);
        }

        public void Clear()
        {
            EniEngineErrors.Clear();

            // A fresh device replaces the old one and the cache is emptied and rebound to it; the
            // modules cache is left untouched.
            Device = EcEniDevice.CreateDevice(this);

            EsiSlaveCache.Clear(Device);
        }

        public EcEniSlave FindEsiSlave(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false)
        {
            return EsiSlaveCache.FindEsiSlave(vendorId, productCode, revisionNo, forTryOnly);
        }

        public EcEniSlave FindEsiSlaveOnly(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false)
        {
            return EsiSlaveCache.FindEsiSlaveOnly(vendorId, productCode, revisionNo, forTryOnly);
        }

        public EcEniSlave FindFakeEsiSlave(uint vendorId, uint productCode, uint? revisionNo, bool forTryOnly = false)
        {
            return EsiSlaveCache.FindFakeEsiSlave(vendorId, productCode, revisionNo, forTryOnly);
        }

        public bool IsEsiSlaveAvailable(EcEniSlave slave)
        {
            return EsiSlaveCache.IsEsiSlaveAvailable(slave);
        }

        public EcEniSlave CreateEsiSlave(uint vendorId, uint productCode, uint? revisionNo)
        {
            // Retrieves a new slave from the cache with the specified vendor ID, product code and revision number.

            // Try to get it from the cache
            EcEniSlave slave = FindEsiSlave(vendorId, productCode, revisionNo);

            // Did not work: slave is already part of configuration or it must be created
            if (slave == null)
            {
                // The dummy carries only vendor, product and revision, without any ESI data.
                slave = CreateDummySlave(vendorId, productCode, revisionNo);
                // cache it for others
                EsiSlaveCache.Add(slave);
            }

            return slave;
        }

        public EcEniSlave CreateDummySlave(uint vendorId, uint productCode, uint? revisionNo)
        {
            // Built with null for both further constructor arguments, unlike slaves loaded from an
            // ESI file.
            EcEniSlave slave = new EcEniSlave(Device, null, null);
            slave.SlaveConfig.Id.VendorId = vendorId;
            slave.SlaveConfig.Information.ProductCode = productCode;
            slave.SlaveConfig.Information.RevisionNo = revisionNo;

            return slave;
        }

        public EcEniSlave CreateEsiSlaveFromEsiFile(string filename, uint vendorId, uint productCode, uint revisionNo)
        {
            EcEniSlave slave;

            try
            {
                // Any exception while opening or parsing gives null; the `using` block closes the
                // file in every case.
                using (FileStream stream = File.OpenRead(filename))
                {
                    slave = CreateEsiSlaveFromEsiFile(stream, filename, vendorId, productCode, revisionNo, null);
                }
            }
            catch (Exception)
            {
                return null;
            }

            return slave;
        }

        public EcEniSlave CreateEsiSlaveFromEsiFile(Stream stream, string fileName, uint vendorId, uint productCode,
            uint revisionNo, EsiReferenceList infoReferences, bool ignoreEsiSchema = false)
        {
            if (Logger.InternalError.Assert(stream != null, "EcEniFile.CreateEsiSlaveFromEsiFile: stream is null!")) return null;

            EcEsiFile esiFile = EsiManager.ParseEsiFile(stream, fileName, LanguageTag, null, ignoreEsiSchema, infoReferences);
            if (Logger.InternalError.AssertArgument(esiFile != null, "EcEniFile.CreateEsiSlaveFromEsiFile: esiFile is null!")) return null;
            if (Logger.InternalError.AssertArgument(esiFile.Vendor != null, "EcEniFile.CreateEsiSlaveFromEsiFile: esiFile.Vendor is null!")) return null;

            // A vendor mismatch returns null without raising an assert.
            if (esiFile.Vendor.Id != vendorId) return null;

            // Needs an exact match of product code and revision; the first such device in the file
            // is used.
            EcEsiFile.Device esiDevice = esiFile.Devices.FirstOrDefault(d => (d.ProductCode == productCode) && (d.RevisionNo == revisionNo));
            if (esiDevice == null) return null;

            EcEniSlave slave = new EcEniSlave(Device, null, null);
            EcConfigSlaveId id = slave.SlaveConfig.Id;
            id.EsiFileName = fileName;
            slave.Port.Parse(esiDevice.Physics);

            // Reads from the same stream a second time, using the device index found while
            // parsing, so the stream must still be open here.
            id.DeviceData = EsiManager.ReadEsiDevice(stream, fileName, esiDevice.IdxCnt, infoReferences);
            id.VendorId = esiFile.Vendor.Id;
            id.VendorName = esiFile.Vendor.Name;
            slave.IconAsBytes = esiDevice.ImageData;
            // Each loaded slave takes the next station address from the device.
            slave.SlaveConfig.Settings.PhysAddr = Device.NextStationAddress;

            // Clearing first ensures only errors raised while loading defaults are moved to the
            // slave; errors collected earlier on the app instance are lost.
            Device.AppInstance.EniEngineErrors.Clear();
            slave.SlaveConfig.LoadEsiDefaults(Device.AppInstance.LanguageTag, false);
            if (Device.AppInstance.EniEngineErrors.Count > 0)
            {
                slave.EniEngineErrors.AddRange(Device.AppInstance.EniEngineErrors);
                Device.AppInstance.EniEngineErrors.Clear();
            }
            // Dependencies are updated after defaults are loaded and before `Init` and name
            // generation.
            slave.SlaveConfig.UpdateDependency();

            slave.Init();
            slave.GenerateDefaultSlaveName();

            // cache it for others
            EsiSlaveCache.Add(slave);

            // The returned object is the same instance just added to the cache, not a copy.
            return slave;
        }

        public void RemoveEsiSlaveFromCache(EcEniSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "EcEniFile:RemoveEsiSlaveFromCache(): slave is null!")) return;
            // Fake placeholders are never removed through this method.
            if (slave.IsFakeEsiSlave) return;

            EsiSlaveCache.Remove(slave);

            // A placeholder replaces the removed template unless one exists, so
            // `IsEsiSlaveAvailable` still reports the identity afterwards.
            EcEniSlave fakeSlave = FindFakeEsiSlave(slave.VendorId, slave.ProductCode, slave.RevisionNo, true);
            if (fakeSlave == null)
            {
                // cache it for others
                EcEniSlave s = EcEniSlave.CreateFakeSlave(Device, slave);
                EsiSlaveCache.Add(s);
            }

            // Module entries referenced only by the removed template are dropped.
            RepackModulesCache();
        }

        // ..........................................................

        public bool Write(string file)
        {
            return Device.GenerateEni(file);
        }

        public bool Equals(EcEniFile file)
        {
            if (Logger.InternalError.AssertArgument(file != null, "EcEniFile.Equals: file is null!")) return false;
            // A differing group count ends the check early; otherwise both configurations are
            // generated into memory, and a failed generation on either side gives false.
            if (Device.Groups.Count != file.Device.Groups.Count) return false;

            byte[] data1;
            using (MemoryStream stream = new MemoryStream())
            {
                if (!Device.GenerateEni(stream)) return false;
                data1 = stream.ToArray();
            }

            byte[] data2;
            using (MemoryStream stream = new MemoryStream())
            {
                if (!file.Device.GenerateEni(stream)) return false;
                data2 = stream.ToArray();
            }

            // Result is true only when both generated ENI byte streams are identical.
            if (data1.Length != data2.Length) return false;
            return data1.SequenceEqual(data2);
        }
    }
}

// ==================================================================================
// EniEngine Helper classes to build MDP (modular devices profile)
// ==================================================================================

namespace EcEniEngine
{
    // ..........................................................
    internal class EcSlotData
    {
        public string Name { get; set; }
        /// <summary>
        /// Module chosen for a slot; `EcEniMdpSlotEntry` shows its `Description` and icon.
        /// </summary>
        public EcEniModuleEntry ModuleEntry { get; set; }
    }

    internal class EcEniModuleEntry
    {
        /// <summary>
        /// Source of the fallback icon when the module type has none.
        /// </summary>
        private EcInfoModuleClass ModuleClass { get; set; }

        public string Name { get; private set; }
        public string Description { get; private set; }

        public EcInfoModuleType ModuleType { get; private set; }

        public byte[] ImageData
        {
            get
            {
                if (ModuleType == null)
                {
                    return null;
                }

                // The module type's own icon wins, then the class icon; with a null module type
                // the result is null even if a class icon exists.
                return ModuleType.ImageData16X14 ?? (ModuleClass != null ? ModuleClass.ImageData16X14 : null);
            }
        }

        public byte[] ModuleClassImageData
        {
            get
            {
                return (ModuleClass != null ? ModuleClass.ImageData16X14 : null);
            }
        }

        public EcEniModuleEntry(EcInfoModuleType moduleType, EcInfoModuleClass moduleClass)
        {
            ModuleType = moduleType;
            ModuleClass = moduleClass;

            // With a null module type, `Name` and `Description` stay null.
            if (moduleType != null)
            {
                Name = moduleType.Type;
                Description = moduleType.Name;
            }
        }
    }

    /// <summary>
    /// Module entries of one module class, named and iconed from the first slot that lists the
    /// class.
    /// </summary>
    internal class EcEniMdpModuleEntries : List<EcEniModuleEntry>
    {
        private string ModuleClass { get; set; }
        private EcInfoModuleClass InfoModuleClass { get; set; }
        
        public string Name { get; private set; }
        public byte[] ImageData
        {
            get
            {
                if (InfoModuleClass == null)
                {
                    return null;
                }

                return InfoModuleClass.ImageData16X14;
            }
        }

        public EcEniMdpModuleEntries(string moduleClass, EcInfoModuleTypeList modulesList, EcInfoSlotList slotList, int currNum)
        {
            ModuleClass = moduleClass;

            bool moduleClassFound = false;
            // Default name is "Module Group n"; a null class becomes "All Modules"; a matching
            // slot class overrides either with its own name.
            Name = string.Format("Module Group {0}", currNum);
            if (moduleClass == null)
            {
                Name = "All Modules";
            }
            if (slotList != null)
            {
                foreach (EcInfoSlot slot in slotList)
                {
                    foreach (EcInfoModuleClass actModuleClass in slot.ModuleClasses)
                    {
                        // Plain string equality, so a null class only matches slot classes whose
                        // `Class` is null.
                        if (actModuleClass.Class != ModuleClass) continue;

                        Name = actModuleClass.Name;
                        InfoModuleClass = actModuleClass;
                        moduleClassFound = true;
                        break;
                    }
                    if (moduleClassFound)
                    {
                        break;
                    }
                }
            }

            CreateEntries(modulesList);
        }

        private void CreateEntries(EcInfoModuleTypeList modulesList)
        {
            if (Logger.InternalError.AssertArgument(modulesList != null)) return;

            // Takes module types whose class equals this group's class; for a null class only
            // types with a null `ModuleClass` are included.
            IEnumerable<EcEniModuleEntry> modulesDescriptions = modulesList.Cast<EcInfoModuleType>().Where(entry =>
                (entry.ModuleClass == ModuleClass)).Select(entry =>
                    new EcEniModuleEntry(entry, InfoModuleClass));

            AddRange(modulesDescriptions.ToList());
        }
    }

    /// <summary>
    /// One entry group per distinct module class that some slot can take.
    /// </summary>
    internal class EcEniMdpModulesList : List<EcEniMdpModuleEntries>
    {
        public EcEniMdpModulesList(EcInfoModuleTypeList moduleTypes, EcInfoSlotList slotList)
        {
            CreateModules(moduleTypes, slotList);
        }

        private void CreateModules(EcInfoModuleTypeList modulesList, EcInfoSlotList slotList)
        {
            // Tracks created groups by class name, with types without a class filed under
            // "General".
            var categories = new Dictionary<string, EcEniMdpModuleEntries>();
            // When either list is null the assert returns early and the list stays empty.
            if (Logger.InternalError.AssertArgument(modulesList != null && slotList != null)) return;

            int currNum = 0;

            foreach (EcInfoModuleType entry in modulesList)
            {
                // A class already turned into a group is skipped, so each class yields at most one
                // group.
                if ((entry.ModuleClass != null) && categories.ContainsKey(entry.ModuleClass))
                {
                    continue;
                }
                if ((entry.ModuleClass == null) && categories.ContainsKey("General"))
                {
                    continue;
                }
                bool slotAvailable = true;
                if (!string.IsNullOrEmpty(entry.ModuleClass))
                {
                    // A named class is dropped only when every slot has a non-empty class list
                    // lacking it; a slot with an empty list accepts any class. With no slots,
                    // `All` is true, so named classes are dropped and only unclassed or
                    // empty-named ones remain.
                    slotAvailable = !slotList.All(slot => (slot.ModuleClasses.Count > 0) &&
                        slot.ModuleClasses.FirstOrDefault(moduleClass => (moduleClass.Class == entry.ModuleClass)) == null);

                }
                if (!slotAvailable)
                {
                    continue;
                }

                // `currNum` grows only for created groups, so group names are numbered 0, 1, 2 in
                // creation order.
                var moduleType = new EcEniMdpModuleEntries(entry.ModuleClass, modulesList, slotList, currNum++);

                categories[entry.ModuleClass ?? "General"] = moduleType;
                Add(moduleType);
            }
        }
    }

    // ..........................................................

    /// <summary>
    /// Implements a possible CategorySlot type.
    /// </summary>
    internal class EcEniMdpSlotEntry
    {
        internal EcInfoSlot Slot { get; set; }

        /// <summary>
        /// The slave this slot belongs to.
        /// </summary>
        public EcEniSlave Slave { get; private set; }
        public string SlotName { get; set; }
        /// <summary>
        /// Number shown as a three-digit prefix in `SlotName`.
        /// </summary>
        public uint SlotNr { get; internal set; }

        /// <summary>
        /// A slot counts as used exactly when `SlotData` holds an assignment.
        /// </summary>
        public bool SlotUsed { get { return SlotData != null; } }

        public EcSlotData SlotData { get; internal set; }

        public string AssignedModuleName
        {
            get
            {
                // Example: data named "M1" with description "Input" gives "[M1] (Input)"; an empty
                // slot gives an empty string.
                return SlotUsed
                    ? string.Format(@"[{0}] ({1})", SlotData.Name, SlotData.ModuleEntry.Description)
                    : string.Empty;
            }
        }

        public byte[] AssignedModuleIcon
        {
            get { return SlotUsed ? SlotData.ModuleEntry.ImageData : null; }
        }

        public byte[] ImageData { get; set; }

        public EcEniMdpSlotEntry(EcEniSlave slave, uint slotNr, EcInfoSlot slot)
        {
            // On a null argument the constructor returns early, leaving every property at its
            // default.
            if (Logger.InternalError.AssertArgument(slave != null)) return;
            if (Logger.InternalError.AssertArgument(slot != null)) return;

            Slave = slave;
            Slot = slot;
            SlotNr = slotNr;
            // The slot icon is the default; slot-group data with an image overrides it.
            ImageData = slot.ImageData16X14;

            string slotName = !string.IsNullOrEmpty(slot.Name) ? slot.Name : "Slot";
            // Uses the first group-data entry with the same `SlotGroup`; its non-empty name
            // replaces the slot name.
            EcInfoSlotGroupData eisgd = slot.SlotList.SlotGroupDataList.FirstOrDefault(g => g.SlotGroup == slot.SlotGroup);
            if (eisgd != null)
            {
                if (!string.IsNullOrEmpty(eisgd.Name))
                    slotName = eisgd.Name;
                if (eisgd.ImageData != null)
                    ImageData = eisgd.ImageData;
            }

            // Example: slot 5 named "Slot" becomes "005 : Slot".
            SlotName = string.Format(@"{0:000} : {1}", slotNr, slotName);
        }

        public bool ModuleAllowed(EcInfoModuleType moduleType)
        {
            if (Logger.InternalError.Assert(Slot != null)) return false;

            // The decision is left to the slot definition; without a slot the assert returns
            // false.
            return Slot.ModuleAllowed(moduleType);
        }
    }
}
