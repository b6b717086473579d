using EcEniEngine;

namespace EniBuilder
{
    /// <summary>
    /// Options for one run, filled with defaults by the constructor and then overwritten by
    /// command-line switches.
    /// </summary>
    public class ProgramSettings
    {
        /// <summary>
        /// Name/path of EBC (EtherCAT Builder Configuration) file
        /// </summary>
        public string ConfigFileName { get; set; }

        /// <summary>
        /// Application Data directory
        /// </summary>
        public string AppDataDirectory { get; set; }

        /// <summary>
        /// Don't use ebiSchema.xsd for XML validation
        /// </summary>
        public bool NoEbiSchema { get; set; }

        /// <summary>
        /// ignore revision number in information collected via SII and PDX/EBI files
        /// </summary>
        public bool IgnoreRevision { get; set; }

        /// <summary>
        /// Log Level
        /// </summary>
        public string LogLevel { get; set; }

        /// <summary>
        /// The layout of the Process Image
        /// </summary>
        public uint? ProcessImageLayout { get; set; }


        /// <summary>
        /// Only the config file name and data directory get defaults; LogLevel stays null and
        /// ProcessImageLayout stays unset, so later code applies them only when a switch was given.
        /// </summary>
        public ProgramSettings()
        {
            //set defaults
            ConfigFileName = "config.xml";
            // The install directory serves as the data folder unless /APPDATA= overrides it.
            AppDataDirectory = EcDefaultFileIo.GetInstallDir();
        }
    }
}
