/*
 * Keeps a process-wide cache of EtherCAT device descriptions. It compiles XML schema sets, builds
 * or reloads a stored device database from the configured ESI files, and parses single device,
 * module, object dictionary and diagnostic nodes on demand. Instance creates the singleton and
 * runs Init, which fills the list of schema sets that every later validation walks in order.
 * LoadCache either reads the stored database and checks its version, or calls BuildCache, which
 * runs each ESI file through ParseEsiFile and CacheProcessEsi into Devices rows and writes them
 * back. HitDevice and the Hit* helpers memoize the navigators they read in NodeCache until the
 * next rebuild.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// Singleton that owns the schema sets, the cache database (Devices), the hidden-device set and
    /// the in-memory node cache. All parsing and lookup paths in the class go through the one
    /// shared instance.
    /// </summary>
    internal class EcEsiCache
    {
        #region Private

        /// <summary>
        /// Created lazily by the Instance getter, which also runs Init on it.
        /// </summary>
        private static EcEsiCache _instance;

        /// <summary>
        /// Private, so instances are only created through Instance. The schema list starts empty
        /// and Init fills it.
        /// </summary>
        private EcEsiCache()
        {
            _schemas = new List<EtherCatSchema>();
        }

        /// <summary>
        /// One entry per schema source, in the order Init adds them: the external set first when a
        /// schema path is configured, then one entry per embedded folder in _etherCatSchemas order.
        /// GetSchema returns sets in this order, and validation loops try them in this order.
        /// </summary>
        private readonly List<EtherCatSchema> _schemas;

        /// <summary>
        /// Memoizes navigators and parsed dictionaries for the current database. BuildCache resets
        /// it, so no node survives a rebuild.
        /// </summary>
        private readonly NodeCache _nodeCache = new NodeCache();
        /// <summary>
        /// Shared across ReadInfoReferenceFile and ReadDevice. Each call clears it first, then adds
        /// one error per failed schema attempt before reading back the error to report.
        /// </summary>
        private readonly EcSchemaErrorHandler _schemaErrorHandler = new EcSchemaErrorHandler();

        #region Private - Inner Classes

        /// <summary>
        /// Key for the per-device node cache, made from the ESI file name and the zero-based
        /// position of the device in that file.
        /// </summary>
        private class EcDeviceKey
        {
            private readonly string _fileName;
            private readonly uint _deviceIdx;

            public EcDeviceKey(string fileName, uint deviceIdx)
            {
                _fileName = fileName;
                _deviceIdx = deviceIdx;
            }

            #region Inner Types

            #region EcEqualityComparer

            /// <summary>
            /// Passed to the DeviceNodes dictionary, because EcDeviceKey itself does not override
            /// Equals or GetHashCode.
            /// </summary>
            public class EqualityComparer : IEqualityComparer<EcDeviceKey>
            {
                #region Implementation of IEqualityComparer<in EcDeviceKey>

                /// <summary>
                /// File names compare with ordinal, case-sensitive string equality. When either
                /// name is null, the keys match only if both are null. The device index must then
                /// also be equal.
                /// </summary>
                public bool Equals(EcDeviceKey x, EcDeviceKey y)
                {
                    if (x._fileName != null && y._fileName != null)
                    {
                        if (!x._fileName.Equals(y._fileName))
                            return false;
                    }
                    else
                    {
                        if (x._fileName != y._fileName)
                            return false;
                    }

                    return x._deviceIdx == y._deviceIdx;
                }

                /// <summary>
                /// Combines the file name hash (0 for a null name) and the index with a fixed seed
                /// and multiplier. Keys that are equal under Equals therefore hash the same.
                /// </summary>
                public int GetHashCode(EcDeviceKey x)
                {
                    var hash = 1374496523;
                    hash = (hash * -1521134295) + (x._fileName != null ? x._fileName.GetHashCode() : 0);
                    hash = (hash * -1521134295) + x._deviceIdx.GetHashCode();
                    return hash;
                }

                #endregion
            }

            #endregion

            #endregion
        }

        /// <summary>
        /// Bundles the compiled schema sets of one source. A property stays null when its files
        /// could not be loaded or compiled, or when the source does not provide that kind of
        /// schema, and GetSchema skips it.
        /// </summary>
        private class EtherCatSchema
        {
            public XmlSchemaSet Schemas { get; set; }
            public XmlSchemaSet ConfigSchema { get; set; }
            public XmlSchemaSet ObjectDictionarySchema { get; set; }
            public XmlSchemaSet InputSchema { get; set; }
            public XmlSchemaSet DiagSchema { get; set; }
        }

        /// <summary>
        /// Selects which property of each EtherCatSchema GetSchema collects. EDefault maps to
        /// Schemas, which holds the base, info and module files.
        /// </summary>
        internal enum ESchemaType
        {
            /// <summary>
            /// Default
            /// </summary>
            EDefault,
            /// <summary>
            /// Config
            /// </summary>
            EConfig,

            /// <summary>
            /// ObjectDictionary
            /// </summary>
            EObjectDictionary,

            /// <summary>
            /// Input
            /// </summary>
            EInput,

            /// <summary>
            /// Diag
            /// </summary>
            EDiag
        }

        // Schema file names for EtherCAT file validation
        private const string EtherCatBaseSchema = "EtherCATBase.xsd";
        private const string EtherCatInfoSchema = "EtherCATInfo.xsd";
        private const string EtherCatModuleSchema = "EtherCATModule.xsd";
        private const string EtherCatDictSchema = "EtherCATDict.xsd";
        private const string EtherCatConfigSchema = "EtherCATConfig.xsd";
        private const string EtherCatInputSchema = "EtherCATInput.xsd";
        private const string EtherCatDiagSchema = "EtherCATDiag.xsd";

        #endregion

        /// <summary>
        /// Names of the embedded schema resource folders. Init loads them in this order, so folder
        /// "03" is validated against before "02" and "01".
        /// </summary>
        private readonly string[] _etherCatSchemas = new[]
                                                     {
                                                         "03",
                                                         "02",
                                                         "01"
                                                     };

        #region Private - Esi Schema

        /// <summary>
        /// The stream is null when no stored cache is available, which LoadCache treats as the
        /// signal to build a new one.
        /// </summary>
        private Stream OpenCacheStream()
        {
            return IoManager.GetReadEsiCacheStream();
        }

        /// <summary>
        /// Collects the non-null set of the requested kind from every entry of _schemas, keeping
        /// their order. The result is an empty array when no source offers that kind, for example
        /// EConfig when only external schemas loaded.
        /// </summary>
        internal XmlSchemaSet[] GetSchema(ESchemaType type)
        {
            var result = new List<XmlSchemaSet>();

            foreach (var it in _schemas)
            {
                if (type == ESchemaType.EConfig && it.ConfigSchema != null)
                    result.Add(it.ConfigSchema);
                else if (type == ESchemaType.EObjectDictionary && it.ObjectDictionarySchema != null)
                    result.Add(it.ObjectDictionarySchema);
                else if (type == ESchemaType.EInput && it.InputSchema != null)
                    result.Add(it.InputSchema);
                else if (type == ESchemaType.EDiag && it.DiagSchema != null)
                    result.Add(it.DiagSchema);
                else if (type == ESchemaType.EDefault && it.Schemas != null)
                    result.Add(it.Schemas);
            }

            return result.ToArray();
        }

        /// <summary>
        /// Builds one compiled schema set from the named files. With resourceDir null they come
        /// from the external schema location; otherwise they come from embedded resources. Any
        /// missing file, read error or compile error makes the whole set null rather than partly
        /// filled.
        /// </summary>
        private XmlSchemaSet LoadSchema(string[] files, string resourceDir = null)
        {
            // With the resolver set to null, includes and imports inside a schema are not fetched,
            // so every file a set needs is listed and added explicitly.
            var set = new XmlSchemaSet {XmlResolver = null};

            foreach (var fileName in files)
            {
                Stream stream = null;
                var resourceId = "";

                try
                {
                    if (resourceDir == null)
                    {
                        // External schemas come through the IO manager. For them resourceId stays
                        // empty, so the log message below shows empty quotes.
                        stream = IoManager.GetReadSchemaStream(fileName);
                        if (stream == null)
                        {
                            throw new FileNotFoundException("External schema '" + fileName + "' not found");
                        }

                        // XmlSchemaSet.Add reads the schema at once, so the stream can be released
                        // in the finally block right after.
                        set.Add(null, XmlReader.Create(new StreamReader(stream)));
                    }
                    else
                    {
                        // embedded ETG schemas use dot notation
                        resourceId = "EcEniEngine.Schemas." + resourceDir + "." + fileName;
                        // For tag "03" and EtherCATBase.xsd this first tries the resource name
                        // "EcEniEngine.Schemas.03.EtherCATBase.xsd".
                        stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceId);
                        if (stream == null)
                        {
                            resourceId = "EcEniEngine.Schemas._" + resourceDir + "." + fileName; // resource folders starting with a digit get a leading underscore
                            // The second attempt for the same example is
                            // "EcEniEngine.Schemas._03.EtherCATBase.xsd".
                            stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceId);
                        }
                        if (stream == null)
                        {
                            throw new FileNotFoundException("Schema '" + resourceDir + "." + fileName + "' not found");
                        }

                        set.Add(null, XmlReader.Create(new StreamReader(stream)));
                    }
                }
                catch (Exception e)
                {
                    // The failure is logged, and one bad file discards the whole set.
                    LogManager.GlobalLogger.LogException("EcEsiManager.LoadSchema('" + resourceId + "')", e);
                    return null;
                }
                finally
                {
                    if (stream != null)
                    {
                        IoManager.ReleaseStream(stream);
                    }
                }
            }

            try
            {
                // Compile resolves the types across all added files. Until this succeeds the set
                // cannot be used for validation.
                set.Compile();
            }
            catch (Exception)
            {
                // A faulty schema file may cause an exception here;
                // in such case we also just pass the error on
                return null;
            }

            return set;
        }

        #endregion

        #region Private - Esi Cache

        #region Private - Node Cache

        #region Private - Node Cache - Inner Classes

        /// <summary>
        /// Holds one parsed object dictionary. The XML constructor sets only OdNode, the EDS
        /// constructor sets only Od, and the other property stays null.
        /// </summary>
        private class OdCacheEntry
        {
            public XPathNavigator OdNode { get; private set; }
            public EcInfoOd Od { get; private set; }

            public OdCacheEntry(XPathNavigator node)
            {
                OdNode = node;
            }

            public OdCacheEntry(EcInfoOd od)
            {
                Od = od;
            }
        }

        /// <summary>
        /// Four memo tables: device data by (file, index), Modules nodes by reference or ESI file
        /// name, dictionaries by reference, and diagnostic nodes by reference. The string keys
        /// compare case-sensitively.
        /// </summary>
        private class NodeCache
        {
            #region Inner Types

            public readonly Dictionary<EcDeviceKey, EcDeviceData> DeviceNodes;
            public readonly Dictionary<string, XPathNavigator> ModuleNodes;
            public readonly Dictionary<string, OdCacheEntry> OdNodes;
            public readonly Dictionary<string, XPathNavigator> DiagFileNodes;

            #endregion

            public NodeCache()
            {
                DeviceNodes = new Dictionary<EcDeviceKey, EcDeviceData>(new EcDeviceKey.EqualityComparer());
                ModuleNodes = new Dictionary<string, XPathNavigator>();
                OdNodes = new Dictionary<string, OdCacheEntry>();
                DiagFileNodes = new Dictionary<string, XPathNavigator>();
            }

            /// <summary>
            /// Called at the end of BuildCache, so nodes read against an older database are not
            /// reused.
            /// </summary>
            public void Reset()
            {
                DeviceNodes.Clear();
                ModuleNodes.Clear();
                OdNodes.Clear();
                DiagFileNodes.Clear();
            }
        }
        #endregion

        #endregion

        /// <summary>
        /// Returns the first reference row whose name matches case-insensitively. A fileId of -1
        /// searches the references of every file; any other value restricts the search to that
        /// file.
        /// </summary>
        private EcEsiCacheDb.ReferenceRow CacheLookupFileReference(string reference, int fileId = -1)
        {
            // Search exhaustively for reference in all referenced files (terribly slow) if no file id supplied
            return (from EcEsiCacheDb.ReferenceRow refe in Instance.Devices.Reference
                where (fileId == -1 || refe.FileId == fileId) &&
                      refe.ReferenceName.Equals(reference, StringComparison.OrdinalIgnoreCase)
                select refe).FirstOrDefault();
        }

        /// <summary>
        /// Parses an ESI file and writes the result into the ESI cache
        /// </summary>
        /// <param name="eniEngine">The EtherCAT engine object</param>
        /// <param name="esiName">The ESI file name</param>
        /// <param name="esiLanguageTag">The language code to use for the ESI file</param>
        /// <param name="esiReferenceHandler">Callback interface for handling referenced modules and object dictionaries</param>
        private void CacheProcessEsi(EcEniEngineApp eniEngine,
                                     string esiName,
                                     string esiLanguageTag,
                                     EcEsiManagerEsiReferenceHandler esiReferenceHandler)
        {
            // Parses the file against the default schema sets. All rows below come from this
            // parsed content.
            var esiContent = ParseEsiFile(eniEngine, esiName, esiLanguageTag, esiReferenceHandler);

            // A file with no devices adds nothing at all, not even a file row.
            if (esiContent.Devices.Count == 0)
                return;

            // File rows are matched by full name, case-insensitively, so reprocessing the same
            // file reuses its row and its FileId.
            var fileRow = (from EcEsiCacheDb.FileRow it in Instance.Devices.File
                where
                    it.FileName.Equals(esiName, StringComparison.OrdinalIgnoreCase)
                select it).FirstOrDefault();
            if (fileRow == null)
            {
                // Create new file entry
                fileRow = Devices.NewFileRow();
                fileRow.FileName = esiName;
                // The version is written only when it is positive; otherwise the row keeps its
                // default.
                if (esiContent.Vendor.FileVersion > 0)
                    fileRow.FileVersion = esiContent.Vendor.FileVersion;
                Devices.AddFileRow(fileRow);
            }

            // Add references
            foreach (var it in esiContent.References)
            {
                // Adds each referenced file name only once per file row, which keeps repeated
                // references in one ESI from creating duplicate rows.
                if (CacheLookupFileReference(it, fileRow.FileId) == null)
                    Devices.AddReferenceRow(fileRow.FileId, it);
            }

            // Add vendor if not yet added
            if (!Devices.ContainsVendor(esiContent.Vendor.Id))
            {
                // Add new vendor entry
                var vendor = Devices.NewVendorRow();
                vendor.VendorId = esiContent.Vendor.Id;
                vendor.VendorName = esiContent.Vendor.Name;
                vendor.ImageId = Devices.AddImageRow(esiContent.Vendor.ImageData);
                Devices.AddVendorRow(vendor);
            }
            else
            {
                // Assign image id if a not yet added image is set
                var vendor = Devices.FindByVendorId(esiContent.Vendor.Id);
                // An existing vendor whose image id is not positive gets the image of this file,
                // so the first file that brings an image fills the gap.
                if (!(vendor.ImageId > 0))
                    vendor.ImageId = Devices.AddImageRow(esiContent.Vendor.ImageData);
            }

            // Add groups
            foreach (var it in esiContent.Groups)
            {
                // Groups are keyed by group id and vendor id together, so equal group ids of
                // different vendors stay separate rows.
                if (!Devices.ContainsGroup(it.Id, esiContent.Vendor.Id))
                {
                    // Add new group entry
                    var group = Devices.NewGroupRow();
                    group.GroupId = it.Id;
                    group.VendorId = esiContent.Vendor.Id;
                    group.Description = it.Description;
                    group.ImageId = Devices.AddImageRow(it.ImageData);
                    Devices.AddGroupRow(group);
                }
                else
                {
                    // Assign image id if a not yet added image is set
                    var group = Devices.FindByGroupIdVendorId(it.Id, esiContent.Vendor.Id);
                    if (!(group.ImageId > 0))
                        group.ImageId = Devices.AddImageRow(it.ImageData);
                }
            }

            // Holds the vendor-product-revision keys already reported as duplicates inside this
            // same file, so each is reported once.
            var duplicateWarningsAdded = new List<string>();

            // Add devices
            foreach (var it in esiContent.Devices)
            {
                // Devices are identified by vendor id, product code and revision number. A match
                // means an earlier file, or an earlier device of this file, already defined the
                // same triple.
                var hit = FindFirstDevice(esiContent.Vendor.Id, it.ProductCode, it.RevisionNo);
                if (hit != null)
                {
                    // Only the name part of each path is compared, and with case-sensitive
                    // equality, so the same name in two directories counts as the same file.
                    string fileNameToAdd = Path.GetFileName(esiName);
                    string existingFileName = Path.GetFileName(hit.FileRow.FileName);

                    // simple and fast string compare
                    var sameFile = fileNameToAdd != null && existingFileName != null && fileNameToAdd.Equals(existingFileName);

                    if (sameFile)
                    {
                        // It's not a duplicate, it's a warning of duplicate device definitions in the file.
                        var deviceKey = string.Format("0x{0:x}-0x{1:x}-0x{2:x}", esiContent.Vendor.Id, it.ProductCode, it.RevisionNo);

                        if (duplicateWarningsAdded.Any(d => d.Equals(deviceKey)))
                        {
                            // already added that notification - do not add again! Just skip this existing duplicate device!
                            continue;
                        }

                        // A reference handler, when given, takes the report; otherwise the engine
                        // raises a warning. In both cases the repeated device is not added again.
                        if (esiReferenceHandler != null)
                            esiReferenceHandler.OnInvalidDeviceFound(esiName,
                                                                     esiContent.Vendor.Id,
                                                                     it.ProductCode,
                                                                     it.RevisionNo,
                                                                     it.Name,
                                                                     hit.Name);
                        else
                            eniEngine.Notify(EcEniEngineCode.EWrnDuplicateEsiDeviceInEsiFound,
                                             Path.GetFileName(esiName),
                                             esiContent.Vendor.Id,
                                             it.ProductCode,
                                             it.RevisionNo,
                                             it.Name,
                                             hit.Name);

                        // add this WARNING to the list of have-been-added-warnings
                        duplicateWarningsAdded.Add(deviceKey);
                    }
                    else
                    {
                        // Same triple found in a different file: this is reported through the
                        // handler or as an info notice.
                        if (esiReferenceHandler != null)
                            esiReferenceHandler.OnDuplicateDeviceFound(esiName,
                                                                       hit.FileRow.FileName,
                                                                       esiContent.Vendor.Id,
                                                                       it.ProductCode,
                                                                       it.RevisionNo,
                                                                       it.Name,
                                                                       hit.Name);
                        else
                            eniEngine.Notify(EcEniEngineCode.EInfDuplicateEsiDeviceFound,
                                             Path.GetFileName(esiName),
                                             Path.GetFileName(hit.FileRow.FileName),
                                             esiContent.Vendor.Id,
                                             it.ProductCode,
                                             it.RevisionNo,
                                             it.Name,
                                             hit.Name);
                        // Leaves CacheProcessEsi at once, so the remaining devices of this file
                        // are not added. The file, reference, vendor and group rows written above
                        // stay in the database.
                        return;
                    }

                    continue;
                }

                // Add new device entry
                var device = Devices.NewDeviceRow();
                device.ProductCode = it.ProductCode;
                device.RevisionNo = it.RevisionNo;
                device.Name = it.Name;
                // Stores the position of the device within its file. HitDevice later uses it,
                // together with the file name, to reparse only this device.
                device.DeviceIdx = it.IdxCnt;
                device.VendorId = esiContent.Vendor.Id;
                device.FileId = fileRow.FileId;
                device.Physics = it.Physics;
                var groupId = it.GroupId;

                var subDeviceMap = new List<EcEsiCacheDb.SubDeviceRow>();
                var hideTypes = new List<EcEsiCacheDb.HideTypeRow>();

                // Hide Type data
                foreach (var hideType in it.HideTypes)
                {
                    var productCode = hideType.ProductCode;
                    var revisionNo = hideType.RevisionNo;
                    // An entry is kept only when it names a product code or a revision. A missing
                    // part falls back to this device's own value, so an entry with only a revision
                    // hides other revisions of the same product.
                    if (!string.IsNullOrEmpty(productCode) || !string.IsNullOrEmpty(revisionNo))
                    {
                        var hideTypeRow = Devices.NewHideTypeRow();
                        hideTypeRow.DeviceId = device.DeviceId;
                        hideTypeRow.ProductCode = string.IsNullOrEmpty(productCode) ? device.ProductCode : EcXmlUtility.ParseHexInt(productCode);
                        hideTypeRow.RevisionNo = string.IsNullOrEmpty(revisionNo) ? device.RevisionNo : EcXmlUtility.ParseHexInt(revisionNo);
                        hideTypes.Add(hideTypeRow);
                    }
                }

                // Sub Device data
                foreach (var subDevice in it.SubDevices)
                {
                    var productCode = subDevice.ProductCode;
                    var revisionNo = subDevice.RevisionNo;
                    var previousDevice = subDevice.PreviousDevice;
                    var previousPortNo = subDevice.PreviousPortNo;
                    // Fields given as null keep the row's default values. The others are parsed
                    // from their hex text.
                    var subDeviceRow = Devices.NewSubDeviceRow();
                    subDeviceRow.DeviceId = device.DeviceId;
                    if (productCode != null)
                        subDeviceRow.ProductCode = EcXmlUtility.ParseHexInt(productCode);
                    if (revisionNo != null)
                        subDeviceRow.RevisionNo = EcXmlUtility.ParseHexInt(revisionNo);
                    if (previousDevice != null)
                        subDeviceRow.PreviousDevice = EcXmlUtility.ParseHexInt(previousDevice);
                    if (previousPortNo != null)
                        subDeviceRow.PreviousPortNo = EcXmlUtility.ParseHexInt(previousPortNo);
                    subDeviceMap.Add(subDeviceRow);
                }

                device.Description = it.Description;
                // The image id comes from AddImageRow for the device's image data.
                device.ImageId = Devices.AddImageRow(it.ImageData);
                device.Url = it.Url;
                // Check an existance of the group reference
                // If there is none, set the used group id to UnknownGroupId
                if (Devices.ContainsGroup(groupId, esiContent.Vendor.Id))
                {
                    device.GroupId = groupId;
                    device.VendorId = esiContent.Vendor.Id;
                }
                else
                {
                    eniEngine.Notify(EcEniEngineCode.EWrnEsiDeviceGroupNotFound, esiName, device.Name, groupId);

                    // Check if 'Unknown' group is already in the database
                    // If not, add it
                    AddUnknownGroup(esiContent.Vendor.Id);

                    // Set device group id and vendor id to UnknownGroup
                    device.GroupId = EcEsiCache.UnknownGroupId;
                    device.VendorId = esiContent.Vendor.Id;
                }

                // Sub-device and hide-type rows are buffered above and added only after their
                // device row.
                Devices.AddDeviceRow(device);

                // Add sub device sequence
                foreach (var it2 in subDeviceMap)
                {
                    Devices.AddSubDeviceRow(it2);
                }

                // Add hide type lists
                foreach (var it3 in hideTypes)
                {
                    Devices.AddHideTypeRow(it3);
                }
            }
        }

        #region Private - Node Cache

        /// <summary>
        /// Opens a referenced file relative to the file that refers to it, then parses it with the
        /// stream overload. A missing file or any error is reported as a failed external module,
        /// and the method returns null.
        /// </summary>
        private XPathNavigator ReadInfoReferenceFile(EcEniEngineApp eniEngine,
                                                     string reference,
                                                     string referer,
                                                     ESchemaType schemaType,
                                                     string xmlTag)
        {
            Stream stream = null;

            try
            {
                stream = IoManager.GetReadRelativeFileStream(reference, referer);
                if (stream == null)
                {
                    throw new FileNotFoundException();
                }

                return ReadInfoReferenceFile(eniEngine, stream, reference, schemaType, xmlTag);
            }
            catch (Exception e)
            {
                if (eniEngine != null)
                    eniEngine.Notify(EcEniEngineCode.EWrnProcessingExtModuleFailed, reference, e.Message);
            }
            finally
            {
                IoManager.ReleaseStream(stream);
            }

            return null;
        }

        /// <summary>
        /// Validates the stream against each schema set of the given kind and returns the navigator
        /// of the first xmlTag element. A validation error moves on to the next set. The last set's
        /// error, or any other error, ends the search with null and a notification.
        /// </summary>
        private XPathNavigator ReadInfoReferenceFile(EcEniEngineApp eniEngine,
                                                     Stream stream,
                                                     string reference,
                                                     ESchemaType schemaType,
                                                     string xmlTag)
        {
            XmlReader xmlReader = null;
            // Starts a fresh error list so the report covers only the attempts of this call.
            _schemaErrorHandler.Clear();
            var set = GetSchema(schemaType);
            foreach (var t in set)
            {
                var readerSettings = new XmlReaderSettings
                                     {
                                         ValidationType = ValidationType.Schema,
                                         IgnoreWhitespace = true,
                                         IgnoreComments = true,
                                         ValidationFlags =
                                             XmlSchemaValidationFlags.ReportValidationWarnings
                                     };
                // Each attempt gets its own settings holding just one schema set, so sets from
                // different sources are never mixed in one validation.
                readerSettings.Schemas.Add(t);

                try
                {
                    xmlReader = XmlReader.Create(stream, readerSettings);
                    // The reader moves to the first descendant with the wanted name. Validation
                    // errors raised while reading throw XmlSchemaValidationException and land in
                    // the catch below.
                    var hit = xmlReader.ReadToDescendant(xmlTag);
                    Debug.Assert(hit);
                    // Reads only the wanted element into a document; the navigator then selects
                    // that element as the result.
                    var document = new XPathDocument(xmlReader.ReadSubtree());
                    var navigator = document.CreateNavigator();
                    return navigator.SelectSingleNode(xmlTag);
                }
                catch (Exception ex)
                {
                    if (eniEngine != null)
                    {
                        int lineNumber = 0;
                        int linePos = 0;
                        var info = xmlReader as IXmlLineInfo;
                        if (info != null && info.HasLineInfo())
                        {
                            lineNumber = info.LineNumber;
                            linePos = info.LinePosition;
                        }
                        _schemaErrorHandler.Add(lineNumber, linePos, ex);

                        // Moves on only for a schema validation error on a set that is not the
                        // last. Other exceptions, or failure on the last set, are reported.
                        if (!ReferenceEquals(t, set.Last()) &&
                            (ex is XmlSchemaValidationException))
                        {
                            /* Process the next schema */
                            continue;
                        }
                        // Picks the error to report from all attempts recorded since the Clear
                        // above.
                        _schemaErrorHandler.Get(out lineNumber, out linePos, out ex);
                        eniEngine.Notify(EcEniEngineCode.EWrnParsingExtModuleFailed,
                                         reference,
                                         ex.Message,
                                         lineNumber,
                                         linePos);
                    }
                }
                finally
                {
                    // Rewinds the stream so the next schema attempt reads the file from its start.
                    // This relies on the stream supporting seeking.
                    stream.Position = 0;
                }
                // Reached after a reported failure: no further schema set is tried.
                return null;
            }
            // Reached only when no schema set of this kind exists.
            return null;
        }

        /// <summary>
        /// Returns the Modules node of a module file named by an InfoReference, reading it on the
        /// first request and serving it from the cache afterwards. A supplied stream in
        /// infoReferences is preferred over opening the file relative to referer.
        /// </summary>
        private XPathNavigator HitInfoReference(EcEniEngineApp eniEngine,
                                                EcDeviceData deviceData,
                                                string reference,
                                                string referer,
                                                EsiReferenceList infoReferences)
        {
            if (reference == null)
                return null;

            XPathNavigator moduleNode;

            if (_nodeCache.ModuleNodes.ContainsKey(reference))
            {
                moduleNode = _nodeCache.ModuleNodes[reference];
            }
            else
            {
                if (infoReferences != null &&
                    infoReferences.ContainsKey(reference))
                {
                    // The stream from the list is read, and the reference itself is passed as the
                    // name used in messages.
                    moduleNode = ReadInfoReferenceFile(eniEngine,
                                                       infoReferences[reference],
                                                       reference,
                                                       ESchemaType.EDefault,
                                                       "Modules");
                    if (moduleNode == null)
                        return null;
                }
                else
                {
                    moduleNode = ReadInfoReferenceFile(eniEngine,
                                                       reference,
                                                       referer,
                                                       ESchemaType.EDefault,
                                                       "Modules");
                    // Failures are not cached, so the next request for the same reference tries to
                    // read the file again.
                    if (moduleNode == null)
                        return null;
                }
                // Also resolve all File references within the Modules node
                ResolveAllModulesFileReferences(eniEngine, deviceData, moduleNode, referer, infoReferences);

                _nodeCache.ModuleNodes.Add(reference, moduleNode);
            }

            return moduleNode;
        }

        /// <summary>
        /// Records the DictionaryFile named in a Profile node. The entry is added even when the
        /// file could not be read, with a null node, so the file name is still kept.
        /// </summary>
        private void ParseDictionaryFileReference(EcEniEngineApp eniEngine,
                                                  XPathNavigator profileNode,
                                                  EcDeviceData deviceData,
                                                  string referer,
                                                  EsiReferenceList infoReferences)
        {
            //Parse <DictionaryFile>...</DictionaryFile> if available
            var dictFileNode = profileNode.SelectSingleNode("DictionaryFile");
            if (dictFileNode == null)
                return;
            var reference = EcXmlUtility.FixPlatformPath(dictFileNode.Value);
            var entry = HitObjectDictionaryFileReference(eniEngine, reference, referer, infoReferences);
            deviceData.ObjectDictionaryReferences.Add(new EcEsiReference
                                                      {
                                                          XmlNode = entry == null ? null : entry.OdNode,
                                                          Filename = reference
                                                      });
        }

        /// <summary>
        /// Records the EDS file named in the EdsFile attribute of a CoE node. Such files are parsed
        /// into an EcInfoOd rather than an XML node. An empty or missing attribute adds nothing.
        /// </summary>
        private void ParseEdsFileReference(EcEniEngineApp eniEngine,
                                           XPathNavigator coeNode,
                                           EcDeviceData deviceData,
                                           string referer,
                                           EsiReferenceList infoReferences)
        {
            //Parse <CoE ... EdsFile="..." .../> if available
            var dictFileNode = EcXmlUtility.FixPlatformPath(coeNode.GetAttribute("EdsFile", ""));
            if (string.IsNullOrEmpty(dictFileNode))
                return;
            var entry = HitObjectDictionaryFileReference(eniEngine, dictFileNode, referer, infoReferences, true);
            deviceData.ObjectDictionaryReferences.Add(new EcEsiReference
                                                      {
                                                          EdsOd = entry == null ? null : entry.Od,
                                                          Filename = dictFileNode
                                                      });
        }

        /// <summary>
        /// Records the DiagFile named in a Profile node. As with dictionaries, a file that cannot
        /// be read still leaves an entry with a null node.
        /// </summary>
        private void ParseDiagFileReference(EcEniEngineApp eniEngine,
                                                  XPathNavigator profileNode,
                                                  EcDeviceData deviceData,
                                                  string referer,
                                                  EsiReferenceList infoReferences)
        {
            //Parse <DiagFile>...</DiagFile> if available
            var diagFileNode = profileNode.SelectSingleNode("DiagFile");
            if (diagFileNode == null)
                return;
            var filename = EcXmlUtility.FixPlatformPath(diagFileNode.Value);
            deviceData.DiagFileReferences.Add(new EcEsiReference
            {
                XmlNode = HitDiagFileReference(eniEngine, filename, referer, infoReferences),
                Filename = filename
            });
        }


        /// <summary>
        /// For every Module child, collects dictionary and diagnostic files from its Profile and
        /// the EDS file from Mailbox/CoE, resolving them relative to referer.
        /// </summary>
        private void ResolveAllModulesFileReferences(EcEniEngineApp eniEngine,
                                                     EcDeviceData deviceData,
                                                     XPathNavigator modulesNode,
                                                     string referer,
                                                     EsiReferenceList infoReferences)
        {
            var moduleNodes = modulesNode.Select("Module");
            while (moduleNodes.MoveNext())
            {
                if (moduleNodes.Current == null)
                {
                    continue;
                }

                var moduleProfileNode = moduleNodes.Current.SelectSingleNode("Profile");
                if (moduleProfileNode != null)
                {
                    ParseDictionaryFileReference(eniEngine, moduleProfileNode, deviceData, referer, infoReferences);
                    ParseDiagFileReference(eniEngine, moduleProfileNode, deviceData, referer, infoReferences);
                }

                var moduleMailboxNode = moduleNodes.Current.SelectSingleNode("Mailbox/CoE");
                if (moduleMailboxNode != null)
                    ParseEdsFileReference(eniEngine, moduleNodes.Current.SelectSingleNode("Mailbox/CoE"), deviceData, referer, infoReferences);
            }
        }

        /// <summary>
        /// Returns the cached dictionary for a reference or reads it once. With isEds set it parses
        /// an EDS file; otherwise it validates an XML Dictionary element. The cache key is the
        /// reference alone, and failed reads are not cached.
        /// </summary>
        private OdCacheEntry HitObjectDictionaryFileReference(EcEniEngineApp eniEngine,
                                                              string reference,
                                                              string referer,
                                                              EsiReferenceList infoReferences,
                                                              bool isEds = false)
        {
            if (reference == null)
                return null;

            OdCacheEntry odEntry;

            if (_nodeCache.OdNodes.ContainsKey(reference))
            {
                odEntry = _nodeCache.OdNodes[reference];
            }
            else
            {
                XPathNavigator odNode;
                EcInfoOd od;

                if (infoReferences != null &&
                    infoReferences.ContainsKey(reference))
                {
                    if (isEds)
                    {
                        // The stream supplied for the reference is handed to the EDS parser
                        // together with the referring file.
                        od = EcInfoEdsParser.ReadEdsFile(eniEngine, infoReferences[reference], referer);
                        if (od == null)
                            return null;
                        odEntry = new OdCacheEntry(od);
                    }
                    else
                    {
                        // In this branch the referring file name, not the reference, is passed as
                        // the name that appears in messages.
                        odNode = ReadInfoReferenceFile(eniEngine,
                                                   infoReferences[reference],
                                                   referer,
                                                   ESchemaType.EObjectDictionary,
                                                   "Dictionary");
                        if (odNode == null)
                            return null;
                        odEntry = new OdCacheEntry(odNode);
                    }
                }
                else
                {
                    if (isEds)
                    {
                        od = EcInfoEdsParser.ReadEdsFile(eniEngine, reference, referer);
                        if (od == null)
                            return null;
                        odEntry = new OdCacheEntry(od);
                    } 
                    else
                    {
                        odNode = ReadInfoReferenceFile(eniEngine,
                                                   reference,
                                                   referer,
                                                   ESchemaType.EObjectDictionary,
                                                   "Dictionary");
                        if (odNode == null)
                            return null;
                        odEntry = new OdCacheEntry(odNode);
                    }
                }

                _nodeCache.OdNodes.Add(reference, odEntry);
            }

            return odEntry;
        }

        /// <summary>
        /// Handles a Modules element written inline in the ESI file, keyed by the ESI file name. On
        /// a miss it consumes the reader's current subtree, which advances the caller's reader past
        /// the element.
        /// </summary>
        private XPathNavigator HitModules(EcEniEngineApp eniEngine,
                                          EcDeviceData deviceData,
                                          string filename,
                                          XmlReader xmlReader,
                                          EsiReferenceList infoReferences)
        {
            if (filename == null)
                return null;

            XPathNavigator moduleNode;

            if (_nodeCache.ModuleNodes.ContainsKey(filename))
            {
                moduleNode = _nodeCache.ModuleNodes[filename];
            }
            else
            {
                // ReadSubtree starts at the Modules element the caller is on, so selecting
                // "Modules" from the new document finds that same element.
                var document = new XPathDocument(xmlReader.ReadSubtree());
                var navigator = document.CreateNavigator();
                moduleNode = navigator.SelectSingleNode("Modules");
                ResolveAllModulesFileReferences(eniEngine, deviceData, moduleNode, filename, infoReferences);

                _nodeCache.ModuleNodes.Add(filename, moduleNode);
            }
            return moduleNode;
        }

        /// <summary>
        /// Same pattern as the dictionary lookup, for DiagMessages files validated with the
        /// diagnostic schemas. Only successful reads are cached.
        /// </summary>
        private XPathNavigator HitDiagFileReference(EcEniEngineApp eniEngine, string reference, string referer, EsiReferenceList infoReferences)
        {
            if (reference == null) return null;

            XPathNavigator node;

            if (_nodeCache.DiagFileNodes.ContainsKey(reference))
            {
                node = _nodeCache.DiagFileNodes[reference];
            }
            else
            {
                if (infoReferences != null && infoReferences.ContainsKey(reference))
                {
                    var result = ReadInfoReferenceFile(eniEngine, infoReferences[reference], referer, ESchemaType.EDiag, "DiagMessages");
                    if (result == null) return null;
                    node = result;
                }
                else
                {
                    var result = ReadInfoReferenceFile(eniEngine, reference, referer, ESchemaType.EDiag, "DiagMessages");
                    if (result == null) return null;
                    node = result;
                }

                // Adds the node only if the key is still absent, so the Add call does not throw on
                // an existing key.
                if (!_nodeCache.DiagFileNodes.ContainsKey(reference))
                    _nodeCache.DiagFileNodes.Add(reference, node);
            }
            return node;
        }

        #endregion

        /// <summary>
        /// Opens the ESI file, parses the requested device with the stream overload, and turns any
        /// failure into an error notification and a null result.
        /// </summary>
        private EcDeviceData ReadDevice(EcEniEngineApp eniEngine, string filename, uint deviceIdx)
        {
            Stream stream = null;

            try
            {
                stream = IoManager.GetReadEsiStream(filename);
                if (stream == null)
                    throw new FileNotFoundException();

                return ReadDevice(eniEngine, stream, filename, deviceIdx);
            }
            catch (Exception e)
            {
                eniEngine.Notify(EcEniEngineCode.EErrReadingEsiFileFailed, e.Message);
            }
            finally
            {
                IoManager.ReleaseStream(stream);
            }

            return null;
        }

        /// <summary>
        /// Streams through the ESI file once and fills an EcDeviceData for the device at the
        /// zero-based position deviceIdx. On the way it resolves every InfoReference and inline
        /// Modules block of the file, plus the profile and CoE references of the chosen device. It
        /// returns null when no schema is loaded or no config schema set exists.
        /// </summary>
        internal EcDeviceData ReadDevice(EcEniEngineApp eniEngine,
                                         Stream stream,
                                         string filename,
                                         uint deviceIdx,
                                         EsiReferenceList infoReferences = null)
        {
            if (_schemas.Count == 0)
                return null;

            XmlReader xmlReader = null;
            uint currDeviceIdx = 0;
            var deviceData = new EcDeviceData();

            // The settings object is reused by every attempt, so schemas added in the loop
            // accumulate in it.
            var readerSettings = new XmlReaderSettings
                                 {
                                     ValidationType = ValidationType.None,
                                     IgnoreWhitespace = true,
                                     IgnoreComments = true
                                 };

            _schemaErrorHandler.Clear();
            var schemaTypeError = GetSchema(ESchemaType.EConfig);
            foreach (var t in schemaTypeError)
            {
                readerSettings.Schemas.Add(t);
                try
                {
                    xmlReader = XmlReader.Create(stream, readerSettings);
                    // Checks one element at a time. Only InfoReference, Device at depth 3 and
                    // Modules at depth 2 (the root is at depth 0) are acted on.
                    while (xmlReader.Read())
                    {
                        if (xmlReader.NodeType != XmlNodeType.Element)
                        {
                            continue;
                        }
                        if (xmlReader.Name.Equals("InfoReference"))
                        {
                            // Steps onto the text content of InfoReference, which holds the
                            // referenced file name.
                            xmlReader.Read();
                            Debug.Assert(xmlReader.NodeType == XmlNodeType.Text);
                            var reference = EcXmlUtility.FixPlatformPath(xmlReader.Value);
                            var entry = new EcEsiReference
                                        {
                                            XmlNode = HitInfoReference(eniEngine, deviceData, reference, filename, infoReferences),
                                            Filename = reference
                                        };
                            deviceData.ModulesReferences.Add(entry);
                        }
                        else if (xmlReader.Depth == 3 && xmlReader.Name.Equals("Device"))
                        {
                            // Device elements are counted in document order. For example,
                            // deviceIdx 2 picks the third Device element, and the others are only
                            // counted.
                            if (deviceIdx == currDeviceIdx)
                            {
                                // Only the chosen device is copied into its own document, so
                                // memory use does not grow with the number of devices in the file.
                                var document = new XPathDocument(xmlReader.ReadSubtree());
                                var navigator = document.CreateNavigator();

                                deviceData.DeviceNode = navigator.SelectSingleNode("Device");
                                Debug.Assert(deviceData.DeviceNode != null, "deviceData.DeviceNode != null");

                                // Parse <Profile> data child node if available
                                var deviceProfileNode = deviceData.DeviceNode.SelectSingleNode("Profile");
                                if (deviceProfileNode != null)
                                {
                                    ParseDictionaryFileReference(eniEngine, deviceProfileNode, deviceData, filename, infoReferences);
                                    ParseDiagFileReference(eniEngine, deviceProfileNode, deviceData, filename, infoReferences);
                                }

                                // Parse <Mailbox><CoE ...> data child node if available
                                var deviceMailboxNode = deviceData.DeviceNode.SelectSingleNode("Mailbox/CoE");
                                if (deviceMailboxNode != null)
                                    ParseEdsFileReference(eniEngine, deviceMailboxNode, deviceData, filename, infoReferences);
                            }
                            // Counts every Device element, whether or not it is the one requested.
                            ++currDeviceIdx;
                        }
                        else if (xmlReader.Depth == 2 && xmlReader.Name.Equals("Modules"))
                        {
                            // The entry keeps only the name part of the path, while the node cache
                            // keys on the full filename.
                            var tmpFilename = Path.GetFileName(filename);
                            var entry = new EcEsiReference
                                        {
                                            XmlNode =
                                                HitModules(eniEngine, deviceData, filename, xmlReader, infoReferences),
                                            Filename = tmpFilename
                                        };
                            deviceData.ModulesReferences.Add(entry);
                        }
                    }
                }
                catch (Exception ex)
                {
                    int lineNumber = 0;
                    int linePos = 0;
                    _schemaErrorHandler.Add(lineNumber, linePos, ex);

                    // Moves on to the next config schema only for a validation error on a set that
                    // is not the last.
                    if (!ReferenceEquals(t, schemaTypeError.Last()) &&
                        (ex is XmlSchemaValidationException))
                    {
                        /* Process the next schema */
                        continue;
                    }
                    _schemaErrorHandler.Get(out lineNumber, out linePos, out ex);
                    eniEngine.Notify(EcEniEngineCode.EErrReadingEsiFileFailed, ex.Message);
                }
                finally
                {
                    if (xmlReader != null)
                        xmlReader.Close();
                    // Rewinds the stream for a possible next attempt. The reader is closed first,
                    // which may also close the stream depending on the reader settings.
                    stream.Position = 0;
                }
                // After the first attempt that does not move on, deviceData is returned even if an
                // error was reported, so callers may get partly filled data.
                return deviceData;
            }
            return null;
        }

        /// <summary>
        /// Joins each device with its hide-type rows. Each element is (vendor of the device that
        /// declares the entry, hidden product code, hidden revision), so a lookup asks whether any
        /// cached device hides that triple.
        /// </summary>
        private void BuildHiddenDevMap()
        {
            HiddenDevMap = new HashSet<HiddenDevMapElem>(from dev in Instance.Devices.Device
                join hideDevJoin in Instance.Devices.HideType on dev.DeviceId equals hideDevJoin.DeviceId select new HiddenDevMapElem(dev.VendorId, hideDevJoin.ProductCode, hideDevJoin.RevisionNo));
        }

        #endregion

        #endregion

        #region Public
        /// <summary>
        /// Set element made of vendor id, product code and revision. Equals and GetHashCode compare
        /// all three values, so equal triples collapse into one element.
        /// </summary>
        public class HiddenDevMapElem
        {
            private readonly uint _vendorId;
            private readonly uint _productCode;
            private readonly uint _revisionNo;
            public HiddenDevMapElem(uint vendorId, uint productCode, uint revisionNo)
            {
                _vendorId = vendorId;
                _productCode = productCode;
                _revisionNo = revisionNo;
            }

            public override bool Equals(object obj)
            {
                // The cast assumes the other object is a HiddenDevMapElem.
                var cast = (HiddenDevMapElem)obj;
                return cast._vendorId == _vendorId && cast._productCode == _productCode &&
                       cast._revisionNo == _revisionNo;
            }

            public override int GetHashCode()
            {
                var hash = 1374496523;
                hash = (hash * -1521134295) + _vendorId.GetHashCode();
                hash = (hash * -1521134295) + _productCode.GetHashCode();
                hash = (hash * -1521134295) + _revisionNo.GetHashCode();
                return hash;
            }
        }


        public const uint AllVendorsId = 0xFFFFFFFF;
        /// <summary>
        /// Group id given to devices whose declared group is missing from their file. One such
        /// group row is created per vendor when needed.
        /// </summary>
        public const string UnknownGroupId = "[Unknown Group]";
        /// <summary>
        /// Written into every new cache and compared on load. Any other stored value makes
        /// LoadCache treat the cache as invalid and rebuild it.
        /// </summary>
        public const string CacheVersion = "9";

        /// <summary>
        /// The first access creates the instance and runs Init, so the schema sets are loaded
        /// before any caller can use them.
        /// </summary>
        public static EcEsiCache Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new EcEsiCache();
                    _instance.Init();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Read anew on every access, so it always reflects whatever EcEniFile.GlobalIoManager
        /// currently holds.
        /// </summary>
        public IEcDataIo IoManager
        {
            get { return EcEniFile.GlobalIoManager; }
        }

        /// <summary>
        /// The cache database, set by LoadCache or BuildCache. It stays null until one of them has
        /// run, and FindFirstDevice guards against that.
        /// </summary>
        public EcEsiCacheDb Devices { get; private set; }

        /// <summary>
        /// Rebuilt by LoadCache after each load or build; it is not updated when BuildCache is
        /// called on its own.
        /// </summary>
        public HashSet<HiddenDevMapElem> HiddenDevMap { get; private set; }

        /// <summary>
        /// Loads all schema sets into _schemas. External schemas come first, when a schema path is
        /// configured, and provide no config or input sets. Each embedded folder then adds one
        /// entry with all five kinds. Each call appends entries and does not clear the existing
        /// list.
        /// </summary>
        public void Init()
        {
            if (IoManager.GetSchemaPath() != null) // load external schemas
            {
                var externalSchemas = new EtherCatSchema
                                      {
                                          Schemas =
                                              LoadSchema(new[]
                                                         {
                                                             EtherCatBaseSchema,
                                                             EtherCatInfoSchema,
                                                             EtherCatModuleSchema
                                                         }),
                                          ObjectDictionarySchema =
                                              LoadSchema(new[]
                                                         {
                                                             EtherCatBaseSchema,
                                                             EtherCatDictSchema
                                                         }),
                                          DiagSchema =
                                            LoadSchema(new[]
                                                         {
                                                             EtherCatBaseSchema,
                                                             EtherCatDiagSchema
                                                         })
                                      };
                _schemas.Add(externalSchemas);
            }

            // embedded ETG schema files come in separate folders
            foreach (var tag in _etherCatSchemas)
            {
                var embeddedTagSchemas = new EtherCatSchema
                                         {
                                             Schemas =
                                                 LoadSchema(new[]
                                                            {
                                                                EtherCatBaseSchema,
                                                                EtherCatInfoSchema,
                                                                EtherCatModuleSchema
                                                            }, tag),
                                             ConfigSchema = LoadSchema(new[]
                                                                       {
                                                                           EtherCatConfigSchema
                                                                       }, tag),
                                             InputSchema = LoadSchema(new[]
                                                                      {
                                                                          EtherCatInputSchema
                                                                      }, tag),
                                             ObjectDictionarySchema =
                                                 LoadSchema(new[]
                                                            {
                                                                EtherCatBaseSchema,
                                                                EtherCatDictSchema
                                                            }, tag),
                                             DiagSchema =
                                                 LoadSchema(new[]
                                                            {
                                                                EtherCatBaseSchema,
                                                                EtherCatDiagSchema
                                                            }, tag)
                                         };
                _schemas.Add(embeddedTagSchemas);
            }
        }

        /**
         * \brief prepare the device cache
         * \param esiLanguageTag The language tag used for localized strings within the esi files
         * \return \a false if only trying and no valid cache is available, else \a true
         */
        public bool LoadCache(EcEniEngineApp eniEngine, string esiLanguageTag = "1033", bool tryOnly = false)
        {
            // With no schemas nothing can be parsed, so the method reports success without
            // touching Devices.
            if (_schemas.Count == 0)
                return true;

            Stream stream = null;

            try
            {
                stream = OpenCacheStream();
                if (stream == null)
                {
                    // In try-only mode a missing cache is reported with false instead of starting
                    // a build.
                    if (tryOnly)
                        return false;
                    BuildCache(eniEngine, esiLanguageTag);
                }
                else
                {
                    Devices = new EcEsiCacheDb();
                    var invalidCache = false;
                    try
                    {
                        // Reads the stored rows first. A read error, a missing Version row or a
                        // different version all mark the cache as invalid.
                        Devices.ReadXml(stream);
                        var versions = from EcEsiCacheDb.GeneralRow general in Instance.Devices.General
                                       where general.Key.Equals("Version")
                                       select general.Value;
                        var version = versions.FirstOrDefault();
                        if (version == null || !version.Equals(CacheVersion))
                        {
                            invalidCache = true;
                        }
                    }
                    catch (Exception)
                    {
                        invalidCache = true;
                    }

                    if (invalidCache)
                    {
                        if (tryOnly)
                            return false;
                        // Invalid cache
                        stream.Close();
                        BuildCache(eniEngine, esiLanguageTag);
                    }
                }

                // Build HiddenDeviceMap
                BuildHiddenDevMap();
            }
            catch (Exception e)
            {
                // Any failure here is turned into a notification, and the method still returns
                // true.
                eniEngine.Notify(EcEniEngineCode.EErrLoadingEsiFileCacheFailed, e.Message);
            }
            finally
            {
                IoManager.ReleaseStream(stream);
            }

            // The ESI file hash is not checked here; WasCacheChanged compares it separately.
            return true;
        }

        /// <summary>
        /// Creates the placeholder group for one vendor if it is missing. It gets no image, so its
        /// image id keeps the default.
        /// </summary>
        private void AddUnknownGroup(uint vendorId)
        {
            // Check if 'Unknown' group is already in the database
            if (Devices.ContainsGroup(EcEsiCache.UnknownGroupId, vendorId))
            {
                return;
            }
            // Add new group
            // All the members except Group id, Vendor id and Description are set to default (0)
            var group = Devices.NewGroupRow();
            group.GroupId = EcEsiCache.UnknownGroupId;
            group.VendorId = vendorId;
            group.Description = "Unknown Group";
            Devices.AddGroupRow(group);
        }

        /**
         * \brief parse an esi file and fill all the devices within a structure
         * \param esiName the filename of the esi file
         * \param esiLanguageTag The language tag used for localized strings within the esi file
         * so the string's case should match
         * \param esiReferenceHandler Callback interface for handling referenced modules and object dictionaries
         * \return the parsed esi file or \a null on failure
         */
        public EcEsiFile ParseEsiFile(EcEniEngineApp eniEngine,
                                      string esiName,
                                      string esiLanguageTag = "1033",
                                      EcEsiManagerEsiReferenceHandler esiReferenceHandler = null,
                                      bool ignoreEsiSchema = false,
                                      EsiReferenceList infoReferences = null)
        {
            if (InternalError.Assert(esiLanguageTag != null, "ParseEsiFile: esiLanguageTag is null!")) return null;

            var stream = IoManager.GetReadEsiStream(esiName);
            if (stream == null)
                return null;

            // The stream overload validates and parses. The stream is released afterwards. A file
            // that cannot be opened gives null without any notification.
            var result = ParseEsiFile(eniEngine, stream, esiName, esiLanguageTag, esiReferenceHandler, ignoreEsiSchema, infoReferences);

            IoManager.ReleaseStream(stream);

            return result;
        }

        /**
         * \brief parse an esi file and fill all the devices within a structure
         * \param esiName the filename of the esi file
         * \param esiLanguageTag The language tag used for localized strings within the esi file
         * so the string's case should match
         * \param esiReferenceHandler Callback interface for handling referenced modules and object dictionaries
         * \return the parsed esi file or \a null on failure
         */
        public EcEsiFile ParseEsiFile(EcEniEngineApp eniEngine,
                                      Stream stream,
                                      string esiName,
                                      string esiLanguageTag = "1033",
                                      EcEsiManagerEsiReferenceHandler esiReferenceHandler = null,
                                      bool ignoreEsiSchema = false,
                                      EsiReferenceList infoReferences = null)
        {
            // Guards against a null language tag, which every parse needs for localized strings.
            if (InternalError.Assert(esiLanguageTag != null, "ParseEsiFile: esiLanguageTag is null!")) return null;

            try
            {
                var result = new EcEsiFile(eniEngine, esiName, esiLanguageTag, esiReferenceHandler, infoReferences);
                // only skip esi schema if explicitely told to do so
                if (ignoreEsiSchema)
                {
                    bool hasDevices;
                    // Parses once without a schema set, with the flag that marks this as the final
                    // attempt.
                    result.Parse(null, stream, true, out hasDevices);
                    return result;
                }

                var sets = GetSchema(ESchemaType.EDefault);
                foreach (var t in sets)
                {
                    bool hasDevices;
                    // Tries the default schema sets in order and passes true only for the last
                    // one. The loop stops as soon as Parse reports hasDevices as false, and the
                    // result object gathers what all attempts parsed.
                    result.Parse(t, stream, ReferenceEquals(t, sets.Last()), out hasDevices);
                    if (!hasDevices)
                    {
                        break;
                    }
                }
                return result;
            }
            catch (Exception e)
            {
                LogManager.GlobalLogger.LogException("EcEsiManager.ParseEsiFile('" + esiName + "')", e);

                // Any exception during parsing gives a warning with the file name and a null
                // result.
                eniEngine.Notify(EcEniEngineCode.EWrnParsingEsiFileFailed, esiName, "");

                return null;
            }
        }

        /// <summary>
        /// Builds a fingerprint of the engine version, the language tag and the content of every
        /// ESI file, in the order GetEsiSet lists them. The per-file MD5 digests are joined as text
        /// with ';' and hashed once more. It returns an empty string when the set is unavailable or
        /// any file cannot be opened.
        /// </summary>
        private string BuildDirectoryHash(string esiLanguageTag = "1033")
        {
            var esiSet = IoManager.GetEsiSet();
            if (esiSet == null)
            {
                return "";
            }
            
            string hashText;
            using (var md5 = MD5.Create())
            {
                // add engine version to the hash to force a rebuild whenever the engine is updated
                hashText = EcEniEngineDefaults.AssemblyVersionString + ";";
                hashText += esiLanguageTag + ";";

                foreach (var it2 in esiSet)
                {
                    var stream = IoManager.GetReadEsiStream(it2);
                    if (stream == null)
                        return "";
                    // Each file's digest is taken from its full content, so renaming a file
                    // without changing it affects the hash only through the listing order.
                    var hash = md5.ComputeHash(stream);
                    hashText += EcTypeConverter.ConvertByteArrayToString(hash);
                    hashText += ";";
                    IoManager.ReleaseStream(stream);
                }

                return EcTypeConverter.ConvertByteArrayToString(md5.ComputeHash(Encoding.UTF8.GetBytes(hashText)));
            }
        }

        /// <summary>
        /// Compares the stored hash with a newly computed one. It returns null when either cannot
        /// be obtained, true when they differ and false when they match. Devices must already be
        /// loaded.
        /// </summary>
        public bool? WasCacheChanged(string esiLanguageTag = "1033")
        {
            var currentHash = BuildDirectoryHash(esiLanguageTag);
            if (currentHash.Length == 0)
                return null;

            var hashMatches = from EcEsiCacheDb.GeneralRow general in Instance.Devices.General
                              where general.Key.Equals("Hash")
                              select general.Value;

            // Cast to sequence of strings to just get the first element
            var cachedHash = hashMatches.FirstOrDefault();
            if (cachedHash == null)
                return null;

            // A cache built while the hash could not be computed stores an empty value, which
            // differs from any later non-empty hash and so reports a change.
            return !cachedHash.Equals(currentHash);
        }

        /**
         * \brief first of all clean the whole database, create and write the header
         * \param esiLanguageTag The language tag used for localized strings within the esi file
         * so the string's case should match
         * \param esiReferenceHandler Callback interface for handling referenced modules and object dictionaries
         */
        public void BuildCache(EcEniEngineApp eniEngine, string esiLanguageTag,
                                      EcEsiManagerEsiReferenceHandler esiReferenceHandler = null)
        {
            if (InternalError.Assert(esiLanguageTag != null, "BuildCache: esiLanguageTag is null!")) return;

            // Initialize the database
            Devices = new EcEsiCacheDb();
            Devices.AddGeneralRow("Version", CacheVersion);
            // The hash is computed before the file list is checked, so an unreadable directory
            // still stores an empty hash.
            Devices.AddGeneralRow("Hash", BuildDirectoryHash(esiLanguageTag));

            var esiSet = IoManager.GetEsiSet();
            if (esiSet == null)
            {
                eniEngine.Notify(EcEniEngineCode.EErrReadingEsiDirectoryFailed);
                // The new database then holds only its header rows and is not written.
                return;
            }
            using (var progressBar = EcProgressBar.Create(esiSet.Count))
            {
                foreach (var esiName in esiSet)
                {
                    // Files that the manager does not accept are skipped and count only toward the
                    // progress bar.
                    if (!EcEsiManager.IsEsiFileFromEsiSet(esiName, true))
                    {
                        continue;
                    }

                    try
                    {
                        // A failing file is logged and reported, and the build continues with the
                        // next file.
                        CacheProcessEsi(eniEngine, esiName, esiLanguageTag, esiReferenceHandler);
                    }
                    catch (Exception e)
                    {
                        LogManager.GlobalLogger.LogException("EcEsiManager.BuildCache('" + esiName + "')", e);
                        eniEngine.Notify(EcEniEngineCode.EWrnParsingEsiFileFailed, esiName, "");
                    }
                    // callback for progress indication
                    if (!progressBar.Update())
                        return;
                }
            }
            
            // Set list of sub devices
            var esiManager = new EcEsiSubDeviceManager();
            // Runs after all files are in, so links between devices from different files can be
            // resolved.
            esiManager.ProcessSubDevices();
            // Cleared here because the cached nodes were read against the database this build has
            // just replaced.
            _nodeCache.Reset();

            // Write XML file
            var stream = IoManager.GetWriteEsiCacheStream();
            // Without a writable stream the new database stays in memory only, and the next
            // LoadCache will not find it.
            if (stream == null)
            {
                return;
            }
            Devices.WriteXml(stream);
            IoManager.ReleaseStream(stream);
        }

        /**
         * \brief find a specified device
         * \param fileName the filename of the esi file
         * \param deviceIdx the index of the device within the esi file (start with 0)
         * \return the device data or \a null on failure
         */
        public EcDeviceData HitDevice(EcEniEngineApp eniEngine, string fileName, uint deviceIdx)
        {
            var key = new EcDeviceKey(fileName, deviceIdx);
            EcDeviceData deviceData;
            if (_nodeCache.DeviceNodes.ContainsKey(key))
            {
                deviceData = _nodeCache.DeviceNodes[key];
            }
            else
            {
                // This path does not pass a reference list, so every referenced file is opened
                // relative to fileName.
                deviceData = ReadDevice(eniEngine, fileName, deviceIdx);
                if (deviceData != null)
                {
                    _nodeCache.DeviceNodes.Add(key, deviceData);
                }
            }
            return deviceData;
        }

        /// <summary>
        /// Looks up a device row by vendor id, product code and revision. CacheProcessEsi uses it
        /// to detect duplicate definitions.
        /// </summary>
        public EcEsiCacheDb.DeviceRow FindFirstDevice(uint vendorId, uint productCode, uint revisionNo)
        {
            if (InternalError.Assert((Devices != null), "FindFirstDevice: Devices is null!")) return null;
            return Devices.FindByVendorIdProductCodeRevisionNo(vendorId, productCode, revisionNo);
        }
        #endregion
    }
}
