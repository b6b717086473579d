/*
 * Shows a checkable tree of a slave module's object dictionary and turns the checked rows into the
 * module's monitor list. ParaAttach supplies the INI and the module. Loading the form then builds
 * one root row per object from the device profile and from each filled slot's module profile, with
 * one child row per sub-item, and pre-checks rows that are already monitored. Check marks change
 * only through clicks, Shift ranges and the select/unselect buttons, because direct checkbox
 * changes are vetoed. OK compares the checked index/subindex pairs with the module's current list,
 * removes dropped pairs, adds new ones and refreshes blank names or flags, with undo snapshots
 * taken before and after.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using System.Text;
using System.IO;
using System.Drawing;
using Delta.IO;
using Delta.ESIPaser;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using Resource;
using EIPBuilder;
using Infralution.Localization;

namespace ECATBuilder
{
    public partial class AddSlaveParameterForm : XtraForm
    {
        /// <summary>
        /// Both fields are set only by ParaAttach, which must run before the form loads, because
        /// Load reads DeviceIni and the tree builder reads ModuleEcat.
        /// </summary>
        private Ini DeviceIni = null;
        private ModuleECAT ModuleEcat = null;


        /// <summary>
        /// Column positions in each tree row. Column 0 holds the hex index on root rows but the
        /// decimal subindex on child rows. Column 5 holds the parent's hex index on child rows and
        /// "" on root rows. Column 6 holds the shading counter on root rows and "" on child rows.
        /// </summary>
        private static readonly int CURR_INDEX = 0;
        private static readonly int CURR_SUBINDEX = 0;
        private static readonly int CURR_NAME = 1;
        private static readonly int CURR_FLAGS = 2;
        private static readonly int CURR_DATATYPE = 3;
        private static readonly int CURR_SUBITEM_IDX = 5;
        private static readonly int CURR_COLORCOUNT = 6;
        private static readonly int CURR_SLOTINDEX = 7;
        /// <summary>
        /// These three nodes track a Shift range. FocusedNodeChanged moves them, and the Click
        /// handler passes their IDs to shiftFuntion.
        /// </summary>
        protected TreeListNode m_StartNode = null;       //起始節點
        protected TreeListNode m_EndNode = null;         //終點節點
        protected TreeListNode m_CancelNode = null;      //取消節點
        /// <summary>
        /// Keeps each root row's real data type. For an enum object the Type column shows "ENUM",
        /// but OK needs the base type to register the monitor entry.
        /// </summary>
        private readonly Dictionary<TreeListNode, string> m_RootDataTypes = new Dictionary<TreeListNode, string>();

        /// <summary>
        /// One sub-item row as built from the profile, with its enum choices (empty unless the type
        /// is an enum) and its default value text.
        /// </summary>
        class ObjectSubItemInfo
        {
            public SubItemInfo SubItemInfo { get; set; }
            public List<EnumInfo> EnumInfoList { get; set; }
            /// <summary>
            /// "-" remains when no default is assigned from the object's own sub-item list.
            /// </summary>
            public string DefaultValue { get; set; }

            public ObjectSubItemInfo()
            {
                SubItemInfo = new SubItemInfo();
                EnumInfoList = new List<EnumInfo>();
                DefaultValue = "-";
            }

            public class EnumInfo
            {
                public string Value { get; set; }
                public string Text { get; set; }
            }
        }

        public AddSlaveParameterForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the form is shown; nothing else sets these fields.
        /// </summary>
        public void ParaAttach(Ini ini, ModuleECAT moduleEcat)
        {

            DeviceIni = ini;
            ModuleEcat = moduleEcat;
        }

        private void AddSlaveParameterForm_Load(object sender, EventArgs e)
        {
            int vendorId = DeviceIni.ReadInteger("Vendor", "Id", -1);
            int productCode = DeviceIni.ReadInteger("Device", "ProductCode", -1);
            int revisionNo = DeviceIni.ReadInteger("Device", "RevisionNo", -1);

            CreateParameterTreeList();
        }

        /// <summary>
        /// Rebuilds the whole tree. Device objects use slot -1 and offset 0. Each non-empty slot's
        /// module objects are shifted by that slot's index offset. drowColorCount is passed by ref
        /// through every call, so the alternate shading continues across the device and all slots.
        /// </summary>
        private void CreateParameterTreeList()
        {
            int drowColorCount = 0;
            treeList_Parameter.ClearNodes();
            // The device entry is picked from the ESI file by matching both the revision number
            // and the product code of the module's device.
            ProfileInfo nodeProfile = ModuleEcat.Esi.Devices.FirstOrDefault(x => x.RevisionNo == ModuleEcat.Device.RevisionNo && x.ProductCode == ModuleEcat.Device.ProductCode).Profile;
            if (nodeProfile != null)
            {
                foreach (DicObjectInfo obj in nodeProfile.Objects)
                {
                    DrawDicObjectTreelist(obj, nodeProfile, 0, -1, ref drowColorCount);
                }
            }

            foreach (SlotInfo slotInfo in ModuleEcat.Slots.SlotList)
            {
                if (!slotInfo.Empty)
                {
                    var myModuleType = ModuleEcat.GetModuleType(slotInfo);
                    if (myModuleType.Profile != null)
                    {
                        foreach (DicObjectInfo obj in myModuleType.Profile.Objects)
                        {
                            // The offset comes from the slot index and the increments of the slot
                            // list and the slot spec. DependOnSlot and DependOnSlotGroup decide
                            // which of these apply to this object.
                            uint offset = EcatUtility.GetSlotPdoIndexOffset(slotInfo.SlotIndex, ModuleEcat.Slots.SlotIndexIncrement, slotInfo.SlotSpec.SlotIndexIncrement, ModuleEcat.Slots.SlotGroupIndexIncrement, slotInfo.SlotSpec.SlotGroupIndexIncrement, obj.DependOnSlot, obj.DependOnSlotGroup);
                            DrawDicObjectTreelist(obj, myModuleType.Profile, offset, (int)slotInfo.SlotIndex, ref drowColorCount);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Flattens an object's data type into the list of its sub-items. Position 0 is later shown
        /// on the root row itself, and positions 1 and up become child rows. An empty list is
        /// returned for base types, unknown types and types without sub-items. A missing referenced
        /// type, or a missing bound or element count, stops the walk and returns what has been
        /// collected so far.
        /// </summary>
        private List<ObjectSubItemInfo> GetObjectSubItemInfoList(DicObjectInfo obj, ProfileInfo profile)
        {
            List<ObjectSubItemInfo> objectSubItem = new List<ObjectSubItemInfo>();
            if (EcatUtility.IsBaseDataType(obj.Type) != 0)
            {
                return objectSubItem;
            }
            DicDataTypeInfo dataType = profile.DataTypes.FirstOrDefault(x => x.Name == obj.Type);
            if (dataType == null)
            {
                return objectSubItem;
            }
            if (dataType.SubItems.Any() == false)
            {

                return objectSubItem;
            }
            // Sub-items without a SubIdx are skipped entirely.
            foreach (var subItems in dataType.SubItems)
            {
                if (subItems.SubIdx != null)
                {
                    if (EcatUtility.IsReferenceDataType(subItems.Type) == false)
                    {
                        objectSubItem.Add(new ObjectSubItemInfo
                        {
                            SubItemInfo = subItems
                        });
                    }
                    else
                    {
                        // A referenced type is expanded in one of three ways. A type named after
                        // the parent plus "ARR" becomes array elements. A type with enum entries
                        // becomes one enum row. Any other type is copied as one row.
                        DicDataTypeInfo refDataType = profile.DataTypes.FirstOrDefault(x => x.Name == subItems.Type);
                        if (refDataType == null)
                        {
                            return objectSubItem;
                        }

                        if (subItems.Type.Equals(dataType.Name + "ARR"))
                        {
                            if (refDataType.LBound == null || refDataType.Elements == null)
                            {
                                return objectSubItem;
                            }

                            // Produces one entry per element, numbered from LBound. For example,
                            // LBound 1 and Elements 3 give "SubIndex 001", "SubIndex 002" and
                            // "SubIndex 003" with SubIdx 1, 2 and 3, all with the array's base
                            // type and the array entry's flags.
                            for (int i = refDataType.LBound.Value; i < refDataType.Elements.Value + refDataType.LBound.Value; i++)
                            {
                                SubItemInfo newSubItems = new SubItemInfo
                                {
                                    Name = "SubIndex " + i.ToString("d3"),
                                    Type = refDataType.BaseType,
                                    FlagsAccess = subItems.FlagsAccess,
                                    FlagsPdoMapping = subItems.FlagsPdoMapping,
                                    SubIdx = (uint)i,
                                };
                                objectSubItem.Add(new ObjectSubItemInfo
                                {
                                    SubItemInfo = newSubItems
                                });
                            }
                        }
                        else if (refDataType.enumInfo.Any())
                        {
                            // The row takes the enum's base type, so the type passed to the
                            // monitor list is the real type. The tree shows "ENUM" only because
                            // EnumInfoList is not empty.
                            SubItemInfo newSubItems = new SubItemInfo
                            {
                                Name = subItems.Name,
                                Type = refDataType.BaseType,
                                FlagsAccess = subItems.FlagsAccess,
                                FlagsPdoMapping = subItems.FlagsPdoMapping,
                                SubIdx = subItems.SubIdx.Value,
                            };

                            List<ObjectSubItemInfo.EnumInfo> enumInfoList = new List<ObjectSubItemInfo.EnumInfo>();
                            foreach (var item in refDataType.enumInfo)
                            {
                                enumInfoList.Add(new ObjectSubItemInfo.EnumInfo { Value = item.Key, Text = item.Value });
                            }
                            objectSubItem.Add(new ObjectSubItemInfo
                            {
                                SubItemInfo = newSubItems,
                                EnumInfoList = enumInfoList,
                            });
                        }
                        else
                        {
                            // This branch also requires LBound and Elements, although the row
                            // keeps the referenced type name as it stands.
                            if (refDataType.LBound == null || refDataType.Elements == null)
                            {
                                return objectSubItem;
                            }
                            SubItemInfo newSubItems = new SubItemInfo
                            {
                                Name = subItems.Name,
                                Type = subItems.Type,
                                FlagsAccess = subItems.FlagsAccess,
                                FlagsPdoMapping = subItems.FlagsPdoMapping,
                                SubIdx = subItems.SubIdx.Value,
                            };
                            objectSubItem.Add(new ObjectSubItemInfo
                            {
                                SubItemInfo = newSubItems
                            });
                        }
                    }
                }
            }

            // Defaults are matched by position. Entry i of the object's own sub-item list sets the
            // default of entry i built above, including any expanded array elements. The loop
            // stops as soon as there are fewer built entries than object entries.
            for (int i = 0; i < obj.SubItemInfoList.Count; i++)
            {
                string size = string.Empty;
                string lBound = string.Empty;
                string elements = string.Empty;
                string serialization = string.Empty;
                string defaultValue = string.Empty;
                ObjectInfoTypeSubItemInfo subItemInfo = obj.SubItemInfoList[i];

                if (objectSubItem.Count <= i)
                {
                    return objectSubItem;
                }
                objectSubItem[i].DefaultValue = EcatUtility.GetObjectValue(subItemInfo.ObjectInfoTypeInfo.DefaultValue, subItemInfo.ObjectInfoTypeInfo.DefaultData, defaultValue);
            }

            return objectSubItem;
        }
        /// <summary>
        /// Reports whether the named data type in the profile carries at least one enum entry.
        /// </summary>
        private bool IsEnumDataType(string myType, ProfileInfo profile)
        {
            Dictionary<string, string> enumInfo = profile.DataTypes.FirstOrDefault(x => x.Name == myType).enumInfo;
            if (enumInfo == null || enumInfo.Count <= 0)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Shades root rows whose counter is even with Gainsboro, which bands alternate objects.
        /// For example, the first root (counter 0) is shaded and the second (1) is not. Child rows
        /// have an ObjectSubItemInfo tag and never match "root", so they always draw plain.
        /// </summary>
        private void treeList_Parameter_CustomDrawNodeCell(object sender, CustomDrawNodeCellEventArgs e)
        {
            if (e.Node.Tag != null)
            {
                if (e.Node.Tag.ToString().Contains("root") && Convert.ToInt32(e.Node.GetValue(CURR_COLORCOUNT).ToString()) % 2 == 0)
                {
                    Brush brush = Brushes.Gainsboro;
                    e.Graphics.FillRectangle(brush, e.Bounds);
                }
            }
            ((TreeList)sender).Painter.DefaultPaintHelper.DrawNodeCell(e);
            // Marking the event handled after the default painter has drawn over the fill keeps
            // the grid from painting the cell a second time.
            e.Handled = true;
        }
        /// <summary>
        /// KeyPreview is on, so these keys reach the form even when the tree has focus. Enter goes
        /// through the OK button, so it runs the same commit and sets the OK dialog result.
        /// </summary>
        private void AddSlaveParameterForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyData == Keys.Escape)
            {
                Close();
            }
            if (e.KeyData == Keys.Return)
            {
                btnOk.PerformClick();
            }
        }

        /// <summary>
        /// Commits the check marks to the module's monitor list. Each checked row becomes an
        /// (index, subindex, type, name, flags, slot) tuple. The pairs are then compared as sets
        /// with the module's existing pairs, and only the differences are applied.
        /// </summary>
        private void bt_Ok_Click(object sender, EventArgs e)
        {
            var network = ProjectInfo.GetOperator();

            int nodeId = -1;
            int moduleId = -1;
            bool mapData = true;

            EcatUtility.GetNodeIdModuleIdFromModuleECAT(ModuleEcat, out nodeId, out moduleId);

            // The snapshot pushed with true before any change, and the one pushed with false at
            // the end, bracket the edit so it can be undone as one step.
            EcatUtility.UndoRedoMemonto.Push(network.GetNetwork(), nodeId, moduleId, mapData, true);

            var oldObjects = ModuleEcat.GetIndexSubIndex();              //之前的monitorIndex,subindex

            var checkedObjects = new List<Tuple<uint, uint, string, string, string, int>>();  //這次checked的monitorIndex,subindex

            var checkedObjects2List = new List<Tuple<uint, uint>>();

            // Root rows map to subindex 0 at their own hex index. Convert.ToUInt32 with base 16
            // accepts the "0x" prefix, so "0x6010" gives 0x6010.
            foreach (TreeListNode node in treeList_Parameter.GetAllCheckedNodes())
            {
                string sIndex = "";
                string sSubIndex = "";
                if (node.Tag != null && node.Tag.ToString().Contains("root"))
                {
                    sIndex = node.GetValue(CURR_INDEX).ToString();
                    sSubIndex = "0";
                    // The stored real type is preferred, so an enum root is registered with its
                    // base type rather than "ENUM"; the Type column text is used only if no entry
                    // exists.
                    string rootDataType = m_RootDataTypes.ContainsKey(node) ? m_RootDataTypes[node] : node.GetValue(CURR_DATATYPE).ToString();
                    checkedObjects.Add(new Tuple<uint, uint, string, string, string, int>(Convert.ToUInt32(sIndex, 16), Convert.ToUInt32(sSubIndex), rootDataType, node.GetValue(CURR_NAME).ToString(), node.GetValue(CURR_FLAGS).ToString(), Convert.ToInt32(node.GetValue(CURR_SLOTINDEX).ToString())));
                }
                else
                {
                    // For a child row the index comes from column 5, the parent's hex text, and
                    // the subindex from column 0, parsed as decimal. The type comes from the
                    // node's ObjectSubItemInfo tag.
                    sIndex = node.GetValue(CURR_SUBITEM_IDX).ToString();
                    sSubIndex = node.GetValue(CURR_SUBINDEX).ToString();
                    ObjectSubItemInfo objectSubItem = node.Tag as ObjectSubItemInfo;
                    checkedObjects.Add(new Tuple<uint, uint, string, string, string, int>(Convert.ToUInt32(sIndex, 16), Convert.ToUInt32(sSubIndex), objectSubItem.SubItemInfo.Type, node.GetValue(CURR_NAME).ToString(), node.GetValue(CURR_FLAGS).ToString(), Convert.ToInt32(node.GetValue(CURR_SLOTINDEX).ToString())));
                }
            }

            // Only the index/subindex pair is kept for comparison. Tuple equality compares values,
            // so Except and Intersect match pairs by content, and duplicate pairs collapse.
            foreach (Tuple<uint, uint, string, string, string, int> item in checkedObjects)  //轉換成List<Tuple<uint, uint>>型態以便取(交集)與(聯集)
            {
                checkedObjects2List.Add(new Tuple<uint, uint>(item.Item1, item.Item2));
            }

            var uncheckedObjects = oldObjects.Except(checkedObjects2List);  //取得原本checked但是現在unchecked的物件
            var updateObjects = checkedObjects2List.Except(oldObjects);  //取得原本沒有現在已checked的物件
            var intersectObjects = oldObjects.Intersect(checkedObjects2List);  //取得原本checked仍然是checked的物件
            // The project is flagged as changed only when pairs are added or removed. Refreshing
            // names or flags alone does not set it.
            if (uncheckedObjects.Count() != 0 || updateObjects.Count() != 0)
            {
                ProjectInfo.IsOperated = true;
            }
            foreach (var para in uncheckedObjects)
            {
                ModuleEcat.RemoveObjectFromMonitor(para.Item1, para.Item2);
            }
            
           // For pairs that stay monitored, a blank stored name or flags is refilled from the
           // checked row. Find always succeeds because every pair here came from checkedObjects.
           foreach (var para in intersectObjects)
            {
                var objInfo = ModuleEcat.GetSpecificObject(para.Item1, para.Item2);
                if (string.IsNullOrWhiteSpace(objInfo.Name) || string.IsNullOrWhiteSpace(objInfo.Flags))     //因為自訂slave而去修改name或flag的物件需要更新(OPC-491)
                {
                    var newPara = checkedObjects.Find(x => (x.Item1 == para.Item1 && x.Item2 == para.Item2));
                    objInfo.Name = newPara.Item4;
                    objInfo.Flags = newPara.Item5;
                }
             }

            // The full tuple of each new pair is looked up again, so its type, name, flags and
            // slot are passed to the monitor list.
            foreach (var para in updateObjects)   //加入有需要更新的物件至monitor list中
            {
                var findObj = checkedObjects.ToList().Find(x => (x.Item1 == para.Item1 && x.Item2 == para.Item2));
                ModuleEcat.AddObjectToMonitor(findObj.Item1, findObj.Item2, findObj.Item3, findObj.Item4, findObj.Item5, findObj.Item6);
            }
            EcatUtility.UndoRedoMemonto.Push(network.GetNetwork(), nodeId, moduleId, mapData, false);
        }

        /// <summary>
        /// Toggles check marks by hand, since BeforeCheckNode blocks the tree's own checkboxes. A
        /// plain click flips the focused node. With Shift held, the previous range is toggled back
        /// first and then the new range is toggled.
        /// </summary>
        private void treeList_Parameter_Click(object sender, EventArgs e)
        {
            if (this.bWhenExpandDisableClick == false)
            {
                TreeListNode _currNode = treeList_Parameter.FocusedNode;
                if (_currNode == null) return;

                // With Shift held, the focused node is not flipped here. It is flipped as the end
                // of the range in shiftFuntion.
                if (ModifierKeys != Keys.Shift)   //只按滑鼠左鍵時反白當前節點
                {
                    if (_currNode.Checked)
                        _currNode.Checked = false;
                    else _currNode.Checked = true;
                }

                // For example, start ID 2 and a first Shift-click on ID 5 toggle IDs 3 to 5. A
                // second Shift-click on 7 makes the cancel node 5, so IDs 3 to 5 are toggled back
                // and then IDs 3 to 7 are toggled. The result is that only the latest range is
                // marked.
                if (m_CancelNode.Id != m_EndNode.Id)    //先以最後點的當作終點，劃大範圍，然後回復到之前的大小，再根據新的終點劃出來的範圍去反白
                {
                    shiftFuntion(m_StartNode.Id, m_CancelNode.Id);       //先回復到最原始的大小
                }
                shiftFuntion(m_StartNode.Id, m_EndNode.Id);           //劃範圍並BACK反白

                string sIndex = _currNode.GetValue(CURR_INDEX).ToString();
                if (_currNode.Tag != null && _currNode.Tag.ToString() != "root")
                {
                    Convert.ToUInt32(sIndex, 16);
                    return;
                }
                string sSubIndex = _currNode.GetValue(CURR_SUBITEM_IDX).ToString();
                if (string.IsNullOrEmpty(sSubIndex) == false)
                {
                    Convert.ToUInt32(sSubIndex, 16);
                    Convert.ToUInt32(sIndex, 16);
                    return;
                }
            }
            else
            {
                // The click that follows an expand or collapse is consumed here instead of
                // toggling a node, and the flag is reset.
                bWhenExpandDisableClick = false;
            }
        }

        /// <summary>
        /// Appends one root row for the object, then one child row per sub-item from position 1 on,
        /// and checks any row whose index/subindex pair is already monitored. The Flags column
        /// shows the PDO mapping text followed by the access value repeated three times in
        /// brackets.
        /// </summary>
        private void DrawDicObjectTreelist(DicObjectInfo obj, ProfileInfo profileInfo, uint offset, int slotIndex, ref int drowColorCount)
        {
            int index = (int)obj.Index;
            string name = obj.Name;
            string type = obj.Type;
            string flagsAccess = obj.FlagsAccess.ToString();
            string flagsPdoMapping = EcatUtility.GetFlagPdoMappingString(obj.FlagsPdoMapping);
            string dataType = EcatUtility.GetDataType(obj, profileInfo.DataTypes);

            bool isEnum = false;
            // The root row displays dataType but stores realDataType. They differ only for an enum
            // object, where the display becomes "ENUM" and the stored type is the enum's base
            // type.
            string realDataType = dataType;
            if (EcatUtility.IsBaseDataType(dataType) == 0)
            {
                isEnum = IsEnumDataType(dataType, profileInfo);
            }
            if (isEnum)
            {
                realDataType = profileInfo.DataTypes.FirstOrDefault(x => x.Name == dataType).BaseType;
                dataType = "ENUM";
            }

            string defaultValue = "-";

            if (obj.ObjectInfoTypeInfo != null)
            {
                string defaultDataStr = obj.ObjectInfoTypeInfo.DefaultData;
                defaultValue = EcatUtility.GetObjectValue(obj.ObjectInfoTypeInfo.DefaultValue, defaultDataStr, type);
            }

            List<ObjectSubItemInfo> objectSubItem = GetObjectSubItemInfoList(obj, profileInfo);
            // When the object has more than one sub-item, the root row stands for entry 0, so it
            // shows that entry's default and access flags instead of the object's own.
            if (objectSubItem != null && objectSubItem.Count > 1)
            {
                defaultValue = objectSubItem[0].DefaultValue;
                flagsAccess = objectSubItem[0].SubItemInfo.FlagsAccess.ToString();
            }

            // The index shown and the monitor-list lookup below both use index plus the slot
            // offset; for example index 0x6000 with offset 0x10 is shown as "0x6010" and checked
            // against 0x6010.
            TreeListNode parentNode = treeList_Parameter.AppendNode(new object[] { "0x" + Convert.ToString((index + offset), 16).ToUpper(), name, flagsPdoMapping + "(" + flagsAccess + "," + flagsAccess + "," + flagsAccess + ")", dataType, defaultValue, "", drowColorCount, slotIndex }, null);
            parentNode.Tag = "root";
            // The dictionary key is the node itself, which is what bt_Ok_Click looks up.
            m_RootDataTypes[parentNode] = realDataType;
            if (ModuleEcat.ExistObjectMonitorList(Convert.ToUInt32(index + offset), 0))
            {
                parentNode.Checked = true;
            }

            if (objectSubItem != null)
            {
                // Starts at 1 because entry 0 is represented by the root row, which OK maps to
                // subindex 0.
                for (int j = 1; j < objectSubItem.Count; j++)
                {
                    var subItemIndex = objectSubItem[j];
                    string flagsPdoMapping2 = EcatUtility.GetFlagPdoMappingString(subItemIndex.SubItemInfo.FlagsPdoMapping);
                    // The child row leaves the shading column empty and stores the parent's offset
                    // index in hex in the index column. OK reads that column to rebuild the index.
                    var node2 = parentNode.Nodes.Add(new object[] { subItemIndex.SubItemInfo.SubIdx, subItemIndex.SubItemInfo.Name, flagsPdoMapping2 + "(" + subItemIndex.SubItemInfo.FlagsAccess + "," + subItemIndex.SubItemInfo.FlagsAccess + "," + subItemIndex.SubItemInfo.FlagsAccess + ")", subItemIndex.EnumInfoList.Any() ? "ENUM" : subItemIndex.SubItemInfo.Type, subItemIndex.DefaultValue, "0x" + Convert.ToString((index + offset), 16).ToUpper(), "", slotIndex });
                    if (ModuleEcat.ExistObjectMonitorList(Convert.ToUInt32(index + offset), Convert.ToUInt32(subItemIndex.SubItemInfo.SubIdx)))
                    {
                        node2.Checked = true;
                    }
                    // The tag gives OK the sub-item's real type. It also keeps the row from
                    // matching "root" in the paint and OK handlers.
                    node2.Tag = subItemIndex;
                }
            }
            // Increased once per root, so successive objects alternate between shaded and plain.
            drowColorCount++;
        }
        private void bt_ASDAImport_Click(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "DELTA ASDA ESI File (.xml)|*.xml";
            dlg.ShowDialog();
        }

        private void cultureManager1_UICultureChanged(CultureInfo newCulture)
        {
            CultureInfo myCulture = CultureManager.ApplicationUICulture;
        }
        /// <summary>
        /// Set by expand and collapse so that the next Click is ignored once.
        /// </summary>
        private bool bWhenExpandDisableClick = false;

        /// <summary>
        /// Every check change that comes through this event is refused, and the node is selected
        /// instead. Check state changes only where the form's code sets Checked directly.
        /// </summary>
        private void treeList_Parameter_BeforeCheckNode(object sender, CheckNodeEventArgs e)
        {
            e.Node.Selected = true;
            e.CanCheck = false;
        }

        /// <summary>
        /// Acts only while Shift is held. It flips every node whose ID lies between the two ends in
        /// either direction, excluding the start node and including the end. Equal ends do nothing.
        /// </summary>
        private void shiftFuntion(int iStart, int iEnd)
        {
            if (ModifierKeys == Keys.Shift)   //按住shift時反白範圍
            {
                if (iStart > iEnd)
                {
                    for (int i = iStart; i >= iEnd; i--)
                    {
                        if (i != iStart)    //反白當前節點才有效
                        {
                            TreeListNode node = treeList_Parameter.FindNodeByID(i);
                            // A child row is flipped only if its parent is expanded, so hidden
                            // rows inside the range keep their state. Root rows are always
                            // flipped.
                            if (node.Level == 1 && node.ParentNode.Expanded == true)
                            {
                                node.Checked = !node.Checked;
                            }
                            else if (node.Level == 0)
                            {
                                node.Checked = !node.Checked;
                            }
                        }
                    }
                }
                else if (iStart < iEnd)
                {
                    for (int i = iStart; i <= iEnd; i++)
                    {
                        if (i != iStart)    //反白當前節點才有效
                        {
                            TreeListNode node = treeList_Parameter.FindNodeByID(i);
                            if (node.Level == 1 && node.ParentNode.Expanded == true)
                            {
                                node.Checked = !node.Checked;
                            }
                            else if (node.Level == 0)
                            {
                                node.Checked = !node.Checked;
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Keeps the range ends up to date. The first focus sets all three nodes. A focus change
        /// without Shift starts a new range at the node.
        /// </summary>
        private void treeList_Parameter_FocusedNodeChanged(object sender, FocusedNodeChangedEventArgs e)
        {
            if (m_StartNode == null)
            {
                m_EndNode = e.Node;
                m_StartNode = e.Node;
                m_CancelNode = e.Node;
            }

            if (ModifierKeys != Keys.Shift)   //除了Shift外的所有狀況，皆更換起點與終點
            {
                m_EndNode = e.Node;         //指定移動到的「最後一個Node」為終點
                m_StartNode = e.Node;
            }

            // With Shift, the previous end becomes the cancel node, so the Click handler can undo
            // the old range before drawing the new one.
            if (ModifierKeys == Keys.Shift)  //按住Shift，將原本的區域劃為取消狀態
            {
                m_CancelNode = m_EndNode;
            }

            m_EndNode = e.Node;              //指定移動到的「最後一個Node」為終點
        }

        /// <summary>
        /// Expanding through the node button also raises Click, and the flag keeps that click from
        /// toggling the node.
        /// </summary>
        private void treeList_Parameter_AfterExpand(object sender, NodeEventArgs e)
        {
            bWhenExpandDisableClick = true;
        }

        /// <summary>
        /// Sets every descendant of the node to the given state, depth first.
        /// </summary>
        private void CheckedChildNodes(TreeListNode node, bool checkedstat)
        {
            foreach (TreeListNode n in node.Nodes)
            {
                n.Checked = checkedstat;
                if (n.HasChildren)
                {
                    CheckedChildNodes(n, checkedstat);
                }

            }
        }

        private void treeList_Parameter_AfterCollapse(object sender, NodeEventArgs e)
        {
            bWhenExpandDisableClick = true;
        }
        private readonly object _lockClickRun = new object();
        /// <summary>
        /// Shows a wait form and disables both buttons while every root and its descendants are
        /// unchecked, then restores the buttons and closes the wait form. Any wait form still open
        /// is closed first, so only one is shown at a time.
        /// </summary>
        private void simpleButton_UnSelectAll_Click(object sender, EventArgs e)
        {
            lock (_lockClickRun)
            {
                if (this.splashScreenManager.IsSplashFormVisible == true)
                    this.splashScreenManager.CloseWaitForm();

                this.splashScreenManager.ShowWaitForm();

                this.splashScreenManager.SetWaitFormDescription(Resource.Resx.MultiLanguage.GetString("ECATSlave", "Tran") + "...");

                this.treeList_Parameter.Invoke(new Action(() =>
                {
                    this.simpleButton_SelectAll.Enabled = false;
                }));

                this.treeList_Parameter.Invoke(new Action(() =>
                {
                    simpleButton_UnSelectAll.Enabled = false;
                }));

                // Root rows are unchecked one by one and their children through CheckedChildNodes.
                // Rows under collapsed parents are cleared as well.
                foreach (TreeListNode mynode in treeList_Parameter.Nodes)
                {
                    this.treeList_Parameter.Invoke(new Action(() =>
                    {
                        mynode.Checked = false;
                    }));
                    CheckedChildNodes(mynode, false);

                };

                this.treeList_Parameter.Invoke(new Action(() =>
                {
                    this.simpleButton_SelectAll.Enabled = true;
                }));

                this.treeList_Parameter.Invoke(new Action(() =>
                {
                    simpleButton_UnSelectAll.Enabled = true;
                }));

                this.splashScreenManager.CloseWaitForm();
            }
        }

        /// <summary>
        /// Same sequence as the unselect handler, but checks nodes instead.
        /// </summary>
        private void simpleButton_SelectAll_Click(object sender, EventArgs e)
        {
            lock (_lockClickRun)
            {
                if (this.splashScreenManager.IsSplashFormVisible == true)
                    this.splashScreenManager.CloseWaitForm();

                this.splashScreenManager.ShowWaitForm();

                this.splashScreenManager.SetWaitFormDescription(Resource.Resx.MultiLanguage.GetString("ECATSlave", "Tran") + "...");

                this.treeList_Parameter.Invoke(new Action(() =>
                {
                    this.simpleButton_SelectAll.Enabled = false;
                }));

                this.treeList_Parameter.Invoke(new Action(() =>
                {
                    simpleButton_UnSelectAll.Enabled = false;
                }));

                // CheckAll checks every node in the tree, including children of collapsed parents.
                // This differs from a Shift range, which skips hidden children.
                treeList_Parameter.CheckAll();

                this.treeList_Parameter.Invoke(new Action(() =>
                {
                    this.simpleButton_SelectAll.Enabled = true;
                }));

                this.treeList_Parameter.Invoke(new Action(() =>
                {
                    simpleButton_UnSelectAll.Enabled = true;
                }));

                this.splashScreenManager.CloseWaitForm();
            }
        }
    }
}
