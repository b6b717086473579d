using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace EcEniEngine
{
    /// <summary>
    /// Distributed clock part of a slave in the ENI: the selected op mode's SYNC0/SYNC1 times and
    /// the PDOs the op mode assigns.
    /// </summary>
    class EcDependencyDc
    {
        public EcDependencyDc(EcConfigSlave cfg)
        {
            Configuration = cfg;
            InputPdos = new List<EcInfoPdo>();
            OutputPdos = new List<EcInfoPdo>();
        }

        public EcConfigSlave Configuration { get; private set; }
        /// <summary>This slave's clock is the reference of the segment.</summary>
        public bool ReferenceClock { get; set; }
        /// <summary>The PDOs of the selected op mode's sync managers, each with that sync manager; empty when the op mode lists none.</summary>
        public List<EcInfoPdo> InputPdos { get; private set; }
        public List<EcInfoPdo> OutputPdos { get; private set; }

        private EcInfoDcOpMode OpMode
        {
            get { return Configuration.Information.Dc == null ? null : Configuration.Information.Dc.SelectedOpMode; }
        }

        public bool DcEnabled()
        {
            return Configuration.Information.Dc != null && Configuration.Information.Dc.DcEnabled();
        }

        private uint DeviceCycleTimeNs
        {
            get { return Configuration.ConfigurationDevice.Settings.CycleTimeUs * 1000; }
        }

        /// <summary>SYNC0 cycle in ns: the op mode's time plus its factor times the device cycle; the device cycle when both are 0.</summary>
        public uint CycleTime0
        {
            get
            {
                var opMode = OpMode;
                if (opMode == null) return 0;
                var time = (long)opMode.CycleTimeSync0 + (long)(opMode.FactorCycleTimeSync0 ?? 0) * DeviceCycleTimeNs;
                return time == 0 ? DeviceCycleTimeNs : (uint)time;
            }
        }

        public uint CycleTime1
        {
            get
            {
                var opMode = OpMode;
                if (opMode == null) return 0;
                return (uint)((long)opMode.CycleTimeSync1 + (long)(opMode.FactorCycleTimeSync1 ?? 0) * DeviceCycleTimeNs);
            }
        }

        public int ShiftTime
        {
            get
            {
                var opMode = OpMode;
                if (opMode == null) return 0;
                return (int)(opMode.ShiftTimeSync0 + (long)(opMode.FactorShiftTimeSync0 ?? 0) * DeviceCycleTimeNs);
            }
        }

        public void Update()
        {
            ReferenceClock = false;
            InputPdos.Clear();
            OutputPdos.Clear();
            var opMode = OpMode;
            if (opMode == null || opMode.SmList == null) return;

            var info = Configuration.Information;
            foreach (var sm in opMode.SmList)
            {
                foreach (var smPdo in sm.Pdos)
                {
                    var pdo = info.OutputPdos.FirstOrDefault(p => p.Index == smPdo.Index);
                    var list = OutputPdos;
                    if (pdo == null)
                    {
                        pdo = info.InputPdos.FirstOrDefault(p => p.Index == smPdo.Index);
                        list = InputPdos;
                    }
                    if (pdo == null) continue;
                    var assigned = pdo.Clone();
                    assigned.Sm = (uint)sm.No;
                    list.Add(assigned);
                }
            }
        }

        public void GenerateXml(XmlWriter writer)
        {
            writer.WriteStartElement("DC");
            if (Configuration.Information.Dc.PotentialRefClock == true) writer.WriteElementString("PotentialReferenceClock", "true");
            if (ReferenceClock) writer.WriteElementString("ReferenceClock", "true");
            writer.WriteElementString("CycleTime0", CycleTime0.ToString());
            writer.WriteElementString("CycleTime1", CycleTime1.ToString());
            writer.WriteElementString("ShiftTime", ShiftTime.ToString());
            writer.WriteEndElement();
        }
    }
}
