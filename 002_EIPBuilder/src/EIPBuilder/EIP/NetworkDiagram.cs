/*
 * Draws an editable network diagram on a Syncfusion diagram control: master stations in a top row,
 * other stations in a bottom row, network lines stacked between them, and vertical connection
 * lines from module ports down or up to those lines. The picture mirrors data held by the
 * Operator; the form registers as its observer, and NetworkDataChanged turns model events into the
 * Add, Del and Refresh view methods. Mouse handlers pick stations, modules and ports, and a drag
 * that ends on a network line becomes Operator calls through HandleNewConnection or
 * HandleMoveConnection. Id-keyed maps, node lists and running layout cursors are shared by all of
 * these, and a node removal only goes through after isRemove is set.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Syncfusion.Windows.Forms.Diagram;
using Syncfusion.Windows.Forms.Diagram.Controls;
using EIPBuilder.NetworkNode;
using Infralution.Localization;
using Resource.Resx;
using EIPBuilder.Utility;
using ECATBuilder.ECAT.Extension;
using Rectangle = Syncfusion.Windows.Forms.Diagram.Rectangle;
using Label = Syncfusion.Windows.Forms.Diagram.Label;

namespace EIPBuilder.EIP
{
    public class NetworkDiagram : DevExpress.XtraEditors.XtraForm, INetwork_Observer
    {
        #region Properties and Fields

        /// <summary>
        /// Keys into each diagram node's PropertyBag. Stations, modules, ports, connection lines
        /// and status icons carry these values, so a handler that only has the clicked Node can get
        /// back the Operator ids (station, line, module type, slot, side, port) that it needs for
        /// Operator calls.
        /// </summary>
        public const string STATION_ID = "stationID";
        public const string IS_MASTER = "isMaster";
        public const string NETWORK_ID = "networkID";
        public const string PORT_IDX = "portIdx";
        public const string MODULE_TYPE = "moduleType";
        public const string IS_RIGHT_MODULE = "isRightModule";
        public const string SLOT_IDX = "slotIdx";
        public const string MODULE_NAME = "moduleName";
        public const string PORT_USE = "portUse";
        public const string DASH_LOCATION = "dashLocation";
        public const string CONNECTION_ID = "connectionID";

        private bool isEdit = false;
        /// <summary>
        /// Set while a LineTool or HandleMoveTool drag passes over the diagram and when a station's
        /// pin point changes. MouseUp reads it to tell the end of a drag from a plain click, and
        /// Refresh_View clears it once the layout has been rebuilt.
        /// </summary>
        private bool isMove = false;
        /// <summary>
        /// Gate for EventSink_NodeCollectionChanging: the model cancels every removal unless this
        /// is true and the node's name has one of the allowed prefixes. One allowed removal resets
        /// it, so each removal must set it again, which is why every delete path sets it just
        /// before calling DelNodeForDiagram.
        /// </summary>
        private bool isRemove = false;
        public enum LEDType
        {
            R_LED,
            E_LED,
            MS_LED,
            NS_LED
        }
        /// <summary>
        /// Status keys seeded on each module group by AddModule_View: the miss count starts at 0
        /// and each LED status starts at -1.
        /// </summary>
        public const string MISS_COUNT = "missCount";
        public const string RLED_STATUS = "rledStatus";
        public const string ELED_STATUS = "eledStatus";
        public const string MSLED_STATUS = "msledStatus";
        public const string NSLED_STATUS = "nsledStatus";

        public const float DEFAULT_MODLE_WIDTH = 1000f;
        public const float DEFAULT_MODEL_HEIGHT = 600f;

        /// <summary>
        /// Layout in model units: master stations are pinned in a row at y 10, network groups stack
        /// downward from y 200 in steps of NETWORK_GAP (25), and other stations are pinned in a row
        /// at bottomStationY (280).
        /// </summary>
        public const float DEFAULT_TOP_STATION_X = 170f;
        public const float DEFAULT_TOP_STATION_Y = 10f;
        public const float DEFAULT_TOP_STATION_HEIGHT = 200f;

        public const float DEFAULT_MIDDLE_NETWORK_X = 40f;
        public const float DEFAULT_MIDDLE_NETWORK_Y = 200f;

        public const float DEFAULT_BOTTOM_STATION_X = 220f;
        public const float DEFAULT_BOTTOM_STATION_Y = 350f;
        public const float DEFAULT_BOTTOM_STATION_Y_FOR_ECAT = 280f;
        public const float DEFAULT_BOTTOM_STATION_HEIGHT = 200f;

        /// <summary>
        /// Network lines start at x 130 inside their group. NETWORK_MIN_SIZE is the least width a
        /// network or dash line gets, even with few stations.
        /// </summary>
        public const float NETWORK_LINE_START_X = 130f;
        public const float STATION_GAP = 10f;
        public const float NETWORK_GAP = 25f;
        public const float NETWORK_MIN_SIZE = 500f;
        /// <summary>
        /// Also the largest side, in units, that a module image is allowed to keep after
        /// AddModule_View shrinks it, and the position of the icon shown when all slaves are
        /// disabled.
        /// </summary>
        public const float STATION_AND_NETWORK_GAP = 100f;

        /// <summary>
        /// AddNetwork adds a dashed placeholder line at slot count+1 only while the line count is
        /// at least 2 and below 16, so no placeholder is offered once 16 lines exist.
        /// </summary>
        public const int DEFAULT_LINE_NUMBER = 2;
        public const int LINE_UPPER_BOUND = 16;

        /// <summary>
        /// Row cursors start 10 below their defaults because every placement first adds a 10 unit
        /// gap; the first master therefore lands at x 170 and the first slave at x 220. After each
        /// placement the cursor holds the right edge of the row so far.
        /// </summary>
        public float topStationX = DEFAULT_TOP_STATION_X - 10f;
        public float topStationY = DEFAULT_TOP_STATION_Y;
        public float topStationMaxHeight = DEFAULT_TOP_STATION_HEIGHT;

        public float middleNetworkX = DEFAULT_MIDDLE_NETWORK_X;
        public float middleNetworkY = DEFAULT_MIDDLE_NETWORK_Y;

        public float bottomStationX = DEFAULT_BOTTOM_STATION_X - 10f;
        public float bottomStationMaxHeight = DEFAULT_BOTTOM_STATION_HEIGHT;

        /// <summary>
        /// Width given to every network and dash line. It is recomputed from the row cursors as the
        /// wider row minus 170, with NETWORK_MIN_SIZE as the floor; Repaint_View resets it to 500.
        /// </summary>
        public float middleLineWidth = DEFAULT_TOP_STATION_X + NETWORK_MIN_SIZE;

        /// <summary>
        /// The bottom row always uses the y value kept for ECAT, 280; ResizeDiagram adds the
        /// tallest bottom station to it to get the document height.
        /// </summary>
        public static readonly float bottomStationY = NetworkDiagram.DEFAULT_BOTTOM_STATION_Y_FOR_ECAT;

        /// <summary>
        /// Station id to station Group. Nodes are added here only by AddStation_View and removed by
        /// the Del methods; lookups by id go through this map rather than searching the model.
        /// </summary>
        private Dictionary<int, Node> _stationMap = new Dictionary<int, Node>();
        /// <summary>
        /// Operator line id to network Group, which holds the "tnNetwork" title and the
        /// "networkLine" line that drop hit-tests use.
        /// </summary>
        private Dictionary<int, Node> _networkMap = new Dictionary<int, Node>();
        /// <summary>
        /// All connection Line nodes now on the diagram; each carries the six identity values
        /// (station, line, module type, side, slot, port) that the Find and Exists predicates below
        /// compare.
        /// </summary>
        private List<Node> _connection = new List<Node>();
        /// <summary>
        /// Dashed placeholder lines; dropping a port drag onto one creates a new Operator line.
        /// Each carries its slot number under DASH_LOCATION.
        /// </summary>
        private List<Node> _dashNetwork = new List<Node>();
        /// <summary>
        /// Status icons drawn over connections. Refresh_View and CheckAllConnections delete all of
        /// them and rebuild only what is still needed.
        /// </summary>
        private List<Node> _connStatus = new List<Node>();
        private NodeCollection _visibleNodes = new NodeCollection();
        /// <summary>
        /// Zero offset passed to every SetPinPointOffset call, so every node in this class shares
        /// the same pin point convention.
        /// </summary>
        private SizeF szPinOffset = new SizeF(0.0f, 0.0f);

        /// <summary>
        /// Set by the mouse handlers. selectPort holds the free port a LineTool drag started from
        /// and is read by HandleNewConnection; selectStation is read by the double-click, context
        /// menu, Delete key and UpdateFocusInfo paths.
        /// </summary>
        private Node selectStation = null;
        private Node selectModule = null;
        private Node selectPort = null;

        /// <summary>
        /// Text node being renamed; RenameNode sets it before showing the InputBox so that
        /// CheckRename, called back by the box, knows which kind of text it is validating.
        /// </summary>
        private Node renameNode = null;

        private EIPBuilder.NetworkNode.BaseOperator Operator;
        private MeasureUnits units;
        /// <summary>
        /// Counter that numbers "Connection" node names and their CONNECTION_ID value; Repaint_View
        /// resets it to 0.
        /// </summary>
        private UInt32 connectionId = 0;

        public MainForm mainForm;
        private NWForm nwForm;

        public bool HWCONFIG_Enable;
        /// <summary>
        /// Station last picked by MouseDown or LocationNode; MouseUp puts it back into the
        /// selection when a click empties the selection.
        /// </summary>
        private Node _lastSelectNode;

        private System.ComponentModel.IContainer components = null;
        private Syncfusion.Windows.Forms.Diagram.Controls.Diagram diagram1;
        private Syncfusion.Windows.Forms.Diagram.Model model1;
        private Infralution.Localization.CultureManager cultureManager1;
        private System.Windows.Forms.ContextMenuStrip contextMenuStrip1;
        private System.Windows.Forms.ToolStripMenuItem deleteTheStationToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem copyToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem PasteToolStripMenuItem;

        #endregion

        #region NetworkDiagram Constructors

        public NetworkDiagram()
        {
            InitializeComponent();
        }

        /// <summary>
        /// InitForm and the Register call rely on mainForm and Operator, which are only set here
        /// when the caller is an NWForm.
        /// </summary>
        public NetworkDiagram(Form callingForm)
            : this()
        {
            if (callingForm is NWForm)
            {
                nwForm = callingForm as NWForm;
                mainForm = this.nwForm.mainForm;
                Operator = ProjectInfo.GetOperator();
            }
            InitForm();
            Operator.Register(this);
        }

        #endregion

        #region NetworkDiagram Zone

        /// <summary>
        /// Stops Operator events from reaching a form that is closing.
        /// </summary>
        private void NetworkDiagram_FormClosing(object sender, FormClosingEventArgs e)
        {
            Operator.UnRegister(this);
        }

        private void NetworkDiagram_SizeChanged(object sender, EventArgs e)
        {
            this.ResizeDiagram();
        }

        #endregion

        #region diagram1 Zone

        /// <summary>
        /// Decides what a press selects. A free port hands the press to the LineTool so a
        /// connection line can be drawn; a station is selected as a whole; a network group narrows
        /// the selection to the child under the cursor.
        /// </summary>
        private void diagram1_MouseDown(object sender, MouseEventArgs e)
        {
            // Removes the thick outline MouseUp gives a right-clicked port, on any button.
            if (selectPort != null)
            {
                selectPort.LineStyle.LineColor = Color.Black;
                selectPort.LineStyle.LineWidth = 1f;
            }

            if (e.Button == MouseButtons.Left)
            {
                selectStation = null;
                selectModule = null;
                selectPort = null;

                // With an empty controller selection, the press is left to the control unchanged.
                if (diagram1.Controller.SelectionList.Count == 0)
                {
                    return;
                }

                Group node_DL = diagram1.Controller.GetNodeUnderMouse(e.Location) as Group;

                // Locks every top-level group while the press is handled; MouseUp unlocks them
                // again on its fall-through path.
                foreach (Object obj in this.diagram1.Model.Nodes)
                {
                    if (obj is Group)
                    {
                        ((obj as Group) as Node).EditStyle.AllowMoveX = false;
                        ((obj as Group) as Node).EditStyle.AllowMoveY = false;
                    }
                }

                // Hit tests go level by level: the click point is converted to station coordinates
                // to find the module, then to module coordinates to find the port, because each
                // ContainsPoint works in its parent's frame.
                if (node_DL != null
                    && node_DL.Name.StartsWith("Station")
                    )
                {
                    selectStation = node_DL;
                    _lastSelectNode = selectStation;
                    PointF clickLocation = node_DL.ConvertToNodeCoordinates(diagram1.Controller.MouseLocation);
                    foreach (Node node_TL in node_DL.Nodes)
                    {
                        if (node_TL.Name.Contains("Module") && node_TL.ContainsPoint(clickLocation))
                        {
                            selectModule = node_TL;
                            PointF temp = ((Group)node_TL).ConvertToNodeCoordinates(diagram1.Controller.MouseLocation);
                            foreach (Node node_RL in ((Group)node_TL).Nodes)
                            {
                                if (node_RL.Name.StartsWith("Port") && node_RL.ContainsPoint(temp))
                                {
                                    // Only a port with PORT_USE false starts a drag; a used port
                                    // falls through and the station is selected. MouseUp treats a
                                    // selected node whose name starts with "Line" as the line
                                    // drawn by this tool.
                                    if (!(bool)node_RL.PropertyBag[PORT_USE])
                                    {
                                        selectPort = node_RL;
                                        diagram1.Controller.SelectionList.Clear();
                                        diagram1.Controller.SelectionList.Add(node_RL);
                                        diagram1.Controller.ActivateTool("LineTool");
                                        // Forwards the press to the controller so the
                                        // just-activated LineTool starts from this point.
                                        diagram1.Controller.OnMouseDown(e);
                                        return;
                                    }

                                }
                                else if (node_RL.Name.Contains("tnModule")
                                    || node_RL.Name.Contains("bnModule"))
                                {
                                    if (node_RL.ContainsPoint(temp))
                                    {
                                        this.UpdateFocusInfo();
                                    }
                                }
                            }
                        }
                        else if (node_TL.ContainsPoint(clickLocation))
                        {
                            this.UpdateFocusInfo();
                        }
                    }
                    // Selects the whole station and forwards the press so the controller can start
                    // a move; EventSink_PinPointChanged then hides its connections until the
                    // relayout.
                    diagram1.Controller.SelectionList.Clear();
                    diagram1.Controller.SelectionList.Add(node_DL);
                    diagram1.Refresh();
                    diagram1.Controller.OnMouseDown(e);
                    return;
                }
                else
                {
                    // The first selected node is checked as a network group; its title or line
                    // under the cursor becomes the only selection.
                    Group node_RL = diagram1.Controller.SelectionList.First as Group;
                    if (node_RL != null
                        && node_RL.Name.StartsWith("Network")
                        )
                    {
                        PointF clickLocation = node_RL.ConvertToNodeCoordinates(diagram1.Controller.MouseLocation);
                        foreach (Node node_TL in node_RL.Nodes)
                        {
                            if (node_TL.ContainsPoint(clickLocation))
                            {
                                diagram1.Controller.SelectionList.Clear();
                                diagram1.Controller.SelectionList.Add(node_TL);
                                diagram1.Controller.OnMouseDown(e);
                                return;
                            }
                        }
                    }

                    // A selected connection ends the handler here, before the isEdit step below.
                    Node node = diagram1.Controller.SelectionList.First;
                    if (node != null
                        && node.Name.StartsWith("Connection")
                        )
                    {
                        return;
                    }
                }
            }

            if (isEdit)
            {
                diagram1.Controller.OnMouseUp(e);
                isEdit = false;
            }
        }

        /// <summary>
        /// During a LineTool or HandleMoveTool drag, shows a shadow under the network line the
        /// cursor is over and turns the dash line under it solid, so the user sees where the drop
        /// will land.
        /// </summary>
        private void diagram1_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                if (diagram1.Controller.ActiveTool is LineTool
                    || diagram1.Controller.ActiveTool is HandleMoveTool
                    )
                {
                    this.isMove = true;

                    foreach (int lineId in Operator.GetAllLineId())
                    {
                        // The loop returns at the first line id with no group in _networkMap,
                        // which also skips the dash-line highlighting below.
                        if (!this._networkMap.ContainsKey(lineId))
                        {
                            return;
                        }

                        // The cursor is converted into the group's coordinates because the line's
                        // ContainsPoint works in that frame; hit padding of NETWORK_GAP makes the
                        // band around the line count.
                        Node networkNote = this._networkMap[lineId];
                        PointF clickLocation = ((networkNote as Group) as Node).ConvertToNodeCoordinates(diagram1.Controller.MouseLocation);
                        Node line = (networkNote as Group).Nodes.FindNodeByName("networkLine");
                        line.ShadowStyle.Visible = false;
                        if (line.ContainsPoint(clickLocation))
                        {
                            line.ShadowStyle.Visible = true;
                        }
                    }

                    foreach (Node node in _dashNetwork)
                    {
                        node.LineStyle.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                        node.ShadowStyle.Visible = false;
                        if (node.ContainsPoint(diagram1.Controller.MouseLocation))
                        {
                            node.LineStyle.DashStyle = System.Drawing.Drawing2D.DashStyle.Solid;
                            node.ShadowStyle.Visible = true;
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Completes what MouseDown began: a finished drag is turned into Operator calls and a
        /// relayout, while a plain click settles the selection and may open the context menu.
        /// </summary>
        private void diagram1_MouseUp(object sender, MouseEventArgs e)
        {
            // A single "Line" node selected without any drag in between is removed at once, so a
            // click on a free port leaves no stray line.
            if (diagram1.Controller.SelectionList.Count == 1 &&
                diagram1.Controller.SelectionList.First.Name.StartsWith("Line") &&
                !isMove)
            {
                this.isRemove = true;
                this.DelNodeForDiagram(diagram1.Controller.SelectionList.First);
                return;
            }
            else if (isMove)
            {
                // After a drag, the first selected node tells what was dragged.
                this.isMove = false;

                Node node = diagram1.Controller.SelectionList.First;

                if (this.selectStation != null)
                {
                    if (node.Name.StartsWith("Station")
                        || node.Name.StartsWith("bnModule")
                        )
                    {
                        // A dragged station or module image is put back by the full relayout,
                        // which pins every station to its sorted slot in its row.
                        Refresh_View(true, true, true);
                        return;
                    }
                }

                // A newly drawn line becomes a connection request; a dragged connection becomes a
                // move, a new line or a removal. Both are followed by a full relayout.
                if (node.Name.StartsWith("Line"))
                {
                    HandleNewConnection(node);
                    Refresh_View(true, true, true);
                    return;
                }
                else if (node.Name.StartsWith("Connection"))
                {
                    HandleMoveConnection(node);
                    Refresh_View(true, true, true);
                    return;
                }
                // Any other drag ends without a relayout.
                return;
            }
            else if (_lastSelectNode != null && diagram1.Controller.SelectionList.Count == 0)
            {
                // A click that cleared the selection puts the last picked station back.
                diagram1.Controller.SelectionList.Add(_lastSelectNode);
            }

            // Several selected nodes at once are not kept.
            if (diagram1.Controller.SelectionList.Count > 1)
            {
                diagram1.Controller.SelectionList.Clear();
                return;
            }

            // Dash lines and whole network groups are never left selected.
            if (diagram1.Controller.SelectionList.Count == 1
                && diagram1.Controller.SelectionList.First.Name.StartsWith("dashLine"))
            {
                diagram1.Controller.SelectionList.Clear();
                return;
            }

            if (diagram1.Controller.SelectionList.Count == 1
                && diagram1.Controller.SelectionList.First.Name.StartsWith("Network"))
            {
                diagram1.Controller.SelectionList.Clear();
                return;
            }

            Group node_DL = diagram1.Controller.GetNodeUnderMouse(e.Location) as Group;

            // Undoes the lock MouseDown put on every group.
            foreach (Object obj in this.diagram1.Model.Nodes)
            {
                if (obj is Group)
                {
                    ((obj as Group) as Node).EditStyle.AllowMoveX = true;
                    ((obj as Group) as Node).EditStyle.AllowMoveY = true;
                }
            }

            if (node_DL != null
                && node_DL.Name.StartsWith("Station")
                )
            {
                this.selectStation = node_DL;
                PointF clickLocation = node_DL.ConvertToNodeCoordinates(diagram1.Controller.MouseLocation);
                foreach (Node node_TL in node_DL.Nodes)
                {
                    // A click on the station comment selects only the comment node.
                    if (node_TL.Name.StartsWith("tnComment") && node_TL.ContainsPoint(clickLocation))
                    {
                        diagram1.Controller.SelectionList.Clear();
                        diagram1.Controller.SelectionList.Add(node_TL);
                        return;
                    }
                    else if (node_TL.Name.Contains("Module") && node_TL.ContainsPoint(clickLocation))
                    {
                        this.selectModule = node_TL;
                        PointF temp = ((Group)node_TL).ConvertToNodeCoordinates(diagram1.Controller.MouseLocation);
                        foreach (Node node_RL in ((Group)node_TL).Nodes)
                        {
                            if (node_RL.Name.StartsWith("Port") && node_RL.ContainsPoint(temp) && (bool)node_RL.PropertyBag[PORT_USE] && e.Button == MouseButtons.Right)
                            {
                                // The menu's Copy takes the project tree's node, so the tree follows the station first.
                                this.UpdateFocusInfo();
                                node_RL.LineStyle.LineWidth = 3f;
                                node_RL.LineStyle.LineColor = Color.Black;
                                this.selectPort = node_RL;
                                diagram1.Controller.SelectionList.Clear();
                                diagram1.Controller.SelectionList.Add(node_RL);
                                ShowNodeContextMenu(e, true);
                                return;
                            }
                        }

                        // The module's image or station address text becomes the selection; a
                        // right click on the image also syncs the product list and tree and opens
                        // the menu with isFromPort false.
                        foreach (Node node_RL in ((Group)node_TL).Nodes)
                        {
                            if (node_RL.Name.Contains("Module") && node_RL.ContainsPoint(temp))
                            {
                                diagram1.Controller.SelectionList.Clear();
                                diagram1.Controller.SelectionList.Add(node_RL);

                                if (e.Button == MouseButtons.Right && node_RL.Name.Contains("bnModule"))
                                {
                                    this.UpdateFocusInfo();
                                    ShowNodeContextMenu(e, false);
                                }

                                return;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A double click on a module image can open its coupler diagram; on the station address
        /// text it may warn; on the comment it opens the comment dialog.
        /// </summary>
        private void diagram1_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
            {
                Group node_DL = diagram1.Controller.GetNodeUnderMouse(e.Location) as Group;
                if (node_DL != null
                    && node_DL.Name.StartsWith("Station")
                    )
                {
                    PointF clickLocation = node_DL.ConvertToNodeCoordinates(diagram1.Controller.MouseLocation);
                    foreach (Node node_TL in node_DL.Nodes)
                    {
                        if (node_TL.Name.Contains("Module") && node_TL.ContainsPoint(clickLocation))
                        {
                            this.selectModule = node_TL;
                            PointF temp = ((Group)node_TL).ConvertToNodeCoordinates(diagram1.Controller.MouseLocation);
                            Node node_bnModule = ((Group)node_TL).Nodes.FindNodeByName("bnModule");
                            if (node_bnModule != null && node_bnModule.ContainsPoint(temp))
                            {
                                diagram1.Controller.SelectionList.Clear();
                                diagram1.Controller.SelectionList.Add(node_bnModule);
                                // The station id comes from selectStation, which the first click
                                // of the double click set through MouseDown.
                                int stationId = (int)selectStation.PropertyBag[STATION_ID];
                                ECATBuilder.ModuleECAT coupler = Operator.GetNode(stationId).CpuModule.ModuleBase as ECATBuilder.ModuleECAT;
                                // A CPU module whose ModuleBase is not a ModuleECAT stops the
                                // handler with an exception.
                                if (coupler == null)
                                {
                                    throw new Exception();
                                }

                                // The coupler diagram opens only when the device's physics
                                // includes the EBUS port type; the coupler form, bottom tab and
                                // product list are then all pointed at the CPU module of this
                                // station.
                                if ( ECATBuilder.EcatUtility.CheckPhysicsExists(coupler.Device.Physics,false, Delta.ESIPaser.PortType.EBUS) )
                                {
                                    ECATBuilder.EcatCouplerForm couplerForm = this.mainForm.OpenCouplerDiagram(coupler, true);
                                    couplerForm.EcatCouplerDiagram.HighlightSelectedNode(ModuleInfo.CPU_MOUDLE_ID);
                                    couplerForm.ShowBottomTab_Ecat( stationId, true, ModuleInfo.CPU_MOUDLE_ID);
                                    this.mainForm.GetProdListForm().SetCurrectInfo(stationId, true, ModuleInfo.CPU_MOUDLE_ID); 
                                }
                                return;
                            }

                            // On the station address text, a CPU module of a station that is not
                            // draggable gets a warning; no rename dialog is opened from here.
                            Node node_tnModule = ((Group)node_TL).Nodes.FindNodeByName("tnModule") as TextNode;
                            if (node_tnModule != null && node_tnModule.ContainsPoint(temp))
                            {
                                int stationId = (int)node_TL.PropertyBag[STATION_ID];
                                ModuleType moduleType = (ModuleType)node_TL.PropertyBag[MODULE_TYPE];

                                EIPBuilder.NetworkNode.NodeInfo nodeInfo = Operator.GetNode(stationId);
                                diagram1.Controller.SelectionList.Clear();
                                diagram1.Controller.SelectionList.Add(node_tnModule);
                                if (!nodeInfo.IsDrag
                                    && moduleType == ModuleType.CPU)
                                {
                                    string message = MultiLanguage.GetString("NWForm", "SCANNER_CANNOT_RENAME");
                                    string caption = MultiLanguage.GetString("Common", "WARNING");
                                    DevExpress.XtraEditors.XtraMessageBox.Show(  message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }
                                return;
                            }
                        }
                        else if (node_TL.Name.StartsWith("tnComment") && node_TL.ContainsPoint(clickLocation))
                        {
                            // The comment node is selected before RenameNode so the user sees
                            // which text is being edited.
                            diagram1.Controller.SelectionList.Clear();
                            diagram1.Controller.SelectionList.Add(node_TL);
                            this.RenameNode(node_TL as TextNode);
                            return;
                        }
                    }
                }
            }
        }

        private void diagram1_DragDrop(object sender, DragEventArgs e)
        {
            TreeNode tv = e.Data.GetData(typeof(TreeNode)) as TreeNode;            
            int stationId = mainForm.AddStation(tv);
            if (!_stationMap.ContainsKey(stationId))
            {
                return;
            }
            Node node = _stationMap[stationId];
            // Screen coordinates from the drag event are turned into client and then model
            // coordinates before the station is pinned there.
            Point clientPos = diagram1.PointToClient(new Point(e.X, e.Y));
            PointF modelPos = diagram1.Controller.ConvertToModelCoordinates(clientPos);
            ((IUnitIndependent)node).SetPinPoint(modelPos, this.units);

            Operator.AddConnection(0, (int)node.PropertyBag[NetworkDiagram.STATION_ID], NetworkNode.ModuleType.CPU, 0, false, -1);
            // The relayout then moves the new station to its sorted slot in its row.
            Refresh_View(true, true, true);
        }

        /// <summary>
        /// Delete on a selected station asks for confirmation only when the station is draggable
        /// and not the master. Ctrl with the numeric keypad plus or minus zooms the view.
        /// </summary>
        private void diagram1_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                if (selectStation != null)
                {
                    int stationId = (int)selectStation.PropertyBag[STATION_ID];
                    NodeInfo nodeInfo = Operator.GetNode(stationId);
                    if (nodeInfo.IsDrag)
                    {
                        if (nodeInfo.IsMaster)
                        {
                            return;
                        }
                        DeleteStationDialog();
                    }
                }
                else
                {
                    if (diagram1.Controller.SelectionList.Count == 1
                        && diagram1.Controller.SelectionList.First.Name.StartsWith("Connection")
                        )
                    {
                        return;
                    }
                }

            }

            if (e.Control && e.KeyCode == Keys.Add)
            {
                diagram1.View.ZoomIn();
            }
            else if (e.Control && e.KeyCode == Keys.Subtract)
            {
                diagram1.View.ZoomOut();
            }
        }

        /// <summary>
        /// Marks every key press handled so the diagram control does not act on it; this form does
        /// its key handling on KeyUp.
        /// </summary>
        private void diagram1_KeyDown(object sender, KeyEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Every removal from the model is cancelled unless isRemove is set and the node's name
        /// starts with one of the listed prefixes; for example, removing "Station5" with isRemove
        /// true goes through and resets the flag, while removing "tnComment5" stays cancelled and
        /// the flag stays set.
        /// </summary>
        private void EventSink_NodeCollectionChanging(CollectionExEventArgs evtArgs)
        {
            if (evtArgs.ChangeType == CollectionExChangeType.Remove)
            {
                evtArgs.Cancel = true;
                Node node = evtArgs.Element as Node;
                if (this.isRemove)
                {
                    if (node.Name.StartsWith("Station")  ||
                        node.Name.StartsWith("bnModule") ||
                        node.Name.StartsWith("Line")     ||
                        node.Name.StartsWith("dashLine") ||
                        node.Name.StartsWith("Connection") ||
                        node.Name.StartsWith("ConnStatus") ||
                        node.Name.StartsWith("Network")  ||
                        node.Name.StartsWith("MonitorIcon"))
                    {
                        evtArgs.Cancel = false;
                        this.isRemove = false;
                    }
                }
            }
        }

        /// <summary>
        /// While a station is moved, its connection lines are hidden so they do not point at the
        /// old spot; RefreshConnection_View makes each one visible again.
        /// </summary>
        private void EventSink_PinPointChanged(PinPointChangedEventArgs evtArgs)
        {
            if (evtArgs.NodeAffected.Name.StartsWith("Station"))
            {
                this.isMove = true;

                int stationId = (int)(evtArgs.NodeAffected as Node).PropertyBag[STATION_ID];
                NodeInfo moveNodeInfo = Operator.GetNode(stationId);

                List<Node> connectionList = this._connection;
                foreach (Node connection in connectionList)
                {
                    if ((int)connection.PropertyBag[STATION_ID] == stationId)
                    {
                        connection.Visible = false;
                    }
                }
            }
        }

        private void EventSink_NodeMouseEnter(NodeMouseEventArgs evtArgs)
        {
            diagram1.Controller.ActiveTool.ActionCursor = Cursors.Arrow;
        }

        private void EventSink_NodeMouseLeave(NodeMouseEventArgs evtArgs)
        {
            diagram1.Controller.ActiveTool.ActionCursor = Cursors.Default;
        }

        #endregion

        private void cultureManager1_UICultureChanged(System.Globalization.CultureInfo newCulture)
        {
            System.Globalization.CultureInfo applicationUICulture = CultureManager.ApplicationUICulture;
        }


        private void deleteTheStationToolStripMenuItem_Click(object sender, EventArgs e)
        {
            int nodeId = (int)selectStation.PropertyBag[NetworkDiagram.STATION_ID];
            TreeNode tn = mainForm.GetProjTreeForm().ClickedSelectedNode(nodeId);
            mainForm.GetProjTreeForm().DeleteStationDialogAndFocus(tn);
        }

        #region INetwork_Observer

        /// <summary>
        /// Turns Operator events into view changes. Station events also relayout the diagram;
        /// network and connection events only add or remove their own nodes; rename and address
        /// events rewrite texts in place.
        /// </summary>
        void INetwork_Observer.NetworkDataChanged(NwEventArgs e)
        {
            NwEventArgs.Event eventType = e.EventType;

            switch (eventType)
            {
                case NwEventArgs.Event.MoveStation:
                    this.Refresh_View(true, true, true);
                    break;

                // For this event the station id arrives in e.Object, not e.NodeId.
                case NwEventArgs.Event.ECAT_INSERT_AFTER_COUPLER_MII:
                    this.AddStation((int)e.Object);
                    this.Refresh_View(true, true, true);
                    break;

                case NwEventArgs.Event.DeletingStation:
                    int id = e.NodeId;
                    DelStation(id);
                    this.Refresh_View(true, true, true);
                    break;

                case NwEventArgs.Event.DeletingNetwork:
                    LineInfo delLine = e.Object as LineInfo;
                    DelNetwork(delLine.Id);
                    break;

                case NwEventArgs.Event.DeletingConnection:
                    ConnectionInfo delConnInfo = e.Object as ConnectionInfo;
                    DelConnection(delConnInfo.LineId, delConnInfo.NodeId, delConnInfo.ModuleType, delConnInfo.PortIdx, delConnInfo.IsRightModule, delConnInfo.SlotIdx);
                    break;

                case NwEventArgs.Event.AddStation:
                    this.AddStation(e.NodeId);
                    this.Refresh_View(true, true, true);
                    break;

                case NwEventArgs.Event.AddNetwork:
                    LineInfo addLineInfo = e.Object as LineInfo;
                    this.AddNetwork(addLineInfo.Id);
                    break;

                case NwEventArgs.Event.AddConnection:
                    ConnectionInfo addConnInfo = e.Object as ConnectionInfo;
                    this.AddConnection(addConnInfo.LineId, addConnInfo.NodeId, addConnInfo.ModuleType, addConnInfo.PortIdx, addConnInfo.IsRightModule, addConnInfo.SlotIdx);
                    break;                    

                case NwEventArgs.Event.ModifyModuleName:
                case NwEventArgs.Event.ModifyStationRemark:
                case NwEventArgs.Event.ECAT_MODIFY_STATION_ADDRESS:
                    RefreshStation_View(e.NodeId);
                    break;

                case NwEventArgs.Event.ModifyNetworkName:
                    LineInfo modifyLine = e.Object as LineInfo;
                    RefreshNetwork_View(modifyLine.Id);
                    break;

                default:
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Makes sure a master station exists in the Operator, then sets up the diagram control and
        /// builds the first picture. A new master gets the image and name from the hardware
        /// configuration, one port, a new line and a connection from its CPU port 0 to that line.
        /// </summary>
        private void InitForm()
        {
            diagram1.AutoScrolling = ScrollBars.Both;
            this.ControlBox = false;
            this.mainForm.EnabledProjectUpDownloader(true);
            bool hasMaster = false;
            int masterId = 0;
            // Only the first master found is used.
            foreach (int nodeId in Operator.GetAllNodeId())
            {
                NodeInfo nodeInfo = Operator.GetNode(nodeId);
                if (nodeInfo.IsMaster)
                {
                    hasMaster = true;
                    masterId = nodeInfo.Id;
                    break;
                }
            }

            string masterModuleName = ECATBuilder.EcatUtility.GetEcatMasterNameFromHwconfig();
            string masterModulePictureName = ECATBuilder.EcatUtility.GetEcatMasterPictureFileNameFromHwconfig(masterModuleName);
            string masterModulePictureFullFileName = ProjectInfo.EcatProjectPath + @"\ENIBuilder\EtherCATImage\" + masterModulePictureName;

            if (!hasMaster)
            {
                masterId = Operator.AddNode(masterModulePictureFullFileName, null);
                Operator.SetNodeBaseInfo(masterId, null);
                Operator.SetCpuModuleName(masterId, masterModuleName);
                Operator.SetCpuModulePortNum(masterId, 1);
                int lineId = Operator.AddLine();
                Operator.AddConnection(lineId, masterId, ModuleType.CPU, 0, false, -1);

                // With no NWForm, the method returns here, before the diagram setup below.
                if (null == this.nwForm)
                {
                    return;
                }
                nwForm.ShowBottomTab_Ecat(masterId, true, ModuleInfo.CPU_MOUDLE_ID);
            }
            else
            {
                // An existing master gets its image path and module name updated from the hardware
                // configuration on every open.
                Operator.GetNode(masterId).CpuModule.DescFilePath = masterModulePictureFullFileName;
                Operator.SetCpuModuleName(masterId, masterModuleName);
            }

            this.diagram1.Controller.Guides.Enable = false;
            this.diagram1.DefaultContextMenuEnabled = false;
            this.diagram1.HScroll = true;
            this.diagram1.VScroll = true;
            this.diagram1.View.CustomHandleRenderer = new CustomHandleRenderer();
            this.diagram1.View.BackgroundColor = Color.White;
            this.diagram1.View.Grid.Visible = false;
            this.diagram1.Model.LineStyle.LineWidth = 0;
            // Cursor handlers are on the control's sink; removal and pin point handlers are on the
            // model's sink.
            this.diagram1.EventSink.NodeMouseEnter += new NodeMouseEventHandler(EventSink_NodeMouseEnter);
            this.diagram1.EventSink.NodeMouseLeave += new NodeMouseEventHandler(EventSink_NodeMouseLeave);
            this.diagram1.Model.EventSink.NodeCollectionChanging += new CollectionExEventHandler(EventSink_NodeCollectionChanging);
            this.diagram1.Model.EventSink.PinPointChanged += new PinPointChangedEventHandler(EventSink_PinPointChanged);

            // Builds every node from Operator data, then zooms out twice and scrolls to the first
            // model node.
            this.Repaint_View();
            this.diagram1.View.ZoomOut();
            this.diagram1.View.ZoomOut();
            this.diagram1.View.ScrollToNode(this.diagram1.Model.Nodes.First.Name);
        }

        /// <summary>
        /// Turns a line drawn from a free port into an Operator connection. The drawn line itself
        /// is always removed; the visible connection node comes from the AddConnection observer
        /// event after Operator.AddConnection.
        /// </summary>
        private void HandleNewConnection(Node connection)
        {
            PointF mousePos = diagram1.Controller.MouseLocation;

            if (connection.Name.StartsWith("Line"))
            {
                if (selectPort == null)
                {
                    return;
                }

                // The tail of the drawn line is converted into module coordinates so it can be
                // checked against the port the drag started from; a tail off that port drops the
                // request.
                PointF test = (selectPort.Parent as Node).ConvertToNodeCoordinates((connection as Line).TailEndPoint.Location);
                int stationId = (int)selectPort.PropertyBag[STATION_ID];
                EIPBuilder.NetworkNode.ModuleType moduleType = (EIPBuilder.NetworkNode.ModuleType)selectPort.PropertyBag[MODULE_TYPE];
                int slotIdx = (int)selectPort.PropertyBag[SLOT_IDX];
                int portIdx = (int)selectPort.PropertyBag[PORT_IDX];
                bool isRight = (bool)selectPort.PropertyBag[IS_RIGHT_MODULE];

                ProjectInfo.IsOperated = true;

                isRemove = true;
                DelNodeForDiagram(connection);
                if (!selectPort.ContainsPoint(test))
                {
                    selectPort = null;
                    return;
                }

                foreach (int networkId in Operator.GetAllLineId())
                {
                    if (_networkMap.ContainsKey(networkId))
                    {
                        Group networkNote = _networkMap[networkId] as Group;
                        if (networkNote.Name.StartsWith("Network"))
                        {
                            PointF clickLocation = (networkNote as Node).ConvertToNodeCoordinates(mousePos);
                            Node nodeLine = networkNote.Nodes.FindNodeByName("networkLine");
                            // A port may not join a line its module is already on: for a CPU
                            // module any port of it counts, otherwise the side and slot must match
                            // too. For example, CPU port 1 of station 3 dropped on a line that
                            // already holds CPU port 0 of station 3 gives a warning and no
                            // connection.
                            if (nodeLine.ContainsPoint(clickLocation))
                            {
                                nodeLine.ShadowStyle.Visible = false;
                                List<ConnectionInfo> lstConnInfos = Operator.GetAllConnectionFromLine(networkId);

                                if(moduleType == NetworkNode.ModuleType.CPU)
                                {
                                    lstConnInfos = lstConnInfos.FindAll(c => (c.NodeId == stationId) && ( c.ModuleType == moduleType));
                                }
                                else
                                {
                                    lstConnInfos = lstConnInfos.FindAll(c => (c.NodeId == stationId) && ( c.ModuleType == moduleType) && ( c.IsRightModule == isRight) &&
                                        (c.SlotIdx == slotIdx));
                                }

                                if (lstConnInfos.Count > 0)
                                {
                                    string message = MultiLanguage.GetString("NWForm", "PORT_CONNECT_SAME_NETWORK");
                                    string caption = MultiLanguage.GetString("Common", "WARNING");
                                    DevExpress.XtraEditors.XtraMessageBox.Show(  message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                else
                                {
                                    Operator.AddConnection(networkId, stationId, moduleType, portIdx, isRight, slotIdx);
                                }

                                selectStation = null;
                                selectPort = null;

                                return;
                            }
                        }
                    }
                }

                // A drop on a dash line first creates a new Operator line and connects the port to
                // it; no duplicate check is needed on a line that has just been created.
                foreach (Node node in _dashNetwork)
                {
                    if (node.ContainsPoint(mousePos))
                    {
                        node.LineStyle.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                        node.ShadowStyle.Visible = false;
                        int newNetworkId = Operator.AddLine();
                        Operator.AddConnection(newNetworkId, stationId, moduleType, portIdx, isRight, slotIdx);

                        selectStation = null;
                        selectPort = null;
                        return;
                    }
                }

                // A drop anywhere else leaves no connection.
                selectStation = null;
                selectPort = null;
            }
        }

        /// <summary>
        /// Handles the end of a drag of an existing connection: back on its own line it is only
        /// redrawn; on another line it is moved unless its module is already there; on a dash line
        /// it goes to a new line; anywhere else it is removed. A line left with no connection is
        /// removed from the Operator.
        /// </summary>
        private void HandleMoveConnection(Node connection)
        {
            PointF mousePos = diagram1.Controller.MouseLocation;

            if (connection.Name.StartsWith("Connection"))
            {
                int networkId = (int)connection.PropertyBag[NETWORK_ID];
                int stationId = (int)connection.PropertyBag[STATION_ID];
                EIPBuilder.NetworkNode.ModuleType moduleType = (EIPBuilder.NetworkNode.ModuleType)connection.PropertyBag[MODULE_TYPE];
                int slotIdx = (int)connection.PropertyBag[SLOT_IDX];
                int portIdx = (int)connection.PropertyBag[PORT_IDX];
                bool isRight = (bool)connection.PropertyBag[IS_RIGHT_MODULE];
                string moduleName = (string)connection.PropertyBag[MODULE_NAME];
                // The module node is looked up by the MODULE_NAME stored on the connection.
                Node nodeModuleName = (_stationMap[stationId] as Group).Nodes.FindNodeByName(moduleName);

                Group sameNetwork = _networkMap[networkId] as Group;
                if (sameNetwork.Name.StartsWith("Network"))
                {
                    PointF clickLocation = (sameNetwork as Node).ConvertToNodeCoordinates(mousePos);
                    Node line = sameNetwork.Nodes.FindNodeByName("networkLine");
                    // Dropped back on its own network: the connection is redrawn at its place and
                    // nothing in the Operator changes.
                    if (line.ContainsPoint(clickLocation))
                    {
                        line.ShadowStyle.Visible = false;
                        diagram1.Model.BeginUpdate();
                        {
                            RefreshConnection_View(connection);
                        }
                        diagram1.Model.EndUpdate();                        
                        return;
                    }
                }

                foreach (int networkId2 in Operator.GetAllLineId())
                {
                    if (_networkMap.ContainsKey(networkId2))
                    {
                        sameNetwork = _networkMap[networkId2] as Group;
                        if (sameNetwork.Name.StartsWith("Network"))
                        {
                            PointF clickLocation = (sameNetwork as Node).ConvertToNodeCoordinates(mousePos);
                            Node line = sameNetwork.Nodes.FindNodeByName("networkLine");
                            if (line.ContainsPoint(clickLocation))
                            {
                                line.ShadowStyle.Visible = false;
                                List<ConnectionInfo> lstConnInfos = Operator.GetAllConnectionFromLine(networkId2);

                                // Same duplicate rule as HandleNewConnection, checked against the
                                // target line's connections.
                                if(moduleType == NetworkNode.ModuleType.CPU)
                                {
                                    lstConnInfos = lstConnInfos.FindAll(c => (c.NodeId == stationId) && (c.ModuleType == moduleType));
                                }
                                else
                                {
                                    lstConnInfos = lstConnInfos.FindAll(c => (c.NodeId == stationId) && (c.ModuleType == moduleType) && (c.IsRightModule == isRight) &&
                                        (c.SlotIdx == slotIdx));
                                }

                                if (lstConnInfos.Count > 0)
                                {
                                    string message = MultiLanguage.GetString("NWForm", "PORT_CONNECT_SAME_NETWORK");
                                    string caption = MultiLanguage.GetString("Common", "WARNING");
                                    DevExpress.XtraEditors.XtraMessageBox.Show(  message, caption, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                }
                                else
                                {
                                    // A move is a remove then an add in the Operator, so the
                                    // observer events delete the old connection node and build a
                                    // new one.
                                    Operator.RemoveConnection(stationId, moduleType, portIdx, isRight, slotIdx);
                                    int rightNetworkId = (int)sameNetwork.PropertyBag[NETWORK_ID];
                                    Operator.AddConnection(rightNetworkId, stationId, moduleType, portIdx, isRight, slotIdx);
                                }
                                diagram1.Model.BeginUpdate();
                                {
                                    RefreshConnection_View(connection);
                                }
                                diagram1.Model.EndUpdate();

                                // Once the last connection leaves the old line, that line is
                                // removed.
                                if (Operator.GetLineConnectionCount(networkId) == 0)
                                {
                                    HandleNoConnectionNetwork(networkId);
                                }
                                return;
                            }
                        }
                    }
                }

                foreach (Node node in _dashNetwork)
                {
                    if (node.ContainsPoint(mousePos))
                    {
                        node.LineStyle.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                        node.ShadowStyle.Visible = false;
                        int newNetworkId = Operator.AddLine();
                        Operator.RemoveConnection(stationId, moduleType, portIdx, isRight, slotIdx);
                        Operator.AddConnection(newNetworkId, stationId, moduleType, portIdx, isRight, slotIdx);

                        if (Operator.GetLineConnectionCount(networkId) == 0)
                        {
                            HandleNoConnectionNetwork(networkId);
                        }

                        // The connection node rebuilt for the new line is found by its six
                        // identity values and selected, so the user keeps hold of the moved
                        // connection.
                        if (this._connection.Exists(c => (int)c.PropertyBag[STATION_ID] == stationId &&
                                                         (int)c.PropertyBag[NETWORK_ID] == newNetworkId &&
                                                         (EIPBuilder.NetworkNode.ModuleType)c.PropertyBag[MODULE_TYPE] == moduleType &&
                                                         (bool)c.PropertyBag[IS_RIGHT_MODULE] == isRight &&
                                                         (int)c.PropertyBag[SLOT_IDX] == slotIdx &&
                                                         (int)c.PropertyBag[PORT_IDX] == portIdx
                                                    ))
                        {
                            connection = this._connection.Find(c => (int)c.PropertyBag[STATION_ID] == stationId &&
                                                 (int)c.PropertyBag[NETWORK_ID] == newNetworkId &&
                                                 (EIPBuilder.NetworkNode.ModuleType)c.PropertyBag[MODULE_TYPE] == moduleType &&
                                                 (bool)c.PropertyBag[IS_RIGHT_MODULE] == isRight &&
                                                 (int)c.PropertyBag[SLOT_IDX] == slotIdx &&
                                                 (int)c.PropertyBag[PORT_IDX] == portIdx
                                                    );
                            diagram1.Controller.SelectionList.Clear();
                            diagram1.Controller.SelectionList.Add(connection);
                        }
                        return;
                    }
                }

                // A connection dropped off every line is removed.
                Operator.RemoveConnection(stationId, moduleType, portIdx, isRight, slotIdx);

                if (Operator.GetLineConnectionCount(networkId) == 0)
                {
                    HandleNoConnectionNetwork(networkId);
                }

            }
        }

        /// <summary>
        /// Marks the project as changed and removes the line from the Operator.
        /// </summary>
        private void HandleNoConnectionNetwork(int networkId)
        {
            ProjectInfo.IsOperated = true;

            Operator.RemoveLine(networkId);
        }

        /// <summary>
        /// Finds IP addresses used more than once on the same line, reports them in the checking
        /// message window and puts a warning icon on every connection involved; returns false when
        /// any duplicate exists. Equal addresses on different lines are not compared.
        /// </summary>
        private bool CheckAllConnections()
        {
            bool isSuccess = true;
            diagram1.Model.BeginUpdate();
            // Old status icons are deleted first, so the icons shown always match this check.
            foreach (Node node in _connStatus)
            {
                this.isRemove = true;
                this.DelNodeForDiagram(node);
            }
            this._connStatus.Clear();

            List<ConnectionInfo> repeatIPAddrs = new List<ConnectionInfo>();
            foreach (int lineId in Operator.GetAllLineId())
            {
                Dictionary<UInt32, int> ip_count = new Dictionary<uint, int>();
                List<ConnectionInfo> lstConnInfos = Operator.GetAllConnectionFromLine(lineId);
                List<MessageWindow.CheckingMessage> msgs = new List<MessageWindow.CheckingMessage>();

                foreach (ConnectionInfo connInfo in lstConnInfos)
                {
                    // A message is added only when a count reaches 2, so three connections sharing
                    // an address on one line give one message but three warning icons.
                    if (ip_count.ContainsKey(connInfo.PortIPAddr))
                    {
                        ip_count[connInfo.PortIPAddr]++;
                        if (ip_count[connInfo.PortIPAddr] == 2)
                        {
                            string location = Operator.GetLine(connInfo.LineId).Name;
                            string category = MultiLanguage.GetString("NWForm", "NETWORK_VIEW");
                            string description = MultiLanguage.GetString("NWForm", "DUPLICATION_IP") + ": " + DataHandling.IpUintToStr(connInfo.PortIPAddr);
                            MessageWindow.CheckingMessage msg = new MessageWindow.CheckingMessage();
                            msg.MsgType = EIPBuilder.MessageWindow.CheckingMessage.MessageType.Error;
                            msg.Location = location;
                            msg.Category = category;
                            msg.Description = description;
                            msgs.Add(msg);
                            isSuccess= false;
                        }
                    }
                    else
                    {
                        ip_count.Add(connInfo.PortIPAddr, 1);
                    }
                }

                if (msgs.Count > 0)
                {
                    EIPBuilder.Callback.CheckingMsgWindow.AddMessages(msgs);
                    EIPBuilder.Callback.CheckingMsgWindow.Show();
                }

                // After counting, each connection whose address counted more than once is
                // remembered for an icon.
                foreach (ConnectionInfo connInfo in lstConnInfos)
                {
                    if (ip_count[connInfo.PortIPAddr] > 1)
                    {
                        repeatIPAddrs.Add(connInfo);
                    }
                }
            }

            // Each remembered connection is matched to its node by the six identity values; one
            // with no node gets no icon.
            foreach (ConnectionInfo conn in repeatIPAddrs)
            {
                if (this._connection.Exists(c => (int)c.PropertyBag[STATION_ID] == conn.NodeId &&
                                                         (int)c.PropertyBag[NETWORK_ID] == conn.LineId &&
                                                         (EIPBuilder.NetworkNode.ModuleType)c.PropertyBag[MODULE_TYPE] == conn.ModuleType &&
                                                         (bool)c.PropertyBag[IS_RIGHT_MODULE] == conn.IsRightModule &&
                                                         (int)c.PropertyBag[SLOT_IDX] == conn.SlotIdx &&
                                                         (int)c.PropertyBag[PORT_IDX] == conn.PortIdx
                                                    ))
                {
                    Node connection = this._connection.Find(c => (int)c.PropertyBag[STATION_ID] == conn.NodeId &&
                                                               (int)c.PropertyBag[NETWORK_ID] == conn.LineId &&
                                                               (EIPBuilder.NetworkNode.ModuleType)c.PropertyBag[MODULE_TYPE] == conn.ModuleType &&
                                                               (bool)c.PropertyBag[IS_RIGHT_MODULE] == conn.IsRightModule &&
                                                               (int)c.PropertyBag[SLOT_IDX] == conn.SlotIdx &&
                                                               (int)c.PropertyBag[PORT_IDX] == conn.PortIdx
                                                              );
                    AddConnectionStatus_View(connection, ConnectionStatus.IPDup);
                }
            }
            diagram1.Model.EndUpdate();
            return isSuccess;
        }

        /// <summary>
        /// Moves stations, networks and connections back to their computed places. A call from
        /// another thread is sent to the UI thread with Invoke. Status icons are always deleted.
        /// </summary>
        public void Refresh_View(bool refreshStation, bool refreshNetwork, bool refreshConnection)
        {
            if (this.diagram1.InvokeRequired)
            {
                RefreshViewCallBack call = new RefreshViewCallBack(this.Refresh_View);
                this.Invoke(call, new object[] { refreshStation, refreshNetwork, refreshConnection });
            }
            else
            {
                diagram1.Model.BeginUpdate();

                foreach (Node node in _connStatus)
                {
                    this.isRemove = true;
                    this.DelNodeForDiagram(node);
                }
                this._connStatus.Clear();

                // Stations are laid out in the sorted order from EcatUtility, masters in the top
                // row and the rest in the bottom row, each after a 10 unit gap. With two masters
                // 120 and 80 wide, they are pinned at x 170 and x 300 and topStationX ends at 380.
                if (refreshStation)
                {
                    topStationX = DEFAULT_TOP_STATION_X - 10f;
                    topStationY = DEFAULT_TOP_STATION_Y;
                    topStationMaxHeight = DEFAULT_TOP_STATION_HEIGHT;
                    bottomStationX = DEFAULT_BOTTOM_STATION_X - 10f;
                    bottomStationMaxHeight = DEFAULT_BOTTOM_STATION_HEIGHT;

                    foreach (int stationId in ECATBuilder.EcatUtility.GetAllSortNodeId(true))
                    {
                        NodeInfo nodeInfo = Operator.GetNode(stationId);
                        if (_stationMap.ContainsKey(stationId))
                        {
                            Node temp = _stationMap[nodeInfo.Id];
                            // Non-draggable stations are unlocked around SetPinPoint and locked
                            // again afterwards.
                            if (!nodeInfo.IsDrag)
                            {
                                temp.EditStyle.AllowMoveX = true;
                                temp.EditStyle.AllowMoveY = true;
                            }
                            if (nodeInfo.IsMaster)
                            {
                                topStationX += 10f;
                                PointF pos = new PointF(topStationX, topStationY);
                                ((IUnitIndependent)temp).SetPinPoint(pos, this.units);
                                SizeF stationSize = ((IUnitIndependent)temp).GetSize(this.units);
                                topStationX += stationSize.Width;
                                if (stationSize.Height > topStationMaxHeight)
                                {
                                    topStationMaxHeight = stationSize.Height;
                                }
                            }
                            else
                            {
                                bottomStationX += 10f;
                                PointF pos = new PointF(bottomStationX, bottomStationY);
                                ((IUnitIndependent)temp).SetPinPoint(pos, this.units);
                                SizeF stationSize = ((IUnitIndependent)temp).GetSize(this.units);
                                bottomStationX += stationSize.Width;
                                if (stationSize.Height > bottomStationMaxHeight)
                                {
                                    bottomStationMaxHeight = stationSize.Height;
                                }
                            }
                            if (!nodeInfo.IsDrag)
                            {
                                temp.EditStyle.AllowMoveX = false;
                                temp.EditStyle.AllowMoveY = false;
                            }
                        }
                    }
                }

                // Each existing line group is placed one gap further down: from y 200, the first
                // goes to 225 and the second to 250, the same spacing AddNetwork_View uses.
                if (refreshNetwork)
                {
                    middleNetworkX = DEFAULT_MIDDLE_NETWORK_X;
                    middleNetworkY = DEFAULT_MIDDLE_NETWORK_Y;

                    foreach (int networkId in Operator.GetAllLineId())
                    {
                        if (_networkMap.ContainsKey(networkId))
                        {
                            middleNetworkY += NETWORK_GAP;
                            Node temp = _networkMap[networkId];
                            PointF pos = new PointF(middleNetworkX, middleNetworkY);
                            ((IUnitIndependent)temp).SetPinPoint(pos, this.units);
                        }
                    }

                    // A dash line in slot n is pinned at x 170 and y 200 + 25n + 10, as in
                    // AddDashLine_View.
                    foreach (Node node in _dashNetwork)
                    {
                        int locationNo = (int)node.PropertyBag[DASH_LOCATION];
                        PointF pos = new PointF(DEFAULT_TOP_STATION_X, DEFAULT_MIDDLE_NETWORK_Y + NETWORK_GAP * locationNo + 10);
                        ((IUnitIndependent)node).SetPinPoint(pos, this.units);
                    }
                }

                // Every line is given the width of the wider station row minus 170, at least 500.
                // With bottomStationX at 900 the lines become 730 wide. This uses the current
                // cursors even when stations were not laid out again.
                if (refreshNetwork)
                {
                    float maxStationX = (topStationX > bottomStationX ? topStationX : bottomStationX);
                    if ((maxStationX - DEFAULT_TOP_STATION_X) < NETWORK_MIN_SIZE)
                    {
                        middleLineWidth = NETWORK_MIN_SIZE;
                    }
                    else
                    {
                        middleLineWidth = maxStationX - DEFAULT_TOP_STATION_X;
                    }

                    foreach (int networkId in Operator.GetAllLineId())
                    {
                        if (_networkMap.ContainsKey(networkId))
                        {
                            Node line = (_networkMap[networkId] as Group).Nodes.FindNodeByName("networkLine");
                            SizeF size = ((IUnitIndependent)line).GetSize(this.units);
                            size.Width = middleLineWidth;
                            ((IUnitIndependent)line).SetSize(size, this.units);
                        }
                    }

                    foreach (Node line in _dashNetwork)
                    {
                        SizeF size = ((IUnitIndependent)line).GetSize(this.units);
                        size.Width = middleLineWidth;
                        ((IUnitIndependent)line).SetSize(size, this.units);
                    }
                }

                // Connection endpoints are worked out again last, because they depend on the new
                // station and network positions.
                if (refreshConnection)
                {
                    foreach (Node connection in _connection)
                    {
                        RefreshConnection_View(connection);
                    }
                }

                ResizeDiagram();
                diagram1.Model.EndUpdate();
                isMove = false;
            }
        }

        /// <summary>
        /// Writes the station address under each module and the station comment from the Operator
        /// into their text nodes; ReadOnly is lifted only while the text is set.
        /// </summary>
        public void RefreshStation_View(int stationId)
        {
            if (!_stationMap.ContainsKey(stationId))
            {
                return;
            }

            Utility.ProjectInfo.IsOperated = true;
            foreach (Node node in (_stationMap[stationId] as Group).Nodes)
            {
                if (node.Name.Contains("Module"))
                {
                    Group module = node as Group;
                    NetworkNode.ModuleType moduleType = (NetworkNode.ModuleType)(module as Node).PropertyBag[MODULE_TYPE];
                    int slotIdx = (int)(module as Node).PropertyBag[SLOT_IDX];
                    bool isRight = (bool)(module as Node).PropertyBag[IS_RIGHT_MODULE];

                    foreach (Node node_port in module.Nodes)
                    {
                        if (node_port.Name.Contains("Port"))
                        {
                            Node port = node_port as Node;
                            int portIdx = (int)port.PropertyBag[PORT_IDX];

                            (port as PathNode).Labels[0].ReadOnly = false;
                            (port as PathNode).Labels[0].ReadOnly = true;
                        }
                        else if (node_port.Name.Contains("tnModule"))
                        {
                            TextNode node_tnModule = node_port as TextNode;

                            // The address text is left as it was when the module has no station
                            // address.
                            ECATBuilder.ModuleECAT moduleECAT = Operator.GetModule2(stationId, isRight, slotIdx, moduleType).ModuleBase as ECATBuilder.ModuleECAT;
                            node_tnModule.ReadOnly = false;

                            if(  moduleECAT.StationAddress != null)
                            {
                                node_tnModule.Text =  moduleECAT.StationAddress.ToString();
                            }
                            node_tnModule.ReadOnly = true;
                        }
                    }
                }
                else if (node.Name.Contains("tnComment"))
                {
                    TextNode node_tnComment = node as TextNode;
                    node_tnComment.ReadOnly = false;
                    node_tnComment.Text = Operator.GetNode(stationId).Remark;
                    // An empty remark is shown as "...", the same placeholder AddStation_View
                    // uses.
                    if (String.IsNullOrEmpty(node_tnComment.Text))
                    {
                        node_tnComment.Text = "...";
                    }
                    node_tnComment.ReadOnly = true;

                }
            }
        }

        /// <summary>
        /// Writes the Operator's current line name into the network's title node.
        /// </summary>
        public void RefreshNetwork_View(int networkId)
        {
            if (!this._networkMap.ContainsKey(networkId))
            {
                return;
            }

            Utility.ProjectInfo.IsOperated = true;
            Group node = _networkMap[networkId] as Group;
            string networkName = Operator.GetLine(networkId).Name;
            TextNode tnNetwork = ((node.Nodes.FindNodeByName("tnNetwork")) as TextNode);
            tnNetwork.ReadOnly = false;
            tnNetwork.Text = networkName;
            tnNetwork.ReadOnly = true;
        }

        /// <summary>
        /// Puts a connection line back between its port and its network line. The tail is at the
        /// port's horizontal middle, at the port's lower edge for a master station (whose ports sit
        /// at the bottom of the module image, above the lines) and at its upper edge for other
        /// stations. The head is straight above or below, at the network line's y.
        /// </summary>
        private void RefreshConnection_View(Node connection)
        {
            int stationId = (int)(connection as Node).PropertyBag[STATION_ID];
            int networkId = (int)(connection as Node).PropertyBag[NETWORK_ID];
            EIPBuilder.NetworkNode.ModuleType moduleType = (EIPBuilder.NetworkNode.ModuleType)(connection as Node).PropertyBag[MODULE_TYPE];
            int slotIdx = (int)(connection as Node).PropertyBag[SLOT_IDX];
            int portIdx = (int)(connection as Node).PropertyBag[PORT_IDX];
            bool isRight = (bool)(connection as Node).PropertyBag[IS_RIGHT_MODULE];
            string moduleName = (string)(connection as Node).PropertyBag[MODULE_NAME];

            Group tempStation = _stationMap[stationId] as Group;
            bool isMasterStation = (bool)(tempStation as Node).PropertyBag[IS_MASTER];
            Group tempModule = (tempStation.Nodes.FindNodeByName(moduleName)) as Group;
            Node tempPort = tempModule.Nodes.FindNodeByName("Port" + portIdx);

            // Pin points are kept relative to the parent group, so both ends are converted into
            // model coordinates first. A port pinned at model x 170 and 14 wide gives a tail x of
            // 177.
            PointF tempHeadMost = ((IUnitIndependent)tempPort).GetPinPoint(this.units);
            tempHeadMost = (tempModule as Node).ConvertToModelCoordinates(tempHeadMost);
            SizeF portSize = ((IUnitIndependent)tempPort).GetSize(this.units);
            float finalY = isMasterStation ? (tempHeadMost.Y + portSize.Height) : tempHeadMost.Y;
            PointF tailEnd = new PointF(tempHeadMost.X + (float)(portSize.Width / 2f), finalY);
            (connection as Line).TailEndPoint.Location = tailEnd;

            Group tempNetwork = _networkMap[networkId] as Group;
            PointF tempHeadLeast = ((IUnitIndependent)tempNetwork.Nodes.FindNodeByName("networkLine")).GetPinPoint(this.units);
            tempHeadLeast = (tempNetwork as Node).ConvertToModelCoordinates(tempHeadLeast);
            PointF headEnd = new PointF(((connection as Line).TailEndPoint.Location).X, tempHeadLeast.Y);
            (connection as Line).HeadEndPoint.Location = headEnd;

            // Shows again a connection that EventSink_PinPointChanged hid.
            connection.Visible = true;
        }

        /// <summary>
        /// Rebuilds the whole picture from the Operator: clears every map and list and the model,
        /// resets the layout cursors and the connection counter, then adds stations, then each line
        /// with its connections. Stations come first because AddConnectionLine_View returns null
        /// when the station or network is not yet in its map. Dash lines are not rebuilt here; only
        /// AddNetwork and DelNetwork create them.
        /// </summary>
        public void Repaint_View()
        {
            _stationMap.Clear();
            _networkMap.Clear();
            _connection.Clear();
            _dashNetwork.Clear();
            _connStatus.Clear();
            diagram1.Controller.SelectionList.Clear();
            diagram1.Model.Clear();
            diagram1.Model.BeginUpdate();
            _lastSelectNode = null;   

            diagram1.HScrollBar.Value = 0;            
            topStationX = DEFAULT_TOP_STATION_X - 10f;
            topStationY = DEFAULT_TOP_STATION_Y;
            topStationMaxHeight = DEFAULT_TOP_STATION_HEIGHT;
            middleNetworkX = DEFAULT_MIDDLE_NETWORK_X;
            middleNetworkY = DEFAULT_MIDDLE_NETWORK_Y;
            middleLineWidth = NETWORK_MIN_SIZE;
            bottomStationX = DEFAULT_BOTTOM_STATION_X - 10f;
            bottomStationMaxHeight = DEFAULT_BOTTOM_STATION_HEIGHT;

            connectionId = 0;
            // The Operator is fetched again, so the rebuild uses the current project's data.
            Operator = ProjectInfo.GetOperator();

            foreach (int nodeId in ECATBuilder.EcatUtility.GetAllSortNodeId(true))
            {
                NodeInfo nodeInfo = Operator.GetNode(nodeId);
                AddStation_View(nodeInfo);
            }

            foreach (int lineId in Operator.GetAllLineId())
            {
                LineInfo lineInfo = Operator.GetLine(lineId);
                AddNetwork_View(lineInfo);

                List<ConnectionInfo> lstConnInfos = Operator.GetAllConnectionFromLine(lineInfo.Id);
                foreach (ConnectionInfo connInfo in lstConnInfos)
                {
                    int nodeId = connInfo.NodeId;
                    EIPBuilder.NetworkNode.ModuleType modType = connInfo.ModuleType;
                    int slotIdx = connInfo.SlotIdx;
                    int portIdx = connInfo.PortIdx;
                    bool isRight = connInfo.IsRightModule;

                    AddConnectionLine_View(lineInfo.Id, nodeId, modType, portIdx, isRight, slotIdx);
                }
            }

            diagram1.Model.EndUpdate();
        }

        /// <summary>
        /// Builds one station group: name text, comment box, the disabled-slaves icon and text on a
        /// master when all slaves are disabled, and the CPU module. It then pins the group at its
        /// row cursor, moves the cursor past it, updates the line width and document size, and
        /// records the group in _stationMap; a second call for the same id makes Dictionary.Add
        /// throw.
        /// </summary>
        public Node AddStation_View(NodeInfo stationInfo)
        {
            // This value is passed as AddModule_View's module_X, so the CPU module group starts 50
            // units in from the left, next to the 45 unit wide name and comment nodes at x 0.
            float locationY_first_line = 50f;
            Group station = new Group();
            station.GroupNodePosition = GroupNodePositions.LeftTop;
            station.Name = "Station" + stationInfo.Id;

            Label station_label = new Label();
            station_label.ReadOnly = true;
            station.Labels.Add(station_label);

            station.PropertyBag.Add(STATION_ID, stationInfo.Id);
            station.PropertyBag.Add(IS_MASTER, stationInfo.IsMaster);

            #region Add Station Base

            TextNode tnStation = new TextNode(stationInfo.NodeName);

            // Master stations put the name at y 60 and the comment at y 80; other stations use y 0
            // and y 20. Both use a 45 by 55 comment box.
            PointF temp2 = stationInfo.IsMaster ? new PointF(0, 60) : new PointF(0, 0);
            SizeF temp3 = new SizeF((float)45, (float)20);

            ((IUnitIndependent)tnStation).SetPinPointOffset(szPinOffset, this.units);
            ((IUnitIndependent)tnStation).SetPinPoint(temp2, this.units);
            ((IUnitIndependent)tnStation).SetSize(temp3, this.units);
            tnStation.EditStyle.AllowSelect = false;
            tnStation.EnableCentralPort = false;
            tnStation.FontStyle.Size = 6f;
            tnStation.LineStyle.LineWidth = 0f;
            tnStation.Name = "tnStation" + stationInfo.Id;
            tnStation.ReadOnly = true;
            station.AppendChild(tnStation);

            TextNode tnComment = new TextNode((stationInfo.Remark == "" || stationInfo.Remark == null) ? "..." : stationInfo.Remark);
            if (stationInfo.IsMaster)
            {
                temp2 = new PointF(0, 80);
                temp3 = new SizeF((float)45, (float)55);
            }
            else
            {
                temp2 = new PointF(0, 20);
                temp3 = new SizeF((float)45, (float)55);

            }

            ((IUnitIndependent)tnComment).SetPinPointOffset(szPinOffset, this.units);
            ((IUnitIndependent)tnComment).SetPinPoint(temp2, this.units);
            ((IUnitIndependent)tnComment).SetSize(temp3, this.units);

            tnComment.BackgroundStyle.Color = Color.FromArgb(255, 255, 128);
            tnComment.EditStyle.AllowChangeHeight = false;
            tnComment.EditStyle.AllowChangeWidth = false;
            tnComment.EditStyle.AllowMoveX = false;
            tnComment.EditStyle.AllowMoveY = false;
            tnComment.EditStyle.HidePinPoint = true;
            tnComment.EditStyle.HideRotationHandle = true;
            tnComment.EnableCentralPort = false;
            tnComment.Name = "tnComment" + stationInfo.Id;
            tnComment.ReadOnly = true;
            station.AppendChild(tnComment);
            #endregion

            this.Operator = ProjectInfo.GetOperator();
            bool isAllSlaveDisabled = this.Operator.GetNetwork().IsDisableAllStation;

            // Shown only on a master station, and only while the network has every slave disabled.
            if (stationInfo.IsMaster && isAllSlaveDisabled)
            {
                BitmapNode disableSlavesIcon = new BitmapNode(ECATBuilder.Properties.Resources.DataExError.ToBitmap());
                PointF temp = new PointF(STATION_AND_NETWORK_GAP, STATION_AND_NETWORK_GAP);
                SizeF temp4 = ((IUnitIndependent)disableSlavesIcon).GetSize(this.units);
                ((IUnitIndependent)disableSlavesIcon).SetPinPointOffset(szPinOffset, this.units);
                ((IUnitIndependent)disableSlavesIcon).SetPinPoint(temp, this.units);
                ((IUnitIndependent)disableSlavesIcon).SetSize(temp4, this.units);
                disableSlavesIcon.EditStyle.AllowChangeHeight = false;
                disableSlavesIcon.EditStyle.AllowChangeWidth = false;
                disableSlavesIcon.EditStyle.AllowMoveX = false;
                disableSlavesIcon.EditStyle.AllowMoveY = false;
                disableSlavesIcon.EditStyle.AllowRotate = false;
                disableSlavesIcon.EditStyle.HidePinPoint = true;
                disableSlavesIcon.EditStyle.HideRotationHandle = true;
                disableSlavesIcon.EnableCentralPort = false;
                disableSlavesIcon.Name = "disableIcon";                
                disableSlavesIcon.LineStyle.LineWidth = 0f;
                station.AppendChild(disableSlavesIcon);

                TextNode tnDisableSlaves = new TextNode(MultiLanguage.GetString("NWForm", "DisableSlavesMode"));
                temp = new PointF(135, STATION_AND_NETWORK_GAP);
                temp4 = new SizeF(250, 30);
                ((IUnitIndependent)tnDisableSlaves).SetPinPointOffset(szPinOffset, this.units);
                ((IUnitIndependent)tnDisableSlaves).SetPinPoint(temp, this.units);
                ((IUnitIndependent)tnDisableSlaves).SetSize(temp4, this.units);
                tnDisableSlaves.EditStyle.AllowChangeHeight = false;
                tnDisableSlaves.EditStyle.AllowChangeWidth = false;
                tnDisableSlaves.EditStyle.HidePinPoint = true;
                tnDisableSlaves.EditStyle.HideRotationHandle = true;
                tnDisableSlaves.EditStyle.AllowMoveX = false;
                tnDisableSlaves.EditStyle.AllowMoveY = false;
                tnDisableSlaves.EditStyle.AllowSelect = false;
                tnDisableSlaves.EnableCentralPort = false;
                tnDisableSlaves.FontColorStyle.Color = Color.Gray;
                tnDisableSlaves.FontStyle.Bold = true;
                tnDisableSlaves.FontStyle.Size = 18F;
                tnDisableSlaves.LineStyle.LineWidth = 0f;
                tnDisableSlaves.Name = "tndisableIcon";
                tnDisableSlaves.ReadOnly = true;
                station.AppendChild(tnDisableSlaves);

            }

            #region Add Modules

            // Only the CPU module is drawn for a station.
            this.AddModule_View(stationInfo.CpuModule, ref station, ref locationY_first_line, 0, false, stationInfo.IsMaster);

            #endregion

            #region Put Station

            // A new station is pinned 10 units after its row's cursor, and the cursor then moves
            // past it: with topStationX at 160, a first master 120 wide is pinned at x 170 and
            // leaves the cursor at 290.
            PointF pos = stationInfo.IsMaster ? new PointF(this.topStationX + 10f, topStationY) : new PointF(this.bottomStationX + 10f, bottomStationY);
            ((IUnitIndependent)station).SetPinPointOffset(szPinOffset, this.units);
            ((IUnitIndependent)station).SetPinPoint(pos, this.units);
            station.EditStyle.AllowChangeHeight = false;
            station.EditStyle.AllowChangeWidth = false;
            station.EditStyle.AllowRotate = false;
            station.EditStyle.HidePinPoint = true;
            station.EditStyle.HideRotationHandle = true;
            station.EnableCentralPort = false;

            SizeF stationSize = ((IUnitIndependent)station).GetSize(this.units);
            if (stationInfo.IsMaster)
            {
                topStationX += (10f + stationSize.Width);
                // The document is widened only when the cursor runs past its current width.
                if (diagram1.Model.DocumentSize.Width < topStationX)
                {
                    ResizeDiagram();
                }
                if (stationSize.Height > topStationMaxHeight)
                {
                    topStationMaxHeight = stationSize.Height;
                }
            }
            else
            {
                bottomStationX += (10f + stationSize.Width);
                if (diagram1.Model.DocumentSize.Width < bottomStationX)
                {
                    ResizeDiagram();
                }
                if (stationSize.Height > bottomStationMaxHeight)
                {
                    bottomStationMaxHeight = stationSize.Height;
                }
            }

            // Same line-width rule as Refresh_View, so network lines created after this station
            // reach its right edge.
            float maxStationX = (topStationX > bottomStationX ? topStationX : bottomStationX);
            if ((maxStationX - DEFAULT_TOP_STATION_X) < NETWORK_MIN_SIZE)
            {
                middleLineWidth = NETWORK_MIN_SIZE;
            }
            else
            {
                middleLineWidth = maxStationX - DEFAULT_TOP_STATION_X;
            }

            AddNodeForDiagram(station);
            #endregion

            _stationMap.Add(stationInfo.Id, station);
                        
            // Stations that are not draggable are locked; Refresh_View unlocks them briefly when
            // it moves them.
            if (!stationInfo.IsDrag)
            {
                station.EditStyle.AllowMoveX = false;
                station.EditStyle.AllowMoveY = false;
            }
            return station;
        }

        /// <summary>
        /// Builds one module group inside a station: its image shrunk to fit 100 units, one port
        /// per PortNum, and a text showing the module name on a master or the station address
        /// otherwise. It then advances module_X by the image width for the next module.
        /// </summary>
        private void AddModule_View(NetworkNode.ModuleInfo moduleInfo, ref Group station, ref float module_X, int slotIdx, bool isRight, bool isMaster)
        {
            int stationId = (int)(station as Node).PropertyBag[STATION_ID];

            #region Add Module Group
            // These names are what AddConnectionLine_View and DelConnection search for, and ports
            // record them under MODULE_NAME.
            Group module = new Group();
            if (moduleInfo.Type == NetworkNode.ModuleType.CPU)
            {
                module.Name = "cpuModule";
            }
            else
            {
                if (!isRight)
                {
                    module.Name = "leftModule" + slotIdx;
                }
                else
                {
                    module.Name = "rightModule" + slotIdx;
                }
            }
            module.GroupNodePosition = GroupNodePositions.LeftTop;

            (module as Node).PropertyBag.Add(STATION_ID, stationId);
            (module as Node).PropertyBag.Add(MODULE_TYPE, moduleInfo.Type);
            (module as Node).PropertyBag.Add(SLOT_IDX, slotIdx);
            (module as Node).PropertyBag.Add(IS_RIGHT_MODULE, isRight);
            (module as Node).PropertyBag.Add(MISS_COUNT, 0);
            (module as Node).PropertyBag.Add(RLED_STATUS, -1);
            (module as Node).PropertyBag.Add(ELED_STATUS, -1);
            (module as Node).PropertyBag.Add(MSLED_STATUS, -1);
            (module as Node).PropertyBag.Add(NSLED_STATUS, -1);
            #endregion

            #region Add Module Base
            BitmapNode bnModule = new BitmapNode(GetImagePath(moduleInfo));

            PointF temp = isMaster ? new PointF(0, 15) : new PointF(0, 0);
            SizeF temp2 = ((IUnitIndependent)bnModule).GetSize(this.units);
            // Both sides shrink by 10 percent per step until height and then width are at most
            // 100. A 160 by 120 image goes through 144 by 108 and 129.6 by 97.2, then two more
            // width steps, and ends near 94.5 by 70.9.
            while ((temp2.Height) > NetworkDiagram.STATION_AND_NETWORK_GAP)
            {
                temp2.Height = (temp2.Height) * 0.9f;
                temp2.Width = (temp2.Width) * 0.9f;
            }
            while ((temp2.Width) > NetworkDiagram.STATION_AND_NETWORK_GAP)
            {
                temp2.Height = (temp2.Height) * 0.9f;
                temp2.Width = (temp2.Width) * 0.9f;
            }
            ((IUnitIndependent)bnModule).SetPinPointOffset(szPinOffset, this.units);
            ((IUnitIndependent)bnModule).SetPinPoint(temp, this.units);
            ((IUnitIndependent)bnModule).SetSize(temp2, units);
            bnModule.EditStyle.AllowChangeHeight = false;
            bnModule.EditStyle.AllowChangeWidth = false;
            bnModule.EditStyle.AllowMoveX = false;
            bnModule.EditStyle.AllowMoveY = false;
            bnModule.EditStyle.AllowRotate = false;
            bnModule.EditStyle.HidePinPoint = true;
            bnModule.EditStyle.HideRotationHandle = true;
            bnModule.EnableCentralPort = false;
            bnModule.Name = "bnModule";
            module.AppendChild(bnModule);
            #endregion

            #region Add Module Ports

            // Every port gets the Operator's connection record, whose LineId tells AddPort_View
            // whether the port is in use.
            for (int i = 0; i < moduleInfo.PortNum; i++)
            {
                ConnectionInfo connInfo = Operator.GetConnection(stationId, moduleInfo.Type, i, isRight, slotIdx);
                AddPort_View(connInfo, ref module, temp, temp2, i, isMaster);
            }
            #endregion

            #region Add Module Name

            TextNode tnModule = null;
            if(isMaster)
            {
                tnModule = new TextNode(moduleInfo.Name);                
            }
            else
            {                
                tnModule = new TextNode((moduleInfo.ModuleBase as ECATBuilder.ModuleECAT).StationAddress.ToString());
            }

            tnModule.Name = "tnModule";
            PointF tnModulePos = isMaster ? new PointF(0, 0) : new PointF(0, (float)(temp2.Height + 50)); // station address
            SizeF tnModuleSize = new SizeF(50, NETWORK_GAP);
            ((IUnitIndependent)tnModule).SetPinPointOffset(szPinOffset, this.units);
            ((IUnitIndependent)tnModule).SetPinPoint(tnModulePos, this.units);
            ((IUnitIndependent)tnModule).SetSize(tnModuleSize, this.units);

            tnModule.RotationAngle = isMaster ? -60 : -60;
            tnModule.EditStyle.AllowChangeHeight = false;
            tnModule.EditStyle.AllowChangeWidth = false;
            tnModule.EditStyle.AllowMoveX = false;
            tnModule.EditStyle.AllowMoveY = false;
            tnModule.EditStyle.AllowRotate = false;
            tnModule.EditStyle.HidePinPoint = true;
            tnModule.EditStyle.HideRotationHandle = true;
            tnModule.EnableCentralPort = false;
            tnModule.FontStyle.Family = "Arial";
            tnModule.FontStyle.Size = 7;
            tnModule.LineStyle.LineWidth = 0f;
            tnModule.ReadOnly = true;

            if(!isMaster)
            {

                // Rotation and vertical move are allowed only while this code sets them, then
                // locked again, so the address text is flat and sits 15 units below the image.
                tnModule.EditStyle.AllowRotate = true;
                tnModule.RotationAngle = 0;
                tnModule.EditStyle.AllowRotate = false;

                tnModule.EditStyle.AllowMoveY = true;
                tnModulePos = new PointF(0, (float)(temp2.Height + 15));
                ((IUnitIndependent)tnModule).SetPinPoint(tnModulePos, this.units);
                tnModule.EditStyle.AllowMoveY = false;
                tnModule.FontStyle.Size = 10;
            }

            module.AppendChild(tnModule);
            #endregion

            #region Add Module        

            PointF temp3 = new PointF(module_X, 0);
            ((IUnitIndependent)module).SetPinPointOffset(szPinOffset, this.units);
            ((IUnitIndependent)module).SetPinPoint(temp3, this.units);
            module.EditStyle.AllowChangeHeight = false;
            module.EditStyle.AllowChangeWidth = false;
            module.EditStyle.AllowMoveX = false;
            module.EditStyle.AllowMoveY = false;
            module.EditStyle.AllowRotate = false;
            module.EditStyle.HidePinPoint = true;
            module.EditStyle.HideRotationHandle = true;
            module.EnableCentralPort = false;

            Label module_label = new Label();
            module_label.ReadOnly = true;
            module.Labels.Add(module_label);

            station.AppendChild(module);
            #endregion

            // module_X is passed by reference, so the caller's cursor moves past this module.
            module_X += temp2.Width;
        }

        /// <summary>
        /// Adds one 14 by 14 port to a module, tagged with its connection identity and marked as
        /// used when its record has a line id other than -1.
        /// </summary>
        private void AddPort_View(ConnectionInfo connectionInfo, ref Group module, PointF moduleLocation, SizeF moduleSize, int portIdx, bool isMaster)
        {
            float width = 14f;
            float height = 14f;

            #region Add Port
            Rectangle port = new Rectangle(0f, 0f, width, height);
            port.PropertyBag.Add(STATION_ID, connectionInfo.NodeId);
            port.PropertyBag.Add(MODULE_TYPE, connectionInfo.ModuleType);
            port.PropertyBag.Add(SLOT_IDX, connectionInfo.SlotIdx);
            port.PropertyBag.Add(IS_RIGHT_MODULE, connectionInfo.IsRightModule);
            port.PropertyBag.Add(PORT_IDX, connectionInfo.PortIdx);
            port.PropertyBag.Add(MODULE_NAME, module.Name);
            port.PropertyBag.Add(NETWORK_ID, connectionInfo.LineId);
            if (connectionInfo.LineId != -1)
            {
                port.PropertyBag.Add(PORT_USE, true);
            }
            else
            {
                port.PropertyBag.Add(PORT_USE, false);
            }
            #endregion

            #region Put Port
            // Ports sit in rows of three. On a master, rows stack upward from the bottom of the
            // image; otherwise they go down from the top. For port 4 (row 1, column 1) under a
            // 70.9 tall image at y 15, a master port lands at x 14, y 57.9, and another station's
            // at x 14, y 14.
            int row = portIdx / 3;
            int col = portIdx % 3;

            float tempX = moduleLocation.X + (col * width);
            float tempY = isMaster ? (moduleLocation.Y + moduleSize.Height - height * (row + 1)) : height * row;
            PointF pos = new PointF(tempX, tempY);
            ((IUnitIndependent)port).SetPinPointOffset(szPinOffset, this.units);
            ((IUnitIndependent)port).SetPinPoint(pos, this.units);
            port.EditStyle.AllowChangeHeight = false;
            port.EditStyle.AllowChangeWidth = false;
            port.EditStyle.AllowMoveX = false;
            port.EditStyle.AllowMoveY = false;
            port.EditStyle.AllowRotate = false;
            port.EditStyle.DefaultHandleEditMode = HandleEditMode.Resize;
            port.EditStyle.HidePinPoint = true;
            port.EditStyle.HideRotationHandle = true;
            port.FillStyle.Color = Color.Red;
            // Lookups by "Port" plus index depend on this name.
            port.Name = "Port" + portIdx;

            Label port_label = new Label();
            port_label.Text = "";
            port_label.ReadOnly = true;
            port_label.FontStyle.Family = "Arial";
            port_label.FontStyle.Size = 5;
            port_label.FontColorStyle.Color = Color.White;
            port.Labels.Add(port_label);

            module.AppendChild(port);
            #endregion
        }

        private Node AddNetwork_View(NetworkNode.LineInfo networkInfo)
        {
            this.Operator = ProjectInfo.GetOperator();
            bool isAllSlaveDisabled = this.Operator.GetNetwork().IsDisableAllStation;

            Group network = new Group();
            network.EditStyle.AllowRotate = false;
            network.EditStyle.HidePinPoint = true;
            network.EditStyle.HideRotationHandle = true;
            network.EnableCentralPort = false;
            network.GroupNodePosition = GroupNodePositions.LeftTop;
            network.Name = "Network" + networkInfo.Id;
            (network as Node).PropertyBag.Add(NETWORK_ID, networkInfo.Id);

            Label network_label = new Label();
            network_label.ReadOnly = true;
            network.Labels.Add(network_label);

            TextNode tnNetwork = new TextNode(networkInfo.Name);
            PointF temp_tnNetworkPos = new PointF(0, 0);
            SizeF temp_tnNetworkSize = new SizeF(120, 15);
            ((IUnitIndependent)tnNetwork).SetPinPointOffset(szPinOffset, this.units);
            ((IUnitIndependent)tnNetwork).SetPinPoint(temp_tnNetworkPos, this.units);
            ((IUnitIndependent)tnNetwork).SetSize(temp_tnNetworkSize, this.units);
            tnNetwork.EditStyle.AllowChangeHeight = false;
            tnNetwork.EditStyle.AllowChangeWidth = false;
            tnNetwork.EditStyle.HidePinPoint = true;
            tnNetwork.EditStyle.HideRotationHandle = true;
            tnNetwork.EditStyle.AllowMoveX = false;
            tnNetwork.EditStyle.AllowMoveY = false;
            tnNetwork.EnableCentralPort = false;
            tnNetwork.FontColorStyle.Color = isAllSlaveDisabled ? Color.Gray : Color.Red;
            tnNetwork.FontStyle.Bold = true;
            tnNetwork.FontStyle.Size = 10;
            tnNetwork.LineStyle.LineWidth = 0f;
            tnNetwork.Name = "tnNetwork";
            tnNetwork.ReadOnly = true;
            tnNetwork.PropertyBag.Add(NETWORK_ID, networkInfo.Id);
            network.AppendChild(tnNetwork);

            float locationX = NETWORK_LINE_START_X;
            PointF startPoint = new PointF(locationX, 10);
            PointF endPoint = new PointF(locationX + middleLineWidth, 10);
            Line line = new Line(startPoint, endPoint);
            ((IUnitIndependent)line).SetPinPointOffset(szPinOffset, this.units);
            ((IUnitIndependent)line).SetPinPoint(startPoint, this.units);
            line.EditStyle.AllowMoveX = false;
            line.EditStyle.AllowMoveY = false;
            line.EnableCentralPort = false;
            line.HeadEndPoint.AllowMoveX = false;
            line.HeadEndPoint.AllowMoveY = false;
            // The padding makes a drop anywhere within 25 units of the line count as a hit for the
            // drop checks.
            line.LineHitTestPadding = NETWORK_GAP;
            line.LineStyle.LineColor = isAllSlaveDisabled ? Color.Gray : Color.Red;
            line.LineStyle.LineWidth = 3f;
            line.Name = "networkLine";
            line.ShadowStyle.Color = line.LineStyle.LineColor;
            line.ShadowStyle.OffsetX = 0;
            line.ShadowStyle.OffsetY = 2;
            line.TailEndPoint.AllowMoveX = false;
            line.TailEndPoint.AllowMoveY = false;
            line.PropertyBag.Add(NETWORK_ID, networkInfo.Id);
            Label line_label = new Label();
            line_label.ReadOnly = true;
            line.Labels.Add(line_label);
            ((IUnitIndependent)network).SetPinPointOffset(szPinOffset, this.units);
            network.AppendChild(line);

            PointF pos = new PointF(middleNetworkX, middleNetworkY + NETWORK_GAP);
            ((IUnitIndependent)network).SetPinPointOffset(szPinOffset, this.units);
            ((IUnitIndependent)network).SetPinPoint(pos, this.units);
            AddNodeForDiagram(network);

            _networkMap.Add(networkInfo.Id, network);
            middleNetworkY += NETWORK_GAP;

            return network;
        }

        /// <summary>
        /// Draws a gray dashed placeholder line for slot locationNo at y 200 + 25 times the slot;
        /// slot 3 gives y 275, pinned at x 170 and y 285. It is not selectable and goes straight
        /// into the model, behind the other nodes.
        /// </summary>
        private Node AddDashLine_View(int locationNo)
        {
            int locationX = (int)NETWORK_LINE_START_X;
            PointF startPoint = new PointF(locationX, DEFAULT_MIDDLE_NETWORK_Y + NETWORK_GAP * locationNo);
            PointF endPoint = new PointF(locationX + middleLineWidth, DEFAULT_MIDDLE_NETWORK_Y + NETWORK_GAP * locationNo);
            Line line = new Line(startPoint, endPoint);
            line.EditStyle.AllowSelect = false;
            line.EnableCentralPort = false;
            line.LineHitTestPadding = NETWORK_GAP;
            line.LineStyle.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
            line.LineStyle.LineColor = Color.DarkGray;
            line.LineStyle.LineWidth = 3f;
            line.ShadowStyle.Color = Color.DarkGray;
            line.ShadowStyle.OffsetX = 0;
            line.ShadowStyle.OffsetY = 2;
            line.Name = "dashLine" + locationNo;
            line.PropertyBag[DASH_LOCATION] = locationNo;
            Label line_label = new Label();
            line_label.ReadOnly = true;
            line.Labels.Add(line_label);
            PointF pos = new PointF(DEFAULT_TOP_STATION_X, DEFAULT_MIDDLE_NETWORK_Y + NETWORK_GAP * locationNo + 10);
            ((IUnitIndependent)line).SetPinPointOffset(szPinOffset, this.units);
            ((IUnitIndependent)line).SetPinPoint(pos, this.units);
            this.diagram1.Model.AppendChild(line);
            _dashNetwork.Add(line);
            line.ZOrder = 0;
            return line;
        }

        /// <summary>
        /// Draws one connection from a port to a network line. It returns null when the station,
        /// network, module or port cannot be found; otherwise it marks the port as used on that
        /// line, so MouseDown no longer starts a drag from it.
        /// </summary>
        public Node AddConnectionLine_View(int networkId, int stationId, NetworkNode.ModuleType moduleType, int portIdx, bool isRightModule = false, int slotIdx = -1)
        {
            if (!this._stationMap.ContainsKey(stationId) ||
                !this._networkMap.ContainsKey(networkId))
            {
                return null;
            }

            Group station = this._stationMap[stationId] as Group;
            Group module = null;
            Group network = this._networkMap[networkId] as Group;

            bool isMasterStation = (bool)(station as Node).PropertyBag[IS_MASTER];

            // CPU modules are found by a fixed name, other modules by side and slot, matching the
            // names AddModule_View gives.
            if (moduleType == NetworkNode.ModuleType.CPU)
            {
                module = ((station.Nodes.FindNodeByName("cpuModule"))) as Group;
            }
            else if (moduleType == NetworkNode.ModuleType.NORMAL && !isRightModule)
            {
                module = ((station.Nodes.FindNodeByName("leftModule" + slotIdx))) as Group;
            }
            else if (moduleType == NetworkNode.ModuleType.NORMAL && isRightModule)
            {
                module = ((station.Nodes.FindNodeByName("rightModule" + slotIdx))) as Group;
            }

            if (module == null)
            {
                return null;
            }

            Node port = module.Nodes.FindNodeByName("Port" + portIdx);

            if (port == null)
            {
                return null;
            }

            this.Operator = ProjectInfo.GetOperator();
            bool isAllSlaveDisabled = this.Operator.GetNetwork().IsDisableAllStation;

            (port as Node).PropertyBag[PORT_USE] = true;
            (port as Node).PropertyBag[NETWORK_ID] = networkId;

            PointF tempHeadMost = ((IUnitIndependent)port).GetPinPoint(this.units);
            tempHeadMost = (module as Node).ConvertToModelCoordinates(tempHeadMost);
            SizeF portSize = ((IUnitIndependent)port).GetSize(this.units);

            PointF tempHeadLeast = ((IUnitIndependent)network.Nodes.FindNodeByName("networkLine")).GetPinPoint(this.units);
            tempHeadLeast = (network as Node).ConvertToModelCoordinates(tempHeadLeast);

            // Same endpoint rule as RefreshConnection_View: the tail is at the port's middle, at
            // its lower edge on a master, and the head is at the network line's y.
            float finalY = isMasterStation ? (tempHeadMost.Y + portSize.Height) : tempHeadMost.Y;
            PointF tailEnd = new PointF(tempHeadMost.X + (float)(portSize.Width / 2), finalY);
            PointF headEnd = new PointF(tailEnd.X, tempHeadLeast.Y);
            Line connection = new Line(tailEnd, headEnd);
            (connection as Node).PropertyBag.Add(STATION_ID, stationId);
            (connection as Node).PropertyBag.Add(MODULE_TYPE, moduleType);
            (connection as Node).PropertyBag.Add(SLOT_IDX, slotIdx);
            (connection as Node).PropertyBag.Add(IS_RIGHT_MODULE, isRightModule);
            (connection as Node).PropertyBag.Add(PORT_IDX, portIdx);
            (connection as Node).PropertyBag.Add(NETWORK_ID, networkId);
            (connection as Node).PropertyBag.Add(MODULE_NAME, module.Name);
            (connection as Node).PropertyBag.Add(CONNECTION_ID, this.connectionId);
            Label connection_label = new Label();
            connection_label.ReadOnly = true;
            (connection as PathNode).Labels.Add(connection_label);
            connection.EnableCentralPort = false;
            connection.EditStyle.AllowMoveX = false;
            connection.EditStyle.AllowMoveY = false;
            connection.TailEndPoint.AllowMoveX = false;
            connection.TailEndPoint.AllowMoveY = false;
            connection.HeadEndPoint.AllowMoveX = false;
            connection.HeadEndPoint.AllowMoveY = false;
            connection.HeadDecorator.DecoratorShape = DecoratorShape.Ellipse;
            connection.HeadDecorator.FillStyle.Color = isAllSlaveDisabled ? Color.Gray : Color.Red;
            connection.HeadDecorator.LineStyle.LineColor = isAllSlaveDisabled ? Color.Gray : Color.Red;
            connection.HeadDecorator.Size = new Size(10, 10);
            connection.LineStyle.LineColor = isAllSlaveDisabled ? Color.Gray : Color.Red;
            connection.LineStyle.LineWidth = 3f;
            // The post-increment gives the name the same number that was just stored as
            // CONNECTION_ID; AddConnectionStatus_View uses that number for the icon name.
            connection.Name = "Connection" + this.connectionId++;

            this.AddNodeForDiagram(connection);
            _connection.Add(connection);
            return connection;
        }

        /// <summary>
        /// Puts a 16 by 16 status icon at a connection's pin point, copies the connection's
        /// identity to it, and records it in _connStatus so the next refresh or check deletes it.
        /// </summary>
        public Node AddConnectionStatus_View(Node connection, ConnectionStatus connStatus)
        {
            int networkId = (int)(connection as Node).PropertyBag[NETWORK_ID];
            int stationId = (int)(connection as Node).PropertyBag[STATION_ID];
            EIPBuilder.NetworkNode.ModuleType moduleType = (EIPBuilder.NetworkNode.ModuleType)(connection as Node).PropertyBag[MODULE_TYPE];
            int slotIdx = (int)(connection as Node).PropertyBag[SLOT_IDX];
            int portIdx = (int)(connection as Node).PropertyBag[PORT_IDX];
            bool isRight = (bool)(connection as Node).PropertyBag[IS_RIGHT_MODULE];

            BitmapNode status = null;

            // Duplicate-IP and data-exchange failures use different embedded icons.
            if (connStatus == ConnectionStatus.IPDup)
            {
                status = new BitmapNode(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EIPBuilder.Resources.Icons.Warning.ico"));

            }
            else if (connStatus == ConnectionStatus.DataEXFailed)
            {
                status = new BitmapNode(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EIPBuilder.Resources.Icons.DataExError.ico"));
            }

            PointF temp = ((IUnitIndependent)connection).GetPinPoint(this.units);
            ((IUnitIndependent)status).SetPinPoint(temp, this.units);
            SizeF temp3 = new SizeF(16, 16);
            ((IUnitIndependent)status).SetSize(temp3, this.units);
            status.EditStyle.AllowSelect = false;
            status.EditStyle.AllowMoveX = false;
            status.EditStyle.AllowMoveY = false;
            status.EnableCentralPort = false;
            status.LineStyle.LineWidth = 0f;
            status.Name = "ConnStatus" + ((uint)(connection as Node).PropertyBag[CONNECTION_ID]);
            status.PropertyBag.Add(STATION_ID, stationId);
            status.PropertyBag.Add(MODULE_TYPE, moduleType);
            status.PropertyBag.Add(SLOT_IDX, slotIdx);
            status.PropertyBag.Add(IS_RIGHT_MODULE, isRight);
            status.PropertyBag.Add(PORT_IDX, portIdx);
            status.PropertyBag.Add(NETWORK_ID, networkId);

            AddNodeForDiagram(status);
            _connStatus.Add(status);

            return status;
        }

        /// <summary>
        /// Puts a 16 by 16 icon 10 units left of and 5 below a network group's pin point; returns
        /// null for an unknown network id.
        /// </summary>
        public Node AddMonitorIcon_View(int networkId)
        {
            if (!_networkMap.ContainsKey(networkId))
            {
                return null;
            }

            Node networkNote = _networkMap[networkId];
            BitmapNode eye = new BitmapNode(System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EIPBuilder.Resources.Icons.Online.ico"));
            PointF temp = ((IUnitIndependent)networkNote).GetPinPoint(this.units);
            temp.X -= 10;
            temp.Y += 5;
            ((IUnitIndependent)eye).SetPinPoint(temp, this.units);
            SizeF temp3 = new SizeF(16, 16);
            ((IUnitIndependent)eye).SetSize(temp3, this.units);
            eye.EditStyle.AllowSelect = false;
            eye.EditStyle.AllowMoveX = false;
            eye.EditStyle.AllowMoveY = false;
            eye.EnableCentralPort = false;
            eye.LineStyle.LineWidth = 0f;
            eye.Name = "MonitorIcon";

            this.AddNodeForDiagram(eye);

            return eye;
        }

        #region Logic Operations

        public Node AddStation(int stationId)
        {
            NodeInfo nodeInfo = Operator.GetNode(stationId);

            return AddStation_View(nodeInfo);
        }

        /// <summary>
        /// Removes a station's node and its connection lines, then removes every Operator line left
        /// without connections. The line width is then recalculated, and project upload and
        /// download stay enabled only while more than one node remains.
        /// </summary>
        public bool DelStation(int stationId)
        {
            if (!this._stationMap.ContainsKey(stationId))
            {
                return false;
            }

            ProjectInfo.IsOperated = true;
            Node removedStation = this._stationMap[stationId];

            float removedWidth = removedStation.Size.Width;
            this.isRemove = true;
            this.DelNodeForDiagram(removedStation);
            this._stationMap.Remove(stationId);

            if (null != this.nwForm)
            {
                nwForm.ClearTabPages();
            }

            // Connection nodes are removed from the model in the loop and from the list only after
            // it, because the list cannot change during the foreach.
            foreach (Node connection in this._connection)
            {
                if ((int)connection.PropertyBag[STATION_ID] == stationId)
                {
                    this.isRemove = true;
                    this.DelNodeForDiagram(connection);
                }
            }

            this._connection.RemoveAll(s => (int)s.PropertyBag[STATION_ID] == stationId);

            foreach (int lineId in Operator.GetAllLineId())
            {
                if (Operator.GetLineConnectionCount(lineId) == 0)
                {
                    HandleNoConnectionNetwork(lineId);
                }
            }

            this.topStationX -= removedWidth;

            float maxStationX = (topStationX > bottomStationX ? topStationX : bottomStationX);
            if ((maxStationX - DEFAULT_TOP_STATION_X) < NETWORK_MIN_SIZE)
            {
                middleLineWidth = NETWORK_MIN_SIZE;
            }
            else
            {
                middleLineWidth = maxStationX - DEFAULT_TOP_STATION_X;
            }

            if (Operator.GetNodeCount() > 1)
            {
                this.mainForm.EnabledProjectUpDownloader(true);
            }
            else
            {
                this.mainForm.EnabledProjectUpDownloader(false);
            }

            return true;
        }

        /// <summary>
        /// Removes a station and its connection lines from the view only, without touching the
        /// Operator, the line width or the main form.
        /// </summary>
        private bool DelStationForFilter(int stationId)
        {
            if (!this._stationMap.ContainsKey(stationId) )
            {
                return false;
            }

            Node removedStation = this._stationMap[stationId];

            this.isRemove = true;
            this.DelNodeForDiagram(removedStation);
            this._stationMap.Remove(stationId);

            foreach (Node connection in this._connection)
            {
                if ((int)connection.PropertyBag[STATION_ID] == stationId)
                {
                    this.isRemove = true;
                    this.DelNodeForDiagram(connection);
                }
            }

            this._connection.RemoveAll(s => (int)s.PropertyBag[STATION_ID] == stationId);
            return true;
        }

        /// <summary>
        /// Shifts the placeholder before drawing a new line: the dash line in the slot given by the
        /// line count is removed, and one is added in the next slot while the count is from 2 up to
        /// 15. With a count of 3, dashLine3 goes and dashLine4 is added. The line also gets the
        /// default name "Network_" plus its id.
        /// </summary>
        public Node AddNetwork(int networkId)
        {
            DelDashline(Operator.GetLineCount());
            if (LINE_UPPER_BOUND > Operator.GetLineCount() && Operator.GetLineCount() >= DEFAULT_LINE_NUMBER)
            {
                AddDashLine(Operator.GetLineCount() + 1);
            }
            ProjectInfo.IsOperated = true;
            Operator.SetLineName(networkId, "Network_" + networkId);
            LineInfo lineInfo = Operator.GetLine(networkId);
            return AddNetwork_View(lineInfo);
        }

        /// <summary>
        /// Moves the placeholder up a slot as a line goes: with a count of 2 or more the dash line
        /// at count+1 is removed, and one is always added at the count. With a count of 2,
        /// dashLine3 goes and dashLine2 is added.
        /// </summary>
        private bool DelNetwork(int networkId)
        {
            if (!_networkMap.ContainsKey(networkId))
            {
                return false;
            }
            if (Operator.GetLineCount() >= DEFAULT_LINE_NUMBER)
            {
                DelDashline(Operator.GetLineCount() + 1);
            }
            AddDashLine(Operator.GetLineCount());
            ProjectInfo.IsOperated = true;
            Node removeNetwork = _networkMap[networkId];
            this.isRemove = true;
            this.DelNodeForDiagram(removeNetwork);
            _networkMap.Remove(networkId);
            return true;
        }

        private Node AddDashLine(int locationNo)
        {
            return AddDashLine_View(locationNo);
        }

        private bool DelDashline(int locationNo)
        {
            Node temp = this._dashNetwork.Find(s => s.Name.Contains("dashLine" + locationNo));
            if (temp == null)
            {
                return false;
            }
            this.isRemove = true;
            _dashNetwork.Remove(temp);
            this.DelNodeForDiagram(temp);
            return true;
        }

        public Node AddConnection(int networkId, int stationId, EIPBuilder.NetworkNode.ModuleType moduleType, int portIdx, bool isRightModule = false, int slotIdx = -1)
        {
            ProjectInfo.IsOperated = true;
            return AddConnectionLine_View(networkId, stationId, moduleType, portIdx, isRightModule, slotIdx);
        }

        /// <summary>
        /// Removes the connection node matching all six identity values and frees its port
        /// (PORT_USE false, NETWORK_ID -1) so a new drag can start from it; returns false when no
        /// node matches.
        /// </summary>
        public bool DelConnection(int networkId, int stationId, EIPBuilder.NetworkNode.ModuleType moduleType, int portIdx, bool isRightModule = false, int slotIdx = -1)
        {
            if (!_connection.Exists(c => (int)c.PropertyBag[STATION_ID] == stationId &&
                                                              (int)c.PropertyBag[NETWORK_ID] == networkId &&
                                                              (EIPBuilder.NetworkNode.ModuleType)c.PropertyBag[MODULE_TYPE] == moduleType &&
                                                              (bool)c.PropertyBag[IS_RIGHT_MODULE] == isRightModule &&
                                                              (int)c.PropertyBag[SLOT_IDX] == slotIdx &&
                                                              (int)c.PropertyBag[PORT_IDX] == portIdx
                                                              ))
            {
                return false;
            }

            Node removedConnection = _connection.Find(c => (int)c.PropertyBag[STATION_ID] == stationId &&
                                                           (int)c.PropertyBag[NETWORK_ID] == networkId &&
                                                           (EIPBuilder.NetworkNode.ModuleType)c.PropertyBag[MODULE_TYPE] == moduleType &&
                                                           (bool)c.PropertyBag[IS_RIGHT_MODULE] == isRightModule &&
                                                           (int)c.PropertyBag[SLOT_IDX] == slotIdx &&
                                                           (int)c.PropertyBag[PORT_IDX] == portIdx
                                                          );
            ProjectInfo.IsOperated = true;
            Group station = _stationMap[stationId] as Group;
            Group module = null;
            if (moduleType == NetworkNode.ModuleType.CPU)
            {
                module = ((station.Nodes.FindNodeByName("cpuModule"))) as Group;
            }
            else if (moduleType == NetworkNode.ModuleType.NORMAL && !isRightModule)
            {
                module = ((station.Nodes.FindNodeByName("leftModule" + slotIdx))) as Group;
            }
            else if (moduleType == NetworkNode.ModuleType.NORMAL && isRightModule)
            {
                module = ((station.Nodes.FindNodeByName("rightModule" + slotIdx))) as Group;
            }
            Node port = module.Nodes.FindNodeByName("Port" + portIdx);
            (port as Node).PropertyBag[PORT_USE] = false;
            (port as Node).PropertyBag[NETWORK_ID] = -1;
            this.isRemove = true;
            this.DelNodeForDiagram(removedConnection);
            _connection.Remove(removedConnection);
            return true;
        }

        #endregion

        /// <summary>
        /// Asks for confirmation, listing the slaves that removing the station would affect. On Yes
        /// it closes the station's coupler diagram and removes its CPU module through the coupler
        /// operator; once one node or fewer remains, the product list is reset.
        /// </summary>
        public bool DeleteStationDialog()
        {
            string msg = MultiLanguage.GetString("ECATMsg", "DeleteSlaveMessage");
            string str_confirm = MultiLanguage.GetString("Common", "CONFIRM");

            ECATBuilder.EcatCouplerOperator creator = new ECATBuilder.EcatCouplerOperator(ProjectInfo.GetOperator() as NetworkNode.ECATOperator );

            int stationId = (int)(selectStation.PropertyBag[STATION_ID]);
            string moduleInfos = creator.GetAllConnectedSlaveWhenRemoveNode(stationId, true, false, false);

            const string lineFeed = "\n\n";

            if (DevExpress.XtraEditors.XtraMessageBox.Show(msg + lineFeed
                                      + moduleInfos
                , str_confirm, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
            {
                stationId = (int)(selectStation.PropertyBag[STATION_ID]);

                diagram1.Controller.SelectionList.Clear();
                diagram1.Controller.SelectionList.Add(selectStation);

                selectStation = null;
                Operator = ProjectInfo.GetOperator();
                // A CPU module that is not a ModuleECAT ends the delete with false before anything
                // is removed.
                ECATBuilder.ModuleECAT cpuModule = Operator.GetCpuModule(stationId).ModuleBase as ECATBuilder.ModuleECAT;
                if (cpuModule == null)
                {
                    return false;
                }

                mainForm.CloseCouplerDiagram(cpuModule);

                creator.RemoveSpecifiedModule(stationId, EIPBuilder.NetworkNode.ModuleInfo.CPU_MOUDLE_ID, true);
                if (Operator.GetAllNodeId().Count <= 1)
                {
                    mainForm.GetProdListForm().RefreshProductList("YY", 477, true);
                    mainForm.GetProdListForm().SetCurrectInfoDefault();
                }
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Sets the document size from the layout: the width is the wider row cursor plus 10, at
        /// least the control's width and at least 680; the height is 280 plus the tallest bottom
        /// station, at least the control's height. With cursors at 380 and 900 the width is 910.
        /// </summary>
        private void ResizeDiagram()
        {
            if (this.diagram1.InvokeRequired)
            {
                ResizeDiagramCallBack cb = new ResizeDiagramCallBack(this.ResizeDiagram);
                this.Invoke(cb);
            }
            else
            {
                float width = (topStationX > bottomStationX ? topStationX + 10f : bottomStationX + 10f);
                float height = bottomStationY + bottomStationMaxHeight;
                if (width < diagram1.Size.Width)
                {
                    width = diagram1.Size.Width;
                }
                if (width < 680f)
                {
                    width = 680f;
                }
                if (height < diagram1.Size.Height)
                {
                    height = diagram1.Size.Height;
                }
                diagram1.Model.DocumentSize = new PageSize(width, height);
            }
        }

        /// <summary>
        /// Delete is enabled only for a draggable station, and the menu is shown only for stations
        /// that are not the master.
        /// </summary>
        private void ShowNodeContextMenu(MouseEventArgs e, bool isFromPort)
        {
            int stationId = (int)(this.selectStation.PropertyBag[STATION_ID]);

            NodeInfo node = Operator.GetNode(stationId);

            if (null != this.selectStation)
            {
                this.deleteTheStationToolStripMenuItem.Enabled = node.IsDrag;

            }

            if (!node.IsMaster)
            {
                contextMenuStrip1.Show(this.diagram1, new Point(e.X, e.Y));
            }
            this.diagram1.Refresh();
        }

        /// <summary>
        /// Picks a module image: without a description file it is unknown.png from the product icon
        /// folder; with one, it is the PNG of the same base name in the project's ECAT image
        /// folder, so a description file named "Drive01.xml" gives "Drive01.png" there.
        /// </summary>
        public string GetImagePath(NetworkNode.ModuleInfo moduleInfo)
        {
            string desc_filePath = moduleInfo.DescFilePath;
            string imagePath = EIPBuilder.Utility.ProjectInfo.GetProdNetIconPath() + "unknown.png";

            if (!String.IsNullOrEmpty(desc_filePath))
            {
                string tmpPrefix = System.IO.Path.GetFileNameWithoutExtension(desc_filePath);

                imagePath = EIPBuilder.Utility.ProjectInfo.EcatProjectPath + @"\ENIBuilder\EtherCATImage\" + tmpPrefix + ".png";
            
                // if .png file doesn't be found, replaced it by unknown.png
                if (!System.IO.File.Exists(imagePath))
                {
                    imagePath = EIPBuilder.Utility.ProjectInfo.EcatProjectPath + @"\ENIBuilder\EtherCATImage\" + @"unknown.png";
                }

                return imagePath;                
            }

            return imagePath;
        }

        /// <summary>
        /// True when any part of the node's bounding box lies inside the visible client area,
        /// compared against the diagram's origin; false for null.
        /// </summary>
        private bool IsVisibleRightNow(Node node)
        {
            if (node == null) return false;
            if ((node.BoundingRectangle.Right < this.diagram1.Origin.X) ||
                (node.BoundingRectangle.Bottom < this.diagram1.Origin.Y) ||
                (node.BoundingRectangle.Left - this.diagram1.Origin.X > this.diagram1.ClientRectangle.Width) ||
                (node.BoundingRectangle.Top - this.diagram1.Origin.Y > this.diagram1.ClientRectangle.Height))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the InputBox for a text node, with CheckRename as its validator, and applies the
        /// result according to the node's name prefix.
        /// </summary>
        private void RenameNode(TextNode node)
        {
            if (node == null)
            {
                return;
            }

            this.renameNode = node;

            this.renameNode = node;
            if (((node as Node).Name).StartsWith("tnModule"))
            {
                Node parent = (node as Node).Parent as Node;
                int stationId = (int)parent.PropertyBag[STATION_ID];
                NetworkNode.ModuleType modType = (NetworkNode.ModuleType)parent.PropertyBag[MODULE_TYPE];
                int slotIdx = (int)parent.PropertyBag[SLOT_IDX];
                bool isRight = (bool)parent.PropertyBag[IS_RIGHT_MODULE];

                string newName = node.Text;
                string strRename = MultiLanguage.GetString("NWForm", "RENAME");
                string instruction = MultiLanguage.GetString("NWForm", "INSERT_NEW_NAME");
                InputBox inputBox = new InputBox(strRename, instruction, ref newName, new InputBox.InputBoxValidation(this.CheckRename));
                if (inputBox.DialogResult == DialogResult.OK)
                {
                    NetworkNode.ModuleInfo md = null;
                    if (modType == NetworkNode.ModuleType.CPU)
                    {
                        md = Operator.GetCpuModule(stationId);
                    }
                    else
                    {
                        md = Operator.GetModule2(stationId, isRight, slotIdx, modType);
                        if (!newName.Equals(md.Name))
                        {
                            string str = MultiLanguage.GetString("NWForm", "USE_DEFAULT_MODULE_NAME");
                            string strCon = MultiLanguage.GetString("Common", "CONFIRM");
                            if (DevExpress.XtraEditors.XtraMessageBox.Show(str, strCon, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                            {
                                if (isRight)
                                {
                                    newName = "Right_" + md.Rack.ToString() + "_" + md.Slot.ToString();
                                }
                                else
                                {
                                    newName = "Left_" + md.Rack.ToString() + "_" + md.Slot.ToString();
                                }
                            }
                            else
                            {
                                return;
                            }
                        }
                    }
                }
            }
            else if (((node as Node).Name).StartsWith("tnComment"))
            {
                // The remark is snapshotted for undo before the change, and a second snapshot is
                // pushed only when SetNodeRemark reports success.
                string newRemark = node.Text;
                string strComment = MultiLanguage.GetString("NWForm", "COMMENT");
                string strContent = MultiLanguage.GetString("NWForm", "COMMENT_CONTENT");
                InputBox inputBox = new InputBox(strComment, strContent, ref newRemark, new InputBox.InputBoxValidation(this.CheckRename));
                if (inputBox.DialogResult == DialogResult.OK)
                {
                    int stationId = (int)(node.Parent as Node).PropertyBag[STATION_ID];
                    ECATBuilder.EcatUtility.UndoRedoMemonto.Push(Operator.GetNetwork(), stationId, EIPBuilder.NetworkNode.ModuleInfo.CPU_MOUDLE_ID, true, true);
                    if (Operator.SetNodeRemark(stationId, newRemark))
                    {
                        ECATBuilder.EcatUtility.UndoRedoMemonto.Push(Operator.GetNetwork(), stationId, EIPBuilder.NetworkNode.ModuleInfo.CPU_MOUDLE_ID, true, false);
                    }
                }
            }
            else if (((node as Node).Name).StartsWith("tnNetwork"))
            {
                // The network id is read from the parent of the title node, which is the network
                // group.
                int networkId = (int)(node.Parent as Node).PropertyBag[NETWORK_ID];

                LineInfo networkInfo = Operator.GetLine(networkId);
                string newNetworkName = node.Text;
                string strRename = MultiLanguage.GetString("NWForm", "RENAME");
                string instruction = MultiLanguage.GetString("NWForm", "INSERT_NEW_NAME");
                InputBox inputBox = new InputBox(strRename, instruction, ref newNetworkName, new InputBox.InputBoxValidation(this.CheckRename));
                if (inputBox.DialogResult == DialogResult.OK)
                {
                    // A name that differs from the current one leads to a question: Yes stores the
                    // default "Network_" plus the id, No leaves the name unchanged.
                    if (!newNetworkName.Equals(networkInfo.Name))
                    {
                        string str = MultiLanguage.GetString("NWForm", "USE_DEFAULT_NETWORK_NAME");
                        string strCon = MultiLanguage.GetString("Common", "CONFIRM");
                        if (DevExpress.XtraEditors.XtraMessageBox.Show(str, strCon, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
                        {
                            newNetworkName = "Network_" + networkInfo.Id.ToString();
                        }
                        else
                        {
                            return;
                        }
                    }
                    Operator.SetLineName(networkId, newNetworkName);
                }
            }

            this.renameNode = null;
        }

        /// <summary>
        /// Validation callback for the InputBox: an empty string accepts the text, and any other
        /// string is the message shown. Comments and network names longer than 30 characters are
        /// refused; module names and anything while no rename is in progress are accepted.
        /// </summary>
        public String CheckRename(string newName)
        {
            if (null == renameNode)
            {
                return "";
            }

            if (renameNode.Name.StartsWith("tnModule"))
            {
                Node parent = renameNode.Parent as Node;
                int stationId = (int)parent.PropertyBag[STATION_ID];
                NetworkNode.ModuleType modType = (NetworkNode.ModuleType)parent.PropertyBag[MODULE_TYPE];
                int slotIdx = (int)parent.PropertyBag[SLOT_IDX];
                bool isRight = (bool)parent.PropertyBag[IS_RIGHT_MODULE];
                NetworkNode.ModuleInfo md = null;
                if (modType == NetworkNode.ModuleType.CPU)
                {
                    md = Operator.GetCpuModule(stationId);
                    return "";
                }
                else if (modType == NetworkNode.ModuleType.NORMAL)
                {
                    md = Operator.GetModule2(stationId, isRight, slotIdx, modType);
                    return "";
                }
            }
            else if (renameNode.Name.StartsWith("tnComment"))
            {
                if (newName.Length > 30)
                {
                    return MultiLanguage.GetString("NWForm", "MAX_LENGTH");
                }
            }
            else if (renameNode.Name.StartsWith("tnNetwork"))
            {
                int networkId = (int)(renameNode.Parent as Node).PropertyBag[NETWORK_ID];
                LineInfo networkInfo = Operator.GetLine(networkId);
                if (newName.Length > 30)
                {
                    return MultiLanguage.GetString("NWForm", "MAX_LENGTH");
                }

                return "";
            }
            return "";
        }

        /// <summary>
        /// Returns the live collections, not copies, so callers see and change the same nodes this
        /// form works with.
        /// </summary>
        public Dictionary<int, Node> GetStationMap()
        {
            return _stationMap;
        }

        public List<Node> GetConnectionList()
        {
            return _connection;
        }

        /// <summary>
        /// Both selectors return false for an unknown id and leave the selection unchanged.
        /// </summary>
        public bool SelectStation(int nodeId)
        {
            if (!_stationMap.ContainsKey(nodeId))
            {
                return false;
            }

            Node station = _stationMap[nodeId];
            diagram1.Controller.SelectionList.Clear();
            diagram1.Controller.SelectionList.Add(station);

            return true;
        }

        public bool SelectNetworkLine(int networkId)
        {
            if (!_networkMap.ContainsKey(networkId))
            {
                return false;
            }

            Node line = ((_networkMap[networkId] as Group).Nodes.FindNodeByName("networkLine")) as Node;
            diagram1.Controller.SelectionList.Clear();
            diagram1.Controller.SelectionList.Add(line);

            return true;
        }

        #region  Diagram Zone

        private delegate void AddNodeCallBack(Node node);
        /// <summary>
        /// Model changes are sent to the UI thread with Invoke when called from another thread.
        /// </summary>
        public void AddNodeForDiagram(Node node)
        {
            if (diagram1.InvokeRequired)
            {
                AddNodeCallBack cb = new AddNodeCallBack(this.AddNodeForDiagram);
                this.Invoke(cb, new Object[] { node });
            }
            else
            {
                this.diagram1.Model.AppendChild(node);
            }
        }

        public void InsertNodeForDiagram(Node node, Node beforeNode)
        {
            if (diagram1.InvokeRequired)
            {
                this.Invoke(new Action(() => this.InsertNodeForDiagram(node, beforeNode)));
            }
            else
            {
                // Inserts the node just after beforeNode, or at beforeNode's own index when it is
                // the last child. With beforeNode at index 2 of 5 the node goes to index 3; at
                // index 4 of 5 it goes to index 4. An unknown beforeNode adds nothing.
                int idx = this.diagram1.Model.GetChildIndex(beforeNode);
                if (idx == -1)
                {
                    return;
                }

                if (idx < (this.diagram1.Model.ChildCount - 1))
                {
                    idx += 1;
                }
                this.diagram1.Model.InsertChild(node, idx);
            }
        }

        private delegate void DelNodeCallBack(Node node);
        public void DelNodeForDiagram(Node node)
        {
            if (diagram1.InvokeRequired)
            {
                DelNodeCallBack cb = new DelNodeCallBack(this.DelNodeForDiagram);
                this.Invoke(cb, new object[] { node });
            }
            else
            {
                // The selection is cleared and isRemove set just before removal so
                // EventSink_NodeCollectionChanging lets this removal through.
                this.diagram1.Controller.SelectionList.Clear();
                this.isRemove = true;
                this.diagram1.Model.Nodes.Remove(node);
            }
        }

        public Image CaptureDiagram()
        {
            return diagram1.ExportDiagramAsImage(true);
        }

        #endregion

        #region Tool Operations

        /// <summary>
        /// Selects a station, scrolls it into view and records it as the last and current
        /// selection, so later clicks and the Delete key act on it.
        /// </summary>
        public void LocationNode(int nodeId)
        {
            if (!_stationMap.ContainsKey(nodeId))
            {
                return;
            }

            Node station = _stationMap[nodeId];
            diagram1.Model.BeginUpdate();
            {
                diagram1.Controller.SelectionList.Clear();
                diagram1.Controller.SelectionList.Add(station);
                this._lastSelectNode = station;

                this.diagram1.Controller.View.ScrollToInvisibleNode(station.Name, Positions.TopCenter);
            }
            diagram1.Model.EndUpdate();

            selectStation = station;
        }

        public void ResetLayout()
        {
            this.diagram1.VScrollBar.Value = (int)DEFAULT_TOP_STATION_Y;
        }

        /// <summary>
        /// Points the product list and project tree at the selected station's CPU module; it needs
        /// selectStation to be set.
        /// </summary>
        private void UpdateFocusInfo()
        {
            int stationId = (int)(this.selectStation.PropertyBag[STATION_ID]);
            this.mainForm.GetProdListForm().SetCurrectInfo(stationId, true, ModuleInfo.CPU_MOUDLE_ID);
            this.mainForm.GetProdListForm().SetCurrectSelectedText("");
            this.mainForm.GetProjTreeForm().ClickedSelectedNode(stationId);
        }
        #endregion
        delegate void RefreshViewCallBack(bool refreshStation, bool refreshNetwork, bool refreshConnection);
        delegate void ResizeDiagramCallBack();
        delegate void UpdateLEDCallBack();

        private void PasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.mainForm.GetProjTreeForm().PasteSlave();
        }

        private void CopyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            this.mainForm.GetProjTreeForm().CopySlave();
        }

        /// <summary>
        /// Paste is enabled only when a device was copied, it is still in the product list (name
        /// compared without case), its module still exists in the Operator, and its physics string
        /// is not blank and passes CheckPhysicsCascade.
        /// </summary>
        private void contextMenuStrip1_Opening(object sender, CancelEventArgs e)
        {
            if (ECATBuilder.EcatUtility.CopyDeviceState == null || 
                string.IsNullOrWhiteSpace(ECATBuilder.EcatUtility.CopyDeviceState.DeviceName)
               )
            {
                this.PasteToolStripMenuItem.Enabled = false;

                return;
            }

            // check the copied device is still in the product list
            var resultNode = this.mainForm.GetProdListForm().GetProductList().FlattenTree().FirstOrDefault(n =>
                string.Equals(n.Name,  ECATBuilder.EcatUtility.CopyDeviceState.DeviceName, StringComparison.InvariantCultureIgnoreCase));
            if( null ==  resultNode )
            {
                this.PasteToolStripMenuItem.Enabled = false;
                return;
            }

            NetworkNode.ECATOperator ecatOperator = ProjectInfo.GetOperator() as NetworkNode.ECATOperator;
            ECATBuilder.EcatCouplerOperator ecatCouplerCreator = new ECATBuilder.EcatCouplerOperator( ecatOperator);

            NetworkNode.ModuleInfo moduleInfo = ecatOperator.GetModuleInfo(
               ECATBuilder.EcatUtility.CopyDeviceState.NodeId,
               ECATBuilder.EcatUtility.CopyDeviceState.ModuleId,
               ECATBuilder.EcatUtility.CopyDeviceState.IsRight
               );
            if ( null == moduleInfo )
            {
                this.PasteToolStripMenuItem.Enabled = false;
                return;
            }

            ECATBuilder.ModuleECAT moduleECAT = moduleInfo.ModuleBase as ECATBuilder.ModuleECAT;
            if  (string.IsNullOrWhiteSpace(moduleECAT.Device.Physics) ||
                ! ECATBuilder.EcatUtility.CheckPhysicsCascade(moduleECAT.Device.Physics))
            {
                this.PasteToolStripMenuItem.Enabled = false;
                return;                
            }

            this.PasteToolStripMenuItem.Enabled = true;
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
        /// Creates the diagram control, model, culture manager and context menu, and hooks the
        /// mouse, key, drag, menu and form handlers; InitForm adds the model event sinks later.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Syncfusion.Windows.Forms.Diagram.Binding binding1 = new Syncfusion.Windows.Forms.Diagram.Binding();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NetworkDiagram));
            this.diagram1 = new Syncfusion.Windows.Forms.Diagram.Controls.Diagram(this.components);
            this.model1 = new Syncfusion.Windows.Forms.Diagram.Model(this.components);
            this.cultureManager1 = new Infralution.Localization.CultureManager(this.components);
            this.contextMenuStrip1 = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteTheStationToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.copyToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PasteToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.diagram1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.model1)).BeginInit();
            this.contextMenuStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // diagram1
            // 
            binding1.DefaultConnector = null;
            binding1.DefaultNode = null;
            binding1.Diagram = this.diagram1;
            binding1.Id = null;
            binding1.Label = null;
            binding1.ParentId = null;
            this.diagram1.Binding = binding1;
            this.diagram1.Controller.Constraint = Syncfusion.Windows.Forms.Diagram.Constraints.PageBounds;
            this.diagram1.Controller.PasteOffset = new System.Drawing.SizeF(10F, 10F);
            resources.ApplyResources(this.diagram1, "diagram1");
            this.diagram1.LayoutManager = null;
            this.diagram1.Model = this.model1;
            this.diagram1.Name = "diagram1";
            this.diagram1.ScrollVirtualBounds = ((System.Drawing.RectangleF)(resources.GetObject("diagram1.ScrollVirtualBounds")));
            this.diagram1.SmartSizeBox = false;
            this.diagram1.View.ClientRectangle = new System.Drawing.Rectangle(0, 0, 0, 0);
            this.diagram1.View.Controller = this.diagram1.Controller;
            this.diagram1.View.Grid.MinPixelSpacing = 4F;
            this.diagram1.View.ScrollVirtualBounds = ((System.Drawing.RectangleF)(resources.GetObject("resource.ScrollVirtualBounds")));
            this.diagram1.View.ZoomType = Syncfusion.Windows.Forms.Diagram.ZoomType.Center;
            this.diagram1.DragDrop += new System.Windows.Forms.DragEventHandler(this.diagram1_DragDrop);
            this.diagram1.KeyDown += new System.Windows.Forms.KeyEventHandler(this.diagram1_KeyDown);
            this.diagram1.KeyUp += new System.Windows.Forms.KeyEventHandler(this.diagram1_KeyUp);
            this.diagram1.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.diagram1_MouseDoubleClick);
            this.diagram1.MouseDown += new System.Windows.Forms.MouseEventHandler(this.diagram1_MouseDown);
            this.diagram1.MouseMove += new System.Windows.Forms.MouseEventHandler(this.diagram1_MouseMove);
            this.diagram1.MouseUp += new System.Windows.Forms.MouseEventHandler(this.diagram1_MouseUp);
            // 
            // model1
            // 
            this.model1.AlignmentType = AlignmentType.None;
            this.model1.BackgroundStyle.PathBrushStyle = Syncfusion.Windows.Forms.Diagram.PathGradientBrushStyle.Rectangle;
            this.model1.DocumentScale.DisplayName = "No Scale";
            this.model1.DocumentScale.Height = 1F;
            this.model1.DocumentScale.Width = 1F;
            this.model1.DocumentSize.Height = 600F;
            this.model1.DocumentSize.Width = 800F;
            this.model1.LineStyle.DashPattern = null;
            this.model1.LineStyle.LineColor = System.Drawing.Color.Black;
            this.model1.LogicalSize = new System.Drawing.SizeF(800F, 600F);
            this.model1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 0);
            this.model1.ShadowStyle.Color = System.Drawing.Color.FromArgb(128, 105, 105, 105);
            this.model1.ShadowStyle.ForeColor = System.Drawing.Color.FromArgb(128, 105, 105, 105);
            // 
            // cultureManager1
            // 
            this.cultureManager1.ManagedControl = this;
            this.cultureManager1.UICultureChanged += new Infralution.Localization.CultureManager.CultureChangedHandler(this.cultureManager1_UICultureChanged);
            // 
            // contextMenuStrip1
            // 
            this.contextMenuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteTheStationToolStripMenuItem,
            this.copyToolStripMenuItem,
            this.PasteToolStripMenuItem});
            this.contextMenuStrip1.Name = "contextMenuStrip1";
            resources.ApplyResources(this.contextMenuStrip1, "contextMenuStrip1");
            this.contextMenuStrip1.Opening += new System.ComponentModel.CancelEventHandler(this.contextMenuStrip1_Opening);
            // 
            // deleteTheStationToolStripMenuItem
            // 
            this.deleteTheStationToolStripMenuItem.Name = "deleteTheStationToolStripMenuItem";
            resources.ApplyResources(this.deleteTheStationToolStripMenuItem, "deleteTheStationToolStripMenuItem");
            this.deleteTheStationToolStripMenuItem.Click += new System.EventHandler(this.deleteTheStationToolStripMenuItem_Click);
            // 
            // copyToolStripMenuItem
            // 
            this.copyToolStripMenuItem.Name = "copyToolStripMenuItem";
            resources.ApplyResources(this.copyToolStripMenuItem, "copyToolStripMenuItem");
            this.copyToolStripMenuItem.Click += new System.EventHandler(this.CopyToolStripMenuItem_Click);
            // 
            // PasteToolStripMenuItem
            // 
            this.PasteToolStripMenuItem.Name = "PasteToolStripMenuItem";
            resources.ApplyResources(this.PasteToolStripMenuItem, "PasteToolStripMenuItem");
            this.PasteToolStripMenuItem.Click += new System.EventHandler(this.PasteToolStripMenuItem_Click);
            // 
            // NetworkDiagram
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.diagram1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "NetworkDiagram";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NetworkDiagram_FormClosing);
            this.SizeChanged += new System.EventHandler(this.NetworkDiagram_SizeChanged);
            ((System.ComponentModel.ISupportInitialize)(this.diagram1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.model1)).EndInit();
            this.contextMenuStrip1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
