/*
 * Refreshes the slave configuration form from the device INI file and runs the PDO mapping tab.
 * UpdateFocus binds the form to a node, module, ModuleECAT and INI path, adjusts which tab pages
 * exist, then calls Reload, which fills only the tab that is currently selected. On the PDO
 * mapping tab, each mapping section is a root row whose first column holds "name,sm". A check
 * editor toggles that sm suffix, and SavePdoMappingToIni writes it back as the section's Sm key.
 * GetFocusNode keeps CurrFocusTreelist, CurrFocusTreeListNode and RootOfCurrFocusTreeListNode up
 * to date, and ShowButton and the button and checkbox handlers read those fields.
 */
using Resource.Resx;
using EIPBuilder;
using EIPBuilder.EIP;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using DevExpress.Utils;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraSplashScreen;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using MergeCellTreeList;
using Delta.ESIPaser;
using Delta.IO;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using File = System.IO.File;

/// <summary>
/// EtherCAT Slave Document Management
/// </summary>

namespace ECATBuilder
{
    public partial class SlaveConfigForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Fills only the tab that is selected right now; the other tabs stay as they were until
        /// tabControl_SelectedIndexChanged calls this again for them. It returns at once while
        /// DeviceIni is null, that is, before UpdateFocus has bound a device. The Ini is rebuilt
        /// from IniPath so that values written to the file since binding are read afresh.
        /// </summary>
        public void Reload()
        {
            if (DeviceIni == null)
                return;

            //重新預防有SetNodeIdFirstAssign時問題
            DeviceIni = new Ini(IniPath);

            // General tab: the read-only labels come from the [Device] and [Vendor] sections, and
            // a missing key gives an empty string or 0.
            if (tabControl.SelectedTab == tabPage_General)
            {
                string type = DeviceIni.ReadString("Device", "Type", "", 1024);
                string description = DeviceIni.ReadString("Device", "Name", "", 1024);
                string vendName = DeviceIni.ReadString("Vendor", "Name", "");
                string physicsValue = DeviceIni.ReadString("Device", "Physics", "");
                int productCode = DeviceIni.ReadInteger("Device", "ProductCode", 0);
                int RevisionNo = DeviceIni.ReadInteger("Device", "RevisionNo", 0);

                //不可编輯的欄位
                lb_UnitName.Text = type + "[" + numUpDown_NodeId.Value + "]";
                label_Descr_Edit.Text = description;
                label_Vendor_Edit.Text = vendName;
                // Codes are shown in both hex and decimal. For example, a product code of 4660
                // displays as "0x1234 (4660)".
                label_ProdCode_Edit.Text = "0x" + productCode.ToString("X") + " (" + productCode.ToString() + ")";
                label_VerNum_Edit.Text = "0x" + RevisionNo.ToString("X") + " (" + RevisionNo.ToString() + ")";

                // ValueChanged is detached while the station address is copied into the spin box,
                // so this programmatic set does not run numUpDown_NodeId_ValueChanged, and it is
                // attached again right after. The unit name label above was built from the spin
                // box value as it stood before this assignment.
                if (ModuleEcat.StationAddress != null)
                {
                    numUpDown_NodeId.ValueChanged -= numUpDown_NodeId_ValueChanged;
                    numUpDown_NodeId.Value = (decimal)(int)ModuleEcat.StationAddress.Value;
                    numUpDown_NodeId.ValueChanged += numUpDown_NodeId_ValueChanged;
                }
                
                lblPhysicsValue.Text = physicsValue;

                label_PortA.Text = "A";
                label_PortB.Text = "B";
                label_PortC.Text = "C";
                label_PortD.Text = "D";

                // The port labels come from an EcatCouplerOperator that wraps the project operator
                // cast to ECATOperator. Each of the four calls is given the same node id, module
                // id and side.
                EcatCouplerOperator ecatOp = new EcatCouplerOperator(ProjectInfo.GetOperator() as ECATOperator);
                lb_PortA.Text = ecatOp.GetPortA(NodeId, ModuleId, IsRight);
                lb_PortB.Text = ecatOp.GetPortB(NodeId, ModuleId, IsRight);
                lb_PortC.Text = ecatOp.GetPortC(NodeId, ModuleId, IsRight);
                lb_PortD.Text = ecatOp.GetPortD(NodeId, ModuleId, IsRight);

                checkEditVendorID.Checked = ModuleEcat.StartupChecking.CheckVendorId;
                checkEditProductID.Checked = ModuleEcat.StartupChecking.CheckProductCode;

                // CheckRevisionNo is numeric rather than a flag: any non-zero value shows as
                // checked and 0 shows as unchecked.
                if (ModuleEcat.StartupChecking.CheckRevisionNo == 0)
                {
                    checkEditRevisionNo.Checked = false;
                }
                else
                {
                    checkEditRevisionNo.Checked = true;
                }
            }
            else if (tabControl.SelectedTab == tabPage_PdoMapping)
            {
                // Both PDO trees are rebuilt from the INI before the focus fields and the
                // Delete/Edit button states are worked out again, because the old tree nodes are
                // gone.
                CreatePdoTreeList(PdoType.TxPdo);
                CreatePdoTreeList(PdoType.RxPdo);

                GetFocusNode();
                ShowButton();
            }
            else if (tabControl.SelectedTab == tabPage_IOMapping)
            {
                // The IO mapping tree is cleared once here, before the TxPdo and RxPdo calls.
                IOMapping_TreeList.Nodes.Clear();
                CreateIOMappingTreeList(PdoType.TxPdo);
                CreateIOMappingTreeList(PdoType.RxPdo);
            }
            else if (tabControl.SelectedTab == tabPage_InitCmd)
            {
                CreateInitCmdTreeList();
            }
            else if (tabControl.SelectedTab == tabPage_distributedClock)
            {

                // DescList is a comma-separated list of operation mode names, and SelectDesc is
                // the mode that was chosen.
                string opModeNames = DeviceIni.ReadString("OpMode", "DescList", "", 1024);
                string currentSelectOpMode = DeviceIni.ReadString("OpMode", "SelectDesc", "", 1024);
                // The sync cycle box starts at "2000" and is then replaced by the CycleTimeUs of
                // the first node whose IsMaster is true, in the order GetAllNodeId returns the
                // ids. The cast assumes that the master's NodeBase is a NodeECAT.
                tB_SyncUnitCycle.ReadOnly = true;
                tB_SyncUnitCycle.Text = "2000";
                BaseOperator op = ProjectInfo.GetOperator();
                foreach (int mID in op.GetAllNodeId())
                {
                    NodeInfo mInfo = op.GetNode(mID);
                    if (mInfo.IsMaster)
                    {
                        tB_SyncUnitCycle.Text = ((NodeECAT)mInfo.NodeBase).CycleTimeUs.ToString();
                        break;
                    }
                }
                cB_OperationMode.Properties.Items.Clear();
                // With no mode list, the combo is emptied and disabled and Reload returns here.
                if (String.IsNullOrWhiteSpace(opModeNames))
                {
                    cB_OperationMode.Text = string.Empty;
                    cB_OperationMode.Enabled = false;
                    return;
                }
                else
                    cB_OperationMode.Enabled = true;

                // Split keeps empty items, so a list of "A,,B" adds three entries, one of them
                // empty.
                string[] tmpDescs = opModeNames.Split(',');
                cB_OperationMode.Properties.Items.AddRange(tmpDescs);
                // The handler is detached while the stored mode is put into Text, so loading it
                // does not count as a user change. Tag keeps the mode as it was loaded.
                cB_OperationMode.SelectedIndexChanged -= new System.EventHandler(cB_OperationMode_SelectedIndexChanged);
                cB_OperationMode.Text = currentSelectOpMode;
                cB_OperationMode.SelectedIndexChanged += new System.EventHandler(cB_OperationMode_SelectedIndexChanged);
                cB_OperationMode.Tag = currentSelectOpMode;
            }
            else if (tabControl.SelectedTab == tabPage_Para)
            {
                CreateParameterTreeList();
            }
        }

        /// <summary>
        /// 讓BusConfigForm適當時候重新抓取本form資料使用
        /// </summary>
        /// <param name="nwForm"></param>
        /// <param name="nodeId"></param>
        /// <param name="isRight"></param>
        /// <param name="moduleId"></param>
        /// <param name="moduleEcat"></param>
        /// <param name="iniPath"></param>
        public void UpdateFocus(NWForm nwForm, int nodeId, bool isRight, int moduleId, ModuleECAT moduleEcat, string iniPath)
        {
            // Show. 防止更新時間過久
            splashScreenManager = new SplashScreenManager((Form)null, typeof(MyWaitForm), true, true);
            // A new SplashScreenManager is made on every call. Any wait form still showing is
            // closed before a fresh one is shown for the time the rebinding takes.
            if (splashScreenManager.IsSplashFormVisible)
                splashScreenManager.CloseWaitForm();

            splashScreenManager.ShowWaitForm();

            // These fields are the binding that every other method here reads. DeviceIni is
            // reopened from the new path, so edits are written to this slave's file.
            this.NwForm = nwForm;
            this.NodeId = nodeId;
            this.IsRight = isRight;
            this.ModuleId = moduleId;
            this.ModuleEcat = moduleEcat;
            this.IniPath = iniPath;
            this.DeviceIni = new Ini(iniPath);
            var ecatDbPath = ProjectInfo.GetEcatDbPath(IniPath);

            // The CoE init command list starts empty again for each slave that gets focus.
            CoeInitCmdList = new List<CoeInitCmdInfo>();

            // The advanced options tab is removed on each bind. The Modules tab is shown only when
            // the module has slots, and it is added only when it is missing, so it never appears
            // twice.
            this.tabControl.TabPages.Remove(this.tabPage_AdvOptions);
            if (ModuleEcat.Slots.SlotList.Any())
            {
                if (!this.tabControl.TabPages.Contains(this.tabPage_Modules))
                    this.tabControl.TabPages.Add(this.tabPage_Modules);

                CreateSlotTreeList();
            }
            else
            {
                this.tabControl.TabPages.Remove(this.tabPage_Modules);
            }

            if (ModuleEcat.StationAddress != null)
            {
                // As in Reload, the change handler is detached while the address is loaded.
                // OriginalAddr records the address as it was loaded.
                numUpDown_NodeId.ValueChanged -= numUpDown_NodeId_ValueChanged;
                numUpDown_NodeId.Value = (decimal)ModuleEcat.StationAddress.Value;
                numUpDown_NodeId.ValueChanged += numUpDown_NodeId_ValueChanged;
                OriginalAddr = (uint)numUpDown_NodeId.Value;
            }

            // The flag is reset to false on every bind; SetNodeIdFirstAssign is how it becomes
            // true.
            IsNodeIdFirstAssign = false;

            // Reload fills only the tab that is currently selected, using the binding set above.
            Reload();

            if (splashScreenManager.IsSplashFormVisible)
                splashScreenManager.CloseWaitForm();
        }


        /// <summary>
        /// Does the same steps as the NWForm overload, except that the caller is stored in
        /// ecatCouplerForm instead of NwForm.
        /// </summary>
        public void UpdateFocus(EcatCouplerForm nwForm, int nodeId, bool isRight, int moduleId, ModuleECAT moduleEcat, string iniPath)
        {
            // Show. 防止更新時間過久
            splashScreenManager = new SplashScreenManager((Form)null, typeof(MyWaitForm), true, true);
            if (splashScreenManager.IsSplashFormVisible)
                splashScreenManager.CloseWaitForm();

            splashScreenManager.ShowWaitForm();

            this.ecatCouplerForm = nwForm;
            this.NodeId = nodeId;
            this.IsRight = isRight;
            this.ModuleId = moduleId;
            this.ModuleEcat = moduleEcat;
            this.IniPath = iniPath;
            this.DeviceIni = new Ini(iniPath);
            var ecatDbPath = ProjectInfo.GetEcatDbPath(IniPath);

            CoeInitCmdList = new List<CoeInitCmdInfo>();

            this.tabControl.TabPages.Remove(this.tabPage_AdvOptions);
            if (ModuleEcat.Slots.SlotList.Any())
            {
                if (!this.tabControl.TabPages.Contains(this.tabPage_Modules))
                    this.tabControl.TabPages.Add(this.tabPage_Modules);

                CreateSlotTreeList();
            }
            else
            {
                this.tabControl.TabPages.Remove(this.tabPage_Modules);
            }

            if (ModuleEcat.StationAddress != null)
            {
                numUpDown_NodeId.ValueChanged -= numUpDown_NodeId_ValueChanged;
                numUpDown_NodeId.Value = (decimal)ModuleEcat.StationAddress.Value;
                numUpDown_NodeId.ValueChanged += numUpDown_NodeId_ValueChanged;
                OriginalAddr = (uint)numUpDown_NodeId.Value;
            }

            IsNodeIdFirstAssign = false;

            Reload();

            if (splashScreenManager.IsSplashFormVisible)
                splashScreenManager.CloseWaitForm();
        }

        /// <summary>
        /// Each tab switch reloads the tab that has just been selected, so every tab shows current
        /// INI data when it is opened.
        /// </summary>
        private void tabControl_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            this.Reload();
        }

        #region TreeList of Mapping
        /// <summary>
        /// Cells of root (mapping) rows get a Gainsboro background, also when they are selected.
        /// The default painter then draws the cell content over it, and setting e.Handled stops the
        /// tree from drawing the cell a second time.
        /// </summary>
        private void TreeListDrawCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e)
        {
            //PDO
            if (e.Node.Tag != null && e.Node.Tag.ToString().Contains("root"))
            {
                Brush b = Brushes.Gainsboro;
                e.Graphics.FillRectangle(b, e.Bounds);

                if (e.Node.Selected)
                {
                    e.Graphics.MeasureString(e.CellText, e.Appearance.GetFont());
                    Color col;
                    if (e.Focused)
                        col = Color.Gainsboro;
                    else
                        col = Color.Gainsboro;
                    e.Graphics.FillRectangle(new SolidBrush(col), e.Bounds);
                }
            }

            ((TreeList)sender).Painter.DefaultPaintHelper.DrawNodeCell(e);
            e.Handled = true;
        }

        /// <summary>
        /// Only the name-and-SM column of root rows gets a check editor. Its checked value is the
        /// name plus SM_INPUT, and its unchecked value is the name plus ",-1". For example, a cell
        /// of "Outputs,-1" gets the caption "Outputs" and the unchecked value "Outputs,-1". A new
        /// repository item with its own handlers is made on each call.
        /// </summary>
        private void cellMergeTreeList_CustomNodeCellEdit(object sender, GetCustomNodeCellEditEventArgs e)
        {
            object objTag = e.Node.Tag;

            //PDO
            if (objTag != null && e.Column.AbsoluteIndex == PDO_MAPPING_COL_NAME_AND_SM && objTag.ToString().Contains("root"))
            {
                //處理第二列和PDO欄是Entry Name
                string[] value = e.Node.GetValue(PDO_MAPPING_COL_NAME_AND_SM).ToString().Split(',');

                RepositoryItemCheckEdit repositoryItemCheckEdit = new RepositoryItemCheckEdit();
                repositoryItemCheckEdit.GlyphAlignment = HorzAlignment.Near;
                repositoryItemCheckEdit.Caption = value[0];
                repositoryItemCheckEdit.ValueChecked = value[0] + "," + SM_INPUT;
                repositoryItemCheckEdit.ValueUnchecked = value[0] + ",-1";
                repositoryItemCheckEdit.QueryCheckStateByValue += new QueryCheckStateByValueEventHandler(this.chk_QueryCheckStateByValue);
                repositoryItemCheckEdit.CheckedChanged += new EventHandler(chk_CheckedChanged);
                e.RepositoryItem = repositoryItemCheckEdit;
            }
        }

        /// <summary>
        /// The direction comes from the tree that has focus: the input tree means TxPdo and any
        /// other tree means RxPdo. Any exception is shown in full in a message box and the handler
        /// ends.
        /// </summary>
        private void chk_CheckedChanged(object sender, EventArgs e)
        {
            try
            {
                DevExpress.XtraEditors.CheckEdit chk = sender as DevExpress.XtraEditors.CheckEdit;
                BaseOperator baseOp = ProjectInfo.GetOperator();

                GetFocusNode();
                ShowButton();

                string pdoType = "TxPdo";
                PdoType pdoDirect = PdoType.TxPdo;

                if (this.CurrFocusTreelist.Name != cellMergeTreeList_Input.Name)
                {
                    pdoType = "RxPdo";
                    pdoDirect = PdoType.RxPdo;
                }

                // The fourth column holds the mapping's INI section name, which all the INI reads
                // below use.
                string mappingSelected = CurrFocusTreeListNode.GetValue(PDO_MAPPING_COL_SECTION_NAME).ToString();

                ProjectInfo.IsOperated = true; //Project is modified

                if (chk.Checked == false) //CheckBox status "uncheck"
                {
                    // A mapping whose section has Mandatory=1 cannot be switched off: the box is
                    // set back to checked and nothing else changes.
                    if (DeviceIni.ReadInteger(mappingSelected, "Mandatory", 0) == 1)
                    {
                        chk.Checked = true;
                        return;
                    }

                    string[] rootName = CurrFocusTreeListNode.GetValue(PDO_MAPPING_COL_NAME_AND_SM).ToString().Split(',');
                    // Writing ",-1" as the suffix marks the mapping as unassigned.
                    // SavePdoMappingToIni later turns that into an empty Sm.
                    CurrFocusTreeListNode.SetValue(PDO_MAPPING_COL_NAME_AND_SM, rootName[0] + ",-1");

                    int idx = DeviceIni.ReadInteger(mappingSelected, "Index", -1);

                    //UndoRedo
                    EcatUtility.GetNodeIdModuleIdFromModuleECAT(ModuleEcat, out NodeId, out ModuleId);
                    // Undo/redo brackets the change: a snapshot flagged true is pushed before Save
                    // and one flagged false after the IO mapping update, and each holds the INI
                    // text read from disk at that moment.
                    EcatUtility.SlaveSettingTabState.DeviceIni = File.ReadAllText(DeviceIni.IniPath);
                    EcatUtility.SlaveSettingTabState.DeviceIniPath = DeviceIni.IniPath;
                    EcatUtility.UndoRedoMemonto.Push(baseOp.GetNetwork(), NodeId, ModuleId, IsRight, true);
                    // Save writes the tree state to the INI only while the PDO mapping tab is
                    // selected.
                    Save();

                    // Removes the IO mapping entries for this station and direction that match the
                    // mapping's Index, which is -1 when the key is missing.
                    TagForIsp.RemoveIOMappingDic(ModuleEcat.StationAddress.Value, pdoDirect, idx, -1, -1);

                    EcatUtility.SlaveSettingTabState.DeviceIni = File.ReadAllText(DeviceIni.IniPath);
                    EcatUtility.SlaveSettingTabState.DeviceIniPath = DeviceIni.IniPath;
                    EcatUtility.UndoRedoMemonto.Push(baseOp.GetNetwork(), NodeId, ModuleId, IsRight, false);
                    //UndoRedo
                }
                else //CheckBox status is "Checked"
                {
                    // Exclude lists, as decimal strings, the indexes of mappings that cannot be
                    // active together with the chosen one. Every section of this direction whose
                    // Index, read as an integer and printed in decimal, equals one of them is
                    // collected. For example, Exclude "5633" matches a section whose Index reads
                    // as 5633.
                    string[] excludes = DeviceIni.ReadString(mappingSelected, "Exclude", "").Split(',');
                    string[] entrySections = DeviceIni.ReadString("Device", pdoType + "Sections", "").Split(',');
                    List<string> removedMappingList = new List<string>();
                    //INI's exclude setting find and save by mappingList
                    foreach (string section in entrySections)
                    {
                        int idx = DeviceIni.ReadInteger(section, "Index", -1);
                        foreach (string cond in excludes)
                        {
                            if (cond == idx.ToString())
                            {
                                removedMappingList.Add(section);
                            }
                        }
                    }

                    //cell clean
                    foreach (TreeListNode node in CurrFocusTreelist.Nodes)
                    {
                        // Only the top-level mapping rows are scanned. Each match gets the ",-1"
                        // suffix, which clears its checkbox.
                        if (removedMappingList.Contains(node.GetValue(PDO_MAPPING_COL_SECTION_NAME).ToString()))
                        {
                            string[] rootName = node.GetValue(PDO_MAPPING_COL_NAME_AND_SM).ToString().Split(',');
                            node.SetValue(PDO_MAPPING_COL_NAME_AND_SM, rootName[0] + ",-1");
                        }
                    }

                    //cell choose
                    string[] _rootName = CurrFocusTreeListNode.GetValue(PDO_MAPPING_COL_NAME_AND_SM).ToString().Split(',');
                    // The chosen mapping is given SM_INPUT whatever its direction.
                    // SavePdoMappingToIni treats either SM constant as assigned and writes the
                    // direction's own SM.
                    CurrFocusTreeListNode.SetValue(PDO_MAPPING_COL_NAME_AND_SM, _rootName[0] + "," + SM_INPUT);

                    //Undo & Redo.
                    EcatUtility.GetNodeIdModuleIdFromModuleECAT(ModuleEcat, out NodeId, out ModuleId);
                    EcatUtility.SlaveSettingTabState.DeviceIni = File.ReadAllText(DeviceIni.IniPath);
                    EcatUtility.SlaveSettingTabState.DeviceIniPath = DeviceIni.IniPath;
                    EcatUtility.UndoRedoMemonto.Push(baseOp.GetNetwork(), NodeId, ModuleId, IsRight, true);
                    // Every IO mapping entry for this station and direction is removed (-1
                    // filters) and then rebuilt from the INI by AddIOMappingDic, so Save has to
                    // run between the two calls.
                    TagForIsp.RemoveIOMappingDic(ModuleEcat.StationAddress.Value, pdoDirect, -1, -1, -1);

                    Save();

                    TagForIsp.AddIOMappingDic(pdoDirect, DeviceIni.IniPath, ModuleEcat.StationAddress.Value);
                    EcatUtility.SlaveSettingTabState.DeviceIni = File.ReadAllText(DeviceIni.IniPath);
                    EcatUtility.SlaveSettingTabState.DeviceIniPath = DeviceIni.IniPath;
                    EcatUtility.UndoRedoMemonto.Push(baseOp.GetNetwork(), NodeId, ModuleId, IsRight, false);
                    //Undo & Redo.
                }
            }
            catch (Exception ex)
            {
                XtraMessageBox.Show(ex.ToString());
                return;
            }
        }

        /// <summary>
        /// Turns a cell value into a check state. It is checked only when the last comma-separated
        /// part equals SM_INPUT or SM_OUTPUT. A null value, a value with no comma, or any other
        /// suffix such as "-1" is unchecked, so "Inputs,-1" gives Unchecked.
        /// </summary>
        private void chk_QueryCheckStateByValue(object sender, QueryCheckStateByValueEventArgs e)
        {
            if (e.Value != null)
            {
                string[] value = e.Value.ToString().Split(',');

                if (value.Length < 2)
                {
                    e.CheckState = CheckState.Unchecked;
                    e.Handled = true;
                    return;
                }
                if (value[value.Length - 1] == SM_INPUT || value[value.Length - 1] == SM_OUTPUT)
                {
                    e.CheckState = CheckState.Checked;
                    e.Handled = true;
                    return;
                }
            }
            e.CheckState = CheckState.Unchecked;
            e.Handled = true;
            return;
        }

        /// <summary>
        /// When called off the UI thread, Save calls itself again through Invoke and returns. The
        /// General tab writes the spin box address through SetModuleBaseInfo, the PDO tab writes
        /// both trees' Sm keys, and any other tab saves nothing here.
        /// </summary>
        public void Save()
        {
            if (tabControl.InvokeRequired)
            {
                this.Invoke(new Action(delegate
                {
                    {
                        this.Save();
                    }
                }));
                return;
            }
            if (tabControl.SelectedTab == tabPage_General)
            {
                ProjectInfo.GetOperator().SetModuleBaseInfo(NodeId, IsRight, ModuleId, (uint)numUpDown_NodeId.Value);
            }
            else if (tabControl.SelectedTab == tabPage_PdoMapping)
            {
                SavePdoMappingToIni(PdoType.TxPdo);
                SavePdoMappingToIni(PdoType.RxPdo);
            }
        }

        /// <summary>
        /// What is saved depends on SelectedTab at the moment the page is left, because Save checks
        /// it rather than the page that raised the event.
        /// </summary>
        private void tabPage_Leave(object sender, System.EventArgs e)
        {
            this.Save();
        }

        /// <summary>
        /// Editors open only on root rows; entry rows and rows with no Tag stay read-only. The
        /// check uses the tree's FocusedNode and not a node taken from the event.
        /// </summary>
        private void cellMergeTreeList_Input_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (((TreeList)cellMergeTreeList_Input).FocusedNode.Tag == null ||
                !((TreeList)cellMergeTreeList_Input).FocusedNode.Tag.ToString().Contains("root"))
            {
                e.Cancel = true;
            }
        }

        private void cellMergeTreeList_Output_ShowingEditor(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (((TreeList)cellMergeTreeList_Output).FocusedNode.Tag == null ||
                !((TreeList)cellMergeTreeList_Output).FocusedNode.Tag.ToString().Contains("root"))
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Each change of focus refreshes the shared focus fields and the button states.
        /// </summary>
        private void cellMergeTreeList_Input_AfterFocusNode(object sender, NodeEventArgs e)
        {
            this.GetFocusNode();
            this.ShowButton();
        }

        private void cellMergeTreeList_Output_AfterFocusNode(object sender, NodeEventArgs e)
        {
            this.GetFocusNode();
            this.ShowButton();
        }

        /// <summary>
        /// Sets CurrFocusTreelist to whichever PDO tree has keyboard focus, or clears all three
        /// fields when neither has it. For an entry row the root is its parent row, so the Delete
        /// and Edit handlers can work on the mapping that holds the row.
        /// </summary>
        private void GetFocusNode()
        {
            if (cellMergeTreeList_Input.HasFocus)
            {
                this.CurrFocusTreelist = cellMergeTreeList_Input;
            }
            else if (cellMergeTreeList_Output.HasFocus)
            {
                this.CurrFocusTreelist = cellMergeTreeList_Output;
            }
            else
            {
                this.CurrFocusTreelist = null;
                this.CurrFocusTreeListNode = null;
                this.RootOfCurrFocusTreeListNode = null;
                return;
            }

            if (CurrFocusTreelist.AllNodesCount == 0)
            {
                CurrFocusTreeListNode = null;
                return;
            }

            this.CurrFocusTreeListNode = this.CurrFocusTreelist.FocusedNode;

            if (CurrFocusTreeListNode.Tag != null && CurrFocusTreeListNode.Tag.ToString().Contains("root"))
                this.RootOfCurrFocusTreeListNode = CurrFocusTreeListNode;
            else
                this.RootOfCurrFocusTreeListNode = CurrFocusTreeListNode.ParentNode;
        }

        /// <summary>
        /// Delete and Edit are disabled when no node has focus, or when the mapping's section has
        /// Fixed=1, and enabled otherwise.
        /// </summary>
        private void ShowButton()
        {
            if (CurrFocusTreeListNode == null)
            {
                this.btnPdoMappingDelete.Enabled = false;
                this.btnPdoMappingEdit.Enabled = false;
                return;
            }

            var sectionName = RootOfCurrFocusTreeListNode.GetValue(PDO_MAPPING_COL_SECTION_NAME).ToString();
            if (DeviceIni.ReadInteger(sectionName, "Fixed", 0) == 1)
            {
                this.btnPdoMappingDelete.Enabled = false;
                this.btnPdoMappingEdit.Enabled = false;
            }
            else
            {
                this.btnPdoMappingDelete.Enabled = true;
                this.btnPdoMappingEdit.Enabled = true;
            }
        }

        private void add_btn_Click(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Asks for confirmation showing the mapping's display name, then marks its INI section
        /// with Symbol=Remove instead of deleting the section; CreatePdoTreeList skips such
        /// sections. The output tree means RxPdo and the other tree TxPdo. Child rows are deleted
        /// before the root row, and then the project is flagged as modified.
        /// </summary>
        private void delete_btn_Click(object sender, System.EventArgs e)
        {
            string sectionName = RootOfCurrFocusTreeListNode.GetValue(PDO_MAPPING_COL_NAME_AND_SM).ToString().Split(',')[0];
            string mappingName = RootOfCurrFocusTreeListNode.GetValue(PDO_MAPPING_COL_SECTION_NAME).ToString();
            if (DevExpress.XtraEditors.XtraMessageBox.Show(MultiLanguage.GetString("PdoSetting", "SureDelEntry") + " (" + sectionName + ") ?", "ECAT Builder",
                   MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                this.DeviceIni.WriteString(mappingName, "Symbol", "Remove");
                this.DeviceIni.SaveToFile();
                PdoType pdoDirecttion = PdoType.TxPdo;
                if (this.CurrFocusTreelist.Name == cellMergeTreeList_Output.Name)
                {
                    pdoDirecttion = PdoType.RxPdo;
                }
                int idx = DeviceIni.ReadInteger(mappingName, "Index", -1);
                TagForIsp.RemoveIOMappingDic(ModuleEcat.StationAddress.Value, pdoDirecttion, idx, -1, -1);

                //刪掉mapping裡面的項目
                while (this.RootOfCurrFocusTreeListNode.Nodes.FirstNode != null)
                    this.CurrFocusTreelist.DeleteNode(this.RootOfCurrFocusTreeListNode.Nodes.FirstNode);

                //刪掉選到的mapping
                this.CurrFocusTreelist.DeleteNode(this.RootOfCurrFocusTreeListNode);
                EIPBuilder.Utility.ProjectInfo.IsOperated = true;
            }
        }

        /// <summary>
        /// Opens PdoSettingForm in Edit mode on the focused mapping's INI section, passing the slot
        /// found by direction and Index. Once the modal dialog closes, the tree for that direction
        /// is rebuilt from the INI whatever result the dialog returned.
        /// </summary>
        private void edit_btn_Click(object sender, System.EventArgs e)
        {
            if (RootOfCurrFocusTreeListNode.GetValue(PDO_MAPPING_COL_SECTION_NAME) == null)
                return;

            string currMappingName = RootOfCurrFocusTreeListNode.GetValue(PDO_MAPPING_COL_SECTION_NAME).ToString();
            var pdoType = this.CurrFocusTreelist.Name == cellMergeTreeList_Input.Name ? PdoType.TxPdo : PdoType.RxPdo;

            PdoSettingForm frm = new PdoSettingForm(PdoSettingMode.Edit, pdoType);
            int index = DeviceIni.ReadInteger(currMappingName, "Index", -1);
            frm.SlotInfo = FindPdoMappingSlot(pdoType, index);
            frm.Attach(DeviceIni, currMappingName, ModuleEcat, TagForIsp.GetDeleteEsi());
            frm.ShowDialog();

            CreatePdoTreeList(pdoType);
        }
        #endregion

        #region PDO Config
        /// <summary>
        /// Builds one tree from [Device] TxPdoSections or RxPdoSections, a comma-separated list of
        /// section names. Each section not marked Remove becomes a root row holding "Name,Sm", two
        /// empty columns and the section name, tagged "root". Each entry in its EntrySections that
        /// is not marked Remove becomes a child row holding the name, index:subindex, bit length
        /// and the entry's section name.
        /// </summary>
        private void CreatePdoTreeList(PdoType type)
        {
            CellMergeTreeList tl = (type == PdoType.TxPdo) ? cellMergeTreeList_Input : cellMergeTreeList_Output;
            string pdoName = (type == PdoType.TxPdo) ? "TxPdoSections" : "RxPdoSections";
            tl.Nodes.Clear();
            TreeListNode root1;
            string mapSections = DeviceIni.ReadString("Device", pdoName, "", 1024);
            if (String.IsNullOrWhiteSpace(mapSections))
            {
                return;
            }

            string[] items = mapSections.Split(',');
            foreach (string eachMapName in items)
            {
                if (!DeviceIni.ReadString(eachMapName, "Symbol", "").Contains("Remove"))
                {
                    string Mapname = DeviceIni.ReadString(eachMapName, "Name", "");
                    // Sm defaults to "-1", so a mapping with no Sm key shows as unchecked.
                    string sm = DeviceIni.ReadString(eachMapName, "Sm", "-1");
                    root1 = tl.AppendNode(new object[] { Mapname + "," + sm, "", "", eachMapName }, null);
                    root1.Tag = "root";
                    // The variable is reused for the entry list; the outer loop is not affected
                    // because items was split beforehand.
                    mapSections = DeviceIni.ReadString(eachMapName, "EntrySections", "", 1024);
                    foreach (string e in mapSections.Split(','))
                    {
                        if (!DeviceIni.ReadString(e, "Symbol", "").Contains("Remove"))
                        {
                            string entryName = DeviceIni.ReadString(e, "Name", "---");
                            int entryIndex = DeviceIni.ReadInteger(e, "Index", 0);
                            int entryBitLen = DeviceIni.ReadInteger(e, "BitLen", 0);
                            int entrySubIndex = DeviceIni.ReadInteger(e, "SubIndex", 0);
                            string indexNsubindex = string.Empty;
                            // When both index and subindex are 0 the cell shows "---". Otherwise
                            // the numbers are shown in hex, so Index 24576 with SubIndex 1 shows
                            // as "0x6000:1".
                            if (entryIndex == 0 && entrySubIndex == 0)
                            {
                                indexNsubindex = "---";
                            }
                            else
                            {
                                indexNsubindex = "0x" + entryIndex.ToString("X") + ":" + entrySubIndex.ToString("X");
                            }
                            root1.Nodes.Add(new object[] { entryName, indexNsubindex, entryBitLen.ToString(), e });
                        }
                    }
                }
            };
            tl.ExpandAll();
        }

        /// <summary>
        /// For each root row, a value ending in either SM constant writes this direction's SM
        /// (SM_INPUT for Tx, SM_OUTPUT for Rx) into the section's Sm key, and any other suffix
        /// writes an empty Sm. Values with no comma are skipped and keep their stored Sm. The file
        /// is written once, after all rows.
        /// </summary>
        private void SavePdoMappingToIni(PdoType type)
        {
            CellMergeTreeList cmtl = (type == PdoType.TxPdo) ? cellMergeTreeList_Input : cellMergeTreeList_Output;
            string pdoSm = (type == PdoType.TxPdo) ? SM_INPUT : SM_OUTPUT;

            foreach (TreeListNode node in cmtl.Nodes)
            {
                if (node != null && node.Tag != null && node.Tag.ToString().Contains("root")
                    && node.GetValue(PDO_MAPPING_COL_NAME_AND_SM) != null)
                {
                    string[] value = node.GetValue(PDO_MAPPING_COL_NAME_AND_SM).ToString().Split(',');
                    if (value.Length < 2)
                        continue;

                    if (value[value.Length - 1] == SM_INPUT || value[value.Length - 1] == SM_OUTPUT)
                    {
                        DeviceIni.WriteString(node.GetValue(PDO_MAPPING_COL_SECTION_NAME).ToString(), "Sm", pdoSm);
                    }
                    else
                    {
                        DeviceIni.WriteString(node.GetValue(PDO_MAPPING_COL_SECTION_NAME).ToString(), "Sm", "");
                    }
                }
            }

            DeviceIni.SaveToFile();
        }
        //F5 強制將MappingTable中的CB的值放至TreeList中
        //讓Window call此function
        public void CallBeforeSave()
        {
            //Thread Safe
            if (tabControl.InvokeRequired || IOMapping_TreeList.InvokeRequired)
            {
                // When either control needs it, CallBeforeSave calls itself again on the UI thread
                // through Invoke and returns.
                this.Invoke(new Action(delegate
                {
                    {
                        this.CallBeforeSave();
                    }
                }));
                return;
            }
            //Thread Safe End

            if (tabControl.SelectedTab == tabPage_IOMapping)
            {
                //to entry edit end and save cell value
                IOMapping_TreeList.Select();
            }
        }
        /// <summary>
        /// Sets IsNodeIdFirstAssign, true by default; UpdateFocus resets it to false on each bind.
        /// </summary>
        public void SetNodeIdFirstAssign(bool input = true)
        {
            IsNodeIdFirstAssign = input;
        }
        #endregion
    }
}
