/*
 * Downloads ENI, project and slave-parameter images to a controller and reads project and
 * parameter images back. It also scans the network and its modules, clears ENI settings, reads
 * diagnostics, firmware versions and single coils, and writes coils. Each request to the device
 * follows one pattern: a Set...FuncParams call configures the Ah field, Pack builds the bytes, and
 * SendThenReceive wraps them with ComLib and sends them over Tcp. It then waits up to 20 seconds
 * for a reply, and results are read from Ah.ResponseBlock. Downloads keep a fixed order: read the
 * CPU status and optionally stop the CPU, take an access code, write 750-byte chunks, send the
 * complete command, poll the restore count until it covers the data, release the code and close
 * the socket. Scans write a control word in the scan area, poll a status word and then read result
 * blocks in bounded chunks.
 */
using DevExpress.LookAndFeel;
using DevExpress.XtraEditors;
using Delta.Communication.Protocol;
using Delta.ESIInstall;
using Delta.ESIPaser;
using Delta.ESIPaser.EsiCache;
using Delta.PLC.Common.Logger;
using EIPBuilder;
using EIPBuilder.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace ECATBuilder.Communication
{
    /// <summary>
    /// An instance holds the socket, the framing state, the packet state and the current access
    /// code, and every method reuses them, so calls on one instance must not interleave. Most
    /// public operations return false on failure and leave a localized message for GetLastError.
    /// </summary>
    class ECATCommunication
    {
        /// <summary>
        /// Written byte-reversed as the first word of the module selection block by
        /// SetScanMdpDevice; ScanECATMdp passes EBUS in every call shown.
        /// </summary>
        private enum CouplerType
        {
            EBUS = 0xF050,
            DELTA_DVP_RTU_ECAT = 0x8200,
        };

        /// <summary>
        /// Passed as the log kind of the 4226 request in Diagnosis, which asks only for ERROR_LOG.
        /// </summary>
        private enum LogType
        {
            ERROR_LOG = 0,
            DOWNLOAD_LOG = 1,
            PLC_STATUS_LOG = 2,
            AH_MOTION_ERROR_LOG = 4
        };

        /// <summary>
        /// These three objects carry state from one request to the next: the open socket, the last
        /// unwrapped frame in ComLib.Data and the last parsed reply in Ah.ResponseBlock.
        /// </summary>
        private TcpClientConnctor Tcp;
        private COMMGRLib ComLib;
        private AHPacketFactory Ah;

        /// <summary>
        /// Set by GetAccessCode, sent with every 4212 and 4222 write, restore query and complete
        /// command, and handed back by ReleaseAccessCode; the field keeps its last value after
        /// release.
        /// </summary>
        private ushort AccessCode;

        /// <summary>
        /// Program types pick which stored image a 4211 read or 4212 write addresses;
        /// Parse4211Header rejects any other value.
        /// </summary>
        private static readonly int PROGRAM_TYPE_ENI_FILE = 0x0400;
        private static readonly int PROGRAM_TYPE_SLAVE_PARA = 0x0401;
        private static readonly int PROGRAM_TYPE_PROJECT_FILE = 0x0402;

        /// <summary>
        /// Area codes play the same role for the word-addressed 4221 and 4222 requests;
        /// Parse4221Header accepts only these three.
        /// </summary>
        private static readonly int AREA_CODE_ENI_FILE = 0x0800;
        private static readonly int AREA_CODE_SLAVE_PARA = 0x0801;
        private static readonly int AREA_CODE_PROJECT_FILE = 0x0802;

        /// <summary>
        /// Values of the scan status word read by GetScanStatus; the polling loops wait for
        /// COMPLETE or RESTART_DONE and stop at ERROR.
        /// </summary>
        static readonly private ushort STATUS_COMPLETE = 0;
        static readonly private ushort STATUS_SCAN = 1;

        static ushort STATUS_ERROR = 2;


        static ushort STATUS_RESTART_DONE = 3;

        /// <summary>
        /// Layout of the scan area as used below: offset 0 holds the network scan control word, 2
        /// its status, 4 a two-word node count, and node records start at SCAN_DATA_BEGIN_ADDR. The
        /// module block starts at SCAN_MODULE_DATA_BEGIN_ADDR, with its control word 4 bytes before
        /// it and its status word 2 bytes before it.
        /// </summary>
        static readonly private int ECAT_SCAN_AREA = 0x0100;
        static readonly private int SCAN_DATA_BEGIN_ADDR = 0x0008;
        static readonly private int SCAN_MODULE_DATA_BEGIN_ADDR = 0x183C;
        /// <summary>
        /// Writes are cut into 750-byte chunks and reads into 760-byte pieces; network scan records
        /// are fetched at most 20 nodes per request.
        /// </summary>
        static readonly private int AH_MAX_DATA_BYTE_LENGTH = 750;
        static readonly private uint MAX_READ_BYTE_COUNT = 760;
        static readonly private uint MAX_SCAN_COUNT = 20;
        /// <summary>
        /// The headers built by FormatHeader and FormatParaHeader add up to the same 32 bytes: 8 +
        /// 18 + 2 + 4, or 8 + 2 + 16 + 2 + 4.
        /// </summary>
        static readonly private uint AH4211_HEADER_BYTE_LENGRH = 32;    // 韌體的 specification 是 32 
        static readonly private uint AH4221_HEADER_WORD_LENGRH = 16;
        /// <summary>
        /// Size of one slave parameter record; DownloadParameter derives the record count from it
        /// and UploadParaData sizes its buffer with it.
        /// </summary>
        public static readonly uint ONE_PARAMETER_DATA_LENGTH = 36;

        /// <summary>
        /// Failure text for GetLastError; the operations taking a token reset it on entry, while
        /// DownloadParameter and UploadParaData report through their own ref strings instead.
        /// </summary>
        private string LastErrorMsg = string.Empty;

        public ECATCommunication()
        {
            Tcp = new TcpClientConnctor();
            ComLib = new COMMGRLib();

            int sourceStationBid, sourceStationSid;
            ProjectInfo.GetStationBidSid(out sourceStationBid, out sourceStationSid);
            // Only board id 1 with slot id 0 gets the plain AHPacketFactory; any other pair builds
            // an AHForwardPacketFactory with those two ids and a trailing 0.
            if (sourceStationBid == 1 && sourceStationSid == 0)
            {
                Ah = new AHPacketFactory();
            }
            else
            {
                Ah = new AHForwardPacketFactory(sourceStationBid, sourceStationSid, 0);
            }

            // 連線在第一次 SendData 時才開啟（中途被關閉後也會再開啟），所以通訊管理程式未啟動時仍可建立此物件。
            ComLib.SetCOMMGRParams(CommSetInfo.GetDriverId(), CommSetInfo.GetUIntIpAddress(), 502);
        }

        /// <summary>
        /// Reads the slave parameter image in two steps. The first 8 bytes of the 32-byte header,
        /// byte-reversed, give the record count, and then count × 36 bytes are read from address
        /// 32, just past the header. On success getData holds only the records and parameterNum the
        /// count. A count of zero leaves an empty array, and SendAH4211 then sends no request.
        /// </summary>
        public bool UploadParaData(ref byte[] getData,ref ulong parameterNum, ref string errorMsg)
        {
            Log.Write(Level.Debug, "UploadParaData");
            parameterNum = 0;
            // 先取得參數量
            if (!Parse4211Header(PROGRAM_TYPE_SLAVE_PARA, ref parameterNum))
            {
                errorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Fail4212") + ".Fail4212";
                return false;
            }
            // 參數資料的位址以 int 表示，長度不可超出其範圍
            if (parameterNum > (ulong)(int.MaxValue - (int)AH4211_HEADER_BYTE_LENGRH) / ECATCommunication.ONE_PARAMETER_DATA_LENGTH)
            {
                errorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Fail4212") + ".Fail4212";
                return false;
            }
            // 創新的陣列長度等於參數量
            getData = new byte[parameterNum * ECATCommunication.ONE_PARAMETER_DATA_LENGTH];

            // Starting at address 32 skips the header; the reads go out in pieces of at most 760
            // bytes, e.g. 3 records (108 bytes) take one request.
            if (!SendAH4211(PROGRAM_TYPE_SLAVE_PARA, (int)AH4211_HEADER_BYTE_LENGRH, (ulong)getData.Length, ref getData))
            {
                errorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Fail4211") + ".Fail4211";
                return false;
            }

            return true;
        }

        /// <summary>
        /// Prepends a 32-byte parameter header to paraData and writes the result to the slave
        /// parameter area. The ref parameter LastErrorMsg hides the field of the same name, so
        /// failure text goes to the caller's string and GetLastError does not see it.
        /// </summary>
        public bool DownloadParameter(byte[] paraData, ref string LastErrorMsg)
        {
            Log.Write(Level.Debug, "DownloadParameter");
            // Integer division drops a partial trailing record from the header count: 100 bytes
            // give 2 records, yet all 100 bytes are still sent after the header.
            ulong totalPara = (ulong)paraData.Length / ECATCommunication.ONE_PARAMETER_DATA_LENGTH;
            byte[] totalData = FormatParaHeader(totalPara, paraData).Concat(paraData).ToArray();
            ushort cpuStatus;
            if (!GetAndCheckSystemData(out cpuStatus))
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "SystemFail");
                return false;
            }
            // A non-zero CPU status means the CPU is not stopped. The user is asked first: Yes
            // sends STOP, and No returns false without setting any message.
            if (cpuStatus != 0)
            {
                if (XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATCom", "Stop") + "?", "ECAT Builder",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                    DialogResult.Yes)
                {
                    if (!SetOperatiopnStatus(AHPacketFactory.Status.STOP, 0, 0))
                    {
                        LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Status");
                        return false;
                    }
                }
                else
                    return false;
            }
            // Every chunk write carries the access code, so it must be taken after the CPU is
            // stopped and before the first 4212 request.
            if (!GetAccessCode())
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Access");
                return false;
            }
            // The address grows by 750 per chunk, so the offsets match the data as long as
            // FragmentPacket yields 750-byte pieces with a shorter last one; e.g. 1,632 bytes go
            // to addresses 0, 750 and 1,500.
            List<byte[]> packetList = DataHandling.FragmentPacket(totalData, AH_MAX_DATA_BYTE_LENGTH);
            int beginAddr = 0;
            foreach (byte[] packet in packetList)
            {
                if (!SendAH4212(PROGRAM_TYPE_SLAVE_PARA, beginAddr, packet))
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "SendParaFail");
                    return false;
                }
                beginAddr += AH_MAX_DATA_BYTE_LENGTH;
            }
            // The completion request tells the device that the last chunk is in; only after it
            // does the restore count below start to cover the data.
            if (!Send4212DataComplete())
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Complete");
                return false;
            }
            uint completeCnt = 0;
            uint remaincompleteCnt = (uint)totalData.Length;

            //20220817 Firmware必需為偶數位，所以奇數要加一位
            if (totalData.Length % 2 == 1)
            {
                remaincompleteCnt += 1;
            }

            // The restore count is compared doubled against the byte length, so it counts 2-byte
            // words. For example, 1,633 bytes pad to 1,634, and the loop ends once RestoreQuantity
            // reaches 817, polling every 100 ms.
            while (completeCnt*2 < remaincompleteCnt)
            {
                if (!Get4212RestoreNo())
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Restore");
                    return false;
                }
                // RestoreQuantity must be read straight after Get4212RestoreNo, before any other
                // request replaces the response block.
                completeCnt = Ah.ResponseBlock.RestoreQuantity;
                Thread.Sleep(100);
            }
            if (!ReleaseAccessCode())
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "ReleaseAccessCodeFail");
                return false;
            }
            // Closing the socket here means the next request reopens it inside SendData.
            Tcp.Close();
            return true;
        }

        /// <summary>
        /// Writes an ENI image to the ENI program area in the same order as DownloadParameter: stop
        /// check, access code, chunks, completion, restore poll and release. The token is checked
        /// before starting, before each chunk and in each restore poll. Failures store their text
        /// in the LastErrorMsg field.
        /// </summary>
        public bool DownloadEni(byte[] totalData, ref int PrograssBarVal, CancellationToken token, Action<string> setText = null)
        {
            Log.Write(Level.Debug, "DownloadEni");
            LastErrorMsg = string.Empty;

            setText?.Invoke(Resource.Resx.MultiLanguage.GetString("ECATCom", "Ready")+" ...");

            if (token.IsCancellationRequested)
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "UserStop");
                return false;
            }

            ushort cpuStatus;
            if (!GetAndCheckSystemData(out cpuStatus))
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "SystemFail");
                return false;
            }
            if (cpuStatus != 0)
            {
                if (XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATCom", "Stop") + "?", "ECAT Builder",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                    DialogResult.Yes)
                {
                    if (!SetOperatiopnStatus(AHPacketFactory.Status.STOP, 0, 0))
                    {
                        LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Status");
                        return false;
                    }
                }
                else
                    return false;
            }

            if (!GetAccessCode())
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Access");
                return false;
            }
            // Progress jumps to 60 once the access code is held, then adds up to 30 during the
            // transfer and 5 during the restore wait.
            PrograssBarVal = 60;


            setText?.Invoke(Resource.Resx.MultiLanguage.GetString("ECATCom", "Transfer") + " ...");

            int tempPrograss = PrograssBarVal;
            List<byte[]> packetList = DataHandling.FragmentPacket(totalData, AH_MAX_DATA_BYTE_LENGTH);
            int beginAddr = 0;
            foreach (byte[] packet in packetList)
            {
                if (token.IsCancellationRequested)
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "UserStop");
                    return false;
                }
                if (!SendAH4212(PROGRAM_TYPE_ENI_FILE, beginAddr, packet))
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "SendENIFail");
                    return false;
                }
                beginAddr += AH_MAX_DATA_BYTE_LENGTH;

                // beginAddr counts the bytes sent so far, and the multiplication runs before the
                // int division; e.g. 1,500 bytes in two chunks give 60 + 15 = 75 and then 90.
                PrograssBarVal = tempPrograss + 30 * beginAddr / totalData.Length;
            }

            if (!Send4212DataComplete())
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Complete");
                return false;
            }

            setText?.Invoke(Resource.Resx.MultiLanguage.GetString("ECATCom", "CheckFlashQuantity") + " ...");

            uint completeCnt = 0;
            uint remaincompleteCnt = (uint)totalData.Length;

            //20220817 Firmware必需為偶數位，所以奇數要加一位
            if (totalData.Length % 2 == 1)
            {
                remaincompleteCnt += 1;
            }

            tempPrograss = PrograssBarVal;
            while (completeCnt*2 < remaincompleteCnt)
            {
                if (token.IsCancellationRequested)
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "UserStop");
                    return false;
                }
                if (!Get4212RestoreNo())
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Restore");
                    return false;
                }
                completeCnt = Ah.ResponseBlock.RestoreQuantity;
                Thread.Sleep(100);

                // The inner division is integer, so it adds 0 while words remain and 5 once the
                // doubled count reaches the padded length: 816 × 2 / 1,634 = 0, but 817 × 2 /
                // 1,634 = 1.
                PrograssBarVal = tempPrograss + 5 * ((int)(completeCnt * 2) / (int)remaincompleteCnt);
            }

            setText?.Invoke(Resource.Resx.MultiLanguage.GetString("ECATCom", "ReleaseAccessCode") + " ...");

            if (!ReleaseAccessCode())
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "ReleaseAccessCodeFail");
                return false;
            }
            Tcp.Close();
            return true;
        }

        /// <summary>
        /// Clears the ENI setting by turning on the coil that SetAM520 writes, then reading it
        /// every 100 ms until it reads off. Unlike the downloads, it takes no access code. Progress
        /// is set to 60 after the write and 100 at the end.
        /// </summary>
        public bool ClearEniSetting(ref int PrograssBarVal, CancellationToken token, Action<string> setText = null)
        {
            Log.Write(Level.Debug, "ClearEniSetting");
            LastErrorMsg = string.Empty;

            setText?.Invoke(Resource.Resx.MultiLanguage.GetString("ECATCom", "Ready") + " ...");

            ushort cpuStatus;
            if (!GetAndCheckSystemData(out cpuStatus))
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "SystemFail");
                return false;
            }
            if (cpuStatus != 0)
            {
                if (XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATCom", "Stop") + "?", "ECAT Builder",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question) ==
                    DialogResult.Yes)
                {
                    if (!SetOperatiopnStatus(AHPacketFactory.Status.STOP, 0, 0))
                    {
                        LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Status");
                        return false;
                    }
                }
                else
                    return false;
            }
            setText?.Invoke(Resource.Resx.MultiLanguage.GetString("ECATCom", "Transfer") + " ...");

            //ON
            if (!SetAM520(true))
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "SendENIFail");
                return false;
            }

            PrograssBarVal = 60;

            //OFF
            bool data = true;
            // The loop ends only when the coil reads off or a read fails; the device, not this
            // code, turns the coil off.
            do
            {
                if (!GetAM520(out data))
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "SendENIFail");
                    return false;
                }
                Thread.Sleep(100);
            } while (data);

            PrograssBarVal = 100;

            Tcp.Close();
            return true;
        }

        /// <summary>
        /// Runs without any communication. It reads the byte-reversed size from the first 8 bytes
        /// of totalData and reads past the 18 name bytes and both checksums. It then copies size +
        /// 32 bytes through MyDebugSendAH4211 and compares the copy with the source byte by byte.
        /// </summary>
        public bool MyDebugTest(byte[] totalData,out byte[] getData)
        {
            MemoryStream ms = new MemoryStream(totalData);
            BinaryReader reader = new BinaryReader(ms);
            ulong fileSize = DataHandling.ReverseBytes(reader.ReadUInt64());
            reader.ReadBytes(18);
            DataHandling.ReverseBytes(reader.ReadUInt16());
            DataHandling.ReverseBytes(reader.ReadUInt32());

            getData = new byte[fileSize + AH4211_HEADER_BYTE_LENGRH];
            MyDebugSendAH4211(0, fileSize + AH4211_HEADER_BYTE_LENGRH, totalData, ref getData);

            for (int i=0; i<totalData.Length; i++)
            {
                if (totalData[i] != getData[i])
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Uses the same chunking as SendAH4211 but copies from sourceData instead of sending
        /// requests; e.g. 1,000 bytes move as 760 and then 240, with both offsets advancing by each
        /// piece.
        /// </summary>
        private bool MyDebugSendAH4211(int beginAddr, ulong fileSize, byte[] sourceData, ref byte[] getTotalData)
        {
            ulong remainCount = fileSize;
            uint actualGetCount = 0;
            int allIndex = 0;
            while (remainCount > 0)
            {
                if (remainCount > MAX_READ_BYTE_COUNT)
                {
                    actualGetCount = MAX_READ_BYTE_COUNT;
                }
                else
                {
                    actualGetCount = (uint)remainCount;
                }

                byte[] data = new byte[actualGetCount];

                Array.Copy(sourceData, beginAddr, data, 0, actualGetCount);

                byte[] temp = new BinaryReader(new MemoryStream(data)).ReadBytes((int)actualGetCount);

                Array.Copy(temp, 0, getTotalData, allIndex, (int)actualGetCount);

                beginAddr += (int)actualGetCount;
                remainCount -= actualGetCount;
                allIndex += (int)actualGetCount;
            }
            return true;
        }

        /// <summary>
        /// Writes the project image to the project program area in the same order as DownloadEni,
        /// with its own progress scale. The scale reads 10 after the access code, up to 40 after
        /// the transfer, up to 45 after the restore wait, and 50 on success. The stop prompt here
        /// uses the WinForms MessageBox instead of XtraMessageBox.
        /// </summary>
        public bool DownloadProject(byte[] totalData, ref int PrograssBarVal, CancellationToken token, Action<string> setText = null)
        {
            Log.Write(Level.Debug, "DownloadProject");
            LastErrorMsg = string.Empty;

            setText?.Invoke(Resource.Resx.MultiLanguage.GetString("ECATCom", "ReadyPro") + " ...");

            if (token.IsCancellationRequested)
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "UserStop");
                return false;
            }


            ushort cpuStatus;
            if (!GetAndCheckSystemData(out cpuStatus))
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "SystemFail");
                return false;
            }
            if (cpuStatus != 0)
            {
                if (MessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATCom", "Stop") + "?", "ECAT Builder",
                    MessageBoxButtons.YesNo, MessageBoxIcon.Question)==
                    DialogResult.Yes)
                {
                    if (!SetOperatiopnStatus(AHPacketFactory.Status.STOP, 0, 0))
                    {
                        LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Status");
                        return false;
                    }
                }
                else
                    return false;
            }

            if (!GetAccessCode())
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Access");
                return false;
            }
            PrograssBarVal = 10;

            setText?.Invoke(Resource.Resx.MultiLanguage.GetString("ECATCom", "Transfer") + " ...");


            int tempPrograss = PrograssBarVal;
            List<byte[]> packetList = DataHandling.FragmentPacket(totalData, AH_MAX_DATA_BYTE_LENGTH);
            int beginAddr = 0;
            foreach (byte[] packet in packetList)
            {
                if (token.IsCancellationRequested)
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "UserStop");
                    return false;
                }
                if (!SendAH4212(PROGRAM_TYPE_PROJECT_FILE, beginAddr, packet))
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "SendProjectFail");
                    return false;
                }
                beginAddr += AH_MAX_DATA_BYTE_LENGTH;
                // For example, 1,500 bytes in two chunks move the bar from 10 to 10 + 30 × 750 /
                // 1,500 = 25 and then to 40.
                PrograssBarVal = tempPrograss + 30*beginAddr/totalData.Length;
            }

            if (!Send4212DataComplete())
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Complete");
                return false;
            }

            setText?.Invoke(Resource.Resx.MultiLanguage.GetString("ECATCom", "CheckFlashQuantity") + " ...");

            uint completeCnt = 0;
            uint remaincompleteCnt = (uint)totalData.Length;

            //20220817 Firmware必需為偶數位，所以奇數要加一位
            if (totalData.Length % 2 == 1)
            { 
                remaincompleteCnt += 1;
            }

            tempPrograss = PrograssBarVal;
            while (completeCnt*2 < remaincompleteCnt)
            {
                if (token.IsCancellationRequested)
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "UserStop");
                    return false;
                }
                if (!Get4212RestoreNo())
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Restore");
                    return false;
                }
                completeCnt = Ah.ResponseBlock.RestoreQuantity;
                Thread.Sleep(100);

                PrograssBarVal = tempPrograss + 5*((int)(completeCnt*2) / (int)remaincompleteCnt);
            }
            setText?.Invoke(Resource.Resx.MultiLanguage.GetString("ECATCom", "ReleaseAccessCode") + " ...");

            if (!ReleaseAccessCode())
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "ReleaseAccessCodeFail");
                return false;
            }

            PrograssBarVal = 50;
            Tcp.Close();
            return true;
        }

        /// <summary>
        /// Reads the project image back. The 32-byte header comes first to learn the data size, and
        /// then size + 32 bytes are read from address 0, so getData begins with the header itself.
        /// A size of zero or above the limit returns false with getData still null.
        /// </summary>
        public bool UploadProject(out byte[] getData, ref int PrograssBarVal, CancellationToken token, Action<string> setText =null)
        {
            Log.Write(Level.Debug, "UploadProject");
            LastErrorMsg = string.Empty;
            getData = null;
            
            if (token.IsCancellationRequested)
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "UserStop");
                Log.Write(Level.Warn, LastErrorMsg);
                return false;
            }

            setText?.Invoke(Resource.Resx.MultiLanguage.GetString("ECATCom", "GetHeader")+"...");

            ulong fileSize = 0;
            if (!Parse4211Header(PROGRAM_TYPE_PROJECT_FILE, ref fileSize))
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Fail4212");
                Log.Write(Level.Warn, LastErrorMsg);
                return false;
            }

            // 4,194,304 bytes is the largest size accepted; the check runs before any buffer is
            // allocated.
            if (fileSize > 4194304)
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "ExceedMaxSize");
                Log.Write(Level.Warn, LastErrorMsg);
                return false;
            }

            PrograssBarVal = 5;
            if (fileSize == 0)
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "NoData");
                Log.Write(Level.Warn, LastErrorMsg);
                return false;
            }

            setText?.Invoke(Resource.Resx.MultiLanguage.GetString("ECATCom", "TransferUp")+"...");

            getData = new byte[fileSize + AH4211_HEADER_BYTE_LENGRH];

            // Progress climbs from 5 by 80 × read / (size + 32). For example, 1,488 data bytes
            // make 1,520 to read, sent as 760 + 760, which gives 45 and then 85.
            if (!SendAH4211WithPrograssBar(PROGRAM_TYPE_PROJECT_FILE, 0, fileSize + AH4211_HEADER_BYTE_LENGRH, ref getData, ref PrograssBarVal, token))
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Fail4211");
                Log.Write(Level.Warn, LastErrorMsg);
                return false;
            }
            PrograssBarVal = 85;

            return true;
        }

        /// <summary>
        /// Reads the system data for the number of error log entries, then fetches that many
        /// records in one 4226 request. If any record has error code 0x3D00, it sends the restart
        /// command and waits for the restart-done status. It returns true when no such record
        /// exists. Failures before the restart leave LastErrorMsg as it was.
        /// </summary>
        public bool Diagnosis()
        {
            Log.Write(Level.Debug, "Diagnosis");
            AhSystemData ahSystemData = new AhSystemData();
            if (!GetSystemData(CommSetInfo.GetStationNo(), out ahSystemData))
            {
                // 'System Data' read fail.
                return false;
            }

            // 上一次開機到現在，Error Log有多少筆
            Ah.Set4226FuncParams(CommSetInfo.GetStationNo(), (ushort)LogType.ERROR_LOG, 0xFFFF, ahSystemData.ErrorLogAmount);

            // The request carries no payload; the station, log kind and record count set above
            // travel in the request itself.
            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // 'Get Error Log' fail.
                return false;
            }

            Log.Write(Level.Debug, $"Error Log Count: {Ah.ResponseBlock.NoOfRecords}");
            List<AhErrorLogData> ahErrorLogDataList = new List<AhErrorLogData>();
            // Record i occupies bytes i × BYTE_LENGTH up to (i + 1) × BYTE_LENGTH of the reply, so
            // NoOfRecords must agree with the reply length for every record to be complete.
            for (int i = 0; i < Ah.ResponseBlock.NoOfRecords; i++)
            {
                // 取得以byte為單位 i * AhErrorLogData.BYTE_LENGTH 的資料
                AhErrorLogData ahErrorLogData = new AhErrorLogData();
                data = Ah.ResponseBlock.Data.Skip(i * AhErrorLogData.BYTE_LENGTH).Take(AhErrorLogData.BYTE_LENGTH).ToArray();
                ahErrorLogData.Unpack(data);
                ahErrorLogDataList.Add(ahErrorLogData);
            }

            if (ahErrorLogDataList.Any(x => x.ErrorCode == 0x3D00))
            {
                // 3-1. ESI setting and differential of number of server station overflow.
                // 上一次若有 3D00, 要執行一次 AM_62254_Start_Config 。

                if (!RestartFirmware())
                    return false;

                ushort status = STATUS_SCAN;
                // 等待的是重新啟動完成的狀態 3，不是掃描完成的 0；回報錯誤狀態 2 時立即失敗。
                do
                {
                    if (!GetScanStatus(ref status,true) || status == STATUS_ERROR)
                    {
                        LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "StatusScan");
                        return false;
                    }
                    Thread.Sleep(100);
                } while (status != STATUS_RESTART_DONE);
            }
            return true;
        }

        /// <summary>
        /// Writes one coil: quantity 1 and a single data byte of 1 or 0, packed by SetCoilValue.
        /// </summary>
        public bool SetAM510(bool onOff)
        {
            byte[] data = new byte[1];
            data[0] = onOff ? (byte)0x1 : (byte)0x0;
            return SetCoilValue(0x900001FE, 0x0001, data);
        }

        /// <summary>
        /// Reads one coil through GetCoilValue; IsSupportExtraScan turns the result into a
        /// capability flag.
        /// </summary>
        public bool GetAM511(out bool data)
        {
            return GetCoilValue(0x900001FF, out data);
        }

        /// <summary>
        /// Sets the coil that ClearEniSetting turns on; GetAM520 reads the same address back while
        /// that method waits for it to clear.
        /// </summary>
        public bool SetAM520(bool onOff)
        {
            byte[] data = new byte[1];
            data[0] = onOff ? (byte)0x1 : (byte)0x0;
            return SetCoilValue(0x90000208, 0x0001, data);
        }

        public bool GetAM520(out bool data)
        {
            return GetCoilValue(0x90000208, out data);
        }

        /// <summary>
        /// Reads the coil that IsSupportClearEniSetting uses as its capability flag.
        /// </summary>
        public bool GetAM521(out bool data)
        {
            return GetCoilValue(0x90000209, out data);
        }


        /// <summary>
        /// Starts a network scan, polls the status word every 100 ms until it reads complete, reads
        /// the node count, and then appends every node record that parses to scanDataList. Entries
        /// already in the list are kept, so callers pass an empty list for a fresh result.
        /// </summary>
        public bool ScanECATNetwork(List<ScanInfo> scanDataList)
        {
            Log.Write(Level.Debug, "ScanECATNetwork");

            if(!SetScanStart(false))
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "ReadyScanFail");
                return false;
            }
            ushort status = STATUS_SCAN;
            // 狀態 2（錯誤）時立即失敗，否則等不到完成狀態 0 就會一直輪詢。
            do
            {
                if (!GetScanStatus(ref status,false) || status == STATUS_ERROR)
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "StatusScan");
                    return false;
                }
                Thread.Sleep(100);
            } while (status != STATUS_COMPLETE);

            uint nodeCount = 0;
            if (!GetScanNodeCount(ref nodeCount))
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Node");
                return false;
            }

            if(!ParseScanData(nodeCount, scanDataList))
            {
                LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "Parser");
                return false;
            }

            Tcp.Close();

            return true;
        }

        /// <summary>
        /// Returns false both when the coil reads off and when the read fails, so a communication
        /// error looks the same as an unsupported device.
        /// </summary>
        public bool IsSupportExtraScan()
        {
            if (GetAM511(out var data))
            {
                return data;
            }
            return false;
        }

        public bool IsSupportClearEniSetting()
        {
            if (GetAM521(out var data))
            {
                return data;
            }
            return false;
        }

        /// <summary>
        /// Keeps only the scanned devices whose ESI cache entry reports module support. A device
        /// with no cache entry is skipped. Each kept device is then scanned one at a time, and its
        /// parsed block is stored under its ScanInfo key.
        /// </summary>
        public bool ScanECATMdp(IEnumerable<ScanInfo> scanDataList, Dictionary<ScanInfo, ScanModuleInfo> scanModuleDataList)
        {
            List<ScanInfo> newList = new List<ScanInfo>();
            //針對有MDP的設備抓其VendorId,ProductCode和RevisionNo來存到CACHE
            foreach (var n in scanDataList)
            {
                Device device = new Device();
                if (EcatUtility.GetDeviceInfoFromEsiCache(n.VendorId, n.ProductCode, n.RevisionNo, ref device))
                {
                    if (device.SupportMdp) //是否有支援MDP
                    {
                        newList.Add(n);
                    }
                }
            }

            //針對有MDP的模組掃描
            foreach (var n in newList)
            {
                // Each pass has to select the device before starting the module scan, because the
                // module status word and data block hold the result for the last selected slave
                // only.
                SetScanMdpDevice(n.SlaveId, CouplerType.EBUS);
                if (!SetScanStart(true))
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "ReadyScanFail");
                    return false;
                }
                ushort status = STATUS_SCAN;
                do
                {
                    if (!GetScanStatus(ref status, true))
                    {
                        LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "StatusScan");
                        return false;
                    }
                    if (status == STATUS_ERROR)
                    {
                        LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "StatusScan");
                        return false;
                    }
                    Thread.Sleep(100);
                } while (status != STATUS_COMPLETE);
               
               ScanModuleInfo mdpInfo = new ScanModuleInfo();
                if (!ParseModuleScanData(n, ref mdpInfo))
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "ReadyScanFail");
                    return false;
                }
                // The indexer replaces any earlier result stored under an equal key instead of
                // throwing.
                scanModuleDataList[n] = mdpInfo;
            }

            Tcp.Close();
            
            return true;
        }

        /// <summary>
        /// Writes 6 bytes at the start of the module block: the coupler type as a byte-reversed
        /// 16-bit value, followed by the slave id as a byte-reversed 32-bit value.
        /// </summary>
        private bool SetScanMdpDevice(uint slaveId, CouplerType couplerType)
        {
            Log.Write(Level.Debug, "SetScanMdpDevice");

            Ah.Set4253FuncParams(CommSetInfo.GetStationNo(), 1, 0, ECAT_SCAN_AREA, SCAN_MODULE_DATA_BEGIN_ADDR, 1);

            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);

            byte[] data = null;
            writer.Write(DataHandling.ReverseBytes((ushort)couplerType));
            writer.Write(DataHandling.ReverseBytes(slaveId));
            data = memoryStream.ToArray();

            writer.Close();
            memoryStream.Close();

            byte[] packet = Ah.Pack(data, data.Length, true);
            if (!SendThenReceive(packet))
            {
                // 'Read Scan data fail'.
                return false;
            }
            return true;
        }


        public string GetLastError()
        {
            return LastErrorMsg;
        }

        /// <summary>
        /// Reads the system data block and returns its third 16-bit word, byte-reversed, as the CPU
        /// status; the first two words are read only to move past them. The three download paths
        /// and ClearEniSetting treat any non-zero value as a running CPU.
        /// </summary>
        private bool GetAndCheckSystemData(out ushort cpuStaus)
        {
            Log.Write(Level.Debug, "GetAndCheckSystemData");
            cpuStaus = 0;
            Ah.Set4229FuncParams(CommSetInfo.GetStationNo());

            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // 'Read System data fail'.
                return false;
            }

            MemoryStream memoryStream = 
                new MemoryStream(Ah.ResponseBlock.Data);
            BinaryReader reader = 
                new BinaryReader(memoryStream);

            DataHandling.ReverseBytes(reader.ReadUInt16());
            DataHandling.ReverseBytes(reader.ReadUInt16());
            cpuStaus = DataHandling.ReverseBytes(reader.ReadUInt16());

            reader.Close();
            memoryStream.Close();
            return true;
        }

        /// <summary>
        /// Sends a 4224 run-state request for the given board and slot; the callers here always
        /// pass STOP with board 0 and slot 0.
        /// </summary>
        private bool SetOperatiopnStatus(AHPacketFactory.Status status, int boardNo, int slotNo)
        {
            Log.Write(Level.Debug, "SetOperatiopnStatus");
            Ah.Set4224FuncParams(CommSetInfo.GetStationNo(), status, boardNo, slotNo);

            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // Read Scan data fail.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores the code from the reply in AccessCode, where the following writes, restore
        /// queries and the release pick it up.
        /// </summary>
        private bool GetAccessCode()
        {
            Log.Write(Level.Debug, "GetAccessCode");
            Ah.Set4228FuncParams0000(CommSetInfo.GetStationNo());

            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // Read 'AccessCode' fail.
                return false;
            }
            AccessCode = Ah.ResponseBlock.AccessCode;
            return true;
        }

        /// <summary>
        /// Returns the code held in AccessCode, so it must run after GetAccessCode and after the
        /// restore poll has finished.
        /// </summary>
        private bool ReleaseAccessCode()
        {
            Log.Write(Level.Debug, "ReleaseAccessCode");
            Ah.Set4228FuncParams0001(CommSetInfo.GetStationNo(), AccessCode);

            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // Read 'AccessCode' fail.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sends one download chunk to byte address beginAddr of the chosen program area, tagged
        /// with the held access code.
        /// </summary>
        private bool SendAH4212(int programType, int beginAddr, byte[] packet)
        {
            Log.Write(Level.Debug, "SendAH4212");
            Ah.Set4212FuncParams(CommSetInfo.GetStationNo(), AccessCode, programType, beginAddr);

            byte[] data = Ah.Pack(packet, packet.Length, true);
            if (!SendThenReceive(data))
            {
                // Set 'Write ENI Chunk' fail.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same shape as SendAH4212, but it addresses an area code through the 4222 request.
        /// </summary>
        private bool SendAH4222(int areaCode, int beginAddr, byte[] packet)
        {
            Log.Write(Level.Debug, "SendAH4222");
            Ah.Set4222FuncParams(CommSetInfo.GetStationNo(), AccessCode, areaCode, beginAddr);
            byte[] data = Ah.Pack(packet, packet.Length, true);
            if (!SendThenReceive(data))
            {
                // Set 'Write ENI Chunk' fail.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads dataSize bytes from beginAddr in pieces of at most 760, copying each reply into
        /// getTotalData at the running offset. A copy that throws, for example on a reply shorter
        /// than requested, shows an error box. The loop still advances, and the method still
        /// returns true.
        /// </summary>
        private bool SendAH4211(int programType, int beginAddr, ulong dataSize, ref byte[] getTotalData)
        {
            Log.Write(Level.Debug, "SendAH4211");
            ulong remainCount = dataSize;
            uint actualGetCount = 0;
            int allIndex = 0;
            while (remainCount > 0)
            {
                if (remainCount > MAX_READ_BYTE_COUNT)
                {
                    actualGetCount = MAX_READ_BYTE_COUNT;
                }
                else
                {
                    actualGetCount = (uint)remainCount;
                }

                Ah.Set4211FuncParams(CommSetInfo.GetStationNo(), programType, beginAddr, (int)actualGetCount);

                byte[] data = Ah.Pack(null, 0, true);
                if (!SendThenReceive(data))
                {
                    // Set 'Write ENI Chunk' fail.
                    return false;
                }
                byte[] temp = new BinaryReader(new MemoryStream(Ah.ResponseBlock.Data)).ReadBytes((int)actualGetCount);
                
                try
                {
                    Array.Copy(temp, 0, getTotalData, allIndex, (int)actualGetCount);
                }
                catch
                {
                    XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Common", "ERROR"), "ECAT Builder",
                        MessageBoxButtons.OK);
                }

                beginAddr += (int)actualGetCount;
                remainCount -= actualGetCount;
                allIndex += (int)actualGetCount;
            }

            return true;
        }

        /// <summary>
        /// Byte offsets and counts are halved into words for the 4221 request, and the reply is
        /// copied as bytes; e.g. the second 760-byte piece asks for 380 words at word 380.
        /// </summary>
        private bool SendAH4221(int areaCode, int beginAddr, ulong dataSize, ref byte[] getTotalData)
        {
            Log.Write(Level.Debug, "SendAH4221");
            ulong remainCount = dataSize;
            uint actualGetCount = 0;
            int allIndex = 0;
            while (remainCount > 0)
            {
                if (remainCount > MAX_READ_BYTE_COUNT)
                {
                    actualGetCount = MAX_READ_BYTE_COUNT;
                }
                else
                {
                    actualGetCount = (uint)remainCount;
                }

                Ah.Set4221FuncParams(CommSetInfo.GetStationNo(), areaCode, beginAddr / 2, (int)actualGetCount / 2);

                byte[] data = Ah.Pack(null, 0, true);
                if (!SendThenReceive(data))
                {
                    // Set 'Write ENI Chunk' fail.
                    return false;
                }
                byte[] temp = new BinaryReader(new MemoryStream(Ah.ResponseBlock.Data)).ReadBytes((int)actualGetCount);

                Array.Copy(temp, 0, getTotalData, allIndex, (int)actualGetCount);

                beginAddr += (int)actualGetCount;
                remainCount -= actualGetCount;
                allIndex += (int)actualGetCount;
            }

            return true;
        }

        /// <summary>
        /// Same chunked read as SendAH4211, but it checks the token before each piece, stores
        /// "UserStop" on cancel and moves the progress value. A copy that throws is not caught
        /// here.
        /// </summary>
        private bool SendAH4211WithPrograssBar(int programType, int beginAddr, ulong fileSize, ref byte[] getTotalData, ref int PrograssBarVal,CancellationToken token)
        {
            Log.Write(Level.Debug, "SendAH4211WithPrograssBar");
            Log.Write(Level.Debug, "fileSize = " + fileSize);
            Log.Write(Level.Debug, "beginAddr = " + beginAddr);
            ulong remainCount = fileSize;
            uint actualGetCount = 0;
            int allIndex = 0;
            int tempPrograss = PrograssBarVal;
            while (remainCount > 0)
            {
                Log.Write(Level.Debug, "remainCount = " + remainCount);
                Log.Write(Level.Debug, "beginAddr = " + beginAddr);
                if (token.IsCancellationRequested)
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "UserStop");
                    return false;
                }

                if (remainCount > MAX_READ_BYTE_COUNT)
                {
                    actualGetCount = MAX_READ_BYTE_COUNT;
                }
                else
                {
                    actualGetCount = (uint)remainCount;
                }
                Log.Write(Level.Debug, "actualGetCount = " + actualGetCount);
                Ah.Set4211FuncParams(CommSetInfo.GetStationNo(), programType, beginAddr, (int)actualGetCount);

                byte[] data = Ah.Pack(null, 0, true);
                if (!SendThenReceive(data))
                {
                    // Set 'Write ENI Chunk' fail.
                    return false;
                }
                byte[] temp = new BinaryReader(new MemoryStream(Ah.ResponseBlock.Data)).ReadBytes((int)actualGetCount);
 
                Array.Copy(temp, 0, getTotalData, allIndex, (int)actualGetCount);

                beginAddr += (int)actualGetCount;
                remainCount -= actualGetCount;
                allIndex += (int)actualGetCount;
                // fileSize here already includes the 32-byte header, so progress reaches the
                // starting value + 80 exactly when the last byte is read.
                PrograssBarVal = tempPrograss + 80*beginAddr/(int)fileSize;
            }

            return true;
        }

        /// <summary>
        /// Word-addressed version of SendAH4211WithPrograssBar: the same token checks and progress
        /// scale, with offsets and counts halved for the 4221 request.
        /// </summary>
        private bool SendAH4221WithPrograssBar(int areaCode, int beginAddr, ulong fileSize, ref byte[] getTotalData, ref int PrograssBarVal, CancellationToken token)
        {
            Log.Write(Level.Debug, "");
            Log.Write(Level.Debug, "fileSize = " + fileSize);
            Log.Write(Level.Debug, "beginAddr = " + beginAddr);
             ulong remainCount = fileSize;
            uint actualGetCount = 0;
            int allIndex = 0;
            int tempPrograss = PrograssBarVal;
            while (remainCount > 0)
            {
                Log.Write(Level.Debug, "remainCount = " + remainCount);
                Log.Write(Level.Debug, "beginAddr = " + beginAddr);
                if (token.IsCancellationRequested)
                {
                    LastErrorMsg = Resource.Resx.MultiLanguage.GetString("ECATCom", "UserStop");
                    return false;
                }

                if (remainCount > MAX_READ_BYTE_COUNT)
                {
                    actualGetCount = MAX_READ_BYTE_COUNT;
                }
                else
                {
                    actualGetCount = (uint)remainCount;
                }
                Log.Write(Level.Debug, "actualGetCount = " + actualGetCount);
                Ah.Set4221FuncParams(CommSetInfo.GetStationNo(), areaCode, beginAddr / 2, (int)actualGetCount / 2);

                byte[] data = Ah.Pack(null, 0, true);
                if (!SendThenReceive(data))
                {
                    // Set 'Write ENI Chunk' fail.
                    return false;
                }
                byte[] temp = new BinaryReader(new MemoryStream(Ah.ResponseBlock.Data)).ReadBytes((int)actualGetCount);

                Array.Copy(temp, 0, getTotalData, allIndex, (int)actualGetCount);

                beginAddr += (int)actualGetCount;
                remainCount -= actualGetCount;
                allIndex += (int)actualGetCount;
                PrograssBarVal = tempPrograss + 80 * beginAddr / (int)fileSize;
            }

            return true;
        }


        /// <summary>
        /// Writes the value 1 into the network scan control word at offset 0. For a module scan it
        /// writes into the module control word, 4 bytes before the module block.
        /// </summary>
        private bool SetScanStart(bool isMdp)
        {
            Log.Write(Level.Debug, "SetScanStart");
            if (isMdp)
            {
                Ah.Set4253FuncParams(CommSetInfo.GetStationNo(), 1, 0, ECAT_SCAN_AREA, SCAN_MODULE_DATA_BEGIN_ADDR-4, 1);
            }
            else
            {
                Ah.Set4253FuncParams(CommSetInfo.GetStationNo(), 1, 0, ECAT_SCAN_AREA,0 , 1);
            }

            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);

            byte[] data = null;
            writer.Write(DataHandling.ReverseBytes((ushort)1));
            data = memoryStream.ToArray();

            writer.Close();
            memoryStream.Close();

            byte[] packet = Ah.Pack(data, data.Length, true);
            if (!SendThenReceive(packet))
            {
                // 'Read Scan data fail'.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes 4 into the module control word; Diagnosis then polls the module status word until
        /// it reads STATUS_RESTART_DONE.
        /// </summary>
        private bool RestartFirmware()
        {
            Log.Write(Level.Debug, "RestartFirmware");
            Ah.Set4253FuncParams(CommSetInfo.GetStationNo(), 1, 0, ECAT_SCAN_AREA, SCAN_MODULE_DATA_BEGIN_ADDR-4, 1);

            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);

            byte[] data = null;
            writer.Write(DataHandling.ReverseBytes((ushort)4));
            data = memoryStream.ToArray();

            writer.Close();
            memoryStream.Close();

            byte[] packet = Ah.Pack(data, data.Length, true);
            if (!SendThenReceive(packet))
            {
                // 'Restart FW fail'.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sends a 4201 request with a 6-byte payload: the coil address, most significant byte
        /// first on a little-endian host, then the quantity 0x0001. The reply starts with a 2-byte
        /// length, followed by that many data bytes.
        /// </summary>
        public bool GetCoilValue(uint beginAddr, out bool data)
        {
            // Swaps the two bytes of the length word, e.g. 0x0100 becomes 0x0001.
            UInt16 ReverseBytes(UInt16 value)
            {
                return (UInt16)((value & 0xFFU) << 8 | (value & 0xFF00U) >> 8);
            }

            data = false;
            Ah.Set4201FuncParams(CommSetInfo.GetStationNo());

            List<byte> temp = new List<byte>();
            // BitConverter returns the address bytes in host order, and reversing them puts the
            // high byte first.
            temp.AddRange(Enumerable.Reverse(BitConverter.GetBytes(beginAddr)));
            temp.Add(0x0);
            temp.Add(0x1);

            if (!SendThenReceive(Ah.Pack(temp.ToArray(), 6, true)))
            {
                // e AM_60066_Get_Value fail.
                return false;
            }

            MemoryStream memoryStream =
                new MemoryStream(Ah.ResponseBlock.Data);
            BinaryReader reader =
                new BinaryReader(memoryStream);

            ushort readByteLength = ReverseBytes(reader.ReadUInt16());
            byte[] getData = reader.ReadBytes(readByteLength);
            // Only the first data byte counts: 0x01 means on, and any other value means off.
            data = getData[0] == 0x01 ? true : false;

            memoryStream.Close();
            reader.Close();

            return true;
        }

        /// <summary>
        /// Builds the 4203 payload as the address (4 bytes), the quantity (2), the data byte count
        /// (2) and then the caller's data bytes. The address and both counts pass through
        /// DataHandling.ReverseBytes. The byte count is (quantity + 7) / 8, so 1 coil gives 1 byte
        /// and 9 coils give 2.
        /// </summary>
        public bool SetCoilValue(uint coilStartAddress, ushort quantity, byte[] data)
        {
            Ah.Set4203FuncParams(CommSetInfo.GetStationNo());
            using (MemoryStream memoryStream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(memoryStream))
                {
                    writer.Write(DataHandling.ReverseBytes(coilStartAddress));
                    //Coil Quantity
                    writer.Write(DataHandling.ReverseBytes(quantity));
                    ushort nByte = (ushort)((quantity + 7) / 8);
                    writer.Write(DataHandling.ReverseBytes(nByte));
                    //Coil Value
                    writer.Write(data);

                    // The stream is read before the writers are disposed, and data then holds the
                    // whole payload rather than only the caller's coil bytes.
                    data = memoryStream.ToArray();
                }
            }

            byte[] packet = Ah.Pack(data, data.Length, true);
            if (!SendThenReceive(packet))
            {
                // Set 'Write ENI Chunk' fail.
                return false;
            }
            return true;
        }

        /// <summary>
        /// Writes 3 into the module control word, the same word that SetScanStart(true) sets to 1
        /// and RestartFirmware sets to 4.
        /// </summary>
        public bool SetScanFinish()
        {
            Log.Write(Level.Debug, "SetScanFinish");
            Ah.Set4253FuncParams(CommSetInfo.GetStationNo(), 1, 0, ECAT_SCAN_AREA, SCAN_MODULE_DATA_BEGIN_ADDR-4, 1);

            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);

            byte[] data = null;
            writer.Write(DataHandling.ReverseBytes((ushort)3));
            data = memoryStream.ToArray();

            writer.Close();
            memoryStream.Close();

            byte[] packet = Ah.Pack(data, data.Length, true);
            if (!SendThenReceive(packet))
            {
                // Set ECAT Configure Complete fail.
                return false;
            }

            return true;
        }

        public bool GetFirmwareVersion(out Version fwVersion)
        {
            // Each nibble becomes a decimal field, and the last one is padded to two digits:
            // 0x1234 gives "1.23.04".
            string VersionDescription(UInt16 version)
            {
                return string.Format(
                    @"{0}.{1}{2}.{3:D2}",
                    (version >> 12 & 0x000F),
                    (version >> 8 & 0x000F),
                    (version >> 4 & 0x000F),
                    (version & 0x000F));
            }

            fwVersion = null;

            AhSystemData ahSystemData = new AhSystemData();
            if (!GetSystemData(CommSetInfo.GetStationNo(), out ahSystemData))
            {
                // 'System Data' read fail.
                return false;
            }
            UInt16 cpuModuleVer = ahSystemData.CPUModuleVer;
            string subVersion;
            if (!GetFirmwareSubVersion(
                CommSetInfo.GetStationNo(),
                out subVersion))
            {
                return false;
            }
            string fileVersion = VersionDescription(cpuModuleVer) + "." + subVersion;
            fwVersion = new Version(fileVersion);
            return true;
        }

        /// <summary>
        /// GetSrDeviceAddress(22) is 0xC016. The request holds it as four bytes, high byte first,
        /// followed by a count of 4. The sub-version is bytes 2 and 3 of the reply, read high byte
        /// first.
        /// </summary>
        private bool GetFirmwareSubVersion(int slaveId, out string subVersion)
        {
            uint GetSrDeviceAddress(uint x) => 0XC000 + x;
            subVersion = string.Empty;
            var SR22 = GetSrDeviceAddress((uint)22);
            byte[] rawdata = new byte[6];
            rawdata[0] = (byte)((SR22 & 0XFF000000) >> 24);
            rawdata[1] = (byte)((SR22 & 0XFF0000) >> 16);
            rawdata[2] = (byte)((SR22 & 0XFF00) >> 8);
            rawdata[3] = (byte)(SR22 & 0XFF);
            rawdata[4] = 0X00;
            rawdata[5] = 0X04;
            byte[] ahmotionData;
            var result = GetAhMotionData(slaveId, rawdata, out ahmotionData);
            if (result)
            {
                UInt16 fwSubVer = (ushort)((ahmotionData[2] << 8) | ahmotionData[3]);
                subVersion = fwSubVer.ToString();
            }
            return result;
        }

        /// <summary>
        /// Sends a 4202 request to the given station and returns the reply data unchanged; output
        /// is null when the exchange fails.
        /// </summary>
        private bool GetAhMotionData(int slaveID, byte[] data, out byte[] output)
        {
            Ah.Set4202FuncParams(slaveID);

            byte[] packet = Ah.Pack(data, 0, true);
            if (!SendThenReceive(packet))
            {
                output = null;
                return false;
            }

            output = Ah.ResponseBlock.Data;
            return true;
        }

        /// <summary>
        /// Reads the 4229 system data block for the given station and hands it to
        /// AhSystemData.Unpack. A reply that does not unpack counts as a failure, the same as no
        /// reply.
        /// </summary>
        private bool GetSystemData(int slaveID, out AhSystemData ahSystemData)
        {
            ahSystemData = new AhSystemData();
            Ah.Set4229FuncParams(slaveID);

            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // 'Read System data fail'.
                return false;
            }

            if (!ahSystemData.Unpack(Ah.ResponseBlock.Data))
            {
                // 'Unknow System Data format'
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads one status word, from offset 2 for a network scan or from 2 bytes before the
        /// module block. The word is taken in host byte order, without ReverseBytes.
        /// </summary>
        private bool GetScanStatus(ref ushort scanStatus, bool isMdp)
        {
            Log.Write(Level.Debug, "GetScanStatus");
            if (isMdp)
            {
                Ah.Set4254FuncParams(CommSetInfo.GetStationNo(), 1, 0, ECAT_SCAN_AREA, SCAN_MODULE_DATA_BEGIN_ADDR-2, 1);
            }
            else
            {
                Ah.Set4254FuncParams(CommSetInfo.GetStationNo(), 1, 0, ECAT_SCAN_AREA, 2, 1);
            }

            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // Read Scan data fail.
                return false;
            }
            MemoryStream memoryStream = 
                new MemoryStream(Ah.ResponseBlock.Data);
            BinaryReader reader = 
                new BinaryReader(memoryStream);
            scanStatus = reader.ReadUInt16();
            reader.Close();
            memoryStream.Close();

            return true;
        }

        /// <summary>
        /// Reads two words at offset 4 and takes them as one 32-bit count in host byte order.
        /// </summary>
        private bool GetScanNodeCount(ref uint scanNodeCount)
        {
            Log.Write(Level.Debug, "GetScanNodeCount");
            Ah.Set4254FuncParams(CommSetInfo.GetStationNo(), 1, 0, ECAT_SCAN_AREA, 4, 2);

            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // Read Scan data fail.
                return false;
            }
            MemoryStream memoryStream =
                new MemoryStream(Ah.ResponseBlock.Data);
            BinaryReader reader =
                new BinaryReader(memoryStream);
            scanNodeCount = reader.ReadUInt32();
            reader.Close();
            memoryStream.Close();

            return true;
        }

        /// <summary>
        /// The same 4212 request, sent with program type 0x0003, address 0 and no payload, is the
        /// completion step after the last chunk.
        /// </summary>
        private bool Send4212DataComplete()
        {
            Log.Write(Level.Debug, "Send4212DataComplete");
            Ah.Set4212FuncParams(CommSetInfo.GetStationNo(), AccessCode, 0x0003,0);
            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // 'Write ENI Chunk Complete'
                return false;
            }
            return true;
        }

        private bool Send4222DataComplete()
        {
            Log.Write(Level.Debug, "Send4222DataComplete");
            Ah.Set4222FuncParams(CommSetInfo.GetStationNo(), AccessCode,0x0003, 0);
            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // 'Write ENI Chunk Complete'
                return false;
            }
            return true;
        }

        /// <summary>
        /// This only refreshes the response block. Callers must read RestoreQuantity straight after
        /// it, before the next request replaces that block.
        /// </summary>
        private bool Get4212RestoreNo()
        {
            Log.Write(Level.Debug, "Get4212RestoreNo");
            Ah.Set4212FuncParams(CommSetInfo.GetStationNo(), AccessCode, 0x0002, 0);
            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // 'Read Restore' fail.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Word-area counterpart of Get4212RestoreNo, sent as a 4222 request with the same 0x0002
        /// type.
        /// </summary>
        private bool Get4222RestoreNo()
        {
            Log.Write(Level.Debug, "Get4222RestoreNo");
            Ah.Set4222FuncParams(CommSetInfo.GetStationNo(), AccessCode, 0x0002, 0);
            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // 'Read Restore' fail.
                return false;
            }

            return true;
        }

        /// <summary>
        /// Sending happens on the calling thread, and the reply is awaited on a pool thread, with a
        /// 20-second limit on the wait. The result is true only when the send succeeded and
        /// ReceiveData finished in time and returned true.
        /// </summary>
        private bool SendThenReceive(byte[] data)
        {
            Log.Write(Level.Debug, "SendThenReceive");
            if (!SendData(data))
                return false;

            // 以非同步的方式等待封包回傳
            Task<bool> receiveTask = Task<bool>.Factory.StartNew(() => ReceiveData());

            // 一律以等待20秒方式代表封包沒有回來
            // 若20秒沒有回傳，一律當作Timeout
            if (!receiveTask.Wait(20000))
            {
                Log.Write(Level.Debug, Resource.Resx.MultiLanguage.GetString("ECATCom", "Timeout"));
                return false;
            }

            if (!receiveTask.Result)
                return false;

            return true;
        }

        private bool SendData(byte[] data)
        {
            Log.Write(Level.Debug, "SendData");
            try
            {
                if (!Tcp.IsConnected())
                {
                    Tcp.Open("127.0.0.1", CommSetInfo.GetCommgrPort());
                }
                byte[] temp = ComLib.Pack(data, data.Length);
                Tcp.Send(temp, temp.Length);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.ToString());
                return false;
            }
            return true;
        }

        /// <summary>
        /// Runs on a pool thread, so it first applies the project skin and UI culture to that
        /// thread, before any localized text is fetched for its logs. It then tries the socket up
        /// to four times and unwraps the frame. A reply whose second byte has the 0x80 bit set is
        /// rejected, and anything else goes to Ah.Unpack.
        /// </summary>
        private bool ReceiveData()
        {
            Log.Write(Level.Debug, "ReceiveData");
            UserLookAndFeel.Default.SkinName = ProjectInfo.SkinName;
            System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo(ProjectInfo.LangCode);

            byte[] tcpReceiveData = RetryTcpRecv((uint)3, 10);
            if (tcpReceiveData == null)
            {
                Log.Write(Level.Warn, Resource.Resx.MultiLanguage.GetString("ECATCom", "Receive") + "!!");
                return false;
            }

            if (!ComLib.Unpack(tcpReceiveData))
            {
                Log.Write(Level.Warn, Resource.Resx.MultiLanguage.GetString("ECATCom","Commgr"));
                return false;
            }

            if (ComLib.Data ==null)
            {
                Log.Write(Level.Warn, Resource.Resx.MultiLanguage.GetString("ECATCom", "CommgrNo"));
                return false;
            }

            if ((ComLib.Data[1] & 0x80) == 0x80)
            {
                // The two bytes are logged as one hex code, e.g. 0x01 and 0x0A give "010A".
                string errorCode =
                    ComLib.Data[3].ToString("X2") +
                    ComLib.Data[4].ToString("X2");
                Log.Write(Level.Warn, Resource.Resx.MultiLanguage.GetString("ECATCom", "AhReceiveErr")+": " + errorCode);
                return false;
            }
            if (!Ah.Unpack(ComLib.Data))
            {
                Log.Write(Level.Warn, Resource.Resx.MultiLanguage.GetString("ECATCom", "AhUnpackErr") + ": " + Ah.GetLastError());
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the 32-byte file header in this order: the byte-reversed data length (8 bytes),
        /// the ASCII file name padded or cut to 18 bytes, a 2-byte checksum over those 26 bytes,
        /// and a 4-byte checksum of data.
        /// </summary>
        public static byte[] FormatHeader(string fileName, byte[] data)
        {
            Log.Write(Level.Debug, "FormatHeader");
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);


            ulong fileSize = (ulong)data.Length;
            byte[] tempBytes = System.Text.Encoding.ASCII.GetBytes(fileName);
            byte[] nameByte = new byte[18] ;
            // A name longer than 18 ASCII bytes is cut to 18; a shorter one is followed by zeros,
            // e.g. "a.eni" fills 5 bytes and leaves 13 zeros.
            if (tempBytes.Length > 18)
            {
                Array.Copy(tempBytes, 0, nameByte, 0, nameByte.Length);
            }
            else
            {
                Array.Copy(tempBytes, 0, nameByte, 0, tempBytes.Length);
            }

            writer.Write(DataHandling.ReverseBytes(fileSize));
            writer.Write(nameByte, 0, nameByte.Length);

            //20220817 檢查碼當作params 寄過去的 參數是否正確 2byte
            byte[] content = memoryStream.ToArray();
            // The cast keeps only the low 16 bits of the header checksum, while the data checksum
            // below is written as all 32 bits.
            ushort checkSum = (ushort)DataHandling.GetChecksum(content);
            writer.Write(DataHandling.ReverseBytes(checkSum));

            //20220817 檢查碼是data的檢查碼4byte
            uint dataChecksum = DataHandling.GetChecksum(data);
            writer.Write(DataHandling.ReverseBytes(dataChecksum));

            
            content = memoryStream.ToArray();

            writer.Close();
            memoryStream.Close();
            return content;
        }


        /// <summary>
        /// Same 32-byte layout as the named FormatHeader: the record count takes the place of the
        /// length, and the name field stays zero. Parse4211Header reads the count back from the
        /// same first 8 bytes.
        /// </summary>
        public byte[] FormatParaHeader(ulong number, byte[] data)
        {
            Log.Write(Level.Debug, "FormatParaHeader");
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);


            writer.Write(DataHandling.ReverseBytes(number));
            byte[] nameByte = new byte[18];

            writer.Write(nameByte, 0, nameByte.Length);

            //20220817 檢查碼當作params 寄過去的 參數是否正確 2byte
            byte[] content = memoryStream.ToArray();
            ushort checkSum = (ushort)DataHandling.GetChecksum(content);
            writer.Write(DataHandling.ReverseBytes(checkSum));

            //20220817 檢查碼是data的檢查碼4byte
            uint dataChecksum = DataHandling.GetChecksum(data);
            writer.Write(DataHandling.ReverseBytes(dataChecksum));


            content = memoryStream.ToArray();

            writer.Close();
            memoryStream.Close();
            return content;
        }

        /// <summary>
        /// Same 32-byte layout with a different middle section: the 2-byte cycle time plus 16 zero
        /// bytes replace the 18-byte name, so the header checksum still covers 26 bytes.
        /// </summary>
        public static byte[] FormatHeader(ushort masterCycleTime, byte[] data)
        {
            Log.Write(Level.Debug, "FormatHeader");
            MemoryStream memoryStream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(memoryStream);


            ulong fileSize = (ulong)data.Length;


            writer.Write(DataHandling.ReverseBytes(fileSize));
            writer.Write(DataHandling.ReverseBytes(masterCycleTime));
            byte[] nameByte = new byte[16];

            writer.Write(nameByte, 0, nameByte.Length);

            //20220817 檢查碼當作params 寄過去的 參數是否正確 2byte
            byte[] content = memoryStream.ToArray();
            ushort checkSum = (ushort)DataHandling.GetChecksum(content);
            writer.Write(DataHandling.ReverseBytes(checkSum));

            //20220817 檢查碼是data的檢查碼4byte
            uint dataChecksum = DataHandling.GetChecksum(data);
            writer.Write(DataHandling.ReverseBytes(dataChecksum));


            content = memoryStream.ToArray();
        
            writer.Close();
            memoryStream.Close();
            return content;
        }

        /// <summary>
        /// The post-decrement test repeats while retryCnt was above zero, so the default of 3
        /// allows up to four reads with 10 ms pauses. Getting data back means a non-empty read, and
        /// null means every try came back empty.
        /// </summary>
        private byte[] RetryTcpRecv(uint retryCnt = 3, int delayMs = 10)
        {
            Log.Write(Level.Debug, "RetryTcpRecv");
            do
            {
                byte[] recv = Tcp.Recv();

                Log.Write(Level.Debug, "retryCnt = " + retryCnt);
                if (recv.Length != 0)
                {
                    Log.Write(Level.Debug, "Get the data");
                    return recv;
                }
                Thread.Sleep(delayMs);
            } while (retryCnt-- > 0);
            return null;
        }

        /// <summary>
        /// Reads the first 32 bytes of the chosen program area and requires a reply of exactly 32
        /// bytes. fileSize is the first 8 bytes, byte-reversed: the data length for ENI and project
        /// images, or the record count for slave parameters.
        /// </summary>
        private bool Parse4211Header(int programType, ref ulong fileSize)
        {
            Log.Write(Level.Debug, "Parse4211Header");
            if (programType != PROGRAM_TYPE_ENI_FILE &&
                programType != PROGRAM_TYPE_SLAVE_PARA &&
                programType != PROGRAM_TYPE_PROJECT_FILE)
            {
                return false;
            }

            Ah.Set4211FuncParams(CommSetInfo.GetStationNo(), programType, 0, (int)AH4211_HEADER_BYTE_LENGRH);

            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // Set 'Read ENI Chunk' fail.
                return false;
            }
            if (Ah.ResponseBlock.Data.Length != AH4211_HEADER_BYTE_LENGRH)
            {
                return false;
            }
            BinaryReader reader =
                new BinaryReader(new MemoryStream(Ah.ResponseBlock.Data));

            fileSize = DataHandling.ReverseBytes(reader.ReadUInt64());
            return true;
        }

        /// <summary>
        /// Word-addressed version of Parse4211Header: it asks for 16 words and requires exactly 32
        /// reply bytes before reading the same 8-byte field.
        /// </summary>
        private bool Parse4221Header(int areaCode, ref ulong fileSize)
        {
            Log.Write(Level.Debug, "Parse4221Header");
            if (areaCode != AREA_CODE_ENI_FILE &&
                areaCode != AREA_CODE_SLAVE_PARA &&
                areaCode != AREA_CODE_PROJECT_FILE)
            {
                return false;
            }

            Ah.Set4221FuncParams(CommSetInfo.GetStationNo(), areaCode, 0, (int)AH4221_HEADER_WORD_LENGRH);

            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                // Set 'Read ENI Chunk' fail.
                return false;
            }
            if (Ah.ResponseBlock.Data.Length != AH4221_HEADER_WORD_LENGRH * 2)
            {
                return false;
            }
            BinaryReader reader =
                new BinaryReader(new MemoryStream(Ah.ResponseBlock.Data));

            fileSize = DataHandling.ReverseBytes(reader.ReadUInt64());
            return true;
        }

        /// <summary>
        /// Reads node records in batches of at most 20, e.g. 45 nodes take three requests of 20, 20
        /// and 5. Each request asks for nodes × SCAN_NODE_INFO_LENGTH / 2 words starting at the
        /// current byte address.
        /// </summary>
        private bool ParseScanData(uint scanNodeCount, List<ScanInfo> scanDataList)
        {
            Log.Write(Level.Debug, "ParseScanData");
            int beginAddr = SCAN_DATA_BEGIN_ADDR;
            uint remainCount = scanNodeCount;
            uint actualGetCount = 0;
            while (remainCount > 0)
            {
                if (remainCount > MAX_SCAN_COUNT)
                {
                    actualGetCount = MAX_SCAN_COUNT;
                }
                else
                {
                    actualGetCount = remainCount;
                }

                Ah.Set4254FuncParams(CommSetInfo.GetStationNo(), 1, 0, ECAT_SCAN_AREA,
                    beginAddr, (int)actualGetCount * (ScanInfo.SCAN_NODE_INFO_LENGTH / 2));

                byte[] data = Ah.Pack(null, 0, true);
                if (!SendThenReceive(data))
                {
                    // Read Scan data fail.
                    return false;
                }
                // A reply that is not a whole number of records fails the parse, but records
                // already added from earlier batches stay in scanDataList.
                if (Ah.ResponseBlock.Data.Length % ScanInfo.SCAN_NODE_INFO_LENGTH != 0)
                {
                    // Invalid package length.
                    return false;
                }

                List<byte[]> packetList =
                    DataHandling.FragmentPacket(Ah.ResponseBlock.Data, ScanInfo.SCAN_NODE_INFO_LENGTH);
                foreach (byte[] packet in packetList)
                {
                    ScanInfo scanInfo = new ScanInfo();
                    // A record whose Parse returns false is dropped without failing the scan, so
                    // the list can end up shorter than the node count.
                    if (scanInfo.Parse(packet))
                    {
                        scanDataList.Add(scanInfo);
                    }
                }

                // The address moves in bytes while the request counts words; e.g. a batch of 20
                // records of L bytes asks for 10L words and moves the address by 20L bytes.
                beginAddr +=ScanInfo.SCAN_NODE_INFO_LENGTH * (int)actualGetCount;
                remainCount -= actualGetCount;
            }

            return true;
        }

        /// <summary>
        /// Reads the module block for the selected slave. A 3-word probe at
        /// SCAN_MODULE_DATA_BEGIN_ADDR + 6 gives the slave id and size, and the id must match
        /// scanInfo.SlaveId. Then size + 6 bytes are read from that same address in pieces of at
        /// most 750 bytes, and scanModuleInfo.Parse receives all of them, including the 6-byte
        /// prefix.
        /// </summary>
        private bool ParseModuleScanData(ScanInfo scanInfo, ref ScanModuleInfo scanModuleInfo)
        {
            Log.Write(Level.Debug, "ParseModuleScanData");
            var beginAddr = 0 ;

            //先抓取資料前6 bytes，分別為從站SlaveId和資料總容量
            Ah.Set4254FuncParams(CommSetInfo.GetStationNo(), 1, 0, ECAT_SCAN_AREA, SCAN_MODULE_DATA_BEGIN_ADDR + 6, 3);
            byte[] data = Ah.Pack(null, 0, true);
            if (!SendThenReceive(data))
            {
                return false;
            }

            MemoryStream memoryStream = new MemoryStream(Ah.ResponseBlock.Data);
            BinaryReader reader =
                new BinaryReader(memoryStream);
            uint slaveId = reader.ReadUInt32();
            // The 6 added bytes count the id and size fields themselves, so a size of 1,000 makes
            // 1,006 bytes to read: one piece of 750 bytes (375 words) and one of 256 bytes (128
            // words).
            var mdpSize = (ushort)(reader.ReadUInt16() + 6);
            reader.Close();
            memoryStream.Close();
            if (scanInfo.SlaveId!= slaveId)
            {
                Log.Write(Level.Debug, $"掃描的從站SlaveId:{scanInfo.SlaveId}與封包回傳的SlaveId:{slaveId}不同");
                return false;
            }

            List<byte> temp = new List<byte>();
            while ((mdpSize - beginAddr) > 0)
            {
                int remainCount = mdpSize - beginAddr;
                if (remainCount>AH_MAX_DATA_BYTE_LENGTH)
                {
                    remainCount = AH_MAX_DATA_BYTE_LENGTH;
                }
                Ah.Set4254FuncParams(CommSetInfo.GetStationNo(), 1, 0, ECAT_SCAN_AREA, beginAddr + SCAN_MODULE_DATA_BEGIN_ADDR + 6, remainCount/2);

                data = Ah.Pack(null, 0, true);
                if (!SendThenReceive(data))
                {
                    // Read Scan data fail.
                    return false;
                }
                // Every piece must come back with exactly the requested number of bytes, or the
                // whole block is refused and scanModuleInfo is left unparsed.
                if (Ah.ResponseBlock.Data.Length != remainCount)
                {
                    // Invalid package length
                    return false;
                }

                temp.AddRange(Ah.ResponseBlock.Data);
                beginAddr += remainCount;
            }

            scanModuleInfo.Parse(temp.ToArray());

            return true;
        }
    }
}
