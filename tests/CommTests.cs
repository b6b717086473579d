/*
 * Starts the server on a free loopback port, then drives a node scan and a module scan over one
 * TCP stream. It does this by writing and reading words in the scan area with AH packets inside a
 * COMMGR envelope. Each Request sends one packet and returns the response data, so the order of
 * calls is the protocol itself: write the start command, read the status, read the sizes, then
 * read the records those sizes announce. The server is stopped in a finally block whatever the
 * asserts do.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Delta.Communication.Protocol;
using ECATBuilder.Communication;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The PLC's scan records, asked of the stand-in communication server the way ECATCommunication asks them (scan area
    /// 0x0100: command at 0, status at 2, node count at 4, records from 8; module area at 0x183C), read by ScanInfo and
    /// ScanModuleInfo.
    /// </summary>
    [Collection("Comm")]
    public class CommTests
    {
        /// <summary>
        /// Base passed to every Set4253FuncParams and Set4254FuncParams call; the fifth argument is
        /// the offset from it, so both 0x183C - 4 and 0x183C + 6 are reached from this same base.
        /// </summary>
        private const int SCAN_AREA = 0x0100;

        private static PlcServer.Server StartServer(out int port)
        {
            // Binding port 0 lets the OS pick a free loopback port; the port is read and the probe
            // stopped so the server can bind it next.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The topology file is looked up under the test output folder, not the working
            // directory.
            PlcServer.Server server = new PlcServer.Server(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "comm", "topology.xml"), port);
            server.Start();
            return server;
        }

        /// <summary>One request through the COMMGR envelope (driver 1), answered into ah.ResponseBlock.</summary>
        private static byte[] Request(NetworkStream stream, AHPacketFactory ah, byte[] payload = null)
        {
            // A new COMMGRLib is made for each request; only the AHPacketFactory is shared,
            // carrying whatever function parameters the caller set just before.
            COMMGRLib comLib = new COMMGRLib();
            comLib.SetCOMMGRParams(1, 0x7F000001, 502);
            // Reads pass no payload and are packed with length 0.
            byte[] packet = ah.Pack(payload, payload == null ? 0 : payload.Length, true);
            byte[] envelope = comLib.Pack(packet, packet.Length);
            stream.Write(envelope, 0, envelope.Length);
            // One Read of up to 1500 bytes is taken as the whole reply; the envelope is unpacked
            // first, and its Data then holds the AH packet, whose error text is shown if it fails.
            byte[] buffer = new byte[1500];
            stream.Read(buffer, 0, buffer.Length);
            Assert.True(comLib.Unpack(buffer));
            Assert.True(ah.Unpack(comLib.Data), ah.GetLastError());
            // Writes return response data too, but the callers ignore it.
            return ah.ResponseBlock.Data;
        }

        [Fact]
        public void ScanListsTheSlavesAndTheModulesOfTheModularOne()
        {
            PlcServer.Server server = StartServer(out int port);
            try
            {
                using (TcpClient client = new TcpClient("127.0.0.1", port))
                {
                    NetworkStream stream = client.GetStream();
                    AHPacketFactory ah = new AHPacketFactory();
                    // Start the scan by writing the bytes 0, 1 to the command word at offset 0.
                    ah.Set4253FuncParams(0, 1, 0, SCAN_AREA, 0, 1);
                    Request(stream, ah, new byte[] { 0, 1 });
                    // The status word at offset 2 must read 0 straight after the start; the test
                    // does not poll it.
                    ah.Set4254FuncParams(0, 1, 0, SCAN_AREA, 2, 1);
                    Assert.Equal(0, BitConverter.ToUInt16(Request(stream, ah), 0));
                    // Reads count their length in 16-bit words: 1 word came back as a UInt16
                    // above, and these 2 words give the node count as a UInt32.
                    ah.Set4254FuncParams(0, 1, 0, SCAN_AREA, 4, 2);
                    uint count = BitConverter.ToUInt32(Request(stream, ah), 0);
                    // Records start at offset 8 and are read in one request: count records of
                    // SCAN_NODE_INFO_LENGTH bytes, halved into words, e.g. 3 records of an even
                    // length L need 3 * L / 2 words.
                    ah.Set4254FuncParams(0, 1, 0, SCAN_AREA, 8, (int)count * ScanInfo.SCAN_NODE_INFO_LENGTH / 2);
                    byte[] records = Request(stream, ah);

                    // Each record is sliced at i * SCAN_NODE_INFO_LENGTH and parsed on its own;
                    // any Parse failure fails the test.
                    ScanInfo[] slaves = Enumerable.Range(0, (int)count).Select(i =>
                    {
                        ScanInfo info = new ScanInfo();
                        Assert.True(info.Parse(records.Skip(i * ScanInfo.SCAN_NODE_INFO_LENGTH).Take(ScanInfo.SCAN_NODE_INFO_LENGTH).ToArray()));
                        return info;
                    }).ToArray();
                    // Product codes and aliases are checked in the order the records came back.
                    Assert.Equal(new uint[] { 0x2001, 0x1001, 0x10305070 }, slaves.Select(s => s.ProductCode));
                    Assert.Equal(new ushort[] { 1, 2, 3 }, slaves.Select(s => s.AliasAddr));
                    // A line: the first slave hangs on the master (0x10000), each next one on port B of the one before.
                    Assert.Equal(0x10000u, slaves[0].PortSlave_A);
                    Assert.Equal(slaves[1].SlaveId, slaves[0].PortSlave_B);
                    Assert.Equal(slaves[1].SlaveId, slaves[2].PortSlave_A);
                    // Port B of the last slave is 0, which ends the line.
                    Assert.Equal(0u, slaves[2].PortSlave_B);

                    // Module scan of the coupler: target (coupler type, slave id), start, status, then the record.
                    ah.Set4253FuncParams(0, 1, 0, SCAN_AREA, 0x183C, 1);
                    // The six bytes are 0xF0, 0x50, then the slave id with the bytes of
                    // BitConverter.GetBytes reversed, which on a little-endian host puts its most
                    // significant byte first.
                    Request(stream, ah, new byte[] { 0xF0, 0x50 }.Concat(Enumerable.Reverse(BitConverter.GetBytes(slaves[0].SlaveId))).ToArray());
                    // The start word sits 4 bytes before the module area and the status word 2
                    // bytes before it; they take the same 0, 1 start and zero status as the node
                    // scan.
                    ah.Set4253FuncParams(0, 1, 0, SCAN_AREA, 0x183C - 4, 1);
                    Request(stream, ah, new byte[] { 0, 1 });
                    ah.Set4254FuncParams(0, 1, 0, SCAN_AREA, 0x183C - 2, 1);
                    Assert.Equal(0, BitConverter.ToUInt16(Request(stream, ah), 0));
                    // Three words from 0x183C + 6 hold a UInt32 slave id, which must match the
                    // coupler asked for, then a UInt16 length at byte 4.
                    ah.Set4254FuncParams(0, 1, 0, SCAN_AREA, 0x183C + 6, 3);
                    byte[] head = Request(stream, ah);
                    Assert.Equal(slaves[0].SlaveId, BitConverter.ToUInt32(head, 0));
                    // Rereads from the same place, now header and body together: (length + 6) / 2
                    // words, e.g. a length of 10 gives 8 words, that is 16 bytes.
                    ah.Set4254FuncParams(0, 1, 0, SCAN_AREA, 0x183C + 6, (BitConverter.ToUInt16(head, 4) + 6) / 2);
                    ScanModuleInfo modules = new ScanModuleInfo();
                    Assert.True(modules.Parse(Request(stream, ah)));
                    // The coupler must report exactly one module, in slot 0 with ident 0x100.
                    Assert.Equal(new[] { Tuple.Create(0, 0x100u) }, modules.Modules.Select(m => Tuple.Create(m.SlotIndex, m.ModuleIdent)));
                }
            }
            finally
            {
                // Stopping in finally keeps a failed assert from leaving the server bound to the
                // port.
                server.Stop();
            }
        }
    }
}
