/*
 * Slave tab settings; DeviceIniPath and DeviceIni decide snapshot pushes.
 */
namespace ECATBuilder
{
    public class SlaveSettingTabState
    {
        public string OperationMode = string.Empty;

        public string DeviceIni = string.Empty;

        public string DeviceIniPath = string.Empty;
    }
}
