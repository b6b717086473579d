using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Delta.ESIPaser.EsiCache;
using ECATBuilder;
using ECATBuilder.ECAT.Extension;
using EIPBuilder.EIP;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;

namespace EIPBuilder.Forms
{
    /// <summary>
    /// The product catalogue docked beside the network: the devices of ESICache.xml grouped by
    /// vendor and group. A device node carries its ESI ini path in a tag map; it is dragged onto the
    /// network diagram, or double-clicked to add it behind the node selected in the project.
    /// </summary>
    public partial class ProdListForm : XtraForm
    {
        /// <summary>Tag map key of a device node: the ESI ini file the station is created from.</summary>
        public const string TAGMAP_ESI_INI_FILE_PATH = "ESI_INI_FILE_PATH";

        private readonly MainForm mainForm;
        private ESICache esiCache = new ESICache();
        // The physics and vendor the list was last filtered for; the list is only rebuilt when they change.
        private string currentPhysics = null;
        private uint currentVendorId = 0;
        // The node, side and module selected in the project; new products go behind it.
        private int currentNodeId = 0;
        private bool currentIsRight = true;
        private int currentModuleId = ModuleInfo.CPU_MOUDLE_ID;

        public ProdListForm(MainForm mainForm)
        {
            this.mainForm = mainForm;
            InitializeComponent();
            ReloadEsiCacheAndRefreshProductList();
        }

        public TreeView GetProductList()
        {
            return treeView_Product;
        }

        /// <summary>Reads ESICache.xml again and rebuilds the list with the last filter.</summary>
        public void ReloadEsiCacheAndRefreshProductList()
        {
            esiCache = new ESICache();
            esiCache.Parse(ProjectInfo.EcatProjectPath + "\\ESICache.xml");
            RefreshProductList(currentPhysics, currentVendorId, true);
        }

        /// <summary>
        /// Shows the devices that can be connected behind a device of the given physics: those whose
        /// input port (the first physics letter) is one of its output ports (the letters after the
        /// first). A null physics shows every device. Nothing is rebuilt when the physics and the
        /// vendor are those of the last call, unless forced.
        /// </summary>
        public void RefreshProductList(string physics, uint vendorId, bool force = false)
        {
            if (!force && physics == currentPhysics && vendorId == currentVendorId)
                return;
            currentPhysics = physics;
            currentVendorId = vendorId;
            FillTree(searchControl.Text);
        }

        public void SearchReset()
        {
            if (searchControl.Text.Length == 0)
                return;
            searchControl.Text = string.Empty;
        }

        public void SetCurrectInfo(int nodeId, bool isRight, int moduleId)
        {
            currentNodeId = nodeId;
            currentIsRight = isRight;
            currentModuleId = moduleId;
        }

        /// <summary>Selects the master: products are added at the start of the chain.</summary>
        public void SetCurrectInfoDefault()
        {
            SetCurrectInfo(0, true, ModuleInfo.CPU_MOUDLE_ID);
        }

        public void GetCurrectInfo(out int nodeId, out bool isRight, out int moduleId)
        {
            nodeId = currentNodeId;
            isRight = currentIsRight;
            moduleId = currentModuleId;
        }

        public void SetCurrectSelectedText(string text)
        {
            labelControl_Selected.Text = text;
        }

        /// <summary>
        /// Adds the product of the node behind the selected node (behind the selected module of a
        /// coupler) and returns the module infos of the stations made. A product whose input port
        /// is E-Bus becomes a module on the E-Bus of the selected coupler or module.
        /// </summary>
        public List<ModuleInfo> AddMultiple(TreeNode node)
        {
            var moduleInfos = new List<ModuleInfo>();
            string iniPath = ((Dictionary<string, string>)node.Tag)[TAGMAP_ESI_INI_FILE_PATH];
            Device device = esiCache.Devices.FirstOrDefault(d => ProjectInfo.EcatProjectPath + d.IniPath == iniPath);
            if (device != null && EcatUtility.GetInputPortType(device.Physics) == Delta.ESIPaser.PortType.EBUS)
            {
                var op = (ECATOperator)ProjectInfo.GetOperator();
                int couplerId = currentNodeId;
                int moduleId = new EcatCouplerOperator(op).AddModule(device.Physics, couplerId, currentModuleId, iniPath, Port.DEFAULT, node.Text);
                if (moduleId < 0)
                    return moduleInfos;
                ModuleInfo moduleInfo = op.GetModuleInfo(couplerId, moduleId, true);
                EcatUtility.CopyIniAfterAddOrInsert(moduleInfo);
                EcatUtility.RefreshUiAfterModifyNode(mainForm, couplerId, true, moduleId, node.Text);
                moduleInfos.Add(moduleInfo);
                return moduleInfos;
            }
            int nodeId = currentModuleId == ModuleInfo.CPU_MOUDLE_ID
                ? mainForm.AddStation(currentNodeId, Port.DEFAULT, node)
                : mainForm.AddStation(currentNodeId, currentModuleId, Port.DEFAULT, node);
            if (nodeId < 0)
                return moduleInfos;
            // Joined to the network line as a dropped or scanned station is.
            ProjectInfo.GetOperator().AddConnection(0, nodeId, ModuleType.CPU, 0, false);
            moduleInfos.Add(ProjectInfo.GetOperator().GetCpuModule(nodeId));
            return moduleInfos;
        }

        private bool Connectable(Device device)
        {
            if (string.IsNullOrEmpty(currentPhysics) || currentPhysics.Length < 2 || string.IsNullOrEmpty(device.Physics))
                return true;
            return currentPhysics.Substring(1).IndexOf(device.Physics[0]) >= 0;
        }

        private void FillTree(string search)
        {
            treeView_Product.BeginUpdate();
            treeView_Product.Nodes.Clear();
            foreach (Device device in esiCache.Devices.Where(Connectable))
            {
                if (search.Length > 0 && device.Name.IndexOf(search, StringComparison.OrdinalIgnoreCase) < 0)
                    continue;
                Vendor vendor = esiCache.Vendors.FirstOrDefault(v => v.VendorID == device.VendorID);
                string vendorName = vendor != null ? vendor.VendorName : "0x" + device.VendorID.ToString("X8");
                TreeNode vendorNode = FindOrAdd(treeView_Product.Nodes, vendorName);
                TreeNode parent = string.IsNullOrEmpty(device.GroupID) ? vendorNode : FindOrAdd(vendorNode.Nodes, device.GroupID);
                TreeNode deviceNode = parent.Nodes.Add(Path.GetFileNameWithoutExtension(device.IniPath.Replace('\\', '/')).Trim().Replace(".", ""), device.Name);
                deviceNode.ToolTipText = device.Description;
                deviceNode.Tag = new Dictionary<string, string> { { TAGMAP_ESI_INI_FILE_PATH, ProjectInfo.EcatProjectPath + device.IniPath } };
            }
            treeView_Product.ExpandAll();
            treeView_Product.EndUpdate();
        }

        private static TreeNode FindOrAdd(TreeNodeCollection nodes, string text)
        {
            foreach (TreeNode node in nodes)
                if (node.Text == text && node.Tag == null)
                    return node;
            return nodes.Add(text, text);
        }

        private void searchControl_TextChanged(object sender, EventArgs e)
        {
            FillTree(searchControl.Text);
        }

        private void treeView_Product_ItemDrag(object sender, ItemDragEventArgs e)
        {
            TreeNode node = e.Item as TreeNode;
            // Mono's TreeView raises ItemDrag with the node under the pointer once it has moved (a
            // neighbour, a group or none), and MouseMove below starts a drag too: under Mono the drag
            // is the pressed product's, once a press.
            if (Type.GetType("Mono.Runtime") != null)
            {
                node = dragBox.IsEmpty ? null : treeView_Product.GetNodeAt(dragBox.X + dragBox.Width / 2, dragBox.Y + dragBox.Height / 2);
                dragBox = Rectangle.Empty;
            }
            if (node != null && node.Tag is Dictionary<string, string>)
                DoDragDrop(node, DragDropEffects.Copy);
        }

        // Mono's TreeView raises ItemDrag only when the pointer has moved onto a node's text: there a
        // move of the left button held on a product past the drag size starts its drag.
        private Rectangle dragBox = Rectangle.Empty;

        private void treeView_Product_MouseDown(object sender, MouseEventArgs e)
        {
            Size size = SystemInformation.DragSize;
            dragBox = new Rectangle(e.X - size.Width / 2, e.Y - size.Height / 2, size.Width, size.Height);
        }

        private void treeView_Product_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button != MouseButtons.Left || dragBox.IsEmpty || dragBox.Contains(e.Location) || Type.GetType("Mono.Runtime") == null)
                return;
            treeView_Product_ItemDrag(sender, new ItemDragEventArgs(MouseButtons.Left));
        }

        private void treeView_Product_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (!(e.Node.Tag is Dictionary<string, string>))
                return;
            if (AddMultiple(e.Node).Count > 0)
                mainForm.GetProjTreeForm().InitForm();
        }
    }
}
