/*
 * Lets the user pick a CoE object or one of its sub-entries from a device's object dictionary and
 * adds it as a PDO entry section in the device INI. The constructor stores the PDO direction.
 * Attach has to run before the form loads, because Load reads the module, slot and INI that it
 * stores. Load fills the tree with objects whose mapping flag matches that direction. Each focus
 * change copies the selected row into the text boxes and disables OK when that index and sub-index
 * are already listed. OK either restores a removed native entry or writes a new numbered entry
 * section, saves the INI and pushes undo snapshots before and after the change.
 */
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Nodes;
using Delta.ESIPaser;
using Delta.IO;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ECATBuilder
{
    public partial class AddPdoEntryForm : XtraForm
    {
        #region Object

        /// <summary>
        /// Column positions used with GetValue and SetValue; the order matches the four values
        /// passed to AppendNode, so the fourth column holds the bit size.
        /// </summary>
        enum COL_OBJECT
        {
            index,
            name,
            type,
            bitSize
        }

        /// <summary>
        /// One flattened sub-entry built by GetObjectSubItemInfoList, with its enumeration choices
        /// when the sub-item type is an enum, and a default value that stays "-" until one is
        /// assigned.
        /// </summary>
        class ObjectSubItemInfo
        {
            public SubItemInfo SubItemInfo { get; set; }
            public List<EnumInfo> EnumInfoList { get; set; }
            public string DefaultValue { get; set; }

            public class EnumInfo
            {
                public string Value { get; set; }
                public string Text { get; set; }
            }

            public ObjectSubItemInfo()
            {
                this.SubItemInfo = new SubItemInfo();
                this.EnumInfoList = new List<EnumInfo>();
                this.DefaultValue = "-";
            }
        }
        #endregion
        #region Fields

        #region TreeListNode
        /// <summary>
        /// Node last read from the tree's focus, shared by PrintEntryInfo and the bit-length
        /// handler; it stays null until GetObjFocusNode runs at Load.
        /// </summary>
        private TreeListNode CurrObjFocusTreeListNode = null;
        #endregion

        #region FormItem
        PdoType PdoType;
        Ini DeviceIni;
        string PdoSectionName;
        ModuleECAT CpuModuleECAT;
        SlotInfo _slotInfo;
        /// <summary>
        /// Keys of the form "decimalIndex:subIndex" for entries already in this PDO section and not
        /// marked Remove; for example, index 0x6000 sub-index 1 is stored as "24576:1".
        /// PrintEntryInfo disables OK when the selection matches a key.
        /// </summary>
        List<string> existAddPdeEntry;//為了存index:subindex
        #endregion

        #endregion

        #region Functions

        /// <summary>
        /// Init AddPdoEntryForm.
        /// </summary>
        public AddPdoEntryForm(PdoType pdoType)   // Constructor
        {
            InitializeComponent();
            // The direction decides which mapping flag letter lets an object into the tree: T for
            // TxPdo, R for RxPdo.
            this.PdoType = pdoType;
        }

        /// <summary>
        /// Attach data to AddPdoEntryForm.
        /// </summary>
        public void Attach(Ini deviceIni, string pdoSecName, ModuleECAT cpuModuleECAT, SlotInfo slotInfo)
        {
            this.DeviceIni = deviceIni;
            this.PdoSectionName = pdoSecName;
            this.CpuModuleECAT = cpuModuleECAT;
            this._slotInfo = slotInfo;

            // EntrySections holds a comma-separated list of section names; an empty value splits
            // into one empty name, whose reads fall back to the defaults and add the key "-1:-1".
            var entrySections = this.DeviceIni.ReadString(this.PdoSectionName, "EntrySections", "", 1000)
                            .Split(new char[] { ',' });
            existAddPdeEntry = new List<string>();
            foreach (var section in entrySections)
            {
                var symbolAction = DeviceIni.ReadString(section, "Symbol", "", 1000);
                // Entries marked Remove are left out, so they can be chosen again; btOk_Click then
                // restores them rather than adding a duplicate section.
                if (symbolAction != "Remove")
                {
                    var idx = DeviceIni.ReadInteger(section, "Index", -1);
                    var subIdx = DeviceIni.ReadInteger(section, "SubIndex", -1);
                    existAddPdeEntry.Add(idx.ToString() + ":" + subIdx.ToString());
                }
            }
        }

        /// <summary>
        /// 取得ObjectSubItemInfo清單。
        /// </summary>
        /// <param name="obj">物件資訊。</param>
        /// <param name="profile">裝置資訊。</param>
        private List<ObjectSubItemInfo> GetObjectSubItemInfoList(DicObjectInfo obj, ProfileInfo profile)
        {
            // Resolves the object's type in the profile's DataTypes and flattens its sub-items;
            // base types, unknown types and types without sub-items yield an empty list, and a
            // missing referenced type or missing bounds end the loop and return what was built so
            // far.
            List<ObjectSubItemInfo> objectSubItemInfoList = new List<ObjectSubItemInfo>();

            // 如果該型態是基本型態，則不會有SubIndex，故直接回傳空清單。
            if (EcatUtility.IsBaseDataType(obj.Type) != 0)
            {
                return objectSubItemInfoList;
            }

            // 取得資料型態相同的DataTypes Element。
            DicDataTypeInfo dataTypeInfo = profile.DataTypes.FirstOrDefault(x => x.Name == obj.Type);

            // 檢查dataTypeInfo是否為null，只有在ESI檔中，該物件是Punhidden_byte時會導致null的Exception。
            if (dataTypeInfo == null)
            {
                return objectSubItemInfoList;
            }

            // 如Xdd中資料型態為UNSIGNED32的DataTypes Element沒有SubItem，則不會有SubIndex，故直接跳離。
            if (!dataTypeInfo.SubItems.Any())
            {
                return objectSubItemInfoList;
            }

            // 將SubItem內容複製到ObjectSubItemInfo中。
            foreach (SubItemInfo subItems in dataTypeInfo.SubItems)
            {
                // 若SubItem的subIdx無效，則略過該筆。
                if (!subItems.SubIdx.HasValue)
                {
                    continue;
                }

                // 不是ARR或是ENUM類型
                if (!EcatUtility.IsReferenceDataType(subItems.Type))
                {
                    objectSubItemInfoList.Add(new ObjectSubItemInfo
                    {
                        SubItemInfo = subItems
                    });
                }
                else
                {
                    DicDataTypeInfo dataTypeInfoDes = profile.DataTypes.FirstOrDefault(x => x.Name == subItems.Type);

                    if (dataTypeInfoDes is null)
                    {
                        return objectSubItemInfoList;
                    }

                    // ARR
                    if (subItems.Type.Equals(dataTypeInfo.Name + "ARR"))
                    {
                        if (!dataTypeInfoDes.LBound.HasValue || !dataTypeInfoDes.Elements.HasValue)
                        {
                            return objectSubItemInfoList;
                        }

                        var minIndex = dataTypeInfoDes.LBound.Value;
                        // The element range is LBound to LBound plus Elements, exclusive; LBound 1
                        // with Elements 3 produces "SubIndex 001" to "SubIndex 003" with SubIdx 1
                        // to 3, each typed with the array's base type.
                        var maxIndex = dataTypeInfoDes.Elements.Value + dataTypeInfoDes.LBound.Value;

                        for (int index = minIndex; index < maxIndex; index++)
                        {
                            var subObjectInfo = new SubItemInfo
                            {
                                Name = "SubIndex " + index.ToString("d3"),
                                Type = dataTypeInfoDes.BaseType,
                                FlagsAccess = subItems.FlagsAccess,
                                FlagsPdoMapping = subItems.FlagsPdoMapping,
                                SubIdx = (uint)index
                            };

                            objectSubItemInfoList.Add(new ObjectSubItemInfo
                            {
                                SubItemInfo = subObjectInfo
                            });
                        }
                    }
                    // Enum
                    else if (dataTypeInfoDes.enumInfo.Any())
                    {
                        // Enum sub-items keep their name and sub-index but get the type "ENUM";
                        // each key and text of the referenced type's enumInfo becomes one
                        // EnumInfo.
                        var subItemInfo = new SubItemInfo
                        {
                            Name = subItems.Name,
                            Type = "ENUM",
                            FlagsAccess = subItems.FlagsAccess,
                            FlagsPdoMapping = subItems.FlagsPdoMapping,
                            SubIdx = subItems.SubIdx.Value
                        };

                        var enumInfoList = new List<ObjectSubItemInfo.EnumInfo>();

                        foreach (var enumInfo in dataTypeInfoDes.enumInfo)
                        {
                            enumInfoList.Add(new ObjectSubItemInfo.EnumInfo
                            {
                                Value = enumInfo.Key,
                                Text = enumInfo.Value

                            });
                        }

                        objectSubItemInfoList.Add(new ObjectSubItemInfo
                        {
                            SubItemInfo = subItemInfo,
                            EnumInfoList = enumInfoList
                        });


                    }
                    // Reference
                    else
                    {
                        // Other referenced types still need LBound and Elements, even though only
                        // the sub-item's own fields are copied; without them the list ends here.
                        if (!dataTypeInfoDes.LBound.HasValue || !dataTypeInfoDes.Elements.HasValue)
                        {
                            return objectSubItemInfoList;
                        }

                        var dataItem = new SubItemInfo
                        {
                            Name = subItems.Name,
                            Type = subItems.Type,
                            FlagsAccess = subItems.FlagsAccess,
                            FlagsPdoMapping = subItems.FlagsPdoMapping,
                            SubIdx = subItems.SubIdx.Value
                        };

                        objectSubItemInfoList.Add(new ObjectSubItemInfo
                        {
                            SubItemInfo = dataItem
                        });
                    }
                }


            }

            // 取得預設值
            for (int i = 0; i < obj.SubItemInfoList.Count; i++)
            {
                // Defaults are paired by position: the i-th entry of obj.SubItemInfoList sets the
                // default of the i-th built entry, and the loop stops once the built list is
                // shorter. Because array expansion and skipped sub-items change positions, the
                // pairing is positional only.
                string defaultValue = string.Empty;
                ObjectInfoTypeSubItemInfo objectInfoTypeSubItemInfo;

                objectInfoTypeSubItemInfo = obj.SubItemInfoList[i];

                if (objectSubItemInfoList.Count > i)
                {
                    // GetObjectValue gets the default value, the default data and an empty string
                    // as its third argument.
                    objectSubItemInfoList[i].DefaultValue = EcatUtility.GetObjectValue(
                        objectInfoTypeSubItemInfo.ObjectInfoTypeInfo.DefaultValue,
                        objectInfoTypeSubItemInfo.ObjectInfoTypeInfo.DefaultData,
                        defaultValue);
                }
                else
                {
                    break;
                }
            }

            return objectSubItemInfoList;
        }

        /// <summary>
        /// 車Tree
        /// </summary>
        private void CreatetreeListCoEObjDic()
        {
            // Picks the ESI device whose revision number and product code equal those of the
            // module's device.
            var deviceInfo = this.CpuModuleECAT.Esi.Devices
                            .FirstOrDefault(x => x.RevisionNo == this.CpuModuleECAT.Device.RevisionNo
                                          && x.ProductCode == this.CpuModuleECAT.Device.ProductCode);
            ProfileInfo profile = deviceInfo.Profile;

            // 新增Reserve。
            TreeListNode node;
            // The Reserve row always comes first, with index 0x0000, type "-" and 8 bits;
            // PrintEntryInfo recognises it by that type and name and only then allows the bit
            // length to be edited.
            node = treeListCoEObjDic.AppendNode(new object[] { "0x0000", "Reserve", "-", "8" }, null);
            node.Tag = "root";

            // 設定治具為空時，Reserve固定為8bits。
            if (this._slotInfo is null)
            {
                // 車Object
                if (profile != null)
                {
                    // With no slot, every object of the device profile is added with offset 0 and
                    // slot index -1.
                    foreach (var obj in profile.Objects)
                    {
                        AddObjectIntoTreeListNode(obj, profile, 0, -1);
                    }
                }
            }
            else
            {
                // 如果治具殼件是空的(沒有I/O模組)，則跳出此Function。
                if (this._slotInfo.Empty)
                {
                    // An empty slot, or a module type without a profile, leaves only the Reserve
                    // row in the tree.
                    return;
                }

                // 取得模組類型，並且判斷該模組類型是否有XDD檔。
                var moduleType = this.CpuModuleECAT.GetModuleType(this._slotInfo);
                if (moduleType.Profile == null)
                {
                    return;
                }

                // 車Object
                foreach (var obj in moduleType.Profile.Objects)
                {
                    var dependOnSlot = obj.DependOnSlot;
                    var dependOnSlotGroup = obj.DependOnSlotGroup;
                    // The offset comes from the slot index, the slot and slot-group increments of
                    // the CPU module and of the slot spec, and the object's DependOnSlot flags; it
                    // is added to each object index shown.
                    var offsetValue = EcatUtility.GetSlotPdoIndexOffset(this._slotInfo.SlotIndex, this.CpuModuleECAT.Slots.SlotIndexIncrement,
                                       this._slotInfo.SlotSpec.SlotIndexIncrement, this.CpuModuleECAT.Slots.SlotGroupIndexIncrement,
                                       this._slotInfo.SlotSpec.SlotGroupIndexIncrement, dependOnSlot, dependOnSlotGroup);
                    AddObjectIntoTreeListNode(obj, moduleType.Profile, offsetValue, (int)this._slotInfo.SlotIndex);
                }
            }
        }

        private void AddObjectIntoTreeListNode(DicObjectInfo obj, ProfileInfo profileInfo, UInt32 offset, int slotIndex)
        {
            // 若Index異常則跳出
            var idx = (int)obj.Index;
            // Objects whose index reads as -1 are skipped.
            if (idx == -1) { return; }

            // For example, index 0x6000 with offset 0x10 is shown as "0x6010" (hexadecimal, upper
            // case).
            idx = idx + (int)offset;
            var name = obj.Name;
            var type = obj.Type;
            var pdoMappingString = obj.FlagsPdoMapping.GetFlagPdoMappingString();
            var bitSize = obj.BitSize.ToString();

            var subItemInfos = GetObjectSubItemInfoList(obj, profileInfo);

            // 新增主要物件。
            TreeListNode node = null;

            if ((this.PdoType == PdoType.TxPdo && pdoMappingString.Contains("T"))   // 如果是Pdo_0x1A00且FlagPdo為T(Tranmit)，或是Pdo_0x1600且FlagPdo為R(Receive)才會顯示。
                || (this.PdoType == PdoType.RxPdo && pdoMappingString.Contains("R")))
            {
                node = treeListCoEObjDic.AppendNode(new object[] { "0x" + idx.ToString("X"), name, type, bitSize }, null);
            }

            if (node is null)
            {
                // An object that cannot be mapped in this direction is still listed when any
                // sub-item has a non-zero mapping flag, so such sub-items get a parent row; this
                // test does not check the direction. Otherwise the object is left out.
                if (!subItemInfos.Any(x => x.SubItemInfo.FlagsPdoMapping != 0))
                {
                    return;
                }

                node = treeListCoEObjDic.AppendNode(new object[] { "0x" + idx.ToString("X"), name, type, bitSize }, null);
            }

            // Every top-level row, Reserve included, is tagged "root".
            node.Tag = "root";

            // 新增次要物件。
            if (subItemInfos != null)
            {
                // 略過AllSubindex
                for (int i = 1; i < subItemInfos.Count; i++)
                {
                    // Children pass the same direction test as objects, so a parent added through
                    // the any-flag test can end up with no children.
                    var subItemInfo = subItemInfos[i];
                    pdoMappingString = subItemInfo.SubItemInfo.FlagsPdoMapping.GetFlagPdoMappingString();

                    if ((this.PdoType == PdoType.TxPdo && pdoMappingString.Contains("T"))   // 如果是Pdo_0x1A00且FlagPdo為T(Tranmit)，或是Pdo_0x1600且FlagPdo為R(Receive)才會顯示。
                       || (this.PdoType == PdoType.RxPdo && pdoMappingString.Contains("R")))
                    {

                        // A child's index column holds SubIdx as a plain number rather than hex,
                        // which is why PrintEntryInfo takes the index from the parent and the
                        // sub-index from the child.
                        node.Nodes.Add(new object[] { subItemInfo.SubItemInfo.SubIdx,
                            subItemInfo.SubItemInfo.Name, subItemInfo.SubItemInfo.Type, subItemInfo.SubItemInfo.BitSize });

                    }
                }

            }
        }

        #endregion

        #region Event processing
        /// <summary>
        /// TreeList焦點改變。
        /// </summary>
        private void treeListCoEObjDic_AfterFocusNode(object sender, NodeEventArgs e)
        {
            GetObjFocusNode();
            PrintEntryInfo();
        }

        /// <summary>
        /// TreeList點擊。
        /// </summary>
        private void treeListCoEObjDic_Click(object sender, EventArgs e)
        {
            GetObjFocusNode();
            PrintEntryInfo();
        }

        /// <summary>
        /// 取得TreeList選擇的Node。
        /// </summary>
        private void GetObjFocusNode()
        {
            // curr選取的tree node
            CurrObjFocusTreeListNode = treeListCoEObjDic.FocusedNode;
        }

        /// <summary>
        /// 印Entry Info
        /// </summary>
        private void PrintEntryInfo()
        {
            // Disabled first, so that every row except Reserve leaves the bit length read-only.
            tbBitLength.Enabled = false;

            if (CurrObjFocusTreeListNode == null)
            {
                return;
            }

            // Rows with children, and top-level rows, are treated as the object itself with
            // sub-index 0.
            if (CurrObjFocusTreeListNode.HasChildren || CurrObjFocusTreeListNode.ParentNode == null)  // 如果Node有子Node，或是沒有Parent Node，會顯示下列。
            {
                tbIndex.Text = CurrObjFocusTreeListNode.GetValue((int)COL_OBJECT.index).ToString();
                tbName.Text = CurrObjFocusTreeListNode.GetValue((int)COL_OBJECT.name).ToString();
                tbDatatype.Text = CurrObjFocusTreeListNode.GetValue((int)COL_OBJECT.type).ToString();
                tbBitLength.Text = CurrObjFocusTreeListNode.GetValue((int)COL_OBJECT.bitSize).ToString();
                tbSubIndex.Text = "0";
                // Convert.ToInt32 with base 16 accepts the "0x" prefix: "0x6000" becomes 24576 and
                // is checked as "24576:0".
                var index = Convert.ToInt32(tbIndex.Text, 16);//以16進位轉為int
                var subindex = "0";
                if (existAddPdeEntry.Contains(index.ToString() + ":" + subindex))
                {
                    btnOk.Enabled = false;
                }
                else
                {
                    btnOk.Enabled = true;
                }


                if (tbDatatype.Text == "-" && tbName.Text == "Reserve")  // 如果是Reserve，開啟可編輯BitLength
                {
                    tbBitLength.Enabled = true;
                }
            }
            else
            {
                // For a child row, the index comes from the parent and the sub-index from the
                // child; parent "0x6000" with child 1 gives the key "24576:1".
                tbIndex.Text = CurrObjFocusTreeListNode.ParentNode.GetValue((int)COL_OBJECT.index).ToString();
                tbName.Text = CurrObjFocusTreeListNode.GetValue((int)COL_OBJECT.name).ToString();
                tbDatatype.Text = CurrObjFocusTreeListNode.GetValue((int)COL_OBJECT.type).ToString();
                tbBitLength.Text = CurrObjFocusTreeListNode.GetValue((int)COL_OBJECT.bitSize).ToString();
                tbSubIndex.Text = CurrObjFocusTreeListNode.GetValue((int)COL_OBJECT.index).ToString();
                var index = Convert.ToInt32(tbIndex.Text, 16);
                var subindex = tbSubIndex.Text;
                if (existAddPdeEntry.Contains(index.ToString() + ":" + subindex))
                {
                    btnOk.Enabled = false;
                }
                else
                {
                    btnOk.Enabled = true;
                }



            }
        }

        /// <summary>
        /// btOk_Click
        /// </summary>
        private void btOk_Click(object sender, EventArgs e)
        {
            // A blank name writes nothing.
            if (string.IsNullOrWhiteSpace(this.tbName.Text))
            {
                return;
            }

            var networkOperator = ProjectInfo.GetOperator();

            int nodeId = -1;
            int moduleId = -1;

            bool isEIPNetwork = true;

            EcatUtility.GetNodeIdModuleIdFromModuleECAT(this.CpuModuleECAT, out nodeId, out moduleId);
            // The current INI text and path go into the shared tab state before the first undo
            // snapshot, which passes true. The same steps run again after saving, with false, so
            // both the state before and the state after the edit are recorded.
            EcatUtility.SlaveSettingTabState.DeviceIni = System.IO.File.ReadAllText(this.DeviceIni.IniPath);
            EcatUtility.SlaveSettingTabState.DeviceIniPath = this.DeviceIni.IniPath;

            EcatUtility.UndoRedoMemonto.Push(networkOperator.GetNetwork(), nodeId, moduleId, isEIPNetwork, true);

            var entrySections = this.DeviceIni.ReadString(this.PdoSectionName, "EntrySections", "");
            var entrySectionList = entrySections.Split(new char[] { ',' });

            uint index = 0;
            DataHandling.UIntTryParse(this.tbIndex.Text, out index);
            bool isNative = false;
            string symbol = String.Empty;
            // Looks for a listed entry with the same index and sub-index whose Symbol contains
            // Remove; when several match, the last one decides isNative and the section.
            foreach (var section in entrySectionList)
            {
                var entryIndex = DeviceIni.ReadInteger(section, "Index", -1);
                var entrySubIndex = DeviceIni.ReadInteger(section, "SubIndex", -1);
                var symbolAction = DeviceIni.ReadString(section, "Symbol", "", 1000);
                if (entryIndex == (int)index && entrySubIndex.ToString() == this.tbSubIndex.Text.Trim()
                    && symbolAction.Contains("Remove"))
                {
                    isNative = DeviceIni.ReadString(section, "MyNativePdo", "", 1000) == "T";
                    symbol = section;
                }
            }
            // A removed native entry is brought back by setting its Symbol to Edit; no new section
            // is written.
            if (isNative)
            {
                DeviceIni.WriteString(symbol, "Symbol", "Edit");
            }
            else
            {
                int last = 0;
                string entrySection;
                //接上Entry後
                string lastSection = entrySectionList[entrySectionList.Length - 1];
                // The new section number is the last listed section's suffix after its final
                // underscore, plus one; last "X_Entry_3" gives "X_Entry_4", which is appended to
                // the list. An empty list starts at _Entry_1 and replaces the value. A suffix that
                // is not a number makes int.Parse throw before anything is written.
                if (string.IsNullOrWhiteSpace(lastSection))
                {
                    entrySection = this.PdoSectionName + "_Entry_" + (++last).ToString();
                    DeviceIni.WriteString(this.PdoSectionName, "EntrySections", entrySection);
                }
                else
                {
                    int num = lastSection.LastIndexOf('_');
                    last = int.Parse(lastSection.Substring(num + 1));
                    entrySection = this.PdoSectionName + "_Entry_" + (++last).ToString();
                    DeviceIni.WriteString(this.PdoSectionName, "EntrySections", entrySections + "," + entrySection);
                }
                // New sections are marked Add and non-native; the index is stored as the parsed
                // number, and the other values are taken straight from the text boxes.
                DeviceIni.WriteString(entrySection, "Symbol", "Add");
                DeviceIni.WriteString(entrySection, "Index", index.ToString());
                DeviceIni.WriteString(entrySection, "SubIndex", this.tbSubIndex.Text);
                DeviceIni.WriteString(entrySection, "MyNativePdo", "F");
                DeviceIni.WriteString(entrySection, "BitLen", this.tbBitLength.Text);
                DeviceIni.WriteString(entrySection, "Name", this.tbName.Text);
                DeviceIni.WriteString(entrySection, "DataType", this.tbDatatype.Text);  // tbDatatype.Text = Enum類型是顯示為BOOL;
                DeviceIni.WriteString(entrySection, "Comment", this.tbComment.Text);
            }

            // The file is saved before the mapping refresh and the second snapshot, because both
            // read the INI from disk.
            DeviceIni.SaveToFile();

            ProjectInfo.IsOperated = true;
            // Marks the project as changed and rebuilds the I/O mapping for this PDO direction
            // from the saved INI and the module's station address.
            TagForIsp.AddIOMappingDic(this.PdoType, this.DeviceIni.IniPath, this.CpuModuleECAT.StationAddress.Value);


            EcatUtility.SlaveSettingTabState.DeviceIni = System.IO.File.ReadAllText(this.DeviceIni.IniPath);
            EcatUtility.SlaveSettingTabState.DeviceIniPath = this.DeviceIni.IniPath;

            EcatUtility.UndoRedoMemonto.Push(networkOperator.GetNetwork(), nodeId, moduleId, isEIPNetwork, false);
        }
        #endregion

        #region Form Event processing
        /// <summary>
        /// Form事件：AddPdoEntryForm_Load。
        /// </summary>
        private void AddPdoEntryForm_Load(object sender, System.EventArgs e)
        {
            // After the tree is built, the focused row (the first one, Reserve) is read and shown,
            // so the fields are filled before any click.
            CreatetreeListCoEObjDic();
            GetObjFocusNode();
            PrintEntryInfo();
        }

        /// <summary>
        /// Form事件： 鍵按下
        /// </summary>
        private void AddPdoEntryForm_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is set in the designer, so these keys reach the form even while a child
            // control has focus.
            if (e.KeyData == Keys.Escape)
            {
                this.Close();
            }

            if (e.KeyData == Keys.Enter)
            {
                btnOk.PerformClick();
            }
        }
        #endregion

        #region Button Event processing

        private void btCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
        #endregion

        #region cultureManager
        /// <summary>
        /// cultureManager1 UI文化變更事件　
        /// </summary>
        private void cultureManager1_UICultureChanged(System.Globalization.CultureInfo newCulture)
        {
            var currentLanguage = Infralution.Localization.CultureManager.ApplicationUICulture;
        }
        #endregion

        #region treeListCoEObjDic Event
        /// <summary>
        /// Rows with an odd node Id get a grey background, and then the default cell drawing runs
        /// on top of it; Handled stops the tree from drawing the cell a second time over the fill.
        /// </summary>
        private void treeListCoEObjDic_CustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e)
        {
            if ((e.Node.Id % 2) != 0)
            {
                System.Drawing.Brush brush = System.Drawing.Brushes.Gainsboro;

                e.Graphics.FillRectangle(brush, e.Bounds);
            }
            ((DevExpress.XtraTreeList.TreeList)sender).Painter.DefaultPaintHelper.DrawNodeCell(e);
            e.Handled = true;
        }
        #endregion

        #region tbBitLenght Event
        /// <summary>
        /// The edited bit length is written back into the focused row, so the Reserve row keeps its
        /// new width when it is shown again. This also runs when PrintEntryInfo sets the text,
        /// writing the same value back.
        /// </summary>
        private void tbBitLength_TextChanged(object sender, EventArgs e)
        {
            GetObjFocusNode();
            CurrObjFocusTreeListNode.SetValue((int)COL_OBJECT.bitSize,
                 tbBitLength.Text);
        }
        #endregion
    }
}
