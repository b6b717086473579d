/*
 * Scans an ECAT network through ECATCommunication and lists each slave found in a tree, adding the
 * slave's plugged modules as child rows when the controller supports the extra scan. The user can
 * then settle duplicate station addresses, and the current project is rebuilt from the tree. The
 * scan handlers fill ScanDataList and ScanModuleDataList, write one root row per slave with its
 * ScanInfo in the last cell, and call CheckConflict to rebuild treeNodeInfoList, which the
 * cell-style, cell-edit and Keep handlers read and change. The join button renumbers conflicting
 * rows first; only when no conflict is left does it check ESI entries, replace the project and
 * walk the slave links depth-first to add stations and modules. Every station address used in the
 * project comes from the tree cells, so addresses changed while resolving conflicts reach the
 * project.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Reflection;
using DevExpress.XtraEditors;
using DevExpress.XtraSplashScreen;
using Infralution.Localization;
using DevExpress.XtraTreeList.Nodes;
using EIPBuilder.NetworkNode;
using EIPBuilder.EIP;
using EIPBuilder.Utility;
using System.Linq;
using DevExpress.XtraTreeList;
using DevExpress.XtraEditors.Repository;
using Delta.PLC.Common.Logger;
using Resx = Resource.Resx;

namespace ECATBuilder
{
    /// <summary>
    /// ECAT掃描主畫面
    /// </summary>
    public class ECATScanForm : XtraForm
    {
        /// <summary>
        /// Cell indexes into each tree row, matching the order columns are added in
        /// InitializeComponent: 0 model name, 1 station address, 2 Keep checkbox, 3 vendor, 4
        /// product code, 5 revision, 6 ESI-found flag, 7 the row's data object. Rows are built as
        /// object arrays in this same order, so moving or adding a column means changing both the
        /// arrays and these indexes.
        /// </summary>
        private static readonly int SCAN_COL_SLAVE_ADDRESS = 1;
        private static readonly int SCAN_COL_VENDOR_NAME = 3;
        private static readonly int SCAN_COL_PRODUCT_CODE = 4;
        private static readonly int SCAN_COL_REVISION_NO = 5;
        private static readonly int SCAN_COL_IS_EXIST = 6;
        /// <summary>
        /// Holds a ScanInfo on slave rows and a Module on module child rows; bt_Join_Click tells
        /// the two apart with as-casts on this cell.
        /// </summary>
        private static readonly int SCAN_COL_MY_DATA = 7;

        /// <summary>
        /// Created once per form; every scan step goes through it, and its GetLastError text is
        /// shown after a step fails.
        /// </summary>
        private ECATBuilder.Communication.ECATCommunication ECATComm;
        /// <summary>
        /// Slaves from the last scan, cleared at the start of each scan. The same objects are
        /// stored in tree cells and used as dictionary keys, and their SlaveId and PortSlave_A to
        /// PortSlave_D fields drive the join walk.
        /// </summary>
        private List<ECATBuilder.Communication.ScanInfo> ScanDataList;
        /// <summary>
        /// Modules per slave, filled only by ExtraScan; after a plain Scan it stays empty, so the
        /// join adds stations but plugs no modules.
        /// </summary>
        private Dictionary<ECATBuilder.Communication.ScanInfo, ECATBuilder.Communication.ScanModuleInfo> ScanModuleDataList;
        /// <summary>
        /// Set only by the Form constructor through an as-cast, so it is null when the caller is
        /// not a MainForm or the parameterless constructor was used; the join path calls it for
        /// NewProject, AddStation and the project tree.
        /// </summary>
        private MainForm mainForm;
        /// <summary>
        /// Fetched from ProjectInfo in the Form constructor; used to connect added stations to the
        /// CPU and, after the walk, to read back every module for slot plugging.
        /// </summary>
        private BaseOperator Operator;
        /// <summary>
        /// One conflict record per root row with an address, rebuilt from scratch by CheckConflict
        /// and then changed by the Keep checkbox and by the resolve pass in bt_Join_Click.
        /// </summary>
        private List<TreeNodeInfo> treeNodeInfoList = new List<TreeNodeInfo>();

        /// <summary>
        /// Conflict record tied to a row by the TreeListNode Id, so the event handlers can find the
        /// record for the row they receive; StationAddress is the cell text, compared as a string
        /// in the handlers and parsed only in the resolve pass.
        /// </summary>
        private class TreeNodeInfo
        {
            public string StationAddress { get; set; }
            public bool IsConflict { get; set; }
            public bool IsKeepAddress { get; set; }
            public bool IsShowCheckBox { get; set; }
            public int NodeId { get; set; }
        }

        /// <summary>
        /// Creates the empty scan containers; mainForm and Operator are set only by the other
        /// constructor.
        /// </summary>
        public ECATScanForm()
        {
            InitializeComponent();

            ECATComm = new ECATBuilder.Communication.ECATCommunication();
            ScanDataList = new List<ECATBuilder.Communication.ScanInfo>();
            ScanModuleDataList = new Dictionary<ECATBuilder.Communication.ScanInfo, ECATBuilder.Communication.ScanModuleInfo>();
        }

        /// <summary>
        /// Runs the default constructor first, then binds the caller and the project operator and
        /// gives the join button its Join caption.
        /// </summary>
        public ECATScanForm(Form callingForm) : this()
        {
            mainForm = callingForm as MainForm;
            Operator = ProjectInfo.GetOperator();

            btnJoin.Text = Resx.MultiLanguage.GetString("ECATScan", "Join");
        }

        /// <summary>
        /// KeyPreview is switched on in InitializeComponent, so Escape reaches this handler even
        /// while the tree has focus.
        /// </summary>
        private void ECATScanForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            { 
                Close();
            }
        }

        /// <summary>
        /// Checks the communication setup, then runs the extra scan when the controller reports
        /// support for it and the plain scan otherwise; both fill the tree and close the wait form
        /// themselves.
        /// </summary>
        private void bt_Scan_Click(object sender, EventArgs e)
        {
            string errMsg = "";
            // On a bad communication state the error is shown and the settings dialog opened
            // modally, and the handler returns without scanning; the user has to press Scan again.
            if (!CommSetInfo.CheckCommgrStatus(out errMsg))
            {
                string strMsg = errMsg;
                string strTitle = Resx.MultiLanguage.GetString("Common", "ERROR");
                XtraMessageBox.Show(this, strMsg, strTitle, MessageBoxButtons.OK, MessageBoxIcon.Error);
        
                CommSetForm frm = new CommSetForm();
                frm.ShowDialog();
                
                return;
            }

            try
            {
                // Shown here but closed inside Scan or ExtraScan before their message boxes; the
                // catch and finally blocks close it only while it is still visible, so it is never
                // closed twice.
                splashScreenManager.ShowWaitForm();
                splashScreenManager.SetWaitFormDescription(Resx.MultiLanguage.GetString("ECATScan", "ScanECATDevice") + "...");

                // The choice is made on every click by asking the controller.
                if (ECATComm.IsSupportExtraScan())
                {
                    ExtraScan();
                }
                else
                {
                    Scan();
                }

                return;
            }
            catch (Exception ex)
            {
                if (splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }

                XtraMessageBox.Show(this, ex.Message);
            }
            finally
            {
                if (splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }
            }
        }

        /// <summary>
        /// Plain scan: fills ScanDataList with slaves only and shows one root row per slave. No
        /// module rows are added here and ScanModuleDataList stays empty.
        /// </summary>
        private void Scan()
        {
            ScanDataList.Clear();
            ScanModuleDataList.Clear();

            // A failed network scan shows the controller's last error text and returns before the
            // tree is touched.
            if (!ECATComm.ScanECATNetwork(ScanDataList))
            {
                if (splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }

                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ScanError") + ": " + ECATComm.GetLastError(),
                                    "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            // An alias of 0 is shown and used as station address 1, so several slaves without an
            // alias all get 1 and CheckConflict flags them as conflicts.
            foreach (var data in ScanDataList.Where(x => x.AliasAddr == 0))
            {
                data.AliasAddr = 1;
            }

            // Closed before the tree work and message boxes below; the caller's finally then finds
            // it hidden and does nothing.
            splashScreenManager.CloseWaitForm();

            #region Show Network
            // Old rows are cleared even when the new scan found nothing, so an empty result leaves
            // an empty tree and the join button reports no scan data.
            treeList_Scan.ClearNodes();

            if (ScanDataList.Count == 0)
            {
                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ScanNothing") + "!",
                                    "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return;
            }

            foreach (var data in ScanDataList)
            {
                string strVendorName = "-";
                string strModelName = "-";
                // Looks up the ESI entry by vendor, product code and revision; the names start as
                // "-" and are filled by the lookup, and the returned flag goes into the IsExist
                // cell that bt_Join_Click checks before joining.
                bool isExist = EcatUtility.IsEsiFileExist(data.VendorId, data.ProductCode, data.RevisionNo, ref strVendorName, ref strModelName);

                // Cells in column order; product code and revision are shown as hex with decimal
                // in brackets, e.g. product code 26 becomes "0x1A(26)". The Keep cell starts
                // false, and the last cell holds the ScanInfo itself for later lookups.
                treeList_Scan.AppendNode(new object[] { strModelName, data.AliasAddr.ToString(), false,
                                                        strVendorName, "0x" + data.ProductCode.ToString("X") + "(" + data.ProductCode.ToString() + ")",
                                                        "0x" + data.RevisionNo.ToString("X") + "(" + data.RevisionNo.ToString() + ")", isExist, data }, null);
            }

            // Conflict state is rebuilt only after the rows exist, because CheckConflict reads
            // addresses and node ids from the tree; Refresh then re-runs the cell-style handler
            // that colours duplicates.
            CheckConflict();
            treeList_Scan.Refresh();

            treeList_Scan.ExpandAll();

            // With duplicates the caption becomes Resolve; the click handler picks its path from
            // treeNodeInfoList, not from this caption.
            if (treeNodeInfoList.Any(x => x.IsConflict))
            {
                btnJoin.Text = Resx.MultiLanguage.GetString("ECATScan", "Resolve");
            }
            else
            {
                btnJoin.Text = Resx.MultiLanguage.GetString("ECATScan", "Join");
            }

            #endregion
        }

        /// <summary>
        /// Value searched for in PortSlave_A to pick the slave that starts the network walk in
        /// bt_Join_Click.
        /// </summary>
        private static readonly int AH_MASTER_SLAVE_ID = 0x10000;

        /// <summary>
        /// Extended scan: the slave scan of Scan wrapped in SetAM510(true) and SetAM510(false),
        /// with a diagnosis step first and ScanECATMdp reading each slave's plugged modules into
        /// ScanModuleDataList. Steps run in this fixed order, and each failure closes the wait
        /// form, shows GetLastError and returns. Display then matches Scan, plus one child row per
        /// module.
        /// </summary>
        private void ExtraScan()
        {
            ScanDataList.Clear();
            ScanModuleDataList.Clear();

            if (!ECATComm.SetAM510(true))
            {
                if (splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }

                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ScanError") + ": " + ECATComm.GetLastError(),
                                    "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            if (!ECATComm.Diagnosis())
            {
                if (splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }

                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ScanError") + ": " + ECATComm.GetLastError(),
                                    "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            if (!ECATComm.ScanECATNetwork(ScanDataList))
            {
                if (splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }

                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ScanError") + ": " + ECATComm.GetLastError(),
                                    "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            // Runs after the slave scan because it takes ScanDataList as input; the results are
            // later looked up with ContainsKey on those same ScanDataList entries.
            if (!ECATComm.ScanECATMdp(ScanDataList, ScanModuleDataList))
            {
                if (splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }

                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ScanError") + ": " + ECATComm.GetLastError(),
                                    "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            // Signalled only after both scans succeed, and before the mode set at the start is
            // switched back off.
            ECATComm.SetScanFinish();

            if (!ECATComm.SetAM510(false))
            {
                if (splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }

                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ScanError") + ": " + ECATComm.GetLastError(),
                                    "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return;
            }

            foreach (var data in ScanDataList.Where(x => x.AliasAddr == 0))
            {
                data.AliasAddr = 1;
            }

            splashScreenManager.CloseWaitForm();

            #region Show Network
            treeList_Scan.ClearNodes();

            if (ScanDataList.Count == 0)
            {
                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ScanNothing") + "!",
                                    "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                return;
            }

            foreach (var data in ScanDataList)
            {
                string strVendorName = "-";
                string strModelName = "-";
                bool isExist = EcatUtility.IsEsiFileExist(data.VendorId, data.ProductCode, data.RevisionNo, ref strVendorName, ref strModelName);

                var slaveListNode = treeList_Scan.AppendNode(new object[] { strModelName, data.AliasAddr.ToString(), false,
                                                                            strVendorName, "0x" + data.ProductCode.ToString("X") + "(" + data.ProductCode.ToString() + ")",
                                                                            "0x" + data.RevisionNo.ToString("X") + "(" + data.RevisionNo.ToString() + ")", isExist, data }, null);

                // Slaves without an entry from the module scan get no child rows.
                if (ScanModuleDataList.ContainsKey(data))
                {
                    foreach (var module in ScanModuleDataList[data].Modules)
                    {
                        // Ident 0 entries are skipped here and again when plugging modules in
                        // bt_Join_Click, so they reach neither the tree nor the project.
                        if (module.ModuleIdent == 0)
                        {
                            continue;
                        }

                        string strVendorNameM = "-";
                        // isExist is ANDed, so a module row reads found only if the slave and
                        // every module lookup up to this one succeeded; e.g. if the second of
                        // three modules has no ESI entry, the second and third rows both read
                        // false. The slave row keeps the value it was written with above.
                        isExist &= EcatUtility.IsEsiFileExist(data.VendorId, module.ModuleIdent, ref strVendorNameM);
                        // Module rows get an empty address cell, which makes CheckConflict, the
                        // cell-edit handler and the resolve pass skip them; the Module object goes
                        // in the last cell.
                        treeList_Scan.AppendNode(new object[] { string.Format("{0} SlotIndex:{1} ModuleIdent:{2}", strVendorNameM, module.SlotIndex, module.ModuleIdent), "", false,
                                                                "", "", "", isExist, module}, slaveListNode);
                    }
                }
            }

            CheckConflict();
            treeList_Scan.Refresh();

            treeList_Scan.ExpandAll();

            if (treeNodeInfoList.Any(x => x.IsConflict))
            {
                btnJoin.Text = Resx.MultiLanguage.GetString("ECATScan", "Resolve");
            }
            else
            {
                btnJoin.Text = Resx.MultiLanguage.GetString("ECATScan", "Join");
            }
            #endregion
        }

        /// <summary>
        /// Two-stage button. While any conflict is recorded it only renumbers addresses and
        /// returns; once none is left it checks ESI entries, replaces the current project with the
        /// scanned network and plugs scanned modules into their slots. The finally block resets the
        /// refresh pause flag and reloads the project tree on every exit, early returns included.
        /// </summary>
        private void bt_Join_Click(object sender, EventArgs e)
        {
            try
            {
                if (treeList_Scan.Nodes.Count == 0)
                {
                    XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "NoScanData") + "!",
                            "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    return;
                }

                // Resolve pass: each conflicting row not marked Keep gets one above the highest
                // address among kept or non-conflicting rows, or 1 if there are none. A fixed row
                // counts as non-conflicting for the next one, so numbers climb: with addresses 1,
                // 2, 2, 3 and nothing kept, the two 2s become 4 and 5; with one 2 kept, the other
                // becomes 4.
                if (treeNodeInfoList.Any(x => x.IsConflict))
                {
                    for (int i = 0; i < treeList_Scan.Nodes.Count; i++)
                    {
                        // Only root rows with an address take part; the node id ties each row to
                        // its record.
                        if (!string.IsNullOrWhiteSpace(treeList_Scan.Nodes[i].GetValue(SCAN_COL_SLAVE_ADDRESS).ToString()))
                        {
                            int scanNodeId = treeList_Scan.Nodes[i].Id;
                            var nodeInfo = treeNodeInfoList.FirstOrDefault(x => x.NodeId == scanNodeId);

                            if (nodeInfo != null)
                            {
                                if (nodeInfo.IsConflict && !nodeInfo.IsKeepAddress)
                                {
                                    int num = 1;

                                    if (treeNodeInfoList.Any(x => x.IsKeepAddress || !x.IsConflict))
                                    {
                                        // Addresses here came from numeric aliases or from this
                                        // loop, so each parses as an int.
                                        num = treeNodeInfoList.Where(x => x.IsKeepAddress || !x.IsConflict).Select(x => x.StationAddress).Max(x => int.Parse(x)) + 1;
                                    }

                                    nodeInfo.StationAddress = num.ToString();
                                    nodeInfo.IsConflict = false;
                                    // The record is updated along with the cell, but CheckConflict
                                    // below rebuilds every record from the tree, so Keep marks and
                                    // hidden checkboxes do not survive the pass.
                                    nodeInfo.IsShowCheckBox = false;
                                    treeList_Scan.Nodes[i].SetValue(SCAN_COL_SLAVE_ADDRESS, num.ToString());
                                }
                            }
                        }
                    }

                    // Rebuilt from the renumbered cells; the caption is reset to Join without
                    // checking the result, and the next click takes the join path only if
                    // treeNodeInfoList holds no conflict.
                    CheckConflict();
                    treeList_Scan.Refresh();
                    btnJoin.Text = Resx.MultiLanguage.GetString("ECATScan", "Join");

                    return;
                }

                // Every node, module children included, is checked before the confirmation and
                // before the project is touched, so a missing ESI entry stops the join with
                // nothing changed.
                foreach (TreeListNode nodeData in treeList_Scan.GetNodeList())
                {
                    // Slave rows are recognised by a ScanInfo in the last cell; their message
                    // shows the vendor, product code and revision cells.
                    if (nodeData.GetValue(SCAN_COL_MY_DATA) as ECATBuilder.Communication.ScanInfo != null)
                    {
                        if (!(bool)nodeData.GetValue(SCAN_COL_IS_EXIST))
                        {
                            XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "NoESIFile") + ": \n"
                                                + Resx.MultiLanguage.GetString("ECATScan", "Vendor") + " = " + nodeData.GetValue(SCAN_COL_VENDOR_NAME) + "\n"
                                                + Resx.MultiLanguage.GetString("ECATScan", "Product") + " = " + nodeData.GetValue(SCAN_COL_PRODUCT_CODE) + "\n"
                                                + Resx.MultiLanguage.GetString("ECATScan", "Revision") + " = " + nodeData.GetValue(SCAN_COL_REVISION_NO),
                                            "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                            return;
                        }

                        continue;
                    }

                    // Module rows have an empty vendor cell, so their message identifies them by
                    // the slot index and ident of the Module object.
                    var module = nodeData.GetValue(SCAN_COL_MY_DATA) as ECATBuilder.Communication.Module;

                    if (module != null && !(bool)nodeData.GetValue(SCAN_COL_IS_EXIST))
                    {
                        XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "NoESIFile") + ": \n"
                                                + Resx.MultiLanguage.GetString("ECATScan", "Vendor") + " = " + nodeData.GetValue(SCAN_COL_VENDOR_NAME) + "\n"
                                                + Resx.MultiLanguage.GetString("ECATScan", "SlotIndex") + " = " + module.SlotIndex + "\n"
                                                + Resx.MultiLanguage.GetString("ECATScan", "ModuleIdent") + " = " + module.ModuleIdent,
                                            "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                        return;
                    }
                }

                // Answering No returns before the project is cleared; the finally block still
                // reloads the project tree.
                if (XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ReplaceNetwork") + "?",
                    "ECAT Builder", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No)
                {
                    return;
                }

                if (splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }

                splashScreenManager.ShowWaitForm();
                splashScreenManager.SetWaitFormDescription(Resx.MultiLanguage.GetString("ECATScan", "JoinECATDevice") + "...");

                // From here on the current project is replaced: a new project is started and the
                // undo history cleared before any station is added, and each step below returns at
                // its first failure.
                mainForm.NewProject();
                EcatUtility.UndoRedoMemontoClear();
                ProjectInfo.IsOperated = true;

                //找到第一個Slave，第一個Slave不為DRViewer，就是CPU下第一個節點
                var firstSlave = ScanDataList.FirstOrDefault(x => x.PortSlave_A == AH_MASTER_SLAVE_ID);

                // The root of the walk is the first scanned slave whose PortSlave_A equals
                // AH_MASTER_SLAVE_ID; without one the join stops here.
                if (firstSlave == null)
                {
                    XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ScanError") + ": " + Resx.MultiLanguage.GetString("ECATScan", "NotFoundFirstSlave"));
                
                    return;
                }

                //從ESI Cache中找出第一個Slave的資訊
                Delta.ESIPaser.EsiCache.Device device = new Delta.ESIPaser.EsiCache.Device();

                // The root's ESI cache entry supplies the ini path, joined onto the ECAT project
                // path, and the device name.
                if (!EcatUtility.GetDeviceInfoFromEsiCache(firstSlave.VendorId, firstSlave.ProductCode, firstSlave.RevisionNo, ref device))
                {
                    XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATMsg", "GetInfoFromEsiCacheErr") + "!",
                            "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }

                string deviceIniPath = ProjectInfo.EcatProjectPath + device.IniPath;
                // Device name plus revision in hex, read back from its decimal string; e.g.
                // revision 17 gives "Name (0x11)". AddMiiFromScanInfo and AddEbusFromScanInfo
                // build names the same way.
                string deviceName = device.Name + " (0x" + string.Format("{0:X}", Convert.ToInt32(device.RevisionNo.ToString(), 10)) + ")";

                //新增第一個Slave
                int slaveAddr = GetSlaveAddressFromSlaveId(firstSlave.SlaveId);

                // Taken from the tree cell, so a renumbered address is used; -1 means no root row
                // holds this slave or its cell is not a string.
                if (slaveAddr == -1)
                {
                    XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                            "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }

                // Adds the root as a station under node 0 on the default port with the CPU module
                // id; -1 from AddStation is treated as failure.
                int nodeId = mainForm.AddStation(0, Port.DEFAULT, deviceIniPath, deviceName, (uint)slaveAddr, ModuleInfo.CPU_MOUDLE_ID);

                if (nodeId == -1)
                {
                    XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                            "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }

                // Connects the root to the CPU; AddMiiFromScanInfo makes this same call for each
                // MII station it adds.
                if (!Operator.AddConnection(0, nodeId, ModuleType.CPU, 0, false))
                {
                    XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                            "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }

                //檢查是否第一個Slave下的Slave，皆符合搓揉規則
                List<Tuple<ECATBuilder.Communication.ScanInfo, ECATBuilder.Communication.ScanInfo>> errorConnectSlaves =
                    new List<Tuple<ECATBuilder.Communication.ScanInfo, ECATBuilder.Communication.ScanInfo>>();

                // Port links of the whole network under the root are checked while only the root
                // has been added, so a bad link stops the join before any other station is
                // created.
                if (!CheckNetworkConnectRule(firstSlave, ref errorConnectSlaves))
                {
                    string strDesc = string.Empty;

                    foreach (var line in errorConnectSlaves)
                    {
                        string strVendorNamePre = "-";
                        string strVendorNameNext = "-";
                        string strModelNamePre = "-";
                        string strModelNameNext = "-";

                        var leftLine = line.Item1;
                        var rightLine = line.Item2;

                        EcatUtility.IsEsiFileExist(leftLine.VendorId, leftLine.ProductCode, leftLine.RevisionNo, ref strVendorNamePre, ref strModelNamePre);
                        EcatUtility.IsEsiFileExist(rightLine.VendorId, rightLine.ProductCode, rightLine.RevisionNo, ref strVendorNameNext, ref strModelNameNext);
                        
                        // Each bad pair is reported with the 1-based scan position of the upstream
                        // slave and the model names of both slaves.
                        strDesc += string.Format(Resx.MultiLanguage.GetString("ScanListForm", "CONNECTED_ERROR_MODULE_MSG"),
                                    ScanDataList.IndexOf(leftLine) + 1, strModelNamePre, strModelNameNext) + Environment.NewLine;
                    }

                    XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ScanListForm", "CONNECTED_ERROR") + Environment.NewLine + strDesc,
                                        "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }
                
                //遞迴將slave資訊塞進ECATOperator
                EcatUtility.IsTempPauseRefreshBottomTab = true;
                // The pause flag is set just before the walk and cleared in finally; the walk adds
                // only the root's descendants, since the root was added above.
                if (!ScanInfoIntoEcatNetwork(firstSlave))
                {
                    //發生錯誤，無法顯示所有資料，並建立拓樸圖
                    XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                                        "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                    return;
                }

                // After the walk, each project module with a station address is matched back to
                // its scanned slave through the tree address, and that slave's scanned modules are
                // plugged into slots.
                var moduleList = Operator.GetAllModuleInfoList(true);

                foreach (var modInfo in moduleList)
                {
                    var moduelECAT = modInfo.ModuleBase as ModuleECAT;

                    if (moduelECAT.StationAddress.HasValue)
                    {
                        // Matching goes through GetSlaveAddressFromSlaveId, which reads tree
                        // cells, so slaves are found by their address after any renumbering; the
                        // tree is searched again for each scanned slave.
                        var scnInfo = ScanDataList.FirstOrDefault(x => GetSlaveAddressFromSlaveId(x.SlaveId) == moduelECAT.StationAddress);

                        if (ScanModuleDataList.ContainsKey(scnInfo))
                        {
                            foreach (var slaveModules in ScanModuleDataList[scnInfo].Modules)
                            {
                                if (slaveModules.ModuleIdent != 0)
                                {
                                    // The slot index comes from the scan; a failed plug shows an
                                    // error and returns, leaving modules already plugged in place.
                                    if (!moduelECAT.PlugModule((uint)slaveModules.SlotIndex, slaveModules.ModuleIdent))
                                    {
                                        XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                                            "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                                        return;
                                    }

                                    string time = modInfo.CreateTime;

                                    // The plugged slot's PDO and init-command data go into the
                                    // module's temporary ini in the project folder, named "~" plus
                                    // its CreateTime plus ".ini"; Rx PDOs, Tx PDOs and init
                                    // commands are written in that order.
                                    string iniPath = ProjectInfo.ProjectPath + "\\~" + time + ".ini";
                                    var slotInfo = moduelECAT.Slots.SlotList.FirstOrDefault(x => x.SlotIndex == slaveModules.SlotIndex);
                                    var moduleType = moduelECAT.GetModuleType(slotInfo);

                                    EcatUtility.WritePdoToIni(moduelECAT, slotInfo, moduleType, Delta.ESIPaser.PdoType.RxPdo, iniPath);
                                    EcatUtility.WritePdoToIni(moduelECAT, slotInfo, moduleType, Delta.ESIPaser.PdoType.TxPdo, iniPath);
                                    EcatUtility.WriteInitCmdToIniByOriginal(slotInfo, moduelECAT, moduleType, iniPath);
                                }
                            }
                        }
                    }
                }

                // Reached only when every step succeeded; any early return above leaves the form
                // open.
                Close();
            }
            finally {
                // Runs on every exit path, so bottom-tab refresh resumes and the project tree is
                // reloaded to show whatever was added.
                EcatUtility.IsTempPauseRefreshBottomTab = false;
                mainForm.GetProjTreeForm().InitForm();
                mainForm.GetProjTreeForm().FocusProjectTreeMaster();

                if (splashScreenManager.IsSplashFormVisible)
                {
                    splashScreenManager.CloseWaitForm();
                }
            }
        }

        /// <summary>
        /// Maps a scanned slave id to the address shown in its root row rather than the scanned
        /// alias, so conflict renumbering is honoured. Only root rows are searched; -1 comes back
        /// when no scanned slave has the id, no row holds it, or the address cell is not a string.
        /// </summary>
        private int GetSlaveAddressFromSlaveId(uint slaveId)
        {
            if (ScanDataList.Exists(x => x.SlaveId == slaveId))
            {
                foreach (TreeListNode item in treeList_Scan.Nodes)
                {
                    var slaveInfo = item.GetValue(SCAN_COL_MY_DATA) as ECATBuilder.Communication.ScanInfo;

                    if (slaveInfo != null && slaveInfo.SlaveId == slaveId)
                    {
                        var strAddr = item.GetValue(SCAN_COL_SLAVE_ADDRESS) as string;

                        if (strAddr == null)
                        {
                            return -1;
                        }

                        return int.Parse(strAddr);
                    }
                }
            }

            return -1;
        }

        /// <summary>
        /// Colours the address cell of conflicting rows so rows sharing an address share a
        /// translucent colour. Distinct conflicting addresses are numbered from 1 in first-seen
        /// order; the channel is counter % 3 (0 red, 1 green, 2 blue) and the intensity counter *
        /// 255 / cnt. E.g. with conflicting addresses 2 and 5, address 2 gets counter 1 and 255 / 2
        /// = 127 green, address 5 gets counter 2 and 255 blue, all at alpha 60.
        /// </summary>
        private void treeList_Scan_NodeCellStyle(object sender, DevExpress.XtraTreeList.GetCustomNodeCellStyleEventArgs e)
        {
            if (e.Column.AbsoluteIndex == SCAN_COL_SLAVE_ADDRESS)
            {
                string stationAddress = e.Node.GetValue(SCAN_COL_SLAVE_ADDRESS).ToString();

                // Only a row whose own record is flagged, matched by node id, is coloured; unique
                // and renumbered rows keep the default look.
                if (treeNodeInfoList.Any(x => x.StationAddress == stationAddress && x.IsConflict && e.Node.Id == x.NodeId))
                {
                    List<TreeNodeInfo> treeNodeInfoDistinctList = treeNodeInfoList.Where(x => x.IsConflict).GroupBy(x => x.StationAddress).
                                                     Select((c) => { return c.First(); }).
                                                     ToList();

                    int baseVal = 255;
                    int counter = 1;

                    foreach (var id in treeNodeInfoDistinctList)
                    {
                        if (id.StationAddress == stationAddress)
                        {
                            break;
                        }

                        ++counter;
                    }

                    var cnt = treeNodeInfoList.Where(x => x.IsConflict).GroupBy(x => x.StationAddress).Count();
                    // This address is among the grouped ones, so cnt is at least 1 and counter
                    // never exceeds it, keeping val within 1 to 255.
                    int val = counter * baseVal / cnt;
                    int[] sets = new int[3];

                    sets[counter % 3] = val;
                    e.Appearance.BackColor = Color.FromArgb(60, sets[0], sets[1], sets[2]);
                }
            }
        }

        /// <summary>
        /// Rebuilds treeNodeInfoList from the root rows: one record per row with a non-blank
        /// address, with all flags reset to no conflict, not kept and checkbox shown. A second pass
        /// flags every record that shares its address with a different row, so both rows of a pair
        /// are flagged and unique addresses stay clear.
        /// </summary>
        private void CheckConflict()
        {
            treeNodeInfoList.Clear();

            for (int i = 0; i < treeList_Scan.Nodes.Count; i++)
            {
                var stationAddress = treeList_Scan.Nodes[i].GetValue(SCAN_COL_SLAVE_ADDRESS).ToString();

                if (!string.IsNullOrWhiteSpace(stationAddress))
                {
                    treeNodeInfoList.Add(new TreeNodeInfo() { IsConflict = false, NodeId = treeList_Scan.Nodes[i].Id, StationAddress = stationAddress , IsKeepAddress = false, IsShowCheckBox = true});
                }
            }

            for (int i = 0; i < treeList_Scan.Nodes.Count; i++)
            {
                string compareStationAddress = treeList_Scan.Nodes[i].GetValue(SCAN_COL_SLAVE_ADDRESS).ToString();

                if (!string.IsNullOrWhiteSpace(compareStationAddress))
                {
                    // Each row is compared with all records, so the work grows with the square of
                    // the row count; e.g. addresses 1, 1, 2 flag the first two records only.
                    foreach (var item in treeNodeInfoList.Where(x => x.StationAddress == compareStationAddress && x.NodeId != treeList_Scan.Nodes[i].Id))
                    {
                        item.IsConflict = true;
                    }
                }
            }
        }

        /// <summary>
        /// Picks the editor per cell. Rows with a blank address (module rows) keep the default
        /// editor on the model-name column and get an empty RepositoryItem on every other column,
        /// replacing the Keep column's check editor.
        /// </summary>
        private void treeList_Scan_CustomNodeCellEdit(object sender, GetCustomNodeCellEditEventArgs e)
        {
            var stationAddress = e.Node.GetValue(SCAN_COL_SLAVE_ADDRESS).ToString();

            if (string.IsNullOrWhiteSpace(stationAddress))
            {
                if (e.Column.FieldName == "Model Name")
                {
                    e.RepositoryItem = null;
                }
                else
                {
                    e.RepositoryItem = new RepositoryItem();
                }

                return;
            }

            // On slave rows the Keep cell gets the check editor only while the row's record is
            // conflicting and its checkbox has not been hidden.
            if (e.Column.FieldName == "Keep")
            {
                if (treeNodeInfoList.Any(x => x.StationAddress == stationAddress && x.IsShowCheckBox && e.Node.Id == x.NodeId && x.IsConflict))
                {
                    e.RepositoryItem = this.repositoryItemCheckEdit1;
                }
                else
                {
                    e.RepositoryItem = new RepositoryItem();
                }
            }
        }

        /// <summary>
        /// Keeps Keep marks consistent within one duplicated address. Ticking marks this row kept
        /// and hides the checkbox on the other conflicting rows with that address, so a second row
        /// of that address cannot be ticked while one is kept. Unticking shows the checkbox again
        /// on every row with the address and clears this row's mark; the resolve pass then
        /// renumbers the rows left unkept.
        /// </summary>
        private void treeList_Scan_CellValueChanging(object sender, DevExpress.XtraTreeList.CellValueChangedEventArgs e)
        {
            if (e.Column.FieldName == "Keep")
            {
                var val = e.Value.ToString();
                string stationAddress = e.Node.GetValue(SCAN_COL_SLAVE_ADDRESS).ToString();
            
                // The value arrives as an object; an empty string is ignored, and anything other
                // than "true" in any case counts as unticked.
                if (string.IsNullOrWhiteSpace(val))
                {
                    return;
                }

                if (string.Equals(val, "true", StringComparison.InvariantCultureIgnoreCase))
                {
                    foreach (var data in treeNodeInfoList.Where(x => x.StationAddress == stationAddress && x.IsConflict && x.NodeId != e.Node.Id))
                    {
                        data.IsShowCheckBox = false;
                    }

                    treeNodeInfoList.First(x => x.NodeId == e.Node.Id && x.StationAddress == stationAddress).IsKeepAddress = true;
                }
                else
                {
                    foreach (var data in treeNodeInfoList.Where(x => x.StationAddress == stationAddress))
                    {
                        data.IsShowCheckBox = true;
                    }

                    treeNodeInfoList.First(x => x.NodeId == e.Node.Id && x.StationAddress == stationAddress).IsKeepAddress = false;
                }
            }

            // Refresh runs whatever column changed, so the edit and style handlers re-read the
            // records.
            treeList_Scan.Refresh();
        }

        /// <summary>
        /// Returns the Physics text of the slave's ESI cache entry, or an empty string when no
        /// entry is found; every caller treats empty as failure.
        /// </summary>
        private string GetPhysicsFromScanInfo(ECATBuilder.Communication.ScanInfo scanInfo)
        {
            Delta.ESIPaser.EsiCache.Device device = new Delta.ESIPaser.EsiCache.Device();

            if (!EcatUtility.GetDeviceInfoFromEsiCache(scanInfo.VendorId, scanInfo.ProductCode, scanInfo.RevisionNo, ref device))
            {
                return string.Empty;
            }

            return device.Physics;
        }

        /// <summary>
        /// Adds a scanned slave as a new station under its upstream neighbour, the scanned slave
        /// whose SlaveId equals this one's PortSlave_A. The neighbour's tree address is turned into
        /// a project node and module id, so the neighbour must already be in the project;
        /// ScanInfoIntoEcatNetwork adds parents before children to meet this. The new station is
        /// then connected to the CPU like the root.
        /// </summary>
        private bool AddMiiFromScanInfo(ECATBuilder.Communication.ScanInfo connectedScanInfo, Port port)
        {
            string physics = GetPhysicsFromScanInfo(connectedScanInfo);

            if (string.IsNullOrWhiteSpace(physics))
            {
                return false;
            }

            var scanInfo = ScanDataList.Find(x => x.SlaveId == connectedScanInfo.PortSlave_A);

            //檢查是否有搜尋到第一個Slave
            if (scanInfo == null)
            {
                return false;
            }

            int nodeId = -1;
            int moduleId = ModuleInfo.CPU_MOUDLE_ID;

            //依照掃描顯示來取得Slave Address
            int slaveAddr = GetSlaveAddressFromSlaveId(scanInfo.SlaveId);

            if (slaveAddr == -1)
            {
                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                        "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            // The ids returned here locate the parent in the project; a nodeId left at -1 is
            // treated as not found.
            EcatUtility.GetNodeIdModuleIdFromStationAddress((UInt32)slaveAddr, out nodeId, out moduleId);

            if (nodeId == -1)
            {
                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                        "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }
            
            Delta.ESIPaser.EsiCache.Device device = new Delta.ESIPaser.EsiCache.Device();

            if (!EcatUtility.GetDeviceInfoFromEsiCache(connectedScanInfo.VendorId, connectedScanInfo.ProductCode, connectedScanInfo.RevisionNo, ref device))
            {
                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATMsg", "GetInfoFromEsiCacheErr") + "!",
                        "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            string deviceIniPath = ProjectInfo.EcatProjectPath + device.IniPath;
            string deviceName = device.Name + " (0x" + string.Format("{0:X}", Convert.ToInt32(device.RevisionNo.ToString(), 10)) + ")";

            // slaveAddr is reused: from here it holds this slave's own tree address, which becomes
            // the new station's address.
            slaveAddr = GetSlaveAddressFromSlaveId(connectedScanInfo.SlaveId);

            if (slaveAddr == -1)
            {
                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                        "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            //新增Slave - MII
            int addSlaveResult = mainForm.AddStation(nodeId, port, deviceIniPath, deviceName, (UInt32)slaveAddr, moduleId);
            
            if (addSlaveResult == -1)
            {
                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                        "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            //連線MII
            if (!Operator.AddConnection(0, addSlaveResult, ModuleType.CPU, 0, false))
            {
                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                        "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Adds a scanned slave as a module on its upstream neighbour's project node through
        /// EcatCouplerOperator, instead of as a separate station. The parent lookup matches
        /// AddMiiFromScanInfo; after a successful add the module's ini is copied and the UI for
        /// that node refreshed, using the module id returned by AddModule.
        /// </summary>
        private bool AddEbusFromScanInfo(ECATBuilder.Communication.ScanInfo connectedScanInfo, Port port)
        {
            string physics = GetPhysicsFromScanInfo(connectedScanInfo);

            if (string.IsNullOrWhiteSpace(physics))
            {
                return false;
            }

            var scanInfo = ScanDataList.Find(x => x.SlaveId == connectedScanInfo.PortSlave_A);

            //檢查是否有搜尋到第一個Slave
            if (scanInfo == null)
            {
                return false;
            }

            int nodeId = -1;
            int moduleId = ModuleInfo.CPU_MOUDLE_ID;

            //依照掃描顯示來取得Slave Address
            int slaveAddr = GetSlaveAddressFromSlaveId(scanInfo.SlaveId);

            if (slaveAddr == -1)
            {
                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                        "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            EcatUtility.GetNodeIdModuleIdFromStationAddress((UInt32)slaveAddr, out nodeId, out moduleId);

            if (nodeId == -1)
            {
                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                        "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            Delta.ESIPaser.EsiCache.Device device = new Delta.ESIPaser.EsiCache.Device();

            if (!EcatUtility.GetDeviceInfoFromEsiCache(connectedScanInfo.VendorId, connectedScanInfo.ProductCode, connectedScanInfo.RevisionNo, ref device))
            {
                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATMsg", "GetInfoFromEsiCacheErr") + "!",
                        "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            string deviceName = device.Name + " (0x" + string.Format("{0:X}", Convert.ToInt32(device.RevisionNo.ToString(), 10)) + ")";

            // The coupler helper works on the same operator the form holds, cast to ECATOperator.
            var ecatCoupler = new EcatCouplerOperator((Operator as ECATOperator));

            slaveAddr = GetSlaveAddressFromSlaveId(connectedScanInfo.SlaveId);

            if (slaveAddr == -1)
            {
                XtraMessageBox.Show(this, Resx.MultiLanguage.GetString("ECATScan", "ErrorOccur") + "!",
                        "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);

                return false;
            }

            string deviceIniPath = ProjectInfo.EcatProjectPath + device.IniPath;

            int ret = ecatCoupler.AddModule(physics, nodeId, moduleId, deviceIniPath,
                                                    port, deviceName, true, (UInt32)slaveAddr);

            // Returns false without a message of its own; bt_Join_Click then shows its general
            // error.
            if (ret == EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL)
            {
                return false;
            }

            EcatUtility.CopyIniAfterAddOrInsert(Operator.GetModuleInfo(nodeId, ret, true));
            EcatUtility.RefreshUiAfterModifyNode(mainForm, nodeId, true, ret, deviceName);

            return true;
        }

        /// <summary>
        /// Dispatches on the input port type read from the slave's Physics text: MII slaves become
        /// stations, EBUS slaves become coupler modules. Any other port type, or a missing ESI
        /// entry, returns false and stops the walk.
        /// </summary>
        private bool AddFromScanInfo(ECATBuilder.Communication.ScanInfo connectedScanInfo, Port port)
        {
            string physics = GetPhysicsFromScanInfo(connectedScanInfo);

            if (string.IsNullOrWhiteSpace(physics))
            {
                return false;
            }

            var portType = EcatUtility.GetInputPortType(physics);

            bool isSuccess = false;

            if (portType == Delta.ESIPaser.PortType.MII)
            {
                isSuccess = AddMiiFromScanInfo(connectedScanInfo, port);
            }
            else if (portType == Delta.ESIPaser.PortType.EBUS)
            {
                isSuccess = AddEbusFromScanInfo(connectedScanInfo, port);
            }

            return isSuccess;
        }

        /// <summary>
        /// Checks port links below previousScanInfo, adding each bad pair (this slave, offending
        /// slave) to errorConnectSlaves. A slave whose A port names this one must be the slave on
        /// this one's B, C or D port; a slave naming this one on its own B, C or D port is wrong
        /// unless it is this one's A-side neighbour. Recurses into B, C, D children; returns true
        /// only if the shared list is empty, so the top-level call decides.
        /// </summary>
        private bool CheckNetworkConnectRule(ECATBuilder.Communication.ScanInfo previousScanInfo, ref List<Tuple<ECATBuilder.Communication.ScanInfo, ECATBuilder.Communication.ScanInfo>> errorConnectSlaves)
        {
            List<ECATBuilder.Communication.ScanInfo> subLeftRightSlaves = ScanDataList.FindAll(x => x.PortSlave_A == previousScanInfo.SlaveId).ToList();
            var leftScanInfo = subLeftRightSlaves.FirstOrDefault(y => y.SlaveId == previousScanInfo.PortSlave_B);
            var frontScanInfo = subLeftRightSlaves.FirstOrDefault(y => y.SlaveId == previousScanInfo.PortSlave_C);
            var rightScanInfo = subLeftRightSlaves.FirstOrDefault(y => y.SlaveId == previousScanInfo.PortSlave_D);
            
            // After the three matched children are removed, any slave left points its A port here
            // without appearing on this slave's ports.
            subLeftRightSlaves.Remove(leftScanInfo);
            subLeftRightSlaves.Remove(frontScanInfo);
            subLeftRightSlaves.Remove(rightScanInfo);

            foreach (var scanInfo in subLeftRightSlaves)
            {
                errorConnectSlaves.Add(new Tuple<ECATBuilder.Communication.ScanInfo, ECATBuilder.Communication.ScanInfo>(previousScanInfo, scanInfo));
            }

            // Only the first slave per port is found, so each port adds at most one error at this
            // level.
            var leftScanFind = ScanDataList.FirstOrDefault(y => y.PortSlave_B == previousScanInfo.SlaveId && previousScanInfo.PortSlave_A != y.SlaveId);
            var frontScanFind = ScanDataList.FirstOrDefault(y => y.PortSlave_C == previousScanInfo.SlaveId && previousScanInfo.PortSlave_A != y.SlaveId);
            var rightScanFind = ScanDataList.FirstOrDefault(y => y.PortSlave_D == previousScanInfo.SlaveId && previousScanInfo.PortSlave_A != y.SlaveId);

            if (leftScanFind != null)
            {
                errorConnectSlaves.Add(new Tuple<ECATBuilder.Communication.ScanInfo, ECATBuilder.Communication.ScanInfo>(previousScanInfo, leftScanFind));
            }

            if (frontScanFind != null)
            {
                errorConnectSlaves.Add(new Tuple<ECATBuilder.Communication.ScanInfo, ECATBuilder.Communication.ScanInfo>(previousScanInfo, frontScanFind));
            }

            if (rightScanFind != null)
            {
                errorConnectSlaves.Add(new Tuple<ECATBuilder.Communication.ScanInfo, ECATBuilder.Communication.ScanInfo>(previousScanInfo, rightScanFind));
            }

            // Recurses in the same B, C, D order as ScanInfoIntoEcatNetwork, into the children
            // matched above.
            if (leftScanInfo != null)
            {
                CheckNetworkConnectRule(leftScanInfo, ref errorConnectSlaves);
            }

            if (frontScanInfo != null)
            {
                CheckNetworkConnectRule(frontScanInfo, ref errorConnectSlaves);
            }

            if (rightScanInfo != null)
            {
                CheckNetworkConnectRule(rightScanInfo, ref errorConnectSlaves);
            }

            return !errorConnectSlaves.Any();
        }

        /// <summary>
        /// Depth-first walk that adds every slave below previousScanInfo to the project. For the B,
        /// C and D ports in that order, the child whose PortSlave_A points back here and whose
        /// SlaveId sits on that port is added on the same port, and its subtree is walked before
        /// the next port. Adding before descending puts each parent in the project before its
        /// children look it up by address; the first failure stops the whole walk.
        /// </summary>
        private bool ScanInfoIntoEcatNetwork(ECATBuilder.Communication.ScanInfo previousScanInfo)
        {
            // Each port's child is looked up by re-filtering ScanDataList; a port with no matching
            // child is skipped.
            var leftScanInfo = ScanDataList.FindAll(x => x.PortSlave_A == previousScanInfo.SlaveId).FirstOrDefault(y => y.SlaveId == previousScanInfo.PortSlave_B);
            var frontScanInfo = ScanDataList.FindAll(x => x.PortSlave_A == previousScanInfo.SlaveId).FirstOrDefault(y => y.SlaveId == previousScanInfo.PortSlave_C);
            var rightScanInfo = ScanDataList.FindAll(x => x.PortSlave_A == previousScanInfo.SlaveId).FirstOrDefault(y => y.SlaveId == previousScanInfo.PortSlave_D);
            bool isSuccess = true;

            if (leftScanInfo != null)
            {
                isSuccess = AddFromScanInfo(leftScanInfo, Port.B);

                if (!isSuccess)
                {
                    return false;
                }

                isSuccess = ScanInfoIntoEcatNetwork(leftScanInfo);

                if (!isSuccess)
                {
                    return false;
                }
            }

            if (frontScanInfo != null)
            {
                isSuccess = AddFromScanInfo(frontScanInfo, Port.C);

                if (!isSuccess)
                {
                    return false;
                }

                isSuccess = ScanInfoIntoEcatNetwork(frontScanInfo);

                if (!isSuccess)
                {
                    return false;
                }
            }

            // The last port's subtree result is returned as the method's result.
            if (rightScanInfo != null)
            {
                isSuccess = AddFromScanInfo(rightScanInfo, Port.D);

                if (!isSuccess)
                {
                    return false;
                }

                isSuccess = ScanInfoIntoEcatNetwork(rightScanInfo);
            }

            return isSuccess;
        }

        /// <summary>
        /// Closes without touching the project.
        /// </summary>
        private void bt_Cancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void cultureManager1_UICultureChanged(System.Globalization.CultureInfo newCulture)
        {
            var culture = CultureManager.ApplicationUICulture;
        }

        /// <summary>
        /// Designer-created controls; components owns the culture manager and is disposed in
        /// Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private DevExpress.XtraTreeList.TreeList treeList_Scan;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ModelName;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_SlaveAddress;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel3;
        private DevExpress.XtraEditors.SimpleButton btnScan;
        private DevExpress.XtraEditors.SimpleButton btnCancel;
        private DevExpress.XtraEditors.SimpleButton btnJoin;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_IsExist;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_MyData;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_Vendor;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_ProductCode;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_RevisionNumber;
        private Infralution.Localization.CultureManager cultureManager1;
        private DevExpress.XtraSplashScreen.SplashScreenManager splashScreenManager;
        private DevExpress.XtraTreeList.Columns.TreeListColumn treeList_KeepAddress;
        private DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit repositoryItemCheckEdit1;
        private DevExpress.XtraEditors.Repository.RepositoryItemTextEdit repositoryItemTextEdit1;

        /// <summary>
        /// Disposes the designer container and the components it holds, then the base form.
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
        /// Builds the layout: the tree above the Scan, Join and Cancel buttons, with text and sizes
        /// from resources. Tree columns are added in the order the SCAN_COL indexes expect, the
        /// Keep column uses the check editor, and the cell-edit, cell-style and value-changing
        /// handlers are attached here. KeyPreview is enabled for the Escape handler, and the wait
        /// form gets a ClosingDelay of 500.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ECATScanForm));
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.btnJoin = new DevExpress.XtraEditors.SimpleButton();
            this.btnCancel = new DevExpress.XtraEditors.SimpleButton();
            this.btnScan = new DevExpress.XtraEditors.SimpleButton();
            this.treeList_Scan = new DevExpress.XtraTreeList.TreeList();
            this.treeList_ModelName = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_SlaveAddress = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_KeepAddress = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repositoryItemCheckEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemCheckEdit();
            this.treeList_Vendor = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_ProductCode = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_RevisionNumber = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_IsExist = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.treeList_MyData = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.repositoryItemTextEdit1 = new DevExpress.XtraEditors.Repository.RepositoryItemTextEdit();
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.splashScreenManager = new DevExpress.XtraSplashScreen.SplashScreenManager(this, typeof(MyWaitForm), true, true);
            this.tableLayoutPanel1.SuspendLayout();
            this.tableLayoutPanel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.treeList_Scan)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel3, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.treeList_Scan, 0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // tableLayoutPanel3
            // 
            resources.ApplyResources(this.tableLayoutPanel3, "tableLayoutPanel3");
            this.tableLayoutPanel3.Controls.Add(this.btnJoin, 2, 0);
            this.tableLayoutPanel3.Controls.Add(this.btnCancel, 3, 0);
            this.tableLayoutPanel3.Controls.Add(this.btnScan, 0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            // 
            // btnJoin
            // 
            resources.ApplyResources(this.btnJoin, "btnJoin");
            this.btnJoin.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnJoin.Appearance.Font")));
            this.btnJoin.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnJoin.Appearance.FontSizeDelta")));
            this.btnJoin.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnJoin.Appearance.FontStyleDelta")));
            this.btnJoin.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnJoin.Appearance.GradientMode")));
            this.btnJoin.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnJoin.Appearance.Image")));
            this.btnJoin.Appearance.Options.UseFont = true;
            this.btnJoin.Name = "btnJoin";
            this.btnJoin.Click += new System.EventHandler(this.bt_Join_Click);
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
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Click += new System.EventHandler(this.bt_Cancel_Click);
            // 
            // btnScan
            // 
            resources.ApplyResources(this.btnScan, "btnScan");
            this.btnScan.Appearance.Font = ((System.Drawing.Font)(resources.GetObject("btnScan.Appearance.Font")));
            this.btnScan.Appearance.FontSizeDelta = ((int)(resources.GetObject("btnScan.Appearance.FontSizeDelta")));
            this.btnScan.Appearance.FontStyleDelta = ((System.Drawing.FontStyle)(resources.GetObject("btnScan.Appearance.FontStyleDelta")));
            this.btnScan.Appearance.GradientMode = ((System.Drawing.Drawing2D.LinearGradientMode)(resources.GetObject("btnScan.Appearance.GradientMode")));
            this.btnScan.Appearance.Image = ((System.Drawing.Image)(resources.GetObject("btnScan.Appearance.Image")));
            this.btnScan.Appearance.Options.UseFont = true;
            this.btnScan.Name = "btnScan";
            this.btnScan.Click += new System.EventHandler(this.bt_Scan_Click);
            // 
            // treeList_Scan
            // 
            resources.ApplyResources(this.treeList_Scan, "treeList_Scan");
            this.treeList_Scan.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
            this.treeList_ModelName,
            this.treeList_SlaveAddress,
            this.treeList_KeepAddress,
            this.treeList_Vendor,
            this.treeList_ProductCode,
            this.treeList_RevisionNumber,
            this.treeList_IsExist,
            this.treeList_MyData});
            this.treeList_Scan.Cursor = System.Windows.Forms.Cursors.Default;
            this.treeList_Scan.Name = "treeList_Scan";
            this.treeList_Scan.RepositoryItems.AddRange(new DevExpress.XtraEditors.Repository.RepositoryItem[] {
            this.repositoryItemCheckEdit1,
            this.repositoryItemTextEdit1});
            this.treeList_Scan.CustomNodeCellEdit += new DevExpress.XtraTreeList.GetCustomNodeCellEditEventHandler(this.treeList_Scan_CustomNodeCellEdit);
            this.treeList_Scan.NodeCellStyle += new DevExpress.XtraTreeList.GetCustomNodeCellStyleEventHandler(this.treeList_Scan_NodeCellStyle);
            this.treeList_Scan.CellValueChanging += new DevExpress.XtraTreeList.CellValueChangedEventHandler(this.treeList_Scan_CellValueChanging);
            // 
            // treeList_ModelName
            // 
            resources.ApplyResources(this.treeList_ModelName, "treeList_ModelName");
            this.treeList_ModelName.FieldName = "Model Name";
            this.treeList_ModelName.Name = "treeList_ModelName";
            this.treeList_ModelName.OptionsColumn.AllowEdit = false;
            this.treeList_ModelName.OptionsColumn.AllowSort = false;
            this.treeList_ModelName.OptionsColumn.ReadOnly = true;
            // 
            // treeList_SlaveAddress
            // 
            resources.ApplyResources(this.treeList_SlaveAddress, "treeList_SlaveAddress");
            this.treeList_SlaveAddress.FieldName = "NodeID";
            this.treeList_SlaveAddress.Name = "treeList_SlaveAddress";
            this.treeList_SlaveAddress.OptionsColumn.AllowEdit = false;
            this.treeList_SlaveAddress.OptionsColumn.AllowSort = false;
            this.treeList_SlaveAddress.OptionsColumn.ReadOnly = true;
            // 
            // treeList_KeepAddress
            // 
            resources.ApplyResources(this.treeList_KeepAddress, "treeList_KeepAddress");
            this.treeList_KeepAddress.ColumnEdit = this.repositoryItemCheckEdit1;
            this.treeList_KeepAddress.FieldName = "Keep";
            this.treeList_KeepAddress.Name = "treeList_KeepAddress";
            // 
            // repositoryItemCheckEdit1
            // 
            resources.ApplyResources(this.repositoryItemCheckEdit1, "repositoryItemCheckEdit1");
            this.repositoryItemCheckEdit1.Name = "repositoryItemCheckEdit1";
            // 
            // treeList_Vendor
            // 
            resources.ApplyResources(this.treeList_Vendor, "treeList_Vendor");
            this.treeList_Vendor.FieldName = "Vendor";
            this.treeList_Vendor.Name = "treeList_Vendor";
            this.treeList_Vendor.OptionsColumn.AllowEdit = false;
            this.treeList_Vendor.OptionsColumn.AllowSort = false;
            this.treeList_Vendor.OptionsColumn.ReadOnly = true;
            // 
            // treeList_ProductCode
            // 
            resources.ApplyResources(this.treeList_ProductCode, "treeList_ProductCode");
            this.treeList_ProductCode.FieldName = "ProductCode";
            this.treeList_ProductCode.Name = "treeList_ProductCode";
            this.treeList_ProductCode.OptionsColumn.AllowEdit = false;
            this.treeList_ProductCode.OptionsColumn.AllowSort = false;
            this.treeList_ProductCode.OptionsColumn.ReadOnly = true;
            // 
            // treeList_RevisionNumber
            // 
            resources.ApplyResources(this.treeList_RevisionNumber, "treeList_RevisionNumber");
            this.treeList_RevisionNumber.FieldName = "RevisionNumber";
            this.treeList_RevisionNumber.Name = "treeList_RevisionNumber";
            this.treeList_RevisionNumber.OptionsColumn.AllowEdit = false;
            this.treeList_RevisionNumber.OptionsColumn.AllowSort = false;
            this.treeList_RevisionNumber.OptionsColumn.ReadOnly = true;
            // 
            // treeList_IsExist
            // 
            resources.ApplyResources(this.treeList_IsExist, "treeList_IsExist");
            this.treeList_IsExist.FieldName = "IsExist";
            this.treeList_IsExist.Name = "treeList_IsExist";
            // 
            // treeList_MyData
            // 
            resources.ApplyResources(this.treeList_MyData, "treeList_MyData");
            this.treeList_MyData.FieldName = "MyData";
            this.treeList_MyData.Name = "treeList_MyData";
            // 
            // repositoryItemTextEdit1
            // 
            resources.ApplyResources(this.repositoryItemTextEdit1, "repositoryItemTextEdit1");
            this.repositoryItemTextEdit1.Mask.AutoComplete = ((DevExpress.XtraEditors.Mask.AutoCompleteType)(resources.GetObject("repositoryItemTextEdit1.Mask.AutoComplete")));
            this.repositoryItemTextEdit1.Mask.BeepOnError = ((bool)(resources.GetObject("repositoryItemTextEdit1.Mask.BeepOnError")));
            this.repositoryItemTextEdit1.Mask.EditMask = resources.GetString("repositoryItemTextEdit1.Mask.EditMask");
            this.repositoryItemTextEdit1.Mask.IgnoreMaskBlank = ((bool)(resources.GetObject("repositoryItemTextEdit1.Mask.IgnoreMaskBlank")));
            this.repositoryItemTextEdit1.Mask.MaskType = ((DevExpress.XtraEditors.Mask.MaskType)(resources.GetObject("repositoryItemTextEdit1.Mask.MaskType")));
            this.repositoryItemTextEdit1.Mask.PlaceHolder = ((char)(resources.GetObject("repositoryItemTextEdit1.Mask.PlaceHolder")));
            this.repositoryItemTextEdit1.Mask.SaveLiteral = ((bool)(resources.GetObject("repositoryItemTextEdit1.Mask.SaveLiteral")));
            this.repositoryItemTextEdit1.Mask.ShowPlaceHolders = ((bool)(resources.GetObject("repositoryItemTextEdit1.Mask.ShowPlaceHolders")));
            this.repositoryItemTextEdit1.Mask.UseMaskAsDisplayFormat = ((bool)(resources.GetObject("repositoryItemTextEdit1.Mask.UseMaskAsDisplayFormat")));
            this.repositoryItemTextEdit1.Name = "repositoryItemTextEdit1";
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
            // ECATScanForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ECATScanForm";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.ECATScanForm_KeyDown);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel3.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.treeList_Scan)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemCheckEdit1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.repositoryItemTextEdit1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
