/*
 * Holds one network node: a CPU module between a left and a right list of I/O modules, plus a
 * protocol-specific NodeBase. SetNodeBaseInstance and AddModuleList both build their protocol
 * objects from the current Protocol, so Protocol must be set before they are called. Modules on
 * each side are found either by slot position (IndexOfNode) or by Id. For EIP, slot positions are
 * limited to 0–95 on each side. GetAllModuleList joins the sides as left, CPU, right.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace EIPBuilder.NetworkNode
{
    /// <summary>
    /// Marked serializable so runtime serializers can store the whole node with its modules. Every
    /// type held in a field must also be serializable for that to succeed.
    /// </summary>
    [Serializable]
    public class NodeInfo
    {
        /// <summary>
        /// for I/O module Id
        /// </summary>
        public const int SLOT_RIGHT_MAX = 96;
        /// <summary>
        /// Both limits are checked only when Protocol is EIP, giving valid slot indexes 0 to 95 on
        /// each side.
        /// </summary>
        public const int SLOT_LEFT_MAX = 96;
        /// <summary>
        /// 是否為master
        /// </summary>
        public bool IsMaster { get; set; }
        /// <summary>
        /// 是否讓module託拉 ex. cpu module網路節點不可以刪除
        /// </summary>
        public bool IsDrag { get; set; }
        /// <summary>
        /// connection Id equal node Id // same as NodeBase
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Node名稱
        /// </summary>
        public string NodeName { get; set; }
        /// <summary>
        /// Node描述
        /// </summary>
        public string Remark { get; set; }
        /// <summary>
        /// Node 通訊協議
        /// </summary>
        public Utility.NodeProtocol Protocol { get; set; }
        /// <summary>
        /// 連接的 cpu Module
        /// </summary>
        public ModuleInfo CpuModule { get; set; }
        /// <summary>
        /// Node 通訊相關參數
        /// </summary>
        public NodeBase NodeBase { get; set; }
        /// <summary>
        /// 連接右側Module
        /// </summary>
        public List<ModuleInfo> RightModuleList { get; set; }
        /// <summary>
        /// 連接左側Module
        /// </summary>
        public List<ModuleInfo> LeftModuleList { get; set; }

        // unused Module for "Set null" function
        private ModuleInfo _unusedModule = new ModuleInfo() { Type = ModuleType.UNUSED, IsConnect = false, IsEnable = false, Name = "", PortNum = 0, Protocol = Utility.NodeProtocol.BASE };

        /// <summary>
        /// Constructor
        /// </summary>
        public NodeInfo()
        {
            // The default CPU module made below gets its protocol-specific base only when
            // SetNodeBaseInstance runs.
            IsDrag = true;
            // The lists start empty rather than null, so the lookup and add methods can use them
            // without checks.
            RightModuleList = new List<ModuleInfo>();
            LeftModuleList = new List<ModuleInfo>();
            //預設CPU Module
            CpuModule = new ModuleInfo()
            {
                Id = ModuleInfo.CPU_MOUDLE_ID,
                Type = ModuleType.CPU
            };
        }

        /// <summary>
        /// Protocol 沒辦法在外部設置, default會使用NodeBase constructor ,所以假如需要實做該方法
        /// </summary>
        public void SetNodeBaseInstance()
        {
            // Any protocol other than EIP or ECAT gets a plain NodeBase. Each call replaces the
            // previous NodeBase, so call again after Protocol changes.
            switch (Protocol)
            {
                case Utility.NodeProtocol.BASE:
                    this.NodeBase = new NodeBase();
                    break;
                case Utility.NodeProtocol.EIP:
                    this.NodeBase = new NodeEIP();
                    break;
                case Utility.NodeProtocol.ECAT:
                    this.NodeBase = new ECATBuilder.NodeECAT();
                    break;
                default:
                    this.NodeBase = new NodeBase();
                    break;
            }

            // The CPU module's base is built for the same protocol. After RemoveCpuModule, this
            // acts on the shared placeholder module.
            CpuModule.SetModuleBaseInstance(this.Protocol);
        }

        /// <summary>
        /// Remove Cpu module -> set null
        /// </summary>
        public void RemoveCpuModule()
        {
            // The per-node placeholder is assigned instead of null, so GetAllModuleList and
            // SetNodeBaseInstance still find an object. Every removal reuses that same instance,
            // so changes made to it through CpuModule carry over.
            CpuModule = _unusedModule;
        }

        /// <summary>
        /// Set module name
        /// </summary>
        public bool SetModuleName(ModuleInfo moduleInfo, string name)
        {
            // Only a null module is rejected. Any name, including null or empty, is stored as
            // given.
            if (moduleInfo == null)
            { return false; }

            moduleInfo.Name = name;

            return true;
        }

        public bool SetModuleDescFilePath(ModuleInfo moduleInfo, string path)
        {
            if (moduleInfo == null)
            { return false; }

            moduleInfo.DescFilePath = path;

            return true;
        }

        /// <summary>
        /// set module rank
        /// </summary>
        public bool SetModuleRack(ModuleInfo moduleInfo, int rack)
        {
            if (moduleInfo == null)
            { return false; }

            moduleInfo.Rack = rack;

            return true;
        }

        /// <summary>
        /// Set module slot
        /// </summary>
        public bool SetModuleSlot(ModuleInfo moduleInfo, int slot)
        {
            // The slot is stored without a range check. The slot-based lookups below match
            // IndexOfNode, not this value.
            if (moduleInfo == null)
            { return false; }

            moduleInfo.Slot = slot;

            return true;
        }

        /// <summary>
        /// Get all Node contect module
        /// </summary>
        public List<ModuleInfo> GetAllModuleList(bool IsIncludeCPU)
        {
            // Each call builds a new list holding the same module objects. For example, Left [A]
            // and Right [B, C] give [A, CPU, B, C] with the CPU and [A, B, C] without it.
            var cpuModuleList = new List<ModuleInfo>();
            cpuModuleList.Add(CpuModule);
            var moduleList = new List<ModuleInfo>();
            if (!IsIncludeCPU)
            {
                moduleList = LeftModuleList.Concat(RightModuleList).ToList();
            }
            else
            {
                moduleList = LeftModuleList.Concat(cpuModuleList).Concat(RightModuleList).ToList();
            }
            return moduleList;
        }

        /// <summary>
        /// Get all Node contect module
        /// </summary>
        public List<ModuleInfo> GetAllModuleList(bool isRightModule, bool IsIncludeCPU)
        {
            var cpuModuleList = new List<ModuleInfo>();
            cpuModuleList.Add(CpuModule);
            // When included, the CPU comes first: right side [B, C] gives [CPU, B, C].
            var moduleList = isRightModule ? RightModuleList : LeftModuleList;
            var query = !IsIncludeCPU ? moduleList : cpuModuleList.Concat(moduleList);
            return query.ToList();
        }

        /// <summary>
        /// Add Node module
        /// </summary>
        public bool AddModuleList(bool isRight, int slotIndex, int modulePortNum)
        {
            //前面slot 超過範圍就不加入module
            if (Protocol == Utility.NodeProtocol.EIP)
            {
                // Only EIP nodes limit the slot to 0–95. Other protocols accept any index,
                // including negative ones.
                if (slotIndex < 0 ||
                    ( isRight == true && slotIndex >= SLOT_RIGHT_MAX ) ||
                    ( isRight == false && slotIndex >= SLOT_LEFT_MAX ))
                { return false; }
            }

            int autoModuleId = -1;
            var moduleList = isRight ? RightModuleList : LeftModuleList;

            if (moduleList.Count > 0)
            {
                // The new Id is one above the side's highest Id, so gaps left by removals are
                // never refilled: Ids 0, 1, 4 give 5. An empty side starts at 0. Ids are unique
                // only within one side, so left and right can both hold Id 0.
                autoModuleId = moduleList.Max(x => x.Id) + 1;

                if (moduleList.Exists(y => y.Id == autoModuleId))
                { return false; }
            }
            else
            { autoModuleId = 0; }

            // No check is made that another module already sits at this slotIndex. If two do, the
            // slot-based lookup and removal act on the first one in list order.
            var moduleInfo = new ModuleInfo()
            {
                Id = autoModuleId,
                Type = ModuleType.NORMAL,
                PortNum = modulePortNum,
                IndexOfNode = slotIndex
            };

            //create module base instance
            moduleInfo.SetModuleBaseInstance(this.Protocol);

            //add module to list
            if (isRight)
            { RightModuleList.Add(moduleInfo); }
            else
            { LeftModuleList.Add(moduleInfo); }

            return true;
        }

        /// <summary>
        /// Remove module - by IndexOfNode 
        /// </summary>
        public bool RemoveModuleListBySlotIndex(bool isRight, int slotIndex)
        {
            //假如超過slot number 就不Remove
            if (Protocol == Utility.NodeProtocol.EIP)
            {
                // Uses the same EIP range check as AddModuleList. An out-of-range slot returns
                // false without searching.
                if ( slotIndex < 0 || 
                    ( isRight == true && slotIndex >= SLOT_RIGHT_MAX ) ||
                    ( isRight == false && slotIndex >= SLOT_LEFT_MAX ))
                { return false; }
            }

            var moduleList = isRight ? RightModuleList : LeftModuleList;
            // Only the first module at this slot position is removed.
            var module = moduleList.FirstOrDefault(x => x.IndexOfNode == slotIndex);

            if (module == null)
            { return false; }

            //remove module from list
            return moduleList.Remove(module);
        }

        /// <summary>
        /// Remove module - by Module Id
        /// </summary>
        public bool RemoveModuleListByModuleId(bool isRight, int moduleId)
        {
            var moduleList = isRight ? RightModuleList : LeftModuleList;
            // Only the chosen side is searched, because each side numbers its Ids on its own.
            var module = moduleList.FirstOrDefault(x => x.Id == moduleId);

            if (module == null)
            { return false; }

            //remove module from list
            return moduleList.Remove(module);
        }

        /// <summary>
        /// Get module by IndexOfNode
        /// </summary>
        public ModuleInfo GetModuleFromSlotIndex(bool isRight, int slotIndex)
        {
            if (Protocol == Utility.NodeProtocol.EIP)
            {
                // Null here and null for an empty slot look the same, so callers cannot tell an
                // out-of-range index from a free slot.
                if ( slotIndex < 0 ||
                    ( isRight == true && slotIndex >= SLOT_RIGHT_MAX ) ||
                    ( isRight == false && slotIndex >= SLOT_LEFT_MAX ))
                { return null; }
            }

            var moduleList = isRight ? RightModuleList : LeftModuleList;
            var module = moduleList.FirstOrDefault(x => x.IndexOfNode == slotIndex);

            if (module == null)
            { return null; }

            return module;
        }

        /// <summary>
        /// Get module by Module ID
        /// </summary>
        public ModuleInfo GetModuleFromModuleId(bool isRight, int id)
        {
            // Only the side chosen by isRight is searched. The same Id on the other side is not
            // found.
            var moduleList = isRight ? RightModuleList : LeftModuleList;
            var module = moduleList.FirstOrDefault(x => x.Id == id);

            if (module == null)
            { return null; }

            return module;
        }

        /// <summary>
        /// Get module 最後面的位置
        /// </summary>
        public int GetLastIndexOfNode(bool isRight)
        {
            // Returns one past the highest IndexOfNode, or 0 when the side is empty. For slots 0,
            // 1, 5 the result is 6, not the count 3. The result is not range-checked, so on a full
            // EIP side it can be 96, which AddModuleList rejects.
            var moduleList = isRight ? RightModuleList : LeftModuleList;

            if (moduleList.Count > 0)
            {
                var query = from m in moduleList
                            orderby m.IndexOfNode descending
                            select m;

                return query.First().IndexOfNode + 1;
            }

            return 0;
        }

        /// <summary>
        /// 設定 I/O module base 資訊
        /// </summary>
        public bool SetModuleBase(bool isRight, int slotIndex, ModuleBase obj)
        {
            // No slot range check is made here. A missing module simply returns false.
            var query = isRight ? RightModuleList : LeftModuleList;
            var module = query.FirstOrDefault(x => x.IndexOfNode == slotIndex);

            if (module == null)
            { return false; }

            // The module's own Protocol chooses the required subtype, not the node's. If obj is
            // not that subtype, or the protocol is neither EIP nor ECAT, the method returns false
            // and leaves the module unchanged.
            if (module.Protocol == Utility.NodeProtocol.EIP)
            {
                var prt = obj as ModuleEIP;

                if (prt == null)
                { return false; }

                module.ModuleBase = prt as ModuleEIP;
            }
            else if (module.Protocol == Utility.NodeProtocol.ECAT)
            {
                var prt = obj as ECATBuilder.ModuleECAT;

                if (prt == null)
                { return false; }

                module.ModuleBase = prt as ECATBuilder.ModuleECAT;
            }
            else
            { return false; }

            return true;
        }
    }
}
