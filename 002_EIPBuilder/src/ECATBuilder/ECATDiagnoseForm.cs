/*
 * Compares the ECAT slaves configured in the project with those found by scanning the network, and
 * shows the two sets in side-by-side tree lists. Software rows come from each non-master node's
 * ini file. Hardware rows come from a network scan, with names looked up in an ESI cache XML. Each
 * row keeps a hidden last column that CheckTopology reads back by fixed index to pair the lists
 * row by row. Refresh rescans only the hardware side.
 */
using System;
using System.Collections.Generic;
using Delta.IO;
using System.Xml;
using System.Xml.XPath;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using ECATBuilder.Communication;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;

namespace ECATBuilder
{
    public partial class ECATDiagnoseForm : XtraForm
    {
        BaseOperator Operator;
        ECATCommunication ECATComm;
        /// <summary>
        /// These column indexes must match the position of the hidden item in the arrays appended
        /// by UpdateFromSW (index 5) and UpdateFromHW (vendor at 2, ScanInfo at 7); reordering
        /// those arrays without updating these breaks CheckTopology's casts.
        /// </summary>
        static int SW_COL_MY_DATA = 5;
        static int HW_COL_VENDOR = 2;
        static int HW_COL_MY_DATA = 7;

        public ECATDiagnoseForm()
        {
            InitializeComponent();

            
            this.Operator = ProjectInfo.GetOperator();
            this.ECATComm = new ECATCommunication();

            // The order matters: both lists must be filled before CheckTopology, which pairs rows
            // by index. A mismatch is shown as a warning.
            UpdateFromSW();
            UpdateFromHW();
            if (CheckTopology() == false)
            {
                XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATMsg", "TopologyMismatch"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
        }


        /// <summary>
        /// Only the hardware list is rebuilt; the software rows stay as filled by the constructor.
        /// </summary>
        private void btnRefresh_Click(object sender, EventArgs e)
        {
            // If the scan fails, UpdateFromHW returns before clearing, so CheckTopology then
            // compares against the previous hardware rows.
            UpdateFromHW();
            if (CheckTopology() == false)
            {
                XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATMsg", "TopologyMismatch"), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Appends without clearing treeList_SW, so a second call would duplicate every row; it is
        /// called once, from the constructor.
        /// </summary>
        private void UpdateFromSW()
        {
            foreach (int NodeId in this.Operator.GetAllNodeId())
            {
                NodeInfo node = this.Operator.GetNode(NodeId);
                if (node.IsMaster == true)
                    continue;

                // The cast assumes every non-master node's module is a ModuleECAT; any other type
                // throws InvalidCastException.
                uint stationAddr = ((ModuleECAT)node.CpuModule.ModuleBase).StationAddress.Value;
                string inifileName = node.CpuModule.CreateTime;
                // The ini name comes from the module's CreateTime, e.g. CreateTime "X" gives
                // "<ProjectPath>\~X.ini"; missing keys fall back to "" and 0.
                Ini ESIini = new Ini(ProjectInfo.ProjectPath + @"\~" + inifileName + ".ini", null, true);
                string modelName = ESIini.ReadString("Device", "Type", "");
                string vendorName = ESIini.ReadString("Vendor", "Name", "");
                int productCode = ESIini.ReadInteger("Device", "ProductCode", 0);
                int revNo = ESIini.ReadInteger("Device", "RevisionNo", 0);

                // Codes display as hex plus decimal, e.g. 26 gives "0x1A(26)"; the trailing array
                // (vendor name, product code, revision) is the hidden data CheckTopology unpacks.
                treeList_SW.AppendNode(
                    new object[] { modelName,
                                   stationAddr.ToString(),
                                   vendorName,
                                   "0x" + productCode.ToString("X") + "(" + productCode.ToString() + ")",
                                   "0x" + revNo.ToString("X") + "(" + revNo.ToString() + ")",
                                   new object[] { vendorName, productCode, revNo } },
                    null);
            }

        }

        private void UpdateFromHW()
        {
            List<ScanInfo> currNetworkScanInfo = new List<ScanInfo>();
            // The scan fills the passed list in place and reports success through its return
            // value.
            bool ret = this.ECATComm.ScanECATNetwork(currNetworkScanInfo);

            if (ret == false)
            {
                XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATMsg", "DiagnoseErr") + ": " + this.ECATComm.GetLastError(), "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Cleared only after a successful scan, so a failed refresh leaves the old rows
            // visible.
            treeList_HW.ClearNodes();
            if (currNetworkScanInfo.Count == 0)
            {
                XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("ECATScan", "ScanNothing") + "!", "ECAT Builder", MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            else
            {
                // Ids are given in scan order and written back into each ScanInfo: the first slave
                // gets 1001, the third 1003.
                uint SlaveId = 1001;
                foreach (ScanInfo item in currNetworkScanInfo)
                {
                    string vendorName = "-";
                    string modelName = "-";
                    string deviceIdx = "-1";
                    string stationStatus = "-";
                    string errorcode = "-";
                    // The result is ignored; when no cache entry matches, the "-" placeholders
                    // stay, and a vendor of "-" then fails the name comparison in CheckTopology.
                    IsEsiFileExist(item.VendorId, item.ProductCode, item.RevisionNo, ref vendorName, ref modelName, ref deviceIdx);

                    // AutoAddress is never changed, so the address column always carries the "
                    // (auto)" suffix.
                    bool AutoAddress = true;
                    item.SlaveId = SlaveId++;

                    treeList_HW.AppendNode(
                        new object[] { modelName,
                                       AutoAddress ? item.SlaveId.ToString() + " (auto)" : item.SlaveId.ToString(),
                                       vendorName,
                                       "0x" + item.ProductCode.ToString("X") + "(" + item.ProductCode.ToString() + ")",
                                       "0x" + item.RevisionNo.ToString("X") + "(" + item.RevisionNo.ToString() + ")",
                                       stationStatus,
                                       errorcode,
                                       item },
                        null);
                }
            }
        }

        /// <summary>
        /// Fills vendorName and modelName from ESICache.xml by first matching the vendor, then a
        /// device by product code and revision. vendorName can be set even when the result is
        /// false, because no device matched.
        /// </summary>
        private bool IsEsiFileExist(uint vendorId, uint productCode, uint revisionNo, ref string vendorName, ref string modelName, ref string deviceIdx)
        {
            using (XmlTextReader xmlReader = new XmlTextReader(ProjectInfo.EcatProjectPath + @"\ESICache.xml"))
            {
                // A null resolver stops the reader from loading external resources such as DTDs
                // referenced by the file.
                xmlReader.XmlResolver = null;
                xmlReader.MoveToContent();
                XmlReader reader = xmlReader.ReadSubtree();
                XPathDocument doc = new XPathDocument(reader);
                XPathNavigator nav = doc.CreateNavigator();

                // Paths are relative to the document root, so the cache's root element must be
                // ESICache.
                XPathNodeIterator vendorsIterator = nav.Select("ESICache/Vendors/Vendor");
                bool IsVendorExist = false;
                while (vendorsIterator.MoveNext())
                {
                    if (vendorsIterator.Current != null)
                    {
                        XPathNavigator nav2 = vendorsIterator.Current;
                        XPathNavigator find = nav2.SelectSingleNode("VendorID");

                        if (find != null)
                        {
                            // Ids are compared as decimal text, so a cache value written as "0x2"
                            // does not match vendorId 2. The loop keeps going after a match, so a
                            // later duplicate vendor overrides the name.
                            if (find.Value == vendorId.ToString())
                            {
                                IsVendorExist = true;

                                find = nav2.SelectSingleNode("VendorName");
                                if (find != null)
                                {
                                    vendorName = find.Value;
                                }
                            }
                        }
                    }
                }

                if (IsVendorExist == false)
                    return false;

                // The device search does not check vendor, so the first device with the same
                // product code and revision wins, whatever its vendor.
                XPathNodeIterator devicesIterator = nav.Select("ESICache/Devices/Device");
                while (devicesIterator.MoveNext())
                {
                    if (devicesIterator.Current != null)
                    {
                        XPathNavigator nav3 = devicesIterator.Current;
                        XPathNavigator find = nav3.SelectSingleNode("ProductCode");

                        if (find != null)
                        {
                            if (find.Value == productCode.ToString())
                            {
                                find = nav3.SelectSingleNode("RevisionNo");

                                if (find != null)
                                {
                                    if (find.Value == revisionNo.ToString())
                                    {
                                        find = nav3.SelectSingleNode("Name");

                                        if (find != null)
                                        {
                                            modelName = find.Value;
                                        }

                                        find = nav3.SelectSingleNode("DeviceIdx");

                                        if (find != null)
                                        {
                                            deviceIdx = find.Value;
                                        }

                                        // Returns on the first matching device; Name and DeviceIdx
                                        // keep their previous values if those elements are absent.
                                        return true;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Returns false when the row counts differ; two empty lists count as a match. Otherwise
        /// rows are paired by position, so the scan order must follow the configured order.
        /// </summary>
        private bool CheckTopology()
        {
            if (this.treeList_SW.Nodes.Count != this.treeList_HW.Nodes.Count)
                return false;

            for (int nodeIndex = 0; nodeIndex < this.treeList_SW.Nodes.Count; nodeIndex++)
            {
                object[] data = treeList_SW.Nodes[nodeIndex].GetValue(SW_COL_MY_DATA) as object[];

                // The vendor is compared by name, taken from the ini on one side and from the
                // cache lookup on the other, not by numeric id.
                string vendor_sw = (string)data[0];

                int productCode_sw = (int)data[1];
                int revisionCode_sw = (int)data[2];
                string vendor_hw = this.treeList_HW.Nodes[nodeIndex].GetValue(HW_COL_VENDOR) as string;

                ScanInfo myData = this.treeList_HW.Nodes[nodeIndex].GetValue(HW_COL_MY_DATA) as ScanInfo;

                // The int values from the ini are compared with the uint values from the scan; C#
                // widens both to long, so a negative int never equals a uint.
                if (vendor_sw != vendor_hw || productCode_sw != myData.ProductCode || revisionCode_sw != myData.RevisionNo)
                {
                    return false;
                }
            }

            return true;
        }

        private void ECATDiagnoseForm_KeyDown(object sender, KeyEventArgs e)
        {
            // Lets Escape close the form.
            if (e.KeyData == Keys.Escape)
            {
                this.Close();
            }
        }
    }
}
