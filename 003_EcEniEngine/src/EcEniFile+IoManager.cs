namespace EcEniEngine
{
    /// <summary>
    /// The io manager all engine files share (moved from EcEniEngine.cs, so the ESI cache can use it
    /// on its own).
    /// </summary>
    public partial class EcEniFile
    {
        private static IEcDataIo _ioManager;
        public static IEcDataIo GlobalIoManager
        {
            // Created on first read when nothing was set. The field is static, so every instance
            // shares one manager, and an instance built with an io manager replaces it for all of
            // them.
            get { return _ioManager ?? (_ioManager = new EcDefaultFileIo()); }
            set { _ioManager = value; }
        }
    }
}
