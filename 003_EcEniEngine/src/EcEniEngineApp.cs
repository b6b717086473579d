using System;

namespace EcEniEngine
{
    /// <summary>
    /// The engine instance of one EcEniFile: it passes the engine's notifications (codes with their
    /// message arguments) to whoever listens, e.g. the file's error handler, and keeps the module
    /// types of the modular slaves its configurations use.
    /// </summary>
    public class EcEniEngineApp
    {
        public EcEniEngineApp()
        {
            ModulesCache = new EcConfigModulesCache();
        }

        public event Action<EcEniEngineCode, object[]> NotificationEvent;

        internal EcConfigModulesCache ModulesCache { get; private set; }

        public void Notify(EcEniEngineCode code, params object[] args)
        {
            var handler = NotificationEvent;
            if (handler != null) handler(code, args);
        }

        /// <summary>A new, empty device configuration of this engine.</summary>
        public EcConfigDevice CreateDevice()
        {
            return new EcConfigDevice(this);
        }

        /// <summary>The line a command line tool prints first: its name with the engine's version.</summary>
        public static string GetCmdLineVersionInfo(string toolName)
        {
            return string.Format("{0} (EcEniEngine {1})", toolName, EcEniEngineDefaults.AssemblyVersionString);
        }
    }
}
