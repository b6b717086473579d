/*
 * Shows and edits an EtherCAT master's settings on three tabs: the general cycle time and a flag
 * that disables all slaves, the master's I/O mapping table with Excel export and import of symbols
 * and comments, and a slave parameter table that is written to and read back from the device. The
 * owner calls UpdateFocus first, because Reload and Save read the node object it stores; Reload
 * then refills whichever tab is selected. I/O mapping data lives in TagForIsp.IoMappingDic and
 * parameter values live on ModuleECAT objects found by station address, while the tree lists are
 * views rebuilt from them. Parameter traffic goes out as packed request buffers from
 * CreateParaPacket via ECATCommunication.DownloadParameter, and ReceiveData reads the replies,
 * stores the parsed values into the modules, and retries within a time budget set by the parameter
 * count. The shared fields sw and total carry that budget across retries, so every caller restarts
 * sw and zeroes total before calling ReceiveData.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using Infralution.Localization;
using Delta.PLC.Common.Logger;
using OfficeOpenXml;
using Delta.ESIPaser;

using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;

namespace ECATBuilder
{
    /// <summary>
    /// The form has no border and is built entirely by InitializeComponent; its public members
    /// UpdateFocus, Reload, Save, GetTabSelectedIndex and MasterIOMappingTreeList are what the
    /// owner uses to drive it.
    /// </summary>
    public class MasterConfigForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Replaced with a new instance by each handler that starts a parameter transfer;
        /// ParameterDownload and ReceiveData use whichever instance the calling handler last
        /// created.
        /// </summary>
        private ECATBuilder.Communication.ECATCommunication ECATComm;
        /// <summary>
        /// Set by UpdateFocus and used only to repaint the network diagram after the
        /// disable-all-slaves box changes.
        /// </summary>
        private EIPBuilder.NWForm NwForm;
        /// <summary>
        /// Holds CycleTimeUs, which the General tab shows and writes back; it is null until
        /// UpdateFocus runs.
        /// </summary>
        private NodeECAT NodeECAT;

        public MasterConfigForm()
        {
            InitializeComponent();
            // Replaces the splash manager built in InitializeComponent with one that has a null
            // parent form, so the 500 ms ClosingDelay set there does not apply to the instance
            // used by the parameter handlers.
            this.splashScreenManager = new SplashScreenManager(null, typeof(EIPBuilder.EIP.MyWaitForm), true, true);
        }

        public void UpdateFocus(EIPBuilder.NWForm nwForm, NodeECAT nodeECAT)
        {
            NwForm = nwForm;

            this.NodeECAT = nodeECAT;
            // When this text differs from the current one, comboBoxCycleTime_TextChanged fires,
            // writes the parsed value back into the same node and sets ProjectInfo.IsOperated.
            comboBoxCycleTime.Text = this.NodeECAT.CycleTimeUs.ToString();

            this.lb_ShowModelName.Text = EcatUtility.GetEcatMasterNameFromHwconfig();
        }

        /// <summary>
        /// Refreshes only the selected tab. It runs on tab switches, on form Load (the Load event
        /// is wired to tabControl_SelectedIndexChanged) and at the end of a successful import.
        /// </summary>
        public void Reload()
        {
            if (tabControl.SelectedTab == tabPage_General)
            {
                BaseOperator opt = ProjectInfo.GetOperator();

                comboBoxCycleTime.Text = this.NodeECAT.CycleTimeUs.ToString();

                // Setting Checked from code does not raise the MouseUp handler, so loading the
                // flag here does not write it back or show the warning.
                checkEditDisableSlaves.Checked = opt.GetNetwork().IsDisableAllStation;
            }
            else if (tabControl.SelectedTab == tabPage_IOMapping)
            {
                MasterIOMappingTreeList();
            }
            else if (tabControl.SelectedTab == tabPage_Para)
            {
                CreateParameterTreeList();
            }

        }

        private void tabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            Reload();
        }

        public int GetTabSelectedIndex()
        {
            // Tab indexes follow the order the pages are added to tabControl: 0 General, 1 I/O
            // mapping, 2 parameters.
            return tabControl.SelectedIndex;
        }

        public void Save()
        {
            // When called from a worker thread, the call is re-issued on the UI thread through
            // Invoke and the worker-thread call returns at once.
            if (tabControl.InvokeRequired)
            {
                this.Invoke((Action)(() =>
                {
                    Save();
                }
                ));
                return;
            }
            // Only the General tab has anything to store; on the other tabs Save does nothing.
            if (tabControl.SelectedTab == tabPage_General)
            {
                if (string.IsNullOrWhiteSpace(comboBoxCycleTime.Text))
                {
                    // A blank cycle time falls back to 2000.
                    this.NodeECAT.CycleTimeUs = 2000;
                }
                else
                {
                    // The text is parsed as an unsigned decimal number of microseconds into the
                    // node.
                    this.NodeECAT.CycleTimeUs = uint.Parse(comboBoxCycleTime.Text);
                }
            }
        }

        private void tabPage_Leave(object sender, EventArgs e)
        {
            // Wired only to the General page's Leave event, so switching away from that page
            // stores its cycle time.
            Save();
        }

        public void MasterIOMappingTreeList()
        {
            // Same UI-thread marshalling as Save, because the tree list may only be touched from
            // the thread that created it.
            if (treeList_MasterIOMapping.InvokeRequired)
            {
                this.Invoke((Action)(() =>
                {
                    MasterIOMappingTreeList();
                }
                ));
                return;
            }
            treeList_MasterIOMapping.Nodes.Clear();

            List<IOMappingInfo> ioMappingList = TagForIsp.IoMappingDic.Values.ToList();

            // RxPdo entries form the first block and are labelled "IN" by
            // CreateMasterIOMappingTreeList; OrderBy is stable, so entries with equal station
            // addresses keep the dictionary's enumeration order.
            var inlist = ioMappingList.Where(x => x.Type == PdoType.RxPdo).OrderBy(y => y.StationAddress).ToList();
            CreateMasterIOMappingTreeList(inlist);

            var outlist = ioMappingList.Where(x => x.Type == PdoType.TxPdo).OrderBy(y => y.StationAddress).ToList();
            // TxPdo entries follow as a second block; entries of any other PdoType are not shown.
            CreateMasterIOMappingTreeList(outlist);
        }

        private void CreateMasterIOMappingTreeList(List<IOMappingInfo> list)
        {
            if (treeList_MasterIOMapping.InvokeRequired)
            {
                this.Invoke((Action)(() =>
                {
                    CreateMasterIOMappingTreeList(list);
                }
                ));
                return;
            }
            // The bit offset restarts at 0 on each call, so the IN block and the OUT block each
            // count from zero. For bit lengths 16, 1 and 8 the offsets shown are 0, 16 and 17.
            int offset = 0;
            foreach (IOMappingInfo info in list)
            {
                // The display name has the form DeviceName[StationAddress].Name, the same form
                // that export writes and import compares against.
                string name = info.DeviceName + "[" + info.StationAddress + "]." + info.Name;
                string dataType = info.DataType;
                string channel = (info.Type == PdoType.RxPdo) ? "IN" : "OUT";

                // Entries with zero bits get no row and do not advance the offset.
                if (info.BitLen == 0) //remove input data = 0bit
                    continue;

                int size = info.BitLen;
                string symbol = info.Symbol;
                string comment = info.Comment;

                // The value order must match the column order set in InitializeComponent: name,
                // data type, offset, size, symbol, comment; a null parent makes each row a root
                // node.
                treeList_MasterIOMapping.AppendNode(new object[] { name, dataType, channel + ": " + offset.ToString(), size.ToString() + " bits", symbol, comment }, null);

                offset += size;
            }
        }


        private void treeList_MasterIOMapping_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
        {
            // Rows whose node Id is odd get a Gainsboro background, giving alternating row
            // shading.
            if (e.Node.Id % 2 != 0)
            {
                Brush bkBrush = Brushes.Gainsboro;
                e.Graphics.FillRectangle(bkBrush, e.Bounds);
            }
            (sender as TreeList).Painter.DefaultPaintHelper.DrawNodeCell(e);
            e.Handled = true;
        }

        private void textBox_CycTime_KeyPress(object sender, KeyPressEventArgs e)
        {
            char chr = e.KeyChar;
            // Only digit keys and control keys such as Backspace are let through; any other key is
            // swallowed.
            if(!char.IsDigit(chr) && !char.IsControl(chr))
            {
                e.Handled = true;
            }
        }

        private void comboBoxCycleTime_TextChanged(object sender, EventArgs e)
        {
            // The combo box uses HideTextEditor, so its text normally comes from one of the four
            // items loaded from resources rather than from typing. Every change is written to the
            // node and marks the project as modified.
            this.NodeECAT.CycleTimeUs = uint.Parse(this.comboBoxCycleTime.Text);

            EIPBuilder.Utility.ProjectInfo.IsOperated = true;
        }

        private void cultureManager1_UICultureChanged(CultureInfo newCulture)
        {
            var lang = CultureManager.ApplicationUICulture;
        }

        private void btnExport_Click(object sender, EventArgs e)
        {
            // Writes one worksheet named after the file, with a header row and then one row per
            // mapping entry: dictionary key, display name, symbol and comment.
            var saveFileDialog = new SaveFileDialog();
            saveFileDialog.Filter = "EtherCAT IO Mapping|*.xlsx";
            saveFileDialog.Title = Resource.Resx.Main.EXPORT_IO_MAPPING_FILE;

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                var fileInfo = new FileInfo(saveFileDialog.FileName);

                try
                {
                    if (File.Exists(saveFileDialog.FileName))
                    {
                        // An existing file is deleted first, so the package starts from an empty
                        // workbook instead of opening the old file's sheets.
                        File.Delete(saveFileDialog.FileName);
                    }

                    using (ExcelPackage xlPackage = new ExcelPackage(fileInfo))
                    {
                        xlPackage.Workbook.Worksheets.Add(Path.GetFileNameWithoutExtension(saveFileDialog.FileName));
                        var worksheet = xlPackage.Workbook.Worksheets[Path.GetFileNameWithoutExtension(saveFileDialog.FileName)];

                        worksheet.Cells["A1"].Value = "Key";
                        worksheet.Cells["B1"].Value = Resource.Resx.MasterConfigForm.NAME;
                        worksheet.Cells["C1"].Value = Resource.Resx.MasterConfigForm.SYMBOL;
                        worksheet.Cells["D1"].Value = Resource.Resx.MasterConfigForm.COMMENT;


                        // Both lists drop zero-bit entries and order IN before OUT by station
                        // address, matching the rows shown in the I/O mapping tree.
                        var inList = TagForIsp.IoMappingDic.Where(x => x.Value.Type == PdoType.RxPdo && x.Value.BitLen > 0).OrderBy(y => y.Value.StationAddress);
                        var outList = TagForIsp.IoMappingDic.Where(x => x.Value.Type == PdoType.TxPdo && x.Value.BitLen > 0).OrderBy(y => y.Value.StationAddress);

                        // Row 1 holds the headers, so data starts at row 2 and runs on
                        // continuously from the IN block into the OUT block.
                        int row = 2;
                        foreach (KeyValuePair<string, IOMappingInfo> pair in inList)
                        {
                            IOMappingInfo info = pair.Value;
                            var name = String.Format($"{info.DeviceName}[{info.StationAddress}].{info.Name}");

                            // The dictionary key goes in column A because import matches rows to
                            // mapping entries by this key alone.
                            worksheet.Cells[row, 1].Value = pair.Key;
                            worksheet.Cells[row, 2].Value = name;
                            worksheet.Cells[row, 3].Value = info.Symbol;
                            worksheet.Cells[row, 4].Value = info.Comment;

                            row++;
                        }
                        foreach (KeyValuePair<string, IOMappingInfo> pair in outList)
                        {
                            IOMappingInfo info = pair.Value;
                            var name = String.Format($"{info.DeviceName}[{info.StationAddress}].{info.Name}");

                            worksheet.Cells[row, 1].Value = pair.Key;
                            worksheet.Cells[row, 2].Value = name;
                            worksheet.Cells[row, 3].Value = info.Symbol;
                            worksheet.Cells[row, 4].Value = info.Comment;

                            row++;
                        }

                        xlPackage.Save();

                        string show = "/select, \"" + saveFileDialog.FileName + "\"";
                        // Opens Explorer with the saved file selected.
                        Process.Start("explorer.exe", show);
                    }
                }
                catch (IOException iex)
                {
                    // File access failures get a generic localized message; any other exception
                    // shows its own message.
                    XtraMessageBox.Show(Resource.Resx.Common.FILE_OPEN_EXCEPTION);
                }
                catch (Exception ex)
                {
                    XtraMessageBox.Show(ex.Message, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

#pragma warning disable IDE1006 // 命名樣式
        /// <summary>
        /// Checks the whole file before changing anything: exactly four columns, no repeated key,
        /// every key present in IoMappingDic, a display name matching the current one ignoring
        /// case, and every non-blank symbol passing CheckTagVariableRule and unique within the file
        /// ignoring case. Only after all checks pass are symbols and comments written, between two
        /// undo/redo snapshots.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
#pragma warning restore IDE1006 // 命名樣式
        {
            try
            {
                var openFileDialog = new OpenFileDialog();
                openFileDialog.Filter = "EtherCAT IO Mapping|*.xlsx";
                openFileDialog.Title = Resource.Resx.Main.IMPORT_IO_MAPPING_FILE;
                openFileDialog.Multiselect = false;

                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    var fileInfo = new FileInfo(openFileDialog.FileName);
                    var fileIoMappingDict = new Dictionary<string, (string name, string symbol, string comment)>();

                    ExcelPackage xlPackage = new ExcelPackage(fileInfo);
                    var worksheet = xlPackage.Workbook.Worksheets[1];

                    // A sheet reporting zero rows is rejected with the format error before any row
                    // is read.
                    if (worksheet.Dimension.Rows == 0)
                    {
                        throw new Exception(Resource.Resx.MasterConfigForm.FILE_FORMAT_ERROR);
                    }

                    var start = worksheet.Dimension.Start;
                    var end = worksheet.Dimension.End;

                    // Row 1 is taken as the header row. Because the column check sits inside the
                    // loop, a sheet with only a header row skips it and reaches the
                    // empty-dictionary return below.
                    for (int row = start.Row + 1; row <= end.Row; row++)
                    {
                        if (end.Column != 4)
                        {
                            throw new Exception(Resource.Resx.MasterConfigForm.FILE_FORMAT_ERROR);
                        }

                        // Cell Text gives the displayed text, so an empty cell yields an empty
                        // string; two rows with blank keys therefore count as duplicates.
                        string key = worksheet.Cells[row, 1].Text;
                        string name = worksheet.Cells[row, 2].Text;
                        string symbol = worksheet.Cells[row, 3].Text;
                        string comment = worksheet.Cells[row, 4].Text;

                        if (fileIoMappingDict.ContainsKey(key))
                        {
                            throw new Exception(Resource.Resx.MasterConfigForm.KEY_DUPLICATE);
                        }

                        var value = (name, symbol, comment);
                        fileIoMappingDict[key] = value;
                    }
                    //check (importInfo)和(既有資料)除了symbol之外，其他資料皆須相同
                    //check (importInfo)中symbol1 != symbol2
                    // 若check通過則將importInfo的symbol寫入既有資料中, 若不通過則丟exception
                    if (!fileIoMappingDict.Any())
                    {
                        // A file with no data rows changes nothing and shows no message.
                        return;
                    }

                    foreach (KeyValuePair<string, (string name, string symbol, string comment)> pair in fileIoMappingDict)
                    {
                        //檢查key是否都存在數組中
                        if (!TagForIsp.IoMappingDic.ContainsKey(pair.Key))
                        {
                            // One unknown key aborts the whole import through the catch-all
                            // message box.
                            throw new Exception(Resource.Resx.MasterConfigForm.NOT_EXIST_KEY);

                        }
                        // The current display name is rebuilt in the export format so a row can
                        // only change the entry it names.
                        var name = String.Format($"{TagForIsp.IoMappingDic[pair.Key].DeviceName}[{TagForIsp.IoMappingDic[pair.Key].StationAddress}].{TagForIsp.IoMappingDic[pair.Key].Name}");


                        //檢查name是否相同
                        if (!name.Equals(pair.Value.name, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception(Resource.Resx.MasterConfigForm.KEY_NAME_MISMATCH + ":" + pair.Value.name);
                        }

                        //檢查variable的規則
                        if (!String.IsNullOrWhiteSpace(pair.Value.symbol))
                        {
                            // Blank symbols skip both checks, so any number of rows may leave the
                            // symbol empty.
                            if (!DataHandling.CheckTagVariableRule(pair.Value.symbol))
                            {
                                throw new Exception(Resource.Resx.MasterConfigForm.SYMBOL_FORMAT_ERROR + ":" + pair.Value.symbol);
                            }
                            //重複的變數
                            if (fileIoMappingDict.Any(x => x.Value.symbol.Equals(pair.Value.symbol, StringComparison.OrdinalIgnoreCase) && x.Key != pair.Key))
                            {
                                // Only rows of the imported file are compared here.
                                throw new Exception(Resource.Resx.MasterConfigForm.SYMBOL_DUPLICATE + ":" + pair.Value.symbol);
                            }
                        }
                    }

                    foreach (KeyValuePair<string, IOMappingInfo> ex in TagForIsp.IoMappingDic)
                    {
                        // At the first mapping entry that the file does not mention, one warning
                        // is shown: Cancel ends the import with nothing changed, OK leaves the
                        // loop and goes on. Entries missing from the file keep their current
                        // symbol and comment.
                        if (!fileIoMappingDict.ContainsKey(ex.Key))
                        {

                            if (XtraMessageBox.Show(Resource.Resx.MasterConfigForm.NOT_EXIST_KEY_IN_CSV, "ECAT Builder", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.Cancel)
                            {
                                return;
                            }else
                            {
                                break;
                            }
                        }
                    }
                    //全部驗證OK才開始寫入
                    BaseOperator opt = ProjectInfo.GetOperator();
                    NodeInfo nodeInfo = opt.GetMasterNode();

                    // This snapshot with final flag true and the one after the writes with final
                    // flag false bracket the change for undo and redo.
                    EcatUtility.UndoRedoMemonto.Push(opt.GetNetwork(), nodeInfo.Id, nodeInfo.CpuModule.Id, true, true);


                    foreach (KeyValuePair<string, (string name, string symbol, string comment)> pair in fileIoMappingDict)
                    {
                        var name = String.Format($"{TagForIsp.IoMappingDic[pair.Key].DeviceName}[{TagForIsp.IoMappingDic[pair.Key].StationAddress}].{TagForIsp.IoMappingDic[pair.Key].Name}");

                        //檢查name是否相同
                        if (!name.Equals(pair.Value.name, StringComparison.OrdinalIgnoreCase))
                        {
                            throw new Exception(Resource.Resx.MasterConfigForm.KEY_NAME_MISMATCH + ":" + pair.Value.name);
                        }
                        //更新variable名稱
                        var result = TagForIsp.UpdateSymbolIOMappingDic(pair.Key, pair.Value.symbol);
                        // If the symbol update is refused, the import stops with a warning; rows
                        // written before it keep their new values, and the closing snapshot and
                        // the Reload are skipped.
                        if (!result)
                        {
                            XtraMessageBox.Show(Resource.Resx.SlaveConfig.ErrorSymbol, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                            return;
                        }
                        //comment不需要驗證
                        TagForIsp.IoMappingDic[pair.Key].Comment = pair.Value.comment;

                        // Marks the project as modified once a row has been written.
                        ProjectInfo.IsOperated = true;
                    }

                    EcatUtility.UndoRedoMemonto.Push(opt.GetNetwork(), nodeInfo.Id, nodeInfo.CpuModule.Id, true, false);

                    // The I/O mapping tab is the selected one here, so Reload rebuilds its tree
                    // with the new symbols and comments.
                    Reload();
                }
            }
            catch (IOException iex)
            {
                XtraMessageBox.Show(Resource.Resx.Common.FILE_OPEN_EXCEPTION);
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.Message, "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void checkEditDisableSlaves_MouseUp(object sender, MouseEventArgs e)
        {
            BaseOperator opt = ProjectInfo.GetOperator();
            // The checkbox state at mouse-up is written straight into the network; the warning
            // appears only when the flag is turned on.
            opt.GetNetwork().IsDisableAllStation = checkEditDisableSlaves.Checked;

            if (checkEditDisableSlaves.Checked == true)
            {
                XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATMsg", "WarningForDisableSlaves"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);

            }
            // Needs NwForm, so UpdateFocus must have run before the user can click the box.
            NwForm.GetNetworkDiagram().Repaint_View();

        }

        ///--------------------------------------------Configurator Start----------------------------------------

        private void CreateParameterTreeList()
        {
            Log.Write(Level.Info, "CreateParameterTreeList");
            List<SlaveParaInfo> slavesParaDataList = new List<SlaveParaInfo>();
            GetAllSlavesParaData(slavesParaDataList);

            // With no parameters at all, both transfer buttons are disabled, since there would be
            // nothing to send or read.
            if (slavesParaDataList.Count == 0)
            {
                btnParaUpload.Enabled = false;
                btnParaDownloadAll.Enabled = false;
            }
            else
            {
                btnParaUpload.Enabled = true;
                btnParaDownloadAll.Enabled = true;
            }

            // The tree is rebuilt from the module data each time, so values stored in modules by
            // ReceiveData appear here.
            treeList_Parameter.ClearNodes();
            foreach (var slave in slavesParaDataList)
            {
                var index = slave.Index;
                var subIndex = slave.SunIndex;
                var dataType = slave.DataType;
                var value = slave.Value;
                if (string.IsNullOrWhiteSpace(value))
                {
                    // An empty value is shown as "-", which both write paths treat as nothing to
                    // write.
                    value = "-";
                }
                var name = slave.Name;
                var flags = slave.Flags;
                // The station address is stored as a uint and later unboxed with a (uint) cast.
                // The index is shown as uppercase hex and the subindex as hex padded to three
                // digits: index 4096 with subindex 10 becomes "0x1000:00A", which Convert.ToUInt32
                // with base 16 parses back, prefix included.
                treeList_Parameter.AppendNode(new object[] { slave.StationAddress, "0x" + Convert.ToString(index, 16).ToUpper() + ":" + Convert.ToString(subIndex, 16).ToUpper().PadLeft(3, '0'), name, flags, dataType, value }, null);
            }
        }


        /// <summary>
        /// Appends to the list it is given, one entry per monitored object of every ModuleECAT on
        /// every non-master node, in node order.
        /// </summary>
        private void GetAllSlavesParaData(List<SlaveParaInfo> slavesParaDataList)
        {
            var network = ProjectInfo.GetOperator();
            foreach (var id in network.GetAllNodeId())
            {
                var node = network.GetNode(id);

                if (node.IsMaster)
                {
                    continue;
                }

                var moduleList = node.GetAllModuleList(true);

                foreach (var slave in moduleList)
                {
                    var slaveECAT = slave.ModuleBase as ModuleECAT;
                    // Modules that are not ModuleECAT have no object list and are skipped.
                    if (slaveECAT == null) continue;

                    uint StationAddress = slaveECAT.StationAddress.Value;

                    foreach (ModuleECAT.ObjParameter para in slaveECAT.GetObjectMonitorList())
                    {
                        var paraInfo = new SlaveParaInfo();
                        paraInfo.Index = para.Index;
                        paraInfo.SunIndex = para.SunIndex;
                        paraInfo.DataType = para.DataType;
                        paraInfo.Value = para.Value;
                        paraInfo.Name = para.Name;
                        paraInfo.Flags = para.Flags;
                        paraInfo.StationAddress = StationAddress;
                        slavesParaDataList.Add(paraInfo);
                    }
                }
            }
        }
        /// <summary>
        /// Column positions in treeList_Parameter, in the order the columns are added; the name
        /// column at position 2 has no constant because no handler reads it back.
        /// </summary>
        private static readonly int PARA_NODE_ID = 0;
        private static readonly int PARA_INDEX = 1;
        private static readonly int PARA_FLAG = 3;
        private static readonly int PARA_TYPE = 4;
        private static readonly int PARA_VALUE = 5;


        /// <summary>
        /// read value from tree list, and set to parameter
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void treeList_Parameter_CellValueChanged(object sender, DevExpress.XtraTreeList.CellValueChangedEventArgs e)
        {
            Log.Write(Level.Info, "treeList_Parameter_CellValueChanged");

            // Only the Value column allows editing, so this handler sees value edits. A value of
            // "-" sends nothing, which also makes it harmless to write "-" back into the cell on
            // the failure paths below.
            var value = e.Value.ToString();
            var valueOri = value;

            if (value == "-")     // 輸入值為 "-"
            {
                Log.Write(Level.Info, "Input data = - ");
            }
            else
            {


                Log.Write(Level.Info, "Input data = " + value);

                // "0x1000:00A" splits into "0x1000" and "00A", which parse to 4096 and 10.
                var indexSubindex = e.Node.GetValue(PARA_INDEX).ToString();

                var index = Convert.ToUInt32(indexSubindex.Split(':')[0], 16); //Index
                var subIndex = Convert.ToUInt32(indexSubindex.Split(':')[1], 16); //SubIndex

                Log.Write(Level.Info, "index = " + index + ", subIndex = " + subIndex);

                var flags = e.Node.GetValue(PARA_FLAG).ToString();    // check the property is read-only or not

                if (IsReadOnly(flags))     // the property is read-only, do not write
                {
                    Log.Write(Level.Info, "Input data is read-only");
                    // A read-only object is not sent; its cell and module value are reset to "-"
                    // before the message is shown.
                    SetValueIntoParameter(e.Node, (uint)e.Node.GetValue(PARA_NODE_ID), index, subIndex, "-");

                    XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATSlave", "ParaReadOnly"),
                                        "ECAT Builder",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Exclamation);
                    return;
                }

                var dataType = e.Node.GetValue(PARA_TYPE).ToString();

                Log.Write(Level.Info, "dataType = " + dataType);

                byte[] valueArray = null;

                // Invalid input is reset to "-" without a message beyond what the log records.
                if (!ValidParaDataAndToByteArray(value, dataType, out valueArray))
                {
                    SetValueIntoParameter(e.Node, (uint)e.Node.GetValue(PARA_NODE_ID), index, subIndex, "-");

                    return;
                }

                splashScreenManager.ShowWaitForm();
                splashScreenManager.SetWaitFormDescription(Resource.Resx.MultiLanguage.GetString("ECATSlave", "Tran") + "...");

                ECATComm = new ECATBuilder.Communication.ECATCommunication();

                // The same command value is used by download-all; the read path uses 1.
                ushort command = 2;

                byte[] paraPacket = CreateParaPacket((uint)e.Node.GetValue(PARA_NODE_ID), index, subIndex, dataType, command, valueArray);
                var errorMsg = string.Empty;

                if (!ECATComm.DownloadParameter(paraPacket, ref errorMsg))
                {
                    Log.Write(Level.Info, "write para download fail");
                    splashScreenManager.CloseWaitForm();

                    SetValueIntoParameter(e.Node, (uint)e.Node.GetValue(PARA_NODE_ID), index, subIndex, "-");

                    XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATSlave","TransPara") + ": " + errorMsg,
                                        "ECAT Builder",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);

                    return;
                }

                // Restarting the stopwatch and zeroing total starts ReceiveData's time budget for
                // this single-parameter write.
                sw.Restart();
                total = 0;
                errorMsg = string.Empty;
                if (!ReceiveData(ref errorMsg))
                {
                    Log.Write(Level.Info, "read the write status fail");
                    splashScreenManager.CloseWaitForm();

                    SetValueIntoParameter(e.Node, (uint)e.Node.GetValue(PARA_NODE_ID), index, subIndex, "-");

                    XtraMessageBox.Show(errorMsg,
                                        "ECAT Builder",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);

                    return;
                }

                splashScreenManager.CloseWaitForm();

                var module = EcatUtility.GetModuleECATFromStationAddress((uint)e.Node.GetValue(PARA_NODE_ID));
                // On success the module keeps the text as the user typed it, not the converted
                // bytes.
                module.InsertValue(index, subIndex, valueOri);
            }
        }

        private void btnParaDownloadAll_Click(object sender, EventArgs e)
        {
            // Collects one write packet per row into a single buffer and sends it in one transfer,
            // then reads the replies and rebuilds the tree from the module values.
            Log.Write(Level.Info, "btnParaDownloadAll_Click");

            var paraData = new List<Byte>();

            foreach (TreeListNode node in treeList_Parameter.Nodes)
            {
                var value = node.GetValue(PARA_VALUE).ToString();

                // Rows showing "-", read-only rows and rows whose value fails validation are left
                // out; a failing row is also reset to "-".
                if (value == "-") // 輸入值為 "-"
                {
                    Log.Write(Level.Info, "Input data = - ");
                    continue;
                }

                var flags = node.GetValue(PARA_FLAG).ToString();

                if (IsReadOnly(flags))
                {
                    Log.Write(Level.Info, "Input data is readonly ");
                    continue;
                }

                Log.Write(Level.Info, "Input data = " + value);

                var indexSubindex = node.GetValue(PARA_INDEX).ToString();

                var index = Convert.ToUInt32(indexSubindex.Split(':')[0], 16); //Index
                var subIndex = Convert.ToUInt32(indexSubindex.Split(':')[1], 16); //SubIndex

                Log.Write(Level.Info, "index = " + index + ", subIndex = " + subIndex);

                var dataType = node.GetValue(PARA_TYPE).ToString();

                Log.Write(Level.Info, "dataType = " + dataType);

                byte[] valueArray = null;
                if (!ValidParaDataAndToByteArray(value, dataType, out valueArray))
                {
                    SetValueIntoParameter(node, (uint)node.GetValue(PARA_NODE_ID), index, subIndex, "-");

                    continue;
                }

                ushort command = 2;
                // Packets are appended in tree order, so the buffer is a run of fixed-layout
                // packets with no separator or count.
                paraData = paraData.Concat(CreateParaPacket((uint)node.GetValue(PARA_NODE_ID), index, subIndex, dataType, command, valueArray)).ToList();
            }
            if (paraData.Count == 0)
            {
                // When no row qualifies, nothing is sent and no message is shown.
                return;
            }

            byte[] packetData = paraData.ToArray();

            splashScreenManager.ShowWaitForm();
            splashScreenManager.SetWaitFormDescription(Resource.Resx.MultiLanguage.GetString("ECATSlave", "Tran") + "...");

            ECATComm = new ECATBuilder.Communication.ECATCommunication();

            var errorMsg = string.Empty;

            if (!ECATComm.DownloadParameter(packetData, ref errorMsg))
            {
                splashScreenManager.CloseWaitForm();
                Log.Write(Level.Info, Resource.Resx.MultiLanguage.GetString("ECATSlave","DownloadPara") + ": " + errorMsg);
                XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATSlave", "DownloadPara") + ": " + errorMsg,
                                    "ECAT Builder",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                return;
            }
            sw.Restart();
            total = 0;
            errorMsg = string.Empty;
            if (!ReceiveData(ref errorMsg))
            {
                Log.Write(Level.Info, "ReceiveData() fail");
                splashScreenManager.CloseWaitForm();
                XtraMessageBox.Show(errorMsg,
                                    "ECAT Builder",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                // The tree is rebuilt even on failure, because ReceiveData stores parsed values
                // into the modules before it checks statuses.
                CreateParameterTreeList();
                return;
            }
            splashScreenManager.CloseWaitForm();

            CreateParameterTreeList();
        }

        private void btnParaUpload_Click(object sender, EventArgs e)
        {
            // Sends a read request for every row of the parameter tree, then ReceiveData stores
            // each returned value into its module and the tree is rebuilt from them.
            Log.Write(Level.Info, "btnParaUpload_Click");

            // ParameterDownload uses this field, so the new instance must exist before it is
            // called.
            ECATComm = new ECATBuilder.Communication.ECATCommunication();

            splashScreenManager.ShowWaitForm();

            var errorMsg = string.Empty;

            if(!ParameterDownload(ref errorMsg))
            {
                splashScreenManager.CloseWaitForm();
                XtraMessageBox.Show(errorMsg,
                                    "ECAT Builder",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                return;
            }

            sw.Restart();
            total = 0;
            errorMsg = string.Empty;
            if (!ReceiveData(ref errorMsg))
            {
                Log.Write(Level.Info, "ReceiveData() fail");
                splashScreenManager.CloseWaitForm();
                XtraMessageBox.Show(errorMsg,
                                    "ECAT Builder",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                // As in download-all, rebuilding after a failed read shows whatever values were
                // stored before the failure was detected.
                CreateParameterTreeList();
                return;
            }

            splashScreenManager.CloseWaitForm();

            CreateParameterTreeList();
        }

        

        

        /// <summary>
        /// Sends the read-request buffer for every tree row and turns a transfer failure into a
        /// localized message that the caller shows.
        /// </summary>
        private bool ParameterDownload(ref string errorMsg)
        {
            errorMsg = string.Empty;

            var packet = CreateUploadParaData();

            byte[] packetData = packet.ToArray();

            if(!ECATComm.DownloadParameter(packetData, ref errorMsg))
            {
                Log.Write(Level.Info, Resource.Resx.MultiLanguage.GetString("ECATSlave", "DownloadPara") + ": " + errorMsg);
                errorMsg = Resource.Resx.MultiLanguage.GetString("ECATSlave", "DownloadPara") + ": " + errorMsg;
                return false;
            }
            return true;
        }

        /// <summary>
        /// 將tree list上的參數資訊變成byte list(封包)格式
        /// </summary>
        /// <returns></returns>
        private List<byte> CreateUploadParaData()
        {
            // Every row contributes one request, including read-only rows and rows showing "-",
            // unlike download-all, which skips them.
            List<byte> paraData = new List<byte>();
            foreach (TreeListNode node in treeList_Parameter.Nodes)
            {
                const int BYTE_ARRAY_LENGTH = 16; //Byte array length固定16B
                var indexSubindex = node.GetValue(PARA_INDEX).ToString();

                var index = Convert.ToUInt32(indexSubindex.Split(':')[0], 16); //Index
                var subIndex = Convert.ToUInt32(indexSubindex.Split(':')[1], 16); //SubIndex

                Log.Write(Level.Info, "index = " + index + ", subIndex = " + subIndex);

                var dataType = node.GetValue(PARA_TYPE).ToString();

                Log.Write(Level.Info, "dataType = " + dataType);

                //upload   =>  Master read slave's parameter
                ushort command = 1;

                // The value field of a read request is all zero bytes.
                byte[] valueArray = new byte[BYTE_ARRAY_LENGTH];

                paraData = paraData.Concat(CreateParaPacket((uint)node.GetValue(PARA_NODE_ID), index, subIndex, dataType, command, valueArray)).ToList();
            }
            return paraData;
        }

        /// <summary>
        /// Verify parameter's value format is currently.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="dataType"></param>
        /// <returns></returns>
        private bool ValidParaDataAndToByteArray(string value, string dataType, out byte[] valueArray)
        {
            // Format rules live in EcatUtility.CheckParameterInputData; failing input gives a null
            // array and false.
            if (!EcatUtility.CheckParameterInputData(value))     // check value format
            {
                Log.Write(Level.Info, "Input data format not match, data = " + value);
                valueArray = null;
                return false;
            }

            bool hasSharp = false;
            if (value.Contains('#')) //format:   16#00
            {
                Log.Write(Level.Info, "value.Contains('#')");
                // A value containing '#' loses its first three characters and gains "0x": "16#FF"
                // becomes "0xFF", and hasSharp tells the converter the value came in that form.
                value = value.Substring(3);
                value = "0x" + value;
                hasSharp = true;
            }

            // The converter turns the text into bytes for the given data type; a null or empty
            // result counts as invalid.
            valueArray = EcatUtility.ReverseByteArray(value, dataType, hasSharp);

            if (valueArray == null || valueArray.Length == 0)
            {
                Log.Write(Level.Info, "Utility.ReverseByteArray(value, dataType) exception, value = " + value + ", dataType = " + dataType);
                return false;
            }

            Log.Write(Level.Info, "valueArray = " + BitConverter.ToString(valueArray));
            return true;
        }

        private void SetValueIntoParameter(TreeListNode node, uint stationAddress, uint index, uint subIndex, string str)
        {
            // The module is found by the station address from the row's first column.
            ModuleECAT module = EcatUtility.GetModuleECATFromStationAddress(stationAddress);
            
            // Tree cell and module store are updated together so a rebuilt tree shows the same
            // text, and the project is marked as modified.
            node.SetValue(PARA_VALUE, str);
            module.InsertValue(index, subIndex, str);

            EIPBuilder.Utility.ProjectInfo.IsOperated = true;
        }

        private byte[] CreateParaPacket(uint stationAddress, uint index, uint subIndex, string dataType, ushort command, byte[] valueArray)
        {
            // Packet layout, in order: station address, index and subindex, each written after
            // DataHandling.ReverseBytes; 16 value bytes; the IsBaseDataType result passed through
            // ReverseBytes; the command as a ushort; a constant ushort 1; and a reserved ushort 0.
            MemoryStream stream = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(stream);

            const int BYTE_ARRAY_LENGTH = 16; //Byte array length固定16B

            ushort constVariableSAdress = 1;

            writer.Write(EIPBuilder.Utility.DataHandling.ReverseBytes(stationAddress));
            writer.Write(EIPBuilder.Utility.DataHandling.ReverseBytes(index));
            writer.Write(EIPBuilder.Utility.DataHandling.ReverseBytes(subIndex));
            // Array.Resize pads shorter arrays with zero bytes, cuts longer ones to 16 bytes, and
            // creates a zeroed 16-byte array when given null.
            Array.Resize(ref valueArray, BYTE_ARRAY_LENGTH);
            writer.Write(valueArray);
            writer.Write(EIPBuilder.Utility.DataHandling.ReverseBytes(EcatUtility.IsBaseDataType(dataType)));//if it isn't base data type, the value set Array type
            writer.Write(command);
            writer.Write(constVariableSAdress);
            ushort reserved1 = 0;
            writer.Write(reserved1);
            writer.Close();
            stream.Close();
            // MemoryStream.ToArray still works after the stream is closed, so the bytes are read
            // out last.
            return stream.ToArray();
        }

        /// <summary>
        /// Milliseconds accumulated across ReceiveData and its retries; callers zero it before the
        /// first call.
        /// </summary>
        private long total = 0;
        /// <summary>
        /// read response value
        /// </summary>
        /// <returns></returns>
        private bool ReceiveData(ref string errorMsg)
        {
            // Reads the reply buffer, checks that it splits into whole records, stores every
            // record's value into its module, and then decides by status whether to report
            // success, fail or read again.
            Log.Write(Level.Info, "ReceiveData");

            errorMsg = string.Empty;


            byte[] realData = null;
            ulong changeTotalLengthParaCount = 0;

            // The read also returns changeTotalLengthParaCount, which sets the time budget below.
            if (!ECATComm.UploadParaData(ref realData, ref changeTotalLengthParaCount, ref errorMsg))
            {
                Log.Write(Level.Info, Resource.Resx.MultiLanguage.GetString("ECATSlave","UploadPara") + ": " + errorMsg);
                errorMsg = Resource.Resx.MultiLanguage.GetString("ECATSlave", "UploadPara") + ": " + errorMsg;
                return false;
            }

            var dataLength = Communication.ECATCommunication.ONE_PARAMETER_DATA_LENGTH;
            // A length that is not a whole number of records is rejected before SeperateData
            // copies fixed-size chunks.
            if (realData.Length % dataLength != 0)
            {
                errorMsg = "Data length is not correct";
                Log.Write(Level.Info, Resource.Resx.MultiLanguage.GetString("ECATSlave", "ResolvePara") + ": " + errorMsg);
                errorMsg = Resource.Resx.MultiLanguage.GetString("ECATSlave", "ResolvePara") + ": " + errorMsg;
                return false;
            }

            Log.Write(Level.Info, "parameterNum = " + changeTotalLengthParaCount);

            // Values are stored into the modules here, before any status is checked, so a failing
            // read may still leave some new values behind.
            var resultStatus = UploadDataConvertToParaList(realData);
            // sw is restarted before each retry, so each pass adds only its own elapsed time to
            // total.
            total += sw.ElapsedMilliseconds;

            //存在status!=0
            if (resultStatus.Exists(s => s.Item1 != 0))
            {
                // The budget is changeTotalLengthParaCount times 3000 ms; with a count of 4 it is
                // 12000. No status 1 and still under budget gives the ERROR message; over budget
                // gives TIMEOUT; otherwise, for example some status 1 after 500 ms, the data is
                // read again.
                Log.Write(Level.Info, "total = " + total);
                //上傳值等於0, 回應封包總數小於計數逾時 => 上傳值逾時
                if (!resultStatus.Exists(s => s.Item1 == 1) && total < ((int)changeTotalLengthParaCount * 3000))
                {
                    Log.Write(Level.Info, "timeout");
                    errorMsg = Resource.Resx.MultiLanguage.GetString("Common", "ERROR");
                    // These branches return false with the message in errorMsg, so callers run
                    // their own failure handling and show it.
                    return false;
                }
                if (total > ((int)changeTotalLengthParaCount * 3000))
                {
                    Log.Write(Level.Info, "timeout");
                    errorMsg = Resource.Resx.MultiLanguage.GetString("Common", "TIMEOUT");
                    return false;
                }
                else
                {
                    Log.Write(Level.Info, "no timeout, receive again!");
                    sw.Restart();
                    // The retry passes the caller's error string, so an error text from the re-read
                    // reaches the caller's errorMsg.
                    return ReceiveData(ref errorMsg);
                }

            }
            else //all status = 0
            {
                Log.Write(Level.Info, "all status = 0");
                // Success is announced here, on whichever pass finds every status zero.
                XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("Common", "SUCCESS"), "ECAT Builder", MessageBoxButtons.OK);
            }


            return true;
        }

        /// <summary>
        /// Returns one (status, index, subindex) tuple per record, in record order. The tuple's
        /// index and subindex are the raw values read before the ReverseBytes calls below.
        /// </summary>
        private List<Tuple<ushort, uint, uint>> UploadDataConvertToParaList(byte[] realData)
        {
            var resultList = new List<Tuple<ushort, uint, uint>>();

            List<byte[]> separateData = SeperateData(realData);

            foreach (var item in separateData)
            {
                // Each record is read as three uints, 16 data bytes and three ushorts, 34 bytes in
                // all; any bytes after them in the record are not read.
                System.IO.BinaryReader br = new BinaryReader(new MemoryStream(item));
                uint stationAddress = br.ReadUInt32();
                uint index = br.ReadUInt32();
                uint subIndex = br.ReadUInt32();
                byte[] data = br.ReadBytes(16);
                ushort dataType = br.ReadUInt16();
                ushort command = br.ReadUInt16();
                ushort status = br.ReadUInt16();

                resultList.Add(new Tuple<ushort, uint, uint>(status, index, subIndex));

                Log.Write(Level.Info, "***   Parse rceive data   ***");
                Log.Write(Level.Info, "stationAddress = " + EIPBuilder.Utility.DataHandling.ReverseBytes(stationAddress));
                Log.Write(Level.Info, "index = " + EIPBuilder.Utility.DataHandling.ReverseBytes(index));
                Log.Write(Level.Info, "subIndex = " + EIPBuilder.Utility.DataHandling.ReverseBytes(subIndex));
                Log.Write(Level.Info, "data = " + BitConverter.ToString(data));
                Log.Write(Level.Info, "dataType = " + dataType);
                Log.Write(Level.Info, "command = " + command);
                Log.Write(Level.Info, "status = " + status);
                Log.Write(Level.Info, "***   Parse rceive data   ***");

                // Only records with status 0 are decoded; every other record stores "?" into its
                // module.
                int needInsertValue = 0; // 0 = NO, 1 = YES
                if (status == 0)
                {
                    needInsertValue = 1;
                }

                var dataLength = 0;
                var value = "?";
                stationAddress = EIPBuilder.Utility.DataHandling.ReverseBytes(stationAddress);
                index = EIPBuilder.Utility.DataHandling.ReverseBytes(index);
                subIndex = EIPBuilder.Utility.DataHandling.ReverseBytes(subIndex);
                if (needInsertValue == 1)
                {
                    // The data type is passed through ReverseBytes only on the decode path, so the
                    // logged dataType above is the raw value.
                    dataType = EIPBuilder.Utility.DataHandling.ReverseBytes(dataType);
                    dataLength = Delta.ESIPaser.Utility.GetByteDataLengthByDataType(dataType);
                    Log.Write(Level.Info, " Utility.DataLengthByDataType(dataType): " + dataLength);
                    // Byte lengths of 1, 2, 4, 8 or 16 are decoded; 0 or any other length leaves
                    // the value as "?".
                    switch (dataLength)
                    {
                        case 0:
                            break;
                        case 1:
                        case 2:
                        case 4:
                        case 8:
                        case 16:
                            byte[] dataCut = Delta.ESIPaser.Utility.ReverseByteArray(dataLength, data);

                            // Data type 9 keeps all 16 received bytes in their received order
                            // instead of the shortened, reordered slice.
                            if (dataType == 9)
                            {
                                dataCut = data;
                            }

                            Log.Write(Level.Info, "Utility.ReverseByteArray: " + BitConverter.ToString(dataCut));

                            // The bytes become a hex string without dashes, so {0x01, 0x2C} gives
                            // "012C", which is then converted to decimal text by type name.
                            value = BitConverter.ToString(dataCut).Replace("-", "");

                            Log.Write(Level.Info, "value: " + value);

                            var dataTypeName = Delta.ESIPaser.Utility.ConvertDatatypeFromUshortToString(dataType);
                            Log.Write(Level.Info, " Utility.ConvertDatatypeFromUshortToString(dataType): " + dataTypeName);
                            value = EcatUtility.HexStringtoDecString(value, dataTypeName);
                            if (string.IsNullOrEmpty(value))
                            {
                                Log.Write(Level.Info, "HexDatatoDec() exception");
                                // A failed conversion stores "?" rather than an empty value.
                                value = "?";
                            }

                            Log.Write(Level.Info, "Utility.HexDatatoDec: " + value);
                            break;
                    }
                }
                var module = EcatUtility.GetModuleECATFromStationAddress(stationAddress);
                // The module is looked up by the reversed station address and gets the value
                // whatever the status, "?" included.
                module.InsertValue(index, subIndex, value);
            }
            return resultList;
        }
        /// <summary>
        /// 切分封包
        /// </summary>
        /// <param name="realData"></param>
        /// <returns></returns>
        private List<byte[]> SeperateData(byte[] realData)
        {
            // Cuts the buffer into consecutive records of ONE_PARAMETER_DATA_LENGTH bytes; with
            // three records the chunks start at 0, L and 2L. ReceiveData has already checked that
            // the length is a whole multiple.
            List<byte[]> separateData = new List<byte[]>();
            long startIndex = 0;

            while (startIndex < realData.Length)
            {
                byte[] item = new byte[Communication.ECATCommunication.ONE_PARAMETER_DATA_LENGTH];
                Array.Copy(realData, startIndex, item, 0, Communication.ECATCommunication.ONE_PARAMETER_DATA_LENGTH);
                separateData.Add(item);
                startIndex += Communication.ECATCommunication.ONE_PARAMETER_DATA_LENGTH;
            }
            return separateData;
        }

        bool IsReadOnly(string flags)
        {
            // Flags with no '(' count as read-only.
            int startIndex = flags.IndexOf('(');
            if (startIndex == -1)
            {
                return true;
            }
            else
            {
                // From the '(' onward the text is split on commas and field 1 is compared
                // case-insensitively with "ro": "(A,RO,B)" gives "RO" and is read-only, "(A,RW,B)"
                // is writable.
                if (flags.Substring(startIndex).Split(',')[1].ToLower() == "ro")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Shared with every handler that calls ReceiveData; each one restarts it together with
        /// zeroing total.
        /// </summary>
        private Stopwatch sw = new Stopwatch();

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// The components container owns cultureManager1, which was created with it, so disposing
        /// the container also disposes the culture manager.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Beyond layout, this wires the behaviour the handlers rely on: form Load runs
        /// tabControl_SelectedIndexChanged so the first view is filled; the General page's Leave
        /// runs Save; in the parameter tree only the Value column allows editing; the cycle-time
        /// combo box hides its text editor and offers four resource items; and the splash manager
        /// gets a 500 ms closing delay.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MasterConfigForm));
            this.tabPage_IOMapping = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.treeList_MasterIOMapping = new DevExpress.XtraTreeList.TreeList();
            this.treeList_Name = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_Datatype = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_Offset = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_Size = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_Symbol = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_Comment = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.lb_Variable = new System.Windows.Forms.Label();
            this.tableLayoutPanel6 = new System.Windows.Forms.TableLayoutPanel();
            this.btnImport = new DevExpress.XtraEditors.SimpleButton();
            this.btnExport = new DevExpress.XtraEditors.SimpleButton();
            this.tabPage_General = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.checkEditDisableSlaves = new DevExpress.XtraEditors.CheckEdit();
            this.comboBoxCycleTime = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lb_General = new System.Windows.Forms.Label();
            this.lb_ShowLocation = new System.Windows.Forms.Label();
            this.lb_Location = new System.Windows.Forms.Label();
            this.lb_UnitName = new System.Windows.Forms.Label();
            this.lb_ShowModelName = new System.Windows.Forms.Label();
            this.lb_CycTime = new System.Windows.Forms.Label();
            this.lb_ModelName = new System.Windows.Forms.Label();
            this.tB_UnitName = new System.Windows.Forms.TextBox();
            this.tabControl = new System.Windows.Forms.TabControl();
            this.tabPage_Para = new System.Windows.Forms.TabPage();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.treeList_Parameter = new DevExpress.XtraTreeList.TreeList();
            this.treeList_ParaNodeID = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_ParaIndex = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_ParaName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_ParaFlags = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_ParaType = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_ParaValue = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.btnParaDownloadAll = new DevExpress.XtraEditors.SimpleButton();
            this.btnParaUpload = new DevExpress.XtraEditors.SimpleButton();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.splashScreenManager = new DevExpress.XtraSplashScreen.SplashScreenManager(this, typeof(EIPBuilder.EIP.MyWaitForm), true, true);
            this.tabPage_IOMapping.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeList_MasterIOMapping)).BeginInit();
            this.tableLayoutPanel6.SuspendLayout();
            this.tabPage_General.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditDisableSlaves.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxCycleTime.Properties)).BeginInit();
            this.tabControl.SuspendLayout();
            this.tabPage_Para.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeList_Parameter)).BeginInit();
            this.tableLayoutPanel5.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabPage_IOMapping
            // 
            this.tabPage_IOMapping.Controls.Add(this.tableLayoutPanel2);
            resources.ApplyResources(this.tabPage_IOMapping, "tabPage_IOMapping");
            this.tabPage_IOMapping.Name = "tabPage_IOMapping";
            this.tabPage_IOMapping.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.treeList_MasterIOMapping, 1, 1);
            this.tableLayoutPanel2.Controls.Add(this.lb_Variable, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.tableLayoutPanel6, 1, 2);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // treeList_MasterIOMapping
            // 
            this.treeList_MasterIOMapping.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeList_Name,
            this.treeList_Datatype,
            this.treeList_Offset,
            this.treeList_Size,
            this.treeList_Symbol,
            this.treeList_Comment});
            this.treeList_MasterIOMapping.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.treeList_MasterIOMapping, "treeList_MasterIOMapping");
            this.treeList_MasterIOMapping.Name = "treeList_MasterIOMapping";
            this.treeList_MasterIOMapping.OptionsMenu.EnableColumnMenu = false;
            this.treeList_MasterIOMapping.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.treeList_MasterIOMapping_CustomDrawNodeCell);
            // 
            // treeList_Name
            // 
            resources.ApplyResources(this.treeList_Name, "treeList_Name");
            this.treeList_Name.FieldName = "Name";
            this.treeList_Name.Name = "treeList_Name";
            this.treeList_Name.OptionsColumn.AllowEdit = false;
            this.treeList_Name.OptionsColumn.AllowSort = false;
            this.treeList_Name.OptionsFilter.AllowFilter = false;
            // 
            // treeList_Datatype
            // 
            resources.ApplyResources(this.treeList_Datatype, "treeList_Datatype");
            this.treeList_Datatype.FieldName = "Data Type";
            this.treeList_Datatype.Name = "treeList_Datatype";
            this.treeList_Datatype.OptionsColumn.AllowEdit = false;
            this.treeList_Datatype.OptionsColumn.AllowSort = false;
            this.treeList_Datatype.OptionsFilter.AllowFilter = false;
            // 
            // treeList_Offset
            // 
            resources.ApplyResources(this.treeList_Offset, "treeList_Offset");
            this.treeList_Offset.FieldName = "Offset";
            this.treeList_Offset.Name = "treeList_Offset";
            this.treeList_Offset.OptionsColumn.AllowEdit = false;
            this.treeList_Offset.OptionsColumn.AllowSort = false;
            this.treeList_Offset.OptionsFilter.AllowFilter = false;
            // 
            // treeList_Size
            // 
            resources.ApplyResources(this.treeList_Size, "treeList_Size");
            this.treeList_Size.FieldName = "Size";
            this.treeList_Size.Name = "treeList_Size";
            this.treeList_Size.OptionsColumn.AllowEdit = false;
            this.treeList_Size.OptionsColumn.AllowSort = false;
            this.treeList_Size.OptionsFilter.AllowFilter = false;
            // 
            // treeList_Symbol
            // 
            resources.ApplyResources(this.treeList_Symbol, "treeList_Symbol");
            this.treeList_Symbol.FieldName = "Symbol";
            this.treeList_Symbol.Name = "treeList_Symbol";
            this.treeList_Symbol.OptionsColumn.AllowEdit = false;
            this.treeList_Symbol.OptionsColumn.AllowSort = false;
            this.treeList_Symbol.OptionsFilter.AllowFilter = false;
            // 
            // treeList_Comment
            // 
            resources.ApplyResources(this.treeList_Comment, "treeList_Comment");
            this.treeList_Comment.FieldName = "Comment";
            this.treeList_Comment.Name = "treeList_Comment";
            this.treeList_Comment.OptionsColumn.AllowEdit = false;
            this.treeList_Comment.OptionsColumn.AllowSort = false;
            this.treeList_Comment.OptionsFilter.AllowFilter = false;
            // 
            // lb_Variable
            // 
            resources.ApplyResources(this.lb_Variable, "lb_Variable");
            this.lb_Variable.Name = "lb_Variable";
            // 
            // tableLayoutPanel6
            // 
            resources.ApplyResources(this.tableLayoutPanel6, "tableLayoutPanel6");
            this.tableLayoutPanel6.Controls.Add(this.btnImport, 1, 0);
            this.tableLayoutPanel6.Controls.Add(this.btnExport, 2, 0);
            this.tableLayoutPanel6.Name = "tableLayoutPanel6";
            // 
            // btnImport
            // 
            resources.ApplyResources(this.btnImport, "btnImport");
            this.btnImport.Name = "btnImport";
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnExport
            // 
            resources.ApplyResources(this.btnExport, "btnExport");
            this.btnExport.Name = "btnExport";
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // tabPage_General
            // 
            resources.ApplyResources(this.tabPage_General, "tabPage_General");
            this.tabPage_General.Controls.Add(this.tableLayoutPanel1);
            this.tabPage_General.Name = "tabPage_General";
            this.tabPage_General.UseVisualStyleBackColor = true;
            this.tabPage_General.Leave += new System.EventHandler(this.tabPage_Leave);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.checkEditDisableSlaves);
            this.panel1.Controls.Add(this.comboBoxCycleTime);
            this.panel1.Controls.Add(this.lb_General);
            this.panel1.Controls.Add(this.lb_ShowLocation);
            this.panel1.Controls.Add(this.lb_Location);
            this.panel1.Controls.Add(this.lb_UnitName);
            this.panel1.Controls.Add(this.lb_ShowModelName);
            this.panel1.Controls.Add(this.lb_CycTime);
            this.panel1.Controls.Add(this.lb_ModelName);
            this.panel1.Controls.Add(this.tB_UnitName);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // checkEditDisableSlaves
            // 
            resources.ApplyResources(this.checkEditDisableSlaves, "checkEditDisableSlaves");
            this.checkEditDisableSlaves.Name = "checkEditDisableSlaves";
            this.checkEditDisableSlaves.Properties.Caption = resources.GetString("checkEditDisableSlaves.Properties.Caption");
            this.checkEditDisableSlaves.MouseUp += new System.Windows.Forms.MouseEventHandler(this.checkEditDisableSlaves_MouseUp);
            // 
            // comboBoxCycleTime
            // 
            resources.ApplyResources(this.comboBoxCycleTime, "comboBoxCycleTime");
            this.comboBoxCycleTime.Name = "comboBoxCycleTime";
            this.comboBoxCycleTime.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("comboBoxCycleTime.Properties.Appearance.Font")));
            this.comboBoxCycleTime.Properties.Appearance.Options.UseFont = true;
            this.comboBoxCycleTime.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(((DevExpress.XtraEditors.Controls.ButtonPredefines)(resources.GetObject("comboBoxCycleTime.Properties.Buttons"))))});
            this.comboBoxCycleTime.Properties.DropDownRows = 4;
            this.comboBoxCycleTime.Properties.Items.AddRange(new object[] {
            resources.GetString("comboBoxCycleTime.Properties.Items"),
            resources.GetString("comboBoxCycleTime.Properties.Items1"),
            resources.GetString("comboBoxCycleTime.Properties.Items2"),
            resources.GetString("comboBoxCycleTime.Properties.Items3")});
            this.comboBoxCycleTime.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.comboBoxCycleTime.TextChanged += new System.EventHandler(this.comboBoxCycleTime_TextChanged);
            // 
            // lb_General
            // 
            resources.ApplyResources(this.lb_General, "lb_General");
            this.lb_General.Name = "lb_General";
            // 
            // lb_ShowLocation
            // 
            resources.ApplyResources(this.lb_ShowLocation, "lb_ShowLocation");
            this.lb_ShowLocation.Name = "lb_ShowLocation";
            // 
            // lb_Location
            // 
            resources.ApplyResources(this.lb_Location, "lb_Location");
            this.lb_Location.Name = "lb_Location";
            // 
            // lb_UnitName
            // 
            resources.ApplyResources(this.lb_UnitName, "lb_UnitName");
            this.lb_UnitName.Name = "lb_UnitName";
            // 
            // lb_ShowModelName
            // 
            resources.ApplyResources(this.lb_ShowModelName, "lb_ShowModelName");
            this.lb_ShowModelName.Name = "lb_ShowModelName";
            // 
            // lb_CycTime
            // 
            resources.ApplyResources(this.lb_CycTime, "lb_CycTime");
            this.lb_CycTime.Name = "lb_CycTime";
            // 
            // lb_ModelName
            // 
            resources.ApplyResources(this.lb_ModelName, "lb_ModelName");
            this.lb_ModelName.Name = "lb_ModelName";
            // 
            // tB_UnitName
            // 
            this.tB_UnitName.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.tB_UnitName, "tB_UnitName");
            this.tB_UnitName.Name = "tB_UnitName";
            // 
            // tabControl
            // 
            this.tabControl.Controls.Add(this.tabPage_General);
            this.tabControl.Controls.Add(this.tabPage_IOMapping);
            this.tabControl.Controls.Add(this.tabPage_Para);
            resources.ApplyResources(this.tabControl, "tabControl");
            this.tabControl.Name = "tabControl";
            this.tabControl.SelectedIndex = 0;
            this.tabControl.SelectedIndexChanged += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            // 
            // tabPage_Para
            // 
            this.tabPage_Para.Controls.Add(this.tableLayoutPanel4);
            resources.ApplyResources(this.tabPage_Para, "tabPage_Para");
            this.tabPage_Para.Name = "tabPage_Para";
            this.tabPage_Para.UseVisualStyleBackColor = true;
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel3, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel5, 0, 1);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.treeList_Parameter, 1, 1);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // treeList_Parameter
            // 
            this.treeList_Parameter.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeList_ParaNodeID,
            this.treeList_ParaIndex,
            this.treeList_ParaName,
            this.treeList_ParaFlags,
            this.treeList_ParaType,
            this.treeList_ParaValue});
            this.treeList_Parameter.Cursor = System.Windows.Forms.Cursors.Default;
            resources.ApplyResources(this.treeList_Parameter, "treeList_Parameter");
            this.treeList_Parameter.Name = "treeList_Parameter";
            this.treeList_Parameter.OptionsClipboard.AllowCopy = DevExpress.Utils.DefaultBoolean.True;
            this.treeList_Parameter.OptionsClipboard.CopyNodeHierarchy = DevExpress.Utils.DefaultBoolean.True;
            this.treeList_Parameter.OptionsMenu.EnableColumnMenu = false;
            this.treeList_Parameter.CellValueChanged += new DevExpress.XtraTreeList.CellValueChangedEventHandler(this.treeList_Parameter_CellValueChanged);
            // 
            // treeList_ParaNodeID
            // 
            resources.ApplyResources(this.treeList_ParaNodeID, "treeList_ParaNodeID");
            this.treeList_ParaNodeID.FieldName = "NodeID";
            this.treeList_ParaNodeID.Name = "treeList_ParaNodeID";
            this.treeList_ParaNodeID.OptionsColumn.AllowEdit = false;
            this.treeList_ParaNodeID.OptionsColumn.AllowSort = false;
            this.treeList_ParaNodeID.OptionsFilter.AllowFilter = false;
            // 
            // treeList_ParaIndex
            // 
            resources.ApplyResources(this.treeList_ParaIndex, "treeList_ParaIndex");
            this.treeList_ParaIndex.FieldName = "Index";
            this.treeList_ParaIndex.Name = "treeList_ParaIndex";
            this.treeList_ParaIndex.OptionsColumn.AllowEdit = false;
            this.treeList_ParaIndex.OptionsColumn.AllowSort = false;
            this.treeList_ParaIndex.OptionsFilter.AllowFilter = false;
            // 
            // treeList_ParaName
            // 
            resources.ApplyResources(this.treeList_ParaName, "treeList_ParaName");
            this.treeList_ParaName.FieldName = "Name";
            this.treeList_ParaName.Name = "treeList_ParaName";
            this.treeList_ParaName.OptionsColumn.AllowEdit = false;
            this.treeList_ParaName.OptionsColumn.AllowSort = false;
            this.treeList_ParaName.OptionsFilter.AllowFilter = false;
            // 
            // treeList_ParaFlags
            // 
            resources.ApplyResources(this.treeList_ParaFlags, "treeList_ParaFlags");
            this.treeList_ParaFlags.FieldName = "Flags";
            this.treeList_ParaFlags.Name = "treeList_ParaFlags";
            this.treeList_ParaFlags.OptionsColumn.AllowEdit = false;
            this.treeList_ParaFlags.OptionsColumn.AllowSort = false;
            this.treeList_ParaFlags.OptionsFilter.AllowFilter = false;
            // 
            // treeList_ParaType
            // 
            resources.ApplyResources(this.treeList_ParaType, "treeList_ParaType");
            this.treeList_ParaType.FieldName = "Type";
            this.treeList_ParaType.Name = "treeList_ParaType";
            this.treeList_ParaType.OptionsColumn.AllowEdit = false;
            this.treeList_ParaType.OptionsColumn.AllowSort = false;
            this.treeList_ParaType.OptionsFilter.AllowFilter = false;
            // 
            // treeList_ParaValue
            // 
            resources.ApplyResources(this.treeList_ParaValue, "treeList_ParaValue");
            this.treeList_ParaValue.FieldName = "Value";
            this.treeList_ParaValue.Name = "treeList_ParaValue";
            this.treeList_ParaValue.OptionsColumn.AllowSort = false;
            this.treeList_ParaValue.OptionsFilter.AllowFilter = false;
            // 
            // tableLayoutPanel5
            // 
            resources.ApplyResources(this.tableLayoutPanel5, "tableLayoutPanel5");
            this.tableLayoutPanel5.Controls.Add(this.btnParaDownloadAll, 2, 0);
            this.tableLayoutPanel5.Controls.Add(this.btnParaUpload, 3, 0);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            // 
            // btnParaDownloadAll
            // 
            resources.ApplyResources(this.btnParaDownloadAll, "btnParaDownloadAll");
            this.btnParaDownloadAll.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnParaDownloadAll.Appearance.Font")));
            this.btnParaDownloadAll.Appearance.Options.UseFont = true;
            this.btnParaDownloadAll.Name = "btnParaDownloadAll";
            this.btnParaDownloadAll.Click += new System.EventHandler(this.btnParaDownloadAll_Click);
            // 
            // btnParaUpload
            // 
            resources.ApplyResources(this.btnParaUpload, "btnParaUpload");
            this.btnParaUpload.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnParaUpload.Appearance.Font")));
            this.btnParaUpload.Appearance.Options.UseFont = true;
            this.btnParaUpload.Name = "btnParaUpload";
            this.btnParaUpload.Click += new System.EventHandler(this.btnParaUpload_Click);
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            this.cultureManager1.UICultureChanged += new Infralution.Localization.CultureManager.CultureChangedHandler(this.cultureManager1_UICultureChanged);
            // 
            // splashScreenManager
            // 
            this.splashScreenManager.ClosingDelay = 500;
            // 
            // MasterConfigForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tabControl);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "MasterConfigForm";
            this.Load += new System.EventHandler(this.tabControl_SelectedIndexChanged);
            this.tabPage_IOMapping.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeList_MasterIOMapping)).EndInit();
            this.tableLayoutPanel6.ResumeLayout(false);
            this.tabPage_General.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkEditDisableSlaves.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.comboBoxCycleTime.Properties)).EndInit();
            this.tabControl.ResumeLayout(false);
            this.tabPage_Para.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.treeList_Parameter)).EndInit();
            this.tableLayoutPanel5.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.TabPage tabPage_IOMapping;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        /// <summary>
        /// A read-only view rebuilt by MasterIOMappingTreeList; every column has editing, sorting
        /// and filtering turned off.
        /// </summary>
        private DevExpress.XtraTreeList.TreeList treeList_MasterIOMapping;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_Name;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_Datatype;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_Offset;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_Size;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_Symbol;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_Comment;
        private System.Windows.Forms.Label lb_Variable;
        private System.Windows.Forms.TabPage tabPage_General;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel1;
        /// <summary>
        /// Its TextChanged handler writes the cycle time into the node on every change, including
        /// changes made from code.
        /// </summary>
        private DevExpress.XtraEditors.ComboBoxEdit comboBoxCycleTime;
        private System.Windows.Forms.Label lb_General;
        private System.Windows.Forms.Label lb_ShowLocation;
        private System.Windows.Forms.Label lb_Location;
        private System.Windows.Forms.Label lb_UnitName;
        private System.Windows.Forms.Label lb_ShowModelName;
        private System.Windows.Forms.Label lb_CycTime;
        private System.Windows.Forms.Label lb_ModelName;
        private System.Windows.Forms.TextBox tB_UnitName;
        private System.Windows.Forms.TabControl tabControl;
        private Infralution.Localization.CultureManager cultureManager1;
        private System.Windows.Forms.TabPage tabPage_Para;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private DevExpress.XtraEditors.SimpleButton btnParaDownloadAll;
        private DevExpress.XtraEditors.SimpleButton btnParaUpload;
        /// <summary>
        /// Rows are rebuilt by CreateParameterTreeList; the column constants such as PARA_VALUE
        /// index into its columns in the order added here.
        /// </summary>
        private DevExpress.XtraTreeList.TreeList treeList_Parameter;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ParaNodeID;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ParaIndex;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ParaName;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ParaFlags;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ParaType;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ParaValue;
        /// <summary>
        /// Replaced in the constructor after InitializeComponent creates it, and shown during each
        /// parameter transfer.
        /// </summary>
        private DevExpress.XtraSplashScreen.SplashScreenManager splashScreenManager;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel6;
        private DevExpress.XtraEditors.SimpleButton btnImport;
        private DevExpress.XtraEditors.SimpleButton btnExport;
        /// <summary>
        /// Its state reaches the network only through the MouseUp handler; Reload sets it from the
        /// network flag.
        /// </summary>
        private DevExpress.XtraEditors.CheckEdit checkEditDisableSlaves;
    }
}
