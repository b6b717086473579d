/*
 * Keeps a strip of image nodes on a Syncfusion diagram that shows an EtherCAT coupler followed by
 * its slaves. The constructor looks up the coupler by node id and fills ImageNodeList with the
 * coupler node, then one node per EtherCAT slave in sorted order. Add, InsertAfter, Remove and
 * ModifySlaveAddress change only that list. Redraw clears the diagram model, lays the list out
 * left to right from the first node's position, and appends every node, so callers must call
 * Redraw after changing the list. Each node stores its module id in its PropertyBag under
 * MODULE_ID, and all lookups match on that id.
 */
using Syncfusion.Windows.Forms.Diagram.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;

namespace ECATBuilder
{
    public class EcatCouplerDiagramOperator
    {
        private Diagram _diagram;

        /// <summary>
        /// PropertyBag key for a node's module id: the coupler stores ModuleInfo.CPU_MOUDLE_ID and
        /// each slave stores its ModuleInfo.Id. Every lookup casts the stored value to int.
        /// </summary>
        public static readonly string MODULE_ID = "moduleId";

        /// <summary>
        /// Starting position of the coupler node. Redraw keeps this Y for every node and computes
        /// the X of each later node from it.
        /// </summary>
        private readonly float SLAVE_FIRST_X = 150f;
        private readonly float SLAVE_FIRST_Y = 150f;
        public int NodeId { get; private set; }      
        /// <summary>
        /// The order of this list is the left-to-right order that Redraw draws. Index 0 is the
        /// coupler when Init found one.
        /// </summary>
        public List<ImageNode> ImageNodeList { get; set; }

        public EcatCouplerDiagramOperator(Diagram diagram, int nodeId)
        {
            ImageNodeList = new List<ImageNode>();
            _diagram = diagram;
            NodeId = nodeId;
            Init(nodeId);
        }

        private void SetScrollBars(bool bHScroll, bool bVScroll)
        {
            _diagram.HScroll = bHScroll;
            _diagram.VScroll = bVScroll;
        }

        /// <summary>
        /// If no device exists for nodeId, or the device is not a ModuleECAT, the list stays empty
        /// and Redraw draws nothing.
        /// </summary>
        private void Init(int nodeId)
        {
            var networkDevice = ProjectInfo.GetOperator().GetModuleInfo(nodeId, -1, true);
            if (networkDevice == null)
            {
                return;
            }
            var ecatDevice = networkDevice.ModuleBase as ModuleECAT;

            if (ecatDevice == null)
            {
                return;
            }

            //coupler
            var imgPath = EcatUtility.GetImagePath(networkDevice);

            var couplerNode = new ImageNode();
            couplerNode.SetImage(imgPath);
            couplerNode.SetLabel(ecatDevice.StationAddress.ToString());
            couplerNode.SetPosition(SLAVE_FIRST_X, SLAVE_FIRST_Y);
            couplerNode.PropertyBag.Add(MODULE_ID, ModuleInfo.CPU_MOUDLE_ID);
            ImageNodeList.Add(couplerNode);

            var slaveDeviceList = new List<ModuleInfo>();        
            // The helper fills the list through ref, and the order it gives is the order the
            // slaves are shown after the coupler.
            EcatUtility.GetSortModuleList(nodeId, ref slaveDeviceList, -1);

            foreach (var slaveDevice in slaveDeviceList)
            {
                var imageNode = GetImageNode(slaveDevice);
                if (imageNode == null)
                {
                    // A slave that is not an EtherCAT module is left out; the slaves sorted
                    // after it are still added.
                    continue;
                }
                ImageNodeList.Add(imageNode);
            }
        }

        private ImageNode GetImageNode(ModuleInfo moduleInfo)
        {
            var ecatDevice = moduleInfo.ModuleBase as ModuleECAT;
            if (ecatDevice == null)
            {
                return null;
            }
            var slaveImgPath = EcatUtility.GetImagePath(moduleInfo);
            var imageNode = new ImageNode();
            imageNode.SetImage(slaveImgPath);
            imageNode.SetLabel(ecatDevice.StationAddress.ToString());
            imageNode.PropertyBag.Add(MODULE_ID, moduleInfo.Id);
            return imageNode;
        }

        public void Redraw()
        {
            // Remember the first selected node, because RemoveAll clears the selection along with
            // the model.
            Syncfusion.Windows.Forms.Diagram.Node firstSelectNode = null;
            if (!_diagram.Controller.SelectionList.IsEmpty)
            {
                firstSelectNode = _diagram.Controller.SelectionList.First;
            }

            RemoveAll();
            if (!ImageNodeList.Any())
            {
                return;
            }

            // The layout starts at the first node's pin point, which Init set to (150, 150) for
            // the coupler.
            float PosX = ImageNodeList.First().PinPoint.X;
            float PosY = ImageNodeList.First().PinPoint.Y;

            _diagram.BeginUpdate();
            for (int i = 0; i < ImageNodeList.Count; i++)
            {
                if (i > 0)
                {
                    // Each node's X is the previous X plus half of each of the two widths. For
                    // example, widths 100 and 60 with the first node at X 150 put the second node
                    // at 150 + 50 + 30 = 230.
                    PosX = PosX + ImageNodeList[i - 1].Width / 2 + ImageNodeList[i].Width / 2;
                    ImageNodeList[i].SetPosition(PosX, PosY);
                }
                AppendChild(ImageNodeList[i]);
            }

            // The selection is restored only if the remembered node was appended again, that is,
            // only if it is one of the nodes in ImageNodeList.
            if (firstSelectNode != null && _diagram.Model.Nodes.Contains(firstSelectNode))
            {
                _diagram.Controller.SelectionList.Clear();
                _diagram.Controller.SelectionList.Add(firstSelectNode);
                _diagram.Controller.View.ScrollToInvisibleNode(firstSelectNode.Name, Syncfusion.Windows.Forms.Diagram.Positions.BottomRight);
            }
            _diagram.EndUpdate();
        }

        /// <summary>
        /// Returns false and leaves the list unchanged when moduleInfo is not a ModuleECAT. The new
        /// node gets no position here; Redraw places it.
        /// </summary>
        public bool Add(ModuleInfo moduleInfo)
        {
            ImageNode image = GetImageNode(moduleInfo);
            if (image == null)
            {
                return false;
            }

            ImageNodeList.Add(image);
            return true;
        }

        private bool Insert(int index, ModuleInfo moduleInfo)
        {
            ImageNode image = GetImageNode(moduleInfo);
            if (image == null)
            {
                return false;
            }
            ImageNodeList.Insert(index, image);
            return true;
        }

        /// <summary>
        /// srcModuleInfo is the module being inserted and dstModuleInfo is the existing module it
        /// goes after. A node is built from dstModuleInfo only to read its module id. The call
        /// returns false if dst is not EtherCAT, if no listed node has that id, or if src is not
        /// EtherCAT.
        /// </summary>
        public bool InsertAfter(ModuleInfo srcModuleInfo, ModuleInfo dstModuleInfo)
        {
            bool result = false;
            ImageNode dstImgNode = GetImageNode(dstModuleInfo);
            if (dstImgNode != null)
            {
                result = InsertAfter(dstImgNode, srcModuleInfo);
            }

            return result;
        }

        private bool InsertAfter(ImageNode imgNodeTarget, ModuleInfo moduleInfo)
        {
            if (imgNodeTarget == null)
            {
                return false;
            }
            // Matching is done by module id because imgNodeTarget is a freshly built node, not one
            // taken from the list.
            int index = ImageNodeList.FindIndex(x => (int)x.PropertyBag[MODULE_ID] == (int)imgNodeTarget.PropertyBag[MODULE_ID]);
            if (index == -1)
            {
                return false;
            }
            bool result = false;
            // A target in the last place leads to an append; otherwise the node goes at the next
            // index. For example, a target at index 2 in a list of 5 puts the new node at index 3.
            if (index == ImageNodeList.Count - 1)
            {
                result = Add(moduleInfo);
            }
            else
            {
                index += 1;
                result = Insert(index, moduleInfo);
            }

            return result;
        }

        /// <summary>
        /// Returns false when no node has this module id; otherwise it removes the first node that
        /// matches. The diagram changes only on the next Redraw.
        /// </summary>
        public bool Remove(int moduleId)
        {
            bool isFound = ImageNodeList.Exists(x => (int)x.PropertyBag[MODULE_ID] == moduleId);
            if (!isFound)
            {
                return false;
            }
            ImageNode imgNodeTarget = ImageNodeList.Find(x => (int)x.PropertyBag[MODULE_ID] == moduleId);
            return Remove(imgNodeTarget);
        }

        public bool Remove(ImageNode imgNode)
        {
            return ImageNodeList.Remove(imgNode);
        }

        /// <summary>
        /// Relabels only the first node whose module id matches, and returns false when no node
        /// matches.
        /// </summary>
        public bool ModifySlaveAddress(int moduleId, string stationAddress)
        {
            bool isFound = ImageNodeList.Exists(x => (int)x.PropertyBag[MODULE_ID] == moduleId);
            if (!isFound)
            {
                return false;
            }
            ImageNode imgNodeTarget = ImageNodeList.Find(x => (int)x.PropertyBag[MODULE_ID] == moduleId);
            imgNodeTarget.SetLabel(stationAddress);
            return true;
        }


        /// <summary>
        /// When called from a thread other than the diagram's, the method re-runs itself through
        /// Invoke on the diagram's thread and returns. RemoveAll and RemoveChild use the same
        /// pattern.
        /// </summary>
        private void AppendChild(Syncfusion.Windows.Forms.Diagram.Node node)
        {
            if (_diagram.InvokeRequired)
            {
                _diagram.Invoke(new Action(() =>
                    {
                        this.AppendChild(node);
                    }));
                return;
            }
            _diagram.Model.AppendChild(node);
        }

        private void RemoveAll()
        {
            if (_diagram.InvokeRequired)
            {
                _diagram.Invoke(new Action(() =>
                {
                    this.RemoveAll();
                }));
                return;
            }
            // The selection is cleared before the nodes so that it does not keep pointing at nodes
            // that have been removed.
            _diagram.Controller.SelectionList.Clear();
            _diagram.Model.Nodes.Clear();
            _diagram.Model.Clear();
        }

        private void RemoveChild(Syncfusion.Windows.Forms.Diagram.Node node)
        {
            if (_diagram.InvokeRequired)
            {
                _diagram.Invoke(new Action(() =>
                {
                    this.RemoveChild(node);
                }));
                return;
            }
            _diagram.Controller.SelectionList.Clear();
            _diagram.Model.Nodes.Remove(node);
        }
    }
}
