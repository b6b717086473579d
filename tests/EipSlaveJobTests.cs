/*
 * Drives the slave and master configuration tabs the way a user would and checks each result in
 * three places: the tab's tree lists, the device's ini file behind the tab, and the shared
 * TagForIsp.IoMappingDic. The mapping keys start with the slave's station address, for example
 * 1002 for node id 2, which the station address test changes to 1200. EipHarness reaches private
 * fields and handlers by name. A dialog that a click opens is answered by the callback given to
 * EipHarness.OnDialog before that click, and a message box by EipHarness.Answer. Each test builds
 * its own project with Project and closes the form in its finally block; tests that set Answer to
 * OK put it back to Yes there.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ECATBuilder;
using ECATBuilder.ECAT.Extension;
using EIPBuilder;
using EIPBuilder.EIP;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using DevExpress.XtraTreeList;
using DevExpress.XtraTreeList.Columns;
using DevExpress.XtraTreeList.Nodes;
using DevExpress.XtraTreeList.ViewInfo;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The slave and master tabs' jobs from MainForm on a project of three slaves dropped on the network diagram, each
    /// through the tab's own controls and dialogs (answered as a user would), with undo and redo from MainForm's menu.
    /// </summary>
    public class EipSlaveJobTests
    {

        /// <summary>MainForm with the three products of the list dropped on the network diagram (ids 1 IO, 2 drive, 3 coupler).</summary>
        private static MainForm Project()
        {
            // The drop order sets the node ids (1 IO, 2 drive, 3 coupler), and every call of
            // Slave(form, id, ...) below relies on them.
            MainForm form = EipHarness.Start();
            foreach (string product in new[] { "SAMPLE-IO", "SAMPLE-DRV", "SAMPLE-COUPLER" })
                Drop(form, product);
            return form;
        }

        private static void Drop(MainForm form, string product)
        {
            // The diagram is fetched on each call, so a drop always lands on the diagram the form
            // shows at that moment.
            NetworkDiagram diagram = form.GetNWForm().GetNetworkDiagram();
            // The product is looked up by its display text in the flattened product list; First
            // throws if no node has that exact text.
            var data = new DataObject(form.GetProdListForm().GetProductList().FlattenTree().First(n => n.Text == product));
            // Calls the diagram's private drag-drop handler directly with a Copy drop at 300,300,
            // so every product is dropped at the same point.
            EipHarness.Call(diagram, "diagram1_DragDrop", EipHarness.Get<object>(diagram, "diagram1"),
                new DragEventArgs(data, 0, 300, 300, DragDropEffects.Copy, DragDropEffects.Copy));
        }

        /// <summary>The slave tab of node id, on the tab page named.</summary>
        private static SlaveConfigForm Slave(MainForm form, int id, string page)
        {
            // Opens the bottom tab for the node with the CPU module id; the slave form is read
            // from the network form afterwards because this call decides which node it shows.
            form.GetNWForm().ShowBottomTab_Ecat(id, true, ModuleInfo.CPU_MOUDLE_ID);
            SlaveConfigForm slave = form.GetNWForm().EcatSlaveForm;
            // The tab page is chosen through the form's own TabControl, as a user's click on the
            // tab would choose it.
            var tabs = EipHarness.Get<TabControl>(slave, "tabControl");
            tabs.SelectedTab = EipHarness.Get<TabPage>(slave, page);
            // Lets the UI work queued by the tab change run before the test reads or clicks the
            // page's controls.
            EipHarness.Pump(50);
            return slave;
        }

        private static void Click(object form, string button)
        {
            // PerformClick raises the button's Click event the same way a user's click does.
            EipHarness.Get<Button>(form, button).PerformClick();
        }

        /// <summary>A left click into a tree list cell, as the user gives it: in its middle, or x pixels right of its content's left edge.</summary>
        private static void ClickCell(TreeList tree, TreeListNode node, int column, int x = -1)
        {
            // The tree's layout is recalculated with a real Graphics so that RowsInfo holds the
            // current row and cell bounds before they are searched.
            object viewInfo = EipHarness.Get<object>(tree, "ViewInfo");
            using (System.Drawing.Graphics g = tree.CreateGraphics())
                EipHarness.Call(viewInfo, "Calc", g);
            // First throws if the node has no row on screen, so the node must be visible when this
            // is called.
            var row = EipHarness.Get<System.Collections.IEnumerable>(viewInfo, "RowsInfo").Cast<RowInfo>().First(r => r.Node == node);
            // Columns are matched by AbsoluteIndex, so the column argument counts every column,
            // not only the visible ones.
            CellInfo info = row.Cells.First(c => EipHarness.Get<TreeListColumn>(c, "Column").AbsoluteIndex == column);
            // With no x the whole cell is used; with an x the editor's content bounds are used,
            // which start to the right of indent and check box.
            System.Drawing.Rectangle cell = x < 0 ? info.Bounds : info.EditorViewInfo.Bounds;
            // Only a mouse-down is sent, at mid-height. For example, x = 9 on column 0 of a PDO
            // row hits its check box, while the cell's middle only selects the row.
            EipHarness.Call(tree, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, x < 0 ? cell.X + cell.Width / 2 : cell.X + x, cell.Y + cell.Height / 2, 0));
        }

        /// <summary>Types text into a tree list cell as a user does: a click on the row, a click into the cell, the text, then the editor closed.</summary>
        private static void TypeInCell(TreeList tree, TreeListNode node, int column, string text)
        {
            // The first click focuses the row and the second, on the now focused cell, opens its
            // editor, so ActiveEditor is set when the text is written.
            ClickCell(tree, node, column);
            ClickCell(tree, node, column);
            tree.ActiveEditor.Text = text;
            // Closing the editor commits the text, and the tab's handlers then accept or refuse it
            // (see the duplicate symbol in the IO mapping test).
            EipHarness.Call(tree, "CloseEditor", true);
        }

        private static ModuleECAT Ecat(int id)
        {
            // Reads the node's module model from the project; the cast throws if the node's CPU
            // module is not a ModuleECAT.
            return (ModuleECAT)ProjectInfo.GetOperator().GetNode(id).CpuModule.ModuleBase;
        }

        [Fact]
        public void PdoMapping_EditAddsRenamesAndDeletesEntries_UndoAndDeleteThePdo()
        {
            MainForm form = Project();
            try
            {
                // Node 2 is the drive. Its output tree holds the PDO row at Nodes[0] and that
                // PDO's entries below it.
                SlaveConfigForm slave = Slave(form, 2, "tabPage_PdoMapping");
                var outputs = EipHarness.Get<DevExpress.XtraTreeList.TreeList>(slave, "cellMergeTreeList_Output");
                outputs.Focus();
                // The first entry of the first PDO is focused, so the edit button acts on that
                // PDO.
                outputs.FocusedNode = outputs.Nodes[0].Nodes[0];
                var ini = new Delta.IO.Ini(EipHarness.Get<string>(slave, "IniPath"));
                EipHarness.OnDialog<PdoSettingForm>(pdo =>
                {
                    var entries = EipHarness.Get<ListView>(pdo, "listView_Entry");
                    EipHarness.OnDialog<AddPdoEntryForm>(add => Click(add, "btnOk"));
                    Click(pdo, "btnAddEntry");
                    // An entry added with the dialog's defaults is named Reserve and comes after
                    // the existing Controlword.
                    Assert.Equal(new[] { "Controlword", "Reserve" }, entries.Items.Cast<ListViewItem>().Select(i => i.Text));
                    entries.Items[1].Selected = true;
                    Click(pdo, "btnDeleteEntry");
                    Assert.Equal(new[] { "Controlword" }, entries.Items.Cast<ListViewItem>().Select(i => i.Text));
                    EipHarness.OnDialog<EditPdoEntryForm>(edit => { EipHarness.Get<TextBox>(edit, "textBoxName").Text = "Control word"; Click(edit, "btnOk"); });
                    Click(pdo, "btnEditEntry");
                    EipHarness.Get<TextBox>(pdo, "textBox_Name").Text = "Drive control";
                    // OK both renames the PDO and applies the entry changes made in the dialog.
                    Click(pdo, "btnOk");
                });
                Click(slave, "btnPdoMappingEdit");

                // A PDO row shows its name and its sync manager separated by a comma; entry rows
                // show only the entry name.
                Assert.Equal(new[] { "Drive control,Outputs", "Control word" }, outputs.GetNodeList().Select(n => n.GetValue(0)));
                ini = new Delta.IO.Ini(ini.IniPath);
                // Edited sections are marked with Symbol Edit, and EntrySections lists the PDO's
                // one remaining entry.
                Assert.Equal("Edit", ini.ReadString("RxPdo_0", "Symbol", ""));
                Assert.Equal("RxPdo_0_Entry_0", ini.ReadString("RxPdo_0", "EntrySections", ""));
                Assert.Equal("Edit", ini.ReadString("RxPdo_0_Entry_0", "Symbol", ""));
                // The mapping name joins the PDO name and the entry name with a dot.
                Assert.Equal("Drive control.Control word", TagForIsp.IoMappingDic["1002.5632.24640.0"].Name);

                // Undo takes the PDO back to its name before the edit, Control (compare
                // SAMPLE-DRV[1002].Control.Controlword in the master test).
                EipHarness.Call(form, "Menu_Undo_ItemClick", null, null);
                Assert.Equal("Control", new Delta.IO.Ini(ini.IniPath).ReadString("RxPdo_0", "Name", ""));

                // The tab is reopened after undo, and the PDO's first entry is focused again so
                // that the delete acts on that PDO.
                slave = Slave(form, 2, "tabPage_PdoMapping");
                outputs.Focus();
                outputs.FocusedNode = outputs.Nodes[0].Nodes[0];
                EipHarness.Get<Button>(slave, "btnPdoMappingDelete").Focus();   // as the user's click on it
                Click(slave, "btnPdoMappingDelete");
                Assert.Empty(outputs.Nodes);
                // A deleted PDO keeps its section in the ini, marked Symbol Remove, and every
                // mapping key of station 1002 is gone.
                Assert.Equal("Remove", new Delta.IO.Ini(ini.IniPath).ReadString("RxPdo_0", "Symbol", ""));
                Assert.DoesNotContain(TagForIsp.IoMappingDic.Keys, k => k.StartsWith("1002."));
            }
            finally { form.Close(); }
        }

        [Fact]
        public void PdoAssignment_UncheckedAndCheckedAgain_KeepsTheSymbols()
        {
            MainForm form = Project();
            try
            {
                // A symbol is given to one of node 1's input keys before the tab opens, so the
                // test can check that it survives the PDO being unassigned.
                Assert.True(TagForIsp.UpdateSymbolIOMappingDic("1001.6656.24576.1", "Start_1"));
                SlaveConfigForm slave = Slave(form, 1, "tabPage_PdoMapping");
                var inputs = EipHarness.Get<TreeList>(slave, "cellMergeTreeList_Input");
                string path = EipHarness.Get<string>(slave, "IniPath");
                ClickCell(inputs, inputs.Nodes[0], 0);   // on the PDO's row beside its check box: selects it only
                // An assigned PDO has its sync manager name, Inputs, in Sm.
                Assert.Equal("Inputs", new Delta.IO.Ini(path).ReadString("TxPdo_0", "Sm", "-1"));
                // The click at x = 9 unchecks the PDO: the row shows -1 as its sync manager, Sm is
                // written empty and the PDO's mapping key is removed.
                ClickCell(inputs, inputs.Nodes[0], 0, 9);
                Assert.Equal("Inputs,-1", inputs.Nodes[0].GetValue(0));
                Assert.Equal("", new Delta.IO.Ini(path).ReadString("TxPdo_0", "Sm", "-1"));
                Assert.DoesNotContain("1001.6656.24576.1", TagForIsp.IoMappingDic.Keys);

                // Checking it again writes Inputs back and brings the key back with its earlier
                // symbol Start_1.
                ClickCell(inputs, inputs.Nodes[0], 0, 9);
                Assert.Equal("Inputs", new Delta.IO.Ini(path).ReadString("TxPdo_0", "Sm", "-1"));
                Assert.Equal("Start_1", TagForIsp.IoMappingDic["1001.6656.24576.1"].Symbol);
            }
            finally { form.Close(); }
        }

        [Fact]
        public void IoMapping_SymbolTypedAutoFilledAndCleared_Undo()
        {
            MainForm form = Project();
            try
            {
                SlaveConfigForm slave = Slave(form, 1, "tabPage_IOMapping");
                var tree = EipHarness.Get<TreeList>(slave, "IOMapping_TreeList");
                // Reads node 1's three mapping entries in a fixed order, with null shown as an
                // empty string; the indexer throws if a key is missing.
                Func<string[]> symbols = () => new[] { "1001.6656.24576.1", "1001.5632.28672.1", "1001.5632.28672.2" }.Select(k => TagForIsp.IoMappingDic[k].Symbol ?? "").ToArray();

                // Column 4 holds the symbol and column 5 the comment.
                TypeInCell(tree, tree.Nodes[0], 4, "Start_1");
                TypeInCell(tree, tree.Nodes[1], 5, "first lamp");
                // The comparison ignores case, so start_1 clashes with Start_1 on row 0.
                TypeInCell(tree, tree.Nodes[1], 4, "start_1");   // taken (case aside): refused, the cell shows the row's symbol again
                Assert.Equal(new[] { "Start_1", "", "" }, symbols());
                Assert.Equal("", tree.Nodes[1].GetValue(4));
                Assert.Equal("first lamp", TagForIsp.IoMappingDic["1001.5632.28672.1"].Comment);

                Click(slave, "btnAutoFillSymbol");
                // Auto-fill keeps Start_1 and names the empty rows after the station and the
                // entry; the second name gets _1 so that the two stay unique.
                Assert.Equal(new[] { "Start_1", "_1001_Outputs_Status", "_1001_Outputs_Status_1" }, symbols());
                Assert.Equal("_1001_Outputs_Status", tree.Nodes[1].GetValue(4));
                Click(slave, "btnClearSymbol");
                Assert.Equal(new[] { "", "", "" }, symbols());

                // One undo takes back only the clear, so the auto-filled names come back rather
                // than the typed ones.
                EipHarness.Call(form, "Menu_Undo_ItemClick", null, null);
                Assert.Equal(new[] { "Start_1", "_1001_Outputs_Status", "_1001_Outputs_Status_1" }, symbols());
            }
            finally { form.Close(); }
        }

        [Fact]
        public void InitCommands_NewEditCopyToTheSameDeviceDelete_Undo()
        {
            MainForm form = Project();
            try
            {
                // A second drive is dropped so that the copy dialog lists exactly one other device
                // of the same product; the new node has the largest id.
                Drop(form, "SAMPLE-DRV");
                int second = ProjectInfo.GetOperator().GetAllNodeId().Max();
                SlaveConfigForm slave = Slave(form, 2, "tabPage_InitCmd");
                var tree = EipHarness.Get<TreeList>(slave, "treeList_InitCmd");
                string path = EipHarness.Get<string>(slave, "IniPath");
                // Each row is written as index:subindex=value from columns 2 and 3.
                Func<string> rows = () => string.Join("|", tree.GetNodeList().Select(n => n.GetValue(2) + "=" + n.GetValue(3)));

                // The new command is 0x6040 with data 0F00. It comes after the drive's existing
                // 0x6060 command.
                EipHarness.OnDialog<AddCoEInitCommandForm>(add =>
                {
                    EipHarness.Get<TextBox>(add, "textBox_Index").Text = "0x6040";
                    EipHarness.Get<TextBox>(add, "textBox_Data").Text = "0F00";
                    Click(add, "btnOk");
                });
                Click(slave, "btnInitCmdNew");
                tree.Focus();
                // Moving the focus away and back makes sure the first row's focus change is seen
                // before the edit.
                tree.FocusedNode = tree.Nodes[1];
                tree.FocusedNode = tree.Nodes[0];
                EipHarness.OnDialog<AddCoEInitCommandForm>(edit => { EipHarness.Get<TextBox>(edit, "textBox_Data").Text = "0100"; Click(edit, "btnOk"); });
                Click(slave, "btnInitCmdEdit");
                // The edited 0x6060 command stores data 0100, which the tree shows as 1.
                Assert.Equal("0x6060:000=1|0x6040:000=0F00", rows());
                var ini = new Delta.IO.Ini(path);
                // Section names carry the index in decimal: 0x6060 is 24672 and 0x6040 is 24640.
                // An edited command is marked Edit and a new one Add.
                Assert.Equal("Edit", ini.ReadString("InitCmd_24672_0", "Symbol", ""));
                Assert.Equal("Add", ini.ReadString("InitCmd_24640_0", "Symbol", ""));

                EipHarness.OnDialog<CopyInitCmdForm>(copy =>
                {
                    EipHarness.Get<TreeList>(copy, "treeList_CopyInitCmd").Nodes.Single().Checked = true;
                    Click(copy, "btnOk");
                });
                Click(slave, "btnInitCmdCopy");
                // The target device's ini lives in the project folder, named with ~ and the
                // module's CreateTime.
                var copied = new Delta.IO.Ini(ProjectInfo.ProjectPath + "\\~" + ProjectInfo.GetOperator().GetNode(second).CpuModule.CreateTime + ".ini");
                // The copy brings both commands, in the source's order and with the source's data.
                Assert.Equal("InitCmd_24672_0,InitCmd_24640_0", copied.ReadString("Device", "InitCmdSections", ""));
                Assert.Equal("0100", copied.ReadString("InitCmd_24672_0", "Data", ""));
                Assert.Equal("0F00", copied.ReadString("InitCmd_24640_0", "Data", ""));

                tree.FocusedNode = tree.Nodes[1];
                // OK answers the delete confirmation.
                EipHarness.Answer = DialogResult.OK;
                Click(slave, "btnInitCmdDelete");
                Assert.Equal("0x6060:000=1", rows());
                Assert.Equal("InitCmd_24672_0", new Delta.IO.Ini(path).ReadString("Device", "InitCmdSections", ""));
                // An enum type with gapped values (Enum 0 "Off", Enum 2 "On"): value 2 shows "On".
                EipHarness.Get<Delta.IO.Ini>(slave, "DeviceIni").WriteString("InitCmd_24672_0", "Type", "DT_GAP");
                EipHarness.Get<Delta.IO.Ini>(slave, "DeviceIni").WriteString("InitCmd_24672_0", "Data", "02");
                // Rebuilds the tree from DeviceIni, so the values written straight into the ini on
                // the lines above are shown.
                EipHarness.Call(slave, "CreateInitCmdTreeList");
                Assert.Equal("0x6060:000=On", rows());

                // Undo brings back the deleted 0x6040 section in the section list.
                EipHarness.Call(form, "Menu_Undo_ItemClick", null, null);
                Assert.Equal("InitCmd_24672_0,InitCmd_24640_0", new Delta.IO.Ini(path).ReadString("Device", "InitCmdSections", ""));
            }
            finally
            {
                // Puts back the Yes answer that the other tests expect.
                EipHarness.Answer = DialogResult.Yes;
                form.Close();
            }
        }

        [Fact]
        public void Parameters_AddedFromTheObjectListAndDeleted_Undo()
        {
            MainForm form = Project();
            try
            {
                SlaveConfigForm slave = Slave(form, 1, "tabPage_Para");
                var tree = EipHarness.Get<TreeList>(slave, "treeList_Parameter");
                // Each row is written as index:subindex and name.
                Func<string> rows = () => string.Join("|", tree.GetNodeList().Select(n => n.GetValue(0) + " " + n.GetValue(1)));
                EipHarness.OnDialog<AddSlaveParameterForm>(add =>
                {
                    var objects = EipHarness.Get<TreeList>(add, "treeList_Parameter");   // 0x1C12 with subindex 1, 0x6060
                    objects.FocusedNode = objects.Nodes.Last();
                    // Each focus change is followed by the dialog's Click handler, which picks the
                    // focused object as a user's click does.
                    EipHarness.Call(add, "treeList_Parameter_Click", objects, EventArgs.Empty);
                    objects.FocusedNode = objects.Nodes[0].Nodes[0];
                    EipHarness.Call(add, "treeList_Parameter_Click", objects, EventArgs.Empty);
                    Click(add, "btnOk");
                });
                Click(slave, "btnParaAdd");
                // The rows come out ordered by index, not in the order they were picked.
                Assert.Equal("0x1C12:001 SubIndex 001|0x6060:000 Mode", rows());
                tree.FocusedNode = tree.Nodes[0];
                // OK answers the delete confirmation.
                EipHarness.Answer = DialogResult.OK;
                Click(slave, "btnParaDelete");
                Assert.Equal("0x6060:000 Mode", rows());
                // The monitor list holds index and subindex in decimal: 24672 is 0x6060, and after
                // undo 7186 is 0x1C12.
                Assert.Equal(new[] { "24672:0" }, Ecat(1).GetObjectMonitorList().Select(o => o.Index + ":" + o.SunIndex));

                EipHarness.Call(form, "Menu_Undo_ItemClick", null, null);
                Assert.Equal(new[] { "7186:1", "24672:0" }, Ecat(1).GetObjectMonitorList().Select(o => o.Index + ":" + o.SunIndex));
            }
            finally
            {
                EipHarness.Answer = DialogResult.Yes;
                form.Close();
            }
        }

        [Fact]
        public void DistributedClock_OperationModeChosen_UndoAndRedo()
        {
            MainForm form = Project();
            try
            {
                SlaveConfigForm slave = Slave(form, 1, "tabPage_distributedClock");
                var mode = EipHarness.Get<DevExpress.XtraEditors.ComboBoxEdit>(slave, "cB_OperationMode");
                string path = EipHarness.Get<string>(slave, "IniPath");
                Func<string> chosen = () => new Delta.IO.Ini(path).ReadString("OpMode", "SelectDesc", "");
                // Before the master's cycle time is changed, node 1 runs Free Run with a sync unit
                // cycle of 2000.
                Assert.Equal("Free Run", mode.Text);
                Assert.Equal("2000", EipHarness.Get<Control>(slave, "tB_SyncUnitCycle").Text);

                // Setting SelectedIndex raises the combo's change handler, which writes the chosen
                // mode's description to the OpMode section.
                mode.SelectedIndex = 1;
                Assert.Equal("DC-Synchron", chosen());
                EipHarness.Call(form, "Menu_Undo_ItemClick", null, null);
                Assert.Equal("Free Run", chosen());
                // Undo updates the combo box as well as the ini.
                Assert.Equal("Free Run", mode.Text);
                EipHarness.Call(form, "Menu_Redo_ItemClick", null, null);
                Assert.Equal("DC-Synchron", chosen());
            }
            finally { form.Close(); }
        }

        [Fact]
        public void Modules_PlugAndUnplug_UndoAndRedo()
        {
            MainForm form = Project();
            try
            {
                SlaveConfigForm slave = Slave(form, 3, "tabPage_Modules");
                var slots = EipHarness.Get<TreeList>(slave, "treeListSlot");
                string path = EipHarness.Get<string>(slave, "IniPath");
                Func<string> pdos = () => new Delta.IO.Ini(path).ReadString("Device", "RxPdoSections", "");
                // Slots 1 and 2 are each focused and filled with the add dialog's default module;
                // each callback is registered before its own click.
                foreach (int slot in new[] { 1, 2 })
                {
                    slots.FocusedNode = slots.Nodes[slot];
                    EipHarness.OnDialog<ECATBuilder.ECAT.AddSlotForm>(add => Click(add, "btnOk"));
                    Click(slave, "simpleButtonPlug");
                }
                // A filled slot row shows the slot number in three digits, the module name and its
                // description.
                Assert.Equal("001 : Slot [SAMPLE-DO8] (8 digital outputs)", slots.Nodes[1].GetValue(0));
                // Each plugged slot adds one RxPdo section named after its slot.
                Assert.Equal("RxPdo_Slot1_0,RxPdo_Slot2_0", pdos());
                Assert.Contains("1003.5633.28688.1", TagForIsp.IoMappingDic.Keys);   // 0x1601, 0x7010:1: moved by the slot's increments

                slots.FocusedNode = slots.Nodes[1];
                Click(slave, "simpleButtonUnplug");
                // An emptied slot shows Slot[--], and its PDO section and mapping keys are
                // removed.
                Assert.Equal("001 : Slot[--]", slots.Nodes[1].GetValue(0));
                Assert.Equal("RxPdo_Slot2_0", pdos());
                Assert.DoesNotContain("1003.5633.28688.1", TagForIsp.IoMappingDic.Keys);

                EipHarness.Call(form, "Menu_Undo_ItemClick", null, null);
                // The coupler has four slots, and an empty slot has a null ModuleIdent; undo fills
                // slot 1 again.
                Assert.Equal(new uint?[] { null, 0x4001, 0x4001, null }, Ecat(3).Slots.SlotList.Select(x => x.ModuleIdent));
                Assert.Equal("RxPdo_Slot1_0,RxPdo_Slot2_0", pdos());
                EipHarness.Call(form, "Menu_Redo_ItemClick", null, null);
                Assert.Equal("RxPdo_Slot2_0", pdos());
            }
            finally { form.Close(); }
        }

        [Fact]
        public void Master_CycleTimeIoMappingExportAndImportAsXlsxDisableAllSlaves_Undo()
        {
            MainForm form = Project();
            try
            {
                // Id 0 opens the master's tab instead of a slave's.
                form.GetNWForm().ShowBottomTab_Ecat(0, true, ModuleInfo.CPU_MOUDLE_ID);
                MasterConfigForm master = form.GetNWForm().EcatMasterForm;
                // The first cycle time entry is 1000 µs, and it is passed on to the slaves' sync
                // unit cycle (2000 before, in the distributed clock test).
                EipHarness.Get<DevExpress.XtraEditors.ComboBoxEdit>(master, "comboBoxCycleTime").SelectedIndex = 0;
                Assert.Equal(1000u, ((NodeECAT)ProjectInfo.GetOperator().GetMasterNode().NodeBase).CycleTimeUs);
                Assert.Equal("1000", EipHarness.Get<Control>(Slave(form, 1, "tabPage_distributedClock"), "tB_SyncUnitCycle").Text);

                // The master tab is shown again because Slave() switched the bottom tab to node 1.
                form.GetNWForm().ShowBottomTab_Ecat(0, true, ModuleInfo.CPU_MOUDLE_ID);
                var tabs = EipHarness.Get<TabControl>(master, "tabControl");
                tabs.SelectedTab = EipHarness.Get<TabPage>(master, "tabPage_IOMapping");
                var io = EipHarness.Get<TreeList>(master, "treeList_MasterIOMapping");
                // Master rows are named product[station].PDO.entry; node 1's outputs come first
                // and its inputs last.
                Assert.Equal(new[] { "SAMPLE-IO[1001].Outputs.Status", "SAMPLE-IO[1001].Outputs.Status_1", "SAMPLE-DRV[1002].Control.Controlword", "SAMPLE-IO[1001].Inputs.In" },
                    io.GetNodeList().Select(n => n.GetValue(0)));

                string xlsx = System.IO.Path.Combine(ProjectInfo.ProjectPath, "io.xlsx");
                // The path given here is the one the save dialog returns.
                EipHarness.AnswerFileDialog(xlsx);
                Click(master, "btnExport");
                using (var package = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(xlsx)))
                {
                    var sheet = package.Workbook.Worksheets[1];
                    // Row 1 is the header, so the four mappings fill rows 2 to 5 and the drive's
                    // Controlword is on row 4. Column 1 holds the key and column 2 the name;
                    // columns 3 and 4 take the symbol and the comment on import.
                    Assert.Equal(5, sheet.Dimension.End.Row);
                    Assert.Equal("1002.5632.24640.0", sheet.Cells[4, 1].Text);
                    Assert.Equal("SAMPLE-DRV[1002].Control.Controlword", sheet.Cells[4, 2].Text);
                }
                // Two imports in a row let the undo below be checked to step back only to the
                // first import.
                foreach (string symbol in new[] { "Drive_control", "Drive_word" })
                {
                    using (var package = new OfficeOpenXml.ExcelPackage(new System.IO.FileInfo(xlsx)))
                    {
                        package.Workbook.Worksheets[1].Cells[4, 3].Value = symbol;
                        package.Workbook.Worksheets[1].Cells[4, 4].Value = "word 1";
                        package.Save();
                    }
                    EipHarness.AnswerFileDialog(xlsx);
                    Click(master, "btnImport");
                }
                Assert.Equal("Drive_word", TagForIsp.IoMappingDic["1002.5632.24640.0"].Symbol);
                Assert.Equal("word 1", TagForIsp.IoMappingDic["1002.5632.24640.0"].Comment);
                // The master's IO tree shows the imported symbol in column 4 of the drive's row.
                Assert.Equal("Drive_word", io.Nodes[2].GetValue(4));
                EipHarness.Call(form, "Menu_Undo_ItemClick", null, null);
                Assert.Equal("Drive_control", TagForIsp.IoMappingDic["1002.5632.24640.0"].Symbol);

                form.GetNWForm().ShowBottomTab_Ecat(0, true, ModuleInfo.CPU_MOUDLE_ID);
                tabs.SelectedTab = EipHarness.Get<TabPage>(master, "tabPage_General");
                var disable = EipHarness.Get<DevExpress.XtraEditors.CheckEdit>(master, "checkEditDisableSlaves");
                // Checked is set first and then the mouse-up of the click is sent, as a user's
                // click on the check box ends.
                disable.Checked = true;
                EipHarness.Call(disable, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0));
                Assert.True(ProjectInfo.GetOperator().GetNetwork().IsDisableAllStation);
            }
            finally { form.Close(); }
        }

        /// <summary>An IO mapping export to a file whose name is too long for a worksheet name shows the error.</summary>
        [Fact]
        public void Master_IoMappingExportToALongFileName_ShowsTheError()
        {
            MainForm form = Project();
            try
            {
                form.GetNWForm().ShowBottomTab_Ecat(0, true, ModuleInfo.CPU_MOUDLE_ID);
                MasterConfigForm master = form.GetNWForm().EcatMasterForm;
                EipHarness.Get<TabControl>(master, "tabControl").SelectedTab = EipHarness.Get<TabPage>(master, "tabPage_IOMapping");
                var messages = new System.Collections.Generic.List<string>();
                // Collects the text of every message box and answers with the current
                // EipHarness.Answer.
                DevExpress.XtraEditors.XtraMessageBox.AnswerHook = (text, caption, buttons) => { messages.Add(text); return EipHarness.Answer; };
                // A 40-character file name is longer than the 31 characters Excel allows for a
                // worksheet name.
                EipHarness.AnswerFileDialog(System.IO.Path.Combine(ProjectInfo.ProjectPath, new string('x', 40) + ".xlsx"));
                Click(master, "btnExport");
                Assert.Single(messages);
            }
            finally { form.Close(); }
        }

        [Fact]
        public void General_StationAddressAndStartupChecks_UndoAndRedo()
        {
            MainForm form = Project();
            try
            {
                SlaveConfigForm slave = Slave(form, 2, "tabPage_General");
                // Checking the revision box sets the revision check to EEq; the vendor id and
                // product code checks are also on.
                EipHarness.Get<DevExpress.XtraEditors.CheckEdit>(slave, "checkEditRevisionNo").Checked = true;
                Assert.True(Ecat(2).StartupChecking.CheckVendorId && Ecat(2).StartupChecking.CheckProductCode);
                Assert.Equal(CheckType.EEq, Ecat(2).StartupChecking.CheckRevisionNo);

                // Changing the station address re-keys the node's mapping entries from 1002 to
                // 1200.
                EipHarness.Get<NumericUpDown>(slave, "numUpDown_NodeId").Value = 1200;
                Assert.Equal(1200u, Ecat(2).StationAddress);
                Assert.Contains("1200.5632.24640.0", TagForIsp.IoMappingDic.Keys);

                // Undo takes back only the address change, so the revision check stays on EEq.
                EipHarness.Call(form, "Menu_Undo_ItemClick", null, null);
                Assert.Equal(1002u, Ecat(2).StationAddress);
                Assert.Contains("1002.5632.24640.0", TagForIsp.IoMappingDic.Keys);
                Assert.Equal(CheckType.EEq, Ecat(2).StartupChecking.CheckRevisionNo);
                EipHarness.Call(form, "Menu_Redo_ItemClick", null, null);
                Assert.Equal(1200u, Ecat(2).StationAddress);
            }
            finally { form.Close(); }
        }
    }
}
