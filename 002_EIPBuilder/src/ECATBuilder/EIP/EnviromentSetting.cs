/*
 * Holds application-wide settings as a lazily created single instance loaded from a JSON file in
 * the program-data folder. The first read of Instance deserialises the file, falling back to
 * defaults when the file is missing or its content fails to deserialise. That first read also
 * subscribes a handler that writes the instance back when the process exits. Changes made through
 * ProjectSetting therefore reach disk only at exit or finalisation.
 */
using System;
using System.IO;
using Delta.General.IO;

namespace ECATBuilder.EIP
{
    internal class EnviromentSetting
    {
        private static readonly string ENVIRONMENT_FILE = Delta.ESIInstall.EsiInstallOperator.ECAT_PROGRAM_DATA + @"\EnvironmentSettingInfo.dat";

        private static EnviromentSetting _instance = null;
        public static EnviromentSetting Instance
        {
            get
            {
                if (_instance == null)
                {
                    if (File.Exists(ENVIRONMENT_FILE))
                    {
                        string data = File.ReadAllText(ENVIRONMENT_FILE);
                        try
                        {
                            _instance = JsonExtension.DeserializeObject<EnviromentSetting>(data);
                        }
                        catch
                        {
                            _instance = new EnviromentSetting();
                        }
                    }
                    else
                    {
                        _instance = new EnviromentSetting();
                    }
                    // Subscribed only on the call that creates the instance, so the exit handler
                    // is attached once.
                    AppDomain.CurrentDomain.ProcessExit += SaveOnExit;
                }
                return _instance;
            }
        }

        /// <summary>
        /// Get-only: callers change its properties in place rather than replacing the object.
        /// </summary>
        public ProjectSetting ProjectSetting { get; } = new ProjectSetting();

        private EnviromentSetting() { }

        ~EnviromentSetting()
        {
            SaveOnExit(this, EventArgs.Empty);
        }

        /// <summary>
        /// Writes the current settings back as JSON at exit, and when finalized. Any failure is
        /// swallowed and leaves the file unchanged.
        /// </summary>
        private static void SaveOnExit(object sender, EventArgs e)
        {
            try
            {
                string data = JsonExtension.SerializeObject(EnviromentSetting.Instance);
                File.WriteAllText(ENVIRONMENT_FILE, data);
            }
            catch
            {
            }
        }
    }
    public class ProjectSetting
    {
        /// <summary>
        /// Defaults to true unless a stored value replaces it.
        /// </summary>
        public bool IsAttachESIFile { get; set; } = true;
    }
}
