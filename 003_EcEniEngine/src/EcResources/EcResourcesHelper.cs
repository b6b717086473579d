using System;
using System.IO;
using System.Linq;

namespace EcResources
{
    public static class EcResourcesHelper
    {
        /// <summary>
        /// Opens the resource embedded in this assembly from folder dir with file name name
        /// (e.g. "XmlSlaves", "EL6224.xml"), or returns null when there is none.
        /// </summary>
        public static Stream GetEmbeddedResourceStream(string dir, string name)
        {
            var assembly = typeof(EcResourcesHelper).Assembly;
            var suffix = "." + dir + "." + name;
            var id = assembly.GetManifestResourceNames().FirstOrDefault(n => n.EndsWith(suffix, StringComparison.OrdinalIgnoreCase));
            return id == null ? null : assembly.GetManifestResourceStream(id);
        }
    }
}
