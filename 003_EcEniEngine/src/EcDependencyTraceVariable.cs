/*
 * Writes one Variable element per trace variable, with its name, its data type when set, its bit
 * size and its BitOffset. BitOffset is kept outside the settings object and must be assigned
 * before writing. No wrapper element is added, and an empty list writes nothing.
 */
using System;
using System.Collections.Generic;
using System.Xml;

namespace EcEniEngine
{
    class EcDependencyTraceVariable
    {
        public EcConfigDeviceTraceVariable Settings { get; private set; }
        public UInt32 BitOffset { get; set; }

        public EcDependencyTraceVariable(EcConfigDeviceTraceVariable settings)
        {
            Settings = settings;
        }

        public static void GenerateXml(XmlWriter writer, List<EcDependencyTraceVariable> traceVariables)
        {
            foreach (EcDependencyTraceVariable traceVar in traceVariables)
            {
                writer.WriteStartElement("Variable");
                writer.WriteElementString("Name", traceVar.Settings.Name);
                if (traceVar.Settings.DataType != null)
                {
                    writer.WriteElementString("DataType", traceVar.Settings.DataType);
                }
                writer.WriteElementString("BitSize", traceVar.Settings.BitSize.ToString());
                writer.WriteElementString("BitOffs", traceVar.BitOffset.ToString());
                writer.WriteEndElement();
            }
        }
    }
}
