/*
 * Keeps a network model of nodes, lines and port connections in one static Network object that
 * every BaseOperator instance shares, and offers the operations that build, edit, query, save and
 * load it. Nodes and lines get ids from counters stored in that Network. Modules added to a node
 * create one ConnectionInfo entry per port, and a port is wired by writing a line id into its
 * entry, with -1 meaning unconnected. Structural edits notify the registered observers through
 * NwEventArgs; for removals the event fires before the item disappears. Most getters return live
 * objects, while the line getters and most connection-list getters return serialized deep copies.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using DevExpress.XtraEditors;
using EIPBuilder.Utility;
using Delta.IO;

namespace EIPBuilder.NetworkNode
{
    /// <summary>
    /// Implements INetwork_Subjectcs explicitly, so members of that interface can only be reached
    /// through a cast to the interface, which is how the event-firing methods below call
    /// NotifyObservers_DataChange.
    /// </summary>
    public class BaseOperator : INetwork_Subjectcs
    {
        #region Protected Method

        /// <summary>
        /// 記錄可用的Node編號，若AddNode便+1
        /// </summary>
        protected int _autoNodeId
        {
            // Reads and writes the counter stored in the shared Network, so the value travels with
            // SetNetwork and Load rather than staying with this operator.
            get { return nwk._autoNodeId; }
            set { nwk._autoNodeId = value; }
        }

        /// <summary>
        /// 記錄可用的Line編號，若AddLine便+1
        /// </summary>
        protected int _autoLineId
        {
            get { return nwk._autoLineId; }
            set { nwk._autoLineId = value; }
        }

        /// <summary>
        /// 記錄全部現存的Node清單
        /// </summary>
        protected List<NodeInfo> Nodes
        {
            // Live list owned by the shared Network; its order is the node order that MoveNode and
            // InsertSlaveNode change, and edits made through it are seen by every operator.
            get { return nwk.Nodes; }
        }

        /// <summary>
        /// 記錄全部現存的Line清單
        /// </summary>
        protected List<LineInfo> Lines
        {
            get { return nwk.Lines; }
        }

        /// <summary>
        /// 記錄全部現存的Connection清單
        /// </summary>
        protected List<ConnectionInfo> Connections
        {
            // Holds one entry per port of every CPU and extension module; an entry's LineId names
            // the line it is wired to, and entries made by AddModule2 start at -1.
            get { return nwk.Connections; }
        }

        #endregion

        /// <summary>
        /// Static, so all instances and derived operators work on the same network; SetNetwork and
        /// Load replace it for all of them at once.
        /// </summary>
        protected static Network nwk = new Network();


        /// <summary>
        /// 建構式。
        /// </summary>
        /// <param name="cloneNework">當正欲建構的是BaseNetwork物件時，代表是否要先Clone網路</param>
        public BaseOperator(bool cloneNework = false)
        {

        }
        /// <summary>
        /// 返回自己的網路物件。
        /// </summary>
        /// <returns>網路物件</returns>
        public Network GetNetwork()
        {
            // Returns the shared instance itself, so edits made directly on it bypass the observer
            // notifications fired by the methods of this class.
            return nwk;
        }
        public void SetNetwork(Network network)
        {
            // Replaces the network for every operator; unlike Load, it does not copy the observers
            // of the previous network onto the new one.
            nwk = network;
        }

        #region Public Method

        /// <summary>
        /// 將網路清空成僅剩下MasterNode的狀態
        /// </summary>
        public virtual void ClearNetwork()
        {
            // GetAllNodeId returns a new list, so RemoveNode can change Nodes while this loop
            // walks the snapshot.
            List<int> AllNodes = GetAllNodeId();
            foreach (var id in AllNodes)
            {
                // Master nodes are kept; every other node goes through RemoveNode, so its port
                // entries are dropped and a DeletingStation event fires for it. Lines are left in
                // place.
                if (!this.GetNode(id).IsMaster)
                    RemoveNode(id);
            }
        }

        /// <summary>
        /// 清空站點備註
        /// </summary>
        public virtual void ClearNetworkRemark()
        {
            List<int> AllNodes = GetAllNodeId();
            foreach (var id in AllNodes)
            {
                // Goes through SetNodeRemark, so one remark event fires per node even when that
                // node's remark is already empty.
                SetNodeRemark(id,string.Empty);
            }
        }


        /// <summary>
        /// 增加一個Node至目前的網路列表中，且新增的Node會位於網路列表中最後
        /// </summary>
        /// <returns>回傳剛新增的Node的Id</returns>
        public virtual int AddNode()
        {
            // Ids come from a counter that only grows: with the counter at 3 the new node gets 4,
            // and ids freed by RemoveNode are not handed out again.
            int tempId = _autoNodeId;
            int NextId = tempId + 1;
            // If the next id is already taken, the counter is left unchanged, so later calls keep
            // returning -1 until that node is removed or the counter is raised, as Load does.
            if (Nodes.Exists(n => n.Id == NextId)) //如果原本就已經存在此Id，就不給值
                return -1;
            _autoNodeId++;
            // Each node starts with the BASE protocol. No event fires here; callers report the
            // addition with AddNodeEnd.
            NodeInfo node = new NodeInfo { Id = _autoNodeId, Protocol = NodeProtocol.BASE };
            node.SetNodeBaseInstance();
            Nodes.Add(node);
            return _autoNodeId;
        }

        /// <summary>
        /// 在新增Node後觸發事件
        /// </summary>
        /// <param name="nodeId">新增後的nodeId</param>
        public virtual void AddNodeEnd(int nodeId)
        {
            // Observers receive only the node id; the three trailing arguments are null for a
            // station addition.
            NwEventArgs eventArg = new NwEventArgs(NwEventArgs.Event.AddStation, nodeId, null, null, null);
            ((INetwork_Subjectcs)this).NotifyObservers_DataChange(eventArg);
        }

        /// <summary>
        /// 以描述文件增加一個Node，位於網路列表最後
        /// </summary>
        /// <param name="descFilePath">CPU模組描述文件路徑</param>
        /// <param name="parameters">交給SetModuleBaseInfo的參數</param>
        /// <returns>回傳剛新增的Node的Id，失敗為-1</returns>
        public virtual int AddNode(string descFilePath, object parameters = null)
        {
            // Builds on the plain AddNode, so the node is appended at the end of the list with the
            // next counter id.
            int nodeId = AddNode();
            if (nodeId == -1)
                return -1;
            // The result is not checked; the path is stored only if the new node's CPU module
            // already has CPU type.
            SetCpuModuleDescFilePath(nodeId, descFilePath);
            // Subclasses fill in the CPU module here, while the base version always succeeds. When
            // it fails, -1 is returned, but the node added above stays in Nodes.
            if (!SetModuleBaseInfo(nodeId, true, ModuleInfo.CPU_MOUDLE_ID, parameters))
                return -1;
            return nodeId;
        }

        /// <summary>
        /// 在指定Node之後增加一個從站Node；此網路沒有從站鏈，新Node位於網路列表最後
        /// </summary>
        /// <returns>回傳剛新增的Node的Id，前級Node不存在時為-1</returns>
        public virtual int AddSlaveNode(string descFilePath, int beforeNodeId = 0, int beforeModuleId = -1, ECATBuilder.Port beforePort = ECATBuilder.Port.DEFAULT, object parameters = null)
        {
            // Only the existence of the given node is checked. The module id and port do not
            // change where the node goes, and the default of 0 fails unless some node has id 0.
            if (!Nodes.Exists(n => n.Id == beforeNodeId))
                return -1;
            return AddNode(descFilePath, parameters);
        }

        /// <summary>
        /// 在指定Node之後插入一個從站Node，新Node在網路列表中緊接於前級Node之後
        /// </summary>
        /// <returns>回傳剛插入的Node的Id，前級Node不存在時為-1</returns>
        public virtual int InsertSlaveNode(string descFilePath, int beforeNodeId, int beforeModuleId, ECATBuilder.Port beforePort, object parameters = null)
        {
            // The node to insert after must exist before anything is added.
            if (!Nodes.Exists(n => n.Id == beforeNodeId))
                return -1;
            int nodeId = AddNode(descFilePath, parameters);
            if (nodeId == -1)
                return -1;
            // The new node was appended last, so the before node's index is unchanged, and moving
            // the new node to the next index places it right after. Example: with [1,2,3] and
            // before node 1, appending gives [1,2,3,4], then MoveNode(4,1) gives [1,4,2,3]. The
            // MoveNode result is ignored.
            MoveNode(nodeId, Nodes.FindIndex(n => n.Id == beforeNodeId) + 1);
            return nodeId;
        }

        /// <summary>
        /// 在插入Node後觸發事件，如同AddNodeEnd
        /// </summary>
        /// <param name="targetNodeId">前級Node的Id</param>
        /// <param name="addedNodeId">插入後的nodeId</param>
        public virtual void InsertSlaveNodeEnd(int targetNodeId, int addedNodeId)
        {
            // The target node id is not used in the base version; only the added node is
            // announced.
            AddNodeEnd(addedNodeId);
        }

        /// <summary>
        /// 自現有網路列表中刪除指定的節點
        /// </summary>
        /// <param name="nodeId">欲刪除Node的Id</param>
        /// <returns>回傳成功刪除與否</returns>
        public virtual bool RemoveNode(int nodeId)
        {
            try
            {
                if (!Nodes.Exists(n => n.Id == nodeId))
                {
                    return false;
                }
                // Port entries are dropped before the event, so observers handling DeletingStation
                // still find the node in Nodes but no longer its connections.
                Connections.RemoveAll(c => c.NodeId == nodeId);

                #region 触发删除
                NwEventArgs eventArgs = new NwEventArgs(NwEventArgs.Event.DeletingStation, nodeId, null, null, null);
                ((INetwork_Subjectcs)this).NotifyObservers_DataChange(eventArgs);
                #endregion

                NodeInfo thenode = this.Nodes.Find(n => n.Id == nodeId);
                // Lines the node was wired to remain; only the node entry and its own port entries
                // go.
                Nodes.Remove(thenode);
                return true;
            }
            catch (Exception err)
            {
                // Any exception, including one thrown by an observer, is shown in a message box
                // and reported as false. The node may then stay in Nodes with its connections
                // already removed.
                XtraMessageBox.Show(err.ToString());
                return false;
            }
        }

        /// <summary>
        /// 傳回目前網路列表中有多少的Node
        /// </summary>
        /// <returns>Node的個數</returns>
        public int GetNodeCount()
        {
            return Nodes.Count;
        }

        /// <summary>
        /// 列出目前網路列表中有多少的NodeId
        /// </summary>
        /// <returns>所有Node的id列表</returns>
        public virtual List<int> GetAllNodeId()
        {
            // Builds a new list in current node order, so callers may change Nodes while walking
            // the result.
            List<int> returnList = new List<int>();
            foreach (NodeInfo n in Nodes)
            {
                returnList.Add(n.Id);
            }
            return returnList;
        }

        /// <summary>
        /// 傳回指定Id的Node的資訊
        /// </summary>
        /// <param name="nodeId">指定NodeId</param>
        /// <returns>回傳指定NodeId的NodeInfo物件</returns>
        public virtual NodeInfo GetNode(int nodeId)
        {
            // Returns the live NodeInfo, so changes made to it fire no observer event; null when
            // no node has the id.
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return null;
            }
            return Nodes.Find(n => n.Id == nodeId);
        }

        /// <summary>
        /// 傳回第一個MasterNode的資訊
        /// </summary>
        /// <returns>回傳第一個MasterNode的NodeInfo物件</returns>
        public virtual NodeInfo GetMasterNode()
        {
            // Null when no node is a master; when several are, the one earliest in list order
            // wins.
            return Nodes.FirstOrDefault(n => n.IsMaster);
        }

        /// <summary>
        /// 傳回指定Id的NodeBase物件
        /// </summary>
        /// <param name="nodeId">指定NodeId</param>
        /// <returns>回傳NodeBase物件</returns>
        public virtual NodeBase GetNodeBase(int nodeId)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return null;
            }
            return Nodes.Find(n => n.Id == nodeId).NodeBase;
        }

        /// <summary>
        /// 設置指定id的節點名稱
        /// </summary>
        /// <param name="nodeId">欲設置節點名稱的NodeId</param>
        /// <param name="name">欲設置的名稱</param>
        /// <returns>回傳是否有成功設置Node名稱</returns>
        public virtual bool SetNodeName(int nodeId, string name)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return false;
            }
            else
            {
                // Renames without firing any event, unlike SetNodeRemark and SetLineName.
                Nodes.Find(n => n.Id == nodeId).NodeName = name;
                return true;
            }
        }


        /// <summary>
        /// 判斷是否存在此模組名稱
        /// <para>名稱格式不能含有重複的字串</para>
        /// <para>ex :   EIMX03XX</para>
        /// <para>ex :              027A</para>
        /// <para> 以上為重複</para>
        /// <para>ex :   EIMX03XX</para>
        /// <para>ex :   EIMX030A</para>
        /// <para> 以上為不重複</para>
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual bool IsExistsCpuName(string name)
        {
            // Compares the whole CPU module name with ==, an exact, case-sensitive ordinal match;
            // a name that only contains another name does not count as existing.
            if (Nodes.Exists(n => n.CpuModule.Name == name))
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// 從GUI中更新Node至LOGIC中
        /// </summary>
        /// <param name="nodeId">欲更改的Node的Id</param>
        /// <param name="parameters">其他初始化用的參數</param>
        /// <returns></returns>
        public virtual bool SetNodeBaseInfo(int nodeId, object[] parameters = null)
        {
            // The base version does nothing and reports success; derived operators override it.
            return true;
        }

        /// <summary>
        /// 從GUI中更改目前網路列表中指定Node的Parameters
        /// </summary>
        /// <param name="nodeId">欲更改的Node的Id</param>
        /// <param name="isRight">是否是右邊模組</param>
        /// <param name="moduleId">欲更改的Node中的Module的Id</param>
        /// <param name="parameters">其他初始化用的參數</param>
        /// <returns></returns>
        public virtual bool SetModuleBaseInfo(int nodeId, bool isRight, int moduleId, object parameters = null)
        {
            // The base version does nothing and reports success. AddNode(string, object) uses this
            // result to decide whether it returns the new id or -1.
            return true;
        }

        /// <summary>
        /// 設置節點註解
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="newRemark"></param>
        /// <returns></returns>
        public virtual bool SetNodeRemark(int nodeId, string newRemark)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
                return false;
            NodeInfo node = Nodes.Find(n => n.Id == nodeId);
            // The old remark is captured before overwriting so the event can carry both values.
            string oldRemark = node.Remark;
            node.Remark = newRemark;

            #region 触发注释更改
            // Fires with the ModifyModuleName event kind and a null module, new remark before old.
            // It fires even when the remark did not change.
            NwEventArgs eventArgs = new NwEventArgs(NwEventArgs.Event.ModifyModuleName, nodeId, null, newRemark, oldRemark);
            ((INetwork_Subjectcs)this).NotifyObservers_DataChange(eventArgs);
            #endregion
            return true;
        }
        /// <summary>
        /// 設置CPU模組接口
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="portNum"></param>
        /// <returns></returns>
        public virtual bool SetCpuModulePortNum(int nodeId, int portNum)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return false;
            }
            NodeInfo node = Nodes.Find(n => n.Id == nodeId);
            // Adds one CPU entry per port, PortIdx 0 to portNum-1; portNum 2 gives ports 0 and 1.
            // Existing entries are kept, so a second call for the same node leaves two entries per
            // port, and AddConnection and GetConnection then reject that port because they need
            // exactly one match.
            node.CpuModule.PortNum = portNum;
            // A portNum of zero or less adds no entries but is still stored on the CPU module.
            // LineId is not assigned here.
            for (int k = 0; k < portNum; k++)
            {
                ConnectionInfo connection = new ConnectionInfo();
                connection.NodeId = nodeId;
                connection.ModuleType = ModuleType.CPU;
                connection.PortIdx = k;
                Connections.Add(connection);
            }
            return true;
        }
        /// <summary>
        /// 删除CPU模组接口
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public virtual bool RemoveCpuModule(int nodeId)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return false;
            }
            // Removes the module from the node first, then every CPU port entry of that node
            // whatever line it was on, without firing any event.
            Nodes.Find(n => n.Id == nodeId).RemoveCpuModule();
            Connections.RemoveAll(c => c.NodeId == nodeId && c.ModuleType == ModuleType.CPU);
            return true;
        }

        /// <summary>
        /// 傳回指定Node Id的Cpu資訊
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public virtual ModuleInfo GetCpuModule(int nodeId)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
                return null;
            NodeInfo node = Nodes.Find(n => n.Id == nodeId);

            // A node whose CPU slot holds a non-CPU module gives null, just as the CPU setters
            // below return false in that case.
            if (node.CpuModule.Type != ModuleType.CPU)
                return null;
            return node.CpuModule;
        }

        /// <summary>
        /// 傳回指定Node Id、插槽索引及是否右邊的模組資訊
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="isRightModule"></param>
        /// <param name="slotIndex"></param>
        /// <param name="type"></param>
        /// <returns></returns>
        public virtual ModuleInfo GetModule2(int nodeId, bool isRightModule, int slotIndex, ModuleType type)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
                return null;

            // For a CPU request the side and slot index are ignored.
            if (type == ModuleType.CPU)
            {
                return GetCpuModule(nodeId);
            }
            else
            {
                return Nodes.Find(n => n.Id == nodeId).GetModuleFromSlotIndex(isRightModule, slotIndex);
            }
        }

        /// <summary>
        /// 傳回指定Node Id、Module Id及是否右邊的模組資訊
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="isRightModule">是否左右邊的模組，設置false時代表左邊模組；設置true時代表右邊模組</param>
        /// <param name="moduleId"></param>
        /// <returns></returns>
        private ModuleInfo GetModuleFromOneSideList(int nodeId, bool isRightModule, int moduleId)
        {
            // Looks a module up by module id, whereas GetModule2 looks it up by slot index.
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return null;
            }
            return Nodes.Find(n => n.Id == nodeId).GetModuleFromModuleId(isRightModule, moduleId);
        }

        /// <summary>
        /// 設置CPU模組名稱
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="name"></param>  
        /// <returns></returns>
        public virtual bool SetCpuModuleName(int nodeId, string name)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
                return false;
            NodeInfo node = Nodes.Find(n => n.Id == nodeId);
            // Returns false when the CPU slot holds a module of another type.
            if (node.CpuModule.Type != ModuleType.CPU)
                return false;
            node.CpuModule.Name = name;
            return true;
        }

        /// <summary>
        /// 設置CPU模組描述文件路徑
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool SetCpuModuleDescFilePath(int nodeId, string path)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
                return false;
            NodeInfo node = Nodes.Find(n => n.Id == nodeId);
            if (node.CpuModule.Type != ModuleType.CPU)
                return false;
            node.CpuModule.DescFilePath = path;
            return true;
        }

        /// <summary>
        /// 設置模組描述文件路徑
        /// </summary>
        /// <param name="nodeId">指定Node的Id</param>
        /// <param name="isRight">指定是否為右邊模組</param>
        /// <param name="moduleId">指定Module的編號</param>
        /// <param name="path">模組描述檔完整路徑</param>
        /// <returns></returns>
        public virtual bool SetModuleDescFilePath(int nodeId, bool isRight, int moduleId, string path)
        {
            bool status = false;
            // CPU_MOUDLE_ID selects the CPU module, and isRight is then ignored.
            if (moduleId == ModuleInfo.CPU_MOUDLE_ID)
                status = SetCpuModuleDescFilePath(nodeId, path);
            else
            {
                #region 原 GetModuleFromModuleId 函数逻辑
                ModuleInfo modInfo = GetModuleFromOneSideList(nodeId, isRight, moduleId);
                if (modInfo == null)
                    return false;
                #endregion
                modInfo.DescFilePath = path;
                status = true;
            }
            return status;
        }

        /// <summary>
        /// 在指定插槽增加指定Node一個模組
        /// </summary>
        /// <param name="nodeId">指定Node的Id</param>
        /// <param name="isRight">是否右邊模組</param>
        /// <param name="slotIndex">插槽索引</param>
        /// <param name="modulePortNum">該模組的接口個數</param>
        /// <returns></returns>
        public virtual bool AddModule2(int nodeId, bool isRight, int slotIndex, int modulePortNum)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return false;
            }
            NodeInfo node = Nodes.Find(n => n.Id == nodeId);
            // The node may refuse the slot; in that case no port entries are made.
            if (!node.AddModuleList(isRight, slotIndex, modulePortNum))
            {
                return false;
            }
            // Confirms that the module can be reached at that slot before creating entries; if it
            // cannot, false is returned and no connections are made.
            if (node.GetModuleFromSlotIndex(isRight, slotIndex) == null)
            {
                return false;
            }

            #region 如果要建立connectionlist，方便比對

            // Makes one unconnected entry per port, keyed by side, slot and port index.
            // AddConnection, RemoveConnection and GetConnection search on exactly these keys for
            // NORMAL modules. A modulePortNum of 0 adds no entries, so ExistsExtensionModule will
            // not see that module.
            for (int k = 0; k < modulePortNum; k++)
            {
                ConnectionInfo connection = new ConnectionInfo();
                connection.LineId = -1;
                connection.NodeId = nodeId;
                connection.ModuleType = ModuleType.NORMAL;
                connection.PortIdx = k;
                connection.IsRightModule = isRight;
                connection.SlotIdx = slotIndex;
                Connections.Add(connection);
            }
            #endregion
            return true;
        }
        /// <summary>
        /// 在尾端增加指定Node一個模組
        /// </summary>
        /// <param name="nodeId">指定Node的Id</param>
        /// <param name="isRight">是否右邊模組</param>
        /// <param name="modulePortNum">該模組的接口個數</param>
        /// <returns></returns>
        public virtual int AddModule(int nodeId, bool isRight, int modulePortNum)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return -1;
            }
            NodeInfo node = Nodes.Find(n => n.Id == nodeId);
            // The slot index for the new module comes from the node. The same value is returned,
            // so callers can pass it to GetModule2.
            int index = node.GetLastIndexOfNode(isRight);
            if (!AddModule2(nodeId, isRight, index, modulePortNum))
            {
                return -1;
            }

            return index;
        }

        /// <summary>
        /// 新增模組，並回傳該模組資訊
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="isRight"></param>
        /// <param name="modulePortNum"></param>
        /// <returns></returns>
        public virtual ModuleInfo AddThenGetModule(int nodeId, bool isRight, int modulePortNum)
        {
            // When AddModule fails it returns -1, and that -1 is passed on to GetModule2 as the
            // slot index.
            int index = AddModule(nodeId, isRight, modulePortNum);
            return GetModule2(nodeId, isRight, index, ModuleType.NORMAL);
        }

        /// <summary>
        /// 以物件方式設置某nodeId的ModuleBase內容值
        /// </summary>
        /// <param name="obj"></param>
        public bool SetModuleBase(int nodeId, bool isRight, int indexOfNode, ModuleBase obj)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
                return false;
            NodeInfo node = Nodes.Find(n => n.Id == nodeId);
            // The node decides whether the index and side are valid.
            return node.SetModuleBase(isRight, indexOfNode, obj);
        }

        /// <summary>
        /// 設置指定WCS.Node及指定WCS.Module的模組名稱
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="moduleId"></param>
        /// <param name="name"></param>
        /// <param name="isRight">是否右邊模組，預設為是</param>
        /// <returns></returns>
        public virtual bool SetModuleName(int nodeId, int moduleId, string name, bool isRight = true)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
                return false;
            ModuleInfo curModule = null;

            NodeInfo Node = Nodes.Find(n => n.Id == nodeId);
            // Fires no event, unlike the overload that takes a ModuleInfo.
            if (moduleId == ModuleInfo.CPU_MOUDLE_ID)
                curModule = Node.CpuModule;
            else
                curModule = Node.GetModuleFromModuleId(isRight, moduleId);

            if (curModule == null)
                return false;
            curModule.Name = name;
            return true;
        }

        /// <summary>
        /// 傳回CPU以及右邊各種模組
        /// </summary>
        /// <returns></returns>
        public virtual List<ModuleInfo> GetAllModuleInfoList(bool isIncludeCPU)
        {
            List<ModuleInfo> backList = new List<ModuleInfo>();
            foreach (NodeInfo node in Nodes)
            {
                // Modules come grouped by node, in current node order; isIncludeCPU is passed on
                // to each node.
                backList = backList.Concat(node.GetAllModuleList(isIncludeCPU)).ToList();
            }
            return backList;
        }

        /// <summary>
        /// 傳回指定Node(Id)及指定Module(Id)的ModuleBase，來取得模組的所有參數物件，若有任何無效條件則傳回null
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="moduleId"></param>
        /// <param name="isRight">是否右邊模組，預設為是</param>
        /// <returns></returns>
        public virtual ModuleBase GetModuleBase(int nodeId, int moduleId, bool isRight = true)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return null;
            }
            ModuleBase curModule = null;
            // The CPU module is chosen by id alone and isRight is ignored; no type check is made,
            // unlike in GetCpuModule.
            if (moduleId == ModuleInfo.CPU_MOUDLE_ID)
                curModule = Nodes.Find(n => n.Id == nodeId).CpuModule.ModuleBase;
            else
            {
                ModuleInfo modInfo = GetModuleFromOneSideList(nodeId, isRight, moduleId);
                curModule = modInfo == null ? null : modInfo.ModuleBase;
            }

            return curModule;
        }

        /// <summary>
        /// 傳回指定Node(Id)及指定Module(Id)的ModuleInfo，來取得模組的設置參數和是否目前模組是否存在，若有任何無效條件則傳回null
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="moduleId"></param>
        /// <param name="isRight">是否右邊模組，預設為是</param>
        /// <returns></returns>
        public virtual ModuleInfo GetModuleInfo(int nodeId, int moduleId, bool isRight = true)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return null;
            }

            if (moduleId == ModuleInfo.CPU_MOUDLE_ID)
                return Nodes.Find(n => n.Id == nodeId).CpuModule;

            return GetModuleFromOneSideList(nodeId, isRight, moduleId);
        }

        /// <summary>
        /// 設置指定WCS.Node及指定WCS.Module的模組名稱
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="moduleInfo"></param>
        /// <param name="newName"></param>
        /// <returns></returns>
        public virtual bool SetModuleName(int nodeId, ModuleInfo moduleInfo, string newName)
        {
            try
            {
                if (!Nodes.Exists(n => n.Id == nodeId))
                {
                    return false;
                }

                NodeInfo node = Nodes.Find(n => n.Id == nodeId);
                string oldName = moduleInfo.Name;
                // oldName was read before this call so observers get both names. The event below
                // fires whatever this call returns.
                bool a = node.SetModuleName(moduleInfo, newName);
                #region 触发名称更改
                NwEventArgs eventArgs = new NwEventArgs(NwEventArgs.Event.ModifyModuleName, nodeId, moduleInfo, newName, oldName);
                ((INetwork_Subjectcs)this).NotifyObservers_DataChange(eventArgs);
                #endregion
                return a;
            }
            catch (Exception err)
            {
                XtraMessageBox.Show(err.ToString());
                return false;
            }
        }
        /// <summary>
        /// 更換描述文件
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="moduleInfo"></param>
        /// <param name="newDescFilePath"></param>
        /// <returns></returns>
        public virtual bool ChangeDescFilePath(int nodeId, ModuleInfo moduleInfo, string newDescFilePath)
        {
            try
            {
                if (!Nodes.Exists(n => n.Id == nodeId))
                {
                    return false;
                }

                NodeInfo node = Nodes.Find(n => n.Id == nodeId);
                string oldDescFilePath = moduleInfo.DescFilePath;
                // Writes the path straight onto the passed object. The node id is only checked for
                // existence and is not matched against the module.
                moduleInfo.DescFilePath = newDescFilePath;
                #region 触发升级描述文件
                // Observers get the module together with the new path and then the old path.
                NwEventArgs eventArgs = new NwEventArgs(NwEventArgs.Event.ChangeDescFilePath, nodeId, moduleInfo, newDescFilePath, oldDescFilePath);
                ((INetwork_Subjectcs)this).NotifyObservers_DataChange(eventArgs);
                #endregion
                return true;
            }
            catch (Exception err)
            {
                XtraMessageBox.Show(err.ToString());
                return false;
            }
        }
        /// <summary>
        /// 設置指定WCS.Node及指定WCS.Module的模組描述文件路徑
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="moduleInfo"></param>
        /// <param name="path"></param>
        /// <returns></returns>
        public virtual bool SetModuleDescFilePath(int nodeId, ModuleInfo moduleInfo, string path)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return false;
            }
            // Only the node's existence is checked here; NodeInfo decides whether the module
            // belongs to it.
            return Nodes.Find(n => n.Id == nodeId).SetModuleDescFilePath(moduleInfo, path);
        }

        /// <summary>
        /// 設置指定WCS.Node及指定WCS.Module的模組機架
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="moduleInfo"></param>
        /// <param name="rack"></param>
        /// <returns></returns>
        public virtual bool SetModuleRack(int nodeId, ModuleInfo moduleInfo, int rack)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return false;
            }
            return Nodes.Find(n => n.Id == nodeId).SetModuleRack(moduleInfo, rack);
        }

        /// <summary>
        /// 設置指定WCS.Node及指定WCS.Module的模組槽別
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="moduleInfo"></param>
        /// <param name="slot"></param>
        /// <returns></returns>
        public virtual bool SetModuleSlot(int nodeId, ModuleInfo moduleInfo, int slot)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return false;
            }
            return Nodes.Find(n => n.Id == nodeId).SetModuleSlot(moduleInfo, slot);
        }


        /// <summary>
        /// 判斷是否存在擴充模組
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns></returns>
        public virtual bool ExistsExtensionModule(int nodeId, bool isRightModule)
        {
            // Looks at port entries rather than module lists, so only modules with at least one
            // port on that side count.
            return Connections.Exists(c => c.NodeId == nodeId && c.IsRightModule == isRightModule && c.ModuleType == ModuleType.NORMAL);
        }

        /// <summary>
        /// 移動指定Node的位置
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="movePos"></param>
        /// <returns></returns>
        public virtual bool MoveNode(int nodeId, int movePos)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
                return false;
            // The range is checked while the node is still in the list, so valid targets are 0 to
            // Count-1, and the node ends up exactly at movePos.
            if (movePos < 0 || movePos > Nodes.Count - 1)
                return false;
            var node = Nodes.Find(n => n.Id == nodeId);
            Nodes.Remove(node);
            // Example: moving A in [A,B,C] to 2; removal gives [B,C], then inserting at 2 gives
            // [B,C,A].
            Nodes.Insert(movePos, node);
            return true;
        }
        /// <summary>
        /// 增加一出至目前的網路列表中，且新增的Line會位於網路列表中最後
        /// </summary>
        /// <returns>回傳剛新增的Line的Id</returns>
        public virtual int AddLine()
        {
            int tempId = _autoLineId;
            // Same guard as in AddNode: if the next id is taken, -1 is returned and the counter is
            // not raised.
            if (Lines.Exists(l => l.Id == (tempId + 1))) //如果原本就已經存在此Id，就不給值
                return -1;
            _autoLineId++;
            LineInfo line = new LineInfo { Id = _autoLineId };
            Lines.Add(line);
            #region 触发增加一条线
            // Fires AddNetwork with node id -1 because a line belongs to no node; the event
            // carries the live LineInfo.
            NwEventArgs eventArgs = new NwEventArgs(NwEventArgs.Event.AddNetwork, -1, line, null, null);
            ((INetwork_Subjectcs)this).NotifyObservers_DataChange(eventArgs);
            #endregion
            return _autoLineId;
        }

        /// <summary>
        /// 自現有網路列表中刪除指定的線別，聯動刪除與其連接的Node Module
        /// </summary>
        /// <param name="lineId">欲刪除線別的LineId</param>
        /// <returns>回傳成功刪除與否</returns>

        public virtual bool RemoveLine(int lineId)
        {
            if (!Lines.Exists(l => l.Id == lineId))
            {
                return false;
            }
            #region 触发删除一根line
            LineInfo todelline = Lines.Find(l => l.Id == lineId);
            // Observers are notified before the removal, so they can still look the line up.
            NwEventArgs eventArgs = new NwEventArgs(NwEventArgs.Event.DeletingNetwork, -1, todelline, null, null);
            ((INetwork_Subjectcs)this).NotifyObservers_DataChange(eventArgs);
            Lines.Remove(todelline);
            #endregion
            // Entries wired to the line are reset to -1 rather than deleted, so those ports stay
            // and can be wired again with AddConnection.
            List<ConnectionInfo> connSet = Connections.FindAll(c => c.LineId == lineId);
            foreach (ConnectionInfo c in connSet)
            {
                c.LineId = -1;
            }
            return true;
        }

        /// <summary>
        /// 傳回目前網路列表中有多少的Line
        /// </summary>
        /// <returns>Line的個數</returns>
        public virtual int GetLineCount()
        {
            return Lines.Count;
        }

        /// <summary>
        /// 列出目前網路列表中有多少的LineId
        /// </summary>
        /// <returns>所有Line的id列表</returns>
        public virtual List<int> GetAllLineId()
        {
            List<int> returnList = new List<int>();
            foreach (LineInfo l in Lines)
            {
                returnList.Add(l.Id);
            }
            return returnList;
        }

        /// <summary>
        /// 取得指定Id的Line的資訊
        /// </summary>
        /// <param name="lineId">指定LineId</param>
        /// <returns>回傳一個指定LineId的Line物件</returns>
        public virtual LineInfo GetLine(int lineId)
        {
            if (!Lines.Exists(l => l.Id == lineId))
            {
                return null;
            }
            // Returns a deep copy made by BinaryFormatter, so edits to the result do not reach the
            // network; use SetLineName to rename. LineInfo and everything it refers to must be
            // serializable, or this throws.
            LineInfo lineInfo = Lines.Find(l => l.Id == lineId);
            #region deepcopy
            MemoryStream mStream = new MemoryStream();
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Serialize(mStream, lineInfo);
            mStream.Position = 0;
            return bFormatter.Deserialize(mStream) as LineInfo;
            #endregion
        }

        /// <summary>
        /// 取得指定name的Line的資訊
        /// </summary>
        /// <param name="name">指定lineName</param>
        /// <returns>回傳一個指定lineName的Line物件</returns>
        public virtual LineInfo GetLineByName(string name)
        {
            if (!Lines.Exists(l => l.Name == name))
            {
                return null;
            }
            // Takes the first line with exactly this name and copies it the same way as GetLine.
            LineInfo lineInfo = Lines.Find(l => l.Name == name);
            #region deepcopy
            MemoryStream mStream = new MemoryStream();
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Serialize(mStream, lineInfo);
            mStream.Position = 0;
            return bFormatter.Deserialize(mStream) as LineInfo;
            #endregion
        }

        /// <summary>
        /// 設置指定id的線別名稱
        /// </summary>
        /// <param name="lineId">欲設置線別名稱的LineId</param>
        /// <param name="newName">欲設置的名稱</param>
        /// <returns>回傳是否有成功設置Line名稱</returns>
        public virtual bool SetLineName(int lineId, string newName)
        {
            if (!Lines.Exists(l => l.Id == lineId))
            {
                return false;
            }

            LineInfo lineInfo = Lines.Find(l => l.Id == lineId);
            string oldName = lineInfo.Name;
            lineInfo.Name = newName;
            #region 触发事件
            // Fires even when the name is unchanged; newName comes before oldName in the
            // arguments.
            NwEventArgs eventArgs = new NwEventArgs(NwEventArgs.Event.ModifyNetworkName, -1, lineInfo, newName, oldName);
            ((INetwork_Subjectcs)this).NotifyObservers_DataChange(eventArgs);
            #endregion
            return true;
        }

        /// <summary>
        /// 判斷是否存在此線別名稱
        /// <para>名稱格式不能含有重複的字串</para>
        /// <para>ex :   Test</para>
        /// <para>ex :       _123</para>
        /// <para> 以上為重複</para>
        /// <para>ex :   Test1</para>
        /// <para>ex :   _123</para>
        /// <para> 以上為不重複</para>
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public virtual bool IsExistsLineName(string name)
        {

            // An exact, case-sensitive match of the whole name.
            if (Lines.Exists(n => n.Name == name))
            {
                return true;
            }
            return false;
        }


        /// <summary>
        /// 增加線別與Node&amp;Module之間的連結
        /// </summary>
        /// <param name="lineId">與指定的lineId連連上</param>
        /// <param name="nodeId">將指定的nodeId連上lineId</param>
        /// <param name="portIdx">將指定的nodeId中的portIdx端接上lineId</param>
        /// <returns>回傳成功設立連接與否</returns>
        public virtual bool AddConnection(int lineId, int nodeId,
                                           ModuleType moduleType, int portIdx,
                                           bool isRightModule = false, int slotIdx = -1)
        {
            // The line must exist. The node is not checked, but an unknown node simply matches no
            // entry and fails below.
            if (!Lines.Exists(l => l.Id == lineId))
            {
                return false;
            }
            List<ConnectionInfo> connSet = null;
            // CPU ports are matched by node and port index only; module ports must also match the
            // side and slot stored by AddModule2.
            if (moduleType == ModuleType.CPU)
                connSet = Connections.FindAll(c => c.NodeId == nodeId && c.ModuleType == ModuleType.CPU && c.PortIdx == portIdx);
            else if (moduleType == ModuleType.NORMAL)
                connSet = Connections.FindAll(c => c.NodeId == nodeId && c.ModuleType == ModuleType.NORMAL && c.PortIdx == portIdx && c.IsRightModule == isRightModule && c.SlotIdx == slotIdx);
            else
                return false;

            #region 增加一条线
            // Zero matches means no such port. Two or more matches come from duplicate entries,
            // for example after a repeated SetCpuModulePortNum, and are rejected as well.
            if (connSet.Count != 1)
            {
                return false;
            }
            // A port that is already on a line must be freed with RemoveConnection first; existing
            // wiring is never overwritten.
            if (connSet[0].LineId != -1)
            {
                return false;
            }
            connSet[0].LineId = lineId;
            #endregion
            // The event carries the live entry, which now holds the new line id.
            NwEventArgs eventArgs = new NwEventArgs(NwEventArgs.Event.AddConnection, nodeId, connSet[0], null, null);
            ((INetwork_Subjectcs)this).NotifyObservers_DataChange(eventArgs);
            return true;
        }

        /// <summary>
        /// 移除Node中那個Module的第幾個Port號(方便GUI替斷線)
        /// </summary>
        /// <param name="nodeId">指定的nodeId</param>
        /// <param name="portIdx">指定的nodeId中的portIdx端</param>
        /// <returns>回傳成功解除連接與否</returns>
        public virtual bool RemoveConnection(int nodeId, ModuleType moduleType, int portIdx, bool isRightModule = false, int slotIdx = -1)
        {
            try
            {
                List<ConnectionInfo> connSet = null;
                if (moduleType == ModuleType.CPU)
                    connSet = Connections.FindAll(c => c.NodeId == nodeId && c.ModuleType == ModuleType.CPU && c.PortIdx == portIdx);
                else if (moduleType == ModuleType.NORMAL)
                    connSet = Connections.FindAll(c => c.NodeId == nodeId && c.ModuleType == ModuleType.NORMAL && c.PortIdx == portIdx && c.IsRightModule == isRightModule && c.SlotIdx == slotIdx);
                else
                    return false;

                #region 断开一条线
                // The port's current wiring is not checked, so a port that is already free still
                // passes and fires the event.
                if (connSet.Count != 1)
                {
                    return false;
                }
                #endregion
                #region 触发删除一根Port连接
                // Fired before LineId is reset, so observers can still see which line the port was
                // on.
                NwEventArgs eventArgs = new NwEventArgs(NwEventArgs.Event.DeletingConnection, nodeId, connSet[0], null, null);
                ((INetwork_Subjectcs)this).NotifyObservers_DataChange(eventArgs);
                #endregion
                // The entry stays in Connections; only its link to the line is cleared.
                connSet[0].LineId = -1;
                return true;
            }
            catch (Exception err)
            {
                XtraMessageBox.Show(err.ToString());
                return false;
            }
        }

        /// <summary>
        /// 傳回目前網路列表中指定IP的Port是否已存在連線
        /// </summary>
        /// <returns>該IP是否已經存在連線</returns>
        public virtual bool IsExistsPortIpAddr(uint PortIPAddr)
        {
            // Checks every entry, wired or not.
            return Connections.Exists(c => c.PortIPAddr == PortIPAddr);
        }

        /// <summary>
        /// 傳回目前網路列表中LineId與NodeId是否有連接
        /// </summary>
        /// <returns>Line與Node是否已經存在連絡</returns>
        public virtual bool IsExistsNodeConnectLine(int nodeId, int lineId)
        {
            return Connections.Exists(c => c.NodeId == nodeId && c.LineId == lineId);
        }

        /// <summary>
        /// 傳回指定Line與其他Node&amp;Module連結的數量
        /// </summary>
        /// <param name="lineId"></param>
        /// <returns>回傳目前線別連結的數量</returns>
        public virtual int GetLineConnectionCount(int lineId)
        {
            if (!Lines.Exists(l => l.Id == lineId))
            {
                // A missing line reports 0, the same as a line with no wired ports.
                return 0;
            }
            return Connections.FindAll(c => c.LineId == lineId).Count;
        }

        /// <summary>
        /// 傳回指定Node與其他Line連結的數量
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns>回傳目前線別連結的數量</returns>
        public virtual int GetNodeConnectLineCount(int nodeId, int lineId)
        {
            // Makes no existence checks; passing -1 as lineId counts the node's free ports.
            return Connections.FindAll(c => c.NodeId == nodeId && c.LineId == lineId).Count;
        }


        /// <summary>
        /// 從指定的desc網路看板
        /// </summary>
        /// <param name="lineId"></param>
        /// <returns>回傳所有的該指定Line上的Connection內容</returns>
        public virtual List<ConnectionInfo> GetAllConnectionFromLine(int lineId)
        {
            if (!Lines.Exists(l => l.Id == lineId))
            {
                // Gives null for an unknown line but an empty list for a line with no wired ports.
                return null;
            }
            // Copied like GetLine, so callers cannot change the wiring through the result.
            List<ConnectionInfo> getData = Connections.FindAll(c => c.LineId == lineId);
            #region deepcopy
            MemoryStream mStream = new MemoryStream();
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Serialize(mStream, getData);
            mStream.Position = 0;
            return bFormatter.Deserialize(mStream) as List<ConnectionInfo>;
            #endregion
        }

        /// <summary>
        /// 從指定Node看板
        /// </summary>
        /// <param name="nodeId"></param>
        /// <returns>回傳所有的該指定Node上已連線的Connection內容</returns>
        public virtual List<ConnectionInfo> GetAllConnectionFromNode(int nodeId)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return null;
            }
            // Only wired entries, those with LineId other than -1, are returned.
            List<ConnectionInfo> getData = Connections.FindAll(c => c.NodeId == nodeId && c.LineId != -1);
            #region deepcopy
            MemoryStream mStream = new MemoryStream();
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Serialize(mStream, getData);
            mStream.Position = 0;
            return bFormatter.Deserialize(mStream) as List<ConnectionInfo>;
            #endregion
        }

        /// <summary>
        /// 傳回指定Line與指定Node連結的數量，常用於DeviceNet特別功能操作
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="lineId"></param>
        /// <returns>回傳目前該Line與Node連結的Connection的資料</returns>
        public virtual List<ConnectionInfo> GetAllConnection(int nodeId, int lineId)
        {
            // Both the node and the line must exist, otherwise the result is null; matches are
            // copied as in GetLine.
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return null;
            }
            if (!Lines.Exists(l => l.Id == lineId))
            {
                return null;
            }
            List<ConnectionInfo> getData = Connections.FindAll(c => c.NodeId == nodeId && c.LineId == lineId);
            #region deepcopy
            MemoryStream mStream = new MemoryStream();
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Serialize(mStream, getData);
            mStream.Position = 0;
            return bFormatter.Deserialize(mStream) as List<ConnectionInfo>;
            #endregion
        }

        /// <summary>
        /// 傳回指定IP在網路上使用的線路，需理解為何IP可以多次出現在網路上，
        /// 因為IP屬於跳脫Node中各模組的思考模式，套入ECAT後，發現同一個IP(Port)
        /// 可以同時被指派至不同模組，故需改成回傳線列
        /// </summary>
        /// <param name="ip"></param>
        /// <returns>回傳所有該Ip連結的connection物件</returns>
        public virtual List<ConnectionInfo> GetAllConnectionFromIP(string ip)
        {
            // The IP string is converted again for every entry checked, in both scans. Only wired
            // entries count, and null comes back instead of an empty list when none match.
            if (!Connections.Exists(c => c.PortIPAddr == DataHandling.IpStrToUint(ip) && c.LineId != -1))
            {
                return null;
            }
            List<ConnectionInfo> getData = Connections.FindAll(c => c.PortIPAddr == DataHandling.IpStrToUint(ip) && c.LineId != -1);
            #region deepcopy
            MemoryStream mStream = new MemoryStream();
            BinaryFormatter bFormatter = new BinaryFormatter();
            bFormatter.Serialize(mStream, getData);
            mStream.Position = 0;
            return bFormatter.Deserialize(mStream) as List<ConnectionInfo>;
            #endregion
        }

        /// <summary>
        /// 傳回Node連結Module的Connection
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="moduleType"></param>
        /// <returns>回傳目前指定Node的Module連結Connection的資料</returns>
        public virtual List<ConnectionInfo> GetAllConnectionFromModule(int nodeId, ModuleType moduleType,
                                                                        bool isRightModule = false, int slotIdx = -1)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return null;
            }
            // Unlike the other list getters, this returns the live entries rather than copies. A
            // module type other than CPU or NORMAL gives null.
            List<ConnectionInfo> getData = null;
            if (moduleType == ModuleType.CPU)
                getData = Connections.FindAll(c => c.NodeId == nodeId && c.LineId != -1 && c.ModuleType == ModuleType.CPU);
            else if (moduleType == ModuleType.NORMAL)
                getData = Connections.FindAll(c => c.NodeId == nodeId && c.LineId != -1 && c.ModuleType == ModuleType.NORMAL && c.IsRightModule == isRightModule && c.SlotIdx == slotIdx);
            return getData;
        }

        /// <summary>
        /// 傳回指定NodeId、moduleType與portIdx中的connection
        /// </summary>
        /// <param name="nodeId"></param>
        /// <param name="moduleType"></param>
        /// <param name="portIdx"></param>
        /// <returns>回傳指定NodeId、moduleType與portIdx中的connection</returns>
        public virtual ConnectionInfo GetConnection(int nodeId, ModuleType moduleType, int portIdx,
                                                             bool isRightModule = false, int slotIdx = -1)
        {
            if (!Nodes.Exists(n => n.Id == nodeId))
            {
                return null;
            }
            List<ConnectionInfo> getData = null;

            if (moduleType == ModuleType.CPU)
                getData = Connections.FindAll(c => c.NodeId == nodeId && c.ModuleType == ModuleType.CPU && c.PortIdx == portIdx);
            else if (moduleType == ModuleType.NORMAL)
                getData = Connections.FindAll(c => c.NodeId == nodeId && c.ModuleType == ModuleType.NORMAL && c.PortIdx == portIdx && c.IsRightModule == isRightModule && c.SlotIdx == slotIdx);
            else
                return null;

            if (getData.Count != 1)
                return null;
            // Returns the live entry, so setting its LineId directly skips the checks and events
            // of AddConnection; the result is null unless exactly one entry matches.
            return getData[0];
        }

        /// <summary>
        /// 判斷兩個節點之間是否有連結
        /// </summary>
        /// <param name="nodeId1">指定Node編號的其中一個節點</param>
        /// <param name="nodeId2">指定Node編號的其中一個節點</param>
        /// <returns>回判斷</returns>
        public virtual bool IsConnected(int nodeId1, int nodeId2)
        {
            if (!Nodes.Exists(n => n.Id == nodeId1))
            {
                return false;
            }
            if (!Nodes.Exists(n => n.Id == nodeId2))
            {
                return false;
            }

            // Two nodes count as connected only when both have a wired port on the same line;
            // paths through other nodes are not searched. With the same id twice, the result is
            // true as soon as that node has any wired port.
            foreach (int id in GetAllLineId())
            {
                List<ConnectionInfo> connSet = Connections.FindAll(c => c.LineId == id);
                if (connSet.Count == 0)
                    continue;

                // & evaluates both sides, but the result is the same as with &&.
                if (connSet.Exists(c => c.NodeId == nodeId1) & connSet.Exists(c => c.NodeId == nodeId2))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// 儲存Network至檔案內
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public virtual bool Save(string filename, bool isSecurity = true)
        {
            try
            {
                // Writes the whole shared network; isSecurity selects the SerializeToSecurityFile
                // form, otherwise a plain file is written. Any exception is shown in a message box
                // and gives false.
                using (XmlSerializer serializer = new XmlSerializer())
                {
                    serializer.SerializationIgnoredAttributeType = null;
                    if (isSecurity)
                        serializer.SerializeToSecurityFile(nwk, filename);
                    else
                        serializer.Serialize(nwk, filename);
                }
            }
            catch (Exception err)
            {
                XtraMessageBox.Show(err.ToString());
                return false;
            }

            return true;
        }
        /// <summary>
        /// 自檔案內載入Network
        /// </summary>
        /// <param name="filename"></param>
        /// <returns></returns>
        public virtual bool Load(string filename, bool isSecurity = true)
        {
            try
            {
                using (XmlDeserializer deserializer = new XmlDeserializer())
                {
                    object obj;
                    if (isSecurity)
                        obj = deserializer.DeserializeFromSecurityFile(filename);
                    else
                        obj = deserializer.Deserialize(filename);

                    ((Network)obj).Observers = nwk.Observers; // 保持观察者
                    // The current observer list was moved onto the loaded network just above, so
                    // registered observers keep getting events after the swap. A file that holds
                    // some other type makes the cast throw; that is caught below and the old
                    // network stays in place.
                    nwk = (Network)obj;
                }
            }
            catch (Exception exp)
            {
                // Unlike Save, no message is shown; the method only returns false.
                exp.ToString();
                return false;
            }

            // The counters read here are the ones stored in the loaded network, and they are
            // raised to its highest ids. Example: a stored node counter of 4 with nodes 1 and 5
            // becomes 5, so the next AddNode gives 6 instead of returning -1 because id 5 is
            // taken.
            int tempId = -1;
            int tempLineId = -1;
            foreach (var node in Nodes)
            {
                tempId = node.Id;
                if (tempId >= _autoNodeId)
                    _autoNodeId = tempId;
            }

            foreach (var line in Lines)
            {
                tempLineId = line.Id;
                if (tempLineId >= _autoLineId)
                    _autoLineId = tempLineId;
            }

            return true;
        }

        void INetwork_Subjectcs.RegisterObserver(INetwork_Observer o)
        {
            // Null and already registered observers are ignored, so each observer is notified once
            // per event.
            if (o != null && !nwk.Observers.Contains(o))
            {
                nwk.Observers.Add(o);
            }
        }

        void INetwork_Subjectcs.RemoveObserver(INetwork_Observer o)
        {
            if (o != null && nwk.Observers.Contains(o))
            {
                nwk.Observers.Remove(o);
            }
        }

        void INetwork_Subjectcs.NotifyObservers_DataChange(NwEventArgs e)
        {
            // Observers are called one after another on the calling thread, in registration order.
            // An observer that registers or unregisters during a call changes the list being
            // enumerated, and List then throws.
            if (nwk.Observers == null)
                return;
            foreach (var observer in nwk.Observers)
            {
                observer.NetworkDataChanged(e);
            }
        }

        #endregion

        #region INetwork_Subject 成員
        public void Register(INetwork_Observer o)
        {
            // Returns quietly when the network has no observer list, because RegisterObserver
            // would fail on a null list.
            if (nwk.Observers == null)
                return;
            ((INetwork_Subjectcs)this).RegisterObserver(o);
        }

        public void UnRegister(INetwork_Observer o)
        {
            ((INetwork_Subjectcs)this).RemoveObserver(o);
        }

        #endregion
    }
}
