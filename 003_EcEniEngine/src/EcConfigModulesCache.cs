using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using EcResources.Logger;

namespace EcEniEngine
{
    /// <summary>
    /// Temporary datastructure which gets filled during deserialization of 
    /// the Config Document tree. This will share identical Module definitions
    /// which are reserved by different slaves.
    /// 
    /// Modules which are unused after configuration loading will be removed.
    /// </summary>
    internal class EcConfigModulesCache
    {
        /// <summary>
        /// Keyed by the Key attribute of each ModulesCache/Modules element; LoadConfiguration adds
        /// with Add, so a duplicate Key in the document throws.
        /// </summary>
        internal Dictionary<string, EcInfoModuleTypeList> ModulesCache
        {
            get; private set;
        }

        /// <summary>
        /// Disables the "remove unused orphaned" cache entries functionality.
        /// </summary>
        public bool SkipRemoveOrphanedCacheEntries { get;set; }


        public EcConfigModulesCache()
        {
            ModulesCache = new Dictionary<string, EcInfoModuleTypeList>();
        }

        /// <summary>
        /// Removes orphaned module definitions from the cache.
        /// </summary>
        /// <param name="deviceList">configured devices</param>
        public void RemoveOrphanedCacheEntries(IEnumerable<EcConfigDevice> deviceList)
        {
            // AssertArgument returns true when the condition fails, so a null list leaves the
            // cache untouched.
            if (InternalError.AssertArgument(deviceList != null, "RemoveOrphanedCacheEntries: deviceList is null!"))
                return;

            // When set, every entry survives, including ones no device references.
            if (SkipRemoveOrphanedCacheEntries)
                return;

            // Reset reference counter
            foreach (KeyValuePair<string, EcInfoModuleTypeList> kvp in ModulesCache)
            {
                kvp.Value.ReferenceCounter = 0;
            }

            // Increase reference counter in cache for each ModuleReference in slaveconfig-settings
            foreach (EcConfigDevice cfg in deviceList)
            {
                // Null devices are skipped rather than failing the whole pass.
                if (cfg == null)
                {
                    continue;
                }

                foreach (EcConfigSlave refCfg in cfg.Slaves)
                {

                    // Update use reference counter
                    foreach (EcInfoModuleTypeList moduleRef in refCfg.Information.InfoReferenceList)
                    {
                        // This counts the list object the slave holds; it only reaches a cache
                        // entry when the slave shares that same instance.
                        moduleRef.ReferenceCounter++;
                    }
                }
            }

            // Remove all unused module lists in cache
            foreach (KeyValuePair<string, EcInfoModuleTypeList> kvp in ModulesCache.Where(vp => vp.Value.ReferenceCounter == 0).ToList())
            {
                ModulesCache.Remove(kvp.Key);
            }
        }


        /// <summary>
        /// Writes one ModulesCache element with each cached list serialized inside it, in
        /// dictionary order.
        /// </summary>
        public void SaveConfiguration(XmlWriter writer)
        {
            if (InternalError.AssertArgument(writer != null, "SaveConfiguration: writer is null!"))
                return;

            writer.WriteStartElement("ModulesCache");

            foreach (KeyValuePair<string, EcInfoModuleTypeList> moduleType in ModulesCache)
            {
                EcInfoModuleTypeList info = moduleType.Value;
                info.SerializeToXml(writer);
            }

            writer.WriteEndElement();
        }


        public void LoadConfiguration(EcSerializationInfo serInfo, XPathNavigator cacheNode)
        {
            // Cleared before the argument check, so a null argument still leaves an empty cache.
            ModulesCache.Clear();

            if (InternalError.AssertArgument(serInfo != null && cacheNode != null, "LoadConfiguration: serInfo or cacheNode is null!"))
                return;

            // iterate over all "ModulesCache/Modules" nodes
            XPathNodeIterator modulesNodes = cacheNode.Select("Modules");
            while (modulesNodes.MoveNext())
            {
                XPathNavigator modulesNode = modulesNodes.Current;
                System.Diagnostics.Debug.Assert(modulesNode != null, "modulesNode != null");

                string key = modulesNode.GetAttribute("Key", ""); // tag is REQUIRED
                // GetAttribute returns an empty string for a missing attribute; such nodes are
                // logged and skipped, not added.
                if (key == string.Empty)
                {
                    LogManager.GlobalLogger.LogInternal("Expected attribute Engine/ModulesCache/Modules@Key");
                }
                else
                {
                    // add to dictionary
                    EcInfoModuleTypeList info = new EcInfoModuleTypeList(key);
                    info.DeserializeXml(serInfo, modulesNode);
                    ModulesCache.Add(key, info);
                }
            }
        }


        public void Clear()
        {
            ModulesCache.Clear();
        }


        /// <summary>
        /// Merges by reference: existing keys win, and new entries share the same list objects as
        /// the source cache.
        /// </summary>
        public void Copy(EcConfigModulesCache modulesCache)
        {
            if (InternalError.AssertArgument(modulesCache != null, "Copy: modulesCache is null!"))
                return;

            foreach (var kvp in modulesCache.ModulesCache)
            {
                if (ModulesCache.ContainsKey(kvp.Key))
                    continue;

                ModulesCache[kvp.Key] = kvp.Value;
            }
        }
    }
}
