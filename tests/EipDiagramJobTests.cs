/*
 * Drives the real MainForm through its event handlers, reached by reflection through EipHarness,
 * to check network, coupler and project-tree editing. Each test starts from StartWithThreeSlaves,
 * which resets the static network, tag table, undo history and copy buffer, starts the form,
 * installs the E-Bus ESI and drops three products. Those three form the chain IO, DRIVE, MODULAR.
 * Clicks are sent as mouse events at a node's centre, converted from diagram model coordinates to
 * client coordinates; context menus are driven by clicking their items after a right click.
 * Message box texts are collected in Messages for the tests to check, and Close declines saving.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Delta.ESIInstall;
using Delta.ESIPaser;
using Delta.ESIPaser.EsiCache;
using Delta.General.IO;
using ECATBuilder;
using ECATBuilder.ECAT.Extension;
using EIPBuilder.EIP;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using Syncfusion.Windows.Forms.Diagram;
using Xunit;
using Diagram = Syncfusion.Windows.Forms.Diagram.Controls.Diagram;

namespace Tests
{
    /// <summary>
    /// The editing jobs of 002's network diagram, coupler (E-Bus) diagram and project tree, run from
    /// MainForm on a project built as a user builds it: products dropped from the product list onto
    /// the network (the three test devices, one modular, and an E-Bus coupler with its terminals).
    /// </summary>
    public class EipDiagramJobTests
    {
        /// <summary>
        /// Product names as shown in the product list; Product matches them against tree node texts
        /// and the network helpers against node names.
        /// </summary>
        private const string IO = "SAMPLE-IO", DRIVE = "SAMPLE-DRV", MODULAR = "SAMPLE-COUPLER";
        private const string EBUS_COUPLER = "SAMPLE-EK", EBUS_TERMINAL = "SAMPLE-EL";
        /// <summary>The texts of the message boxes shown since the start.</summary>
        private static readonly List<string> Messages = new List<string>();

        /// <summary>
        /// Read from ProjectInfo on every access rather than kept in a field.
        /// </summary>
        private static BaseOperator Op { get { return ProjectInfo.GetOperator(); } }

        /// <summary>MainForm on a new project with the three test devices dropped on the network.</summary>
        private static MainForm StartWithThreeSlaves()
        {
            // A network, I/O mapping, undo history and copy left by an earlier test in this process go.
            Op.SetNetwork(new Network());
            TagForIsp.ClearIOMappingDic();
            EcatUtility.UndoRedoMemontoClear();
            // With the copy buffer reset, a paste in a test can only use what that test copied.
            EcatUtility.CopyDeviceState = null;
            MainForm form = EipHarness.Start();
            {
                // The E-Bus coupler and terminal join the harness's ESI files, as an ESI install does.
                string root = EsiInstallOperator.ECAT_PROGRAM_DATA;
                // The cache is parsed from the data folder the harness just installed into, so the
                // E-Bus device and terminal are added to it rather than replacing it, then written
                // back.
                var cache = new ESICache();
                cache.Parse(root + "\\ESICache.xml");
                var esi = new ESI(EipHarness.Data("eipdiagram", "ebus.xml"));
                bool asked = true;
                EsiInstallOperator.InstallEsi(esi, cache, new HashSet<string>(), ref asked, new DevExpress.XtraSplashScreen.SplashScreenManager());
                File.WriteAllText(root + "\\ESICache.xml", XmlObjectSerializer.Serialize(cache));
            }
            // The product list reloads the rewritten cache so that Product can find EBUS_COUPLER
            // and EBUS_TERMINAL.
            form.GetProdListForm().ReloadEsiCacheAndRefreshProductList();
            // Clearing after the install keeps messages from starting and installing out of the
            // tests' checks; the hook records each later text and still answers with
            // EipHarness.Answer.
            Messages.Clear();
            DevExpress.XtraEditors.XtraMessageBox.AnswerHook = (text, caption, buttons) => { Messages.Add(text); return EipHarness.Answer; };
            // Each drop appends a slave after the last one, giving the network order IO, DRIVE,
            // MODULAR that the first test checks.
            Drop(form, IO);
            Drop(form, DRIVE);
            Drop(form, MODULAR);
            return form;
        }

        private static void Close(MainForm form)
        {
            // Coupler tabs are cleared before closing; the answer No declines the save question,
            // and Yes is put back for the next test.
            form.ClearAllCouplerTab();
            EipHarness.Answer = DialogResult.No;    // don't save
            form.Close();
            EipHarness.Answer = DialogResult.Yes;
        }

        private static TreeNode Product(MainForm form, string name)
        {
            // The first node in the flattened product tree whose text is the name; a name that is
            // not in the list makes First throw.
            return form.GetProdListForm().GetProductList().FlattenTree().First(n => n.Text == name);
        }

        /// <summary>The product dragged from the list and dropped on the network diagram.</summary>
        private static void Drop(MainForm form, string product)
        {
            NetworkDiagram diagram = form.GetNWForm().GetNetworkDiagram();
            // The dragged TreeNode is wrapped as the drag data and the drop handler is called at
            // (300, 300) with Copy, then the form gets 50 ms to finish.
            var data = new DataObject(Product(form, product));
            EipHarness.Call(diagram, "diagram1_DragDrop", EipHarness.Get<Diagram>(diagram, "diagram1"),
                new DragEventArgs(data, 0, 300, 300, DragDropEffects.Copy, DragDropEffects.Copy));
            EipHarness.Pump(50);
        }

        /// <summary>The device names of the slaves in the network's order.</summary>
        private static List<string> Slaves()
        {
            // Node ids in the operator's order with the master left out, mapped to device names.
            return Op.GetAllNodeId().Select(Op.GetNode).Where(n => !n.IsMaster).Select(n => n.NodeName).ToList();
        }

        private static int SlaveId(string name, int index = 0)
        {
            // index picks among nodes of the same name in network order, so SlaveId(IO, 1) is the
            // second IO slave, such as a pasted copy.
            return Op.GetAllNodeId().Where(id => Op.GetNode(id).NodeName == name).ElementAt(index);
        }

        /// <summary>Presses and releases a mouse button on a node of a diagram control, clicks times (2: a double click).</summary>
        private static void Click(Diagram control, Node node, int clicks, MouseButtons button = MouseButtons.Left)
        {
            for (int i = 1; i <= clicks; i++)
            {
                // The target is the centre of the node's bounding box; for a node inside a group,
                // the parent converts that point to model coordinates first.
                RectangleF b = node.BoundingRectangle;
                PointF centre = new PointF(b.X + b.Width / 2, b.Y + b.Height / 2);
                Node parent = node.Parent as Node;
                Point at = ToClient(control, parent != null ? parent.ConvertToModelCoordinates(centre) : centre);
                // The click number i goes into the event, so the second press reports 2 and is
                // followed by OnMouseDoubleClick before the release.
                var e = new MouseEventArgs(button, i, at.X, at.Y, 0);
                EipHarness.Call(control, "OnMouseDown", e);
                if (i == 2)
                    EipHarness.Call(control, "OnMouseDoubleClick", e);
                EipHarness.Call(control, "OnMouseUp", e);
                EipHarness.Pump(30);
            }
        }

        /// <summary>The client point of a diagram control at a model point.</summary>
        private static Point ToClient(Diagram control, PointF model)
        {
            // Client (0,0) and (100,0) are mapped into the model to get the scale, taking the Y
            // scale as equal to X. Example: if they map to model X 10 and 60 with origin Y 20, the
            // scale is 100 / 50 = 2 and model (35, 30) becomes client (50, 20).
            PointF o = control.Controller.ConvertToModelCoordinates(Point.Empty);
            PointF u = control.Controller.ConvertToModelCoordinates(new Point(100, 0));
            float scale = 100f / (u.X - o.X);
            return new Point((int)((model.X - o.X) * scale), (int)((model.Y - o.Y) * scale));
        }

        private static Diagram NetworkControl(MainForm form)
        {
            return EipHarness.Get<Diagram>(form.GetNWForm().GetNetworkDiagram(), "diagram1");
        }

        /// <summary>Clicks the picture (or another part, e.g. its port "Port0") of a station in the network diagram.</summary>
        private static void ClickStation(MainForm form, int stationId, int clicks, MouseButtons button = MouseButtons.Left, string part = "bnModule")
        {
            // The station map gives the station's group; its "cpuModule" group holds the named
            // parts, by default the picture "bnModule".
            var station = (Group)form.GetNWForm().GetNetworkDiagram().GetStationMap()[stationId];
            var module = (Group)station.Nodes.FindNodeByName("cpuModule");
            Click(NetworkControl(form), module.Nodes.FindNodeByName(part), clicks, button);
        }

        /// <summary>Clicks an item of a context menu that the last right click opened.</summary>
        private static void MenuItem(object form, string menu, string item)
        {
            var strip = EipHarness.Get<ContextMenuStrip>(form, menu);
            // The strip must already be showing, so a right click that opened no menu fails here
            // instead of clicking an item of a hidden menu.
            Assert.True(strip.Visible);
            EipHarness.Get<ToolStripMenuItem>(form, item).PerformClick();
            strip.Close();
            EipHarness.Pump(30);
        }

        private static int SlaveTabNode(MainForm form)
        {
            // The slave form's private NodeId tells which slave's tab is open.
            return EipHarness.Get<int>(form.GetNWForm().EcatSlaveForm, "NodeId");
        }

        private static TreeView Tree(MainForm form)
        {
            return EipHarness.Get<TreeView>(form.GetProjTreeForm(), "projTreeView");
        }

        private static void TreeClick(MainForm form, string key, MouseButtons button = MouseButtons.Left)
        {
            // key is a tree node Name, either a node id as text or "Master"; the click handler is
            // called directly with one click of the given button.
            TreeNode node = Tree(form).FlattenTree().First(n => n.Name == key);
            EipHarness.Call(form.GetProjTreeForm(), "projTreeView_NodeMouseClick", Tree(form), new TreeNodeMouseClickEventArgs(node, button, 1, 0, 0));
            EipHarness.Pump(30);
        }

        [Fact]
        public void ProductsDroppedOnTheNetworkBecomeAChainOfSlaves()
        {
            MainForm form = StartWithThreeSlaves();
            try
            {
                Assert.Equal(new[] { IO, DRIVE, MODULAR }, Slaves());
                int io = SlaveId(IO), drive = SlaveId(DRIVE), modular = SlaveId(MODULAR);
                // Each slave names the one before it as predecessor: DRIVE follows IO and MODULAR
                // follows DRIVE.
                Assert.Equal(io, ((ModuleECAT)Op.GetCpuModule(drive).ModuleBase).PreviousInfo.NodeId);
                Assert.Equal(drive, ((ModuleECAT)Op.GetCpuModule(modular).ModuleBase).PreviousInfo.NodeId);
                // The station map's keys must include the three slaves, and the map may hold
                // others besides.
                Assert.Subset(new HashSet<int>(form.GetNWForm().GetNetworkDiagram().GetStationMap().Keys), new HashSet<int> { io, drive, modular });
                TreeNode master = Tree(form).Nodes[0].Nodes["Master"];
                // Under the Master node, the child names are the slaves' node ids in network
                // order.
                Assert.Equal(new[] { io, drive, modular }.Select(id => id.ToString()), master.Nodes.Cast<TreeNode>().Select(n => n.Name));

                // The connections' ends are locked: a drag from one, released away from the bus, must not run the connection's move (or removal).
                Diagram control = NetworkControl(form);
                // The connection line whose STATION_ID property is the IO slave's id.
                var connection = control.Model.Nodes.OfType<Line>().First(l => l.Name.StartsWith("Connection") && (int)((Node)l).PropertyBag[NetworkDiagram.STATION_ID] == io);
                PointF end = connection.HeadEndPoint.Location;
                // The first click selects the line; the press on its head end, a move of 300 model
                // units each way and the release then make a drag away from the bus.
                Click(control, connection, 1);
                Point from = ToClient(control, end), to = ToClient(control, new PointF(end.X + 300, end.Y + 300));
                EipHarness.Call(control, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
                EipHarness.Call(control, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
                EipHarness.Call(control, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
                EipHarness.Pump(30);
                // Any message box during the drag, such as one from a move or removal of the
                // connection, would be recorded here and fail the check.
                Assert.Empty(Messages);
            }
            finally { Close(form); }
        }
    
        [Fact]
        public void ClicksOnAStationOpenItsTabs()
        {
            MainForm form = StartWithThreeSlaves();
            try
            {
                int drive = SlaveId(DRIVE);
                // A double click on the DRIVE station opens its slave tab and selects its node in
                // the project tree.
                ClickStation(form, drive, 2);
                Assert.Equal(drive, SlaveTabNode(form));
                Assert.Equal(drive.ToString(), Tree(form).SelectedNode.Name);

                Drop(form, EBUS_COUPLER);
                int coupler = SlaveId(EBUS_COUPLER);
                // No coupler tab is visible until the coupler station is double clicked; the tab
                // then shows the coupler's station address as its text.
                Assert.Null(form.GetVisibleCoupler());
                ClickStation(form, coupler, 2);
                Assert.Equal(coupler, SlaveTabNode(form));
                Assert.Equal(((ModuleECAT)Op.GetCpuModule(coupler).ModuleBase).StationAddress.ToString(), form.GetVisibleCoupler().Text);
                Assert.Empty(Messages);
            }
            finally { Close(form); }
        }
    
        [Fact]
        public void DiagramDeletesCopiesAndPastesSlaves()
        {
            MainForm form = StartWithThreeSlaves();
            try
            {
                NetworkDiagram diagram = form.GetNWForm().GetNetworkDiagram();
                // A single click selects the station, and the Delete key reaches the diagram
                // control through OnKeyUp.
                ClickStation(form, SlaveId(MODULAR), 1);
                EipHarness.Call(NetworkControl(form), "OnKeyUp", new KeyEventArgs(Keys.Delete));
                Assert.Equal(new[] { IO, DRIVE }, Slaves());

                // A right click on the port "Port0" rather than on the picture still opens the
                // station's menu for the copy.
                ClickStation(form, SlaveId(IO), 1, MouseButtons.Right, "Port0");
                MenuItem(diagram, "contextMenuStrip1", "copyToolStripMenuItem");
                ClickStation(form, SlaveId(DRIVE), 1, MouseButtons.Right);
                MenuItem(diagram, "contextMenuStrip1", "PasteToolStripMenuItem");
                // Pasting on DRIVE appends the IO copy at the end, with DRIVE as its predecessor
                // and its own entry in the station map.
                Assert.Equal(new[] { IO, DRIVE, IO }, Slaves());
                int pasted = SlaveId(IO, 1);
                Assert.Equal(SlaveId(DRIVE), ((ModuleECAT)Op.GetCpuModule(pasted).ModuleBase).PreviousInfo.NodeId);
                Assert.True(diagram.GetStationMap().ContainsKey(pasted));

                ClickStation(form, pasted, 1, MouseButtons.Right);
                // Deleting through the menu removes the pasted slave from the network and the
                // station map, and no message text may mention an exception.
                MenuItem(diagram, "contextMenuStrip1", "deleteTheStationToolStripMenuItem");
                Assert.Equal(new[] { IO, DRIVE }, Slaves());
                Assert.False(diagram.GetStationMap().ContainsKey(pasted));
                Assert.DoesNotContain(Messages, m => m.Contains("Exception"));
            }
            finally { Close(form); }
        }
    
        /// <summary>The E-Bus modules of a coupler, in the order of its list.</summary>
        private static List<ModuleInfo> Terminals(int coupler)
        {
            // ToList copies the coupler's right-hand module list, so a list taken before an edit
            // keeps its old contents.
            return Op.GetNode(coupler).RightModuleList.ToList();
        }

        [Fact]
        public void CouplerDiagramRemovesCopiesAndPastesTerminals()
        {
            MainForm form = StartWithThreeSlaves();
            try
            {
                Drop(form, EBUS_COUPLER);
                int coupler = SlaveId(EBUS_COUPLER);
                // The single click selects the coupler, so each double click on the terminal in
                // the product list adds it to that coupler; two rounds give two terminals.
                ClickStation(form, coupler, 1);
                TreeNode terminal = Product(form, EBUS_TERMINAL);
                for (int i = 0; i < 2; i++)
                    EipHarness.Call(form.GetProdListForm(), "treeView_Product_NodeMouseDoubleClick", null, new TreeNodeMouseClickEventArgs(terminal, MouseButtons.Left, 2, 0, 0));
                Assert.Equal(2, Terminals(coupler).Count);
                // A double click opens the coupler tab, whose diagram and private operator the
                // rest of the test uses.
                ClickStation(form, coupler, 2);
                EcatCouplerDiagram couplerDiagram = form.GetVisibleCoupler().EcatCouplerDiagram;
                var control = EipHarness.Get<Diagram>(couplerDiagram, "diagram");
                // picture finds a module's image by the MODULE_ID stored on the image node.
                Func<ModuleInfo, Node> picture = m => EipHarness.Get<EcatCouplerDiagramOperator>(couplerDiagram, "_op").ImageNodeList
                    .First(n => (int)((Node)n).PropertyBag[EcatCouplerDiagramOperator.MODULE_ID] == m.Id);

                Click(control, picture(Terminals(coupler)[0]), 1, MouseButtons.Right);
                // Copying the first terminal and pasting on the second makes the copy the third
                // terminal, with the second as its predecessor module.
                MenuItem(couplerDiagram, "contextMenuStrip", "copyToolStripMenuItem");
                Click(control, picture(Terminals(coupler)[1]), 1, MouseButtons.Right);
                MenuItem(couplerDiagram, "contextMenuStrip", "pasteToolStripMenuItem");
                Assert.Equal(3, Terminals(coupler).Count);
                Assert.Equal(Terminals(coupler)[1].Id, ((ModuleECAT)Terminals(coupler)[2].ModuleBase).PreviousInfo.ModuleId);
                // Four images for three terminals: the image list holds one node besides the
                // terminals' images, and each paste or removal changes it by one.
                Assert.Equal(4, EipHarness.Get<EcatCouplerDiagramOperator>(couplerDiagram, "_op").ImageNodeList.Count);

                ModuleInfo removed = Terminals(coupler)[2];
                Click(control, picture(removed), 1, MouseButtons.Right);
                // Removing the pasted terminal leaves two terminals and three images.
                MenuItem(couplerDiagram, "contextMenuStrip", "removeSlaveToolStripMenuItem");
                Assert.Equal(2, Terminals(coupler).Count);
                Assert.DoesNotContain(Terminals(coupler), m => m.Id == removed.Id);
                Assert.Equal(3, EipHarness.Get<EcatCouplerDiagramOperator>(couplerDiagram, "_op").ImageNodeList.Count);

                // Undo from the main menu brings the terminal back; the diagram is fetched again
                // from the visible coupler tab for the image count.
                form.Menu_Undo_ItemClick(null, null);
                Assert.Equal(3, Terminals(coupler).Count);
                Assert.Equal(4, EipHarness.Get<EcatCouplerDiagramOperator>(form.GetVisibleCoupler().EcatCouplerDiagram, "_op").ImageNodeList.Count);
                Assert.DoesNotContain(Messages, m => m.Contains("Exception"));
            }
            finally { Close(form); }
        }
    
        [Fact]
        public void ProjectTreeAndMainFormOpenDeleteCopyAndPasteSlaves()
        {
            MainForm form = StartWithThreeSlaves();
            try
            {
                int io = SlaveId(IO);
                // The tree gets focus before the click, so the test can check that opening the
                // slave tab leaves the focus on the tree.
                Tree(form).Focus();
                TreeClick(form, io.ToString());
                Assert.Equal(io, SlaveTabNode(form));
                Assert.True(Tree(form).Focused);
                Assert.False(form.GetNWForm().GetIsShowMasterTab());
                // Clicking Master switches to the master tab, and clicking the slave again keeps
                // the tree focused.
                TreeClick(form, "Master");
                Assert.True(form.GetNWForm().GetIsShowMasterTab());
                TreeClick(form, io.ToString());
                Assert.True(Tree(form).Focused);

                TreeClick(form, io.ToString(), MouseButtons.Right);
                // Copying IO and pasting on MODULAR appends the copy at the end; deleting that
                // second IO through the same menu leaves three children under Master.
                MenuItem(form.GetProjTreeForm(), "contextMenuStripEcat", "copyToolStripMenuItem");
                TreeClick(form, SlaveId(MODULAR).ToString(), MouseButtons.Right);
                MenuItem(form.GetProjTreeForm(), "contextMenuStripEcat", "pasteToolStripMenuItem");
                Assert.Equal(new[] { IO, DRIVE, MODULAR, IO }, Slaves());
                TreeClick(form, SlaveId(IO, 1).ToString(), MouseButtons.Right);
                MenuItem(form.GetProjTreeForm(), "contextMenuStripEcat", "deleteToolStripMenuItem");
                Assert.Equal(new[] { IO, DRIVE, MODULAR }, Slaves());
                Assert.Equal(3, Tree(form).Nodes[0].Nodes["Master"].Nodes.Count);

                TreeClick(form, SlaveId(DRIVE).ToString());
                // The main form's Copy and Paste menus act on the node selected in the tree, and
                // the pasted DRIVE gets a single connection.
                EipHarness.Call(form, "Menu_Copy_ItemClick", null, null);
                TreeClick(form, SlaveId(MODULAR).ToString());
                EipHarness.Call(form, "Menu_Paste_ItemClick", null, null);
                Assert.Equal(new[] { IO, DRIVE, MODULAR, DRIVE }, Slaves());
                Assert.Single(Op.GetAllConnectionFromNode(SlaveId(DRIVE, 1)));
                Assert.Equal(4, Tree(form).Nodes[0].Nodes["Master"].Nodes.Count);
            }
            finally { Close(form); }
        }
    
        [Fact]
        public void UndoAndRedoADeletedSlave()
        {
            MainForm form = StartWithThreeSlaves();
            try
            {
                int modular = SlaveId(MODULAR);
                TreeClick(form, modular.ToString());
                // The Delete key reaches the tree's KeyDown handler while MODULAR is selected.
                EipHarness.Call(form.GetProjTreeForm(), "projTreeView_KeyDown", Tree(form), new KeyEventArgs(Keys.Delete));
                Assert.Equal(new[] { IO, DRIVE }, Slaves());

                // Undo restores MODULAR under its former node id in the node list, the station map
                // and the tree; redo removes it from all three again.
                form.Menu_Undo_ItemClick(null, null);
                Assert.Equal(new[] { IO, DRIVE, MODULAR }, Slaves());
                Assert.True(form.GetNWForm().GetNetworkDiagram().GetStationMap().ContainsKey(modular));
                Assert.NotNull(Tree(form).Nodes[0].Nodes["Master"].Nodes[modular.ToString()]);

                form.Menu_Redo_ItemClick(null, null);
                Assert.Equal(new[] { IO, DRIVE }, Slaves());
                Assert.False(form.GetNWForm().GetNetworkDiagram().GetStationMap().ContainsKey(modular));
                Assert.Null(Tree(form).Nodes[0].Nodes["Master"].Nodes[modular.ToString()]);
            }
            finally { Close(form); }
        }
    }
}
