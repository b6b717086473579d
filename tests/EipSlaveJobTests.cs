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

        private static ModuleECAT Ecat(int id)
        {
            return (ModuleECAT)ProjectInfo.GetOperator().GetNode(id).CpuModule.ModuleBase;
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
