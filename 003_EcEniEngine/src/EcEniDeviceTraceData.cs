using System.Collections.Generic;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>The trace variables of a device: data the master puts into its own part of the process image each cycle.</summary>
    public class EcEniDeviceTraceData
    {
        private readonly EcEniDevice _device;
        private List<EcConfigDeviceTraceVariable> _variables = new List<EcConfigDeviceTraceVariable>();

        private EcEniDeviceTraceData(EcEniDevice device)
        {
            _device = device;
        }

        public static EcEniDeviceTraceData Create(EcEniDevice device)
        {
            return new EcEniDeviceTraceData(device);
        }

        public void Read()
        {
            _variables = _device.ConfigDevice.Settings.TraceVariables.ToList();
        }
    }
}
