/*
 * Pairs a version string with an XmlSchemaSet, both set once by the constructor and read-only
 * afterward.
 */
using System.Xml.Schema;

namespace EcEniEngine
{
    internal class EsiSchema
    {
        public EsiSchema(string version, XmlSchemaSet xmlSchemaSet)
        {
            Version = version;
            XmlSchemaSet = xmlSchemaSet;
        }
        public string Version { get; }
        public XmlSchemaSet XmlSchemaSet { get; }
    }
}
