namespace EcEniEngine
{
    /// <summary>The ports of a slave (ESI port 0..3 = A..D) and the MDP backplane.</summary>
    public enum EcEniPort
    {
        EPortUndef = -1,
        EPortA = 0,
        EPortB = 1,
        EPortC = 2,
        EPortD = 3,
        EPortBackplane = 4
    }

    /// <summary>The physics of one port, as the ESI's Device@Physics names it character by character.</summary>
    public enum EcEniPortPhysics
    {
        EUnused = 0,
        EEbus,
        EEthernet,
        EBackplane,
        EHotConnect
    }

    /// <summary>
    /// The port layout of one slave: the input port A and the three output ports in frame
    /// processing order D, B, C (an EtherCAT frame passes A, D, B, C). The tree node of a slave
    /// keeps its children in the same order: child slot i is output port ToOutName(i).
    /// </summary>
    public class EcEniPortInfo
    {
        private static readonly EcEniPort[] OutNames = { EcEniPort.EPortD, EcEniPort.EPortB, EcEniPort.EPortC };

        public EcEniPortInfo()
        {
            OutPhysics = new EcEniPortPhysics[OutNames.Length];
        }

        public EcEniPortPhysics InPhysics { get; private set; }

        /// <summary>Physics of the output ports D, B, C.</summary>
        public EcEniPortPhysics[] OutPhysics { get; private set; }

        public EcEniPortPhysics PortAPhysics { get { return InPhysics; } }
        public EcEniPortPhysics PortBPhysics { get { return GetPhysics(EcEniPort.EPortB); } }

        /// <summary>The output port of slot <paramref name="idx"/> (0..2 = D, B, C), else EPortUndef.</summary>
        public static EcEniPort ToOutName(int idx)
        {
            return idx >= 0 && idx < OutNames.Length ? OutNames[idx] : EcEniPort.EPortUndef;
        }

        public EcEniPortPhysics GetPhysics(EcEniPort port)
        {
            if (port == EcEniPort.EPortA) return InPhysics;
            int idx = EcEniPortHelper.ToIdx(port);
            return idx >= 0 && idx < OutPhysics.Length ? OutPhysics[idx] : EcEniPortPhysics.EUnused;
        }

        /// <summary>Reads an ESI physics string, one character per port A, B, C, D ("YY", "KK", "YYK"...).</summary>
        public void Parse(string physics)
        {
            physics = physics ?? "";
            InPhysics = physics.Length > 0 ? LookupPhysics(physics[0]) : EcEniPortPhysics.EUnused;
            for (int i = 0; i < OutNames.Length; i++)
            {
                int esiIdx = (int)OutNames[i];
                OutPhysics[i] = esiIdx < physics.Length ? LookupPhysics(physics[esiIdx]) : EcEniPortPhysics.EUnused;
            }
        }

        /// <summary>Reads an ESC port descriptor (register 0x0007): two bits per port 0..3, 2 = E-Bus, 3 = MII.</summary>
        public void Parse(byte portDescriptor)
        {
            var chars = new char[4];
            for (int i = 0; i < 4; i++)
            {
                var bits = (portDescriptor >> (2 * i)) & 3;
                chars[i] = bits == 3 ? 'Y' : bits == 2 ? 'K' : ' ';
            }
            Parse(new string(chars));
        }

        /// <summary>The physics string of this layout, ports A..D, without trailing unused ports.</summary>
        public string BuildPhysicsString()
        {
            var chars = new[] { LookupPhysicsId(InPhysics), ' ', ' ', ' ' };
            for (int i = 0; i < OutNames.Length; i++)
                chars[(int)OutNames[i]] = LookupPhysicsId(OutPhysics[i]);
            return new string(chars).TrimEnd();
        }

        public static char LookupPhysicsId(EcEniPortPhysics physics)
        {
            return EcEniPortHelper.GetId(physics);
        }

        private static EcEniPortPhysics LookupPhysics(char id)
        {
            switch (id)
            {
                case 'Y': return EcEniPortPhysics.EEthernet;
                case 'K': return EcEniPortPhysics.EEbus;
                case 'H': return EcEniPortPhysics.EHotConnect;
                default: return EcEniPortPhysics.EUnused;
            }
        }
    }

    public static class EcEniPortHelper
    {
        /// <summary>The physics character of the ESI: Y = MII (Ethernet), K = E-Bus, H = MII with fast hot connect.</summary>
        public static char GetId(EcEniPortPhysics physics)
        {
            switch (physics)
            {
                case EcEniPortPhysics.EEthernet: return 'Y';
                case EcEniPortPhysics.EEbus: return 'K';
                case EcEniPortPhysics.EHotConnect: return 'H';
                default: return ' ';
            }
        }

        /// <summary>The child slot of an output port (D, B, C = 0, 1, 2); -1 for any other port.</summary>
        public static int ToIdx(EcEniPort port)
        {
            switch (port)
            {
                case EcEniPort.EPortD: return 0;
                case EcEniPort.EPortB: return 1;
                case EcEniPort.EPortC: return 2;
                default: return -1;
            }
        }
    }

    public static class EcEniPortUtility
    {
        /// <summary>The child slot of ESI port number 0..3 (A..D); -1 for port A or any other number.</summary>
        public static int MapPortIdxEsi2Node(int esiPortNo)
        {
            return esiPortNo > 0 && esiPortNo <= 3 ? EcEniPortHelper.ToIdx((EcEniPort)esiPortNo) : -1;
        }
    }
}
