/*
 * Keeps, for one configured device, its XML device node and three lists of ESI references, each
 * reference pairing an XML node and a parsed object dictionary with a file name. Two lookups
 * search the object-dictionary and diagnostic lists by file name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.XPath;

namespace EcEniEngine
{
    internal class EcEsiReference
    {
        public XPathNavigator XmlNode;
        public EcInfoOd EdsOd;
        public string Filename;

        public override string ToString()
        {
            return Filename;
        }
    }

    /// <summary>
    /// Storage for information about an configured ethercat device. 
    /// It shares information gleaned from a configured ESI file.
    /// </summary>
    internal class EcDeviceData
    {
        public XPathNavigator DeviceNode;
        public List<EcEsiReference> ModulesReferences { get; private set; }
        public List<EcEsiReference> ObjectDictionaryReferences { get; private set; }
        public List<EcEsiReference> DiagFileReferences { get; private set; }

        public EcEsiReference LookupObjectDictionaryReference(string reference)
        {
            // Matching is ordinal and ignores case; it returns the first entry in list order, or
            // null when none match.
            return ObjectDictionaryReferences.FirstOrDefault(r => r.Filename.Equals(reference, System.StringComparison.OrdinalIgnoreCase));
        }


        public EcEsiReference LookupDiagFileReference(string reference)
        {
            return DiagFileReferences.FirstOrDefault(r => r.Filename.Equals(reference, System.StringComparison.OrdinalIgnoreCase));
        }


        public EcDeviceData()
        {
            // The lists are created once here, and the private setters mean callers can add to
            // them but never replace them.
            ModulesReferences = new List<EcEsiReference>();
            ObjectDictionaryReferences = new List<EcEsiReference>();
            DiagFileReferences = new List<EcEsiReference>();
        }
    }
}
