using System;

namespace EcEniEngine
{
    /// <summary>
    /// The engine instance of one EcEniFile: it passes the engine's notifications (codes with their
    /// message arguments) to whoever listens, e.g. the file's error handler.
    /// </summary>
    public class EcEniEngineApp
    {
        public event Action<EcEniEngineCode, object[]> NotificationEvent;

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
    }
}
