// Stand-in for the maker's Delta.Communication.Protocol library (the COMMGR envelope and the AH-series PLC packets), which is
// not to be had here: the members ECATCommunication calls, packing and unpacking a framing of our own that the stand-in
// communication server (stubs/PlcServer) reads. All multi-byte fields are big-endian.
//
// COMMGR envelope:  'C' 'M' | driver id u16 | PLC IP u32 | PLC port u16 | body length u16 | body (an AH packet)
// AH request:       0x42 | function low byte | station | route (0 direct, 1 forwarded) | board id | slot id | param count n |
//                   response wanted (0/1) | n params i32 | payload length u16 | payload
// AH response:      0x42 | function low byte (| 0x80 on an exception) | station | error code u16 | access code u16 |
//                   restore quantity u32 | number of records u16 | data length u16 | data
using System;
using System.Collections.Generic;

namespace Delta.Communication.Protocol
{
    /// <summary>Wraps a PLC packet for the local communication server (COMMGR) with the driver and the PLC's address.</summary>
    public class COMMGRLib
    {
        private const int HEADER_LENGTH = 12;
        private ushort driverId;
        private uint ipAddress;
        private ushort port;

        /// <summary>The body of the last envelope unpacked; null when the server answered without one.</summary>
        public byte[] Data { get; private set; }

        public void SetCOMMGRParams(int driverId, uint ipAddress, int port)
        {
            this.driverId = (ushort)driverId;
            this.ipAddress = ipAddress;
            this.port = (ushort)port;
        }

        public byte[] Pack(byte[] data, int length)
        {
            List<byte> packet = new List<byte> { (byte)'C', (byte)'M' };
            Packets.Put(packet, driverId, 2);
            Packets.Put(packet, ipAddress, 4);
            Packets.Put(packet, port, 2);
            Packets.Put(packet, (uint)length, 2);
            for (int i = 0; i < length; i++)
                packet.Add(data[i]);
            return packet.ToArray();
        }

        /// <summary>False when the bytes are not a whole envelope (the receive buffer may be longer than the envelope).</summary>
        public bool Unpack(byte[] data)
        {
            Data = null;
            if (data == null || data.Length < HEADER_LENGTH || data[0] != 'C' || data[1] != 'M')
                return false;
            int length = (int)Packets.Get(data, 10, 2);
            if (HEADER_LENGTH + length > data.Length)
                return false;
            if (length > 0)
            {
                Data = new byte[length];
                Array.Copy(data, HEADER_LENGTH, Data, 0, length);
            }
            return true;
        }
    }

    /// <summary>The answer to the last AH request.</summary>
    public class AHResponseBlock
    {
        public byte[] Data { get; internal set; } = new byte[0];
        public ushort AccessCode { get; internal set; }
        /// <summary>Words the PLC has written to flash so far (function 4212/4222, type 2).</summary>
        public uint RestoreQuantity { get; internal set; }
        public ushort NoOfRecords { get; internal set; }
    }

    /// <summary>Builds the AH PLC function requests 0x4201–0x4254 and reads their answers.</summary>
    public class AHPacketFactory
    {
        public enum Status
        {
            STOP = 0,
        }

        private const int RESPONSE_HEADER_LENGTH = 15;
        protected byte Route;
        protected byte BoardId;
        protected byte SlotId;
        private int function;
        private int station;
        private int[] parameters = new int[0];
        private string lastError = string.Empty;

        public AHResponseBlock ResponseBlock { get; private set; } = new AHResponseBlock();

        private void SetFuncParams(int function, int stationNo, params int[] parameters)
        {
            this.function = function;
            this.station = stationNo;
            this.parameters = parameters;
        }

        /// <summary>Read coils; payload: address u32, quantity u16.</summary>
        public void Set4201FuncParams(int stationNo) { SetFuncParams(0x4201, stationNo); }
        /// <summary>Read motion data; payload: device address u32, byte count u16.</summary>
        public void Set4202FuncParams(int stationNo) { SetFuncParams(0x4202, stationNo); }
        /// <summary>Write coils; payload: address u32, quantity u16, byte count u16, values.</summary>
        public void Set4203FuncParams(int stationNo) { SetFuncParams(0x4203, stationNo); }
        /// <summary>Read a program area (byte addressed).</summary>
        public void Set4211FuncParams(int stationNo, int programType, int beginAddr, int byteLength) { SetFuncParams(0x4211, stationNo, programType, beginAddr, byteLength); }
        /// <summary>Write a program area; type 2 asks the flashed quantity, type 3 ends the write.</summary>
        public void Set4212FuncParams(int stationNo, ushort accessCode, int programType, int beginAddr) { SetFuncParams(0x4212, stationNo, accessCode, programType, beginAddr); }
        /// <summary>Read a data area (word addressed).</summary>
        public void Set4221FuncParams(int stationNo, int areaCode, int beginWord, int wordLength) { SetFuncParams(0x4221, stationNo, areaCode, beginWord, wordLength); }
        /// <summary>Write a data area; type 2 asks the flashed quantity, type 3 ends the write.</summary>
        public void Set4222FuncParams(int stationNo, ushort accessCode, int areaCode, int beginAddr) { SetFuncParams(0x4222, stationNo, accessCode, areaCode, beginAddr); }
        public void Set4224FuncParams(int stationNo, Status status, int boardNo, int slotNo) { SetFuncParams(0x4224, stationNo, (int)status, boardNo, slotNo); }
        public void Set4226FuncParams(int stationNo, ushort logType, ushort startRecord, ushort amount) { SetFuncParams(0x4226, stationNo, logType, startRecord, amount); }
        /// <summary>Take the access code.</summary>
        public void Set4228FuncParams0000(int stationNo) { SetFuncParams(0x4228, stationNo, 0x0000, 0); }
        /// <summary>Give the access code back.</summary>
        public void Set4228FuncParams0001(int stationNo, ushort accessCode) { SetFuncParams(0x4228, stationNo, 0x0001, accessCode); }
        /// <summary>Read the system data (AhSystemData).</summary>
        public void Set4229FuncParams(int stationNo) { SetFuncParams(0x4229, stationNo); }
        /// <summary>Write device memory of a board/slot area (byte address, word count).</summary>
        public void Set4253FuncParams(int stationNo, int boardNo, int slotNo, int areaCode, int beginAddr, int wordLength) { SetFuncParams(0x4253, stationNo, boardNo, slotNo, areaCode, beginAddr, wordLength); }
        /// <summary>Read device memory of a board/slot area (byte address, word count).</summary>
        public void Set4254FuncParams(int stationNo, int boardNo, int slotNo, int areaCode, int beginAddr, int wordLength) { SetFuncParams(0x4254, stationNo, boardNo, slotNo, areaCode, beginAddr, wordLength); }

        /// <summary>The request for the function set last, with length bytes of data as payload (a length of 0 sends all of data).</summary>
        public byte[] Pack(byte[] data, int length, bool needResponse)
        {
            int count = data == null ? 0 : (length == 0 ? data.Length : length);
            List<byte> packet = new List<byte> { 0x42, (byte)function, (byte)station, Route, BoardId, SlotId, (byte)parameters.Length, (byte)(needResponse ? 1 : 0) };
            foreach (int parameter in parameters)
                Packets.Put(packet, (uint)parameter, 4);
            Packets.Put(packet, (uint)count, 2);
            for (int i = 0; i < count; i++)
                packet.Add(data[i]);
            return packet.ToArray();
        }

        /// <summary>Reads the answer to the request packed last into ResponseBlock; false (see GetLastError) when it isn't one.</summary>
        public bool Unpack(byte[] data)
        {
            if (data == null || data.Length < RESPONSE_HEADER_LENGTH || data[0] != 0x42)
            {
                lastError = "Not an AH response";
                return false;
            }
            if (data[1] != (byte)function || data[2] != (byte)station)
            {
                lastError = string.Format("Response to function 42{0:X2} of station {1}, request was {2:X4} to station {3}", data[1], data[2], function, station);
                return false;
            }
            int length = (int)Packets.Get(data, 13, 2);
            if (RESPONSE_HEADER_LENGTH + length > data.Length)
            {
                lastError = "Response data length " + length + " exceeds the packet";
                return false;
            }
            AHResponseBlock block = new AHResponseBlock();
            block.AccessCode = (ushort)Packets.Get(data, 5, 2);
            block.RestoreQuantity = Packets.Get(data, 7, 4);
            block.NoOfRecords = (ushort)Packets.Get(data, 11, 2);
            block.Data = new byte[length];
            Array.Copy(data, RESPONSE_HEADER_LENGTH, block.Data, 0, length);
            ResponseBlock = block;
            lastError = string.Empty;
            return true;
        }

        public string GetLastError()
        {
            return lastError;
        }
    }

    /// <summary>Requests forwarded through the CPU at board/slot to the target station.</summary>
    public class AHForwardPacketFactory : AHPacketFactory
    {
        public AHForwardPacketFactory(int boardId, int slotId, int port)
        {
            Route = 1;
            BoardId = (byte)boardId;
            SlotId = (byte)slotId;
        }
    }

    /// <summary>The PLC's system data (function 4229): model u16, CPU module version u16, operation status u16, error log amount u16.</summary>
    public class AhSystemData
    {
        public ushort CPUModuleVer { get; private set; }
        public ushort ErrorLogAmount { get; private set; }

        public bool Unpack(byte[] data)
        {
            if (data == null || data.Length < 8)
                return false;
            CPUModuleVer = (ushort)Packets.Get(data, 2, 2);
            ErrorLogAmount = (ushort)Packets.Get(data, 6, 2);
            return true;
        }
    }

    /// <summary>One error log record (function 4226): error code u16, then year-2000, month, day, hour, minute, second.</summary>
    public class AhErrorLogData
    {
        public const int BYTE_LENGTH = 8;

        public ushort ErrorCode { get; private set; }

        public bool Unpack(byte[] data)
        {
            if (data == null || data.Length < BYTE_LENGTH)
                return false;
            ErrorCode = (ushort)Packets.Get(data, 0, 2);
            return true;
        }
    }

    internal static class Packets
    {
        public static void Put(List<byte> packet, uint value, int size)
        {
            for (int i = size - 1; i >= 0; i--)
                packet.Add((byte)(value >> (8 * i)));
        }

        public static uint Get(byte[] data, int offset, int size)
        {
            uint value = 0;
            for (int i = 0; i < size; i++)
                value = (value << 8) | data[offset + i];
            return value;
        }
    }
}
