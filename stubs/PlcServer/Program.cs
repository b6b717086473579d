// Stand-in for the local communication server (COMMGR) and the AH-series PLC with its EtherCAT master behind it, which are
// not to be had here. It listens on 127.0.0.1 only, reads the framing of stubs/Delta.Communication.Protocol.cs and answers
// from its own state: the slaves of a topology file (read again at every scan), the project, ENI and parameter areas
// downloaded to it, CoE parameter values, the operation status, system data and an error log. Like COMMGR it keeps the
// driver list DriverInfo.dri (ApplicationData\Delta Industrial Automation\COMMGR) and its App Paths key, and answers the
// 4-byte settings commands of the communication settings form (3, 0, driver id: 0 adds a driver).
//
//   PlcServer.exe <topology.xml> [port]      (port: 8895, the one CommSetInfo gives, when left out)
//
// Topology file:
//   <Plc status="RUN|STOP" version="0x1203">
//     <Slave vendor="0x2A0" product="0x2001" revision="0x1" alias="1" parent="0" port="B">   parent: position (1-based) of
//       <Module slot="0" ident="0x100"/>                                                     the slave before it, 0 the
//       <Parameter index="0x8000" sub="0" value="5"/>                                        master; by default the slave
//     </Slave>                                                                               listed before it, port B
//     <ErrorLog code="0x3D00"/>
//   </Plc>
//   An optional scan="error" on Plc ends every scan in the error status (2).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;

namespace PlcServer
{
    public class Server
    {
        public const int DEFAULT_PORT = 8895;
        const int MASTER_SLAVE_ID = 0x10000;
        const int SCAN_AREA = 0x0100;
        const int MDP_COMMAND = 0x1838, MDP_STATUS = 0x183A, MDP_TARGET = 0x183C, MDP_RECORD = 0x1842;
        const int PROGRAM_ENI = 0x0400, PROGRAM_PARA = 0x0401;
        const uint COIL_AM511 = 0x900001FF, COIL_AM520 = 0x90000208, COIL_AM521 = 0x90000209;
        const int MAX_DATA = 1400;

        class Slave
        {
            public uint Id, Vendor, Product, Revision, Parent;
            public ushort Alias;
            public char Port;
            public List<uint[]> Modules = new List<uint[]>();
        }

        class PlcError : Exception
        {
            public ushort Code;
            public PlcError(ushort code) { Code = code; }
        }

        readonly object sync = new object();
        readonly string topologyPath;
        readonly int port;
        TcpListener listener;
        List<Slave> slaves = new List<Slave>();
        bool scanError;
        ushort cpuStatus;
        ushort cpuVersion = 0x1000;
        List<ushort> errorLog = new List<ushort>();
        readonly Dictionary<string, byte[]> parameters = new Dictionary<string, byte[]>();
        readonly Dictionary<int, byte[]> programs = new Dictionary<int, byte[]>();
        readonly Dictionary<uint, bool> coils = new Dictionary<uint, bool> { { COIL_AM511, true }, { COIL_AM521, true } };
        readonly byte[] scanArea = new byte[0x2000];
        MemoryStream pending;
        int pendingType;
        uint restored;
        ushort accessCode;
        readonly Random random = new Random();
        XElement drivers;

        public Server(string topologyPath, int port = DEFAULT_PORT)
        {
            this.topologyPath = topologyPath;
            this.port = port;
        }

        static string DriverInfoPath
        {
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Delta Industrial Automation", "COMMGR", "DriverInfo.dri"); }
        }

        /// <summary>Reads the topology, keeps or writes DriverInfo.dri, registers the App Path and listens on loopback.</summary>
        public void Start()
        {
            LoadTopology(true);
            if (File.Exists(DriverInfoPath))
                drivers = XElement.Load(DriverInfoPath);
            else
            {
                drivers = new XElement("DriverInfo");
                AddDriver();
            }
            try
            {
                using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\App Paths\COMMGR.exe"))
                    key.SetValue("Path", AppDomain.CurrentDomain.BaseDirectory);
            }
            catch (Exception e)
            {
                Console.WriteLine("App Path of COMMGR.exe not registered (" + e.Message + "): the program won't find DriverInfo.dri");
            }

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    while (true)
                    {
                        byte[] head = Read(stream, 2);
                        if (head == null)
                            return;
                        byte[] reply;
                        if (head[0] == 'C' && head[1] == 'M')
                        {
                            byte[] envelope = Read(stream, 10);
                            byte[] body = envelope == null ? null : Read(stream, Get(envelope, 8, 2));
                            if (body == null)
                                return;
                            lock (sync)
                                reply = HandleEnvelope(envelope, body);
                        }
                        else if (head[0] == 3 && head[1] == 0)
                        {
                            byte[] id = Read(stream, 2);
                            if (id == null)
                                return;
                            lock (sync)
                                reply = HandleSetting(id[0] * 256 + id[1]);
                        }
                        else
                            return;
                        if (reply != null)
                            stream.Write(reply, 0, reply.Length);
                    }
                }
            }
            catch (IOException) { }
        }

        static byte[] Read(Stream stream, int count)
        {
            byte[] buffer = new byte[count];
            for (int done = 0; done < count;)
            {
                int n = stream.Read(buffer, done, count - done);
                if (n <= 0)
                    return null;
                done += n;
            }
            return buffer;
        }

        // ---- COMMGR ----

        byte[] HandleEnvelope(byte[] envelope, byte[] body)
        {
            int driverId = Get(envelope, 0, 2);
            byte[] answer = null;
            if (drivers.Elements().Any(d => (string)d.Attribute("DriverID") == driverId.ToString()))
            {
                answer = HandleAh(body);
                if (answer == null)
                    return null;
            }
            else
                Console.WriteLine("Driver " + driverId + " is not in DriverInfo.dri: answered without a packet");
            List<byte> reply = new List<byte> { (byte)'C', (byte)'M' };
            reply.AddRange(envelope.Take(8));
            Put(reply, answer == null ? 0 : answer.Length, 2);
            if (answer != null)
                reply.AddRange(answer);
            return reply.ToArray();
        }

        byte[] HandleSetting(int driverId)
        {
            byte status = 0;
            if (driverId == 0)
                AddDriver();
            else if (!drivers.Elements().Any(d => (string)d.Attribute("DriverID") == driverId.ToString()))
                status = 1;
            Console.WriteLine("Settings command for driver " + driverId + ": " + (status == 0 ? "done" : "unknown driver"));
            return new byte[] { 3, 0, 0, status };
        }

        /// <summary>Adds an Ethernet driver to the PLC on loopback and saves DriverInfo.dri.</summary>
        void AddDriver()
        {
            int id = drivers.Elements().Select(d => (int)d.Attribute("DriverID")).DefaultIfEmpty(0).Max() + 1;
            drivers.Add(new XElement("Driver", new XAttribute("DriverID", id), new XAttribute("DriverName", "Ethernet" + id),
                new XAttribute("CommInterface", 3), new XElement("NetInfo", new XElement("Net", new XAttribute("RemoteIPAddr", "127.0.0.1")))));
            Directory.CreateDirectory(Path.GetDirectoryName(DriverInfoPath));
            drivers.Save(DriverInfoPath);
        }

        // ---- PLC ----

        byte[] HandleAh(byte[] request)
        {
            int function = 0x4200 | request[1];
            byte station = request[2];
            int[] p = new int[request[6]];
            for (int i = 0; i < p.Length; i++)
                p[i] = (int)GetU(request, 8 + 4 * i, 4);
            int at = 8 + 4 * p.Length;
            byte[] payload = request.Skip(at + 2).Take(Get(request, at, 2)).ToArray();
            try
            {
                byte[] answer = Function(function, station, p, payload);
                return request[7] == 1 ? answer : null;
            }
            catch (Exception e)
            {
                ushort code = e is PlcError ? ((PlcError)e).Code : (ushort)0x0004;
                Console.WriteLine(string.Format("Function {0:X4}: error {1:X4}", function, code));
                return new byte[] { 0x42, (byte)(request[1] | 0x80), station, (byte)(code >> 8), (byte)code };
            }
        }

        byte[] Function(int function, byte station, int[] p, byte[] payload)
        {
            switch (function)
            {
                case 0x4201:
                    {
                        uint address = GetU(payload, 0, 4);
                        int quantity = Get(payload, 4, 2);
                        byte[] bits = new byte[(quantity + 7) / 8];
                        for (int i = 0; i < quantity; i++)
                            if (coils.TryGetValue(address + (uint)i, out bool on) && on)
                                bits[i / 8] |= (byte)(1 << (i % 8));
                        List<byte> data = new List<byte>();
                        Put(data, bits.Length, 2);
                        data.AddRange(bits);
                        return Response(function, station, data.ToArray());
                    }
                case 0x4203:
                    {
                        uint address = GetU(payload, 0, 4);
                        int quantity = Get(payload, 4, 2);
                        for (int i = 0; i < quantity; i++)
                            coils[address + (uint)i] = (payload[8 + i / 8] >> (i % 8) & 1) == 1;
                        if (coils.TryGetValue(COIL_AM520, out bool clear) && clear)
                        {
                            programs.Remove(PROGRAM_ENI);
                            coils[COIL_AM520] = false;
                            Console.WriteLine("ENI cleared");
                        }
                        return Response(function, station, null);
                    }
                case 0x4211:
                    return Response(function, station, ReadProgram(p[0], p[1], p[2]));
                case 0x4221:
                    return Response(function, station, ReadProgram(0x0400 | (p[0] & 0xFF), p[1] * 2, p[2] * 2));
                case 0x4212:
                    return WriteProgram(function, station, (ushort)p[0], p[1], p[2], payload);
                case 0x4222:
                    return WriteProgram(function, station, (ushort)p[0], p[1] < 4 ? p[1] : 0x0400 | (p[1] & 0xFF), p[2], payload);
                case 0x4224:
                    cpuStatus = (ushort)p[0];
                    Console.WriteLine("Operation status " + (cpuStatus == 0 ? "STOP" : "RUN"));
                    return Response(function, station, null);
                case 0x4226:
                    {
                        List<ushort> records = p[0] == 0 ? errorLog.Take(p[2]).ToList() : new List<ushort>();
                        List<byte> data = new List<byte>();
                        DateTime now = DateTime.Now;
                        foreach (ushort code in records)
                        {
                            Put(data, code, 2);
                            // Every record gets the time of this request, whereas a PLC's error
                            // log gives the time at which each error was logged.
                            data.AddRange(new[] { (byte)(now.Year - 2000), (byte)now.Month, (byte)now.Day, (byte)now.Hour, (byte)now.Minute, (byte)now.Second });
                        }
                        return Response(function, station, data.ToArray(), records: (ushort)records.Count);
                    }
                case 0x4228:
                    if (p[0] == 0)
                    {
                        accessCode = (ushort)random.Next(1, 0xFFFF);
                        return Response(function, station, null, accessCode: accessCode);
                    }
                    if (p[1] != accessCode)
                        throw new PlcError(0x0003);
                    accessCode = 0;
                    return Response(function, station, null);
                case 0x4229:
                    {
                        List<byte> data = new List<byte>();
                        Put(data, 0x0001, 2);
                        Put(data, cpuVersion, 2);
                        Put(data, cpuStatus, 2);
                        Put(data, errorLog.Count, 2);
                        return Response(function, station, data.ToArray());
                    }
                case 0x4253:
                    CheckScanArea(p[2], p[3], payload.Length);
                    Array.Copy(payload, 0, scanArea, p[3], payload.Length);
                    if (p[3] == 0)
                        ScanCommand(Get(scanArea, 0, 2));
                    else if (p[3] == MDP_COMMAND)
                        MdpCommand(Get(scanArea, MDP_COMMAND, 2));
                    return Response(function, station, null);
                case 0x4254:
                    CheckScanArea(p[2], p[3], p[4] * 2);
                    return Response(function, station, scanArea.Skip(p[3]).Take(p[4] * 2).ToArray());
                default:
                    throw new PlcError(0x0001);
            }
        }

        static byte[] Response(int function, byte station, byte[] data, ushort accessCode = 0, uint restore = 0, ushort records = 0)
        {
            data = data ?? new byte[0];
            List<byte> reply = new List<byte> { 0x42, (byte)function, station, 0, 0 };
            Put(reply, accessCode, 2);
            Put(reply, (int)restore, 4);
            Put(reply, records, 2);
            Put(reply, data.Length, 2);
            reply.AddRange(data);
            return reply.ToArray();
        }

        // ---- program areas (project, ENI, parameters) ----

        byte[] ReadProgram(int type, int address, int length)
        {
            if (address < 0 || length < 0 || length > MAX_DATA)
                throw new PlcError(0x0002);
            programs.TryGetValue(type, out byte[] content);
            byte[] data = new byte[length];
            if (content != null && address < content.Length)
                Array.Copy(content, address, data, 0, Math.Min(length, content.Length - address));
            return data;
        }

        /// <summary>Type 2 asks how many words are flashed, type 3 ends the write and flashes it; others write at address.</summary>
        byte[] WriteProgram(int function, byte station, ushort code, int type, int address, byte[] payload)
        {
            if (accessCode == 0 || code != accessCode)
                throw new PlcError(0x0003);
            if (type == 2)
                return Response(function, station, null, restore: restored);
            if (type == 3)
            {
                byte[] content = pending == null ? new byte[0] : pending.ToArray();
                programs[pendingType] = pendingType == PROGRAM_PARA ? ProcessParameters(content) : content;
                restored = (uint)(content.Length + 1) / 2;
                Console.WriteLine(string.Format("Area {0:X4}: {1} bytes written", pendingType, content.Length));
                pending = null;
                return Response(function, station, null);
            }
            if (pending == null || pendingType != type)
            {
                pending = new MemoryStream();
                pendingType = type;
                restored = 0;
            }
            pending.Position = address;
            pending.Write(payload, 0, payload.Length);
            return Response(function, station, null);
        }

        /// <summary>
        /// Carries out the parameter records after the 32-byte header (36 bytes each: station address, index, subindex u32 BE,
        /// value 16 bytes, data type u16 BE, command u16 LE, status u16 LE (sent as 1, pending), reserve): command 1 reads,
        /// 2 writes; the status becomes 0, or 2 when no slave has that station address or the command is unknown.
        /// </summary>
        byte[] ProcessParameters(byte[] content)
        {
            for (int at = 32; at + 36 <= content.Length; at += 36)
            {
                uint address = GetU(content, at, 4);
                string key = address + ":" + GetU(content, at + 4, 4) + ":" + GetU(content, at + 8, 4);
                int command = content[at + 30] | content[at + 31] << 8;
                int status = 0;
                if (!slaves.Any(s => s.Alias == address) || (command != 1 && command != 2))
                    status = 2;
                else if (command == 1)
                    Array.Copy(parameters.TryGetValue(key, out byte[] value) ? value : new byte[16], 0, content, at + 12, 16);
                else
                    parameters[key] = content.Skip(at + 12).Take(16).ToArray();
                content[at + 32] = (byte)status;
                content[at + 33] = 0;
            }
            return content;
        }

        // ---- scan area ----

        static void CheckScanArea(int area, int address, int length)
        {
            if (area != SCAN_AREA || address < 0 || length > MAX_DATA || address + length > 0x2000)
                throw new PlcError(0x0002);
        }

        void ScanCommand(int command)
        {
            if (command != 1)
                return;
            LoadTopology(false);
            PutLE(scanArea, 4, (uint)slaves.Count, 4);
            int at = 8;
            foreach (Slave slave in slaves)
            {
                Func<char, uint> on = port => slaves.FirstOrDefault(s => s.Parent == slave.Id && s.Port == port)?.Id ?? 0;
                uint[] values = { slave.Id, slave.Vendor, slave.Product, slave.Revision, slave.Alias, slave.Parent, on('B'), on('C'), on('D') };
                PutLE(scanArea, at, values[0], 4); PutLE(scanArea, at + 4, values[1], 4); PutLE(scanArea, at + 8, values[2], 4);
                PutLE(scanArea, at + 12, values[3], 4); PutLE(scanArea, at + 16, values[4], 4);
                for (int i = 0; i < 4; i++)
                    PutLE(scanArea, at + 20 + 4 * i, values[5 + i], 4);
                at += 36;
            }
            PutLE(scanArea, 2, scanError ? 2u : 0u, 2);
            Console.WriteLine("Scan: " + slaves.Count + " slaves");
        }

        /// <summary>1 scans the modules of the slave named at MDP_TARGET (coupler type, slave id), 3 ends the configuration, 4 restarts.</summary>
        void MdpCommand(int command)
        {
            if (command == 1)
            {
                uint id = GetU(scanArea, MDP_TARGET + 2, 4);
                Slave slave = slaves.FirstOrDefault(s => s.Id == id);
                if (slave == null)
                {
                    PutLE(scanArea, MDP_STATUS, 2, 2);
                    return;
                }
                PutLE(scanArea, MDP_RECORD, id, 4);
                PutLE(scanArea, MDP_RECORD + 4, (uint)(slave.Modules.Count * 8), 2);
                for (int i = 0; i < slave.Modules.Count; i++)
                {
                    PutLE(scanArea, MDP_RECORD + 6 + 8 * i, slave.Modules[i][0], 4);
                    PutLE(scanArea, MDP_RECORD + 10 + 8 * i, slave.Modules[i][1], 4);
                }
                PutLE(scanArea, MDP_STATUS, 0, 2);
                Console.WriteLine(string.Format("Module scan of slave {0:X}: {1} modules", id, slave.Modules.Count));
            }
            else if (command == 4)
            {
                errorLog.Clear();
                PutLE(scanArea, MDP_STATUS, 3, 2);
                Console.WriteLine("Restarted");
            }
        }

        /// <summary>Slaves (and, the first time, status, version, error log and parameter values) from the topology file.</summary>
        void LoadTopology(bool first)
        {
            XElement plc = XElement.Load(topologyPath);
            List<Slave> list = new List<Slave>();
            foreach (XElement element in plc.Elements("Slave"))
            {
                Slave slave = new Slave
                {
                    Id = (uint)(MASTER_SLAVE_ID + list.Count + 1),
                    Vendor = Number(element, "vendor"),
                    Product = Number(element, "product"),
                    Revision = Number(element, "revision"),
                    Alias = (ushort)Number(element, "alias"),
                    Port = ((string)element.Attribute("port") ?? "B")[0],
                };
                uint parent = element.Attribute("parent") == null ? (uint)list.Count : Number(element, "parent");
                slave.Parent = (uint)(MASTER_SLAVE_ID + parent);
                foreach (XElement module in element.Elements("Module"))
                    slave.Modules.Add(new[] { Number(module, "slot"), Number(module, "ident") });
                foreach (XElement parameter in element.Elements("Parameter"))
                {
                    string key = slave.Alias + ":" + Number(parameter, "index") + ":" + Number(parameter, "sub");
                    if (!parameters.ContainsKey(key))
                    {
                        byte[] value = new byte[16];
                        BitConverter.GetBytes(long.Parse((string)parameter.Attribute("value"))).CopyTo(value, 0);
                        parameters[key] = value;
                    }
                }
                list.Add(slave);
            }
            slaves = list;
            scanError = (string)plc.Attribute("scan") == "error";
            if (first)
            {
                cpuStatus = (ushort)((string)plc.Attribute("status") == "RUN" ? 1 : 0);
                if (plc.Attribute("version") != null)
                    cpuVersion = (ushort)Number(plc, "version");
                errorLog = plc.Elements("ErrorLog").Select(e => (ushort)Number(e, "code")).ToList();
            }
        }

        static uint Number(XElement element, string name)
        {
            string text = ((string)element.Attribute(name) ?? "0").Trim();
            return text.StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? Convert.ToUInt32(text.Substring(2), 16) : uint.Parse(text);
        }

        // ---- bytes ----

        static void Put(List<byte> data, int value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
                data.Add((byte)(value >> (8 * i)));
        }

        static uint GetU(byte[] data, int offset, int size)
        {
            uint value = 0;
            for (int i = 0; i < size; i++)
                value = (value << 8) | data[offset + i];
            return value;
        }

        static int Get(byte[] data, int offset, int size)
        {
            return (int)GetU(data, offset, size);
        }

        static void PutLE(byte[] data, int offset, uint value, int size)
        {
            for (int i = 0; i < size; i++)
                data[offset + i] = (byte)(value >> (8 * i));
        }

        static int Main(string[] args)
        {
            if (args.Length < 1 || !File.Exists(args[0]))
            {
                Console.Error.WriteLine("Usage: PlcServer.exe <topology.xml> [port]");
                return 1;
            }
            Server server = new Server(args[0], args.Length > 1 ? int.Parse(args[1]) : DEFAULT_PORT);
            server.Start();
            Console.WriteLine("Communication server on 127.0.0.1:" + server.port + ", topology " + args[0] + ", " + server.slaves.Count + " slaves");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
