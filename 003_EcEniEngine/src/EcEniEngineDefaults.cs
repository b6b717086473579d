namespace EcEniEngine
{
    /// <summary>
    /// Engine-wide switches, set by the host before it uses the engine.
    /// </summary>
    public static class EcEniEngineDefaults
    {
        public static string AssemblyVersionString
        {
            get { return typeof(EcEniEngineDefaults).Assembly.GetName().Version.ToString(); }
        }

        /// <summary>Writes line breaks and indentation into the XML files the engine writes.</summary>
        public static bool IndentXmlFiles { get; set; }

        /// <summary>Names the engine version in the comment at the top of an ENI.</summary>
        public static bool WriteVersionStringToEni { get; set; } = true;

        /// <summary>Places the DC time datagrams before the process data datagrams of a cycle.</summary>
        public static bool AddDcCommandsBeforeProcessDataCommands { get; set; }

        public static bool DisableAoeInEni { get; set; }

        public static bool DisableMergeMdpProfileOnRequrest { get; set; }

        /// <summary>Renames process variables with the same name instead of reporting them.</summary>
        public static bool EnableAutoRenamingDuplicateVariables { get; set; }

        /// <summary>Adds the gateway masters (EL6751, EL6751-0010, EL6731) to the XML slaves.</summary>
        public static bool EnableGatewayMasters { get; set; }

        /// <summary>Shows numbers as "12 (0x0C)" instead of "12".</summary>
        public static bool EnableSmartNumberToStringConversion { get; set; }

        /// <summary>
        /// Configuration of gateway terminals from the device data in XmlSlaves/&lt;type&gt;.xml;
        /// off, since that data is not part of this build.
        /// </summary>
        public static bool EnableXmlSlaveSupport { get; set; }

        /// <summary>
        /// When false, a slave whose ESI information cannot be found is left out of a loaded
        /// configuration.
        /// </summary>
        public static bool ProcessSlavesWithValidEsiInfo { get; set; }
    }
}
