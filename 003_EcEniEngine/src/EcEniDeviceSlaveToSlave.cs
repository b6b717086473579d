using System.Collections.Generic;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>The slave to slave copy links of a device: input data of one slave copied to the outputs of another each cycle.</summary>
    public class EcEniDeviceSlaveToSlave
    {
        private readonly EcEniDevice _device;
        private List<EcConfigSlaveToSlaveCopyLink> _links = new List<EcConfigSlaveToSlaveCopyLink>();

        private EcEniDeviceSlaveToSlave(EcEniDevice device)
        {
            _device = device;
        }

        public static EcEniDeviceSlaveToSlave Create(EcEniDevice device)
        {
            return new EcEniDeviceSlaveToSlave(device);
        }

        /// <summary>Collects the copy links of all slaves.</summary>
        public void Read()
        {
            _links = _device.Slaves.SelectMany(s => s.SlaveConfig.Settings.SlaveToSlaveCopyLinks).ToList();
        }

        /// <summary>
        /// Copies <paramref name="bitSize"/> bits from the inputs of <paramref name="srcSlave"/> to the
        /// outputs of <paramref name="dstSlave"/>; the offsets count from the start of each slave's own
        /// process data. A link that is there already is not added twice.
        /// </summary>
        public bool ApplyLinkWithRelativeOffsets(EcEniSlave srcSlave, EcEniSlave dstSlave, uint srcBitOffs, uint dstBitOffs, uint bitSize, bool skipUpdateDependencies)
        {
            if (srcSlave == null || dstSlave == null || bitSize == 0) return false;
            var links = srcSlave.SlaveConfig.Settings.SlaveToSlaveCopyLinks;
            if (!links.Any(l => l.DstSlavePhysAddr == dstSlave.Address && l.SrcBitOffs == srcBitOffs && l.DstBitOffs == dstBitOffs && l.BitSize == bitSize))
            {
                links.Add(new EcConfigSlaveToSlaveCopyLink(srcSlave.SlaveConfig)
                {
                    DstSlavePhysAddr = dstSlave.Address,
                    SrcBitOffs = srcBitOffs,
                    DstBitOffs = dstBitOffs,
                    BitSize = bitSize
                });
            }
            if (!skipUpdateDependencies) _device.UpdateDependencies();
            return true;
        }
    }
}
