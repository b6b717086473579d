/*
 * Shows and edits one EtherCAT slave's init commands and I/O mapping, reading them from a device
 * INI file (DeviceIni) and checking data types against the ESI data held by ModuleEcat.
 * CreateInitCmdTreeList rebuilds the init command grid from the comma-separated InitCmdSections
 * list, skipping sections whose Symbol is marked Remove. The new and edit handlers first
 * regenerate a temporary ENI so CoeInitCmdList holds the CoE init commands already present for
 * this station, then rebuild the grid after the dialog returns OK. Deleting writes the INI, with
 * undo snapshots pushed before and after the change. I/O mapping rows come from the TxPdo or RxPdo
 * sections joined with TagForIsp.IoMappingDic by a dotted key, and cell edits write comments or
 * symbols back to that dictionary. Focus events keep InitCmdNode current, and the edit and delete
 * handlers depend on it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList;
using Delta.ESIPaser;
using Delta.IO;
using System.Xml.XPath;
using ECATBuilder.Communication;
using EIPBuilder;
using ECATBuilder;
using DevExpress.XtraEditors.Controls;
using MergeCellTreeList;
using System.IO;


namespace ECATBuilder
{
    public partial class SlaveConfigForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Init command row that edit and delete act on; null disables both buttons through
        /// ShowInitCmdsButton.
        /// </summary>
        TreeListNode InitCmdNode;
        /// <summary>
        /// CoE init commands read from the generated ENI for this station.
        /// IsDuplicateInitCmdFromENI refills it, the add and edit dialogs receive it by ref, and
        /// delete removes entries from it by index and subindex.
        /// </summary>
        List<CoeInitCmdInfo> CoeInitCmdList = new List<CoeInitCmdInfo>();
        long total;
        ECATCommunication ECATComm;
        /// <summary>
        /// When this is null, IsDuplicateInitCmdFromENI neither regenerates the ENI nor refreshes
        /// CoeInitCmdList.
        /// </summary>
        EIPBuilder.NWForm NwForm = null;
        EcatCouplerForm ecatCouplerForm = null;
        /// <summary>
        /// Passed unchanged to every undo/redo push in this form.
        /// </summary>
        bool IsRight = false;
        ModuleECAT ModuleEcat;
        /// <summary>
        /// Device INI that holds the Device, Vendor, init command, PDO and entry sections read and
        /// written here.
        /// </summary>
        Ini DeviceIni;
        CellMergeTreeList CurrFocusTreelist;
        TreeListNode CurrFocusTreeListNode;
        TreeListNode RootOfCurrFocusTreeListNode;
        uint OriginalAddr;
        bool CheckDuplicateNodeID = false;
        string IniPath;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TabControl tabControl;
        private System.Windows.Forms.TabPage tabPage_General;
        private System.Windows.Forms.TabPage tabPage_PdoMapping;
        private System.Windows.Forms.TabPage tabPage_IOMapping;
        private System.Windows.Forms.TabPage tabPage_InitCmd;
        private System.Windows.Forms.TabPage tabPage_Para;
        private System.Windows.Forms.Label label18;
        private System.Windows.Forms.Label label17;
        private MergeCellTreeList.CellMergeTreeList cellMergeTreeList_Output;
        private MergeCellTreeList.CellMergeTreeList cellMergeTreeList_Input;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Output_Name;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Output_Index;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Output_Length;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Input_Name;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Input_Index;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Input_Length;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Input_SectionName;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumn_Output_SectionName;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private DevExpress.XtraEditors.SimpleButton btnPdoMappingDelete;
        private DevExpress.XtraEditors.SimpleButton btnPdoMappingEdit;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private DevExpress.XtraTreeList.TreeList IOMapping_TreeList;
        private DevExpress.XtraTreeList.Columns.TreeListColumn Variables_Name;
        private DevExpress.XtraTreeList.Columns.TreeListColumn Variables_Datatype;
        private DevExpress.XtraTreeList.Columns.TreeListColumn Variables_Offset;
        private DevExpress.XtraTreeList.Columns.TreeListColumn Variables_Size;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel5;
        private System.Windows.Forms.Label Variables;
        private DevExpress.XtraTreeList.Columns.TreeListColumn Variables_Variables;
        private DevExpress.XtraTreeList.Columns.TreeListColumn Variables_Comment;
        private System.Windows.Forms.TabPage tabPage_distributedClock;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel6;
        private System.Windows.Forms.Panel panel5;
        private System.Windows.Forms.Label lb_SyncUnitCycle;
        private System.Windows.Forms.Label lb_OperationMode;
        private System.Windows.Forms.Label lb_DistributedClock;
        private System.Windows.Forms.TextBox tB_SyncUnitCycle;
        private System.Windows.Forms.Label lb_ShitTime2;
        private System.Windows.Forms.TextBox tB_ShiftTime2;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel7;
        private DevExpress.XtraTreeList.TreeList treeList_InitCmd;
        private DevExpress.XtraTreeList.Columns.TreeListColumn InittreeList_Transition;
        private DevExpress.XtraTreeList.Columns.TreeListColumn InittreeList_Protocol;
        private DevExpress.XtraTreeList.Columns.TreeListColumn InittreeList_Index;
        private DevExpress.XtraTreeList.Columns.TreeListColumn InittreeList_Value;
        private DevExpress.XtraTreeList.Columns.TreeListColumn InittreeList_Comment;
        private DevExpress.XtraTreeList.Columns.TreeListColumn InittreeList_Access;
        private System.Windows.Forms.TabPage tabPage_AdvOptions;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel11;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.CheckBox cB_CheckRevisionNumber;
        private System.Windows.Forms.CheckBox cB_CheckProductCode;
        private System.Windows.Forms.CheckBox cB_CheckVenderID;
        private System.Windows.Forms.Label lb_StartupChecking;
        private System.Windows.Forms.Label lb_ProcessDataMode;
        private System.Windows.Forms.CheckBox cB_CheckSerialNumber;
        private System.Windows.Forms.CheckBox cB_DisableLRW;
        private System.Windows.Forms.Label lb_SDOAccess;
        private System.Windows.Forms.Label lb_Timeouts;
        private System.Windows.Forms.NumericUpDown UpDown_SDOAccess;
        private DevExpress.XtraTreeList.Columns.TreeListColumn Variables_Key;
        private System.Windows.Forms.Label lb_ms5;
        private System.Windows.Forms.Label lb_ms4;
        private System.Windows.Forms.Label lb_ms3;
        private System.Windows.Forms.Label lb_OpSafeOp;
        private System.Windows.Forms.Label lb_BacktoPreOp;
        private System.Windows.Forms.NumericUpDown numUpDown_OpSafeOp;
        private System.Windows.Forms.NumericUpDown numUpDown_BacktoPreOp;
        private System.Windows.Forms.NumericUpDown numUpDown_PreOpSafeOp;
        private System.Windows.Forms.Label lb_InitPreOp;
        private System.Windows.Forms.Label lb_ms2;
        private System.Windows.Forms.Label lb_ms1;
        private System.Windows.Forms.NumericUpDown numUpDown_InitPreOp;
        private System.Windows.Forms.Label lb_PreOpSafeOp;
        private System.Windows.Forms.CheckBox cB_OutputSize;
        private System.Windows.Forms.Label lb_OverwriteMailboxSize;
        private System.Windows.Forms.NumericUpDown numUpDown_OutputSize;
        private System.Windows.Forms.Label lb_bytes2;
        private System.Windows.Forms.NumericUpDown numUpDown_InputSize;
        private System.Windows.Forms.CheckBox cB_InputSize;
        private System.Windows.Forms.Label lb_bytes1;
        private System.Windows.Forms.NumericUpDown numeUpDown_SMWatchdog;
        private System.Windows.Forms.NumericUpDown numeUpDown_PDIWatchdog;
        private System.Windows.Forms.NumericUpDown numUpDown_Multiplier;
        private System.Windows.Forms.CheckBox cB_SetSMWatchdog;
        private System.Windows.Forms.CheckBox cB_SetPDIWatchdog;
        private System.Windows.Forms.CheckBox cB_SetMultiplier;
        private System.Windows.Forms.Label lb_OverwriteWatchdog;
        private System.Windows.Forms.Label lb_ms6;
        private System.Windows.Forms.NumericUpDown numUpDown_Cyclic;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton rB_StateChange;
        private System.Windows.Forms.RadioButton rB_Cyclic;
        private System.Windows.Forms.Label lb_MailboxMode;
        private System.Windows.Forms.CheckBox cB_PotentialReferenceClock;
        private System.Windows.Forms.Label lb_DistributedClocks;
        private Infralution.Localization.CultureManager cultureManager1;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_Section;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel9;
        private DevExpress.XtraEditors.SimpleButton btnInitCmdNew;
        private DevExpress.XtraEditors.SimpleButton btnInitCmdEdit;
        private DevExpress.XtraEditors.SimpleButton btnInitCmdDelete;
        private DevExpress.XtraEditors.ComboBoxEdit cB_CheckRevNum;
        private DevExpress.XtraEditors.ComboBoxEdit cB_OperationMode;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel8;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel10;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel12;
        private DevExpress.XtraTreeList.TreeList treeList_Parameter;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ParaIndex;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ParaName;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ParaFlags;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ParaType;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ParaValue;
        private DevExpress.XtraEditors.SimpleButton btnParaAdd;
        private DevExpress.XtraEditors.SimpleButton btnParaDelete;
        private DevExpress.XtraEditors.SimpleButton btnParaUpload;
        private DevExpress.XtraEditors.SimpleButton btnAutoFillSymbol;
        private DevExpress.XtraEditors.SimpleButton btnClearSymbol;
        private DevExpress.XtraSplashScreen.SplashScreenManager splashScreenManager;
        private System.Windows.Forms.Label lb_InitCommands;
        private DevExpress.XtraEditors.SimpleButton btnInitCmdCopy;
        private DevExpress.XtraEditors.SimpleButton btnParaDownloadAll;
        private System.Windows.Forms.Label lb_PortA;
        private System.Windows.Forms.TabPage tabPage_Modules;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel13;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Panel panel4;
        private DevExpress.XtraTreeList.TreeList treeListSlot;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeListColumnSlot;
        private System.Windows.Forms.Panel panel6;
        private DevExpress.XtraEditors.LabelControl labelControl10;
        private DevExpress.XtraEditors.LabelControl labelControl9;
        private DevExpress.XtraEditors.LabelControl labelControl8;
        private DevExpress.XtraEditors.LabelControl labelControl6;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel14;
        private DevExpress.XtraEditors.LabelControl labelControlModuleIdent;
        private DevExpress.XtraEditors.LabelControl labelControlModuleName;
        private DevExpress.XtraEditors.LabelControl labelControlModuleDetailName;
        private DevExpress.XtraEditors.LabelControl labelControlSlotIndex;
        private DevExpress.XtraEditors.LabelControl labelControlSlotName;
        private DevExpress.XtraEditors.LabelControl labelControlVendorName;
        private DevExpress.XtraEditors.SimpleButton simpleButtonUnplug;
        private DevExpress.XtraEditors.SimpleButton simpleButtonPlug;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel15;
        private System.Windows.Forms.Panel panel8;
        private System.Windows.Forms.Label lb_UnitName;
        private System.Windows.Forms.Label label_VerNum_Edit;
        private System.Windows.Forms.Label label_ProdCode_Edit;
        private System.Windows.Forms.Label label_Vendor_Edit;
        private System.Windows.Forms.Label label_Descr_Edit;
        private System.Windows.Forms.NumericUpDown numUpDown_NodeId;
        private System.Windows.Forms.Label label_VerNum;
        private System.Windows.Forms.Label label_ProdCode;
        private System.Windows.Forms.Label label_Vendor;
        private System.Windows.Forms.Label label_Descr;
        private System.Windows.Forms.Label label_UnitName;
        private System.Windows.Forms.Label label_NodeId;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.Label lblPhysicsValue;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lb_PortC;
        private System.Windows.Forms.Label lb_PortB;
        private System.Windows.Forms.Label lb_PortD;
        private System.Windows.Forms.Label label_PortC;
        private System.Windows.Forms.Label label_PortB;
        private System.Windows.Forms.Label label_PortD;
        private System.Windows.Forms.Label label_PortA;
        private System.Windows.Forms.Label label_Ports;
        private System.Windows.Forms.Panel panel10;
        private System.Windows.Forms.Label label4;
        private DevExpress.XtraEditors.CheckEdit checkEditRevisionNo;
        private DevExpress.XtraEditors.CheckEdit checkEditProductID;
        private DevExpress.XtraEditors.CheckEdit checkEditVendorID;

        #region Init Command
        /// <summary>
        /// Rebuilds the init command grid from the INI, adding one row per listed section that is
        /// not marked removed. The grid stays empty when there is no ESI or no InitCmdSections
        /// list. Each row keeps its section name so the edit and delete handlers can find the
        /// section again.
        /// </summary>
        private void CreateInitCmdTreeList()
        {
            // Cleared first so that each rebuild replaces the rows instead of adding to them.
            treeList_InitCmd.ClearNodes();

            if (ModuleEcat.Esi == null)
                return;

            var initCmdSectionsValue = DeviceIni.ReadString("Device", "InitCmdSections", "");
            if (string.IsNullOrWhiteSpace(initCmdSectionsValue))
                return;

            string[] initCmdSectionsArray = initCmdSectionsValue.Split(',');
            for (int i = 0; i < initCmdSectionsArray.Length; ++i)
            {
               
                // Any Symbol value that contains "Remove" hides the section. Delete uses this to
                // hide native commands, which stay in the INI.
                if(!DeviceIni.ReadString(initCmdSectionsArray[i], "Symbol", "").Contains("Remove"))//如果是被抹除的Command就不用顯示了
                {
                    // Only sections with MyNativeInitCmd equal to "T" get the "original" tag, and
                    // that tag decides how delete handles the row.
                    bool isNativeModuleInitCmd = DeviceIni.ReadString(initCmdSectionsArray[i], "MyNativeInitCmd", "") == "T" ? true : false;

                    // If Index or SubIndex is missing it reads as -1 and is still shown.
                    int index = DeviceIni.ReadInteger(initCmdSectionsArray[i], "Index", -1);
                    int subIndex = DeviceIni.ReadInteger(initCmdSectionsArray[i], "SubIndex", -1);
                    var transition = DeviceIni.ReadString(initCmdSectionsArray[i], "Transition", "");
                    transition = ShowTrans(transition);

                    var dataTemp = DeviceIni.ReadString(initCmdSectionsArray[i], "Data", "");

                    string type = DeviceIni.ReadString(initCmdSectionsArray[i], "Type", "");

                    int slotIndex = DeviceIni.ReadInteger(initCmdSectionsArray[i], "Slot", -1);

                    var enumList = new Dictionary<string, string>();
                    if (!string.IsNullOrWhiteSpace(type))
                    {
                        // Slot -1 means the command belongs to the device itself. The type is then
                        // looked up in the first ESI device with the same revision and product
                        // code. Otherwise it is looked up in the module plugged into that slot. If
                        // any step finds nothing the dictionary stays empty and no enum text is
                        // shown.
                        if (slotIndex == -1)
                        {
                            enumList = (ModuleEcat.Esi.Devices.Where(x => x.RevisionNo == ModuleEcat.Device.RevisionNo &&
                                                                          x.ProductCode == ModuleEcat.Device.ProductCode)
                               .FirstOrDefault()?.Profile.DataTypes.Where(x => x.Name == type)
                               .FirstOrDefault()?.enumInfo) ?? new Dictionary<string, string>();
                        }
                        else
                        {
                            var slotInfo = ModuleEcat.Slots.SlotList.Where(x => x.SlotIndex == slotIndex).FirstOrDefault();
                            // A slot that is missing or empty leaves enumList empty, so the raw
                            // value is shown.
                            if (slotInfo != null && !slotInfo.Empty)
                                enumList = (ModuleEcat.GetModuleType(slotInfo)?.Profile.DataTypes.Where(x => x.Name == type)
                                   .FirstOrDefault()?.enumInfo) ?? new Dictionary<string, string>();
                        }
                    }

                    // Only non-empty data is converted by data type; blank or whitespace data is
                    // shown as an empty cell.
                    if (!string.IsNullOrWhiteSpace(dataTemp))
                    {
                        dataTemp = Delta.ESIPaser.Utility.GetValueFromDataType(type, dataTemp).ToString();
                    }
                    else
                    {
                        dataTemp = string.Empty;
                    }

                    // For enum types the number is shown as the text of its Enum number; a number
                    // not in the enum is shown as is.
                    if (enumList.Any())
                    {
                        // Leading zeros are stripped before parsing. For example, "0005" becomes
                        // "5" and shows the text of Enum 5. "000" becomes empty, so it is reset to
                        // "0" and maps to Enum 0.
                        dataTemp = dataTemp.TrimStart('0');
                        if (dataTemp == string.Empty)
                            dataTemp = "0";
                        int temp;
                        int.TryParse(dataTemp, out temp);
                        dataTemp = enumList.TryGetValue(temp.ToString(), out string text) ? text : dataTemp;
                    }

                    var comment = DeviceIni.ReadString(initCmdSectionsArray[i], "Comment", "");

                    // Values in order: transition, protocol, index, data, comment, access, INI
                    // section name. The index is hex with a subindex padded to three digits. For
                    // example, index 7186 and subindex 1 give "0x1C12:001", which bt_Delete_Click
                    // parses back.
                    var initCmdNode = treeList_InitCmd.AppendNode(new object[] { transition,
                                                                             "CoE",
                                                                             "0x" + Convert.ToString(index, 16).ToUpper() + ":" + Convert.ToString(subIndex, 16).ToUpper().PadLeft(3, '0'),
                                                                             dataTemp,
                                                                           comment,
                                                                           "RW",
                                                                           initCmdSectionsArray[i]}, null);
                    // Marks native commands so that delete only flags them as removed and does not
                    // drop their section.
                    if (isNativeModuleInitCmd)
                        initCmdNode.Tag = "original";
                }
               
            }
        }

        /// <summary>
        /// Expands two-letter transition codes into readable names. For example, "IP,PS," becomes
        /// "Init-&gt;Pre-Op,Pre-Op-&gt;Safe-Op,", and the trims then drop the trailing comma. None
        /// of the replacement texts contains a later code, so the order of replacements does not
        /// cause double expansion.
        /// </summary>
        private string ShowTrans(string trans)
        {
            if (trans.Contains("PS"))
                trans = trans.Replace("PS", "Pre-Op->Safe-Op");
            if (trans.Contains("SO"))
                trans = trans.Replace("SO", "Safe-Op->Op");
            if (trans.Contains("IP"))
                trans = trans.Replace("IP", "Init->Pre-Op");
            if (trans.Contains("SP"))
                trans = trans.Replace("SP", "Safe-Op->Pre-Op");
            if (trans.Contains("OS"))
                trans = trans.Replace("OS", "Op->Safe-Op");

            // Spaces are trimmed before commas, so a trailing ", " is fully removed, but ", ,"
            // would only lose its last comma.
            trans = trans.TrimEnd(' ');
            trans = trans.TrimEnd(',');

            return trans;
        }

        /// <summary>
        /// Both the focus event and the focus-changed event refresh InitCmdNode and then the button
        /// states, so the buttons match the selected row.
        /// </summary>
        private void treeList_InitCmd_AfterFocusNode(object sender, NodeEventArgs e)
        {
            GetInitCmdsFocusNode();
            ShowInitCmdsButton();
        }

        private void treeList_InitCmd_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            GetInitCmdsFocusNode();
            ShowInitCmdsButton();
        }

        /// <summary>
        /// Edit and delete are enabled only while a row is held in InitCmdNode, which keeps both
        /// handlers from reading a null node.
        /// </summary>
        private void ShowInitCmdsButton()
        {
            if (InitCmdNode == null)
            {
                btnInitCmdDelete.Enabled = false;
                btnInitCmdEdit.Enabled = false;
            }
            else
            {
                btnInitCmdDelete.Enabled = true;
                btnInitCmdEdit.Enabled = true;
            }
        }

        /// <summary>
        /// When the grid has focus or holds rows, the focused node is taken. When the grid is empty
        /// the node is cleared, so the buttons turn off after the last row goes.
        /// </summary>
        private void GetInitCmdsFocusNode()
        {
            if (treeList_InitCmd.HasFocus)
            {
                InitCmdNode = treeList_InitCmd.FocusedNode;
                return;
            }

            if (treeList_InitCmd.AllNodesCount == 0)
            {
                InitCmdNode = null;
                return;
            }

            InitCmdNode = treeList_InitCmd.FocusedNode;
        }

        /// <summary>
        /// Regenerates the temporary ENI so the add dialog sees the init commands already in it,
        /// closes the wait form, then shows the dialog. The grid is rebuilt from the INI only after
        /// the dialog returns OK.
        /// </summary>
        private void bt_New_Click(object sender, EventArgs e)
        {
            
            splashScreenManager.ShowWaitForm();
            var form = new AddCoEInitCommandForm(InitSettingMode.Add, ModuleEcat);
            // Both the new and edit handlers use the same temporary ENI path under the project
            // folder, and it is overwritten on each call.
            var eniPath = EIPBuilder.Utility.ProjectInfo.EcatProjectPath + "\\ENIBuilder\\ENI\\tempENI.xml";
            IsDuplicateInitCmdFromENI(eniPath);
            // CoeInitCmdList is passed by ref, so the dialog works with the list that was just
            // refreshed from the ENI.
            form.InitCmdAttach(DeviceIni, null, ref CoeInitCmdList);
            splashScreenManager.CloseWaitForm();
           
            if (form.ShowDialog() == DialogResult.OK)
                CreateInitCmdTreeList();
            
        }

        /// <summary>
        /// Same flow as bt_New_Click, except that the section of the focused row is passed so the
        /// dialog edits it. InitCmdNode must not be null here.
        /// </summary>
        private void bt_Edit_Click(object sender, EventArgs e)
        {
            splashScreenManager.ShowWaitForm();
            // The section name is read from the node before the dialog opens.
            var originalSection = InitCmdNode.GetValue(INITCMD_SECTION).ToString();
            
            var form = new AddCoEInitCommandForm(InitSettingMode.Edit, ModuleEcat);
            var eniPath = EIPBuilder.Utility.ProjectInfo.EcatProjectPath + "\\ENIBuilder\\ENI\\tempENI.xml";
            IsDuplicateInitCmdFromENI(eniPath);
            form.InitCmdAttach(DeviceIni, originalSection, ref CoeInitCmdList);
            var dialogResult = form.ShowDialog();
            splashScreenManager.CloseWaitForm();
            if (dialogResult == DialogResult.OK)
                CreateInitCmdTreeList();
        }

        /// <summary>
        /// After confirmation, deletes the focused init command. Native commands are flagged as
        /// removed; all others are taken out of the section list and their section is deleted. Undo
        /// snapshots are pushed before and after, each taken with the INI file text and path
        /// current at that moment.
        /// </summary>
        private void bt_Delete_Click(object sender, EventArgs e)
        {
            if (DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATSlave", "DeleteInit")
                                                         + "?", Resource.Resx.MultiLanguage.GetString("Common", "WARNING") + "!",
                                                           MessageBoxButtons.OKCancel, MessageBoxIcon.Question) == DialogResult.OK)
            {
                var operate = EIPBuilder.Utility.ProjectInfo.GetOperator();
                // The INI text is stored before the first push so the "before" snapshot holds the
                // state prior to deletion.
                EcatUtility.SlaveSettingTabState.DeviceIni = System.IO.File.ReadAllText(DeviceIni.IniPath);
                EcatUtility.SlaveSettingTabState.DeviceIniPath = DeviceIni.IniPath;
                EcatUtility.UndoRedoMemonto.Push(operate.GetNetwork(), NodeId, ModuleId, IsRight, true);
                var index = InitCmdNode.GetValue(INITCMD_INDEX).ToString();
                // The index cell is split at ':' and both parts are parsed as hex. For example,
                // "0x1C12:001" gives 7186 and 1; base-16 Convert accepts the "0x" prefix.
                var indexInt = Convert.ToInt32(index.Split(':')[0],16);
                var subIndexInt = Convert.ToInt32(index.Split(':')[1],16);
                var section = InitCmdNode.GetValue(INITCMD_SECTION).ToString();

                // Removes every entry with this index and subindex from the ENI list, duplicates
                // included.
                CoeInitCmdList.RemoveAll((i) =>
                {
                    return i.Index == indexInt && i.SubIndex == subIndexInt;
                });

                // Native rows stay in the INI, marked with Symbol=Remove, which
                // CreateInitCmdTreeList then skips.
                if (InitCmdNode.Tag != null && InitCmdNode.Tag.ToString() == "original")
                {
                    DeviceIni.WriteString(section, "Symbol", "Remove");
                }
                else
                {
                    // Rebuilds the comma list without this section. For example, "S1,S2,S3"
                    // without S2 becomes "S1,S3". Remove drops only the first match.
                    var initCmdSections = DeviceIni.ReadString("Device", "InitCmdSections", "").Split(',').ToList();
                    initCmdSections.Remove(section);//一併清除init指令
                    var str = string.Empty;
                    foreach (var initSection in initCmdSections)
                        str += initSection + ",";
                    str = str.Trim(',');
                    DeviceIni.WriteString("Device", "InitCmdSections", str);
                    DeviceIni.RemoveSection(section);
                }
                // The file must be saved before the text is read back, or the "after" snapshot
                // would hold the pre-delete INI.
                DeviceIni.SaveToFile();
                CreateInitCmdTreeList();//重畫畫面
                EcatUtility.SlaveSettingTabState.DeviceIni = System.IO.File.ReadAllText(DeviceIni.IniPath);
                EcatUtility.SlaveSettingTabState.DeviceIniPath = DeviceIni.IniPath;
                EcatUtility.UndoRedoMemonto.Push(operate.GetNetwork(), NodeId, ModuleId, IsRight, false);

            }
        }

        /// <summary>
        /// 產生在ENI之中的Init指令
        /// </summary>
        /// <param name="eniFilePath"></param>
        /// <returns></returns>
        private bool IsDuplicateInitCmdFromENI(string eniFilePath)
        {
            // Regenerates the ENI at eniFilePath and reloads CoeInitCmdList with the CoE init
            // commands found there for this slave's station address. With no NwForm it returns
            // false and leaves the list as it was. The list is cleared only once generation has
            // been attempted.
            bool checkBool = false;
            if (NwForm != null)
            {
                checkBool = NwForm.GenerateEni(eniFilePath);
            }
            else{ return checkBool; /*取消*/}
            CoeInitCmdList.Clear();
            // The result of GenerateEni is replaced by the result of the ENI read, so the return
            // value reflects only the read.
            checkBool = ENI.GetCoeInitCmds(eniFilePath, ModuleEcat.StationAddress.Value, ref CoeInitCmdList);
            return checkBool;
        }

        private void btnInitCmdCopy_Click(object sender, EventArgs e)
        {
            // Identity values default to 0 when the INI lacks them. The copy dialog gets them
            // along with the station address and the INI.
            int vendorId = DeviceIni.ReadInteger("Vendor", "Id", 0);
            int productCode = DeviceIni.ReadInteger("Device", "ProductCode", 0);
            int revisionNo = DeviceIni.ReadInteger("Device", "RevisionNo", 0);
            CopyInitCmdForm form = new CopyInitCmdForm();
            form.CopyInitCmdAttach(ModuleEcat.StationAddress, DeviceIni, vendorId, productCode, revisionNo);
            if (form.ShowDialog() == DialogResult.OK)
                this.CopyInitCmdForm();
        }

        private void CopyInitCmdForm()
        {
        }

        #endregion Init Command

        #region PDO mapping
        /// <summary>
        /// Adds one I/O mapping row per PDO entry: TxPdo sections are shown as "IN:" and RxPdo
        /// sections as "OUT:". Only PDOs on SM_INPUT or SM_OUTPUT that are not marked removed are
        /// read. Rows appear only for entries whose key exists in TagForIsp.IoMappingDic.
        /// </summary>
        private void CreateIOMappingTreeList(PdoType type)
        {
            string pdoType = type == PdoType.TxPdo ? "TxPdoSections" : "RxPdoSections";

            string[] pdoSections = DeviceIni.ReadString("Device", pdoType, "", 1024).Split(',');

            // Running bit offset across all PDOs of this type. Each row shows the offset before
            // its own bits are added. For example, entries of 16, 16 and 8 bits show offsets 0, 16
            // and 32.
            float allInOutBits = 0.0f;//入出站的總bits數
            var typeStr = DeviceIni.ReadString("Device", "Type", "", 1024);
            foreach (var pdo in pdoSections)
            {
                var pdoSmValue = DeviceIni.ReadString(pdo, "Sm", "-1");
                // A PDO with no Sm value reads as "-1" and is skipped entirely.
                if (pdoSmValue != "-1")
                {
                    if (pdoSmValue == SM_INPUT || pdoSmValue == SM_OUTPUT)
                    {
                        if (!DeviceIni.ReadString(pdo, "Symbol", "").Contains("Remove"))
                        {
                            string pdoName = DeviceIni.ReadString(pdo, "Name", "");
                            int pdoIndex = DeviceIni.ReadInteger(pdo, "Index", -1);

                            foreach (var entry in DeviceIni.ReadString(pdo, "EntrySections", "", 1024).Split(','))
                            {
                                if (!DeviceIni.ReadString(entry, "Symbol", "").Contains("Remove"))
                                {
                                    var entryIndex = DeviceIni.ReadInteger(entry, "Index", -1);
                                    // Entries with index 0 are skipped and do not advance the
                                    // offset. A missing Index reads as -1 and is kept.
                                    if (entryIndex != 0)
                                    {
                                        int subIndex = DeviceIni.ReadInteger(entry, "SubIndex", -1);
                                        float bits = DeviceIni.ReadInteger(entry, "BitLen", 0);
                                        // Zero-length entries add no row and no offset.
                                        if (bits != 0.0f)
                                        {
                                            var dataType = DeviceIni.ReadString(entry, "DataType", "");
                                            string symbolName = DeviceIni.ReadString(entry, "Name", "");
                                            // Display name is built as
                                            // type[station].pdoName.entryName.
                                            string deviceName = typeStr + "[" + ModuleEcat.StationAddress + "]." + pdoName + "." + symbolName;
                                            string position = type == PdoType.TxPdo ? "IN:" : "OUT:";
                                            // Key is station, PDO index, entry index and subindex
                                            // in decimal joined by dots, e.g. "1001.6656.24577.1".
                                            // It is stored in the hidden key column and used by
                                            // the cell edit handler.
                                            string key =
                                            ModuleEcat.StationAddress.ToString() + "." + pdoIndex.ToString() + "." + entryIndex.ToString() +
                                            "." + subIndex.ToString();
                                            //這行是暫時改， 先不讓對應的point關鍵字出現null
                                            if (!TagForIsp.IoMappingDic.ContainsKey(key))
                                            {
                                                // An entry without a mapping adds no row but still
                                                // advances the offset, so later rows keep the right
                                                // bit position.
                                                allInOutBits += bits;
                                                continue;
                                            }
                                            string symbol = TagForIsp.IoMappingDic[key].Symbol;
                                            string comment = TagForIsp.IoMappingDic[key].Comment;

                                            IOMapping_TreeList.AppendNode(new object[] { deviceName,
                                                                                     dataType,
                                                                                     position + " " + allInOutBits.ToString(),
                                                                                     bits.ToString()    + " bits",
                                                                                     symbol,
                                                                                     comment,
                                                                                     key
                                                                                     }, null);
                                            // The offset is advanced only after the row is added,
                                            // so the row shows its start bit.
                                            allInOutBits += bits;
                                        }
                                    }
                                }

                            }
                        }
                    }
                }
            }
            return;
        }
        #endregion

        #region Events

        /// <summary>
        /// IO Mapping code
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void IOMapping_TreeList_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            // Writes I/O mapping edits back to TagForIsp.IoMappingDic using the row key. A column
            // whose Tag contains "comment" updates the comment. Any other column is treated as a
            // symbol edit and goes through UpdateSymbolIOMappingDic. Each accepted change is
            // bracketed by undo pushes and marks the project as operated.
            var column = (e.Column.Tag as string);
            var key = e.Node.GetValue(IO_MAPPING_COL_KEY).ToString();
            var operate = EIPBuilder.Utility.ProjectInfo.GetOperator();
            // The column Tag is read as a string, so every editable column needs a Tag for this
            // check.
            if (column.Contains("comment"))
            {
                EcatUtility.UndoRedoMemonto.Push(operate.GetNetwork(), NodeId, ModuleId, IsRight, true);
                // The comment is stored even when it did not change.
                TagForIsp.IoMappingDic[key].Comment = e.Value.ToString();
                EIPBuilder.Utility.ProjectInfo.IsOperated = true;
                EcatUtility.UndoRedoMemonto.Push(operate.GetNetwork(), NodeId, ModuleId, IsRight, false);
                return;
            }

            if(//即使為空也要讓他進來改Symbol
                !IOMapping_TreeList.ActiveEditor.OldEditValue.ToString().Trim().Equals(e.Value.ToString().Trim()))
            {
                EcatUtility.UndoRedoMemonto.Push(operate.GetNetwork(), NodeId, ModuleId, IsRight, true);
                var result = TagForIsp.UpdateSymbolIOMappingDic(key, e.Value.ToString());
                // A rejected symbol shows a warning and puts the symbol stored in the dictionary
                // back into the cell, so the grid and the dictionary stay in step.
                if (!result)
                {
                    DevExpress.XtraEditors.XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("SlaveConfig", "ErrorSymbol"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Node.SetValue(IO_MAPPING_COL_SYMBOL, TagForIsp.IoMappingDic[key].Symbol);//將Symbol恢復原始值
                    return;
                }
                EcatUtility.UndoRedoMemonto.Push(operate.GetNetwork(), NodeId, ModuleId, IsRight, false);
                EIPBuilder.Utility.ProjectInfo.IsOperated = true;
            }
        }
        #endregion

        #region 驗證非System Tag

        /// <summary>
        /// 驗證是否為非系統Tag命名慣例
        /// </summary>
        /// <param name="variableOrComment">驗證的類型 variable|comment</param>
        /// <param name="newTag">驗證的表達式</param>
        /// <returns></returns>
        private bool CheckTagRule(string variableOrComment, string newTag)
        {
            // Returns false when newTag exactly matches, case-sensitive, any device name or symbol
            // in the mapping dictionary; otherwise true, which includes an empty dictionary.
            foreach (KeyValuePair<string, IOMappingInfo> map in TagForIsp.IoMappingDic)
            {
                if (map.Value.DeviceName == newTag)
                    return false;
                if (map.Value.Symbol == newTag)
                    return false;
            }

            return true;
        }
        #endregion
    }
}
