using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using EIPBuilder.EIP;
using EIPBuilder.Utility;
using Xunit;

namespace Tests
{
    /// <summary>
    /// 002's communication jobs from MainForm's menus against the stand-in communication server (stubs/PlcServer) on
    /// loopback, started by each test on a free port (handed to the program as COMMGR hands it, MainForm.m_commgrPort) on
    /// the three test devices (data/comm/jobs-topology.xml), and with the server stopped.
    /// </summary>
    [Collection("Comm")]
    public class EipCommJobTests
    {
        private readonly List<string> messages = new List<string>();

        private static int FreePort()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }

        /// <summary>The server on a copy of the topology file (a test may change it), the program pointed at its port.</summary>
        private static PlcServer.Server StartServer(out string topology)
        {
            topology = Path.Combine(Path.GetTempPath(), "topology-" + Guid.NewGuid().ToString("N") + ".xml");
            File.Copy(EipHarness.Data("comm", "jobs-topology.xml"), topology);
            MainForm.m_commgrPort = FreePort();
            var server = new PlcServer.Server(topology, MainForm.m_commgrPort);
            server.Start();
            return server;
        }

        /// <summary>MainForm on a new project, every message box text kept in messages, the driver chosen as the settings form leaves it.</summary>
        private MainForm Start()
        {
            MainForm form = EipHarness.Start();
            XtraMessageBox.AnswerHook = (text, caption, buttons) => { messages.Add(text); return EipHarness.Answer; };
            CommSetInfo.SetDriverName("Ethernet1");
            CommSetInfo.SetIpAddress("127.0.0.1");
            return form;
        }

        /// <summary>Clicks a menu item of the main form.</summary>
        private static void Click(MainForm form, string item)
        {
            EipHarness.Call(EipHarness.Get<DevExpress.XtraBars.BarItem>(form, item), "PerformClick", (object)null);
        }

        /// <summary>Runs act on the next dialog of type T once it shows (inside its modal loop), then closes it.</summary>
        private static void OnDialog<T>(Action<T> act) where T : Form
        {
            var timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                T dialog = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (dialog == null)
                    return;
                timer.Stop();
                timer.Dispose();
                try
                {
                    act(dialog);
                }
                finally
                {
                    dialog.Close();
                }
            };
            timer.Start();
        }

        private static string Message(string group, string key)
        {
            return Resource.Resx.MultiLanguage.GetString(group, key);
        }

        /// <summary>The project's slaves: station address, product code and the module idents plugged in its slots.</summary>
        private static string[] Project()
        {
            return ProjectInfo.GetOperator().GetAllModuleInfoList(true).Select(m => m.ModuleBase).OfType<ECATBuilder.ModuleECAT>()
                .Where(m => m.StationAddress.HasValue)
                .Select(m => m.StationAddress + " 0x" + m.Device.ProductCode.ToString("X") + string.Concat(m.Slots.SlotList.Where(s => !s.Empty).Select(s => " " + s.SlotIndex + ":0x" + s.ModuleIdent.Value.ToString("X"))))
                .OrderBy(x => x).ToArray();
        }

        private static readonly string[] ScannedProject = { "1 0x300 0:0x4001", "2 0x200", "3 0x10305070" };

        /// <summary>Scan and Join from the menu: the scan list shows the three slaves (the coupler with its module) and Join makes them the project.</summary>
        private void ScanAndJoin(MainForm form)
        {
            List<string> rows = null;
            OnDialog<ECATBuilder.ECATScanForm>(dialog =>
            {
                EipHarness.Call(dialog, "bt_Scan_Click", null, EventArgs.Empty);
                var tree = EipHarness.Get<DevExpress.XtraTreeList.TreeList>(dialog, "treeList_Scan");
                rows = tree.Nodes.Cast<DevExpress.XtraTreeList.Nodes.TreeListNode>()
                    .Select(n => n.GetValue(1) + " " + n.GetValue(0) + string.Concat(n.Nodes.Cast<DevExpress.XtraTreeList.Nodes.TreeListNode>().Select(c => " / " + c.GetValue(0)))).ToList();
                EipHarness.Call(dialog, "bt_Join_Click", null, EventArgs.Empty);
            });
            Click(form, "Menu_ScanNW");
            Assert.Equal(new[] { "1 SAMPLE-COUPLER / SAMPLE-DO8 SlotIndex:0 ModuleIdent:16385", "2 SAMPLE-DRV", "3 SAMPLE-IO" }, rows);
            Assert.Equal(ScannedProject, Project());
        }

        [Fact]
        public void ScanListsTheSlavesAndJoinMakesThemTheProject()
        {
            PlcServer.Server server = StartServer(out _);
            MainForm form = Start();
            try
            {
                ScanAndJoin(form);
                Assert.DoesNotContain(messages, m => !m.EndsWith("?"));

                // Server stopped: the menu shows the program's own message and opens the settings form.
                server.Stop();
                bool settingsShown = false;
                OnDialog<CommSetForm>(dialog => settingsShown = true);
                Click(form, "Menu_ScanNW");
                Assert.Equal(Message("Main", "LAUNCH_COMMGR"), messages.Last());
                Assert.True(settingsShown);
            }
            finally
            {
                server.Stop();
                form.Close();
            }
        }

        [Fact]
        public void CommSettingsAddADriverThroughTheServerAndKeepTheChosenOne()
        {
            string driverInfo = null;
            PlcServer.Server server = StartServer(out _);
            MainForm form = Start();
            try
            {
                driverInfo = File.ReadAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Delta Industrial Automation", "COMMGR", "DriverInfo.dri"));
                List<string> before = new List<string>();
                CommSetInfo.GetDriverNameList(ref before);
                string added = null;
                OnDialog<CommSetForm>(dialog =>
                {
                    EipHarness.Call(dialog, "button_Add_Click", null, EventArgs.Empty);
                    EipHarness.Call(dialog, "button_Sync_Click", null, EventArgs.Empty);
                    var drivers = EipHarness.Get<ComboBoxEdit>(dialog, "comboBox_Driver");
                    List<string> names = drivers.Properties.Items.Cast<object>().Select(i => i.ToString()).ToList();
                    added = names.Except(before).Single();
                    drivers.SelectedIndex = names.IndexOf(added);
                    EipHarness.Get<ComboBoxEdit>(dialog, "comboBox_StationNo").SelectedIndex = 2;
                    EipHarness.Call(dialog, "button_OK_Click", null, EventArgs.Empty);
                });
                Click(form, "Menu_CommSetting");
                Assert.Equal(added, CommSetInfo.GetDriverName());
                Assert.Equal("127.0.0.1", CommSetInfo.GetIpAddress());
                Assert.Equal(2, CommSetInfo.GetStationNo());
                CommSetInfo.SetStationNo(0);

                // Server stopped: the add command ends with the program's own message.
                server.Stop();
                OnDialog<CommSetForm>(dialog => EipHarness.Call(dialog, "button_Add_Click", null, EventArgs.Empty));
                Click(form, "Menu_CommSetting");
                Assert.Equal(new[] { Message("Main", "LAUNCH_COMMGR") }, messages);
            }
            finally
            {
                server.Stop();
                if (driverInfo != null)
                    File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Delta Industrial Automation", "COMMGR", "DriverInfo.dri"), driverInfo);
                form.Close();
            }
        }
    }
}
