/*
 * Edits and queries a wiring graph of nodes and their modules, where each module stores only its
 * upstream link in PreviousInfo: the node, module, side and output port it hangs from. Downstream
 * neighbours are never kept here; they are found by scanning every module for a PreviousInfo that
 * points back. Add and insert operations check port occupancy and physics compatibility through
 * EcatUtility, create the module through the shared ECATOperator, then rewrite the PreviousInfo of
 * the new module and its neighbours. Removal re-homes children where ports allow and cascades
 * through RemoveAfterAll. The UI region predicts which slaves and project-tree keys a removal or
 * disable would take along.
 */
using Delta.ESIPaser;
using EIPBuilder;
using EIPBuilder.NetworkNode;
using EIPBuilder.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using ModuleType = EIPBuilder.NetworkNode.ModuleType;

namespace ECATBuilder
{
    /// <summary>
    /// Holds no graph of its own; every read and write goes to the ECATOperator given at
    /// construction, so several instances over one operator see and change the same modules.
    /// </summary>
    public class EcatCouplerOperator
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EcatCouplerOperator"/>.
        /// </summary>
        /// <param name="op">The ecat Operator.</param>
        public EcatCouplerOperator(ECATOperator op)
        {
            // The operator is stored as given with no null check, so a null operator only fails at
            // the first method call.
            ecatOperator = op;
        }
        /// <summary>
        /// AddModule returns this value on any rejected add; on success it returns the new module
        /// id instead, so callers compare the result with these constants.
        /// </summary>
        public static readonly int ERROR_CODE_MODULE_ADD_FAIL = -2;
        //ERROR_CODE_MODULE_INSERT_FAIL > ERROR_CODE_MODULE_ADD_FAIL ，避免 ERROR_CODE_MODULE_INSERT_FAIL其他error code 發生判斷錯誤的問題
        public static readonly int ERROR_CODE_MODULE_INSERT_FAIL = -3;
        /// <summary>
        /// Shared model that owns nodes, modules and the notifications; this class only reads it
        /// and mutates the ModuleECAT objects it returns.
        /// </summary>
        private EIPBuilder.NetworkNode.ECATOperator ecatOperator;

        #region "add"
        /// <summary>
        /// Adds the module.
        /// </summary>
        /// <param name="addPhysics">The add physics.</param>
        /// <param name="currentNodeId">The current node identifier.</param>
        /// <param name="currentModuleId">The current module identifier.</param>
        /// <param name="descFilePath">The description file path.</param>
        /// <param name="currentOutputPort">The current output port.</param>
        /// <param name="currentModuleName">Name of the current module.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <param name="parameters">The parameters.</param>
        /// <returns></returns>
        public int AddModule(string addPhysics, int currentNodeId, int currentModuleId, string descFilePath, Port currentOutputPort = Port.DEFAULT, string currentModuleName = null, bool isRight = true, object parameters = null)
        {
            // Returns the new module's id, or ERROR_CODE_MODULE_ADD_FAIL as soon as any lookup,
            // port or physics check fails.
            var node = ecatOperator.GetNode(currentNodeId);
            if (node == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL; }
            // An empty list on the chosen side means the new module hangs directly from the node
            // CPU, so the parent comes from node.CpuModule rather than from currentModuleId;
            // currentModuleId is still copied into the new PreviousInfo.
            var mList = isRight ? node.RightModuleList : node.LeftModuleList;
            bool isCpu = mList.Count == 0;
            var currentModuleInfo = isCpu ? node.CpuModule : node.GetModuleFromModuleId(isRight, currentModuleId);
            if (currentModuleInfo == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL; }
            var currentModuleEcat = currentModuleInfo.ModuleBase as ModuleECAT;
            if (currentModuleEcat == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL; }
            // Physics is required because both the compatibility check and the port list are
            // derived from it.
            if (currentModuleEcat.Device.Physics == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL; }
            bool checkSatisfied = false;
            if (isCpu)
            {
                // CPU parent: compatibility is a physics match between the trimmed CPU physics and
                // addPhysics, and ports come straight from the CPU physics without filtering out
                // ports that other modules already use.
                string cpuPhysics = currentModuleEcat.Device.Physics.Trim();
                checkSatisfied = EcatUtility.CheckPhysicsMatch(cpuPhysics, addPhysics, PortType.EBUS);
                List<Port> cpuAvailablePortList = EcatUtility.GetSlaveOutputPortListByPhysics(PortType.EBUS, cpuPhysics);
                // Port.DEFAULT means let the code choose: the first port listed for the physics.
                // An explicit port must appear in that list or the add is rejected.
                if (currentOutputPort == Port.DEFAULT)
                {
                    if (cpuAvailablePortList.Count == 0) { return EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL; }
                    currentOutputPort = cpuAvailablePortList[0];
                }
                else
                {
                    if (cpuAvailablePortList.Exists(x => x == currentOutputPort) == false) { return EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL; }
                }
            }
            else
            {
                // Module parent: only ports with no module hanging on them count, and
                // compatibility here means at least one free port exists; addPhysics is not
                // matched against the parent. Example: physics yielding [B, C] with a module
                // already on B gives [C], so DEFAULT resolves to C.
                List<Port> availablePortList = GetAvailableSlaveOutputPortList(node.Id, currentModuleId, PortType.EBUS, isRight);
                checkSatisfied = availablePortList.Count > 0; //不能接受用PortA接上Slave
                if (currentOutputPort == Port.DEFAULT)
                {
                    if (checkSatisfied == false) { return EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL; }
                    currentOutputPort = availablePortList[0];
                }
                else
                {
                    if (availablePortList.Exists(x => x == currentOutputPort) == false) { return EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL; }
                }
            }
            // Only the CPU branch can reach this with a port chosen but a physics mismatch; the
            // module branch has already returned when no port was free.
            if (checkSatisfied == false) { return EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL; }
            // The module is created only after every check has passed.
            var addedModule = ecatOperator.AddThenGetModule(node.Id, isRight, 0);
            if (addedModule == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL; }
            var addedModuleInfo = addedModule.ModuleBase as ModuleECAT;
            if (addedModuleInfo == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL; }
            // Physics is set first so that port queries against this new module work as soon as it
            // is linked.
            addedModuleInfo.SetDeviceInfo(new DeviceInfo() { Physics = addPhysics });
            // When the parent's Type is CPU the link is recorded as right-side whatever isRight
            // says.
            var prveInfo = new EcatPreviousNodeInfo()
            {
                NodeId = node.Id,
                ModuleId = currentModuleId,
                IsRightModule = (currentModuleInfo.Type == ModuleType.CPU) ? true : isRight,
                Port = currentOutputPort
            };
            addedModuleInfo.PreviousInfo = prveInfo;
            // The name is always set with isRight true; the base info and the description path
            // below use isRight.
            ecatOperator.SetModuleName(node.Id, addedModule.Id, currentModuleName, true);
            // Caller-supplied parameters go through unchanged; a false result from
            // SetModuleBaseInfo aborts with ADD_FAIL.
            if (!ecatOperator.SetModuleBaseInfo(node.Id, isRight, addedModule.Id, parameters)) { return EcatCouplerOperator.ERROR_CODE_MODULE_ADD_FAIL; }
            // This has to run before the ini copy below, which reads addedModule.DescFilePath as
            // its fallback source.
            ecatOperator.SetModuleDescFilePath(currentNodeId, isRight, addedModule.Id, descFilePath);
            //屬於某模組的specific config file名稱改變
            var createTime = addedModule.CreateTime;
            var origTempDescPath = ProjectInfo.ProjectPath + @"\" + "~" + createTime + ".ini";
            var origDescPath = ProjectInfo.ProjectPath + @"\" + createTime + ".ini";
            if (!System.IO.File.Exists(origTempDescPath))
            {
                if (!System.IO.File.Exists(origDescPath)) { System.IO.File.Copy(addedModule.DescFilePath, origTempDescPath); }
                else { System.IO.File.Copy(origDescPath, origTempDescPath); }
            }
            //计算ECATOperator parser里的变量
            var sourceTempDescPath = ProjectInfo.GetEcatDbPath(origTempDescPath);
            // Fills addedModuleInfo from the database path derived from the working ini, so the
            // parser state reflects the copy and not the source description file.
            ECATOperator.ESIDbToStruct(sourceTempDescPath, origTempDescPath, addedModuleInfo);
            // Listeners are told only after the module is fully linked, named and parsed.
            ecatOperator.AddModuleNotify(node.Id, addedModule.Id);
            return addedModule.Id;
        }
        #endregion
        #region "insert"
        /// <summary>
        /// Inserts the module after.
        /// </summary>
        /// <param name="insertPhysics">The insert physics.</param>
        /// <param name="currentNodeId">The current node identifier.</param>
        /// <param name="currentModuleId">The current module identifier.</param>
        /// <param name="descFilePath">The description file path.</param>
        /// <param name="currentOutputPort">The current output port.</param>
        /// <param name="currentModuleName">Name of the current module.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public int InsertModuleAfter(string insertPhysics, int currentNodeId, int currentModuleId, string descFilePath, Port currentOutputPort, string currentModuleName = null, bool isRight = true)
        {
            // Splices a new module into an existing link that leaves currentModuleId through
            // currentOutputPort, and returns its id or ERROR_CODE_MODULE_INSERT_FAIL.
            NodeInfo node = ecatOperator.GetNode(currentNodeId);
            if (node == null) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            // The project-wide list, CPUs included, is needed because the module on the far side
            // of the link may sit on another node.
            var moduleInfoList = ecatOperator.GetAllModuleInfoList(isIncludeCPU: true);
            if (moduleInfoList.Count == 0) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            var currentModules = ecatOperator.GetModuleInfo(currentNodeId, currentModuleId, isRight);
            if (currentModules == null) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            var currentModuleEcat = currentModules.ModuleBase as ModuleECAT;
            if (currentModuleEcat == null) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            if (currentModuleEcat.Device.Physics == null) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            if (currentModuleEcat.PreviousInfo == null) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            //檢查前一個節點可用的output ports
            List<Port> currentAvailablePorts = EcatUtility.GetSlaveOutputPortListByPhysics(PortType.EBUS, currentModuleEcat.Device.Physics);
            if (currentAvailablePorts == null || currentAvailablePorts.Count == 0) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            var unavaliableSlaveOutputPortList = GetUnavailableSlaveOutputPortList(currentNodeId, currentModuleId, PortType.EBUS, isRight);
            if (unavaliableSlaveOutputPortList.Count <= 0) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            //cpu add 只能插入在前一個節點已經存在的線段上
            var previewsConnectedModule = GetConnectedModuleEcatList(moduleInfoList, currentNodeId, currentModuleId, currentOutputPort);
            if (previewsConnectedModule.Count < 1) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            //先達成基本條件，1、之前有接線 2、可以接線
            //取前一個節點的下一個模組
            ModuleECAT next = previewsConnectedModule[0].ModuleBase as ModuleECAT;
            if (next == null) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            // The two flags pick the rewiring: EBUS match only means next moves behind the new
            // module; MII match only means next and all that follows are removed; both true leaves
            // next on its old link, so the new module and next share the same port.
            bool checkInsertFormNextA = EcatUtility.CheckPhysicsMatch(insertPhysics, next.Device.Physics, PortType.EBUS); //屬同一個序列
            bool checkInsertFormNextX = EcatUtility.CheckPhysicsMatch(insertPhysics, next.Device.Physics, PortType.MII); //A結束物理特性
            if (checkInsertFormNextA == false && checkInsertFormNextX == false) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            var insertModuleAvailablePorts = EcatUtility.GetSlaveOutputPortListByPhysics(PortType.EBUS, insertPhysics);
            // When next has to move behind the new module, the new module must offer an EBUS
            // output for it.
            if (checkInsertFormNextA && insertModuleAvailablePorts.Count == 0) { return ERROR_CODE_MODULE_INSERT_FAIL; } //屬同一個序列，但沒有自由接口
            var addedModules = ecatOperator.AddThenGetModule(currentNodeId, isRight, 0);
            if (addedModules == null) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            var addedModuleInfo = addedModules.ModuleBase as ModuleECAT;
            if (addedModuleInfo == null) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            addedModuleInfo.SetDeviceInfo(new DeviceInfo() { Physics = insertPhysics });
            // The new module takes over the exact link that next hung from.
            var addedPrevInfo = new EcatPreviousNodeInfo()
            {
                NodeId = currentNodeId,
                ModuleId = currentModuleId,
                IsRightModule = isRight,
                Port = currentOutputPort
            };
            addedModuleInfo.PreviousInfo = addedPrevInfo;
            //连接关系处理 cpu add 要重組生產線
            if (checkInsertFormNextX && !checkInsertFormNextA)
            {
                // The removal starts at the module that was on the port, so the whole chain behind
                // it goes, and the new module ends the line.
                RemoveAfterAll(currentNodeId, previewsConnectedModule[0].Id, isRight);
            }
            else if (!checkInsertFormNextX && checkInsertFormNextA)
            {
                // Next now hangs from the first EBUS port of the new module. Example: insert
                // physics yielding [B, C] puts next on B.
                var nextPrevInfo = new EcatPreviousNodeInfo()
                {
                    NodeId = currentNodeId,
                    ModuleId = addedModules.Id,
                    IsRightModule = isRight,
                    Port = insertModuleAvailablePorts[0]
                };
                next.PreviousInfo = nextPrevInfo;
            }
            // As in AddModule, the name is set with isRight true; unlike AddModule, no parameters
            // are passed and no ini copy or parsing takes place.
            ecatOperator.SetModuleName(node.Id, addedModules.Id, currentModuleName, isRight: true);
            if (!ecatOperator.SetModuleBaseInfo(node.Id, isRight, addedModules.Id)) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            //SetModuleBaseInfo為config檔名稱
            ecatOperator.SetModuleDescFilePath(currentNodeId, isRight, addedModules.Id, descFilePath);
            // The notification carries currentModuleId as the anchor the new module was placed
            // after.
            ecatOperator.InsertAfterModuleNotify(node.Id, addedModules.Id, currentModuleId);
            return addedModules.Id;
        }
        /// <summary>
        /// Inserts the module.
        /// </summary>
        /// <param name="insertPhysics">The insert physics.</param>
        /// <param name="currentNodeId">The current node identifier.</param>
        /// <param name="currentModuleId">The current module identifier.</param>
        /// <param name="currentOutputPort">The current output port.</param>
        /// <param name="currentModuleName">Name of the current module.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public int InsertModule(string insertPhysics, int currentNodeId, int currentModuleId, Port currentOutputPort, string currentModuleName = null, bool isRight = true)
        {
            // Inserts a new module between currentModuleId and its upstream module, so the CPU,
            // which has no upstream module in its own chain, cannot be the target.
            if (currentModuleId == ModuleInfo.CPU_MOUDLE_ID) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            NodeInfo node = ecatOperator.GetNode(currentNodeId);
            if (node == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            var currentList = GetModuleList(currentNodeId, isRight);
            if (currentList.Count == 0) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            var currentModules = ecatOperator.GetModuleInfo(currentNodeId, currentModuleId, isRight);
            if (currentModules == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            var currentModuleEcat = currentModules.ModuleBase as ModuleECAT;
            if (currentModuleEcat == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            if (currentModuleEcat.Device.Physics == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            if (currentModuleEcat.PreviousInfo == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            // This link object is moved to the new module further down, and the current module
            // gets a fresh one.
            var currectPreviousInfo = currentModuleEcat.PreviousInfo;
            //取前一個節點的模組
            ModuleInfo frontModuleInfo;
            // A CPU predecessor is read from this node's CpuModule; any other predecessor is
            // looked up by id on the same side as isRight, not by the node and side stored in
            // PreviousInfo.
            if (currectPreviousInfo.ModuleId == ModuleInfo.CPU_MOUDLE_ID)
            {
                frontModuleInfo = node.CpuModule;
            }
            else
            {
                frontModuleInfo = node.GetModuleFromModuleId(isRight, currectPreviousInfo.ModuleId);
            }
            if (frontModuleInfo == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            var frontModuleEcat = frontModuleInfo.ModuleBase as ModuleECAT;
            if (frontModuleEcat == null) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            if (frontModuleEcat.Device.Physics == null) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            // The predecessor's port must show as occupied, so the current module really hangs
            // from the port its PreviousInfo names.
            var frontModuleUups = GetUnavailableSlaveOutputPortList(
                currectPreviousInfo.NodeId,
                currectPreviousInfo.ModuleId,
                PortType.EBUS,
                currectPreviousInfo.IsRightModule);
            if (frontModuleUups == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            if (frontModuleUups.Exists(x => x == currectPreviousInfo.Port) == false) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            // The new module must be EBUS-compatible on both sides, predecessor to new and new to
            // current, before anything is created.
            if (EcatUtility.CheckPhysicsMatch(frontModuleEcat.Device.Physics, insertPhysics, PortType.EBUS) == false) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            if (EcatUtility.CheckPhysicsMatch(insertPhysics, currentModuleEcat.Device.Physics, PortType.EBUS) == false) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            var addedModules = ecatOperator.AddThenGetModule(currentNodeId, isRight, 0);
            if (addedModules == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            var addedModuleInfo = addedModules.ModuleBase as ModuleECAT;
            if (addedModuleInfo == null) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            addedModuleInfo.SetDeviceInfo(new DeviceInfo() { Physics = insertPhysics });
            // The new module takes the same PreviousInfo object; since the current module is given
            // a new object below, the two do not end up sharing it.
            addedModuleInfo.PreviousInfo = currectPreviousInfo;
            List<Port> insertModuleAvailablePorts = EcatUtility.GetSlaveOutputPortListByPhysics(PortType.EBUS, insertPhysics);
            // This check comes after creation because it looks at the new module's own output
            // ports.
            if (insertModuleAvailablePorts.Count == 0) { return ERROR_CODE_MODULE_INSERT_FAIL; }
            // The current module moves to the first EBUS port of the new module, giving
            // predecessor → new → current.
            var currentModulePrveInfo = new EcatPreviousNodeInfo()
            {
                NodeId = currentNodeId,
                ModuleId = addedModules.Id,
                IsRightModule = isRight,
                Port = insertModuleAvailablePorts[0]
            };
            currentModuleEcat.PreviousInfo = currentModulePrveInfo;
            ecatOperator.SetModuleName(node.Id, addedModules.Id, currentModuleName, isRight: true);
            if (ecatOperator.SetModuleBaseInfo(node.Id, isRight, addedModules.Id) == false) { return EcatCouplerOperator.ERROR_CODE_MODULE_INSERT_FAIL; }
            // Notifies with currentModuleId as the module the new one now sits before.
            ecatOperator.InsertBeforeModuleNotify(node.Id, addedModules.Id, currentModuleId);
            return addedModules.Id;
        }
        /// <summary>
        /// Inserts the module fail then remove.
        /// </summary>
        /// <param name="physics">The physics.</param>
        /// <param name="currentNodeId">The current node identifier.</param>
        /// <param name="currentModuleId">The current module identifier.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public bool InsertModuleFailThenRemove(string physics, int currentNodeId, int currentModuleId, bool isRight = true)
        {
            // Creates the new module first and then decides with the ModuleECAT overload of
            // CheckPhysicsMatch. It returns false if the predecessor cannot feed the new module
            // (the new module is removed), the RemoveAfterAll result if the new module cannot feed
            // the current one (current and its downstream go), and true when both fit.
            if (currentModuleId == ModuleInfo.CPU_MOUDLE_ID) { return false; }
            var currentList = GetModuleList(currentNodeId, isRight);
            if (currentList.Count == 0) { return false; }
            var currentModules = ecatOperator.GetModuleInfo(currentNodeId, currentModuleId, isRight);
            if (currentModules == null) { return false; }
            var currentModuleEcat = currentModules.ModuleBase as ModuleECAT;
            if (currentModuleEcat == null) { return false; }
            if (currentModuleEcat.PreviousInfo == null) { return false; }
            var currectPreviousInfo = currentModuleEcat.PreviousInfo;
            var addedModules = ecatOperator.AddThenGetModule(currentNodeId, isRight, 0);
            if (addedModules == null) { return false; }
            var addedModuleInfo = addedModules.ModuleBase as ModuleECAT;
            if (addedModuleInfo == null) { return false; }
            // Physics must be on the created module before the ModuleECAT-based physics checks
            // below read it.
            addedModuleInfo.SetDeviceInfo(new DeviceInfo() { Physics = physics });
            //取前一個節點的模組
            ModuleInfo frontModuleInfo;
            // Unlike InsertModule, a non-CPU predecessor is looked up through the node, module and
            // side stored in PreviousInfo.
            if (currentModuleEcat.PreviousInfo.ModuleId == ModuleInfo.CPU_MOUDLE_ID)
            {
                var node = ecatOperator.GetNode(currentNodeId);
                if (node == null) { return false; }
                frontModuleInfo = node.CpuModule;
            }
            else
            {
                frontModuleInfo = ecatOperator.GetModuleInfo(
                currentModuleEcat.PreviousInfo.NodeId,
                currentModuleEcat.PreviousInfo.ModuleId,
                currentModuleEcat.PreviousInfo.IsRightModule);
            }
            if (frontModuleInfo == null) { return false; }
            var frontModuleEcat = frontModuleInfo.ModuleBase as ModuleECAT;
            if (frontModuleEcat == null) { return false; }
            // 前一個節點可以接到插入節點，且插入節點可以接到後一個節點
            bool insertOk = EcatUtility.CheckPhysicsMatch(
                frontModuleEcat, addedModuleInfo, PortType.EBUS);
            bool exitOk = EcatUtility.CheckPhysicsMatch(addedModuleInfo, currentModuleEcat, PortType.EBUS);
            if (insertOk == false)
            {
                // 插入節點不能接到前一個節點，刪除插入的節點
                RemoveAfterAll(currentNodeId, addedModules.Id, isRight);
                return false;
            }
            else
            {
                // 前一個節點可以接到插入節點
                addedModuleInfo.PreviousInfo = currectPreviousInfo;
                if (exitOk)
                {
                    // 插入節點可以接到後一個節點
                    var currentModulePrveInfo = new EcatPreviousNodeInfo()
                    {
                        NodeId = currentNodeId,
                        ModuleId = addedModules.Id,
                        IsRightModule = isRight,
                        Port = EcatUtility.GetSlaveOutputPortListByPhysics(PortType.EBUS, physics)[0]
                    };
                    currentModuleEcat.PreviousInfo = currentModulePrveInfo;
                    return true;
                }
                // The new module stays as the end of the line; the current module and everything
                // behind it are removed.
                return RemoveAfterAll(currentNodeId, currentModules.Id, isRight);
            }
        }
        #endregion
        #region "remove"
        /// <summary>
        /// Gets the module list.
        /// </summary>
        /// <param name="currentNodeId">The current node identifier.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        private List<ModuleInfo> GetModuleList(int currentNodeId, bool isRight = true)
        {
            // Picks the node's right or left module list; a missing node gives a new empty list,
            // so callers can test Count without a null check.
            NodeInfo node = ecatOperator.GetNode(currentNodeId);
            if (node == null) { return new List<ModuleInfo>(); }
            var list = isRight ? node.RightModuleList : node.LeftModuleList;
            return list;
        }
        /// <summary>
        /// 移除節點時，前個節點需要的MII port。
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <returns>List&lt;Port&gt;.</returns>
        private List<Port> GetPreviousMiiPortListWhenReomve(int nodeId)
        {
            // Lists the MII ports that could take this node's downstream nodes once it is removed.
            // It is compared against the number of children to decide whether they can be
            // re-homed.
            List<Port> ret = new List<Port>();
            int prevNodeId = GetPreviousNodeId(nodeId);
            // Node id 0 is the master, which this class models as a single DEFAULT port.
            if (prevNodeId == 0)
            {
                ret.Add(Port.DEFAULT);
            }
            else
            {
                // Free MII ports of the upstream node, asked for with module id -1, which this
                // class uses for a node-level entry.
                var tmpPortList = GetAvailableSlaveOutputPortList(prevNodeId, -1, PortType.MII);
                ret.AddRange(tmpPortList);
                Port port;
                // The port this node occupies frees up on removal, so it is added once. Example:
                // upstream free [C] and this node on B give [C, B], room for two children.
                if (GetPortFromPreviousNode(nodeId, out port) && ret.Exists(x => x == port) == false)
                {
                    ret.Add(port);
                }
            }
            return ret;
        }
        public bool RemoveSpecifiedModule(int nodeId, int moduleId, bool isRight = true)
        {
            // Removes one module and tries to re-home its direct children onto its own upstream
            // link. Children that cannot be placed are removed with their subtrees, and the final
            // RemoveAfterAll drops the module together with whatever still points at it.
            var currentModule = ecatOperator.GetModuleInfo(nodeId, moduleId, isRight);
            if (currentModule == null) { return false; }
            var currentModuleEcat = currentModule.ModuleBase as ModuleECAT;
            if (currentModuleEcat == null) { return false; }
            if (currentModuleEcat.PreviousInfo == null) { return false; }
            var currectPreviousInfo = currentModuleEcat.PreviousInfo;
            //Cpu remove時特殊處理
            if (moduleId == ModuleInfo.CPU_MOUDLE_ID)
            {
                // CPU case: children are whole nodes whose CPU hangs from this CPU, and they need
                // MII ports on the upstream node.
                var unconnectingCpuPorts = this.GetPreviousMiiPortListWhenReomve(nodeId);
                var nextCpuList = EcatUtility.GetConnectedNodeInfoList(nodeId).FindAll(x => (x.CpuModule.ModuleBase as ModuleECAT).PreviousInfo.ModuleId == moduleId);
                // When there are more children than re-homing ports, nothing is re-homed and the
                // whole subtree is removed.
                if (unconnectingCpuPorts.Count < nextCpuList.Count)
                {
                    return RemoveAfterAll(nodeId, moduleId);
                }
                // A single child inherits this CPU's upstream link unchanged.
                if (nextCpuList.Count == 1)
                {
                    var nextCpuModule = nextCpuList[0].CpuModule.ModuleBase as ModuleECAT;
                    if (nextCpuModule == null) { return false; }
                    if (nextCpuModule.PreviousInfo == null) { return false; }
                    nextCpuModule.PreviousInfo = currectPreviousInfo;
                }
                else if (nextCpuList.Count > 1)
                {
                    // Several children share the upstream node's free MII ports plus the port this
                    // CPU occupies, sorted by Port order.
                    var availableSlaveList = this.GetAvailableSlaveOutputPortList(currectPreviousInfo.NodeId, currectPreviousInfo.ModuleId, PortType.MII, currectPreviousInfo.IsRightModule);
                    availableSlaveList.Add(currectPreviousInfo.Port); //cpu remove 1xN 會有多個接口可以插同一串
                    availableSlaveList.Sort();
                    // Children are handed ports in ascending StationAddress order. Example: ports
                    // [B, C] and children at 1002 and 1001 give 1001 → B and 1002 → C, and any
                    // third child is removed.
                    nextCpuList.Sort((NodeInfo x, NodeInfo y) => (x.CpuModule.ModuleBase as ModuleECAT).StationAddress.Value.CompareTo((y.CpuModule.ModuleBase as ModuleECAT).StationAddress.Value));
                    foreach (var tmpCpu in nextCpuList)
                    {
                        if (availableSlaveList.Count > 0)
                        {
                            var tmpCpuEcat = tmpCpu.CpuModule.ModuleBase as ModuleECAT;
                            if (tmpCpuEcat == null) { return false; }
                            if (tmpCpuEcat.PreviousInfo == null) { return false; }
                            var currentModulePrveInfo = new EcatPreviousNodeInfo()
                            {
                                NodeId = currectPreviousInfo.NodeId,
                                ModuleId = currectPreviousInfo.ModuleId,
                                IsRightModule = isRight,
                                Port = availableSlaveList[0]
                            };
                            tmpCpuEcat.PreviousInfo = currentModulePrveInfo;
                            availableSlaveList.RemoveAt(0);
                        }
                        else
                        {
                            RemoveAfterAll(tmpCpu.Id, ModuleInfo.CPU_MOUDLE_ID);
                        }
                    }
                }
                // Re-homed children no longer point at this CPU, so this removal only cascades
                // into what was left attached.
                return RemoveAfterAll(nodeId, moduleId);
            }
            //其他類型
            var nextModuleInfoList = EcatUtility.GetConnectedModuleInfoList(nodeId, moduleId);
            if (nextModuleInfoList.Count == 1)
            {
                //确认一下下一个模组原始前置节点是否已经被自动恢复，避免重复恢复
                var nextModule = nextModuleInfoList[0].ModuleBase as ModuleECAT;
                if (nextModule == null) { return false; }
                if (nextModule.PreviousInfo == null) { return false; }
                string nextModulePhysics = nextModule.Device.Physics;

                // Module case with one child: the child moves up to this module's predecessor only
                // if their physics match over EBUS; otherwise the child and its chain are removed.
                var currentNewPrevModuleInfo = ecatOperator.GetModuleInfo(
                    currectPreviousInfo.NodeId,
                    currectPreviousInfo.ModuleId,
                    currectPreviousInfo.IsRightModule);
                if (currentNewPrevModuleInfo == null) { return false; }
                var currentNewPrevModule = currentNewPrevModuleInfo.ModuleBase as ModuleECAT;
                if (currentNewPrevModule == null) { return false; }
                if (EcatUtility.CheckPhysicsMatch(currentNewPrevModule.Device.Physics, nextModulePhysics, PortType.EBUS))
                {
                    nextModule.PreviousInfo = currectPreviousInfo;
                }
                else
                {
                    int tmpNodeId = -1, tmpModuleId = -1;
                    EcatUtility.GetNodeIdModuleIdFromModuleInfo(nextModuleInfoList[0], out tmpNodeId, out tmpModuleId);
                    RemoveAfterAll(tmpNodeId, tmpModuleId);
                }
            }
            else if (nextModuleInfoList.Count > 1)
            {
                // Several children: same port sharing as the CPU case but with EBUS ports, handed
                // out in StationAddress order.
                var availableSlaveList = this.GetAvailableSlaveOutputPortList(currectPreviousInfo.NodeId, currectPreviousInfo.ModuleId, PortType.EBUS, currectPreviousInfo.IsRightModule);
                availableSlaveList.Add(currectPreviousInfo.Port); //cpu remove 1xN 會有多個接口可以插同一串
                availableSlaveList.Sort();
                nextModuleInfoList.Sort((ModuleInfo x, ModuleInfo y) => (x.ModuleBase as ModuleECAT).StationAddress.Value.CompareTo((y.ModuleBase as ModuleECAT).StationAddress.Value));
                foreach (ModuleInfo module in nextModuleInfoList)
                {
                    var tmpModule = module.ModuleBase as ModuleECAT;
                    if (tmpModule == null) { return false; }
                    if (tmpModule.PreviousInfo == null) { return false; }
                    // A CPU child is always removed along with its node chain, whether or not
                    // ports remain, and does not use up a port.
                    if (module.Id == ModuleInfo.CPU_MOUDLE_ID)
                    {
                        int tmpNodeId = -1, tmpModuleId = -1;
                        EcatUtility.GetNodeIdModuleIdFromModuleInfo(module, out tmpNodeId, out tmpModuleId);
                        RemoveAfterAll(tmpNodeId, module.Id);
                    }
                    else if (availableSlaveList.Count > 0)
                    {
                        var currentModulePrveInfo = new EcatPreviousNodeInfo()
                        {
                            NodeId = currectPreviousInfo.NodeId,
                            ModuleId = currectPreviousInfo.ModuleId,
                            IsRightModule = isRight,
                            Port = availableSlaveList[0]
                        };
                        tmpModule.PreviousInfo = currentModulePrveInfo;
                        availableSlaveList.RemoveAt(0);
                    }
                    else
                    {
                        int tmpNodeId = -1, tmpModuleId = -1;
                        EcatUtility.GetNodeIdModuleIdFromModuleInfo(module, out tmpNodeId, out tmpModuleId);
                        RemoveAfterAll(tmpNodeId, module.Id);
                    }
                }
            }
            // Removes the module itself after its children have been re-homed or removed.
            return RemoveAfterAll(nodeId, moduleId);
        }
        /// <summary>
        /// Removes the after all.
        /// </summary>
        /// <param name="currentNodeId">The current node identifier.</param>
        /// <param name="currentModuleId">The current module identifier.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public bool RemoveAfterAll(int currentNodeId, int currentModuleId, bool isRight = true)
        {
            // Recursively removes a module and everything hanging from it. The result is that of
            // the last removal in the chain, so an earlier failure can be masked by a later
            // success.
            bool result = false;
            var currentModules = ecatOperator.GetModuleInfo(currentNodeId, currentModuleId, isRight);
            if (currentModules == null) { return false; }
            var currentModuleEcat = currentModules.ModuleBase as ModuleECAT;
            if (currentModuleEcat == null) { return false; }
            if (currentModuleId == ModuleInfo.CPU_MOUDLE_ID)
            {
                // Downstream nodes are collected before RemoveNode runs, so the list reflects the
                // links as they were before removal.
                List<NodeInfo> nextNodeList = EcatUtility.GetConnectedNodeInfoList(currentNodeId);
                result = ecatOperator.RemoveNode(currentNodeId);
                if (nextNodeList.Count == 0) { return result; }
                // Recursion runs only if this node was removed; each downstream node is removed
                // from its CPU with the default right side. Example: chain A → B → C removes A,
                // then B, then C, and returns C's result.
                if (nextNodeList.Count >= 1 && result)
                {
                    for (int i = 0; i < nextNodeList.Count; i++)
                    {
                        result = RemoveAfterAll(nextNodeList[i].Id, ModuleInfo.CPU_MOUDLE_ID);
                    }
                }
            }
            else
            {
                // Module case: same order, children collected first, then this module removed,
                // then each child removed with the same isRight.
                List<ModuleInfo> nextModuleInfoList = EcatUtility.GetConnectedModuleInfoList(currentNodeId, currentModuleId);
                result = ecatOperator.RemoveModuleByModuleId(currentNodeId, isRight, currentModuleId);
                if (nextModuleInfoList.Count == 0) { return result; }
                if (nextModuleInfoList.Count >= 1 && result)
                {
                    for (int i = 0; i < nextModuleInfoList.Count; i++)
                    {
                        ModuleInfo currentModelInfo = nextModuleInfoList[i];
                        int nodeId = -1, moduleId = -1;
                        EcatUtility.GetNodeIdModuleIdFromModuleInfo(currentModelInfo, out nodeId, out moduleId);
                        //错误回显
                        if (nodeId == -1) { return false; }
                        if (moduleId != currentModelInfo.Id) { return false; }
                        result = RemoveAfterAll(nodeId, currentModelInfo.Id, isRight);
                    }
                }
            }
            return result;
        }
        #endregion
        #region "common fun"
        /// <summary>
        /// Determines whether [is output port available] [the specified module list].
        /// </summary>
        /// <param name="moduleList">The module list.</param>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="currentModuleId">The current module identifier.</param>
        /// <param name="port">The port.</param>
        /// <returns>
        /// <c>true</c> if [is output port available] [the specified module list]; otherwise, <c>false</c>.
        /// </returns>
        private bool IsOutputPortAvailable(List<ModuleInfo> moduleList, int nodeId, int currentModuleId, Port port)
        {
            // A port is free only when no module anywhere names this node, module and port as its
            // upstream; the side is not compared.
            if (GetConnectedModuleEcatList(moduleList, nodeId, currentModuleId, port).Count == 0) { return true; }
            return false;
        }
        /// <summary>
        /// Gets the connected module ecat list.
        /// </summary>
        /// <param name="moduleList">The module list.</param>
        /// <param name="currentNodeId">The current node identifier.</param>
        /// <param name="currentModuleId">The current module identifier.</param>
        /// <param name="currentPort">The current port.</param>
        /// <returns></returns>
        private List<ModuleInfo> GetConnectedModuleEcatList(List<ModuleInfo> moduleList, int currentNodeId, int currentModuleId, Port currentPort)
        {
            // Keeps the order of moduleList and skips modules that are not ModuleECAT or have no
            // PreviousInfo; callers that take element 0 therefore get the first match in that
            // order.
            var ret = moduleList
                .Select(moudleInfo => new { moudleInfo = moudleInfo, moudleEcat = moudleInfo.ModuleBase as ModuleECAT })
                .Where(b => b.moudleEcat != null && b.moudleEcat.PreviousInfo != null && b.moudleEcat.PreviousInfo.NodeId == currentNodeId && b.moudleEcat.PreviousInfo.ModuleId == currentModuleId && b.moudleEcat.PreviousInfo.Port == currentPort)
                .Select(b => b.moudleInfo)
                .ToList();
            return ret;
        }
        /// <summary>
        /// 取得當前模組的可用output ports
        /// </summary>
        /// <param name="currentNodeId">The current node identifier.</param>
        /// <param name="currentModuleId">The current module identifier.</param>
        /// <param name="portType">Type of the port.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public List<Port> GetAvailableSlaveOutputPortList(int currentNodeId, int currentModuleId, PortType portType, bool isRight = true)
        {
            // Ports of the module that nothing hangs from yet; see GetSlaveOutputPortList for the
            // master and missing-module cases.
            return GetSlaveOutputPortList(currentNodeId, currentModuleId, portType, isRight, true);
        }
        /// <summary>
        /// 取得當前模組的 unavailable output ports
        /// </summary>
        /// <param name="currentNodeId">The current node identifier.</param>
        /// <param name="currentModuleId">The current module identifier.</param>
        /// <param name="portType">Type of the port.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public List<Port> GetUnavailableSlaveOutputPortList(int currentNodeId, int currentModuleId, PortType portType, bool isRight = true)
        {
            // Ports of the module that already carry a downstream module.
            return GetSlaveOutputPortList(currentNodeId, currentModuleId, portType, isRight, false);
        }
        /// <summary>
        /// 取得當前模組的 slave output ports
        /// </summary>
        /// <param name="currentNodeId">The current node identifier.</param>
        /// <param name="currentModuleId">The current module identifier.</param>
        /// <param name="portType">Type of the port.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <param name="isAvailable">if set to <c>true</c> [is available].</param>
        /// <returns></returns>
        private List<Port> GetSlaveOutputPortList(int currentNodeId, int currentModuleId, PortType portType, bool isRight, bool isAvailable)
        {
            // Splits the ports that the module's physics offers into free and occupied. Example:
            // physics yielding [B, C, D] with a module on C gives free [B, D] and occupied [C].
            List<Port> ret = new List<Port>();
            // The master (node 0) always reports [DEFAULT], the same list for free and occupied
            // queries.
            if (currentNodeId == 0) { ret.Add(Port.DEFAULT); return ret; } //master Port都是預設值
            var enablePos = true;
            // The full module list is scanned so that children on any node count as occupying a
            // port.
            var moduleInfoList = ecatOperator.GetAllModuleInfoList(enablePos);
            var currentInfo = ecatOperator.GetModuleInfo(currentNodeId, currentModuleId, isRight);
            // A missing module or a non-ModuleECAT module gives null, not an empty list;
            // InsertModule checks for this.
            if (currentInfo == null) { return null; }
            var currentModuleInfo = currentInfo.ModuleBase as ModuleECAT;
            if (currentModuleInfo == null) { return null; }
            ret = EcatUtility.GetSlaveOutputPortListByPhysics(portType, currentModuleInfo.Device.Physics);
            // When the physics offers no ports, the same empty list answers both the free and the
            // occupied query.
            if (ret.Count == 0) { return ret; }
            List<Port> availableList = new List<Port>();
            List<Port> unavailableList = new List<Port>();
            foreach (Port port in ret)
            {
                bool b = this.IsOutputPortAvailable(moduleInfoList, currentNodeId, currentModuleId, port);
                if (b)
                {
                    availableList.Add(port);
                }
                else if (!b)
                {
                    unavailableList.Add(port);
                }
            }
            if (isAvailable) { return availableList; }
            return unavailableList;
        }
        /// <summary>
        /// 取得前一個Output port id
        /// </summary>
        public string GetPortA(int nodeId, int moduleId, bool isRight = true)
        {
            // Builds the display text for the upstream side of a module, or null when any lookup
            // fails. The format is "Slave_<addr> [<name>] (<addr>)", with the node name for a CPU
            // upstream and the module name otherwise. Example: address 1001 on node N1 gives
            // "Slave_1001 [N1] (1001)".
            var ret = "Not Available";
            var node = ecatOperator.GetNode(nodeId);
            if (node == null) { return null; }
            var currentInfo = ecatOperator.GetModuleInfo(nodeId, moduleId, isRight);
            if (currentInfo == null) { return null; }
            var currentModuleInfo = currentInfo.ModuleBase as ModuleECAT;
            if (currentModuleInfo == null) { return null; }
            if (currentModuleInfo.Device.Physics == null) { return null; }
            if (currentModuleInfo.PreviousInfo == null) { return null; }
            if (currentModuleInfo.PreviousInfo.ModuleId == ModuleInfo.CPU_MOUDLE_ID)
            {
                // A CPU upstream on node 0 is the master, shown as "Master_" followed by the
                // master name that EcatUtility reads from the hardware config.
                if (currentModuleInfo.PreviousInfo.NodeId == 0)
                {
                    return "Master_" + EcatUtility.GetEcatMasterNameFromHwconfig();
                }
                else
                {
                    var tmpNode = ecatOperator.GetNode(currentModuleInfo.PreviousInfo.NodeId);
                    if (tmpNode == null) { return null; }
                    var tmpCpu = tmpNode.CpuModule.ModuleBase as ModuleECAT;
                    if (tmpCpu == null) { return null; }
                    ret = "Slave_" + tmpCpu.StationAddress.ToString() + " " + "[" + tmpNode.NodeName + "] " + "(" + tmpCpu.StationAddress.ToString() + ")";
                }
            }
            else
            {
                var prevModuleInfo = ecatOperator.GetModuleInfo(
                    currentModuleInfo.PreviousInfo.NodeId,
                    currentModuleInfo.PreviousInfo.ModuleId,
                    currentModuleInfo.PreviousInfo.IsRightModule);
                if (prevModuleInfo == null) { return null; }
                var prevModule = prevModuleInfo.ModuleBase as ModuleECAT;
                if (prevModule == null) { return null; }
                ret = "Slave_" + prevModule.StationAddress.ToString() + " [" + prevModuleInfo.Name + "] (" + prevModule.StationAddress.ToString() + ")";
            }
            return ret;
        }
        /// <summary>
        /// 取得下一個PortB模組
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public string GetPortB(int nodeId, int moduleId, bool isRight = true)
        {
            // Display text for whatever hangs on output port B; C and D below work the same way.
            return GetOutputPort(nodeId, moduleId, Port.B, isRight);
        }
        /// <summary>
        /// 取得下一個PortC模組
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public string GetPortC(int nodeId, int moduleId, bool isRight = true)
        {
            return GetOutputPort(nodeId, moduleId, Port.C, isRight);
        }
        /// <summary>
        /// 取得下一個PortD模組
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public string GetPortD(int nodeId, int moduleId, bool isRight = true)
        {
            return GetOutputPort(nodeId, moduleId, Port.D, isRight);
        }
        /// <summary>
        /// 取得指定Port模組
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="port">The port.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        private string GetOutputPort(int nodeId, int moduleId, Port port, bool isRight = true)
        {
            // Returns "Not Available" when the project has no modules or nothing hangs on the
            // port, and null when the module cannot be resolved. The module must also have a
            // PreviousInfo, even though only its downstream side is read.
            var ret = "Not Available";
            var node = ecatOperator.GetNode(nodeId);
            if (node == null) { return null; }
            List<ModuleInfo> moduleInfoList = ecatOperator.GetAllModuleInfoList(true);
            if (moduleInfoList.Count == 0) { return ret; }
            var currentInfo = ecatOperator.GetModuleInfo(nodeId, moduleId, isRight);
            if (currentInfo == null) { return null; }
            var currentModuleInfo = currentInfo.ModuleBase as ModuleECAT;
            if (currentModuleInfo == null) { return null; }
            if (currentModuleInfo.Device.Physics == null) { return null; }
            if (currentModuleInfo.PreviousInfo == null) { return null; }
            var connectedList = GetConnectedModuleEcatList(moduleInfoList, nodeId, moduleId, port);
            if (connectedList == null || connectedList.Count == 0) { return ret; }

            var nextModule = connectedList[0].ModuleBase as ModuleECAT;
            if (nextModule == null) { return null; }
            // A next module whose physics has MII capability is labelled with its node's name
            // rather than the module's name.
            if (EcatUtility.CheckPhysicsExists(nextModule.Device.Physics, true, PortType.MII))
            {
                int tempNodeId = -1;
                int tempModuleId = -1;
                EcatUtility.GetNodeIdModuleIdFromModuleECAT(nextModule, out tempNodeId, out tempModuleId);
                var nextNode = ecatOperator.GetNode(tempNodeId);
                ret = "Slave_" + nextModule.StationAddress.ToString() + " " + "[" + nextNode.NodeName + "] " + "(" + nextModule.StationAddress.ToString() + ")";
            }
            else
            {
                ret = "Slave_" + nextModule.StationAddress.ToString() + " " + "[" + connectedList[0].Name + "] " + "(" + nextModule.StationAddress.ToString() + ")";
            }
            return ret;
        }
        /// <summary>
        /// 取得前一個模組資訊。
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public ModuleInfo GetModuleInfoFormPortA(int nodeId, int moduleId, bool isRight = true)
        {
            // Returns the upstream ModuleInfo, or null for a CPU module, a missing link or a
            // non-ModuleECAT upstream.
            var node = ecatOperator.GetNode(nodeId);
            if (node == null) { return null; }
            var currentInfo = ecatOperator.GetModuleInfo(nodeId, moduleId, isRight);
            if (currentInfo == null) { return null; }
            if (currentInfo.Type == ModuleType.CPU) { return null; }
            var currentModuleInfo = currentInfo.ModuleBase as ModuleECAT;
            if (currentModuleInfo == null) { return null; }
            if (currentModuleInfo.Device.Physics == null) { return null; }
            if (currentModuleInfo.PreviousInfo == null) { return null; }
            //取前一個節點的模組
            if (currentModuleInfo.PreviousInfo.ModuleId == ModuleInfo.CPU_MOUDLE_ID)
            {
                // A CPU upstream is resolved from the node named in PreviousInfo, not from the
                // current node.
                var prevNode = ecatOperator.GetNode(currentModuleInfo.PreviousInfo.NodeId);
                if (prevNode == null) { return null; }
                if (prevNode.CpuModule.ModuleBase as ModuleECAT == null) { return null; }
                return prevNode.CpuModule;
            }
            else
            {
                ModuleInfo frontModuleInfo = ecatOperator.GetModuleInfo(
                currentModuleInfo.PreviousInfo.NodeId,
                currentModuleInfo.PreviousInfo.ModuleId,
                currentModuleInfo.PreviousInfo.IsRightModule);
                if (frontModuleInfo == null) { return null; }
                if (frontModuleInfo.ModuleBase as ModuleECAT == null) { return null; }
                return frontModuleInfo;
            }
        }
        /// <summary>
        /// 取得下一個PortB模組資訊。
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public ModuleInfo GetModuleInfoFormPortB(int nodeId, int moduleId, bool isRight = true)
        {
            // Module on output port B; C and D below differ only in the port.
            return GetModuleInfoFromOutputPort(nodeId, moduleId, Port.B, isRight);
        }
        /// <summary>
        /// 取得下一個PortC模組資訊。
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public ModuleInfo GetModuleInfoFormPortC(int nodeId, int moduleId, bool isRight = true)
        {
            return GetModuleInfoFromOutputPort(nodeId, moduleId, Port.C, isRight);
        }
        /// <summary>
        /// 取得下一個PortD模組資訊。
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public ModuleInfo GetModuleInfoFormPortD(int nodeId, int moduleId, bool isRight = true)
        {
            return GetModuleInfoFromOutputPort(nodeId, moduleId, Port.D, isRight);
        }
        /// <summary>
        /// 取得下一個模組資訊
        /// </summary>
        /// <param name="nodeId">The node identifier.</param>
        /// <param name="moduleId">The module identifier.</param>
        /// <param name="port">The port.</param>
        /// <param name="isRight">if set to <c>true</c> [is right].</param>
        /// <returns></returns>
        public ModuleInfo GetModuleInfoFromOutputPort(int nodeId, int moduleId, Port port, bool isRight = true)
        {
            // Returns the first module that hangs on the given port, or null. Unlike GetOutputPort
            // it does not require the module to have an upstream link, so CPUs and the -1
            // node-level entry can be queried.
            var node = ecatOperator.GetNode(nodeId);
            if (node == null) { return null; }
            List<ModuleInfo> moduleInfoList = ecatOperator.GetAllModuleInfoList(true);
            if (moduleInfoList.Count == 0) { return null; }
            var currentInfo = ecatOperator.GetModuleInfo(nodeId, moduleId, isRight);
            if (currentInfo == null) { return null; }
            var currentModuleInfo = currentInfo.ModuleBase as ModuleECAT;
            if (currentModuleInfo == null) { return null; }
            if (currentModuleInfo.Device.Physics == null) { return null; }

            var connectedList = GetConnectedModuleEcatList(moduleInfoList, nodeId, moduleId, port);
            if (connectedList == null || connectedList.Count == 0) { return null; }
            if (connectedList[0].ModuleBase as ModuleECAT == null) { return null; }
            return connectedList[0];
        }
        #endregion
        private List<NodeInfo> GetAllNodeInfo()
        {
            // One entry per id from GetAllNodeId, in that order; the UI methods filter it by each
            // node CPU's PreviousInfo.
            List<NodeInfo> ret = new List<NodeInfo>();
            foreach (int nodeId in ecatOperator.GetAllNodeId())
            {
                NodeInfo node = ecatOperator.GetNode(nodeId);
                ret.Add(node);
            }
            return ret;
        }
        #region "UI"
        public string GetAllConnectedSlaveWhenRemoveNode(int nodeId, bool isRight = true, bool isIncludeCpu = false, bool removeAll = false)
        {
            // Builds the newline-separated list of slaves lost when a node is removed. Every
            // module of the node is listed, the CPU under the node's name, each entry ending in "
            // \n". Downstream nodes are then added recursively.
            string connecttedSlaves = string.Empty;
            var allNodeInfo = GetAllNodeInfo();
            var currentNode = ecatOperator.GetNode(nodeId); if (currentNode == null) { return connecttedSlaves; }
            var allModueInfo = currentNode.GetAllModuleList(true);
            if (allModueInfo.Count == 0) { return connecttedSlaves; }
            foreach (var currentModuleInfo in allModueInfo)
            {
                var currentModule = currentModuleInfo.ModuleBase as ModuleECAT;
                if (currentModuleInfo.Type == ModuleType.CPU)
                {
                    connecttedSlaves = connecttedSlaves + "Slave_" + currentModule.StationAddress.ToString() + " [" + currentNode.NodeName + "] (" + currentModule.StationAddress.ToString() + ") \n";
                }
                else
                {
                    connecttedSlaves = connecttedSlaves + "Slave_" + currentModule.StationAddress.ToString() + " [" + currentModuleInfo.Name + "] (" + currentModule.StationAddress.ToString() + ") \n";
                }
            }
            var tempNodeList = new List<NodeInfo>();
            var unconnectingCpuPorts = this.GetPreviousMiiPortListWhenReomve(nodeId);
            if (isIncludeCpu)
            {
                // Both filters pick nodes other than this one whose CPU's PreviousInfo points at
                // this node; the else branch also sets isIncludeCpu to true for the recursive
                // calls.
                tempNodeList = allNodeInfo
                    .Select(node => new { node = node, moudleEcat = node.CpuModule.ModuleBase as ModuleECAT })
                    .Where(b => b.moudleEcat.PreviousInfo != null && b.node.Id != nodeId && b.moudleEcat.PreviousInfo.NodeId == nodeId)
                    .Select(b => b.node)
                    .ToList();
            }
            else
            {
                tempNodeList = allNodeInfo
                    .Select(node => new { node = node, moudleEcat = node.CpuModule.ModuleBase as ModuleECAT })
                    .Where(b => b.moudleEcat.PreviousInfo != null && b.moudleEcat.PreviousInfo.NodeId == nodeId && b.node.Id != nodeId)
                    .Select(b => b.node)
                    .ToList();
                isIncludeCpu = true;
            }
            // If the ports that could re-home the children are fewer than the children, or the
            // caller is already inside a removed subtree, every child subtree is listed; recursive
            // calls pass removeAll true for this reason.
            if (unconnectingCpuPorts.Count < tempNodeList.Count || removeAll)
            {
                foreach (var tempNode in tempNodeList)
                {
                    var result = this.GetAllConnectedSlaveWhenRemoveNode(tempNode.Id, isRight, isIncludeCpu, true).Trim();
                    if (!string.IsNullOrWhiteSpace(result))
                    {
                        connecttedSlaves = connecttedSlaves + result + "\n";
                    }
                }
            }
            else
            {
                foreach (var tempNode in tempNodeList)
                {
                    // Otherwise a child is listed only while re-homing ports remain and no enabled
                    // ancestor can take it; each child listed this way then removes its current
                    // port from the pool.
                    if (this.IsPreviousAnyPortByFindRoot(tempNode.Id) == false && unconnectingCpuPorts.Any())
                    {
                        var result = this.GetAllConnectedSlaveWhenRemoveNode(tempNode.Id, isRight, isIncludeCpu, true).Trim();
                        if (!string.IsNullOrWhiteSpace(result))
                        {
                            connecttedSlaves = connecttedSlaves + result + "\n";
                        }
                        Port port;
                        if (GetPortFromPreviousNode(tempNode.Id, out port))
                        {
                            unconnectingCpuPorts.Remove(port);
                        }
                    }
                }
            }
            return connecttedSlaves;
        }
        public bool CheckProjectTreeKey(out List<string> result)
        {
            // Collects the project-tree keys of enabled items that depend on each disabled module.
            // It returns true only when that list is empty.
            result = new List<string>();
            var unEnableModuleList = ecatOperator.GetAllModuleInfoList(true).Where(x => x.IsEnable == false);
            int nodeId = -1, moduleId = -1;
            foreach (var item in unEnableModuleList)
            {
                EcatUtility.GetNodeIdModuleIdFromModuleECAT(item.ModuleBase as ModuleECAT, out nodeId, out moduleId);
                // A module id of -1 from GetNodeIdModuleIdFromModuleECAT marks a whole node,
                // handled with the node variant.
                if (moduleId == -1)
                {
                    result.AddRange(this.GetProjectTreeKeyListWhenUnCheckNode(nodeId));
                }
                else
                {
                    result.AddRange(this.GetProjectTreeKeyListWhenUnCheckModule(nodeId, moduleId));
                }
            }
            return !result.Any();
        }
        private int GetPreviousNodeId(int nodeId)
        {
            // Node id of the upstream of this node's CPU, or -1 when the CPU has no upstream link.
            var currentCpu = ecatOperator.GetCpuModule(nodeId).ModuleBase as ModuleECAT;
            if (currentCpu.PreviousInfo == null) { return -1; }
            return currentCpu.PreviousInfo.NodeId;
        }
        private bool GetPreviousNodeEnable(int nodeId)
        {
            // Node id 1 always yields false without a lookup; otherwise the result is the IsEnable
            // of the upstream node's CPU.
            if (nodeId == 1) { return false; }
            var currentCpu = ecatOperator.GetCpuModule(nodeId).ModuleBase as ModuleECAT;
            if (currentCpu.PreviousInfo == null) { return false; }
            return ecatOperator.GetCpuModule(currentCpu.PreviousInfo.NodeId).IsEnable;
        }
        private bool GetPortFromPreviousNode(int nodeId, out Port port)
        {
            // Finds which occupied MII port of the upstream node carries this node, by matching
            // module names. It returns true whenever an upstream link exists, even with no match,
            // in which case port stays DEFAULT; if several names match, the last one wins.
            port = Port.DEFAULT;
            var currentCpu = ecatOperator.GetCpuModule(nodeId);
            var currentCpuEcat = currentCpu.ModuleBase as ModuleECAT;
            if (currentCpuEcat.PreviousInfo == null) { return false; }
            var prevPreviousInfo = currentCpuEcat.PreviousInfo;
            var unconnectingPorts = GetUnavailableSlaveOutputPortList(prevPreviousInfo.NodeId, -1, PortType.MII, prevPreviousInfo.IsRightModule);
            foreach (var tmpPort in unconnectingPorts)
            {
                var tempModule = GetModuleInfoFromOutputPort(prevPreviousInfo.NodeId, -1, tmpPort);
                if (tempModule.Name == currentCpu.Name)
                {
                    port = tmpPort;
                }
            }
            return true;
        }
        private bool GetPreviousNodeCanConnect(int nodeId)
        {
            // True when the upstream node is enabled and has a free MII port, or a port already
            // holding this node's CPU. Example: no free ports but this node sits on B gives [B],
            // so true.
            if (nodeId == 1) { return false; }
            if (!this.GetPreviousNodeEnable(nodeId)) { return false; }
            var currentCpu = ecatOperator.GetCpuModule(nodeId).ModuleBase as ModuleECAT;
            if (currentCpu.PreviousInfo == null) { return false; }
            var prevPreviousInfo = currentCpu.PreviousInfo;
            var availablePorts = GetAvailableSlaveOutputPortList(prevPreviousInfo.NodeId, -1, PortType.MII, prevPreviousInfo.IsRightModule);
            var unconnectingPorts = GetUnavailableSlaveOutputPortList(prevPreviousInfo.NodeId, -1, PortType.MII, prevPreviousInfo.IsRightModule);
            foreach (var tmpPort in unconnectingPorts)
            {
                var tempModule = GetModuleInfoFromOutputPort(prevPreviousInfo.NodeId, -1, tmpPort);
                if (tempModule != null && tempModule.Name == ecatOperator.GetCpuModule(nodeId).Name)
                {
                    availablePorts.Add(tmpPort);
                }
            }
            return availablePorts.Any();
        }
        private bool IsPreviousAnyPortByFindRoot(int nodeId)
        {
            bool needStop = false;
            // Walks upstream until an enabled node decides: -1, meaning no upstream, counts as
            // reachable. An enabled upstream answers with whether it can connect, and a disabled
            // one passes the question up a level, checked for that upstream node itself.
            if (nodeId == -1) { return true; }
            bool prevEnable = this.GetPreviousNodeEnable(nodeId);
            bool iecanConnect = this.GetPreviousNodeCanConnect(nodeId);
            if (prevEnable && iecanConnect)
            {
                return true;
            }
            else if (prevEnable && !iecanConnect)
            {
                return false;
            }
            int prevNodeId = GetPreviousNodeId(nodeId);
            var temp = IsPreviousAnyPortByFindRoot(prevNodeId);
            // needStop starts false, so the result is just the recursive answer.
            needStop = needStop || temp;
            return needStop;
        }
        /// <summary>
        /// Lists keys for the enabled items of a disabled node: the bare node id for the -1 entry
        /// and "&lt;node&gt;.right.&lt;module&gt;" for the others (the side text is always right),
        /// with duplicates dropped. Example: node 4 with an enabled CPU and module 2 gives ["4",
        /// "4.right.2"].
        /// </summary>
        private List<string> GetProjectTreeKeyListWhenUnCheckNode(int disableNodeId)
        {
            var ret = new List<string>();
            var allNodeInfo = GetAllNodeInfo();
            var disableNode = ecatOperator.GetNode(disableNodeId); if (disableNode == null) { return ret; }
            var allModueInfo = disableNode.GetAllModuleList(true);
            if (allModueInfo.Count == 0) { return ret; }
            string projectTreeKey = string.Empty;
            foreach (var currentModuleInfo in allModueInfo)
            {
                if (currentModuleInfo.IsEnable)
                {
                    if (currentModuleInfo.Id == -1)
                    {
                        projectTreeKey = disableNodeId.ToString();
                    }
                    else
                    {
                        projectTreeKey = disableNodeId.ToString() + ".right." + currentModuleInfo.Id.ToString();
                    }
                    if (!ret.Contains(projectTreeKey))
                    {
                        ret.Add(projectTreeKey);
                    }
                }
            }

            var tempNodeList = new List<NodeInfo>();
            // Only child nodes that hang from one of this node's non-CPU modules are followed
            // here; they are included recursively when no enabled ancestor can re-home them.
            tempNodeList = allNodeInfo
                    .Select(node => new { node = node, moudleEcat = node.CpuModule.ModuleBase as ModuleECAT })
                    .Where(b => b.moudleEcat.PreviousInfo != null && b.node.Id != disableNodeId && b.moudleEcat.PreviousInfo.NodeId == disableNodeId && b.moudleEcat.PreviousInfo.ModuleId != -1)
                    .Select(b => b.node)
                    .ToList();

            if (tempNodeList.Any())
            {

                foreach (var tempNode in tempNodeList)
                {
                    if (this.IsPreviousAnyPortByFindRoot(tempNode.Id) == false)
                    {
                        var projectTreeKeyList = this.GetProjectTreeKeyListWhenUnCheckNode(tempNode.Id);
                        if (projectTreeKeyList.Any())
                        {
                            ret.AddRange(projectTreeKeyList);
                        }
                    }
                }
            }
            return ret;
        }
        public string GetAllConnectedSlaveWhenRemoveModule(int nodeId, int moduleId, bool isRight = true)
        {
            // Predicts the slaves lost by RemoveSpecifiedModule: the module itself, then a replay
            // of its port reassignment. Children are taken in StationAddress order against the
            // upstream's free EBUS ports plus this module's own port.
            string connecttedSlaves = string.Empty;
            //list of current
            var currentNode = ecatOperator.GetNode(nodeId);
            if (currentNode == null) { return connecttedSlaves; }
            var currentModuleInfo = ecatOperator.GetModuleInfo(nodeId, moduleId, isRight);
            if (currentModuleInfo == null) { return connecttedSlaves; }
            var currentModule = currentModuleInfo.ModuleBase as ModuleECAT;
            if (currentModule == null) { return connecttedSlaves; }
            connecttedSlaves = connecttedSlaves + "Slave_" + currentModule.StationAddress.ToString() + " [" + currentModuleInfo.Name + "] (" + currentModule.StationAddress.ToString() + ") \n";
            if (currentModule.PreviousInfo == null) { return connecttedSlaves; }
            var currectPreviousInfo = currentModule.PreviousInfo;
            var nextModuleInfoList = EcatUtility.GetConnectedModuleInfoList(nodeId, moduleId);
            if (!nextModuleInfoList.Any()) { return connecttedSlaves; }
            var availableSlaveList = this.GetAvailableSlaveOutputPortList(currectPreviousInfo.NodeId, currectPreviousInfo.ModuleId, PortType.EBUS, currectPreviousInfo.IsRightModule);
            availableSlaveList.Add(currectPreviousInfo.Port); //cpu remove 1xN 會有多個接口可以插同一串
            availableSlaveList.Sort();
            nextModuleInfoList.Sort((ModuleInfo x, ModuleInfo y) => (x.ModuleBase as ModuleECAT).StationAddress.Value.CompareTo((y.ModuleBase as ModuleECAT).StationAddress.Value));
            foreach (var nextModuleInfo in nextModuleInfoList)
            {
                var nextModule = nextModuleInfo.ModuleBase as ModuleECAT;
                int nodeId2 = -1, moduleId2 = -1;
                EcatUtility.GetNodeIdModuleIdFromModuleECAT(nextModule, out nodeId2, out moduleId2);
                // A CPU child does not use up a port; its whole node is listed only when no
                // enabled ancestor can re-home it.
                if (nextModuleInfo.Type == ModuleType.CPU)
                {
                    if (this.IsPreviousAnyPortByFindRoot(nodeId2) == false)
                    {
                        connecttedSlaves = connecttedSlaves + this.GetAllConnectedSlaveWhenRemoveNode(nodeId2, true, true, true);
                    }
                }
                else if (availableSlaveList.Any())
                {
                    // A non-CPU child that gets a port survives, so it is not listed and only uses
                    // up a port.
                    availableSlaveList.RemoveAt(0);
                }
                else
                {
                    // A child left without a port is listed together with the modules that
                    // GetSortModuleList gathers from it.
                    var sortModuleList = new List<ModuleInfo>();
                    EcatUtility.GetSortModuleList(nodeId2, ref sortModuleList, moduleId2);
                    foreach (var tmp in sortModuleList)
                    {
                        var nextNextModule = tmp.ModuleBase as ModuleECAT;
                        connecttedSlaves = connecttedSlaves + "Slave_" + nextNextModule.StationAddress.ToString() + " [" + tmp.Name + "] (" + nextNextModule.StationAddress.ToString() + ") \n";
                    }
                }
            }
            // Collapses the blank lines left by nested results that end in a newline; one pass, so
            // longer runs are only shortened.
            connecttedSlaves = connecttedSlaves.Replace("\n\n", "\n");
            return connecttedSlaves;
        }
        /// <summary>
        /// Key counterpart of GetAllConnectedSlaveWhenRemoveModule with the same port replay. The
        /// module's own key is added only when it is enabled, and keys from the unplaced-chain
        /// branch are deduplicated against ret.
        /// </summary>
        private List<string> GetProjectTreeKeyListWhenUnCheckModule(int nodeId, int moduleId, bool isRight = true)
        {
            var ret = new List<string>();
            var currentNode = ecatOperator.GetNode(nodeId);
            if (currentNode == null) { return ret; }
            var currentModuleInfo = ecatOperator.GetModuleInfo(nodeId, moduleId, isRight);
            if (currentModuleInfo == null) { return ret; }
            if (currentModuleInfo.IsEnable)
            {
                string projectTreeKey = nodeId.ToString() + ".right." + currentModuleInfo.Id.ToString();
                ret.Add(projectTreeKey);
            }
            var currentModule = currentModuleInfo.ModuleBase as ModuleECAT;
            if (currentModule == null) { return ret; }
            if (currentModule.PreviousInfo == null) { return ret; }
            var currectPreviousInfo = currentModule.PreviousInfo;
            var nextModuleInfoList = EcatUtility.GetConnectedModuleInfoList(nodeId, moduleId);
            if (!nextModuleInfoList.Any()) { return ret; }
            var availableSlaveList = this.GetAvailableSlaveOutputPortList(currectPreviousInfo.NodeId, currectPreviousInfo.ModuleId, PortType.EBUS, currectPreviousInfo.IsRightModule);
            availableSlaveList.Add(currectPreviousInfo.Port); //cpu remove 1xN 會有多個接口可以插同一串
            availableSlaveList.Sort();
            nextModuleInfoList.Sort((ModuleInfo x, ModuleInfo y) => (x.ModuleBase as ModuleECAT).StationAddress.Value.CompareTo((y.ModuleBase as ModuleECAT).StationAddress.Value));
            foreach (var nextModuleInfo in nextModuleInfoList)
            {
                var nextModule = nextModuleInfo.ModuleBase as ModuleECAT;
                int nodeId2 = -1, moduleId2 = -1;
                EcatUtility.GetNodeIdModuleIdFromModuleECAT(nextModule, out nodeId2, out moduleId2);
                if (nextModuleInfo.Type == ModuleType.CPU)
                {
                    if (this.IsPreviousAnyPortByFindRoot(nodeId2) == false)
                    {
                        // Keys for an unreachable child node come from the node variant and are
                        // appended without a duplicate check.
                        ret.AddRange(this.GetProjectTreeKeyListWhenUnCheckNode(nodeId2));
                    }
                }
                else if (availableSlaveList.Any())
                {
                    availableSlaveList.RemoveAt(0);
                }
                else
                {
                    var sortModuleList = new List<ModuleInfo>();
                    EcatUtility.GetSortModuleList(nodeId2, ref sortModuleList, moduleId2);
                    foreach (var tmpModule in sortModuleList)
                    {
                        if (tmpModule.IsEnable)
                        {
                            string projectTreeKey = nodeId2.ToString() + ".right." + tmpModule.Id.ToString();
                            if (!ret.Contains(projectTreeKey))
                            {
                                ret.Add(projectTreeKey);
                            }
                        }
                    }
                }
            }
            return ret;
        }
        #endregion
    }
}
