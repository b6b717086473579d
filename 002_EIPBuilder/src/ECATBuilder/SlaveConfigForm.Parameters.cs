/*
 * Drives two parts of a slave configuration form: the IO mapping symbols, which it can fill in
 * automatically or clear, and the monitored parameter objects of an EtherCAT module, which it can
 * list, add, delete, read from and write to the device. Every symbol edit and every parameter
 * deletion is wrapped in a pair of undo snapshots, the first pushed before the change and the
 * second after it. Device traffic always follows one sequence: CreateParaPacket builds fixed-size
 * records, a fresh ECATCommunication sends them with DownloadParameter, then ReceiveData polls the
 * reply. ReceiveData parses the status records, stores the returned values into ModuleEcat and
 * sets lastStatusOk. Callers must restart sw and zero total just before calling ReceiveData,
 * because its timeout check relies on both.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;
using Resource.Resx;
using Delta.PLC;
using Delta.IO;
using Delta.ESIPaser;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using ECATBuilder.Communication;
using DevExpress.XtraEditors.Repository;
using ECATBuilder.Properties;
using Delta.PLC.Common.Logger;
using System.Diagnostics;
using System.Runtime.InteropServices;
using EIPBuilder.NetworkNode;
using DevExpress.XtraEditors;
using EIPBuilder.Utility;

namespace ECATBuilder
{
    public partial class SlaveConfigForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Sent with ModuleId and IsRight in each undo snapshot pushed here, so the snapshot
        /// identifies the node and module being edited; -1 is its starting value.
        /// </summary>
        private int NodeId = -1;

        /// <summary>
        /// Starts at the CPU module id and is sent in each undo snapshot alongside NodeId.
        /// </summary>
        private int ModuleId = ModuleInfo.CPU_MOUDLE_ID;

        private bool IsNodeIdFirstAssign = true;

        public SlaveConfigForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// go to moudles tab, and highlight the slot position focused.
        /// </summary>
        /// <param name="slotIndex"></param>
        public void SwitchToModuleTabAndFocusSlot(uint slotIndex)
        {
            // The Modules tab is selected first so that the slot row about to be focused is on the
            // visible page.
            this.tabControl.SelectedTab = this.tabPage_Modules;

            // If no node's Tag is a SlotInfo with a matching SlotIndex, FirstOrDefault yields null
            // and null is assigned as the focused node.
            this.treeListSlot.FocusedNode = this.treeListSlot.Nodes.FirstOrDefault(x =>
                {
                    var slot = x.Tag as SlotInfo;
                    return slot != null && slot.SlotIndex == slotIndex;
                });
        }

        private void btn_autoFillSymbol_Click(object sender, EventArgs e)
        {
            BaseOperator optor = ProjectInfo.GetOperator();
            // The undo snapshot with true is taken before any symbol changes and the one with
            // false after them; an empty grid gets neither, so no empty undo step is recorded.
            if (this.IOMapping_TreeList.Nodes.Count > 0)
            {
                EcatUtility.UndoRedoMemonto.Push(optor.GetNetwork(),
                    this.NodeId, this.ModuleId, this.IsRight, true);
            }
            // Advances only when a symbol is truncated, so truncated symbols receive the suffixes
            // 000, 001, 002 and so on in row order.
            int index = 0;
            foreach (TreeListNode node in this.IOMapping_TreeList.Nodes)
            {
                // Only rows whose symbol is empty are filled, so symbols the user has already
                // typed are kept.
                if (string.IsNullOrEmpty(node.GetValue(IO_MAPPING_COL_SYMBOL).ToString()))
                {
                    string key = node.GetValue(IO_MAPPING_COL_KEY).ToString();

                    // The symbol is "_" + station address + "_" + entry name; for example, station
                    // 1001 and name "Out (1)" give "_1001_Out (1)".
                    string Symbol = "_"
                        + TagForIsp.IoMappingDic[key].StationAddress.ToString()
                        + "_" + TagForIsp.IoMappingDic[key].Name.ToString(); 
                    
                    // Each character other than an ASCII letter or digit turns into "_", so
                    // "_1001_Out (1)" becomes "_1001_Out__1_".
                    Symbol = System.Text.RegularExpressions.Regex.Replace(Symbol, "[^A-Za-z0-9]", "_", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                    
                    // Runs of underscores shrink to a single one, so "_1001_Out__1_" becomes
                    // "_1001_Out_1_".
                    while (Symbol.Contains("__"))
                    {
                        Symbol = Symbol.Replace("__", "_");
                    }
                    // Trailing underscores are removed, but at least one character is kept, so
                    // "_1001_Out_1_" ends as "_1001_Out_1".
                    while (Symbol.Length > 1 && Symbol.Right(1).Equals("_"))
                    {
                        Symbol = Symbol.Substring(0, Symbol.Length - 1);
                    }
                    // A symbol longer than 40 characters keeps its first 37 characters and gets
                    // the three-digit counter appended, which brings it to exactly 40; a
                    // 52-character symbol becomes its first 37 characters followed by "000".
                    if (Symbol.Length > 40)
                    {
                        Symbol = Symbol.Substring(0, 37) + index.ToString().PadLeft(3, '0');
                        index++;
                        Symbol = Symbol.TrimEnd('_');
                    }
                    
                    // When the dictionary update returns false, the row is blanked and a warning
                    // appears for that row only; the loop goes on with the remaining rows.
                    bool isAssigned = TagForIsp.UpdateSymbolIOMappingDic(key, Symbol);

                    if (!isAssigned)
                    {
                        XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("SlaveConfig", "ErrorSymbol"),
                            "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        node.SetValue(IO_MAPPING_COL_SYMBOL, "");
                        continue;
                    }

                    node.SetValue(IO_MAPPING_COL_SYMBOL, Symbol);
                }
            }
            if (this.IOMapping_TreeList.Nodes.Count > 0)
            {
                EcatUtility.UndoRedoMemonto.Push(optor.GetNetwork(),
                    this.NodeId, this.ModuleId, this.IsRight, false);
            }

            // Marks the project as changed after the whole pass, even when no row was filled.
            ProjectInfo.IsOperated = true;
        }

        private void btn_ClearSymbol_Click(object sender, EventArgs e)
        {   
            BaseOperator optor = ProjectInfo.GetOperator();
            if (this.IOMapping_TreeList.Nodes.Count > 0)
            {
                EcatUtility.UndoRedoMemonto.Push(optor.GetNetwork(),
                    this.NodeId, this.ModuleId, this.IsRight, true);
            }
            // Unlike auto-fill, every row is cleared, in the mapping dictionary and in the grid
            // alike, so the two stay in step.
            foreach (TreeListNode node in this.IOMapping_TreeList.Nodes)
            {
                string key = node.GetValue(IO_MAPPING_COL_KEY).ToString();
                TagForIsp.IoMappingDic[key].Symbol = string.Empty;
                node.SetValue(IO_MAPPING_COL_SYMBOL, "");
            }
            if (this.IOMapping_TreeList.Nodes.Count > 0)
            {
                EcatUtility.UndoRedoMemonto.Push(optor.GetNetwork(),
                    this.NodeId, this.ModuleId, this.IsRight, false);
            }

            ProjectInfo.IsOperated = true;
        }

        private void CreateParameterTreeList()
        {
            Log.Write(Level.INFO, "CreateParameterTreeList");

            // Upload, delete and download-all work on the monitor list, so they are enabled only
            // while that list has entries.
            if (ModuleEcat.GetObjectMonitorList().Count == 0)
            {
                btnParaUpload.Enabled = false;
                btnParaDelete.Enabled = false;
                btnParaDownloadAll.Enabled = false;
            }
            else
            {
                btnParaUpload.Enabled = true;
                btnParaDelete.Enabled = true;
                btnParaDownloadAll.Enabled = true;
            }

            // The tree is rebuilt from ModuleEcat each time, so it shows exactly what the module
            // currently holds.
            treeList_Parameter.ClearNodes();
            foreach (ModuleECAT.ObjParameter obj in ModuleEcat.GetObjectMonitorList())
            {
                uint index = obj.Index;
                uint subIndex = obj.SunIndex;
                string dataType = obj.DataType;
                // A blank value shows as "-", which the edit handler and download-all read as "no
                // value" and skip.
                string currValue = (String.IsNullOrWhiteSpace(obj.Value)) ? "-" : obj.Value;
                string paraName = obj.Name;
                string flags = obj.Flags;

                // The first column holds hex "index:sub-index" with the sub-index padded to three
                // digits, e.g. 0x6040 and 0x1A give "0x6040:01A"; other handlers split on ':' and
                // parse both halves as hex, and Tag holds the source object.
                treeList_Parameter.AppendNode(new object[] { "0x" + Convert.ToString(index, 16).ToUpper() + ":" + Convert.ToString(subIndex, 16).ToUpper().PadLeft(3, '0'),
                paraName, flags, dataType, currValue }, null).Tag = obj;

            }
        }

        private void bt_ParaAdd_Click(object sender, EventArgs e)
        {
            // Any wait form still open is closed before a new one is shown; the same pattern
            // recurs in each device operation below.
            if (this.splashScreenManager.IsSplashFormVisible)
                this.splashScreenManager.CloseWaitForm();
            this.splashScreenManager.ShowWaitForm();

            AddSlaveParameterForm addPara = new AddSlaveParameterForm();
            // The dialog gets the device description and the module, and the tree is rebuilt only
            // if the dialog returns OK.
            addPara.ParaAttach(DeviceIni, ModuleEcat);
            DialogResult dr = addPara.ShowDialog();
            this.splashScreenManager.CloseWaitForm();
            if (dr == DialogResult.OK)
            {
                CreateParameterTreeList();
            }
        }

        private void treeList_Parameter_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            Log.Write(Level.INFO, "");

            // The "-" placeholder, which every failure path below writes back into the cell, is
            // never sent to the device.
            string editValue = e.Value.ToString();
            string inputValue = editValue;
            if (editValue == "-")
            {
                Log.Write(Level.INFO, "Input data = - ");
                return;
            }

            Log.Write(Level.INFO, "Input data = " + editValue);

            string index = e.Node.GetValue(CURR_INDEX).ToString();
            // Reverses the key format of the first column, e.g. "0x6040:01A" gives index 0x6040
            // and sub-index 0x1A.
            uint lIndex = Convert.ToUInt32(index.Split(':')[0], 16);
            uint subIndex = Convert.ToUInt32(index.Split(':')[1], 16);

            Log.Write(Level.INFO, "index = " + lIndex.ToString() + ", subIndex = " + subIndex.ToString());

            string flags = e.Node.GetValue(CURR_FLAGS).ToString();
            // A read-only entry is reset to "-" in the grid and in ModuleEcat before the warning
            // is shown, so the rejected text is not kept.
            if (IsReadOnly(flags))
            {
                Log.Write(Level.INFO, "Input data is read-only");
                SetValueIntoParameter(e.Node, lIndex, subIndex, "-");
                XtraMessageBox.Show(MultiLanguage.GetString("ECATSlave", "ParaReadOnly"),
                    "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string dataType = e.Node.GetValue(CURR_DATATYPE).ToString();

            Log.Write(Level.INFO, "dataType = " + dataType);

            // copy of value array
            byte[] oValueArray = null;

            // Input that fails validation or conversion puts the cell back to "-" without
            // contacting the device.
            if (!ValidParaDataAndToByteArray(editValue, dataType, ref oValueArray))
            {
                SetValueIntoParameter(e.Node, lIndex, subIndex, "-");
                return;
            }

            if (this.splashScreenManager.IsSplashFormVisible)
                this.splashScreenManager.CloseWaitForm();
            this.splashScreenManager.ShowWaitForm();
            this.splashScreenManager.SetWaitFormDescription(MultiLanguage.GetString("ECATSlave", "Tran") + "...");

            ECATComm = new ECATBuilder.Communication.ECATCommunication();
            // Command 2 marks a write record, as in download-all; the read requests built in
            // CreateUploadParaData use 1.
            ushort command = 2;
            byte[] paraData = CreateParaPacket(lIndex, subIndex, dataType, command, oValueArray);

            string errorMessage = String.Empty;

            if (!ECATComm.DownloadParameter(paraData, ref errorMessage))
            {
                Log.Write(Level.INFO, "write para download fail");
                this.splashScreenManager.CloseWaitForm();
                SetValueIntoParameter(e.Node, lIndex, subIndex, "-");
                XtraMessageBox.Show(MultiLanguage.GetString("ECATSlave", "TransPara") + ": " + errorMessage,
                    "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Must come right after the download, because ReceiveData adds the elapsed time to
            // total to decide whether to poll again or report a timeout.
            sw.Restart();//开始计时
            total = 0;

            errorMessage = string.Empty;
            if (!ReceiveData(ref errorMessage))
            {
                Log.Write(Level.INFO, "read the write status fail");
                this.splashScreenManager.CloseWaitForm();
                SetValueIntoParameter(e.Node, lIndex, subIndex, "-");
                XtraMessageBox.Show(errorMessage, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            this.splashScreenManager.CloseWaitForm();
            // ReceiveData returns true even when it reports an error or a timeout, so lastStatusOk
            // is what separates a confirmed write from an unconfirmed one.
            if (!lastStatusOk)
            {
                Log.Write(Level.INFO, "write status not confirmed");
                SetValueIntoParameter(e.Node, lIndex, subIndex, "-");
                return;
            }
            // ReceiveData has already stored the value read back from the device; this overwrites
            // it with the text the user typed.
            this.ModuleEcat.InsertValue(lIndex, subIndex, inputValue);
        }

        private void bt_ParaDelete_Click(object sender, EventArgs e)
        {
            // Read before the confirmation prompt, so the row that gets deleted is the one that
            // had focus when the button was clicked.
            TreeListNode node = this.treeList_Parameter.FocusedNode;

            if (XtraMessageBox.Show(MultiLanguage.GetString("ECATSlave", "DeletePara"),
                MultiLanguage.GetString("Common", "WARNING") + "!",
                MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                BaseOperator optor = ProjectInfo.GetOperator();
                // Snapshot taken before removal; its partner is pushed only after the tree has
                // been rebuilt.
                EcatUtility.UndoRedoMemonto.Push(optor.GetNetwork(),
                    this.NodeId, this.ModuleId, this.IsRight, true);

                string index = node.GetValue(CURR_INDEX).ToString();
                uint lIndex = Convert.ToUInt32(index.Split(':')[0], 16);
                uint subIndex = Convert.ToUInt32(index.Split(':')[1], 16);

                ModuleEcat.RemoveObjectFromMonitor(lIndex, subIndex);

                ProjectInfo.IsOperated = true;

                CreateParameterTreeList();

                EcatUtility.UndoRedoMemonto.Push(optor.GetNetwork(),
                    this.NodeId, this.ModuleId, this.IsRight, false);
            }
        }


        /// <summary>
        /// Reads every monitored object: ParameterDownload sends one read request per object,
        /// ReceiveData stores the replies in ModuleEcat, and the tree is then rebuilt to show them.
        /// </summary>
        private void bt_ParaUpload_Click(object sender, EventArgs e)
        {
            Log.Write(Level.INFO, "bt_ParaUpload_Click");

            ECATComm = new ECATBuilder.Communication.ECATCommunication();

            if (this.splashScreenManager.IsSplashFormVisible)
                this.splashScreenManager.CloseWaitForm();
            this.splashScreenManager.ShowWaitForm();

            string errorMessage = String.Empty;

            if (!ParameterDownload(ref errorMessage))
            {
                this.splashScreenManager.CloseWaitForm();
                XtraMessageBox.Show(errorMessage, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            sw.Restart();//开始计时
            total = 0;

            errorMessage = string.Empty;
            if (!ReceiveData(ref errorMessage))
            {
                Log.Write(Level.INFO, "ReceiveData() fail");
                this.splashScreenManager.CloseWaitForm();
                XtraMessageBox.Show(errorMessage, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            this.splashScreenManager.CloseWaitForm();

            CreateParameterTreeList();
        }

        /// <summary>
        /// Polls the device reply and returns false only when the upload fails or its length is
        /// wrong; device-side errors and timeouts are shown here and still return true, leaving
        /// lastStatusOk false.
        /// </summary>
        private bool ReceiveData(ref string errorMsg)
        {
            Log.Write(Level.INFO, "ReceiveData");

            errorMsg = string.Empty;
            // Reset first so that a success from an earlier call does not carry over into this
            // one.
            lastStatusOk = false;

            // realData has no head
            byte[] realData = null; 
            ulong parameterNum = 0;
            if (!ECATComm.UploadParaData(ref realData, ref parameterNum, ref errorMsg))
            {
                Log.Write(Level.INFO, MultiLanguage.GetString("ECATSlave", "UploadPara") + ": " + errorMsg);
                errorMsg = MultiLanguage.GetString("ECATSlave", "UploadPara") + ": " + errorMsg;
                return false;
            }
            // The reply has to be a whole number of fixed-size records, because SeperateData
            // copies full-length chunks and would run past the end of a partial one.
            if (realData.Length % ECATCommunication.ONE_PARAMETER_DATA_LENGTH != 0)
            {
                errorMsg = "Data length is not correct";
                Log.Write(Level.INFO, MultiLanguage.GetString("ECATSlave", "ResolvePara") + ": " + errorMsg);
                errorMsg = MultiLanguage.GetString("ECATSlave", "ResolvePara") + ": " + errorMsg;
                return false;
            }
            Log.Write(Level.INFO, "parameterNum = " + parameterNum);

            // Besides returning the statuses, parsing writes each returned value (or "?") into
            // ModuleEcat.
            List<Tuple<ushort, uint, uint>> idList = UploadDataConvertToParaList(realData);

            // total builds up across the recursive polls below; callers must zero it before the
            // first call.
            total += sw.ElapsedMilliseconds;

            // Each tuple's first item is a record's status; any non-zero status means the batch
            // has not fully succeeded.
            if (idList.Exists(s => s.Item1 != 0))
            {
                Log.Write(Level.INFO, "total = " + total);
                // The time budget is 3000 ms per parameter. With no status equal to 1 inside the
                // budget, an error is reported; over budget, a timeout is reported; otherwise a
                // status 1 is treated as pending and the reply is polled again. For example, two
                // parameters give 6000 ms, so a status 1 at 1500 ms triggers another poll.
                if (!idList.Exists(s => s.Item1 == 1) &&
                   (total < ((int)parameterNum * 3000)))
                {
                    Log.Write(Level.INFO, "error");
                    XtraMessageBox.Show(MultiLanguage.GetString("Common", "ERROR"),
                        "ECAT Builder", MessageBoxButtons.OK);
                    return true;
                }
                else
                {
                    if (total > ((int)parameterNum * 3000))
                    {
                        Log.Write(Level.INFO, "timeout");
                        XtraMessageBox.Show(MultiLanguage.GetString("Common", "TIMEOUT"),
                            "ECAT Builder", MessageBoxButtons.OK);
                        return true;
                    }
                    else
                    {
                        Log.Write(Level.INFO, "no timeout, receive again!");
                        string tmpMsg = String.Empty;
                        sw.Restart();//开始计时
                        // sw is restarted but total is not, so later polls add their time on top
                        // of the earlier ones toward the same budget.
                        return ReceiveData(ref tmpMsg);
                    }
                }
            }
            else
            {
                Log.Write(Level.INFO, "all status = 0");
                // Also reached when the reply holds no records at all, because Exists finds
                // nothing in an empty list.
                lastStatusOk = true;
                XtraMessageBox.Show(MultiLanguage.GetString("Common", "SUCCESS"),
                    "ECAT Builder", MessageBoxButtons.OK);
            }

            return true;
        }

        private List<Tuple<ushort, uint, uint>> UploadDataConvertToParaList(byte[] realData)
        {
            List<Tuple<ushort, uint, uint>> statusList = new List<Tuple<UInt16, uint, uint>>();
            
            foreach (byte[] data in SeperateData(realData))
            {
                // Fields are read in this order: station address, index, sub-index as UInt32, then
                // 16 value bytes, then data type, command and status as UInt16. The multi-byte
                // fields are byte-swapped later, matching the reversal CreateParaPacket does
                // before writing.
                BinaryReader reader = new BinaryReader(new MemoryStream(data));
                uint stationAddress = reader.ReadUInt32();
                uint index = reader.ReadUInt32();
                uint subIndex = reader.ReadUInt32();
                byte[] value = reader.ReadBytes(16);
                ushort dataType = reader.ReadUInt16();
                ushort command = reader.ReadUInt16();
                ushort status = reader.ReadUInt16();
                statusList.Add(new Tuple<ushort, uint, uint>(status, index, subIndex));

                Log.Write(Level.INFO, "***   Parse rceive data   ***");
                Log.Write(Level.INFO, "nodeID = " + DataHandling.ReverseBytes(stationAddress));
                Log.Write(Level.INFO, "index = " + DataHandling.ReverseBytes(index));
                Log.Write(Level.INFO, "subIndex = " + DataHandling.ReverseBytes(subIndex));
                Log.Write(Level.INFO, "data = " + BitConverter.ToString(value));
                Log.Write(Level.INFO, "dataType = " + DataHandling.ReverseBytes(dataType));
                Log.Write(Level.INFO, "command = " + command);
                Log.Write(Level.INFO, "status = " + status);
                Log.Write(Level.INFO, "***   Parse rceive data   ***");

                // Only records with status 0 are decoded; any other status leaves str as "?", and
                // that is what gets stored.
                bool isSuccess = status == 0;

                int valueSize = 0;
                string str = "?";

                // Swapped back to host order so that InsertValue matches the index and sub-index
                // values held in the monitor list.
                index = DataHandling.ReverseBytes(index);
                subIndex = DataHandling.ReverseBytes(subIndex);
                if (isSuccess)
                {
                    dataType = DataHandling.ReverseBytes(dataType);
                    valueSize = Utility.GetByteDataLengthByDataType(dataType);
                    Log.Write(Level.INFO, " Utility.DataLengthByDataType(dataType): " + valueSize);
                    // Only data lengths of 1, 2, 4, 8 or 16 bytes are decoded; any other length
                    // leaves the value as "?".
                    switch (valueSize)
                    {
                        case 1:
                        case 2:
                        case 4:
                        case 8:
                        case 16:
                            {
                                // The first valueSize bytes are reordered for the hex string,
                                // except for data type 9, which keeps the received byte order.
                                byte[] tmpArray = Utility.ReverseByteArray(valueSize, value);
                                if (dataType == 9 /*STRING*/)
                                    tmpArray = value;
                                Log.Write(Level.INFO, "Utility.ReverseByteArray: " + BitConverter.ToString(tmpArray));
                                // Turns the bytes into a hex string with no separators, e.g. 12-34
                                // becomes "1234", which is then converted to decimal according to
                                // the type name.
                                str = BitConverter.ToString(tmpArray).Replace("-", "");
                                Log.Write(Level.INFO, "value: " + str);

                                string typeString = Utility.ConvertDatatypeFromUshortToString(dataType);
                                Log.Write(Level.INFO, " Utility.ConvertDatatypeFromUshortToString(dataType): " + typeString);

                                str = EcatUtility.HexStringtoDecString(str, typeString);
                                if (String.IsNullOrEmpty(str))
                                {
                                    Log.Write(Level.INFO, "HexDatatoDec() exception");
                                    str = "?";
                                }
                                Log.Write(Level.INFO, "Utility.HexDatatoDec: " + str);
                            }
                            break;
                    }
                }
                // Runs for every record, failed ones included, so ModuleEcat shows "?" for any
                // object the device did not return.
                this.ModuleEcat.InsertValue(index, subIndex, str);

            }
            return statusList;
        }

        /// <summary>
        /// Cuts the reply into consecutive chunks of ONE_PARAMETER_DATA_LENGTH bytes; the caller
        /// has already checked that the length divides evenly.
        /// </summary>
        private List<byte[]> SeperateData(byte[] realData)
        {
            List<byte[]> dataList = new List<byte[]>();
            int i = 0;
            while (i < realData.Length)
            {
                byte[] data = new byte[ECATCommunication.ONE_PARAMETER_DATA_LENGTH];
                Array.Copy(realData, i, data, 0, ECATCommunication.ONE_PARAMETER_DATA_LENGTH);
                dataList.Add(data);
                i += (int)ECATCommunication.ONE_PARAMETER_DATA_LENGTH;
            }
            return dataList;
        }


        /// <summary>
        /// Sends the read requests built from the monitor list, one record per monitored object,
        /// and adds the localized prefix to any error message.
        /// </summary>
        private bool ParameterDownload(ref string errorMsg)
        {
            errorMsg = string.Empty;
            byte[] paraData = CreateUploadParaData().ToArray();
            Log.Write(Level.INFO, "ParameterDownload() paraData = " + BitConverter.ToString(paraData));

            if (!ECATComm.DownloadParameter(paraData, ref errorMsg))
            {
                Log.Write(Level.INFO, MultiLanguage.GetString("ECATSlave", "DownloadPara") + ": " + errorMsg);
                errorMsg = MultiLanguage.GetString("ECATSlave", "DownloadPara") + ": " + errorMsg;
                return false;
            }

            return true;
        }

        private List<byte> CreateUploadParaData()
        {
            List<byte> packet = new List<byte>();
            foreach (ModuleECAT.ObjParameter obj in ModuleEcat.GetObjectMonitorList())
            {
                // A read request carries no value, so its 16 value bytes are all zero.
                int oValueSize = 16;
                uint index = obj.Index;
                uint subIndex = obj.SunIndex;
                string dataType = obj.DataType;
                ushort command = 1;
                byte[] oValueArray = new byte[oValueSize];
                packet = packet.Concat(CreateParaPacket(index, subIndex, dataType, command, oValueArray)).ToList();
            }
            return packet;
        }

        //generate data packet
        private byte[] CreateParaPacket(uint index, uint subIndex, string dataType, ushort command, byte[] valueArray)
        {
            // Record layout: station address, index and sub-index byte-reversed as UInt32, 16
            // value bytes, the byte-reversed type code from IsBaseDataType, then command, a
            // reserve of 1 and a status of 0, all three written without reversal.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);
            int oValueSize = 16;
            ushort reserve = 1;


            writer.Write(DataHandling.ReverseBytes(ModuleEcat.StationAddress.Value));
            writer.Write(DataHandling.ReverseBytes(index));
            writer.Write(DataHandling.ReverseBytes(subIndex));
            // Shorter arrays are padded with zeros and longer ones are cut to 16 bytes; if the
            // array is null, Array.Resize creates a new 16-byte array of zeros.
            Array.Resize(ref valueArray, oValueSize);
            writer.Write(valueArray);
            writer.Write(DataHandling.ReverseBytes(EcatUtility.IsBaseDataType(dataType)));
            writer.Write(command);
            writer.Write(reserve);
            ushort status = 0;
            writer.Write(status);

            writer.Close();
            stream.Close();

            // MemoryStream.ToArray still works after the stream has been closed, so the finished
            // record is returned intact.
            return stream.ToArray();
        }

        private void treeList_Parameter_AfterFocusNode(object sender, NodeEventArgs e)
        {
            GetParaFocusNode();
        }

        private void treeList_Parameter_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            GetParaFocusNode();
        }

        /// <summary>
        /// InitCmdNode follows the focused parameter row; it becomes null only when the tree does
        /// not have focus and has no nodes.
        /// </summary>
        private void GetParaFocusNode()
        {
            if (treeList_Parameter.HasFocus)
            {
                InitCmdNode = treeList_Parameter.FocusedNode;
            }
            else
            {
                if (treeList_Parameter.AllNodesCount == 0)
                    InitCmdNode = null;
                else
                    InitCmdNode = treeList_Parameter.FocusedNode;
            }
        }



        /// <summary>
        /// Measures the time from a download to each reply poll; ReceiveData adds that time to
        /// total.
        /// </summary>
        private Stopwatch sw = new Stopwatch();
        // Set by ReceiveData: true only when every status record of the last reply was 0.
        private bool lastStatusOk = false;
        /// <summary>
        /// Builds a single buffer of write records for every row that has a value, is not read-only
        /// and passes validation, sends it in one download, then polls the replies.
        /// </summary>
        private void btnParaDownloadAll_Click(object sender, EventArgs e)
        {
            Log.Write(Level.INFO, "btnParaDownloadAll_Click");
            List<byte> packet = new List<byte>();
            foreach (TreeListNode node in treeList_Parameter.Nodes)
            {
                string editValue = node.GetValue(CURR_VALUE).ToString();
                if (editValue == "-")
                {
                    Log.Write(Level.INFO, "Input data = - ");
                    continue;
                }

                string flags = node.GetValue(CURR_FLAGS).ToString();
                if (IsReadOnly(flags))
                {
                    Log.Write(Level.INFO, "Input data is readonly ");
                    continue;
                }

                Log.Write(Level.INFO, "Input data = " + editValue);

                string index = node.GetValue(CURR_INDEX).ToString();
                uint lIndex = Convert.ToUInt32(index.Split(':')[0], 16);
                uint subIndex = Convert.ToUInt32(index.Split(':')[1], 16);

                Log.Write(Level.INFO, "index = " + lIndex.ToString() + ", subIndex = " + subIndex.ToString());

                string dataType = node.GetValue(CURR_DATATYPE).ToString();
                Log.Write(Level.INFO, "dataType = " + dataType);
                // copy of value array
                byte[] valueArray = null;
                if (!ValidParaDataAndToByteArray(editValue, dataType, ref valueArray))
                {
                    // An invalid row is reset to "-" and left out of the buffer, while the
                    // remaining rows are still sent.
                    SetValueIntoParameter(node, lIndex, subIndex, "-");
                    continue;
                }

                ushort command = 2;
                packet = packet.Concat(CreateParaPacket(lIndex, subIndex, dataType, command, valueArray)).ToList();
            }

            // If nothing qualifies, the method returns before the wait form appears and without
            // contacting the device.
            if (packet.Count == 0)
            {
                return;
            }

            byte[] record = packet.ToArray();

            if (this.splashScreenManager.IsSplashFormVisible)
                this.splashScreenManager.CloseWaitForm();
            this.splashScreenManager.ShowWaitForm();
            this.splashScreenManager.SetWaitFormDescription(MultiLanguage.GetString("ECATSlave", "Tran") + "...");

            ECATComm = new ECATBuilder.Communication.ECATCommunication();

            string msg = string.Empty;
            if (!ECATComm.DownloadParameter(record, ref msg))
            {
                this.splashScreenManager.CloseWaitForm();
                Log.Write(Level.INFO, MultiLanguage.GetString("ECATSlave", "DownloadPara") + ": " + msg);
                XtraMessageBox.Show(MultiLanguage.GetString("ECATSlave", "DownloadPara") + ": " + msg, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // As in the single-cell write, the timer and total have to be reset right before
            // ReceiveData.
            sw.Restart();//开始计时
            total = 0;

            msg = string.Empty;
            if (!ReceiveData(ref msg))
            {
                Log.Write(Level.INFO, "ReceiveData() fail");
                this.splashScreenManager.CloseWaitForm();
                XtraMessageBox.Show(msg, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            this.splashScreenManager.CloseWaitForm();

            // lastStatusOk is not checked here; the rebuilt tree shows whatever ReceiveData stored
            // for each object, including "?" for records that failed.
            CreateParameterTreeList();
        }

        /// <summary>
        /// Check input data and convert input data string to byte array.
        /// </summary>
        /// <param name="value">input data.</param>
        /// <param name="dataType">data type</param>
        /// <param name="valueArray">input data array copy.</param>
        /// <returns>true if the input data is valid and converted.</returns>
        private bool ValidParaDataAndToByteArray(string value, string dataType, ref byte[] valueArray)
        {
            // Input the format check rejects never reaches conversion.
            if (!EcatUtility.CheckParameterInputData(value))
            {
                Log.Write(Level.INFO, "Input data format not match, data = " + value);
                return false;
            }

            bool isSignedDecimal = false;
            // Input that contains '#' loses its first three characters and gets "0x" in front, so
            // "16#FF" becomes "0xFF"; the flag passed on tells the converter to handle this form.
            if (value.Contains('#'))
            {
                Log.Write(Level.INFO, "value.Contains('#')");
                value = value.Substring(3);
                value = "0x" + value;
                isSignedDecimal = true;
            }

            // convert string to byte array
            valueArray = EcatUtility.ReverseByteArray(value, dataType, isSignedDecimal);
            // A null or empty result means conversion failed, and the caller then resets the cell
            // to "-".
            if (valueArray == null || valueArray.Length == 0)
            {
                Log.Write(Level.INFO, "Utility.ReverseByteArray(value, dataType) exception, value = " + value + ", dataType = " + dataType);
                return false;
            }

            Log.Write(Level.INFO, "valueArray = " + BitConverter.ToString(valueArray));

            return true;
        }

        /// <summary>
        /// Keeps the grid cell, the module's stored value and the project's changed flag in step
        /// with each other.
        /// </summary>
        private void SetValueIntoParameter(TreeListNode node, uint index, uint subIndex, string str)
        {
            node.SetValue(CURR_VALUE, str);
            this.ModuleEcat.InsertValue(index, subIndex, str);
            ProjectInfo.IsOperated = true;
        }

        private bool IsReadOnly(string flags)
        {
            // Flags that contain no '(' are treated as read-only.
            int offset = flags.IndexOf('(');
            if (offset == -1)
            {
                return true;
            }
            
            // Takes the second comma-separated field after the '(' and compares it
            // case-insensitively; for example, "(rw,RO,rw)" splits into "(rw", "RO", "rw)", so the
            // entry counts as read-only.
            if (flags.Substring(offset).Split(',')[1].ToLower() == "ro") 
            {
                return true;
            }

            return false;
        }

        private void treeList_Parameter_CustomNodeCellEdit(object sender, GetCustomNodeCellEditEventArgs e)
        {
        }
    }
}
