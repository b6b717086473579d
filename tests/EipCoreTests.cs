/*
 * Exercises the static ECAT model against a throwaway data folder. The constructor installs one
 * sample device's ini, ESI and cache, points ProjectInfo at that folder, and clears the static
 * module cache, I/O mapping table and undo stack. It leaves a network holding only the master as
 * node 0. xUnit builds a new instance for each test, so every test starts from that reset state.
 * Slaves are added through the operator. A test that touches PDOs or slots must first call
 * CompleteStation, so the mapping table and slot list are filled from the node's temporary ini.
 */
using System;
using System.IO;
using System.Linq;
using Delta.ESIPaser;
using Delta.ESIPaser.EsiCache;
using Delta.General.IO;
using ECATBuilder;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using Ini = Delta.IO.Ini;
using ModuleType = Delta.ESIPaser.ModuleType;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The ECAT core model (ModuleECAT, EcatUtility, TagForIsp) through the steps the main form,
    /// the project tree and the slave tab take. The model is static, so these run in one class.
    /// </summary>
    public class EipCoreTests
    {
        private const uint VENDOR = 0x1DD;
        private readonly string deviceIni;
        private readonly ECATOperator op;

        /// <summary>
        /// A fresh ECAT data folder with the sample coupler installed (its ini, the ESI and
        /// ESICache.xml, as the ESI install writes them), an empty project folder and a network
        /// with only the master.
        /// </summary>
        public EipCoreTests()
        {
            // A new GUID folder per instance keeps tests from sharing ini, ESI or project files.
            string root = Path.Combine(Path.GetTempPath(), "eipcore-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "ENIBuilder", "ESIIni"));
            Directory.CreateDirectory(Path.Combine(root, "ENIBuilder", "EtherCAT"));
            Directory.CreateDirectory(Path.Combine(root, "Project"));
            string esiPath = Path.Combine(root, "ENIBuilder", "EtherCAT", "eipcore.xml");
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "eipcore", "eipcore.xml"), esiPath);
            var esi = new ESI(esiPath);
            var cache = new ESICache();
            deviceIni = Path.Combine(root, "ENIBuilder", "ESIIni", "477.768.2.ini");
            // WriteIni must succeed, because every AddSlaveNode call below reads this device ini.
            Assert.True(esi.WriteIni(deviceIni, esi.Devices[0]));
            // The cache holds both the device and the ESI's first module.
            esi.UpdateCache(cache, esi.Devices[0]);
            esi.UpdateCache(cache, esi.Modules[0]);
            // The cache file goes at the root, which the next line makes the ECAT project path.
            File.WriteAllText(Path.Combine(root, "ESICache.xml"), XmlObjectSerializer.Serialize(cache));

            ProjectInfo.EcatProjectPath = root;
            ProjectInfo.ProjectPath = Path.Combine(root, "Project");
            // These statics outlive a test instance, so they are cleared here; otherwise an
            // earlier test's slaves, mappings or undo states would leak into this one.
            ModuleECAT.ClearCache();
            TagForIsp.ClearIOMappingDic();
            EcatUtility.UndoRedoMemontoClear();
            op = (ECATOperator)ProjectInfo.GetOperator();
            op.SetNetwork(new Network());
            // The master must come out as node 0, since the tests hang their first slave on node
            // 0.
            Assert.Equal(0, op.AddNode(Path.Combine(root, "master.png"), null));
        }

        /// <summary>
        /// What MainForm.AddStation does after the operator added the node.
        /// </summary>
        private ModuleECAT CompleteStation(int nodeId)
        {
            ModuleInfo cpu = op.GetCpuModule(nodeId);
            var module = (ModuleECAT)cpu.ModuleBase;
            string ini = TempIni(nodeId);
            // Both directions are registered from the node's temporary ini, keyed by its station
            // address, for example 1001 for the first slave.
            TagForIsp.AddIOMappingDic(PdoType.TxPdo, ini, module.StationAddress.Value);
            TagForIsp.AddIOMappingDic(PdoType.RxPdo, ini, module.StationAddress.Value);
            // Slots are built from the same temporary ini plus the node's ESI path, so later ini
            // edits and PlugModule act on one consistent file.
            module.InitialSlotInfo(ini, EcatUtility.GetEsiPath(cpu));
            return module;
        }

        private string TempIni(int nodeId)
        {
            // The temporary ini is named after the module's CreateTime, and the separator is a
            // literal backslash.
            return ProjectInfo.ProjectPath + @"\~" + op.GetCpuModule(nodeId).CreateTime + ".ini";
        }

        private ModuleECAT Module(int nodeId)
        {
            return (ModuleECAT)op.GetCpuModule(nodeId).ModuleBase;
        }

        [Fact]
        public void InsertingASlaveBetweenTwoPutsItInTheChain()
        {
            int first = op.AddSlaveNode(deviceIni, 0);
            int second = op.AddSlaveNode(deviceIni, first);
            // This places the new slave on port B of first's CPU module, ahead of second in the
            // chain.
            int inserted = op.InsertSlaveNode(deviceIni, first, ModuleInfo.CPU_MOUDLE_ID, Port.B);

            Assert.Equal(new[] { 0, first, inserted, second }, EcatUtility.GetAllSortNodeId());
            // Addresses follow creation order, not chain position: first=1001, second=1002, and
            // the later-created inserted=1003 even though it sits second in the chain.
            Assert.Equal(new uint?[] { 1001, 1002, 1003 }, new[] { first, second, inserted }.Select(x => Module(x).StationAddress));
            Assert.Equal(0, Module(first).PreviousInfo.NodeId);
            Assert.Equal(first, Module(inserted).PreviousInfo.NodeId);
            Assert.Equal(Port.B, Module(inserted).PreviousInfo.Port);
            // second's upstream link moves from first to inserted, and it keeps port B.
            Assert.Equal(inserted, Module(second).PreviousInfo.NodeId);
            Assert.Equal(Port.B, Module(second).PreviousInfo.Port);
        }

        [Fact]
        public void AddingASlaveWhenNoStationAddressIsLeftAddsNothing()
        {
            int first = op.AddSlaveNode(deviceIni, 0);
            // The test gives the first slave the 16-bit maximum address, UInt16.MaxValue.
            Assert.True(op.SetModuleBaseInfo(first, true, ModuleInfo.CPU_MOUDLE_ID, (uint)UInt16.MaxValue));

            // Both add paths return -1, and the next line checks that the chain stays 0, first.
            Assert.Equal(-1, op.AddNode(deviceIni, null));
            Assert.Equal(-1, op.AddSlaveNode(deviceIni, first));
            Assert.Equal(new[] { 0, first }, EcatUtility.GetAllSortNodeId());
            // The argument-less overload still returns the next node id, first + 1.
            Assert.Equal(first + 1, op.AddNode());
        }

        [Fact]
        public void PdoEntryAddedToTheIniGetsASymbolThatIsSavedInTheTagFile()
        {
            int slave = op.AddSlaveNode(deviceIni, 0);
            CompleteStation(slave);
            // The entry as the add-entry dialog writes it.
            var ini = new Ini(TempIni(slave));
            // The entry list is rewritten to two entries, and entry 1 is then filled with the
            // fields the dialog writes.
            ini.WriteString("TxPdo_0", "EntrySections", "TxPdo_0_Entry_0,TxPdo_0_Entry_1");
            ini.WriteString("TxPdo_0_Entry_1", "Symbol", "Add");
            ini.WriteString("TxPdo_0_Entry_1", "Index", "24576");
            ini.WriteString("TxPdo_0_Entry_1", "SubIndex", "2");
            ini.WriteString("TxPdo_0_Entry_1", "MyNativePdo", "F");
            ini.WriteString("TxPdo_0_Entry_1", "BitLen", "8");
            ini.WriteString("TxPdo_0_Entry_1", "Name", "Extra");
            ini.WriteString("TxPdo_0_Entry_1", "DataType", "USINT");
            // SaveToFile must come before the next call, because AddIOMappingDic reads the file at
            // ini.IniPath.
            ini.SaveToFile();
            // This re-registers the TxPdo mapping for address 1001 so that the new entry gets a
            // key.
            TagForIsp.AddIOMappingDic(PdoType.TxPdo, ini.IniPath, 1001);

            // The key starts with station 1001 and ends with the entry's Index 24576 and SubIndex
            // 2 as written above.
            Assert.True(TagForIsp.UpdateSymbolIOMappingDic("1001.6656.24576.2", "ExtraIn"));
            // A symbol is unique over the table, whatever its case.
            Assert.False(TagForIsp.UpdateSymbolIOMappingDic("1001.6656.24576.1", "extrain"));
            string tagFile = Path.Combine(ProjectInfo.ProjectPath, ProjectInfo.ECAT_TAG);
            Assert.True(TagForIsp.Save(tagFile, false));
            // The table is emptied before Load, so the asserted symbol can only come from the
            // saved tag file.
            TagForIsp.ClearIOMappingDic();
            Assert.True(TagForIsp.Load(tagFile, false));

            IOMappingInfo info = TagForIsp.IoMappingDic["1001.6656.24576.2"];
            Assert.Equal("ExtraIn", info.Symbol);
            // The mapped name is "Status.Extra", that is "Status" followed by the entry's Name.
            Assert.Equal("Status.Extra", info.Name);
            Assert.Equal(8, info.BitLen);
        }

        [Fact]
        public void PluggedModuleAddsItsPdoAtTheSlotOffsetAndUnplugRemovesIt()
        {
            int slave = op.AddSlaveNode(deviceIni, 0);
            ModuleECAT module = CompleteStation(slave);
            string iniPath = TempIni(slave);
            // The coupler's ESI gives it four slots.
            Assert.Equal(4, module.Slots.SlotList.Count);

            // As the scan join plugs a module.
            Assert.True(module.PlugModule(2, 0x4001));
            SlotInfo slot = module.Slots.SlotList.Single(x => x.SlotIndex == 2);
            ModuleType type = module.GetModuleType(slot);
            EcatUtility.WritePdoToIni(module, slot, type, PdoType.RxPdo, iniPath);
            var ini = new Ini(iniPath);
            string pdo = ini.ReadString("Device", "RxPdoSections", "").Split(',').Single();
            // The one Rx PDO section has index 0x1602, which is 5634 in decimal, the same number
            // that appears in the mapping key below.
            Assert.Equal(0x1602, ini.ReadInteger(pdo, "Index", 0));
            Assert.Equal("1001.5634.28704.1", TagForIsp.IoMappingDic.Keys.Single(x => x.Contains(".5634.")));

            // As the slave tab's Unplug does.
            EcatUtility.RemovePdoToIni(module, slot, type, PdoType.RxPdo, iniPath);
            module.UnplugModule(2);
            // The default "x" separates a missing key from one left empty: the key stays but now
            // lists no sections.
            Assert.Equal("", new Ini(iniPath).ReadString("Device", "RxPdoSections", "x"));
            Assert.DoesNotContain(TagForIsp.IoMappingDic.Keys, x => x.Contains(".5634."));
            Assert.True(slot.Empty);
        }

        /// <summary>
        /// A coupler module of the given physics on the node's right side, linked to prevPort of the
        /// node's module prevModuleId.
        /// </summary>
        private ModuleInfo AddCouplerModule(int nodeId, string physics, int prevModuleId, Port prevPort)
        {
            // This adds a module on the node's right side, with 0 as the last argument.
            ModuleInfo info = op.AddThenGetModule(nodeId, true, 0);
            var module = (ModuleECAT)info.ModuleBase;
            module.SetDeviceInfo(new DeviceInfo() { Physics = physics });
            // The link is set by hand, so the physics and previous port decide where the next
            // module may attach.
            module.PreviousInfo = new EcatPreviousNodeInfo() { NodeId = nodeId, ModuleId = prevModuleId, IsRightModule = true, Port = prevPort };
            return info;
        }

        [Fact]
        public void InsertingACouplerModuleBeforeAModuleLinksItToTheUpstreamModuleAndFeedsTheModule()
        {
            int slave = op.AddSlaveNode(deviceIni, 0);
            ModuleInfo first = AddCouplerModule(slave, "EE", ModuleInfo.CPU_MOUDLE_ID, Port.B);
            // The end module has no E-Bus output; the inserted one must match the first module.
            ModuleInfo endInfo = AddCouplerModule(slave, "E", first.Id, Port.B);
            var end = (ModuleECAT)endInfo.ModuleBase;
            var coupler = new EcatCouplerOperator(op);

            // Inserting before endInfo with Port.DEFAULT re-links end to the new module.
            int inserted = coupler.InsertModule("EE", slave, endInfo.Id, Port.DEFAULT);
            Assert.NotEqual(EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL, inserted);
            Assert.Equal(inserted, end.PreviousInfo.ModuleId);

            // After InsertModuleFailThenRemove, end links to the last right-side module on port B.
            Assert.True(coupler.InsertModuleFailThenRemove("EE", slave, endInfo.Id));
            Assert.Equal(op.GetNode(slave).RightModuleList.Last().Id, end.PreviousInfo.ModuleId);
            Assert.Equal(Port.B, end.PreviousInfo.Port);
        }

        [Fact]
        public void DeletingASlaveListsTheSlaveOnItsModuleWhenItsOwnPortsAreTaken()
        {
            int junction = op.AddSlaveNode(deviceIni, 0);
            // YYYY physics gives the junction ports for both removed and its followers.
            Module(junction).SetDeviceInfo(new DeviceInfo() { Physics = "YYYY" });
            int removed = op.AddSlaveNode(deviceIni, junction);
            int onPort = op.AddSlaveNode(deviceIni, removed);
            // This coupler module sits on removed itself and offers the port that onModule
            // attaches to.
            ModuleInfo coupler = AddCouplerModule(removed, "EY", ModuleInfo.CPU_MOUDLE_ID, Port.DEFAULT);
            int onModule = op.AddSlaveNode(deviceIni, removed, coupler.Id);
            // As MainForm names the stations.
            foreach (int id in new[] { junction, removed, onPort, onModule })
            {
                // The listing text is checked for "Slave_" plus the address, so each node's name
                // is set to its station address.
                op.GetCpuModule(id).Name = Module(id).StationAddress.ToString();
            }

            // The junction has ports for both followers, but the removed slave's only port is
            // taken by onPort, so onModule (on its module) cannot stay.
            string listed = new EcatCouplerOperator(op).GetAllConnectedSlaveWhenRemoveNode(removed, true, false, false);
            Assert.Contains("Slave_" + Module(onModule).StationAddress, listed);
            Assert.DoesNotContain("Slave_" + Module(onPort).StationAddress, listed);
        }

        [Fact]
        public void UndoAfterDeletingASlaveBringsItBack()
        {
            int first = op.AddSlaveNode(deviceIni, 0);
            CompleteStation(first);
            int second = op.AddSlaveNode(deviceIni, first);
            CompleteStation(second);

            // As the project tree deletes a slave, then as the Undo menu restores.
            EcatUtility.UndoRedoMemonto.Push(op.GetNetwork(), first, ModuleInfo.CPU_MOUDLE_ID, true);
            Assert.True(new EcatCouplerOperator(op).RemoveSpecifiedModule(first, ModuleInfo.CPU_MOUDLE_ID, true));
            EcatUtility.UndoRedoMemonto.Push(op.GetNetwork(), first, ModuleInfo.CPU_MOUDLE_ID, true, false);
            Assert.Equal(new[] { 0, second }, EcatUtility.GetAllSortNodeId());
            // Removing the slave also drops every I/O mapping entry of station 1001.
            Assert.DoesNotContain(TagForIsp.IoMappingDic.Values, x => x.StationAddress == 1001);

            // Undo only returns a NetworkState; the caller must install its network and mapping
            // table, as the next two lines do.
            NetworkState state = EcatUtility.UndoRedoMemonto.Undo();
            op.SetNetwork(state.Network);
            TagForIsp.IoMappingDic = state.IoMappingDic;

            Assert.Equal(new[] { 0, first, second }, EcatUtility.GetAllSortNodeId());
            // The restored slave keeps its original address, 1001.
            Assert.Equal(1001u, Module(first).StationAddress);
            Assert.Contains(TagForIsp.IoMappingDic.Values, x => x.StationAddress == 1001);
        }
    }
}
