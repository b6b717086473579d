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

        /// <summary>The server on a copy of the topology file (a test may change it) with the PLC in status, the program pointed at its port.</summary>
        private static PlcServer.Server StartServer(out string topology, string status = "STOP")
        {
            topology = Path.Combine(Path.GetTempPath(), "topology-" + Guid.NewGuid().ToString("N") + ".xml");
            File.WriteAllText(topology, File.ReadAllText(EipHarness.Data("comm", "jobs-topology.xml")).Replace("status=\"STOP\"", "status=\"" + status + "\""));
            MainForm.m_commgrPort = FreePort();
            var server = new PlcServer.Server(topology, MainForm.m_commgrPort);
            server.Start();
            return server;
        }

        /// <summary>MainForm on a new project, every message box text kept in messages, the driver chosen as the settings form leaves it.</summary>
        private MainForm Start()
        {
            ProjectInfo.GetOperator().GetNetwork().Observers?.Clear();
            MainForm form = EipHarness.Start();
            XtraMessageBox.AnswerHook = (text, caption, buttons) => { messages.Add(text); return EipHarness.Answer; };
            CommSetInfo.SetDriverName("Ethernet1");
            CommSetInfo.SetIpAddress("127.0.0.1");
            return form;
        }

        /// <summary>
        /// EniBuilder (002's program folder, ENIBuilder\) in the ECAT folder, where the program's start copies it from beside
        /// EIPBuilder.exe; the tests' folder holds no ENIBuilder folder.
        /// </summary>
        private static void InstallEniBuilder()
        {
            string testDir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar);
            string source = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "..", "002_EIPBuilder", "bin",
                Path.GetFileName(Path.GetDirectoryName(testDir)), Path.GetFileName(testDir), "ENIBuilder"));
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                string target = Path.Combine(ProjectInfo.EcatProjectPath, "ENIBuilder", file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target, true);
            }
        }

        /// <summary>
        /// Closes the form and takes its windows off the static network's observers: the operator outlives the form in
        /// the test process, and a closed slave tab left on a later page fails the next test's notifications.
        /// </summary>
        private static void Close(MainForm form)
        {
            form.Close();
            ProjectInfo.GetOperator().GetNetwork().Observers?.Clear();
        }

        /// <summary>Clicks a menu item of the main form.</summary>
        private static void Click(MainForm form, string item)
        {
            EipHarness.Call(EipHarness.Get<DevExpress.XtraBars.BarItem>(form, item), "PerformClick", (object)null);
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

        private static readonly string[] ScannedRows = { "1 SAMPLE-COUPLER / SAMPLE-DO8 SlotIndex:0 ModuleIdent:16385", "2 SAMPLE-DRV", "3 SAMPLE-IO" };
        private static readonly string[] ScannedProject = { "1 0x300 0:0x4001", "2 0x200", "3 0x10305070" };

        /// <summary>Scan and Join from the menu: the scan list shows the slaves (the coupler with its module) and Join makes them the project.</summary>
        private void ScanAndJoin(MainForm form, string[] scannedRows, string[] scannedProject)
        {
            List<string> rows = null;
            EipHarness.OnDialog<ECATBuilder.ECATScanForm>(dialog =>
            {
                EipHarness.Call(dialog, "bt_Scan_Click", null, EventArgs.Empty);
                var tree = EipHarness.Get<DevExpress.XtraTreeList.TreeList>(dialog, "treeList_Scan");
                rows = tree.Nodes.Cast<DevExpress.XtraTreeList.Nodes.TreeListNode>()
                    .Select(n => n.GetValue(1) + " " + n.GetValue(0) + string.Concat(n.Nodes.Cast<DevExpress.XtraTreeList.Nodes.TreeListNode>().Select(c => " / " + c.GetValue(0)))).ToList();
                EipHarness.Call(dialog, "bt_Join_Click", null, EventArgs.Empty);
            });
            Click(form, "Menu_ScanNW");
            Assert.Equal(scannedRows, rows);
            Assert.Equal(scannedProject, Project());
        }

        [Fact]
        public void ScanListsTheSlavesAndJoinMakesThemTheProject()
        {
            PlcServer.Server server = StartServer(out _);
            MainForm form = Start();
            try
            {
                ScanAndJoin(form, ScannedRows, ScannedProject);
                Assert.True(!messages.Any(m => !m.EndsWith("?")), string.Join(" | ", messages));
            }
            finally
            {
                server.Stop();
                Close(form);
            }
        }

        /// <summary>An extended scan that finds a module with no installed description file refuses the join and keeps the project.</summary>
        [Fact]
        public void JoinRefusesAModuleWithoutDescriptionFile()
        {
            PlcServer.Server server = StartServer(out string topology);
            MainForm form = Start();
            try
            {
                ScanAndJoin(form, ScannedRows, ScannedProject);
                File.WriteAllText(topology, File.ReadAllText(topology).Replace("ident=\"0x4001\"", "ident=\"0x4999\""));
                ScanAndJoin(form, new[] { "1 SAMPLE-COUPLER / - SlotIndex:0 ModuleIdent:18841", ScannedRows[1], ScannedRows[2] }, ScannedProject);
                Assert.StartsWith(Message("ECATScan", "NoESIFile") + ": ", messages.Last());
            }
            finally
            {
                server.Stop();
                Close(form);
            }
        }

        /// <summary>
        /// The join stops at the first slave that fails to join: the drive on the IO slave's port C (data/comm/branch-topology.xml)
        /// fails, so the drive on the first slave's port C is not tried, and the join reports the failure once.
        /// </summary>
        [Fact]
        public void JoinStopsAtTheFirstSlaveThatFailsToJoin()
        {
            PlcServer.Server server = StartServer(out string topology);
            MainForm form = Start();
            try
            {
                File.Copy(EipHarness.Data("comm", "branch-topology.xml"), topology, true);
                EipHarness.OnDialog<ECATBuilder.ECATScanForm>(dialog =>
                {
                    EipHarness.Call(dialog, "bt_Scan_Click", null, EventArgs.Empty);
                    EipHarness.Call(dialog, "bt_Join_Click", null, EventArgs.Empty);
                });
                Click(form, "Menu_ScanNW");
                Assert.Equal(2, messages.Count(m => m == Message("ECATScan", "ErrorOccur") + "!"));
            }
            finally
            {
                server.Stop();
                Close(form);
            }
        }

        /// <summary>A network scan that the PLC ends in its error status fails instead of polling on.</summary>
        [Fact]
        public void ScanThePlcEndsInErrorFails()
        {
            PlcServer.Server server = StartServer(out string topology);
            MainForm form = Start();
            try
            {
                File.WriteAllText(topology, File.ReadAllText(topology).Replace("<Plc ", "<Plc scan=\"error\" "));
                object comm = Activator.CreateInstance(typeof(ECATBuilder.Communication.ScanInfo).Assembly.GetType("ECATBuilder.Communication.ECATCommunication"), true);
                var scan = System.Threading.Tasks.Task.Run(() => EipHarness.Call(comm, "ScanECATNetwork", new List<ECATBuilder.Communication.ScanInfo>()));
                Assert.True(scan.Wait(5000));
                Assert.False((bool)scan.Result);
                Assert.Equal(Message("ECATCom", "StatusScan"), EipHarness.Call(comm, "GetLastError"));
            }
            finally
            {
                server.Stop();
                Close(form);
            }
        }

        [Fact]
        public void DownloadThenUploadReturnsTheProject()
        {
            PlcServer.Server server = StartServer(out _, "RUN");
            MainForm form = Start();
            try
            {
                InstallEniBuilder();
                ScanAndJoin(form, ScannedRows, ScannedProject);
                // The PLC runs: Download asks on its task thread in a plain message box, which must take input (not be
                // disabled by the progress form's modal loop). No ends it with an error, and Cancel clicked before the
                // task closes the progress form leaves that close to a form without a window; Yes downloads.
                bool questionEnabled = false;
                DialogResult reply = DialogResult.No;
                Action ask = () => EipHarness.OnDialog<Form>(box =>
                {
                    questionEnabled = (bool)EipHarness.Call(typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI"), "IsEnabled", box.Handle);
                    box.Invoke((Action)(() => box.DialogResult = reply));
                    System.Threading.SpinWait.SpinUntil(() => !box.Visible, 5000);
                }, box => box.GetType().Name == "MessageBoxForm");
                var answer = XtraMessageBox.AnswerHook;
                XtraMessageBox.AnswerHook = (text, caption, buttons) =>
                {
                    if (text.StartsWith(Message("ECATUpDown", "DownProjectErr")))
                    {
                        // The form list is read on the form's thread, which alone changes it while the task waits here.
                        ECATBuilder.ProgressBarForm progress = null;
                        form.Invoke((Action)(() =>
                        {
                            progress = Application.OpenForms.OfType<ECATBuilder.ProgressBarForm>().Single();
                            EipHarness.Get<SimpleButton>(progress, "simpleButton_Cancel").PerformClick();
                        }));
                        System.Threading.SpinWait.SpinUntil(() => !progress.IsHandleCreated, 5000);
                    }
                    return answer(text, caption, buttons);
                };
                ask();
                Click(form, "Menu_Downloader");
                XtraMessageBox.AnswerHook = answer;
                Assert.True(questionEnabled);
                Assert.Equal(Message("ECATUpDown", "DownProjectErr") + ": ", messages.Last());

                reply = DialogResult.Yes;
                ask();
                Click(form, "Menu_Downloader");
                Assert.True(Message("ECATUpDown", "DownENI") == messages.Last(), string.Join(" | ", messages));

                form.NewProject();
                Assert.Empty(Project());
                Click(form, "Menu_Uploader");
                Assert.Equal(Message("ECATUpDown", "CompleteUp"), messages.Last());
                Assert.Equal(ScannedProject, Project());
            }
            finally
            {
                server.Stop();
                Close(form);
            }
        }

        [Fact]
        public void DiagnoseShowsTheProjectAndTheNetworkAndADifferenceAfterTheTopologyChanges()
        {
            PlcServer.Server server = StartServer(out string topology);
            MainForm form = Start();
            try
            {
                ScanAndJoin(form, ScannedRows, ScannedProject);
                Func<object, string, string[]> rows = (dialog, tree) => EipHarness.Get<DevExpress.XtraTreeList.TreeList>(dialog, tree).Nodes
                    .Cast<DevExpress.XtraTreeList.Nodes.TreeListNode>().Select(n => n.GetValue(0) + " " + n.GetValue(3)).ToArray();
                string[] configured = null, actual = null, changed = null;
                bool same = false, sameAfterChange = true;
                // The mismatch warning: none when the form opens on a matching network, one after Refresh on the changed one.
                Func<int> mismatches = () => messages.Count(m => m == Message("ECATMsg", "TopologyMismatch"));
                int mismatchesAtOpen = -1, mismatchesAfterChange = -1;
                EipHarness.OnDialog<ECATBuilder.ECATDiagnoseForm>(dialog =>
                {
                    mismatchesAtOpen = mismatches();
                    configured = rows(dialog, "treeList_SW");
                    actual = rows(dialog, "treeList_HW");
                    same = (bool)EipHarness.Call(dialog, "CheckTopology");
                    // The IO slave is replaced by a second drive.
                    System.Xml.Linq.XElement plc = System.Xml.Linq.XElement.Load(topology);
                    plc.Elements("Slave").Last().ReplaceWith(new System.Xml.Linq.XElement(plc.Elements("Slave").ElementAt(1)));
                    plc.Save(topology);
                    EipHarness.Call(dialog, "btnRefresh_Click", null, EventArgs.Empty);
                    changed = rows(dialog, "treeList_HW");
                    sameAfterChange = (bool)EipHarness.Call(dialog, "CheckTopology");
                    mismatchesAfterChange = mismatches();
                });
                Click(form, "Menu_Diagnose");
                string[] expected = { "SAMPLE-COUPLER 0x300(768)", "SAMPLE-DRV 0x200(512)", "SAMPLE-IO 0x10305070(271601776)" };
                Assert.Equal(expected, configured);
                Assert.Equal(expected, actual);
                Assert.True(same);
                Assert.Equal(new[] { expected[0], expected[1], expected[1] }, changed);
                Assert.False(sameAfterChange);
                Assert.Equal(0, mismatchesAtOpen);
                Assert.Equal(1, mismatchesAfterChange);
            }
            finally
            {
                server.Stop();
                Close(form);
            }
        }

        /// <summary>The parameter tab of the IO slave (station 3) watching its object 0x6060:0.</summary>
        private static ECATBuilder.SlaveConfigForm ParameterTab(MainForm form, out ECATBuilder.ModuleECAT slave)
        {
            EIPBuilder.NetworkNode.ModuleInfo module = ProjectInfo.GetOperator().GetAllModuleInfoList(true)
                .First(m => (m.ModuleBase as ECATBuilder.ModuleECAT)?.StationAddress == 3);
            slave = (ECATBuilder.ModuleECAT)module.ModuleBase;
            slave.AddObjectToMonitor(0x6060, 0, "UINT", "Mode", "R(rw,rw,rw)", -1);
            int nodeId = ProjectInfo.GetOperator().GetAllNodeId().First(id => ProjectInfo.GetOperator().GetNode(id).CpuModule == module);
            form.GetNWForm().ShowBottomTab_Ecat(nodeId, true, EIPBuilder.NetworkNode.ModuleInfo.CPU_MOUDLE_ID);
            ECATBuilder.SlaveConfigForm tab = form.GetNWForm().EcatSlaveForm;
            EipHarness.Get<TabControl>(tab, "tabControl").SelectedTab = EipHarness.Get<TabPage>(tab, "tabPage_Para");
            EipHarness.Call(tab, "CreateParameterTreeList");
            EipHarness.Pump(50);
            return tab;
        }

        [Fact]
        public void SlaveParametersUploadAndDownloadMoveValues()
        {
            PlcServer.Server server = StartServer(out _);
            MainForm form = Start();
            try
            {
                ScanAndJoin(form, ScannedRows, ScannedProject);
                ECATBuilder.SlaveConfigForm tab = ParameterTab(form, out ECATBuilder.ModuleECAT slave);
                EipHarness.Call(tab, "bt_ParaUpload_Click", null, EventArgs.Empty);
                Assert.Equal("8", slave.GetObjectMonitorList().Single().Value);

                var tree = EipHarness.Get<DevExpress.XtraTreeList.TreeList>(tab, "treeList_Parameter");
                tree.Nodes[0].SetValue(4, "12");
                EipHarness.Call(tab, "btnParaDownloadAll_Click", null, EventArgs.Empty);
                slave.GetObjectMonitorList().Single().Value = null;
                EipHarness.Call(tab, "bt_ParaUpload_Click", null, EventArgs.Empty);
                Assert.Equal("12", slave.GetObjectMonitorList().Single().Value);
                Assert.Equal(new[] { Message("Common", "SUCCESS") }, messages.Where(m => !m.EndsWith("?")).Distinct());
            }
            finally
            {
                server.Stop();
                Close(form);
            }
        }

        /// <summary>A value written in the slave's parameter tab that the slave rejects (the PLC has no slave of its station address) is not kept.</summary>
        [Fact]
        public void SlaveParameterWriteRejectedBySlaveIsNotKept()
        {
            PlcServer.Server server = StartServer(out _);
            MainForm form = Start();
            try
            {
                ScanAndJoin(form, ScannedRows, ScannedProject);
                ECATBuilder.SlaveConfigForm tab = ParameterTab(form, out ECATBuilder.ModuleECAT slave);
                slave.StationAddress = 9;
                var tree = EipHarness.Get<DevExpress.XtraTreeList.TreeList>(tab, "treeList_Parameter");
                tree.Nodes[0].SetValue(4, "12");
                EipHarness.Call(tab, "treeList_Parameter_CellValueChanged", tree, new DevExpress.XtraTreeList.CellValueChangedEventArgs(tree.Columns[4], tree.Nodes[0], "12"));
                Assert.Equal("-", slave.GetObjectMonitorList().Single().Value);
                Assert.Equal(new[] { Message("Common", "ERROR") }, messages.Where(m => !m.EndsWith("?")));
            }
            finally
            {
                server.Stop();
                Close(form);
            }
        }

        /// <summary>The same in the master's parameter tab, whose upload then shows the rejected read as "?".</summary>
        [Fact]
        public void MasterParameterWriteRejectedBySlaveIsNotKept()
        {
            PlcServer.Server server = StartServer(out _);
            MainForm form = Start();
            try
            {
                ScanAndJoin(form, ScannedRows, ScannedProject);
                ParameterTab(form, out ECATBuilder.ModuleECAT slave);
                slave.StationAddress = 9;
                form.GetNWForm().ShowBottomTab_Ecat(0, true, EIPBuilder.NetworkNode.ModuleInfo.CPU_MOUDLE_ID);
                ECATBuilder.MasterConfigForm master = form.GetNWForm().EcatMasterForm;
                EipHarness.Get<TabControl>(master, "tabControl").SelectedTab = EipHarness.Get<TabPage>(master, "tabPage_Para");
                EipHarness.Call(master, "CreateParameterTreeList");
                var tree = EipHarness.Get<DevExpress.XtraTreeList.TreeList>(master, "treeList_Parameter");
                tree.Nodes[0].SetValue(5, "12");
                EipHarness.Call(master, "treeList_Parameter_CellValueChanged", tree, new DevExpress.XtraTreeList.CellValueChangedEventArgs(tree.Columns[5], tree.Nodes[0], "12"));
                Assert.Equal("-", slave.GetObjectMonitorList().Single().Value);
                EipHarness.Call(master, "btnParaUpload_Click", null, EventArgs.Empty);
                Assert.Equal("?", tree.Nodes[0].GetValue(5));
                Assert.Equal(new[] { Message("Common", "ERROR"), Message("Common", "ERROR") }, messages.Where(m => !m.EndsWith("?")));
            }
            finally
            {
                server.Stop();
                Close(form);
            }
        }

        /// <summary>
        /// A malformed target address, and then the server stopped: the menus show the error and open the communication
        /// settings; a slave's parameter upload shows the error of its first request.
        /// </summary>
        [Fact]
        public void JobsShowTheirErrorWithTheServerStopped()
        {
            PlcServer.Server server = StartServer(out _);
            MainForm form = Start();
            try
            {
                ScanAndJoin(form, ScannedRows, ScannedProject);
                CommSetInfo.SetIpAddress("192.168.1");
                messages.Clear();
                // The settings form opens: picking the listed address replaces the malformed one.
                EipHarness.OnDialog<Form>(dialog =>
                {
                    EipHarness.Get<ComboBoxEdit>(dialog, "comboBox_IPAddr").SelectedIndex = 0;
                    EipHarness.Call(dialog, "button_OK_Click", null, EventArgs.Empty);
                }, dialog => dialog is CommSetForm || dialog is ECATBuilder.ECATScanForm);
                Click(form, "Menu_ScanNW");
                Assert.Equal(new[] { "An invalid IP address was specified: 192.168.1" }, messages);
                Assert.Equal("127.0.0.1", CommSetInfo.GetIpAddress());
                server.Stop();
                foreach (string item in new[] { "Menu_ScanNW", "Menu_Downloader", "Menu_Uploader", "Menu_Diagnose" })
                {
                    messages.Clear();
                    bool settingsShown = false;
                    EipHarness.OnDialog<CommSetForm>(dialog => settingsShown = true);
                    Click(form, item);
                    Assert.Equal(new[] { Message("Main", "LAUNCH_COMMGR") }, messages);
                    Assert.True(settingsShown, item);
                }

                ECATBuilder.SlaveConfigForm tab = ParameterTab(form, out _);
                messages.Clear();
                EipHarness.Call(tab, "bt_ParaUpload_Click", null, EventArgs.Empty);
                Assert.Equal(Message("ECATSlave", "DownloadPara") + ": " + Message("ECATCom", "SystemFail"), messages.Last());
            }
            finally
            {
                server.Stop();
                Close(form);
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
                EipHarness.OnDialog<CommSetForm>(dialog =>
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
                EipHarness.OnDialog<CommSetForm>(dialog => EipHarness.Call(dialog, "button_Add_Click", null, EventArgs.Empty));
                Click(form, "Menu_CommSetting");
                Assert.Equal(new[] { Message("Main", "LAUNCH_COMMGR") }, messages);
            }
            finally
            {
                server.Stop();
                if (driverInfo != null)
                    File.WriteAllText(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Delta Industrial Automation", "COMMGR", "DriverInfo.dri"), driverInfo);
                Close(form);
            }
        }
    }
}
