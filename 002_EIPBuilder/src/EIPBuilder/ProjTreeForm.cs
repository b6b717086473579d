/*
 * Shows the project's EtherCAT layout as a tree and keeps it in step with the network model and
 * the other panels. InitForm builds the tree from the operator: a root named after the project,
 * one Master node, a node per slave keyed by its node id, and under each slave an optional Slots
 * branch and coupler module nodes keyed "nodeId.right.moduleId". As a registered
 * INetwork_Observer, the form patches or rebuilds the tree in NetworkDataChanged and marshals to
 * the UI thread where needed. Selection, clicks and keys are routed through CouplerTabLeftClick
 * and CouplerTabRightClick. From a node's key, Tag and depth, these decide which diagram, bottom
 * tab and product list to refresh. Copying and pasting a slave go through the shared
 * EcatUtility.CopyDeviceState.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using EIPBuilder.EIP;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using ECATBuilder;
using Delta.ESIPaser;
using ECATBuilder.ECAT.Extension;
using Resource.Resx;
using Delta.General.IO;
using Slots = ECATBuilder.Slots;

namespace EIPBuilder
{
    public partial class ProjTreeForm : XtraForm, INetwork_Observer
    {
        /// <summary>
        /// Network operator for the project. The constructor registers this form with it, and
        /// several handlers reload the field from ProjectInfo.GetOperator() before using it.
        /// </summary>
        BaseOperator Operator;

        /// <summary>
        /// The constructor assigns neither field, so under it both stay 0. They serve as the image
        /// index for the root and Slots nodes and as the index of the root among the tree's
        /// top-level nodes, where InitForm puts it.
        /// </summary>
        readonly int IMAGE_INDEX_ROOT, TREE_NODE_ROOT;
        /// <summary>
        /// Image indexes into imageList2: IMAGE_INDEX_CPU is for the Master node, and
        /// IMAGE_INDEX_NODE is for slave, slot and coupler module nodes.
        /// </summary>
        readonly int IMAGE_INDEX_CPU = 2;
        readonly int IMAGE_INDEX_NODE = 4;
        /// <summary>
        /// Keys (TreeNode.Name) of fixed nodes. InitForm creates only the Root and Master nodes,
        /// and lookups by the other keys return null when no node carries them.
        /// </summary>
        const string NODE_KEY_ROOT = "Root";
        const string NODE_KEY_NWVIEW = "NwView";
        const string NODE_KEY_NODE = "Node";
        const string NODE_KEY_CONNECTED = "Connected";
        const string NODE_KEY_NOTCONNECTED = "NotConnected";
        readonly string NODE_KEY_MASTER = "Master";

        /// <summary>
        /// The hosting main form, taken from the constructor's cast. It is null if the form was
        /// created by anything else, and the handlers dereference it without a check.
        /// </summary>
        MainForm MainForm;
        /// <summary>
        /// Last node whose left-click handling ran. NodeMouseClick, AfterSelect and
        /// RefreshSelectNodeInfo share it, so one selection is not processed twice by the two
        /// events.
        /// </summary>
        TreeNode previousSelectedNode;

        // Record all tree nodes and the words that can be displayed in different languages
        private Dictionary<TreeNode, string> NodeTextLang = new Dictionary<TreeNode, string>();

        /// <summary>
        /// Signature used to re-invoke node-id handlers on the tree's UI thread through
        /// Control.Invoke.
        /// </summary>
        private delegate void TreeViewCallBack(int nodeId);

        /// <summary>
        /// Registration with the operator makes it call NetworkDataChanged on this form when the
        /// network changes.
        /// </summary>
        public ProjTreeForm(Form callingForm)
        {
            MainForm = callingForm as MainForm;
            InitializeComponent();

            Operator = ProjectInfo.GetOperator();
            Operator.Register(this);

            // Keeps the selected node highlighted while another panel has focus, since other forms
            // move the selection here through the public select methods.
            projTreeView.HideSelection = false;
        }

        /// <summary>
        /// Relabels the tree nodes listed in NodeTextLang when the UI culture changes.
        /// </summary>
        private void cultureManager1_UICultureChanged(System.Globalization.CultureInfo newCulture)
        {
            var currentLang = Infralution.Localization.CultureManager.ApplicationUICulture;
           
            ChangeNodeLang();
        }

        private void projTreeView_DoubleClick(object sender, EventArgs e)
        {
            if (projTreeView.SelectedNode == null)
            {
                return;
            }

            // Only the node keyed NwView opens the network form on a plain double click. Slave and
            // coupler module nodes are handled by projTreeView_NodeMouseDoubleClick.
            if (projTreeView.SelectedNode == projTreeView.Nodes[0].Nodes[NODE_KEY_NWVIEW])
            {
                MainForm.ShowNwForm();
            }
        }

        /// <summary>
        /// Keyboard shortcuts for the tree, each needing a selected node. Enter acts as a left
        /// double click, Delete as a left click followed by the Delete menu item, Ctrl+C and Ctrl+V
        /// copy and paste the slave, and Ctrl+Z and Ctrl+Y run the main form's Undo and Redo
        /// handlers.
        /// </summary>
        private void projTreeView_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                if (projTreeView.SelectedNode == null)
                {
                    return;
                }
                // Synthesised event with click count 1 and position 0,0. The double-click handler
                // reads only the button and the node text.
                projTreeView_NodeMouseDoubleClick(sender, new TreeNodeMouseClickEventArgs(projTreeView.SelectedNode, MouseButtons.Left, 1, 0, 0));
            }
            else if (e.KeyCode == Keys.Delete)
            {
                if (projTreeView.SelectedNode == null)
                {
                    return;
                }
                // The click handler returns at once when this node is already
                // previousSelectedNode. This step therefore only matters when the selection
                // changed without being recorded; the delete that follows acts on the selected
                // node.
                projTreeView_NodeMouseClick(sender, new TreeNodeMouseClickEventArgs(projTreeView.SelectedNode, MouseButtons.Left, 1, 0, 0));
                deleteToolStripMenuItem_Click(sender, e);
            }
            else if (e.Control && e.KeyCode == Keys.C)
            {
                if (projTreeView.SelectedNode == null)
                {
                    return;
                }
                CopySlave();
            }
            else if (e.Control && e.KeyCode == Keys.V)
            {
                if (projTreeView.SelectedNode == null)
                {
                    return;
                }
                PasteSlave();
            }
            else if (e.Control && e.KeyCode == Keys.Z)
            {
                if (projTreeView.SelectedNode == null)
                {
                    return;
                }
               
                // The main form's menu handlers are called with a null sender and null args.
                MainForm.Menu_Undo_ItemClick(null, null);
            }
            else if (e.Control && e.KeyCode == Keys.Y)
            {
                if (projTreeView.SelectedNode == null)
                {
                    return;
                }

                MainForm.Menu_Redo_ItemClick(null, null);
            }
        }
        #region Click SelectedNode Status

        /// <summary>
        /// Selects the node, then simulates a left click. Setting SelectedNode raises AfterSelect
        /// when the selection changes, which records previousSelectedNode and runs the left-click
        /// handling. The simulated click then returns early, so it does work only when the node is
        /// selected but not yet recorded.
        /// </summary>
        public void ClickedSelectedNode(TreeNode previousNode)
        {
            projTreeView.SelectedNode = previousNode;
            projTreeView.Focus();

            projTreeView_NodeMouseClick(this, new TreeNodeMouseClickEventArgs(projTreeView.SelectedNode,
                                        MouseButtons.Left, 1, 0, 0));
        }

        /// <summary>
        ///  after selected node, refresh diagram and property grid
        /// </summary>
        /// <param name="nodeId"> to select on true </param>
        public TreeNode ClickedSelectedNode(int nodeId)
        {
            // The CPU module id means the slave node itself rather than one of its coupler
            // modules.
            return ClickedSelectedNode(nodeId, ModuleInfo.CPU_MOUDLE_ID);
        }

        /// <summary>
        /// after selected node, refresh diagram and property grid
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="moduleId">-1 select node self , 0 index select first </param>
        /// <returns></returns>
        public TreeNode ClickedSelectedNode(int nodeId, int moduleId)
        {
            // Resolves the target in the tree built by InitForm, where slaves sit directly under
            // Master keyed by their node id.
            var masterNode = projTreeView.Nodes[0].Nodes[NODE_KEY_MASTER];  // 0 = NODE_KEY_ROOT

            var slaveNode = masterNode.Nodes[nodeId.ToString()];
            // An unknown node id falls back to selecting Master and returning it, so the caller
            // still gets a node whenever Master exists.
            if (slaveNode == null)
            {
                if (masterNode != null)
                {
                    projTreeView.SelectedNode = masterNode;
                    projTreeView.Focus();
                    projTreeView_NodeMouseClick(this, new TreeNodeMouseClickEventArgs(projTreeView.SelectedNode, MouseButtons.Left, 1, 0, 0));
                    return projTreeView.SelectedNode;
                }
                else
                {
                    return null;
                }
            }

            // The slave itself is selected and also centred in the network diagram.
            if (moduleId == ModuleInfo.CPU_MOUDLE_ID)
            {
                projTreeView.SelectedNode = slaveNode;

                MainForm.GetNWForm().GetNetworkDiagram().LocationNode(nodeId);
            }
            else
            {
                // Coupler modules are keyed nodeId.right.moduleId, so node 3 with module 2 gives
                // "3.right.2". A missing module returns null without changing the selection.
                var moduleNodeKey = nodeId.ToString() + ".right." + moduleId.ToString();
                var moduleNode = slaveNode.Nodes[moduleNodeKey];
                if (moduleNode == null)
                {
                    return null;
                }
                projTreeView.SelectedNode = moduleNode;
            }
         
            // Focus, then the simulated click, which returns early if AfterSelect already handled
            // this node.
            projTreeView.Focus();   
            projTreeView_NodeMouseClick(this, new TreeNodeMouseClickEventArgs(projTreeView.SelectedNode, MouseButtons.Left, 1, 0, 0));

            return projTreeView.SelectedNode;
        }

        /// <summary>
        /// Selects Master without simulating a click; AfterSelect does the refresh if the selection
        /// changes.
        /// </summary>
        public void ClickedMaster()

        {
            var masterNode = projTreeView.Nodes[0].Nodes[NODE_KEY_MASTER];  // 0 = NODE_KEY_ROOT
            if (masterNode == null)
            {
                return;
            }

            projTreeView.SelectedNode = masterNode;
            projTreeView.Focus();
        }


        #endregion
        /// <summary>
        /// Left clicks on the node already handled are ignored, so the panels aren't reloaded.
        /// Right clicks always run because they open the context menu. The node is selected first
        /// because the classification below reads projTreeView.SelectedNode.
        /// </summary>
        private void projTreeView_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Left && e.Node == previousSelectedNode)
            {
                return;
            }
            previousSelectedNode = e.Node;
            projTreeView.SelectedNode = e.Node;

            bool isNodeMii;
            bool isNodeEbus;
            // isNodeMii means a slave, whose parent is Master. isNodeEbus means a child of a
            // slave, whose grandparent is Master.
            GetProjectTreeSelectNodeIsCouplerKorY(out isNodeMii, out isNodeEbus);

            if (e.Button == MouseButtons.Left)
            {
                CouplerTabLeftClick(e.Node.Name, isNodeMii, isNodeEbus, e.Node.Text);
            }
            else if (e.Button == MouseButtons.Right)
            {
                CouplerTabRightClick(e.Node.Name, isNodeMii, isNodeEbus, e.X, e.Y, e.Node.Text);
            }
        }

        public void RefreshSelectNodeInfo(TreeNode node)
        {
            projTreeView.SelectedNode = node;
            projTreeView.Focus();

            previousSelectedNode = node;
            projTreeView.SelectedNode = node;
            bool isNodeMii;
            bool isNodeEbus;
            GetProjectTreeSelectNodeIsCouplerKorY(out isNodeMii, out isNodeEbus);
            CouplerTabLeftClick(node.Name, isNodeMii, isNodeEbus, node.Text);
        }

        /// <summary>
        /// Right-click handling. Slot and Slots nodes hand over to their slave's left-click
        /// handling and focus the slot in the slave form, and Master centres node 0 in the diagram.
        /// Slaves and coupler modules go through the left-click handling and then get
        /// contextMenuStripEcat at the mouse position. Root does nothing.
        /// </summary>
        private void CouplerTabRightClick(string nodeKey, bool isNodeMii, bool isNodeEbus, int X, int Y, string NodeText)
        {
            int nodeId = -1, moduleId = -1;
            bool isRight = true;
            TreeNode projSelectNode = null;

            // Find searches every level by key and the first match is used; in a tree built by
            // InitForm the keys are unique.
            var foundTreeNodes = projTreeView.Nodes.Find(nodeKey, true);
            projSelectNode = foundTreeNodes.FirstOrDefault();

            if (projSelectNode == null)
            {
                return;
            }

            SlotInfo slot;
            Slots slots;
            // A SlotInfo tag marks a module in a slot. Its parent is the Slots node and its
            // grandparent is the slave.
            if ((slot = projSelectNode.Tag as SlotInfo) != null) // ECAT
            {
                // double click
                isNodeMii = false;
                isNodeEbus = false;

                // The flags are recomputed for the slave: its parent is Master, so isNodeMii
                // becomes true and isNodeEbus false.
                var parentNode = projSelectNode.Parent.Parent;
               
                if (parentNode.Parent != null)
                {
                    isNodeMii = parentNode.Parent.Name == NODE_KEY_MASTER;

                    if (parentNode.Parent.Parent != null)
                    {
                        isNodeEbus = parentNode.Parent.Parent.Name == NODE_KEY_MASTER;
                    }
                }

                // The slave's left-click handling runs first, so the slave form shown belongs to
                // this slave. That form is then moved to its module tab at this slot.
                CouplerTabLeftClick(parentNode.Name, isNodeMii, isNodeEbus, parentNode.Text);

                // The slave form lives in the coupler tab when one is current, and otherwise in
                // the network form.
                if (MainForm.IsCurrentTabCoupler())
                {
                    MainForm.GetCurrentTabCoupler()?
                            .EcatSlaveForm?.SwitchToModuleTabAndFocusSlot(slot.SlotIndex);
                }
                else
                {
                    MainForm.GetNWForm()?.EcatSlaveForm?.SwitchToModuleTabAndFocusSlot(slot.SlotIndex);
                }
            }
            else if (projSelectNode.Tag is Slots) // ECAT
            {
                // double click
                isNodeMii = false;
                isNodeEbus = false;

                // The Slots node sits directly under the slave, and focus goes to slot 0.
                var parentNode = projSelectNode.Parent;
               
                if (parentNode.Parent != null)
                {
                    isNodeMii = parentNode.Parent.Name == NODE_KEY_MASTER;

                    if (parentNode.Parent.Parent != null)
                    {
                        isNodeEbus = parentNode.Parent.Parent.Name == NODE_KEY_MASTER;
                    }
                }

                CouplerTabLeftClick(parentNode.Name, isNodeMii, isNodeEbus, parentNode.Text);

                if (MainForm.IsCurrentTabCoupler())
                {
                    MainForm.GetCurrentTabCoupler()?.EcatSlaveForm?.SwitchToModuleTabAndFocusSlot(0);
                }
                else
                {
                    MainForm.GetNWForm()?.EcatSlaveForm?.SwitchToModuleTabAndFocusSlot(0);
                }
            }
            else if (nodeKey == NODE_KEY_ROOT)
            {
                return;
            }
            else if (nodeKey == NODE_KEY_MASTER)
            {
                // Master is node 0 in the network diagram.
                MainForm.GetNWForm().GetNetworkDiagram().LocationNode(0);
            }
            else if (isNodeMii)
            {
                var treeNode = projTreeView.SelectedNode;
                // Slave keys are plain node ids, so int.Parse succeeds for them.
                nodeId = int.Parse(nodeKey);
                if (nodeId == -1)
                {
                    return;
                }

                MainForm.GetNWForm().GetNetworkDiagram().LocationNode(nodeId);
                CouplerTabLeftClick(nodeKey, isNodeMii, isNodeEbus, NodeText);
                contextMenuStripEcat.Show(projTreeView, new Point(X, Y));
            }
            else if (isNodeEbus)
            {
                // Coupler module keys are split into node id, module id and side. If either id
                // comes back as -1, no menu is shown.
                EcatUtility.ParserProjectTreeNodeName(nodeKey, ref nodeId, ref moduleId, ref isRight);
                
                if (nodeId == -1 || moduleId == -1)
                {
                    return;
                }

                CouplerTabLeftClick(nodeKey, isNodeMii, isNodeEbus, NodeText);

                contextMenuStripEcat.Show(projTreeView, new Point(X, Y));
            }
        }

        /// <summary>
        /// Central handler for left clicks and selection, choosing by Tag and key. Slot and Slots
        /// nodes delegate to their slave, and Root and Master show node 0. Modules without any EBUS
        /// port show the network diagram. EBUS-capable slaves and coupler modules update the
        /// visible coupler diagram, or, when none is visible, the network form's bottom tab and the
        /// product list.
        /// </summary>
        private void CouplerTabLeftClick(string nodeKey, bool isNodeMii, bool isNodeEbus, string NodeText)
        {
            // Nothing can be shown before the network form exists.
            if (MainForm.GetNWForm() == null)
            {
                return; 
            }

            TreeNode projSelectNode = null;

            var foundTreeNodes = projTreeView.Nodes.Find(nodeKey, true);
            projSelectNode = foundTreeNodes.FirstOrDefault();

            if (projSelectNode == null)
            {
                return;
            }

            SlotInfo slot;
            Slots slots;
            // Same slot handling as the right-click path: recurse on the slave, then focus the
            // slot in the current slave form.
            if ((slot = projSelectNode.Tag as SlotInfo) != null) // ECAT
            {
                // double click
                isNodeMii = false;
                isNodeEbus = false;

                var parentNode = projSelectNode.Parent.Parent;
               
                if (parentNode.Parent != null)
                {
                    isNodeMii = parentNode.Parent.Name == NODE_KEY_MASTER;

                    if (parentNode.Parent.Parent != null)
                    {
                        isNodeEbus = parentNode.Parent.Parent.Name == NODE_KEY_MASTER;
                    }
                }

                CouplerTabLeftClick(parentNode.Name, isNodeMii, isNodeEbus, parentNode.Text);

                if (MainForm.IsCurrentTabCoupler())
                {
                    MainForm.GetCurrentTabCoupler()?
                            .EcatSlaveForm?.SwitchToModuleTabAndFocusSlot(slot.SlotIndex);
                }
                else
                {
                    MainForm.GetNWForm()?.EcatSlaveForm?.SwitchToModuleTabAndFocusSlot(slot.SlotIndex);
                }
            }
            else if (projSelectNode.Tag is Slots) // ECAT
            {
                // double click
                isNodeMii = false;
                isNodeEbus = false;

                // Slots node: recurse on the slave and focus slot 0.
                var parentNode = projSelectNode.Parent;
               
                if (parentNode.Parent != null)
                {
                    isNodeMii = parentNode.Parent.Name == NODE_KEY_MASTER;

                    if (parentNode.Parent.Parent != null)
                    {
                        isNodeEbus = parentNode.Parent.Parent.Name == NODE_KEY_MASTER;
                    }
                }

                CouplerTabLeftClick(parentNode.Name, isNodeMii, isNodeEbus, parentNode.Text);

                if (MainForm.IsCurrentTabCoupler())
                {
                    MainForm.GetCurrentTabCoupler()?.EcatSlaveForm?.SwitchToModuleTabAndFocusSlot(0);
                }
                else
                {
                    MainForm.GetNWForm()?.EcatSlaveForm?.SwitchToModuleTabAndFocusSlot(0);
                }
            }
            else if (nodeKey == NODE_KEY_ROOT)
            {
                // Root shows the bottom tab for node 0 with the CPU module id.
                MainForm.GetNWForm().ShowBottomTab_Ecat(0, true, ModuleInfo.CPU_MOUDLE_ID);

                MainForm.GetProdListForm().RefreshProductList("YY", 477); //不存在編碼為YY的選項，避免與原編碼-1相同，根據目前TreeNode是否相同才刷新選單，使刷新功能不動作
                MainForm.GetProdListForm().SearchReset();
            }
            else if (nodeKey == NODE_KEY_MASTER)
            {
                // Master takes the same path as a module without EBUS ports, for node 0.
                ShowNetworkDiagram(0, ModuleInfo.CPU_MOUDLE_ID, true);
            }
            else
            {
                int nodeId = -1, moduleId = -1;
                bool isRight = false;
                // EcatUtility splits the node key into node id, module id and side, which select
                // the module in the operator.
                EcatUtility.ParserProjectTreeNodeName(nodeKey, ref nodeId, ref moduleId, ref isRight);

                ECATOperator ecatOperator = ProjectInfo.GetOperator() as ECATOperator;
                EcatCouplerOperator ecatCouplerOperator = new EcatCouplerOperator(ecatOperator);

                ModuleInfo moduleInfo = ecatOperator.GetModuleInfo(nodeId, moduleId, isRight);
                if (moduleInfo == null)
                {
                    return;
                }

                ModuleECAT ecatModule = moduleInfo.ModuleBase as ModuleECAT;
                if (ecatModule == null)
                {
                    return;
                }

                // A module with neither an EBUS output nor an EBUS input port is treated as a
                // plain slave. It is shown in the network diagram, and any visible coupler diagram
                // is closed.
                bool hadEbusOutoutPort = EcatUtility.CheckPhysicsExists(ecatModule.Device.Physics, isMii: false, portType: PortType.EBUS);
                bool hadEbusInputPort = EcatUtility.CheckPhysicsExists(ecatModule.Device.Physics, isMii: true, portType: PortType.EBUS);
                EcatCouplerForm ecatCouplerForm = null;
                if (!hadEbusInputPort && !hadEbusOutoutPort)
                {
                    ShowNetworkDiagram(nodeId, moduleId, isRight);
                    return;
                }
                else
                {
                    // GetVisibleCoupler returns the first visible coupler form. Without one, the
                    // network form's bottom tab and the product list are set to this module and
                    // the node is centred, but no coupler diagram is opened.
                    ecatCouplerForm = MainForm.GetVisibleCoupler();  // find first

                    if (ecatCouplerForm == null)
                    {
                        MainForm.GetNWForm().ShowBottomTab_Ecat(nodeId, true, moduleId);

                        MainForm.GetProdListForm().SetCurrectInfo(nodeId, isRight, moduleId);
                        MainForm.GetProdListForm().SetCurrectSelectedText(NodeText);
                        MainForm.GetProdListForm().RefreshProductList(ecatModule.Device.Physics, ecatModule.Vendor.Id);

                        MainForm.GetNWForm().GetNetworkDiagram().LocationNode(nodeId);   // slave
                        return;
                    }
                }

                // For a slave, the visible coupler form is reused only when its Text equals the
                // slave's station address. Otherwise a coupler diagram for this slave is opened,
                // with the flag set to true when a coupler tab is current.
                if (isNodeMii)
                {
                    if (ecatModule.StationAddress.ToString() != ecatCouplerForm.Text)
                    {
                        if (MainForm.IsCurrentTabCoupler())
                        {
                            ecatCouplerForm = MainForm.OpenCouplerDiagram(ecatModule, true); // new tab
                        }
                        else
                        {
                            ecatCouplerForm = MainForm.OpenCouplerDiagram(ecatModule, false); // new tab
                        }
                    }

                    // The slave's own entry is highlighted through the CPU module id.
                    RefreshCouplerInfo(ecatCouplerForm, nodeId, ModuleInfo.CPU_MOUDLE_ID, isRight, NodeText);

                    // Set focus to slave
                    MainForm.GetNWForm().GetNetworkDiagram().LocationNode(nodeId);   // slave
                }
                else if (isNodeEbus)
                {
                    // For a coupler module, the coupler form belongs to the slave that carries it,
                    // so the slave's CPU module supplies the station address compared with the
                    // form's Text.
                    ModuleInfo networkModuleInfo = ecatOperator.GetModuleInfo(nodeId, ModuleInfo.CPU_MOUDLE_ID, isRight);
                    if (moduleInfo == null)
                    {
                        return;
                    }

                    ModuleECAT networkModule = networkModuleInfo.ModuleBase as ModuleECAT; ;
                    if (networkModule == null)
                    {
                        return;
                    }

                    if (networkModule.StationAddress.ToString() != ecatCouplerForm.Text)
                    {
                        if (MainForm.IsCurrentTabCoupler())
                        {
                            ecatCouplerForm = MainForm.OpenCouplerDiagram(networkModule, true); // new tab
                        }
                        else
                        {
                            ecatCouplerForm = MainForm.OpenCouplerDiagram(networkModule, false); // new tab
                        }
                    }

                    // The clicked module itself is highlighted in that diagram.
                    RefreshCouplerInfo(ecatCouplerForm, nodeId, moduleId, isRight, NodeText);
                }
            }
        }

        /// <summary>
        /// Switches the panels to network-diagram mode for one module. It sets the bottom tab,
        /// filters the product list by the module's physics and vendor, resets the search, centres
        /// the node and closes any visible coupler diagram. When the module isn't found, the
        /// product list gets the same placeholder code as Root.
        /// </summary>
        private void ShowNetworkDiagram(int nodeId, int moduleId, bool isRight)
        {
            if (MainForm.GetNWForm() == null)
            {
                return;
            }

            MainForm.GetNWForm().ShowBottomTab_Ecat(nodeId, isRight, moduleId);

            MainForm.GetProdListForm().SetCurrectInfo(nodeId, isRight, moduleId);
            ModuleInfo moduleInfo = (ProjectInfo.GetOperator() as ECATOperator).GetModuleInfo(nodeId, moduleId, isRight);
            if (moduleInfo != null)
            {
                ModuleECAT ecatModule = moduleInfo.ModuleBase as ModuleECAT;
                MainForm.GetProdListForm().RefreshProductList(ecatModule.Device.Physics, ecatModule.Vendor.Id);
            }
            else
            {
                MainForm.GetProdListForm().RefreshProductList("YY", 477); //不存在編碼為YY的選項，避免與原編碼-1相同，根據目前TreeNode是否相同才刷新選單，使刷新功能不動作
            }
            MainForm.GetProdListForm().SearchReset();

            MainForm.GetNWForm().GetNetworkDiagram().LocationNode(nodeId);   // slave
            MainForm.CloseVisibleCouplerDiagram();
        }

        /// <summary>
        /// Resets each recorded node's text to the current language's string from the ProjTree
        /// section, looked up by the word stored in NodeTextLang.
        /// </summary>
        private void ChangeNodeLang()
        {
            foreach (var item in NodeTextLang)
            {
                string innerText = MultiLanguage.GetString("ProjTree", item.Value);
                item.Key.Text = innerText;
            }
        }

        #region INetworkObserver, INetwork Changed Informed by operator
        /// <summary>
        /// Tag payload for entries in the NotConnected group, carrying the station's node id.
        /// </summary>
        public struct TagData
        {
            public int nodeId;
        }

        /// <summary>
        /// Rebuilds the whole tree from the operator, discarding all nodes: Root (the project
        /// name), Master, then each slave in EcatUtility's sorted order with its Slots branch and
        /// coupler modules. BeginUpdate and EndUpdate suppress redrawing during the rebuild.
        /// </summary>
        public void InitForm()
        {
            projTreeView.BeginUpdate();

            projTreeView.Nodes.Clear();
            projTreeView.ImageList = imageList2;
            var projectName = ProjectInfo.ProjectName;
            var node = projTreeView.Nodes.Add(NODE_KEY_ROOT, projectName, IMAGE_INDEX_ROOT, IMAGE_INDEX_ROOT);

            // The Master label is "Master_" followed by the name read from the hardware
            // configuration.
            string ecatMasterName = "Master_" + EcatUtility.GetEcatMasterNameFromHwconfig();

            var node_Master = node.Nodes.Add(NODE_KEY_MASTER, ecatMasterName, IMAGE_INDEX_CPU, IMAGE_INDEX_CPU);
            // The field is refreshed from ProjectInfo, but the form is not registered again with
            // the operator here.
            Operator = ProjectInfo.GetOperator();

            var ids = EcatUtility.GetAllSortNodeId();
            foreach (int id in ids)
            {
                var nodeInfo = Operator.GetNode(id);

                // Node info flagged as master gets no slave node, because the Master node already
                // stands for it.
                if (nodeInfo.IsMaster)   // master 不存在nodeinfo
                {
                    continue;
                }

                var key = id.ToString();
                var moduleECAT = nodeInfo.CpuModule.ModuleBase as ModuleECAT;
                // Slave label: station address 1001 with node name "IO1" gives "Slave_1001 [IO1]
                // (1001)". AddStation, InsertAfterCoulperNode and ModifyStationAddress build the
                // same format, so a change here has to be matched there.
                var name = "Slave_" + moduleECAT.StationAddress.ToString() + " [" + nodeInfo.NodeName + "] (" + moduleECAT.StationAddress.ToString() + ")";

                var node_CPU = projTreeView.Nodes[0].Nodes[NODE_KEY_MASTER].Nodes.Add(key, name, IMAGE_INDEX_NODE, IMAGE_INDEX_NODE);

                // A Slots branch exists only when the slave has slot entries. Its Tag holds the
                // Slots object, which the click handlers use to recognise it.
                if (moduleECAT.Slots.SlotList.Any())
                {
                    key = id.ToString() + ".slots";
                    name = "Slots";

                    var node_Slots = node_CPU.Nodes.Add(key, name, IMAGE_INDEX_ROOT, IMAGE_INDEX_ROOT);
                    node_Slots.Tag = moduleECAT.Slots;

                    // Only occupied slots get a node, keyed nodeId.slots.index and tagged with
                    // their SlotInfo. Slot 7 with module type "AI4" is labelled "007 : Module
                    // (AI4)".
                    var node_Moudles = moduleECAT.Slots.SlotList.Where(x => !x.Empty);
                    foreach (var slot in node_Moudles)
                    {
                        key = id.ToString() + ".slots." + slot.SlotIndex;
                        var foundModuleType = moduleECAT.GetModuleType(slot);
                        name = slot.SlotIndex.ToString("d3")
                            + " : Module (" + foundModuleType.Name + ")";
                        var moudelTreeNode = node_Slots.Nodes.Add(key, name, IMAGE_INDEX_NODE, IMAGE_INDEX_NODE);
                        moudelTreeNode.Tag = slot;
                    }
                }

                List<ModuleInfo> moduleList = new List<ModuleInfo>();
                // Coupler modules come from EcatUtility in sorted order and are keyed
                // nodeId.right.moduleId; the insert, remove and selection code rely on that key
                // format.
                EcatUtility.GetSortModuleList(nodeInfo.Id, ref moduleList);

                foreach (var moduleInfo in moduleList)
                {
                    moduleECAT = moduleInfo.ModuleBase as ModuleECAT;

                    key = id.ToString() + ".right." + moduleInfo.Id.ToString();
                    name = "Slave_" + moduleECAT.StationAddress.ToString() + " [" + moduleInfo.Name + "] (" + moduleECAT.StationAddress.ToString() + ")";

                    var NODE_RIGHT = node_CPU.Nodes.Add(key, name, IMAGE_INDEX_NODE, IMAGE_INDEX_NODE);
                }
            }

            projTreeView.EndUpdate();
            // Expanded after EndUpdate so every branch is visible.
            projTreeView.ExpandAll();
        }

        /// <summary>
        /// Removes a slave's node from under Master, ignoring a missing key. When called from
        /// another thread, it re-runs itself on the UI thread through Invoke, which waits for it to
        /// finish.
        /// </summary>
        private void DelStation(int nodeId)
        {
            if (projTreeView.InvokeRequired)
            {
                var d = new TreeViewCallBack(DelStation);
                Invoke(d, new object[] { nodeId });
                return;
            }

            Operator = ProjectInfo.GetOperator();

            var nodeInfo = Operator.GetNode(nodeId);
            var nodeKey = nodeId.ToString();

            var module = nodeInfo.CpuModule.ModuleBase;

            var node = projTreeView.Nodes[TREE_NODE_ROOT].Nodes[NODE_KEY_MASTER];
            if (node.Nodes.ContainsKey(nodeKey))
            {
                node.Nodes.RemoveByKey(nodeKey);
            }
        }

        /// <summary>
        /// Moves a station from the Connected group to NotConnected once at most one connection
        /// remains, since haveConnections needs a count above 1. The new entry is tagged with
        /// TagData. The method returns when the root has no Node group.
        /// </summary>
        private void DelConnection(int nodeId)
        {
            if (projTreeView.InvokeRequired)
            {
                var d = new TreeViewCallBack(DelConnection);
                Invoke(d, new object[] { nodeId });
                return;
            }

            var node = Operator.GetNode(nodeId);
            var key = nodeId.ToString();
            var nodeText = node.CpuModule.Name + " (" + node.NodeName + ")";
            var haveConnections = Operator.GetAllConnectionFromNode(nodeId).Count > 1;

            var nodeGroup = projTreeView.Nodes[0].Nodes[NODE_KEY_NODE];
            if (nodeGroup == null)
            {
                return;
            }
            var connectedNode = nodeGroup.Nodes[NODE_KEY_CONNECTED];
            var notConnectedNode = nodeGroup.Nodes[NODE_KEY_NOTCONNECTED];
            if (connectedNode.Nodes.ContainsKey(key) && !haveConnections)
            {
                connectedNode.Nodes.RemoveByKey(key);
                if (!notConnectedNode.Nodes.ContainsKey(key))
                {
                    notConnectedNode.Nodes.Add(key, nodeText, 4, 4).Tag = new TagData { nodeId = nodeId };
                }
            }
        }

        /// <summary>
        /// Appends a coupler module node under its slave with the usual label and key, expands the
        /// tree and selects the node. Selecting it raises AfterSelect, which refreshes the panels.
        /// </summary>
        private void AddCoulperModule(int nodeId, int moduleId)
        {
            if (projTreeView.InvokeRequired)
            {
                Invoke(new Action(() => { AddCoulperModule(nodeId, moduleId); }));
                return;
            }

            Operator = ProjectInfo.GetOperator();

            var module = Operator.GetModuleInfo(nodeId, moduleId, true);

            var key = nodeId.ToString() + ".right." + moduleId.ToString();
            var moduleECAT = module.ModuleBase as ModuleECAT;

            var name = "Slave_" + moduleECAT.StationAddress.ToString() + " [" + module.Name + "] (" + moduleECAT.StationAddress.ToString() + ")";

            var slaveNode = projTreeView.Nodes[TREE_NODE_ROOT].Nodes[NODE_KEY_MASTER].Nodes[nodeId.ToString()] as TreeNode;
            slaveNode.Nodes.Add(key, name, IMAGE_INDEX_NODE, IMAGE_INDEX_NODE);
            projTreeView.ExpandAll();

            TreeNode node = slaveNode.Nodes[key];
            projTreeView.SelectedNode = node;
            projTreeView.Focus();
        }

        /// <summary>
        /// Inserts a coupler module node right after the anchor module afterModuleId under the same
        /// slave, then selects it.
        /// </summary>
        private void InsertAfterCoulperModule(int insertedNodeId, int insertedModuleId, int afterModuleId)
        {
            if (projTreeView.InvokeRequired)
            {
                Invoke(new Action(() => { InsertAfterCoulperModule(insertedNodeId, insertedModuleId, afterModuleId); }));
                return;
            }

            Operator = ProjectInfo.GetOperator();

            var module = Operator.GetModuleInfo(insertedNodeId, insertedModuleId, true);
            var insertedKey = insertedNodeId.ToString() + ".right." + insertedModuleId.ToString();
            var afterKey = insertedNodeId.ToString() + ".right." + afterModuleId.ToString();
            var moduleECAT = module.ModuleBase as ModuleECAT;

            var name = "Slave_" + moduleECAT.StationAddress.ToString() + " [" + module.Name + "] (" + moduleECAT.StationAddress.ToString() + ")";

            var slaveNode = projTreeView.Nodes[TREE_NODE_ROOT].Nodes[NODE_KEY_MASTER].Nodes[insertedNodeId.ToString()] as TreeNode;
            // IndexOfKey gives the anchor's position or -1. With three children and the anchor at
            // 1, index becomes 2. A -1 result also passes the test and becomes 0, the first
            // position.
            var index = slaveNode.Nodes.IndexOfKey(afterKey);
            if (index <= slaveNode.Nodes.Count - 1)
                index++;
            slaveNode.Nodes.Insert(index, insertedKey, name, IMAGE_INDEX_NODE, IMAGE_INDEX_NODE);
            projTreeView.ExpandAll();

            TreeNode node = slaveNode.Nodes[insertedKey];
            projTreeView.SelectedNode = node;
            projTreeView.Focus();
        }

        /// <summary>
        /// Inserts a new slave node under Master after the slave insertedNodeId; insertedNodeId 0,
        /// the master, puts it first. It returns without change when the added node, its CPU module
        /// or its ECAT module is missing, or when the anchor isn't in the tree.
        /// </summary>
        private void InsertAfterCoulperNode(int insertedNodeId, int addedNodeId)
        {
            if (addedNodeId == -1)
            {
                return;
            }

            if (projTreeView.InvokeRequired)
            {
                Invoke(new Action(() => { InsertAfterCoulperNode(insertedNodeId, addedNodeId); }));
                return;
            }

            Operator = ProjectInfo.GetOperator();

            NodeInfo addedNode = Operator.GetNode(addedNodeId);
            if (addedNode == null)
            {
                return;
            }

            ModuleInfo mi = addedNode.CpuModule;
            if (mi == null)
            {
                return;
            }

            ModuleECAT moduleECAT = mi.ModuleBase as ModuleECAT;
            if (moduleECAT == null)
            {
                return;
            }

            var addedKey = addedNodeId.ToString();
            var insertKey = insertedNodeId.ToString();
            var name = "Slave_" + moduleECAT.StationAddress.ToString() + " [" + addedNode.NodeName + "] (" + moduleECAT.StationAddress.ToString() + ")";

            var masterNode = projTreeView.Nodes[TREE_NODE_ROOT].Nodes[NODE_KEY_MASTER] as TreeNode;

            var index = -1;
            if (insertedNodeId == 0)
            {
                index = 0;
            }
            else
            {
                index = masterNode.Nodes.IndexOfKey(insertKey);
                if (index == -1)
                {
                    return;
                }

                // With four slaves and the anchor at 1, index becomes 2. When the anchor is the
                // last child, index is set to Count-1, the anchor's own position.
                if (index < masterNode.Nodes.Count - 1)
                {
                    index++;
                }
                else
                {
                    index = masterNode.Nodes.Count - 1;
                }
            }

            masterNode.Nodes.Insert(index, addedKey, name, IMAGE_INDEX_NODE, IMAGE_INDEX_NODE);
            projTreeView.ExpandAll();

            TreeNode node = masterNode.Nodes[addedKey];
            projTreeView.SelectedNode = node;
            projTreeView.Focus();
        }

        /// <summary>
        /// Inserts a coupler module node in front of the anchor module, which moves down one place,
        /// and selects the new node.
        /// </summary>
        private void InsertBeforeCoulperModule(int insertedNodeId, int insertedModuleId, int afterModuleId)
        {
            if (projTreeView.InvokeRequired)
            {
                Invoke(new Action(() => { InsertBeforeCoulperModule(insertedNodeId, insertedModuleId, afterModuleId); }));
                return;
            }

            Operator = ProjectInfo.GetOperator();

            var module = Operator.GetModuleInfo(insertedNodeId, insertedModuleId, true);
            var insertedKey = insertedNodeId.ToString() + ".right." + insertedModuleId.ToString();
            var afterKey = insertedNodeId.ToString() + ".right." + afterModuleId.ToString();
            var moduleECAT = module.ModuleBase as ModuleECAT;

            var name = "Slave_" + moduleECAT.StationAddress.ToString() + " [" + module.Name + "] (" + moduleECAT.StationAddress.ToString() + ")";

            var slaveNode = projTreeView.Nodes[TREE_NODE_ROOT].Nodes[NODE_KEY_MASTER].Nodes[insertedNodeId.ToString()] as TreeNode;
            // The anchor's current index is used unchanged: with the anchor at 1 of three
            // children, the new node goes to 1 and the anchor moves to 2.
            var index = slaveNode.Nodes.IndexOfKey(afterKey);

            // insert before 不該 ++ ， insert after 才須 ++
            slaveNode.Nodes.Insert(index, insertedKey, name, IMAGE_INDEX_NODE, IMAGE_INDEX_NODE);
            projTreeView.ExpandAll();

            TreeNode node = slaveNode.Nodes[insertedKey];
            projTreeView.SelectedNode = node;
            projTreeView.Focus();
        }

        /// <summary>
        /// moduleId -1 removes the whole slave node. Any other id removes the module node keyed
        /// with ".right." or ".left.", as isRight says. Missing keys are ignored.
        /// </summary>
        private void RemoveCoulperModule(int nodeId, int moduleId, bool isRight = true)
        {
            if (projTreeView.InvokeRequired)
            {
                Invoke(new Action(() => { RemoveCoulperModule(nodeId, moduleId, isRight); }));
                return;
            }

            var slaveNodes = projTreeView.Nodes[TREE_NODE_ROOT].Nodes[NODE_KEY_MASTER].Nodes;

            var slaveNode = projTreeView.Nodes[TREE_NODE_ROOT].Nodes[NODE_KEY_MASTER].Nodes[nodeId.ToString()] as TreeNode;
            var node = slaveNode.Nodes;

            if (moduleId == -1)
            {
                // remove node 
                if (slaveNodes.ContainsKey(nodeId.ToString()))
                    slaveNodes.RemoveByKey(nodeId.ToString());
            }
            else
            {
                // remove module
                var rl = isRight ? ".right." : ".left.";
                var key = nodeId.ToString() + rl + moduleId.ToString();
                if (node.ContainsKey(key))
                    node.RemoveByKey(key);
            }
            projTreeView.ExpandAll();
        }

        /// <summary>
        /// Appends a slave node under Master with the usual label and expands the tree.
        /// </summary>
        private void AddStation(int nodeId)
        {
            if (projTreeView.InvokeRequired)
            {
                var d = new TreeViewCallBack(AddStation);
                Invoke(d, new object[] { nodeId });
                return;
            }

            Operator = ProjectInfo.GetOperator();

            var node = Operator.GetNode(nodeId);
            var key = nodeId.ToString();
            var moduleECAT = node.CpuModule.ModuleBase as ModuleECAT;
            var name = "Slave_" + moduleECAT.StationAddress.ToString() + " [" + node.NodeName + "] (" + moduleECAT.StationAddress.ToString() + ")";

            TreeNode masterNode = projTreeView.Nodes[TREE_NODE_ROOT].Nodes[NODE_KEY_MASTER];
            var newTreeNode = masterNode.Nodes.Add(key, name, IMAGE_INDEX_NODE, IMAGE_INDEX_NODE);

            projTreeView.ExpandAll();

            // ClickedSelectedNode selects the new node and refreshes the panels for it.
            ClickedSelectedNode(newTreeNode);
        }

        private void AddConnection(int nodeId)
        {
            if (projTreeView.InvokeRequired)
            {
                var d = new TreeViewCallBack(AddConnection);
                Invoke(d, new object[] { nodeId });
            }
        }

        private void RenameStation(int nodeId)
        {
            if (projTreeView.InvokeRequired)
            {
                var d = new TreeViewCallBack(RenameStation);
                Invoke(d, new object[] { nodeId });
            }
        }

        /// <summary>
        /// ECAT STATION ADDRESS
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="isRight"></param>
        /// <param name="moduleId"></param>
        private void ModifyStationAddress(int nodeId, bool isRight, int moduleId)
        {
            // Relabels a slave or coupler module node after its station address changed, reading
            // the module first so the new address goes into the label. The CPU module id targets
            // the slave node under Master, and any other id targets the module node under the
            // slave, keyed by side. Nothing changes when the key isn't there.
            ModuleECAT moduleECat = Operator.GetModuleBase(nodeId, moduleId, isRight) as ModuleECAT;

            if (moduleId == ModuleInfo.CPU_MOUDLE_ID)
            {
                NodeInfo node = Operator.GetNode(nodeId);
                var key = nodeId.ToString();
                var name = "Slave_" + moduleECat.StationAddress.ToString() + " [" + node.NodeName + "] (" + moduleECat.StationAddress.ToString() + ")";

                var tvnmMaster = projTreeView.Nodes[TREE_NODE_ROOT].Nodes[NODE_KEY_MASTER];
                if (tvnmMaster.Nodes.Count == 0)
                {
                    return;
                }

                if (tvnmMaster.Nodes.ContainsKey(key))
                {
                    // ContainsKey checks only direct children, while Find searches deeper; the
                    // first match is the one renamed.
                    tvnmMaster.Nodes.Find(key, true)[0].Text = name;
                }
            }
            else
            {
                ModuleInfo moduleInfo = Operator.GetModuleInfo(nodeId, moduleId, isRight);
                string rightLeftDirecationKey = isRight ? ".right." : ".left.";
                var key = nodeId.ToString() + rightLeftDirecationKey + moduleId.ToString();

                var name = "Slave_" + moduleECat.StationAddress.ToString() + " [" + moduleInfo.Name + "] (" + moduleECat.StationAddress.ToString() + ")";

                var slaveNode = projTreeView.Nodes[TREE_NODE_ROOT].Nodes[NODE_KEY_MASTER].Nodes[nodeId.ToString()] as TreeNode;
                var node = slaveNode.Nodes;

                if (slaveNode.Nodes.Count == 0)
                {
                    return;
                }

                if (node.ContainsKey(key))
                {
                    node.Find(key, true)[0].Text = name;
                }
            }
        }

        /// <summary>
        /// Entry point for network change notifications, each event mapping to one tree update.
        /// Object holds the module id for the EBUS add and insert events, with the anchor module id
        /// in NewValue. For removal, NewValue holds the side flag. For address changes, Object
        /// holds the side flag and NewValue the module id. A payload of another type throws at the
        /// cast.
        /// </summary>
        void INetwork_Observer.NetworkDataChanged(NwEventArgs e)
        {
            switch (e.EventType)
            {
                case NwEventArgs.Event.DeletingStation:
                    DelStation(e.NodeId);
                    break;
                case NwEventArgs.Event.DeletingConnection:
                    var connectionInfo = e.Object as ConnectionInfo;
                    DelConnection(connectionInfo.NodeId);
                    break;
                case NwEventArgs.Event.AddStation:
                    // Adding a station rebuilds the whole tree instead of inserting one node, then
                    // selects the new slave.
                    InitForm();
                    ClickedSelectedNode(e.NodeId);
                    break;
                case NwEventArgs.Event.AddConnection:
                    var coonnectionInfo = e.Object as ConnectionInfo;
                    AddConnection(coonnectionInfo.NodeId);
                    break;
                case NwEventArgs.Event.ModifyModuleName:
                    RenameStation(e.NodeId);
                    break;
                case NwEventArgs.Event.ECAT_ADD_COUPLER_EBUS:
                    AddCoulperModule(e.NodeId, (int)e.Object);
                    break;
                case NwEventArgs.Event.ECAT_INSERT_AFTER_COUPLER_MII:   // 复制貼上主站 站位地址選2會增加2個節點
                    // The tree is rebuilt here too, and then the node whose id Object carries is
                    // selected.
                    InitForm();
                    ClickedSelectedNode((int)e.Object);
                    break;
                case NwEventArgs.Event.ECAT_INSERT_AFTER_COUPLER_EBUS:
                    InsertAfterCoulperModule(e.NodeId, (int)e.Object, (int)e.NewValue);
                    break;
                case NwEventArgs.Event.ECAT_INSERT_BEFORE_COUPLER_EBUS:
                    InsertBeforeCoulperModule(e.NodeId, (int)e.Object, (int)e.NewValue);
                    break;
                case NwEventArgs.Event.ECAT_REMOVE_COUPLER_EBUS:
                    RemoveCoulperModule(e.NodeId, (int)e.Object, (bool)e.NewValue);
                    break;
                case NwEventArgs.Event.ECAT_MODIFY_STATION_ADDRESS:
                    ModifyStationAddress(e.NodeId, (bool)e.Object, (int)e.NewValue);
                    break;
            }
        }
        #endregion

        #region Menu item Click event
        private void deleteTheStationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // The station menu item delegates to the network diagram's own delete dialog for the
            // station selected there.
            MainForm.GetNWForm().GetNetworkDiagram().DeleteStationDialog();
        }
        #endregion

        private void deleteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Deletes the tree's selected node.
            DeleteStationDialogAndFocus(projTreeView.SelectedNode);
        }

        /// <summary>
        /// Deletes a slave or coupler module after a confirmation and moves the selection to a
        /// neighbour. An undo snapshot is pushed before the change. A second snapshot, with
        /// isBefore false, is pushed only after a confirmed delete.
        /// </summary>
        public void DeleteStationDialogAndFocus(TreeNode deleteNode)
        {
            bool isNodeMii;
            bool isNodeEbus;
            // The flags describe the tree's selected node rather than deleteNode, so deleteNode is
            // expected to be the selected one, as the Delete menu item and the Delete key pass it.
            MainForm.GetProjTreeForm().GetProjectTreeSelectNodeIsCouplerKorY(out isNodeMii, out isNodeEbus);

            if (isNodeMii == false && isNodeEbus == false)
            {
                return;
            }

            // The node to select afterwards is the next sibling, else the previous sibling, else
            // the parent. It is chosen before the deletion because deleteNode leaves the tree.
            TreeNode foucsNode = deleteNode.NextNode;
            if (foucsNode == null)
            {
                if (deleteNode.PrevNode == null)
                {
                    foucsNode = deleteNode.Parent;
                }
                else
                {
                    foucsNode = deleteNode.PrevNode;
                }
            }

            if (foucsNode == null)
            {
                return;
            }

            int nodeId = -1;
            int moduleId = -1;
            bool isRight = true;
            EcatUtility.ParserProjectTreeNodeName(deleteNode.Name, ref nodeId, ref moduleId, ref isRight);

            EcatUtility.UndoRedoMemonto.Push(Operator.GetNetwork(), nodeId, moduleId, isRight);

            if (isNodeMii)
            {
                // The diagram deletes its selected station: the one of this tree node, also when the
                // tree selected it before the diagram had drawn it (a station just added).
                MainForm.GetNWForm().GetNetworkDiagram().LocationNode(nodeId);
                // DeleteStationDialog returns true when the station was deleted. Only then is the
                // neighbour selected and the after snapshot pushed.
                if (MainForm.GetNWForm().GetNetworkDiagram().DeleteStationDialog())
                {
                    RefreshSelectNodeInfo(foucsNode);
                    EcatUtility.UndoRedoMemonto.Push(Operator.GetNetwork(), nodeId, moduleId, isRight, isBefore: false);
                }
            }
            else if (isNodeEbus)
            {
                bool isRemoved = false;
                ECATOperator ecatOperator = ProjectInfo.GetOperator() as ECATOperator;
                EcatCouplerOperator ecatCouplerOperator = new EcatCouplerOperator(ecatOperator);
                ModuleInfo mi = ecatOperator.GetModuleInfo(nodeId, moduleId, isRight);
                if (mi == null)
                {
                    return;
                }

                ModuleECAT moduleECAT = mi.ModuleBase as ModuleECAT;
                if (moduleECAT == null)
                {
                    return;
                }

                // A module whose MII output ports are in use has slaves connected to it. The
                // prompt then lists the slaves returned for this removal.
                var hasConnectedPortList = ecatCouplerOperator.GetUnavailableSlaveOutputPortList(nodeId, moduleId, PortType.MII).Count > 0;

                var deleteSlaveMessage = MultiLanguage.GetString("ECATMsg", "DeleteSlaveMessage");
                var confirmCaption = MultiLanguage.GetString("Common", "CONFIRM");
                if (hasConnectedPortList)
                {
                    var connectedSlaveMessage = ecatCouplerOperator.GetAllConnectedSlaveWhenRemoveModule(nodeId, moduleId, isRight);

                    deleteSlaveMessage += "\n\n" + connectedSlaveMessage;
                }
                else
                {
                    // Otherwise the prompt names only this module, for example "1002 [DI8]
                    // (1002)".
                    deleteSlaveMessage += "\n\n" + moduleECAT.StationAddress.ToString() + " [" + mi.Name + "] (" + moduleECAT.StationAddress.ToString() + ") \n";
                }

                DialogResult dlgResult = XtraMessageBox.Show(deleteSlaveMessage, confirmCaption, MessageBoxButtons.YesNo, MessageBoxIcon.Information);
                if (dlgResult == DialogResult.Yes)
                {
                    ecatCouplerOperator.RemoveSpecifiedModule(nodeId, moduleId, isRight);

                    // The ids are overwritten with the focus node's, so the UI refresh and the
                    // after snapshot below refer to the node that gets selected, not to the
                    // removed one.
                    EcatUtility.ParserProjectTreeNodeName(foucsNode.Name, ref nodeId, ref moduleId, ref isRight);
                    EcatUtility.RefreshUiAfterModifyNode(MainForm, nodeId, isRight, moduleId, "");
                    isRemoved = true;

                }
                else
                {
                    isRemoved = false;
                    // Declining returns with only the before snapshot pushed.
                    return;
                }

                if (isRemoved)
                {
                    ClickedSelectedNode(foucsNode);
                    EcatUtility.UndoRedoMemonto.Push(Operator.GetNetwork(), nodeId, moduleId, isRight, isBefore: false);
                }
            }
        }

        /// <summary>
        /// Classifies the selected node by depth. isNodeMii is set when the parent is Master,
        /// meaning a slave. isNodeEbus is set when the grandparent is Master, meaning a coupler
        /// module or the Slots node. Root, Master, slot entries and no selection give false for
        /// both.
        /// </summary>
        private void GetProjectTreeSelectNodeIsCouplerKorY(out bool isNodeMii, out bool isNodeEbus)
        {
            isNodeMii = false;
            isNodeEbus = false;

            // double click
            var projSelectNode = projTreeView.SelectedNode;

            if (projSelectNode != null)
            {
                var parn = projSelectNode.Parent;

                if (parn != null)
                {
                    isNodeMii = parn.Name == NODE_KEY_MASTER;

                    if (parn.Parent != null)
                    {
                        isNodeEbus = parn.Parent.Name == NODE_KEY_MASTER;
                    }
                }
            }
        }

        /// <summary>
        /// Opens, in a new tab, the coupler diagram for an EBUS-capable slave or for the slave that
        /// carries a coupler module, then refreshes its info. Right double clicks, a current
        /// coupler tab, other nodes and modules with no EBUS port are ignored.
        /// </summary>
        private void projTreeView_NodeMouseDoubleClick(object sender, System.Windows.Forms.TreeNodeMouseClickEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                return;
            }

            if (MainForm.IsCurrentTabCoupler()) //Coupler tab 現正點擊 Module 图元，雙點擊其 treeNode 無反應
            {
                return;
            }

            // double click
            bool isNodeMii;
            bool isNodeEbus;
            GetProjectTreeSelectNodeIsCouplerKorY(out isNodeMii, out isNodeEbus);

            if (isNodeMii == false && isNodeEbus == false)
            {
                return;
            }

            var projSelectNode = projTreeView.SelectedNode;

            // Previous sibling, else parent. It is used only to stop when neither exists.
            var foucsNode = projSelectNode.PrevNode;
            if (foucsNode == null)
            {
                foucsNode = projSelectNode.Parent;
            }

            if (foucsNode == null)
            {
                return;
            }
            int nodeId = -1, moduleId = -1;
            bool isRight = true;

            var projectSelectedName = projTreeView.SelectedNode.Name;

            EcatUtility.ParserProjectTreeNodeName(projectSelectedName, ref nodeId, ref moduleId, ref isRight);
            if (nodeId == -1)
            {
                return;
            }

            ECATOperator ecatOperator = ProjectInfo.GetOperator() as ECATOperator;
            EcatCouplerOperator ecatCouplerOperator = new EcatCouplerOperator(ecatOperator);

            ModuleInfo moduleInfo = ecatOperator.GetModuleInfo(nodeId, moduleId, isRight);
            if (moduleInfo == null)
            {
                return;
            }

            ModuleECAT ecatModule = moduleInfo.ModuleBase as ModuleECAT;
            if (ecatModule == null)
            {
                return;
            }

            bool hadEbusOutoutPort = EcatUtility.CheckPhysicsExists(ecatModule.Device.Physics, isMii: false, portType: PortType.EBUS);
            bool hadEbusInputPort = EcatUtility.CheckPhysicsExists(ecatModule.Device.Physics, isMii: true, portType: PortType.EBUS);
            if (!hadEbusInputPort && !hadEbusOutoutPort)
            {
                return;
            }

            EcatCouplerForm ecatCouplerForm = null;

            // The coupler diagram is opened for the slave's CPU module even when a coupler module
            // was double clicked.
            ModuleInfo networkModuleInfo = ecatOperator.GetModuleInfo(nodeId, ModuleInfo.CPU_MOUDLE_ID, isRight);
            if (networkModuleInfo == null)
            {
                return;
            }

            ModuleECAT networkModule = networkModuleInfo.ModuleBase as ModuleECAT; ;
            if (networkModule == null)
            {
                return;
            }

            ecatCouplerForm = MainForm.OpenCouplerDiagram(networkModule, true); // new tab

            // A slave highlights its own entry through the CPU module id, and a coupler module
            // highlights itself.
            if (isNodeMii)
            {
                RefreshCouplerInfo(ecatCouplerForm, nodeId, ModuleInfo.CPU_MOUDLE_ID, isRight, e.Node.Text);

                // Set focus to slave
                MainForm.GetNWForm().GetNetworkDiagram().LocationNode(nodeId);   // slave
            }
            else if (isNodeEbus)
            {
                RefreshCouplerInfo(ecatCouplerForm, nodeId, moduleId, isRight, e.Node.Text);
            }
        }

        /// <summary>
        /// Points a coupler form and the shared panels at one module. It highlights the module in
        /// the coupler diagram and shows its bottom tab in both the coupler form and the network
        /// form. It then sets the product list's current item, caption and product filter from the
        /// module's physics and vendor. Nothing happens when the module or its ECAT data is
        /// missing.
        /// </summary>
        private void RefreshCouplerInfo(EcatCouplerForm ecatCouplerForm, int nodeId, int moduleId, bool isRight, string tabCaption)
        {
            ModuleInfo networkModuleInfo = (ProjectInfo.GetOperator() as ECATOperator).GetModuleInfo(nodeId, moduleId, isRight);
            if (networkModuleInfo == null)
                return;

            ModuleECAT networkModule = networkModuleInfo.ModuleBase as ModuleECAT; ;
            if (networkModule == null)
                return;

            ecatCouplerForm.EcatCouplerDiagram.HighlightSelectedNode(moduleId);

            // The bottom tabs always receive true as the side argument, while the product list
            // receives isRight.
            ecatCouplerForm.ShowBottomTab_Ecat(nodeId, true, moduleId);
            MainForm.GetNWForm().ShowBottomTab_Ecat(nodeId, true, moduleId);
            MainForm.GetProdListForm().SetCurrectInfo(nodeId, isRight, moduleId);
            MainForm.GetProdListForm().SetCurrectSelectedText(tabCaption);
            MainForm.GetProdListForm().RefreshProductList(networkModule.Device.Physics, networkModule.Vendor.Id);
        }

        private void projTreeView_AfterSelect(object sender, TreeViewEventArgs e)
        {
            // Runs the left-click handling on every selection change, whether by mouse, keyboard
            // or code, unless previousSelectedNode shows the node was already handled. Afterwards
            // focus returns to the tree.
            if (e.Node == previousSelectedNode)
            {
                return;
            }
            previousSelectedNode = e.Node;

            bool isNodeMii;
            bool isNodeEbus;
            GetProjectTreeSelectNodeIsCouplerKorY(out isNodeMii, out isNodeEbus);
            CouplerTabLeftClick(e.Node.Name, isNodeMii, isNodeEbus, e.Node.Text);

            FocusProjectTree();
        }

        public void FocusProjectTree()
        {
            projTreeView.Focus();
        }

        #region DatagridView & TextBox Scroll Event

        /// <summary>
        /// Climbs from the first visible node to its root and selects the root's first child, which
        /// is Master in a tree built by InitForm.
        /// </summary>
        public void FocusProjectTreeMaster()
        {
             var topNode = projTreeView.TopNode;
            while (topNode.Parent != null)
            {
                topNode = topNode.Parent;
            }
            // master
            projTreeView.SelectedNode = topNode.Nodes[0];
        }

        /// <summary>
        /// Selects the root node, found by the same climb.
        /// </summary>
        public void FocusProjectTreeRoot()
        {
             var topNode = projTreeView.TopNode;
            while (topNode.Parent != null)
            {
                topNode = topNode.Parent;
            }

            projTreeView.SelectedNode = topNode;
        }
        #endregion

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            PasteSlave();
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            CopySlave();
        }

        /// <summary>
        /// Records the selected slave or coupler module in EcatUtility.CopyDeviceState for
        /// PasteSlave. It stores the ids, the device name, the text of the module's ini file, its
        /// object monitor list and its IO mapping entries. Nothing is recorded when the module
        /// can't be resolved or its ini file doesn't exist.
        /// </summary>
        public void CopySlave()
        {
            if (projTreeView.SelectedNode == null)
            {
                return;
            }

            int nodeId = -1, moduleId = -1;
            bool isRight = false;

            EcatUtility.ParserProjectTreeNodeName(projTreeView.SelectedNode.Name, ref nodeId, ref moduleId, ref isRight);

            ECATOperator ecatOperator = ProjectInfo.GetOperator() as ECATOperator;
            EcatCouplerOperator ecatCouplerOperator = new EcatCouplerOperator(ecatOperator);

            ModuleInfo moduleInfo = ecatOperator.GetModuleInfo(nodeId, moduleId, isRight);
            if (moduleInfo == null)
            {
                return;
            }

            ModuleECAT moduleEcat = moduleInfo.ModuleBase as ModuleECAT;
            if (moduleEcat == null)
            {
                return;
            }

            // Each module's settings live in a file named from its CreateTime: the project path,
            // then "\~", CreateTime and ".ini".
            var sourceIniPath = ProjectInfo.ProjectPath + "\\~" + moduleInfo.CreateTime + ".ini";
            if (File.Exists(sourceIniPath) == false)
            {
                return;
            }

            string deviceName = Path.GetFileNameWithoutExtension(moduleInfo.DescFilePath);
            if (EcatUtility.CopyDeviceState == null)
            {
                EcatUtility.CopyDeviceState = new ModuleState(); 
            }
            // The device name is the description file name without extension, trimmed and with
            // dots removed, so "Dev.A.xml" becomes "DevA". PasteSlave and the context menu match
            // it against product list names.
            EcatUtility.CopyDeviceState.DeviceName = deviceName.Trim().Replace(".", "");
            EcatUtility.CopyDeviceState.NodeId = nodeId;
            EcatUtility.CopyDeviceState.ModuleId = moduleId;
            EcatUtility.CopyDeviceState.IsRight = isRight;
            EcatUtility.CopyDeviceState.IniContent = File.ReadAllText(sourceIniPath);
            EcatUtility.CopyDeviceState.ObjectMonitorList = moduleEcat.GetObjectMonitorList();

            // IO mapping entries belong to a module through its station address, so only entries
            // with this module's address are taken.
            var ioMappingDic = TagForIsp
                                .IoMappingDic
                                .Where(x => x.Value.StationAddress == moduleEcat.StationAddress)
                                .ToDictionary(t => t.Key, t => t.Value);
            EcatUtility.CopyDeviceState.IoMappingDic = ioMappingDic.DeepClone<Dictionary<string, IOMappingInfo>>();
        }

        /// <summary>
        /// Adds new modules of the copied device type through the product list, gives each the
        /// copied configuration, then rebuilds the tree. The ini text and the object monitor list
        /// come from the copy. Slots and StartupChecking are deep-copied from the source module as
        /// it is at paste time, which is why the source must still exist.
        /// </summary>
        public void PasteSlave()
        {
            if (EcatUtility.CopyDeviceState == null || string.IsNullOrWhiteSpace(EcatUtility.CopyDeviceState.DeviceName))
            {
                return;
            }

            // 先檢查複製來源, 避免剪下後找不到來源
            ECATOperator ecatOperator = ProjectInfo.GetOperator() as ECATOperator;
            EcatCouplerOperator ecatCouplerOperator = new EcatCouplerOperator(ecatOperator);

            ModuleInfo moduleInfo = ecatOperator.GetModuleInfo(
                EcatUtility.CopyDeviceState.NodeId, 
                EcatUtility.CopyDeviceState.ModuleId, 
                EcatUtility.CopyDeviceState.IsRight);

            // If the source is gone, the failure is reported and the copy state cleared, so later
            // pastes and the menu's Paste item stop at their first check.
            if (moduleInfo == null)
            {
                var couldNotPasteMessage = MultiLanguage.GetString("ECATMsg", "CopySourceIsNull");
                var confirmCaption = MultiLanguage.GetString("Common", "CONFIRM");
                XtraMessageBox.Show(couldNotPasteMessage, confirmCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);

                EcatUtility.CopyDeviceState = null;
                return;
            }

            // The device type must still be in the product list, matched by name ignoring case.
            // Otherwise nothing happens and no message is shown.
            var node = MainForm.GetProdListForm().GetProductList().FlattenTree().FirstOrDefault(
                                                n => string.Equals(
                                                        n.Name, 
                                                        EcatUtility.CopyDeviceState.DeviceName, 
                                                        StringComparison.InvariantCultureIgnoreCase));
            if (node == null)
            {
                return;
            }

            // 不論來源是昨站或是耦合器, 都是一個檔案
            var pasteTestIniContent = EcatUtility.CopyDeviceState.IniContent;

            // AddMultiple adds the product and returns the modules it created; each one is
            // configured in the loop.
            var moduleInfos = MainForm.GetProdListForm().AddMultiple(node);
            foreach (var targetModuleInfo in moduleInfos)
            {
                // The target's ini file, named from its CreateTime, is overwritten with the copied
                // text before the IO mappings are rebuilt from it.
                var iniPath = ProjectInfo.ProjectPath + "\\~" + targetModuleInfo.CreateTime + ".ini";
                File.WriteAllText(iniPath, pasteTestIniContent);

                var targetModuleEcat = targetModuleInfo.ModuleBase as ModuleECAT;

                // Old entries under the target's station address are removed first, so that after
                // the rebuild below only mappings from the new ini file remain for that address.
                var oldIoMappingKeys = TagForIsp
                                         .IoMappingDic
                                         .Where(x => x.Value.StationAddress == targetModuleEcat.StationAddress)
                                         .Select(x => x.Key)
                                         .DeepClone<IEnumerable<string>>();
                foreach (var key in oldIoMappingKeys)
                {
                    TagForIsp.IoMappingDic.Remove(key);
                }

                var sourceModuleEcat = moduleInfo.ModuleBase as ModuleECAT;

                // Slots and StartupChecking come from the live source module, and the monitor list
                // from the copy.
                targetModuleEcat.Slots = sourceModuleEcat.Slots.DeepClone<Slots>()
                ;
                targetModuleEcat.ObjectMonitorList = EcatUtility.CopyDeviceState
                                                                .ObjectMonitorList
                                                                .DeepClone<List<ModuleECAT.ObjParameter>>();
                targetModuleEcat.StartupChecking = sourceModuleEcat
                                                        .StartupChecking
                                                        .DeepClone<StartupChecking>();

                // IO mappings are rebuilt from the target's new ini file for both PDO directions
                // under the target's station address. UpdateConflictSymbolForDic is then run with
                // the source and target addresses.
                TagForIsp.AddIOMappingDic(PdoType.TxPdo,
                                          iniPath,
                                          targetModuleEcat.StationAddress.Value);
                TagForIsp.AddIOMappingDic(PdoType.RxPdo,
                                          iniPath,
                                          targetModuleEcat.StationAddress.Value);

                TagForIsp.UpdateConflictSymbolForDic(sourceModuleEcat.StationAddress.Value, targetModuleEcat.StationAddress.Value);
            }

            int nodeId, moduleId;
            bool isRight;
            // The product list's current item supplies the ids for the after snapshot and for the
            // bottom tabs.
            MainForm.GetProdListForm().GetCurrectInfo(out nodeId, out isRight, out moduleId);

            EcatUtility.UndoRedoMemonto.Push(Operator.GetNetwork(), nodeId, moduleId, isRight, false);
            // The tree is rebuilt rather than patched, so the pasted modules and their slot
            // entries appear.
            MainForm.GetProjTreeForm().InitForm();            

            MainForm.GetNWForm()?.ShowBottomTab_Ecat(nodeId, isRight, moduleId);

            MainForm.GetCurrentTabCoupler()?.ShowBottomTab_Ecat(nodeId, isRight, moduleId);
        }

        private void contextMenuStripEcat_Opening(object sender, CancelEventArgs e)
        {
            // Enables Paste only when a copy exists, its device type is in the product list, its
            // source module still resolves, and the source's physics string is non-empty and
            // accepted by CheckPhysicsCascade. PasteSlave repeats every check except the physics
            // one, so Ctrl+V, which calls it directly, is not limited by that check.
            if (EcatUtility.CopyDeviceState == null || string.IsNullOrWhiteSpace(EcatUtility.CopyDeviceState.DeviceName))
            {
                this.pasteToolStripMenuItem.Enabled = false;
                return;
            }

            if (MainForm.GetProdListForm().GetProductList().FlattenTree().FirstOrDefault(
                                                    n => string.Equals(
                                                            n.Name,
                                                            EcatUtility.CopyDeviceState.DeviceName,
                                                            StringComparison.InvariantCultureIgnoreCase)) == null)
            {
                this.pasteToolStripMenuItem.Enabled = false;
                return;
            }

            ECATOperator ecatOperator = ProjectInfo.GetOperator() as ECATOperator;
            EcatCouplerOperator ecatCouplerOperator = new EcatCouplerOperator(ecatOperator);

            ModuleInfo moduleInfo = ecatOperator.GetModuleInfo(
                                                    EcatUtility.CopyDeviceState.NodeId,
                                                    EcatUtility.CopyDeviceState.ModuleId,
                                                    EcatUtility.CopyDeviceState.IsRight);

            if (moduleInfo == null)
            {
                this.pasteToolStripMenuItem.Enabled = false;
                return;
            }

            ModuleECAT moduleEcat = moduleInfo.ModuleBase as ModuleECAT;
            if (string.IsNullOrWhiteSpace(moduleEcat.Device.Physics)
                || !EcatUtility.CheckPhysicsCascade(moduleEcat.Device.Physics)
                )
            {
                this.pasteToolStripMenuItem.Enabled = false;
                return;
            }

            this.pasteToolStripMenuItem.Enabled = true;
        }
    }
}
