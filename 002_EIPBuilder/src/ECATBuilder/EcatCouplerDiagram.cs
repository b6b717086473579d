/*
 * Draws the slave modules of one network node as locked image nodes in a Syncfusion diagram and
 * keeps that picture in step with the project through static events on ECATOperator, filtering
 * each event by the node id held in the diagram operator. InitForm must run before Register,
 * because every event handler reads _op. Clicks, keys and context-menu commands are not handled
 * here but passed to the main form's project tree and product list, which drive the selection and
 * the bottom tab. The last selected node is remembered so a click on empty canvas does not leave
 * the diagram without a selection. ImageNode wraps a bitmap scaled so its longer side is 100
 * pixels, plus a caption below it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Delta.PLC.Common.Logger;
using Syncfusion.Windows.Forms.Diagram;
using Syncfusion.Windows.Forms.Diagram.Controls;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using ECATBuilder.EventClass;
using EIPBuilder.EIP;
using DevExpress.XtraEditors;
using ECATBuilder.ECAT.Extension;

namespace ECATBuilder
{
    public partial class EcatCouplerDiagram : DevExpress.XtraEditors.XtraForm
    {
        private MainForm _mainForm;
        /// <summary>
        /// Created in InitForm and never replaced; the parameterless constructor leaves it null,
        /// and only Redraw guards against that.
        /// </summary>
        private EcatCouplerDiagramOperator _op;
        /// <summary>
        /// Node to restore in diagram_MouseUp when a left click empties the selection; set on mouse
        /// down and whenever a node is highlighted.
        /// </summary>
        private Node _lastSelectNode;
        private EcatCouplerForm _ecatCouplerForm;
        /// <summary>
        /// Looked up again on every access, so it follows whichever operator ProjectInfo currently
        /// holds; the as-cast yields null if that operator is not an ECATOperator.
        /// </summary>
        private ECATOperator EcatOperator
        {
            get { return ProjectInfo.GetOperator() as ECATOperator; }
        }

        /// <summary>
        /// Only builds the controls; no operator, main form or event subscription exists until the
        /// other constructor's steps run.
        /// </summary>
        public EcatCouplerDiagram()
        {
            InitializeComponent();
        }

        public EcatCouplerDiagram(MainForm mainForm, EcatCouplerForm ecatCouplerForm, ModuleECAT moduleEcat)
            : this()
        {
            _mainForm = mainForm;
            _lastSelectNode = null;
            _ecatCouplerForm = ecatCouplerForm;
            // InitForm comes before Register so that _op exists before any static event can reach
            // a handler.
            InitForm(moduleEcat);
            Register();
        }

        public System.Drawing.Image CaptureDiagram()
        {
            Diagram dig = this.diagram;
            Image image = dig.ExportDiagramAsImage(true);
            return (image);
        }


        #region 方法
        /// <summary>
        /// The events are static, so this form stays reachable from them until UnRegister runs;
        /// each extra call adds another subscription and makes every handler run once more per
        /// event.
        /// </summary>
        public void Register()
        {
            ECATOperator.AddEbusEvent += diagram_AddEbusNode;
            ECATOperator.InsertAfterEbusEvent += diagram_InsertAfterEbusNode;
            ECATOperator.RemoveEbusEvent += diagram_RemoveEbusNode;
            ECATOperator.ModifyStationAddressEvent += diagram_ModifyStationAddressNode;
        }

        public void UnRegister()
        {
            ECATOperator.AddEbusEvent -= diagram_AddEbusNode;
            ECATOperator.InsertAfterEbusEvent -= diagram_InsertAfterEbusNode;
            ECATOperator.RemoveEbusEvent -= diagram_RemoveEbusNode;
            ECATOperator.ModifyStationAddressEvent -= diagram_ModifyStationAddressNode;
        }

        public void Redraw()
        {
            if (_op != null)
            {
                _op.Redraw();
            }
        }

        /// <summary>
        /// Resolves the node id from the module, builds the operator that owns the image nodes,
        /// draws them, then selects the CPU node and shows its tab.
        /// </summary>
        public void InitForm(ModuleECAT moduleEcat)
        {
            _lastSelectNode = null;

            //畫面畫設定
            this.diagram.AutoScrolling = ScrollBars.Both;
            this.diagram.Controller.Guides.Enable = false;
            this.diagram.DefaultContextMenuEnabled = false;
            this.diagram.HScroll = true;
            this.diagram.VScroll = true;
            this.diagram.View.CustomHandleRenderer = new CustomHandleRenderer();
            this.diagram.View.BackgroundColor = Color.White;
            this.diagram.View.Grid.Visible = false;
            // The model's default line style has zero width.
            this.diagram.Model.LineStyle.LineWidth = 0;

            int nodeId = -1;
            int moduleId = -1;
            ECATBuilder.EcatUtility.GetNodeIdModuleIdFromModuleECAT(moduleEcat, out nodeId, out moduleId);
            // The node id given here becomes _op.NodeId, which every event handler compares
            // against to ignore events for other nodes.
            _op = new EcatCouplerDiagramOperator(this.diagram, nodeId);
            _op.Redraw();

            //the first node is cpu, show it when render link in left tree
            HighlightSelectedNode(ModuleInfo.CPU_MOUDLE_ID);
            //drow bottom of EcatCouplerForm
            ShowSlaveTab(ModuleInfo.CPU_MOUDLE_ID);
        }

        /// <summary>
        /// Show devece form of slave
        /// </summary>
        /// <param name="moduleId"></param>
        /// <returns>false : no module id in table</returns>

        private bool ShowSlaveTab(int moduleId)
        {
            // Either lookup failing returns false before the product list or bottom tab is
            // touched, so those keep showing the previous module.
            ModuleInfo moduleInfo = EcatOperator.GetModuleInfo(_op.NodeId, moduleId, true);
            if (moduleInfo == null)
            {
                return false;
            }
            ModuleECAT moduleECAT = moduleInfo.ModuleBase as ModuleECAT;

            if (moduleECAT == null)
            {
                return false;
            }

            // The product list is told the current node and module and its selected text is
            // cleared before the coupler form switches its bottom tab to the same module.
            _mainForm.GetProdListForm().SetCurrectInfo(_op.NodeId, true, moduleId);//pt list form
            _mainForm.GetProdListForm().SetCurrectSelectedText("");         //pt list form
            _ecatCouplerForm.ShowBottomTab_Ecat(_op.NodeId, true, moduleId);//ecatcouplerform

            return true;
        }

        #endregion

        #region Event
        /// <summary>
        /// Node hover hooks are attached on load, so hovering only changes the cursor once the form
        /// has been shown.
        /// </summary>
        private void EcatCouplerDiagram_Load(object sender, EventArgs e)
        {
            this.diagram.EventSink.NodeMouseEnter += EventSink_NodeMouseEnter;
            this.diagram.EventSink.NodeMouseLeave += EventSink_NodeMouseLeave;
        }

        /// <summary>
        /// Adds the new module's image node to this node's diagram; events for other nodes return
        /// at once.
        /// </summary>
        private void diagram_AddEbusNode(object sender, EventClass.CouplerNetworkObserver.AddEbusEventArgs e)
        {
            if (e.NodeId != _op.NodeId)
                return;

            ModuleInfo moduleInfo = EcatOperator.GetModuleInfo(e.NodeId, e.ModuleId, true);
            if (moduleInfo == null)
            {
                Log.Write(Level.ERROR, "GetModuleFromOneSideList() fail");
                return;
            }

            // The node is added to the operator even while refresh is paused, so a later Redraw
            // still includes it.
            if (_op.Add(moduleInfo) == false)
            {
                Log.Write(Level.ERROR, "InsertAfter() fail");
                return;
            }

            //畫節點再畫線會影響布局效能,所以掛ImportEcatXML時不畫,等最後再畫
            if (EcatUtility.IsTempPauseRefreshBottomTab)
                return;

            _op.Redraw();
            ShowSlaveTab(e.ModuleId);
        }

        /// <summary>
        /// Insert a ebus node after specified module, and switch the ports
        /// Must reconstruct if module is added first and last, otherwise the drawing will be wrong
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void diagram_InsertAfterEbusNode(object sender, EventClass.CouplerNetworkObserver.InsertAfterEbusEventArgs e)
        {
            // Adds the source module's image node after the destination module, then redraws and
            // selects the source module as the user's current one.
            if (e.NodeId != _op.NodeId)
                return;

            ModuleInfo srcInfo = EcatOperator.GetModuleInfo(e.NodeId, e.SrcModuleId, true);
            if (srcInfo == null)
            {
                Log.Write(Level.ERROR, "GetModuleFromOneSideList() fail");
                return;
            }

            // The destination lookup is not null-checked here; the result is handed to InsertAfter
            // as it is.
            ModuleInfo dstInfo = EcatOperator.GetModuleInfo(e.NodeId, e.DstModuleId, true);
            if (_op.InsertAfter(srcInfo, dstInfo) == false)
            {
                Log.Write(Level.ERROR, "InsertAfter() fail");
                return;
            }

            //畫節點再畫線會影響布局效能,所以掛ImportEcatXML時不畫,等最後再畫
            if (EcatUtility.IsTempPauseRefreshBottomTab)
                return;

            _op.Redraw();
            // Highlighting comes after Redraw so the lookup by module id finds the freshly drawn
            // node.
            HighlightSelectedNode(e.SrcModuleId);
            ShowSlaveTab(e.SrcModuleId);
        }

        /// <summary>
        /// Remove a ebus node
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void diagram_RemoveEbusNode(object sender, EventClass.CouplerNetworkObserver.RemoveEbusEventArgs e)
        {
            // Unlike add and insert, removal has no check for paused refresh, so it redraws even
            // during an import, and it leaves the selection and bottom tab as they were.
            if (e.NodeId != _op.NodeId)
                return;

            // remove data in opreator        
            if (_op.Remove(e.ModuleId) == false)
            {
                Log.Write(Level.ERROR, "Remove() fail");
                return;
            }

            // redraw in UI Picture
            _op.Redraw();

        }

        /// <summary>
        /// The new station address is stored for any module of this node, but only the CPU module's
        /// coupler tab caption is changed to show it.
        /// </summary>
        private void diagram_ModifyStationAddressNode(object sender, EventClass.CouplerNetworkObserver.ModifyStationAddressEventArgs e)
        {
            if (e.NodeId != _op.NodeId)
                return;

            // modify station address in CouplerNode       
            _op.ModifySlaveAddress(e.ModuleId, e.StationAddress);

            // update station address in couple tab, if module is cpu
            if (e.ModuleId != ModuleInfo.CPU_MOUDLE_ID)
                return;

            ModuleInfo moduleInfo = EcatOperator.GetModuleInfo(e.NodeId, e.ModuleId, true);
            if (moduleInfo == null)
            {
                Log.Write(Level.ERROR, "GetModuleFromOneSideList() fail");
                return;
            }
            ModuleECAT moduleECAT = moduleInfo.ModuleBase as ModuleECAT;

            if (_mainForm.CouplerTabDictionary.ContainsKey(moduleECAT))
            {
                DevExpress.XtraBars.Docking2010.Views.BaseDocument currTabPage = _mainForm.CouplerTabDictionary[moduleECAT];
                // The caption is only assigned when the text differs, so an unchanged address does
                // not reset it.
                if (currTabPage.Caption != moduleECAT.StationAddress.ToString())
                {
                    currTabPage.Caption = moduleECAT.StationAddress.ToString();
                }
            }
        }

        private void EventSink_NodeMouseLeave(NodeMouseEventArgs evtArgs)
        {
            diagram.Controller.ActiveTool.ActionCursor = Cursors.Default;
        }

        /// <summary>
        /// Shows the arrow cursor while over a node, and NodeMouseLeave puts the default back.
        /// </summary>
        private void EventSink_NodeMouseEnter(NodeMouseEventArgs evtArgs)
        {
            diagram.Controller.ActiveTool.ActionCursor = Cursors.Arrow;
        }

        /// <summary>
        /// Left and right presses on an image node both report its module id to the project tree;
        /// presses on empty space or on other node types do nothing.
        /// </summary>
        private void diagram_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
            {
                ImageNode node = this.diagram.Controller.GetNodeUnderMouse(e.Location) as ImageNode;
                if (node != null)
                {
                    // The module id is read from the node's property bag and unboxed as int, so
                    // every image node must carry that entry as an int.
                    int moduleId = (int)(((Node)node).PropertyBag)[EcatCouplerDiagramOperator.MODULE_ID];

                    // Records the first selected node before the tree reacts to the click, so
                    // diagram_MouseUp can restore it.
                    if (((CollectionEx)this.diagram.Controller.SelectionList).Count > 0)
                    {
                        _lastSelectNode = (Node)this.diagram.Controller.SelectionList.First;
                    }

                    _mainForm.GetProjTreeForm().ClickedSelectedNode(_op.NodeId, moduleId);
                }
            }
        }

        private void diagram_MouseMove(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// Highlight selected node and scroll to visible, otherwise nothing to do
        /// </summary>
        /// <param name="moduleId"></param>
        public void HighlightSelectedNode(int moduleId)
        {
            // Ids with no drawn node return here and leave the current selection untouched;
            // otherwise the first node with a matching id is selected.
            if (_op.ImageNodeList.Exists(x => (int)((Node)x).PropertyBag[EcatCouplerDiagramOperator.MODULE_ID] == moduleId) == false)
                return;

            ImageNode lastSelectNode = _op.ImageNodeList.Find(x => (int)((Node)x).PropertyBag[EcatCouplerDiagramOperator.MODULE_ID] == moduleId);

            HighlightSelectedNode(lastSelectNode);
        }

        private void HighlightSelectedNode(ImageNode node)
        {
            // Nodes without a name are skipped because the scroll below finds the node by name.
            if (string.IsNullOrWhiteSpace(node.Name))
            {
                return;
            }

            // Clearing, selecting and scrolling happen inside one model update, so the selection
            // moves as a single step and exactly one node ends up selected.
            diagram.Model.BeginUpdate();
            this.diagram.Controller.SelectionList.Clear();
            this.diagram.Controller.SelectionList.Add(node);
            _lastSelectNode = node;
            this.diagram.Controller.View.ScrollToInvisibleNode(node.Name, Positions.TopLeft);
            diagram.Model.EndUpdate();
        }

        /// <summary>
        /// Takes the first selected node, selects its tree node, and lets the project tree run the
        /// delete dialog and focus handling.
        /// </summary>
        private void removeSlaveToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (((CollectionEx)this.diagram.Controller.SelectionList).Count == 0)
                return;

            ImageNode node = this.diagram.Controller.SelectionList.First as ImageNode;
            int moduleId = (int)((Node)node).PropertyBag[EcatCouplerDiagramOperator.MODULE_ID];
            TreeNode treeNode = _mainForm.GetProjTreeForm().ClickedSelectedNode(_op.NodeId, moduleId);
            _mainForm.GetProjTreeForm().DeleteStationDialogAndFocus(treeNode);
        }

        /// <summary>
        /// Asks for confirmation with localized text; on Yes removes the module through a coupler
        /// operator and returns true, on No changes nothing and returns false.
        /// </summary>
        private bool RemoveSlaveDialog(int nodeId, int moduleId)
        {
            string strRemoveSlave = Resource.Resx.MultiLanguage.GetString("ECATMsg", "DeleteSlaveMessage");
            string strRemoveSlaveTitle = Resource.Resx.MultiLanguage.GetString("Common", "CONFIRM");

            EcatCouplerOperator couplerOp = new EcatCouplerOperator(EcatOperator);

            // open a notice message box
            if (XtraMessageBox.Show(strRemoveSlave, strRemoveSlaveTitle, MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk) == DialogResult.Yes)
            {
                // decrease POU
                couplerOp.RemoveSpecifiedModule(nodeId, moduleId, true);

                //Decrease PT
                if (EcatOperator.GetAllNodeId().Count <= 1)
                {
                    _mainForm.GetProdListForm().RefreshProductList("YY", 477u, true);
                    _mainForm.GetProdListForm().SetCurrectInfoDefault();
                }

                return true;
            }

            return false;
        }

        private void ShowRemoveContextMenu(MouseEventArgs e)
        {
            // The menu opens at the cursor, with the coordinates taken relative to the diagram
            // control.
            contextMenuStrip.Show(this.diagram, new Point(e.X, e.Y));
        }

        /// <summary>
        /// A left release that leaves nothing selected reselects the remembered node; a right
        /// release over an image node selects it and opens the context menu, and over empty space
        /// does nothing.
        /// </summary>
        private void diagram_MouseUp(object sender, MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left && _lastSelectNode != null && ((CollectionEx)this.diagram.Controller.SelectionList).Count == 0)
            {
                this.diagram.Controller.SelectionList.Add(_lastSelectNode);
            }
            if (e.Button == MouseButtons.Right)
            {

                ImageNode node = this.diagram.Controller.GetNodeUnderMouse(e.Location) as ImageNode;
                if (node == null)
                    return;

                HighlightSelectedNode(node);
                ShowRemoveContextMenu(e);
            }
        }

        /// <summary>
        /// Up and Down hand focus to the project tree, so arrow-key navigation continues there.
        /// </summary>
        private void diagram_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down)
            {
                _mainForm.GetProjTreeForm().FocusProjectTree();
            }
        }

        private void copyToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Copy and paste are carried out by the project tree; whether Paste can be clicked is
            // decided in contextMenuStrip_Opening.
            _mainForm.GetProjTreeForm().CopySlave();
        }

        private void pasteToolStripMenuItem_Click(object sender, EventArgs e)
        {
            _mainForm.GetProjTreeForm().PasteSlave();
        }

        /// <summary>
        /// Paste is enabled only if every check passes: a copied device name exists, the product
        /// list has a node with that name ignoring case, the copied module is still in the project,
        /// and its device physics string is non-empty and passes CheckPhysicsCascade. The first
        /// failing check disables Paste and returns. The menu itself is never cancelled.
        /// </summary>
        private void contextMenuStrip_Opening(object sender, CancelEventArgs e)
        {
            if (EcatUtility.CopyDeviceState == null || string.IsNullOrWhiteSpace(EcatUtility.CopyDeviceState.DeviceName))
            {
                pasteToolStripMenuItem.Enabled = false;
                return;
            }
            //check cached module in product list
            TreeNode productNode = TreeViewExtension.FlattenTree(_mainForm.GetProdListForm().GetProductList())
                .FirstOrDefault(n => string.Equals(n.Name, EcatUtility.CopyDeviceState.DeviceName, StringComparison.InvariantCultureIgnoreCase));
            if (productNode == null)
            {
                pasteToolStripMenuItem.Enabled = false;
                return;
            }

            ECATOperator ecatOp = ProjectInfo.GetOperator() as ECATOperator;
            EcatCouplerOperator couplerOp = new EcatCouplerOperator(ecatOp);
            // The copied state's IsRight flag picks the module list that holds the copied module.
            ModuleInfo moduleInfo =  ecatOp.GetModuleInfo(EcatUtility.CopyDeviceState.NodeId, EcatUtility.CopyDeviceState.ModuleId, EcatUtility.CopyDeviceState.IsRight);
            if (moduleInfo== null)
            {
                pasteToolStripMenuItem.Enabled = false;
                return;
            }
            ModuleECAT module = moduleInfo.ModuleBase as ModuleECAT;

            if (string.IsNullOrWhiteSpace(module.Device.Physics))
            {
                pasteToolStripMenuItem.Enabled = false;
                return;
            }
            if (EcatUtility.CheckPhysicsCascade(module.Device.Physics) == false)
            {
                pasteToolStripMenuItem.Enabled = false;
                return;
            }
            pasteToolStripMenuItem.Enabled = true;
        }
        #endregion
    }


    /// <summary>
    /// One slave's picture in the diagram: a group whose bitmap child sits on the left and whose
    /// caption sits below it.
    /// </summary>
    public class ImageNode : Group
    {
        #region 屬性
        /// <summary>
        /// Width of the scaled bitmap; it stays 0 until SetImage has run.
        /// </summary>
        public float Width { get; private set; }
        #endregion

        public ImageNode()
        {
            // The constructor turns off resizing, moving, rotating and deleting, so users can
            // select nodes but not rearrange them.
            this.GroupNodePosition = GroupNodePositions.Left;
            //暫時鎖定
            this.EditStyle.AllowChangeHeight = false;
            this.EditStyle.AllowChangeWidth = false;
            this.EditStyle.AllowMoveX = false;
            this.EditStyle.AllowMoveY = false;
            this.EditStyle.AllowRotate = false;
            this.EditStyle.HidePinPoint = true;
            this.EditStyle.HideRotationHandle = true;
            this.EnableCentralPort = false;
            this.EditStyle.AllowDelete = false;
        }

        /// <summary>
        /// Each call appends another bitmap child, so calling it twice on one node gives two
        /// images.
        /// </summary>
        public void SetImage(string imagePath)
        {
            //scale to fit
            BitmapNode bmpNode = new BitmapNode(imagePath);
            MeasureUnits measureUnit = MeasureUnits.Pixel;
            SizeF bmpSize = bmpNode.GetSize(measureUnit);
            // Keeps the aspect ratio while setting the longer side to exactly 100 pixels; see
            // GetRatioSize.
            bmpSize = GetRatioSize(bmpSize.Height, bmpSize.Width, 100);//最大邊長設定定100pixel
            bmpNode.SetSize(bmpSize, measureUnit);
            Width = bmpSize.Width;

            bmpNode.EditStyle.AllowSelect = false;
            bmpNode.EditStyle.AllowChangeHeight = false;
            bmpNode.EditStyle.AllowChangeWidth = false;
            bmpNode.EditStyle.AllowMoveX = false;
            bmpNode.EditStyle.AllowMoveY = false;
            bmpNode.EditStyle.AllowRotate = false;
            bmpNode.EditStyle.HidePinPoint = true;
            bmpNode.EditStyle.HideRotationHandle = true;
            bmpNode.EnableCentralPort = false;
            // The bitmap child gets an empty read-only label so it shows no editable text of its
            // own.
            var imageLabel = new Syncfusion.Windows.Forms.Diagram.Label();
            imageLabel.ReadOnly = true;
            bmpNode.Labels.Add(imageLabel);
            this.AppendChild(bmpNode);
        }

        public void SetLabel(string text)
        {
            Syncfusion.Windows.Forms.Diagram.Label label = new Syncfusion.Windows.Forms.Diagram.Label();
            // The leading newline puts one blank line between the node's bottom edge and the text.
            label.Text = '\n' + text;
            label.FontStyle.Family = "Arial";
            label.Position = Position.Bottom;
            label.FontColorStyle.Color = Color.Black;
            label.FontStyle.Size = 10F;
            label.ReadOnly = true;
            // Existing labels are removed first, so each call replaces the caption and never adds
            // a second one.
            this.Labels.Clear();//底層 + 是label
            this.Labels.Add(label);
        }

        /// <summary>
        /// The move locks from the constructor are lifted only while PinPoint is assigned, so code
        /// can place the node but users still cannot drag it.
        /// </summary>
        public void SetPosition(float x, float y)
        {
            this.EditStyle.AllowMoveX = true;
            this.EditStyle.AllowMoveY = true;
            PointF p = new PointF(x, y);
            this.PinPoint = p;
            this.EditStyle.AllowMoveX = false;
            this.EditStyle.AllowMoveY = false;
        }

        /// <summary>
        /// Scales both sides by one factor so the longer side equals maxSideLimit, whether that
        /// shrinks or grows the image; the result is (width, height) even though the parameters
        /// come height first. Example: height 200, width 50, limit 100 gives ratio 2 and size (25,
        /// 100); height 40, width 80 gives ratio 1.25 and size (100, 50). A zero-sized image makes
        /// the ratio infinite and the result NaN.
        /// </summary>
        private SizeF GetRatioSize(float height, float width, float maxSideLimit)
        {
            SizeF ratioSize = new SizeF(0, 0);
            float longSide = (height > width ? height : width);

            if (longSide > maxSideLimit)
            {//縮小
                float ratio = longSide / maxSideLimit;
                ratioSize = new SizeF((width / ratio), (height / ratio));
            }
            else
            {//放大
                float ratio = maxSideLimit / longSide;
                ratioSize = new SizeF(width * ratio, height * ratio);
            }
            return ratioSize;
        }
    }

}
