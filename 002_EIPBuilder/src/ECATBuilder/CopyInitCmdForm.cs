/*
 * Lists the other slave nodes in the project whose device ini has the same vendor id, product code
 * and revision number as the current device, and copies the current device's init command sections
 * into the ini files of the nodes the user checks. CopyInitCmdAttach must run before the form
 * loads, because ShowCopyList, called from Load, compares against the values it stores. On OK,
 * CheckDeviceIniCmd reads the source ini once into a dictionary keyed by Index:SubIndex. For each
 * checked node, IsReplaceSameInitCmd decides whether to ask before overwriting, then CopyInitCmd
 * writes the sections. A node's ini is found at ProjectPath\~<CpuModule.CreateTime>.ini.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Resource.Resx;
using Delta.IO;

namespace ECATBuilder
{
    public class CopyInitCmdForm : Form
    {
        /// <summary>
        /// Tree list column positions for the node id and the ini name. They must match the order
        /// of the value array appended in ShowCopyList, where column 1 holds the node name.
        /// </summary>
        private static int CURR_NODEID = 0;
        private static int CURR_ININAME = 2;

        /// <summary>
        /// Station address of the source node, used to leave that node out of the list and shown in
        /// lbNodeID.
        /// </summary>
        private uint NodeID;
        /// <summary>
        /// Together with the product code and revision number below, this is the identity that a
        /// node's device ini must match to be listed.
        /// </summary>
        private Int32 currVendorID;
        private Int32 currProCode;
        private Int32 currRevNum;

        /// <summary>
        /// Source ini whose init command sections are read by CheckDeviceIniCmd.
        /// </summary>
        private Ini DeviceIni;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private DevExpress.XtraTreeList.TreeList treeList_CopyInitCmd;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel2;
        private DevExpress.XtraEditors.SimpleButton btnOk;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private DevExpress.XtraEditors.LabelControl lb_Show;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_NodeID;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_Name;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_iniName;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel4;
        private DevExpress.XtraEditors.CheckEdit checkBox_All;
        private Infralution.Localization.CultureManager cultureManager1;
        private DevExpress.XtraEditors.LabelControl lbNodeID;


        public CopyInitCmdForm()
        {
            InitializeComponent();
        }

        //當同ECAT Device and RevNo時才顯示出來
        public void CopyInitCmdAttach(uint? nodeID, Ini deviceIni, int vendorId, int proCode, int revNum)
        {
            // A null nodeID makes this cast throw InvalidOperationException.
            this.NodeID = (uint)nodeID;
            this.DeviceIni=deviceIni;
            this.currVendorID = vendorId;
            this.currProCode = proCode;
            this.currRevNum = revNum;
        }

        private void CopyInitCmdForm_Load(object sender, EventArgs e)
        {
            ShowCopyList();
        }

        private bool CheckSameDevice(string file)
        {
            // Keys missing from the ini read as 0, so such a file matches only when the current
            // identity values are also 0.
            Ini deviceIni = new Ini(string.Format("{0}\\~{1}.ini", EIPBuilder.Utility.ProjectInfo.ProjectPath, file), null, true);
            Int32 vendorId = deviceIni.ReadInteger("Vendor", "Id", 0);
            Int32 proCode = deviceIni.ReadInteger("Device", "ProductCode", 0);
            Int32 revNum = deviceIni.ReadInteger("Device", "RevisionNo", 0);
            // All three values must be equal; a different revision alone excludes the node.
            if (vendorId == currVendorID && proCode == currProCode && revNum == currRevNum)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private void ShowCopyList()
        {
            //treeList_CopyInitCmd
            lbNodeID.Text = MultiLanguage.GetString("ECATSlave", "CurrentNodeID") + @": " + NodeID.ToString();
            EIPBuilder.NetworkNode.BaseOperator ecatOperator = EIPBuilder.Utility.ProjectInfo.GetOperator();

            foreach (int id in ecatOperator.GetAllNodeId())
            {
                var slaveNode = ecatOperator.GetNode(id);
                // The module's CreateTime is used as the ini file name stem, here and again in
                // btnOk_Click through the third tree column.
                string file = slaveNode.CpuModule.CreateTime;
                if (CheckSameDevice(file))
                {
                    UInt32 slaveNodeID = ((ModuleECAT)slaveNode.CpuModule.ModuleBase).StationAddress.Value;
                    // Skips the source node itself by comparing station addresses, not loop ids.
                    if (slaveNodeID != NodeID)
                    {
                        object[] obj = { slaveNodeID, slaveNode.NodeName, file };
                        treeList_CopyInitCmd.AppendNode(obj, null);
                    }
                }
            }
        }

        private void CopyInitCmdForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in InitializeComponent, so these keys reach the form even when a
            // child control has focus. KeyData includes modifiers, so Shift+Escape does not match.
            if (e.KeyData == Keys.Escape)
            {
                this.Close();
            }
            if (e.KeyData == Keys.Return)
            {
                btnOk.PerformClick();
            }
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            // Built once and shared by every checked target.
            Dictionary<string, string[]> currDeviceDic = CheckDeviceIniCmd();
            foreach (var item in this.treeList_CopyInitCmd.GetAllCheckedNodes())
            {
                string nodeId = item.GetValue(CURR_NODEID).ToString();
                string iniName = item.GetValue(CURR_ININAME).ToString();
                var ini = new Ini(EIPBuilder.Utility.ProjectInfo.ProjectPath + "\\~" + iniName + ".ini", null, true);
                // Cancelling the warning skips only this node, and the loop goes on with the next
                // checked node.
                if (IsReplaceSameInitCmd(ini, currDeviceDic))
                {
                    if (DevExpress.XtraEditors.XtraMessageBox.Show(MultiLanguage.GetString("ECATSlave", "CopyInitCmd") + "!\n" +
                        MultiLanguage.GetString("ECATSlave", "ReplaceInitCmd") +
                        " (" + nodeId + ") ?", "ECAT Builder", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) == DialogResult.OK)
                    {
                        CopyInitCmd(ini, currDeviceDic);
                    }
                }
                else
                {
                    CopyInitCmd(ini, currDeviceDic);
                }
            }
        }

        /// <summary>
        /// For each source entry whose MyNativeInitCmd is not "T", a section already named in the
        /// target's list is removed and then rewritten, so keys it held before are dropped. A
        /// section not yet listed is instead added to InitCmdSections. Entries marked "T" have
        /// their keys written without removing the section or touching the list. For example,
        /// target list "A,B" and source sections B and C: B is removed and rewritten, C is appended
        /// to give "A,B,C". The file is saved after every entry.
        /// </summary>
        private void CopyInitCmd(Ini ini, Dictionary<string, string[]> DeviceDic)
        {
            //Remove Section before copy
            string[] initSection = ini.ReadString("Device", "InitCmdSections", "").Split(',');
            foreach (KeyValuePair<string, string[]> kp in DeviceDic)
            {
                // Positions follow the array layout built in CheckDeviceIniCmd.
                string keyInitSec = kp.Value[0];
                string keySym = kp.Value[1];
                string keyTrans = kp.Value[2];
                string keyIndex = kp.Value[3];
                string keySubIndex = kp.Value[4];
                string keyType = kp.Value[5];
                string keyData = kp.Value[6];
                string keyMyNatInitCmd = kp.Value[7];
                string keyCcs = kp.Value[8];
                string keyCom = kp.Value[9];
                string keyCopAcc = kp.Value[10];
                if (keyMyNatInitCmd != "T")
                {
                    if (initSection.Contains(keyInitSec))
                    {
                        ini.RemoveSection(keyInitSec);
                    }
                    else
                    {
                        // Re-read on each append so several new sections accumulate. An empty list
                        // gives just "A".
                        string s = ini.ReadString("Device", "InitCmdSections", "");
                        s = string.IsNullOrEmpty(s) ? keyInitSec : s + "," + keyInitSec;
                        ini.WriteString("Device", "InitCmdSections", s);
                    }
                }
                ini.WriteString(keyInitSec, "Symbol", keySym);
                ini.WriteString(keyInitSec, "MyNativeInitCmd", keyMyNatInitCmd);
                ini.WriteString(keyInitSec, "CompleteAccess", keyCopAcc);
                ini.WriteString(keyInitSec, "Transition", keyTrans);
                ini.WriteString(keyInitSec, "Index", keyIndex);
                ini.WriteString(keyInitSec, "SubIndex", keySubIndex);
                ini.WriteString(keyInitSec, "Type", keyType);
                ini.WriteString(keyInitSec, "Ccs", keyCcs);
                ini.WriteString(keyInitSec, "Comment", keyCom);
                ini.WriteString(keyInitSec, "Data", keyData);
                ini.SaveToFile();
            }
        }

        /// <summary>
        /// Returns true at the first target section whose Index:SubIndex exists in the source and
        /// whose values differ, and false when none does. Sections marked "T" are compared only
        /// when their Symbol contains "Edit" or "Remove", and then only on Data. Other sections are
        /// compared on Data, Ccs, CompleteAccess and Transition, while Symbol, Type and Comment are
        /// ignored. For example, a target section with Index "1000", SubIndex "0" and Data "1"
        /// against a source "1000:0" entry with Data "2" returns true.
        /// </summary>
        private bool IsReplaceSameInitCmd(Ini ini, Dictionary<string, string[]> DeviceDic)
        {
            // A target section counts as matching when its Index:SubIndex key exists in the source
            // dictionary. The source values are then taken from that dictionary entry.
            string[] secttion = ini.ReadString("Device", "InitCmdSections", "").Split(',');
            foreach (string sec in secttion)
            {
                string strSym = ini.ReadString(sec, "Symbol");
                string strIndex = ini.ReadString(sec, "Index");
                string strSubIndex = ini.ReadString(sec, "SubIndex");
                string strNatInitCmd = ini.ReadString(sec, "MyNativeInitCmd");
                if (DeviceDic.TryGetValue(strIndex + ':' + strSubIndex, out string[] source))
                {
                    if (strNatInitCmd == "T")
                    {
                        if (strSym.Contains("Edit") || strSym.Contains("Remove"))
                        {
                            string strData = ini.ReadString(sec, "Data");
                            // Index 6 holds Data in the source array.
                            string Data = source[6];
                            if (strData != Data)
                            {
                                return true;
                            }
                        }
                    }
                    else
                    {
                        string strData = ini.ReadString(sec, "Data");
                        string Data = source[6];
                        string strCCS = ini.ReadString(sec, "Ccs");
                        // Indexes 8, 10 and 2 hold Ccs, CompleteAccess and Transition.
                        string CCS = source[8];
                        string strCopAcc = ini.ReadString(sec, "CompleteAccess");
                        string CopAcc = source[10];
                        string strTrans = ini.ReadString(sec, "Transition");
                        string Trans = source[2];

                        if ((strData != Data) || (strCCS != CCS) || (strCopAcc != CopAcc) || (strTrans != Trans))
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }


        /// <summary>
        /// Each array holds, in order: section name, Symbol, Transition, Index, SubIndex, Type,
        /// Data, MyNativeInitCmd, Ccs, Comment, CompleteAccess. CopyInitCmd and
        /// IsReplaceSameInitCmd read it by these positions.
        /// </summary>
        private Dictionary<string, string[]> CheckDeviceIniCmd()
        {
            Dictionary<string, string[]> dic = new Dictionary<string, string[]>();
            // Empty names are dropped, so an empty list gives no sections.
            string[] secttion = DeviceIni.ReadString("Device", "InitCmdSections", "").Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string sec in secttion)
            {
                string[] strSlaveInitCmd = new string[11]; //11 column
                strSlaveInitCmd[0] = sec;//InitCmd Section
                strSlaveInitCmd[1] = DeviceIni.ReadString(sec, "Symbol");
                strSlaveInitCmd[2] = DeviceIni.ReadString(sec, "Transition");
                strSlaveInitCmd[3] = DeviceIni.ReadString(sec, "Index");
                strSlaveInitCmd[4] = DeviceIni.ReadString(sec, "SubIndex");
                strSlaveInitCmd[5] = DeviceIni.ReadString(sec, "Type");
                strSlaveInitCmd[6] = DeviceIni.ReadString(sec, "Data");
                strSlaveInitCmd[7] = DeviceIni.ReadString(sec, "MyNativeInitCmd");
                strSlaveInitCmd[8] = DeviceIni.ReadString(sec, "Ccs");
                strSlaveInitCmd[9] = DeviceIni.ReadString(sec, "Comment");
                strSlaveInitCmd[10] = DeviceIni.ReadString(sec, "CompleteAccess");
                // The key is Index and SubIndex joined by a colon, such as "1000:0". Two sections
                // with the same pair make Add throw ArgumentException.
                dic.Add(strSlaveInitCmd[3] + ':' + strSlaveInitCmd[4], strSlaveInitCmd);//[index:SubIndex]
            }
            return dic;
        }


        /// <summary>
        /// Sets every row's check box to the state of checkBox_All, which decides which nodes
        /// btnOk_Click copies to.
        /// </summary>
        private void checkBox_All_CheckedChanged(object sender, EventArgs e)
        {
            if (checkBox_All.Checked)
            {
                foreach (DevExpress.XtraTreeList.Nodes.TreeListNode node in this.treeList_CopyInitCmd.GetNodeList())
                {
                    node.Checked = true;
                }
            }
            else
            {
                foreach (DevExpress.XtraTreeList.Nodes.TreeListNode node in this.treeList_CopyInitCmd.GetNodeList())
                {
                    node.Checked = false;
                }
            }
        }

        private void cultureManager1_UICultureChanged(System.Globalization.CultureInfo newCulture)
        {
            System.Globalization.CultureInfo CurCultur = Infralution.Localization.CultureManager.ApplicationUICulture;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The tree list shows check boxes, which GetAllCheckedNodes relies on. Its three columns
        /// are added in the order node id, name, ini name, the same order as the value array in
        /// ShowCopyList. Both buttons set a DialogResult, and cultureManager1 manages this form.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CopyInitCmdForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.treeList_CopyInitCmd = new DevExpress.XtraTreeList.TreeList();
            this.treeList_NodeID = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_Name = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_iniName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.btnOk = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.lb_Show = new DevExpress.XtraEditors.LabelControl();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.checkBox_All = new DevExpress.XtraEditors.CheckEdit();
            this.lbNodeID = new DevExpress.XtraEditors.LabelControl();
            this.cultureManager1 = new Infralution.Localization.CultureManager();
            this.tableLayoutPanel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeList_CopyInitCmd)).BeginInit();
            this.tableLayoutPanel2.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkBox_All.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.treeList_CopyInitCmd, 1, 2);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 1, 3);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel4, 1, 1);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // treeList_CopyInitCmd
            // 
            resources.ApplyResources(this.treeList_CopyInitCmd, "treeList_CopyInitCmd");
            this.treeList_CopyInitCmd.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeList_NodeID,
            this.treeList_Name,
            this.treeList_iniName});
            this.treeList_CopyInitCmd.Name = "treeList_CopyInitCmd";
            this.treeList_CopyInitCmd.OptionsClipboard.AllowCopy = DevExpress.Utils.DefaultBoolean.True;
            this.treeList_CopyInitCmd.OptionsClipboard.CopyNodeHierarchy = DevExpress.Utils.DefaultBoolean.True;
            this.treeList_CopyInitCmd.OptionsView.ShowCheckBoxes = true;
            // 
            // treeList_NodeID
            // 
            resources.ApplyResources(this.treeList_NodeID, "treeList_NodeID");
            this.treeList_NodeID.FieldName = "Node ID";
            this.treeList_NodeID.Name = "treeList_NodeID";
            this.treeList_NodeID.OptionsColumn.AllowEdit = false;
            // 
            // treeList_Name
            // 
            resources.ApplyResources(this.treeList_Name, "treeList_Name");
            this.treeList_Name.FieldName = "Name";
            this.treeList_Name.Name = "treeList_Name";
            this.treeList_Name.OptionsColumn.AllowEdit = false;
            // 
            // treeList_iniName
            // 
            resources.ApplyResources(this.treeList_iniName, "treeList_iniName");
            this.treeList_iniName.FieldName = "treeList_iniName";
            this.treeList_iniName.Name = "treeList_iniName";
            // 
            // tableLayoutPanel2
            // 
            resources.ApplyResources(this.tableLayoutPanel2, "tableLayoutPanel2");
            this.tableLayoutPanel2.Controls.Add(this.btnOk, 1, 0);
            this.tableLayoutPanel2.Controls.Add(this.btnCancel, 2, 0);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            // 
            // btnOk
            // 
            resources.ApplyResources(this.btnOk, "btnOk");
            this.btnOk.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnOk.Appearance.Font")));
            this.btnOk.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnOk.Appearance.FontSizeDelta")));
            this.btnOk.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnOk.Appearance.FontStyleDelta")));
            this.btnOk.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnOk.Appearance.GradientMode")));
            this.btnOk.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnOk.Appearance.Image")));
            this.btnOk.Appearance.Options.UseFont = true;
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Name = "btnOk";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            resources.ApplyResources(this.btnCancel, "btnCancel");
            this.btnCancel.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnCancel.Appearance.Font")));
            this.btnCancel.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnCancel.Appearance.FontSizeDelta")));
            this.btnCancel.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnCancel.Appearance.FontStyleDelta")));
            this.btnCancel.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnCancel.Appearance.GradientMode")));
            this.btnCancel.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnCancel.Appearance.Image")));
            this.btnCancel.Appearance.Options.UseFont = true;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Name = "btnCancel";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.lb_Show, 0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // lb_Show
            // 
            resources.ApplyResources(this.lb_Show, "lb_Show");
            this.lb_Show.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("lb_Show.Appearance.Font")));
            this.lb_Show.Appearance.FontSizeDelta = ((int)(resources.GetObject("lb_Show.Appearance.FontSizeDelta")));
            this.lb_Show.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("lb_Show.Appearance.FontStyleDelta")));
            this.lb_Show.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("lb_Show.Appearance.GradientMode")));
            this.lb_Show.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("lb_Show.Appearance.Image")));
            this.lb_Show.Name = "lb_Show";
            // 
            // tableLayoutPanel4
            // 
            resources.ApplyResources(this.tableLayoutPanel4, "tableLayoutPanel4");
            this.tableLayoutPanel4.Controls.Add(this.checkBox_All, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.lbNodeID, 1, 0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            // 
            // checkBox_All
            // 
            resources.ApplyResources(this.checkBox_All, "checkBox_All");
            this.checkBox_All.Name = "checkBox_All";
            this.checkBox_All.Properties.AccessibleDescription = resources.GetString("checkBox_All.Properties.AccessibleDescription");
            this.checkBox_All.Properties.AccessibleName = resources.GetString("checkBox_All.Properties.AccessibleName");
            this.checkBox_All.Properties.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("checkBox_All.Properties.Appearance.Font")));
            this.checkBox_All.Properties.Appearance.FontSizeDelta = ((int)(resources.GetObject("checkBox_All.Properties.Appearance.FontSizeDelta")));
            this.checkBox_All.Properties.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("checkBox_All.Properties.Appearance.FontStyleDelta")));
            this.checkBox_All.Properties.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("checkBox_All.Properties.Appearance.GradientMode")));
            this.checkBox_All.Properties.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("checkBox_All.Properties.Appearance.Image")));
            this.checkBox_All.Properties.Appearance.Options.UseFont = true;
            this.checkBox_All.Properties.AutoHeight = ((bool)(resources.GetObject("checkBox_All.Properties.AutoHeight")));
            this.checkBox_All.Properties.Caption = resources.GetString("checkBox_All.Properties.Caption");
            this.checkBox_All.Properties.DisplayValueChecked = resources.GetString("checkBox_All.Properties.DisplayValueChecked");
            this.checkBox_All.Properties.DisplayValueGrayed = resources.GetString("checkBox_All.Properties.DisplayValueGrayed");
            this.checkBox_All.Properties.DisplayValueUnchecked = resources.GetString("checkBox_All.Properties.DisplayValueUnchecked");
            this.checkBox_All.CheckedChanged += new System.EventHandler(this.checkBox_All_CheckedChanged);
            // 
            // lbNodeID
            // 
            resources.ApplyResources(this.lbNodeID, "lbNodeID");
            this.lbNodeID.Name = "lbNodeID";
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            this.cultureManager1.UICultureChanged += new Infralution.Localization.CultureManager.CultureChangedHandler(this.cultureManager1_UICultureChanged);
            // 
            // CopyInitCmdForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.Name = "CopyInitCmdForm";
            this.Load += new System.EventHandler(this.CopyInitCmdForm_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CopyInitCmdForm_KeyDown);
            this.tableLayoutPanel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.treeList_CopyInitCmd)).EndInit();
            this.tableLayoutPanel2.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            this.tableLayoutPanel3.PerformLayout();
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.checkBox_All.Properties)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
