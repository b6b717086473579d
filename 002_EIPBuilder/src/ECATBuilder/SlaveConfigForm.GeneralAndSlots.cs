/*
 * Event handlers for a slave configuration form that edit one EtherCAT module held in ModuleEcat
 * and its device ini file held in DeviceIni. The general tab covers the node address, the
 * operation mode, the startup identity checks and controls that switch each other on and off. The
 * slot tab lists the module's slots, shows details for the focused slot, and plugs or unplugs
 * modules. Every handler that changes the model brackets the change with two
 * EcatUtility.UndoRedoMemonto.Push calls, a before snapshot (true) and an after snapshot (false),
 * so undo and redo see matching pairs.
 */
using System;
using Delta.ESIPaser;
using System.Resources;
using System.Globalization;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Text;
using System.Drawing;
using System.Drawing.Drawing2D;
using DevExpress.XtraEditors;
using DevExpress.XtraTreeList.Nodes;

namespace ECATBuilder
{
    public partial class SlaveConfigForm : DevExpress.XtraEditors.XtraForm
    {
        /// <summary>
        /// Checks the new node address for range and duplicates, then saves it inside an undo pair
        /// and relabels the unit. A rejected value is put back in the control, which raises this
        /// handler again.
        /// </summary>
        private void numUpDown_NodeId_ValueChanged(object sender, EventArgs e)
        {
            // Ignores changes made while the form first assigns the node ID, so loading a value
            // does not save or push undo snapshots.
            if (IsNodeIdFirstAssign) { return; }
            // The duplicate branch below sets this flag before writing the old address back into
            // the control. That write raises this handler again, and this check makes the nested
            // call clear the flag and return without saving.
            if (CheckDuplicateNodeID)
            {
                CheckDuplicateNodeID = false;
                return;
            }
            NumericUpDown numeric = sender as NumericUpDown;
            // The decimal value is parsed through its text form. For example, 5 gives "5" and then
            // 5u.
            UInt32 nodeAddress=UInt32.Parse(numeric.Value.ToString());
            if (nodeAddress > numeric.Maximum || nodeAddress < numeric.Minimum)
            {
                XtraMessageBox.Show("Range is 1 to 65535");
                return;
            }
            // The address is read before Save runs, so OriginalAddr still holds the old address
            // for the duplicate rollback and for the IO mapping update below.
            OriginalAddr = ModuleEcat.StationAddress.Value;
            if (EcatUtility.IsDuplicateNodeID(unchecked((uint)numeric.Value)))
            {
                XtraMessageBox.Show(Resource.Resx.MultiLanguage.GetString("SlaveConfig", "DuplicateID") + ": " + numeric.Value.ToString()+"!");
                CheckDuplicateNodeID = true;
                // Writing the old address back raises ValueChanged, which the CheckDuplicateNodeID
                // flag set just above absorbs.
                this.numUpDown_NodeId.Value = decimal.Parse(OriginalAddr.ToString());
                return;
            }
            EIPBuilder.NetworkNode.BaseOperator OperNetwork = EIPBuilder.Utility.ProjectInfo.GetOperator();
            EcatUtility.UndoRedoMemonto.Push(OperNetwork.GetNetwork(), NodeId, ModuleId, IsRight, true);
            Save();
            // The label shows the device type from the ini and the new address in brackets, for
            // example "TypeName[3]".
            string devicename = DeviceIni.ReadString("Device", "Type", "");
            lb_UnitName.Text = devicename + "[" + this.numUpDown_NodeId.Value + "]";
            // Passes the station address as read after Save, together with the address read before
            // it, so the IO mapping entries can be moved from the old address to the new one.
            TagForIsp.UpdateNodeIdIOMappingDic(ModuleEcat.StationAddress.Value, OriginalAddr);
            EcatUtility.UndoRedoMemonto.Push(OperNetwork.GetNetwork(), NodeId, ModuleId, IsRight, false);
            EIPBuilder.Utility.ProjectInfo.IsOperated = true;
        }

        /// <summary>
        /// When state-change mode is chosen, the cyclic time box is disabled.
        /// rB_Cyclic_CheckedChanged_1 also sets that box's enabled state and colour.
        /// </summary>
        private void rB_StateChange_CheckedChanged(object sender, EventArgs e)
        {
            if (this.rB_StateChange.Checked == true)
            {
                this.numUpDown_Cyclic.Enabled = false;
            }
            else
            {
                this.numUpDown_Cyclic.Enabled =true;
            }
        }

        /// <summary>
        /// The output size box and its unit label follow the checkbox, and the box turns grey
        /// (220,220,220) while it is disabled.
        /// </summary>
        private void cB_OutputSize_CheckedChanged_1(object sender, EventArgs e)
        {
            if (this.cB_OutputSize.Checked == true)
            {
                this.numUpDown_OutputSize.BackColor = Color.FromArgb(255, 255, 255);
                this.numUpDown_OutputSize.Enabled = true;
                this.lb_bytes1.Enabled = true;
            }
            else
            {
                this.numUpDown_OutputSize.BackColor = Color.FromArgb(220, 220, 220);
                this.numUpDown_OutputSize.Enabled = false;
                this.lb_bytes1.Enabled = false;
            }
        }

        /// <summary>
        /// Same enable and grey-out rule as for the output size, applied to the input size box and
        /// its label.
        /// </summary>
        private void cB_InputSize_CheckedChanged_1(object sender, EventArgs e)
        {
            if (this.cB_InputSize.Checked == true)
            {
                this.numUpDown_InputSize.BackColor = Color.FromArgb(255, 255, 255);
                this.numUpDown_InputSize.Enabled = true;
                this.lb_bytes2.Enabled = true;
            }
            else
            {
                this.numUpDown_InputSize.BackColor = Color.FromArgb(220, 220, 220);
                this.numUpDown_InputSize.Enabled = false;
                this.lb_bytes2.Enabled = false;
            }
        }

        private void cB_CheckRevisionNumber_CheckedChanged(object sender, EventArgs e)
        {
            if (this.cB_CheckRevisionNumber.Checked == true)
            {
                this.cB_CheckRevNum.Enabled = true;

            }
            else
            {
                this.cB_CheckRevNum.Enabled = false;
            }
        }

        /// <summary>
        /// Greys out and disables the multiplier box unless its checkbox is ticked.
        /// </summary>
        private void cB_SetMultiplier_CheckedChanged_1(object sender, EventArgs e)
        {
            if (this.cB_SetMultiplier.Checked == true)
            {
                this.numUpDown_Multiplier.BackColor = Color.FromArgb(255, 255, 255);
                this.numUpDown_Multiplier.Enabled = true;
            }
            else
            {
                this.numUpDown_Multiplier.BackColor = Color.FromArgb(220, 220, 220);
                this.numUpDown_Multiplier.Enabled = false;
            }
        }

        /// <summary>
        /// Enables the cyclic time box and its unit label only while cyclic mode is selected, and
        /// paints the box white or grey to match.
        /// </summary>
        private void rB_Cyclic_CheckedChanged_1(object sender, EventArgs e)
        {
            if (this.rB_Cyclic.Checked == true)
            {
                this.numUpDown_Cyclic.BackColor = Color.FromArgb(255, 255, 255);
                this.lb_ms6.Enabled = true;
                this.numUpDown_Cyclic.Enabled = true;
            }
            else
            {
                this.numUpDown_Cyclic.BackColor = Color.FromArgb(220, 220, 220);
                this.lb_ms6.Enabled = false;
                this.numUpDown_Cyclic.Enabled = false;
            }
        }

        /// <summary>
        /// The PDI watchdog box can be edited only while its checkbox is ticked.
        /// </summary>
        private void cB_SetPDIWatchdog_CheckedChanged(object sender, EventArgs e)
        {
            if (this.cB_SetPDIWatchdog.Checked == true)
            {
                this.numeUpDown_PDIWatchdog.BackColor = Color.FromArgb(255, 255, 255);
                this.numeUpDown_PDIWatchdog.Enabled = true;
            }
            else
            {
                this.numeUpDown_PDIWatchdog.BackColor = Color.FromArgb(220, 220, 220);
                this.numeUpDown_PDIWatchdog.Enabled = false;
            }
        }

        /// <summary>
        /// The SM watchdog box can be edited only while its checkbox is ticked.
        /// </summary>
        private void cB_SetSMWatchdog_CheckedChanged(object sender, EventArgs e)
        {
            if (this.cB_SetSMWatchdog.Checked == true)
            {
                this.numeUpDown_SMWatchdog.BackColor = Color.FromArgb(255, 255, 255);
                this.numeUpDown_SMWatchdog.Enabled = true;
            }
            else
            {
                this.numeUpDown_SMWatchdog.BackColor = Color.FromArgb(220, 220, 220);
                this.numeUpDown_SMWatchdog.Enabled = false;
            }
        }

        /// <summary>
        /// Re-runs the tab selection handler with null sender and arguments after the UI culture
        /// changes, so that handler must accept nulls.
        /// </summary>
        private void cultureManager1_UICultureChanged(CultureInfo newCulture)
        {
            CultureInfo uiCulture = Infralution.Localization.CultureManager.ApplicationUICulture;
            tabControl_SelectedIndexChanged(null, null);
        }

        /// <summary>
        /// Records the operation mode change as an undo pair. Each snapshot carries the selected
        /// mode and the full ini text read from disk.
        /// </summary>
        private void cB_OperationMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            EIPBuilder.NetworkNode.BaseOperator OperNetwork = EIPBuilder.Utility.ProjectInfo.GetOperator();
            // The combo's Tag still holds the previously selected text at this point, so the
            // "before" snapshot records the old mode. The Tag only takes the new text after the
            // mode has been written. Both snapshots carry the device ini, which undo writes back.
            EcatUtility.SlaveSettingTabState.OperationMode = this.cB_OperationMode.Tag.ToString();
            EcatUtility.SlaveSettingTabState.DeviceIni = System.IO.File.ReadAllText(DeviceIni.IniPath);
            EcatUtility.SlaveSettingTabState.DeviceIniPath = DeviceIni.IniPath;
            EcatUtility.UndoRedoMemonto.Push(OperNetwork.GetNetwork(), NodeId, ModuleId, IsRight, true);
            SetOperationMode(this.cB_OperationMode.Text);
            this.cB_OperationMode.Tag = this.cB_OperationMode.Text;
            EcatUtility.SlaveSettingTabState.OperationMode = this.cB_OperationMode.Text;
            EcatUtility.SlaveSettingTabState.DeviceIni = System.IO.File.ReadAllText(DeviceIni.IniPath);
            EcatUtility.UndoRedoMemonto.Push(OperNetwork.GetNetwork(), NodeId, ModuleId, IsRight, false);
        }

        /// <summary>
        /// Writes the selected mode description into the OpMode section and saves the ini at once,
        /// so the file on disk holds the new mode before the after snapshot reads it back.
        /// </summary>
        public void SetOperationMode(string selectDesc)
        {
            DeviceIni.WriteString("OpMode", "SelectDesc", selectDesc);
            DeviceIni.SaveToFile();
        }

        /// <summary>
        /// Rebuilds the slot tree from scratch with one row per slot in ModuleEcat.Slots.SlotList.
        /// Each row's Tag holds its SlotInfo, which the other slot handlers read back.
        /// </summary>
        private void CreateSlotTreeList()
        {
            ClearModuleInfo();
            this.treeListSlot.Nodes.Clear();
            foreach (var slotInfo in ModuleEcat.Slots.SlotList)
            {
                // A null module type marks an empty slot. Its label ends in "[--]" with no space,
                // for example "003 : SlotName[--]", while a filled slot reads "003 : SlotName
                // [Module] (Detail)".
                var module = ModuleEcat.GetModuleType(slotInfo);
                if (module == null)
                {
                    var slotName = TryGetEnglishNameType(slotInfo.SlotSpec.NameList);
                    var label = slotInfo.SlotIndex.ToString("d3") + " : " + slotName + "[--]";
                    var node = this.treeListSlot.Nodes.Add(new object[] { label });
                    node.Tag = slotInfo;
                }
                else
                {
                    var slotName = TryGetEnglishNameType(slotInfo.SlotSpec.NameList);
                    var detailName = TryGetEnglishNameType(module.DetailNameList);
                    var label = slotInfo.SlotIndex.ToString("d3") + " : " + slotName + " [" + module.Name + "] (" + detailName + ")";
                    var node = this.treeListSlot.Nodes.Add(new object[] { label });
                    node.Tag = slotInfo;
                }
            }

            // Calls the focus handler directly so the detail labels and the plug and unplug
            // buttons match the current focus. With no focused row, both buttons end up disabled.
            treeListSlot_FocusedNodeChanged(this.treeListSlot, new DevExpress.XtraTreeList.FocusedNodeChangedEventArgs(null, this.treeListSlot.FocusedNode));
        }

        /// <summary>
        /// Updates only the focused row's "SlotList" cell after a plug or unplug, instead of
        /// rebuilding the whole tree. A focused node must exist, because its Tag is read without a
        /// null check.
        /// </summary>
        private void RefreshSlotTreeList()
        {
            var node = this.treeListSlot.FocusedNode;
            var slotInfo = (node.Tag as SlotInfo);
            if (slotInfo == null) { return; }

            var module = ModuleEcat.GetModuleType(slotInfo);
            if (module == null)
            {
                var slotName = TryGetEnglishNameType(slotInfo.SlotSpec.NameList);
                var label = slotInfo.SlotIndex.ToString("d3") + " : " + slotName + "[--]";
                node.SetValue("SlotList", label);
            }
            else
            {
                var slotName = TryGetEnglishNameType(slotInfo.SlotSpec.NameList);
                var detailName = TryGetEnglishNameType(module.DetailNameList);
                var label = slotInfo.SlotIndex.ToString("d3") + " : " + slotName + " [" + module.Name + "] (" + detailName + ")";
                node.SetValue("SlotList", label);
            }

            treeListSlot_FocusedNodeChanged(this.treeListSlot, new DevExpress.XtraTreeList.FocusedNodeChangedEventArgs(null, this.treeListSlot.FocusedNode));
        }

        /// <summary>
        /// Picks a display name from a localized name list. An empty list gives an empty string.
        /// Otherwise the entry with LCID 0x0409 (English, United States) wins, and if none has it,
        /// the first entry is used. For example, entries with LCIDs 0x0407 and 0x0409 give the
        /// second name, while a single entry without an LCID gives that entry's name.
        /// </summary>
        private string TryGetEnglishNameType(List<NameTypeInfo> nameTypeList)
        {
            if (nameTypeList.Any() == false) { return string.Empty; }

            var nameInfo = nameTypeList.FirstOrDefault(x => x.LcId.HasValue && x.LcId.Value == 0x0409);
            if (nameInfo == null)
            {
                return nameTypeList.FirstOrDefault().Name;
            }
            return nameInfo.Name;
        }


        /// <summary>
        /// Blanks every slot and module detail label. This is done before a tree rebuild and before
        /// every focus change, so details from an earlier slot never stay on screen.
        /// </summary>
        private void ClearModuleInfo()
        {
            this.labelControlVendorName.Text = string.Empty;
            this.labelControlSlotName.Text = string.Empty;
            this.labelControlSlotIndex.Text = string.Empty;
            this.labelControlModuleDetailName.Text = string.Empty;
            this.labelControlModuleName.Text = string.Empty;
            this.labelControlModuleIdent.Text = string.Empty;
        }

        /// <summary>
        /// Fills the detail labels for the focused slot and sets the plug and unplug buttons. The
        /// vendor name is shown even when no slot is focused.
        /// </summary>
        private void treeListSlot_FocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
        {
            ClearModuleInfo();
            this.labelControlVendorName.Text = this.ModuleEcat.Vendor.Name;
            if (e.Node == null)
            {
                this.simpleButtonPlug.Enabled = false;
                this.simpleButtonUnplug.Enabled = false;
                return;
            }

            var slotInfo = e.Node.Tag as SlotInfo;
            if (slotInfo == null)
            {
                this.simpleButtonPlug.Enabled = false;
                this.simpleButtonUnplug.Enabled = false;
                return;
            }

            this.labelControlSlotName.Text = TryGetEnglishNameType(slotInfo.SlotSpec.NameList);
            this.labelControlSlotIndex.Text = slotInfo.SlotIndex.ToString("d3");
            // An empty slot can only be plugged, so Plug is enabled, Unplug is disabled and the
            // module labels stay blank.
            if (slotInfo.Empty)
            {
                this.simpleButtonPlug.Enabled = true;
                this.simpleButtonUnplug.Enabled = false;
                return;
            }
            // For a filled slot only Unplug is enabled here. Plug keeps whatever state it already
            // had.
            this.simpleButtonUnplug.Enabled = true;
            var module = ModuleEcat.GetModuleType(slotInfo);
            this.labelControlModuleDetailName.Text = TryGetEnglishNameType(module.DetailNameList);
            this.labelControlModuleName.Text = module.Name;
            // The module ident is shown in upper-case hex, for example 255 becomes "FF".
            this.labelControlModuleIdent.Text = module.ModuleIdent.ToString("X");
        }

        //雙按插入Slot
        private void treeListSlot_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            if (this.treeListSlot.FocusedNode == null) { return; }
            var slotInfo = this.treeListSlot.FocusedNode.Tag as SlotInfo;
            if (slotInfo == null) { return; }

            // Opens the same add-slot dialog as the Plug button. After OK, the focused row is
            // relabelled and the project tree is rebuilt in whichever parent form is set.
            var form = new ECAT.AddSlotForm(ModuleEcat, slotInfo, DeviceIni);
            var dr = form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                RefreshSlotTreeList();
                ecatCouplerForm?.mainForm.GetProjTreeForm().InitForm();
                NwForm?.mainForm.GetProjTreeForm().InitForm();

            }
        }

        /// <summary>
        /// Opens the add-slot dialog for the focused slot, whether or not the slot is empty. The
        /// dialog gets DeviceIni, and on OK the row and the project trees are refreshed.
        /// </summary>
        private void simpleButtonPlug_Click(object sender, EventArgs e)
        {
            if (this.treeListSlot.FocusedNode == null) { return; }
            var slotInfo = this.treeListSlot.FocusedNode.Tag as SlotInfo;
            if (slotInfo == null) { return; }

            var form = new ECAT.AddSlotForm(ModuleEcat, slotInfo, DeviceIni);
            var dr = form.ShowDialog();
            if (form.DialogResult == DialogResult.OK)
            {
                RefreshSlotTreeList();
                ecatCouplerForm?.mainForm.GetProjTreeForm().InitForm();
                NwForm?.mainForm.GetProjTreeForm().InitForm();
            }
        }

        /// <summary>
        /// Unplugs the module from the focused slot inside one undo pair. Each snapshot carries the
        /// full ini text, since removing the module also edits the ini.
        /// </summary>
        private void simpleButtonUnplug_Click(object sender, EventArgs e)
        {
            if (this.treeListSlot.FocusedNode == null) { return; }
            var slotInfo = this.treeListSlot.FocusedNode.Tag as SlotInfo;
            if (slotInfo == null) { return; }
            EIPBuilder.NetworkNode.BaseOperator OperNetwork = EIPBuilder.Utility.ProjectInfo.GetOperator();
            int nodeAddress = -1;
            int ModIndex = -1;
            bool IsSlotRight = true;
            // The node address and module index come from ModuleEcat itself rather than from the
            // form's own fields, and the slot is always treated as right (IsSlotRight is true).
            EcatUtility.GetNodeIdModuleIdFromModuleECAT(ModuleEcat, out nodeAddress, out ModIndex);
            EcatUtility.SlaveSettingTabState.DeviceIni = System.IO.File.ReadAllText(DeviceIni.IniPath);
            EcatUtility.SlaveSettingTabState.DeviceIniPath = DeviceIni.IniPath;
            EcatUtility.UndoRedoMemonto.Push(OperNetwork.GetNetwork(), nodeAddress, ModIndex, IsSlotRight, true);
            if (slotInfo.Empty == false)
            {
                // The module is looked up while the slot still holds it. Its Rx and Tx PDO entries
                // are removed from the ini before UnplugModule empties the slot.
                var module = ModuleEcat.GetModuleType(slotInfo);
                EcatUtility.RemovePdoToIni(ModuleEcat, slotInfo, module, PdoType.RxPdo, DeviceIni.IniPath);
                EcatUtility.RemovePdoToIni(ModuleEcat, slotInfo, module, PdoType.TxPdo, DeviceIni.IniPath);
                ModuleEcat.UnplugModule(slotInfo.SlotIndex);
                ecatCouplerForm?.mainForm.GetProjTreeForm().InitForm();
                NwForm?.mainForm.GetProjTreeForm().InitForm();
            }

            // The list is refreshed even when the slot was already empty, so the undo pair is
            // always completed. Both snapshots carry the device ini, which undo writes back.
            RefreshSlotTreeList();
            EcatUtility.SlaveSettingTabState.DeviceIni = System.IO.File.ReadAllText(DeviceIni.IniPath);
            EcatUtility.UndoRedoMemonto.Push(OperNetwork.GetNetwork(), nodeAddress, ModIndex, IsSlotRight, false);
        }

        /// <summary>
        /// Without Ctrl, Delete unplugs and Enter opens the plug dialog. Both handlers are called
        /// with null event arguments, which neither of them reads.
        /// </summary>
        private void treeListSlot_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control == false)
            {
                if (e.KeyCode == Keys.Delete)
                {
                    simpleButtonUnplug_Click(sender, null);
                }
            }

            if (e.Control == false)
            {
                if (e.KeyCode == Keys.Return)
                {
                    simpleButtonPlug_Click(sender, null);
                }
            }
        }

        /// <summary>
        /// Draws each slot row itself: an icon 14 pixels high, then the cell text 22 pixels to the
        /// right. Setting Handled stops the tree from drawing its default content over it.
        /// </summary>
        private void treeListSlot_CustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e)
        {
            var slotInfo = e.Node.Tag as SlotInfo;
            if (slotInfo == null) { return; }
            Image image = null;
            // An empty slot uses the slot's own image. For a filled slot, the module class image
            // is tried first, and the module's own image replaces it if present.
            if (slotInfo.Empty)
            {
                image = slotInfo.SlotSpec.SlotImageData16x14.ToImage(Color.FromArgb(0xff, 0, 0xff));
            }
            else
            {
                var module = ModuleEcat.GetModuleType(slotInfo);
                var moduleClass = slotInfo.SlotSpec.ModuleClassList.FirstOrDefault(x => x.Class == module.ModuleClass);
                if (moduleClass != null && string.IsNullOrWhiteSpace(moduleClass.ImageData16x14) == false)
                {
                    image = moduleClass.ImageData16x14.ToImage(Color.FromArgb(0xff, 0, 0xff));
                }

                if (string.IsNullOrWhiteSpace(module.ModuleImageData16x14) == false)
                {
                    image = module.ModuleImageData16x14.ToImage(Color.FromArgb(0xff, 0, 0xff));
                }
            }

            int offsetOfImage = 0;
            if(image==null)
            {
                // When no image is found, unknown.png is loaded from the project folder on every
                // draw, with backslashes changed to the platform separator, and the icon is
                // shifted 4 pixels to the right.
                image = Bitmap.FromFile((EIPBuilder.Utility.ProjectInfo.EcatProjectPath+@"\ENIBuilder\EtherCATImage\unknown.png").Replace('\\', System.IO.Path.DirectorySeparatorChar));
                offsetOfImage = 4;
            }

            var location = e.Bounds.Location;
            location.Offset(offsetOfImage, 2);
            e.Appearance.DrawBackground(e.Cache, e.Bounds);
            // The width is image.Width * 16 / image.Height in integer division, with the height
            // fixed at 14. For example, a 32x28 image is drawn 18 by 14.
            e.Graphics.DrawImage(image, new Rectangle(location, new Size(image.Width * 16 / image.Height, 14)));

            location = e.Bounds.Location;
            location.Offset(22,0);
            e.Appearance.DrawString(e.Cache, e.CellText, new Rectangle(location, e.Bounds.Size));

            e.Handled = true;
        }

        /// <summary>
        /// Unticking the vendor check also unticks the product and revision checks. Those
        /// programmatic changes raise their own handlers, which push their own undo pairs nested
        /// inside this one.
        /// </summary>
        private void checkEditVendorID_CheckedChanged(object sender, EventArgs e)
        {
            EIPBuilder.NetworkNode.BaseOperator OperNetwork = EIPBuilder.Utility.ProjectInfo.GetOperator();
            int nodeAddress=-1;
            int ModIndex=-1;
            bool IsSlotRight=true;
            EcatUtility.GetNodeIdModuleIdFromModuleECAT(ModuleEcat,out nodeAddress,out ModIndex);
            EcatUtility.UndoRedoMemonto.Push(OperNetwork.GetNetwork(), nodeAddress, ModIndex, IsSlotRight, true);
            ModuleEcat.StartupChecking.CheckVendorId = this.checkEditVendorID.Checked;
            if (ModuleEcat.StartupChecking.CheckVendorId == false)
            {
                this.checkEditProductID.Checked = false;
                this.checkEditRevisionNo.Checked = false;
            }
            EcatUtility.UndoRedoMemonto.Push(OperNetwork.GetNetwork(), nodeAddress, ModIndex, IsSlotRight, false);
        }

        /// <summary>
        /// Ticking the product check forces the vendor check on, and unticking it clears the
        /// revision check, so the three checks stay ordered vendor, then product, then revision.
        /// </summary>
        private void checkEditProductID_CheckedChanged(object sender, EventArgs e)
        {
            EIPBuilder.NetworkNode.BaseOperator OperNetwork = EIPBuilder.Utility.ProjectInfo.GetOperator();
            int nodeAddress=-1;
            int ModIndex=-1;
            bool IsSlotRight=true;
            EcatUtility.GetNodeIdModuleIdFromModuleECAT(ModuleEcat, out nodeAddress, out ModIndex);
            EcatUtility.UndoRedoMemonto.Push(OperNetwork.GetNetwork(), nodeAddress, ModIndex, IsSlotRight, true);
            ModuleEcat.StartupChecking.CheckProductCode = this.checkEditProductID.Checked;
            if (ModuleEcat.StartupChecking.CheckProductCode)
            {
                this.checkEditVendorID.Checked = true;
            }
            else
            {
                this.checkEditRevisionNo.Checked = false;
            }
            EcatUtility.UndoRedoMemonto.Push(OperNetwork.GetNetwork(), nodeAddress, ModIndex, IsSlotRight, false);
        }

        /// <summary>
        /// The revision check maps to CheckType.EEq when ticked and to ENone when not. Any value
        /// other than ENone forces the product and vendor checks on, which in turn raises their
        /// handlers.
        /// </summary>
        private void checkEditRevisionNo_CheckedChanged(object sender, EventArgs e)
        {
            EIPBuilder.NetworkNode.BaseOperator OperNetwork = EIPBuilder.Utility.ProjectInfo.GetOperator();
            int nodeAddress=-1;
            int ModIndex=-1;
            bool IsSlotRight=true;
            EcatUtility.GetNodeIdModuleIdFromModuleECAT(ModuleEcat, out nodeAddress, out ModIndex);
            EcatUtility.UndoRedoMemonto.Push(OperNetwork.GetNetwork(), nodeAddress, ModIndex, IsSlotRight, true);
            if (!this.checkEditRevisionNo.Checked)
            {
                ModuleEcat.StartupChecking.CheckRevisionNo = CheckType.ENone;
            }
            else
            {
                ModuleEcat.StartupChecking.CheckRevisionNo = CheckType.EEq;
            }

            if (ModuleEcat.StartupChecking.CheckRevisionNo != CheckType.ENone)
            {
                this.checkEditProductID.Checked = true;
                this.checkEditVendorID.Checked = true;
            }
            EcatUtility.UndoRedoMemonto.Push(OperNetwork.GetNetwork(), nodeAddress, ModIndex, IsSlotRight, false);
        }

        #region Designer
        /// <summary>
        /// Disposes the designer component container, if it exists, only when called with disposing
        /// true, and then lets the base form release its own resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion
    }
}
