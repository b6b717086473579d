namespace Resource.Resx {
    using System.Collections.Concurrent;
    using System.Globalization;
    using System.Resources;
    
    /// <summary>
    ///   Looks up the string of a key in the group (the resource Resource.Resx.&lt;group&gt;) for the
    ///   current UI culture.
    /// </summary>
    public static class MultiLanguage {
        
        private static readonly ConcurrentDictionary<string, ResourceManager> resourceManagers = new ConcurrentDictionary<string, ResourceManager>();
        
        /// <summary>
        ///   A missing key gives null; a group with no resource throws MissingManifestResourceException.
        /// </summary>
        public static string GetString(string group, string key) {
            var resourceManager = resourceManagers.GetOrAdd(group, name => new ResourceManager("Resource.Resx." + name, typeof(MultiLanguage).Assembly));
            return resourceManager.GetString(key, CultureInfo.CurrentUICulture);
        }
    }
}
