using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars;
using ECATBuilder;
using ECATBuilder.ECAT.Extension;
using EIPBuilder;
using EIPBuilder.EIP;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using Xunit;
using Xunit.Abstractions;

namespace Tests
{
    public class EipSlaveJobTests
    {
        private readonly ITestOutputHelper output;
        public EipSlaveJobTests(ITestOutputHelper output) { this.output = output; }

        /// <summary>MainForm with the three products of the list dropped on the network (ids 1 IO, 2 drive, 3 coupler).</summary>
        private static MainForm Project()
        {
            MainForm form = EipHarness.Start();
            foreach (TreeNode product in form.GetProdListForm().GetProductList().FlattenTree().Where(n => n.Tag is Dictionary<string, string>).ToList())
                form.AddStation(product);
            return form;
        }

        /// <summary>The slave tab of node id, on the tab page named.</summary>
        private static SlaveConfigForm Slave(MainForm form, int id, string page)
        {
            form.GetNWForm().ShowBottomTab_Ecat(id, true, ModuleInfo.CPU_MOUDLE_ID);
            SlaveConfigForm slave = form.GetNWForm().EcatSlaveForm;
            var tabs = EipHarness.Get<TabControl>(slave, "tabControl");
            tabs.SelectedTab = EipHarness.Get<TabPage>(slave, page);
            EipHarness.Pump(50);
            return slave;
        }

        /// <summary>Runs act on the form of type T once the code under test shows it (modally).</summary>
        private static void OnDialog<T>(Action<T> act) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialog == null) return;
                timer.Stop();
                timer.Dispose();
                try { act(dialog); }
                finally { if (dialog.Visible) dialog.Close(); }   // a dialog left open would block the test
            };
            timer.Start();
        }

        private static void Click(object form, string button)
        {
            EipHarness.Get<Button>(form, button).PerformClick();
        }

        private static ModuleECAT Ecat(int id)
        {
            return (ModuleECAT)ProjectInfo.GetOperator().GetNode(id).CpuModule.ModuleBase;
        }

        [Fact]
        public void PdoMapping_EditAddsRenamesAndDeletesEntries_UndoAndDeleteThePdo()
        {
            MainForm form = Project();
            try
            {
                SlaveConfigForm slave = Slave(form, 2, "tabPage_PdoMapping");
                var outputs = EipHarness.Get<DevExpress.XtraTreeList.TreeList>(slave, "cellMergeTreeList_Output");
                outputs.Focus();
                outputs.FocusedNode = outputs.Nodes[0].Nodes[0];
                var ini = new Delta.IO.Ini(EipHarness.Get<string>(slave, "IniPath"));
                OnDialog<PdoSettingForm>(pdo =>
                {
                    var entries = EipHarness.Get<ListView>(pdo, "listView_Entry");
                    OnDialog<AddPdoEntryForm>(add => Click(add, "btnOk"));
                    Click(pdo, "btnAddEntry");
                    Assert.Equal(new[] { "Controlword", "Reserve" }, entries.Items.Cast<ListViewItem>().Select(i => i.Text));
                    entries.Items[1].Selected = true;
                    Click(pdo, "btnDeleteEntry");
                    Assert.Equal(new[] { "Controlword" }, entries.Items.Cast<ListViewItem>().Select(i => i.Text));
                    OnDialog<EditPdoEntryForm>(edit => { EipHarness.Get<TextBox>(edit, "textBoxName").Text = "Control word"; Click(edit, "btnOk"); });
                    Click(pdo, "btnEditEntry");
                    EipHarness.Get<TextBox>(pdo, "textBox_Name").Text = "Drive control";
                    Click(pdo, "btnOk");
                });
                Click(slave, "btnPdoMappingEdit");

                Assert.Equal(new[] { "Drive control,Outputs", "Control word" }, outputs.GetNodeList().Select(n => n.GetValue(0)));
                ini = new Delta.IO.Ini(ini.IniPath);
                Assert.Equal("Edit", ini.ReadString("RxPdo_0", "Symbol", ""));
                Assert.Equal("RxPdo_0_Entry_0", ini.ReadString("RxPdo_0", "EntrySections", ""));
                Assert.Equal("Edit", ini.ReadString("RxPdo_0_Entry_0", "Symbol", ""));
                Assert.Equal("Drive control.Control word", TagForIsp.IoMappingDic["1002.5632.24640.0"].Name);

                EipHarness.Call(form, "Menu_Undo_ItemClick", null, null);
                Assert.Equal("Control", new Delta.IO.Ini(ini.IniPath).ReadString("RxPdo_0", "Name", ""));

                slave = Slave(form, 2, "tabPage_PdoMapping");
                outputs.Focus();
                outputs.FocusedNode = outputs.Nodes[0].Nodes[0];
                Click(slave, "btnPdoMappingDelete");
                Assert.Empty(outputs.Nodes);
                Assert.Equal("Remove", new Delta.IO.Ini(ini.IniPath).ReadString("RxPdo_0", "Symbol", ""));
                Assert.DoesNotContain(TagForIsp.IoMappingDic.Keys, k => k.StartsWith("1002."));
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
                EipHarness.Get<DevExpress.XtraEditors.CheckEdit>(slave, "checkEditRevisionNo").Checked = true;
                Assert.True(Ecat(2).StartupChecking.CheckVendorId && Ecat(2).StartupChecking.CheckProductCode);
                Assert.Equal(CheckType.EEq, Ecat(2).StartupChecking.CheckRevisionNo);

                EipHarness.Get<NumericUpDown>(slave, "numUpDown_NodeId").Value = 1200;
                Assert.Equal(1200u, Ecat(2).StationAddress);
                Assert.Contains("1200.5632.24640.0", TagForIsp.IoMappingDic.Keys);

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
