/*
 * Builds and edits an EtherCAT network of nodes. It hands out node ids, reads each slave's device
 * description from a copied ini file, and links each slave to the station it hangs from through an
 * EcatPreviousNodeInfo. It also assigns station addresses. Slave additions and insertions follow
 * one sequence: validate the upstream node, module and port, call AddNode() for a fresh id, copy
 * the ESI ini and read it with ESIDbToStruct, set PreviousInfo, then call SetModuleBaseInfo for
 * the CPU module. Changes go both to observers through
 * INetwork_Subjectcs.NotifyObservers_DataChange and to the static events, while port lookups and
 * rewiring are delegated to EcatCouplerOperator and EcatUtility.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Delta.ESIPaser;
using ECATBuilder;
using ECATBuilder.EventClass;
using EIPBuilder.Utility;
using Ini = Delta.IO.Ini;

namespace EIPBuilder.NetworkNode
{
    public class ECATOperator : BaseOperator
    {
        #region ESI相关的事件
        /// <summary>
        /// These events are static, so subscribers receive them from every ECATOperator instance,
        /// and each is raised only when it has a subscriber.
        /// </summary>
        public static event Action<object, CouplerNetworkObserver.AddEbusEventArgs> AddEbusEvent = null;
        public static event Action<object, CouplerNetworkObserver.InsertAfterEbusEventArgs> InsertAfterEbusEvent = null;
        public static event Action<object, CouplerNetworkObserver.RemoveEbusEventArgs> RemoveEbusEvent = null;
        public static event Action<object, CouplerNetworkObserver.ModifyStationAddressEventArgs> ModifyStationAddressEvent = null;
        #endregion

        #region ESI相关的方法
        /// <summary>
        /// Reserves the next id by checking whether _autoNodeId + 1 is already taken. On a clash it
        /// returns -1 and leaves the counter unchanged; otherwise the counter advances and an ECAT
        /// node with that id is appended. For example, with _autoNodeId at 4 and no node 5, node 5
        /// is added and 5 is returned.
        /// </summary>
        public override int AddNode()
        {
            int tempId = this._autoNodeId;

            bool isExist = Nodes.Exists(n => n.Id == tempId + 1);
            if (isExist == true)
            {
                return -1;
            }

            this._autoNodeId++;
            NodeInfo Node = new NodeInfo()
            {
                Id = this._autoNodeId,
                Protocol = NodeProtocol.ECAT
            };
            Node.SetNodeBaseInstance();
            Nodes.Add(Node);

            return this._autoNodeId;
        }

        /// <summary>
        /// Adds a node from a device description file and throws if its CPU module is not a
        /// ModuleECAT. The first node in the list becomes the master and gets no previous-node link
        /// or station address here. Any later node is treated as a slave chained after the node
        /// just before it in list order.
        /// </summary>
        public override int AddNode(string descFilePath, object parameters = null)
        {
            int tempId = this.AddNode();
            NodeInfo Node = this.GetNode(tempId);
            Node.CpuModule.DescFilePath = descFilePath;

            ECATBuilder.ModuleECAT moduleECAT;

            if (!(Node.CpuModule.ModuleBase is ModuleECAT))
            {
                throw new Exception();
            }
            moduleECAT = Node.CpuModule.ModuleBase as ModuleECAT;
            // Nodes already contains the new node, so a count of 1 means it is the only one.
            if (this.Nodes.Count == 1)
            {
                // 添加的模块是第一个模块，设置为主站               
                Node.IsMaster = true;
            }
            else
            {
                // 模块从第二个以后，添加的模块只能为从站
                // (1) 复制 Esi ini文件
                EcatUtility.CopyTempEsiIni(Node.CpuModule.DescFilePath, Node.CpuModule.CreateTime);

                // (1.5) 自动添加本从站时，设置默认的前级信息
                string copyIniPath = ProjectInfo.ProjectPath + @"\~" + Node.CpuModule.CreateTime + ".ini";
                // Device and vendor fields are read from the ini copy at ~<CreateTime>.ini in the
                // project folder, the same path that is deleted again if addressing fails below.
                ESIDbToStruct(ProjectInfo.GetEcatDbPath(copyIniPath), copyIniPath, moduleECAT);

                // (2) 设置添加的从站的默认前级信息 ****
                int tempNodeIndex = this.Nodes.FindIndex(x => x.Id == this._autoNodeId);
                // Index 0 would leave the new node with no predecessor in the list to hang from.
                if (tempNodeIndex <= 0)	// 如果第一个是从站，抛出异常
                {
                    throw new Exception();
                }
                // 找到配置文件中一个有效的从站添加，否则抛出异常
                tempNodeIndex--;
                int previousNodeId = this.Nodes[tempNodeIndex].Id;
                NodeInfo previousNode = this.Nodes[tempNodeIndex];
                // A master predecessor is always referenced through its CPU module, and Port is
                // left at its default value.
                if (previousNode.IsMaster)
                {
                    EcatPreviousNodeInfo ecatPreviousInfo = new EcatPreviousNodeInfo()
                    {
                        NodeId = previousNodeId,
                        ModuleId = ModuleInfo.CPU_MOUDLE_ID,
                        IsRightModule = true
                    };
                    moduleECAT.PreviousInfo = ecatPreviousInfo;
                }
                else
                {
                    ModuleECAT preModuleIECAT = previousNode.CpuModule.ModuleBase as ModuleECAT;
                    if (preModuleIECAT == null)
                    {
                        throw new Exception();
                    }

                    //默认选择和设备相同的上一级的空余端口
                    var preDefPortList = EcatUtility.GetSlaveOutputPortListByPhysics(PortType.MII, preModuleIECAT.Device.Physics);
                    if(preDefPortList.Count == 0)
                    {
                        throw new Exception();
                    }

                    // Port.B is only an initial value, because both non-throwing branches below
                    // overwrite it.
                    Port preDefPort = Port.B;
                    if (preDefPortList.Count == 1)
                    {
                        preDefPort = preDefPortList[0];
                    }
                    else if (preDefPortList.Count > 1)
                    {
                        EcatCouplerOperator ecatOperator = new EcatCouplerOperator(new ECATOperator());
                        var portList = ecatOperator.GetAvailableSlaveOutputPortList(previousNodeId, previousNode.CpuModule.Id, PortType.MII, true);
                        if(portList.Count == 0)
                        {
                            throw new Exception();
                        }
                        preDefPort = portList[0];
                    }

                    EcatPreviousNodeInfo ecatPreviousInfo = new EcatPreviousNodeInfo()
                    {
                        NodeId = previousNodeId,
                        ModuleId = ModuleInfo.CPU_MOUDLE_ID,
                        IsRightModule = true,
                        Port = preDefPort
                    };
                    moduleECAT.PreviousInfo = ecatPreviousInfo;
                }

                #region Add CPU Module
                // parameters is passed on as the station address, and null lets SetModuleBaseInfo
                // pick the next one above the current highest.
                bool ret = this.SetModuleBaseInfo(tempId, true, ModuleInfo.CPU_MOUDLE_ID, parameters);
                if (ret == false)
                {
                    // The half-built node, its ini copy and its id are released before returning -1.
                    this.Nodes.Remove(Node);
                    this._autoNodeId--;
                    System.IO.File.Delete(copyIniPath);
                    return -1;
                }
                #endregion
            }

            return tempId;
        }

        /// <summary>
        /// Appends a slave below an existing node and module, where beforeModuleId may be -1, the
        /// CPU module id. An invalid argument, an upstream module that is not a ModuleECAT, or no
        /// free MII output port returns -1 before anything is created. A beforePort other than
        /// DEFAULT must be one of the free ports.
        /// </summary>
        public override int AddSlaveNode(string descFilePath, int beforeNodeId = 0, int beforeModuleId = -1, Port beforePort = Port.DEFAULT, object parameters = null)
        {
            if (this.Nodes.Count == 0)
            {
                return -1;
            }
            if (beforeNodeId < 0)
            {
                return -1;
            }
            if (!this.Nodes.Exists(x => x.Id == beforeNodeId))
            {
                return -1;
            }
            if (beforeModuleId < -1)
            {
                return -1;
            }
            ModuleBase module = this.GetModuleBase(beforeNodeId, beforeModuleId, true);
            if (module == null)
            {
                return -1;
            }
            if (!(module is ModuleECAT))
            {
                return -1;
            }

            //节点允许挂载从站
            EcatCouplerOperator ecatCouplerOperator = new EcatCouplerOperator(this);
            var portList = ecatCouplerOperator.GetAvailableSlaveOutputPortList(beforeNodeId, beforeModuleId, PortType.MII, true);
            if(portList.Count == 0)
            {
                return -1;
            }
            if(beforePort != Port.DEFAULT && !portList.Exists(x => x == beforePort))
            {
                return -1;
            }

            int tempId = this.AddNode();
            if (tempId == beforeNodeId)
            {
                throw new Exception();
            }
            NodeInfo Node = this.GetNode(tempId);
            Node.CpuModule.DescFilePath = descFilePath;

            ModuleECAT moduleECAT = Node.CpuModule.ModuleBase as ModuleECAT;
            if (moduleECAT == null)
            {
                throw new Exception();
            }
            else
            {
                // (1) 复制 Esi ini文件
                EcatUtility.CopyTempEsiIni(Node.CpuModule.DescFilePath, Node.CpuModule.CreateTime);

                // (1.5) 自动添加本从站时，设置默认的前级信息
                string copyIniPath = ProjectInfo.ProjectPath + @"\~" + Node.CpuModule.CreateTime + ".ini";
                ESIDbToStruct(ProjectInfo.GetEcatDbPath(copyIniPath), copyIniPath, moduleECAT);

                //默认选择放在链接的前面
                #region Add Slave Module

                if(this.Nodes.Find(x => x.Id == beforeNodeId).IsMaster)
                {
                    // Under the master, the link targets its CPU module with Port.DEFAULT,
                    // whatever beforeModuleId and beforePort were.
                    EcatPreviousNodeInfo ecatPreviousInfo = new EcatPreviousNodeInfo()
                    {
                        NodeId = beforeNodeId,
                        ModuleId = ModuleInfo.CPU_MOUDLE_ID,
                        IsRightModule = true,
                        Port = Port.DEFAULT
                    };

                    moduleECAT.PreviousInfo = ecatPreviousInfo;
                }
                else
                {
                    // With no port requested, the first free port is taken; portList was checked
                    // to be non-empty, so both branches give portList[0].
                    Port defPort = Port.DEFAULT;
                    if(beforePort == Port.DEFAULT)
                    {
                        if (portList.Count == 1)
                        {
                            defPort = portList[0];
                        }
                        else if (portList.Count > 1)
                        {
                            defPort = portList[0];
                        }
                    }
                    else
                    {
                        defPort = beforePort;
                    }

                    // Unlike the master case, this link keeps the caller's beforeModuleId.
                    EcatPreviousNodeInfo ecatPreviousInfo = new EcatPreviousNodeInfo()
                    {
                        NodeId = beforeNodeId,
                        ModuleId = beforeModuleId,
                        IsRightModule = true,
                        Port = defPort
                    };

                    moduleECAT.PreviousInfo = ecatPreviousInfo;
                }
                #endregion
            }

            #region Add CPU Module
            bool ret = this.SetModuleBaseInfo(tempId, true, ModuleInfo.CPU_MOUDLE_ID, parameters);
            if (ret == false)
            {
                // The half-built node, its ini copy and its id are released before returning -1.
                this.Nodes.Remove(Node);
                this._autoNodeId--;
                // Rebuilt from CreateTime, this is the same ~<CreateTime>.ini path the copy was
                // written to.
                System.IO.File.Delete(ProjectInfo.ProjectPath + @"\~" + Node.CpuModule.CreateTime + ".ini");
                return -1;
            }
            #endregion

            return tempId;
        }

        /// <summary>
        /// Inserts a new slave between an upstream module and the module currently attached to it.
        /// beforePort names the occupied output port whose downstream module is displaced, and
        /// Port.DEFAULT means inserting ahead of the first slave. For example, with A linked to C
        /// on port B, inserting N at A/B gives N the link C had (A, port B) and relinks C to N's
        /// first MII output port.
        /// </summary>
        public override int InsertSlaveNode(string descFilePath, int beforeNodeId, int beforeModuleId, Port beforePort, object parameters = null)
        {
            if (this.Nodes.Count == 0)
            {
                return -1;
            }
            if (beforeNodeId < 0)
            {
                return -1;
            }
            if (Nodes.Exists(x => x.Id == beforeNodeId) == false)
            {
                return -1;
            }
            if (beforeModuleId < -1)
            {
                return -1;
            }
            ModuleBase module = this.GetModuleBase(beforeNodeId, beforeModuleId, true);
            if (module == null)
            {
                return -1;
            }
            if (!(module is ModuleECAT))
            {
                return -1;
            }

            //获取插入的设备支持的链接口
            string physics = new Ini(descFilePath).ReadString("Device", "Physics", string.Empty);
            var inputPortType = ECATBuilder.EcatUtility.GetInputPortType(physics);
            if (inputPortType != PortType.MII)
            {
                return -1;
            }

            EcatCouplerOperator ecatCouplerOperator = new EcatCouplerOperator(this);
            ModuleECAT afterModuleECAT = null;

            if (beforePort != Port.DEFAULT)
            {
                // Here the port must be in the occupied list, the opposite of AddSlaveNode, since
                // a module must already hang from it to be displaced.
                var portList = ecatCouplerOperator.GetUnavailableSlaveOutputPortList(beforeNodeId, beforeModuleId, PortType.MII, true);
                if(portList.Count == 0)
                {
                    return -1;
                }
                if(!portList.Exists(x => x == beforePort))
                {
                    return -1;
                }

                ModuleInfo moduleInfo = ecatCouplerOperator.GetModuleInfoFromOutputPort(beforeNodeId, beforeModuleId, beforePort, true);
                if(moduleInfo == null)
                {
                    return -1;
                }

                afterModuleECAT = moduleInfo.ModuleBase as ModuleECAT;
                if(afterModuleECAT == null)
                {
                    return -1;
                }
            } 
            else if(beforePort == Port.DEFAULT)
            {               
                //当插入在从站的首端时查找连接
                int firstId = EcatUtility.GetFirstSlaveNodeId();
                // When inserting at the head, the displaced module is the CPU module of the node
                // returned by EcatUtility.GetFirstSlaveNodeId.
                ModuleInfo cpu = new ECATOperator().GetNode(firstId).CpuModule;
                if (cpu == null)
                {
                    return -1;
                }
                afterModuleECAT = cpu.ModuleBase as ModuleECAT;

                if(afterModuleECAT == null)
                {
                    return -1;
                }
            }
        
            int tempId = this.AddNode();
            if (tempId == beforeNodeId)
            {
                throw new Exception();
            }
            NodeInfo Node = this.GetNode(tempId);
            Node.CpuModule.DescFilePath = descFilePath;

            ModuleECAT moduleECAT = Node.CpuModule.ModuleBase as ModuleECAT;
            if (moduleECAT == null)
            {
                throw new Exception();
            }
            else
            {
                // (1) 复制 Esi ini文件
                EcatUtility.CopyTempEsiIni(Node.CpuModule.DescFilePath, Node.CpuModule.CreateTime);


                // (1.5) 自动添加本从站时，设置默认的前级信息
                string copyIniPath = ProjectInfo.ProjectPath + @"\~" + Node.CpuModule.CreateTime + ".ini";

                ESIDbToStruct(ProjectInfo.GetEcatDbPath(copyIniPath), copyIniPath, moduleECAT);

                // Free output ports come from the new device's own physics, and the first one is
                // where the displaced module reattaches.
                var freeOutPutPortList = EcatUtility.GetSlaveOutputPortListByPhysics(PortType.MII, physics);

                #region Add Slave Module

                // The new module takes over the displaced module's upstream link, which puts it in
                // that module's place in the chain.
                moduleECAT.PreviousInfo = afterModuleECAT.PreviousInfo;
                if (freeOutPutPortList.Count > 0)
                {
                    EcatPreviousNodeInfo ecatPreviousInfo = new EcatPreviousNodeInfo()
                    {
                        NodeId = tempId,
                        ModuleId = ModuleInfo.CPU_MOUDLE_ID,
                        IsRightModule = true,
                        Port = freeOutPutPortList[0]
                    };
                    afterModuleECAT.PreviousInfo = ecatPreviousInfo;
                }
                else
                {
                    // With no output port on the new device, the displaced module cannot reattach;
                    // its node and module ids are recovered and handed to RemoveAfterAll.
                    int afterNodeId = -1;
                    int afterModuleId = -1;

                    EcatUtility.GetNodeIdModuleIdFromModuleECAT(afterModuleECAT, out afterNodeId, out afterModuleId);

                    ecatCouplerOperator.RemoveAfterAll(afterNodeId, afterModuleId, true);
                }
                #endregion
            }

            #region Add CPU Module
            bool ret = this.SetModuleBaseInfo(tempId, true, ModuleInfo.CPU_MOUDLE_ID, parameters);
            if (ret == false)
            {
                return -1;
            }
            #endregion

            return tempId;
        }

        /// <summary>
        /// Only raises the observer notification for an MII insertion after targetNodeId; it
        /// changes no node or link.
        /// </summary>
        public override void InsertSlaveNodeEnd(int targetNodeId, int addedNodeId)
        {
            NwEventArgs e = new NwEventArgs(NwEventArgs.Event.ECAT_INSERT_AFTER_COUPLER_MII,targetNodeId,addedNodeId);
            ((INetwork_Subjectcs)this).NotifyObservers_DataChange(e);
        }

        /// <summary>
        /// Returns false for an unknown id. The node's connections are dropped first, then
        /// observers get DeletingStation while the node is still in Nodes. After that its tags are
        /// cleared with module id -1 and the node itself is removed.
        /// </summary>
        public override bool RemoveNode(int nodeId)
        {
            if (!(this.Nodes.Exists(n => n.Id == nodeId)))
            {
                return false;
            }

            this.Connections.RemoveAll(c => c.NodeId == nodeId);

            NwEventArgs e = new NwEventArgs(NwEventArgs.Event.DeletingStation, nodeId);
            ((INetwork_Subjectcs)this).NotifyObservers_DataChange(e);

            //删除参数中该分散式站的相关连接索引值
            TagForIsp.RemoveTag(nodeId,true,-1);

            NodeInfo Node = this.Nodes.Find(n => n.Id == nodeId);
            this.Nodes.Remove(Node);
            return true;
        }

        /// <summary>
        /// The cast is direct, so a node whose NodeBase is not a NodeECAT throws
        /// InvalidCastException; only an unknown id yields null.
        /// </summary>
        public override NodeBase GetNodeBase(int nodeId)
        {
            if (!this.Nodes.Exists(n => n.Id == nodeId))
            {
                return null;
            }

            ECATBuilder.NodeECAT nodeECAT = (ECATBuilder.NodeECAT)this.Nodes.Find(n => n.Id == nodeId).NodeBase;
            return nodeECAT;
        }

        public override bool SetNodeBaseInfo(int nodeId, object[] parameters = null)
        {
            if (!this.Nodes.Exists(n => n.Id == nodeId))
            {
                return false;
            }

            NodeInfo tempNode = this.Nodes.Find(n => n.Id == nodeId);
            // Only the master is changed, with its cycle time set to 2000 µs, that is 2 ms; a
            // slave returns true unchanged.
            if (tempNode.IsMaster)
            {
                NodeECAT Node = tempNode.NodeBase as NodeECAT;
                Node.CycleTimeUs = 2000;
            }

            return true;
        }

        /// <summary>
        /// Assigns the station address of an ECAT module. With null parameters it takes one more
        /// than the highest address across GetAllModuleInfoList(true), or 1001 when Max yields no
        /// value. For example, a highest address of 1005 gives 1006, while 65535 gives 65536 and
        /// returns false. Only the explicit path checks for duplicates, notifies observers and
        /// raises ModifyStationAddressEvent.
        /// </summary>
        public override bool SetModuleBaseInfo(int nodeId, bool isRight, int moduleId, object parameters = null)
        {
            if (!this.Nodes.Exists(n => n.Id == nodeId))
            {
                return false;
            }

            ECATBuilder.ModuleECAT moduleECAT = this.GetModuleBase(nodeId, moduleId, isRight) as ECATBuilder.ModuleECAT;
            if (moduleECAT == null)
            {
                return false;
            }

            List<ModuleInfo> mList = GetAllModuleInfoList(true);

            if (parameters == null)
            {
                uint? maxId = mList.Max(x => (x.ModuleBase as ModuleECAT).StationAddress);
                uint tempAD;
                if (!maxId.HasValue)
                {
                    tempAD = 1001;
                }
                else
                {
                    tempAD = maxId.Value + 1;
                    if (tempAD < 1 || tempAD > UInt16.MaxValue)
                    {
                        return false;
                    }
                }
                moduleECAT.StationAddress = tempAD;
            }
            else
            {
                // (uint) unboxes, so parameters must hold a boxed uint; a boxed int throws
                // InvalidCastException.
                uint tempAD = (uint)parameters;
                if (tempAD < 1 || tempAD > UInt16.MaxValue)
                {
                    return false;
                }
                if (mList.Exists(x => (x.ModuleBase as ModuleECAT).StationAddress == tempAD))
                {
                    return false;
                }
                moduleECAT.StationAddress = tempAD;

                // Observers are notified before the static event is raised.
                NwEventArgs e = new NwEventArgs(NwEventArgs.Event.ECAT_MODIFY_STATION_ADDRESS, nodeId, isRight, moduleId);
                ((INetwork_Subjectcs)this).NotifyObservers_DataChange(e);
                if (ModifyStationAddressEvent != null)
                {
                    ModifyStationAddressEvent.Invoke(this, new CouplerNetworkObserver.ModifyStationAddressEventArgs() { NodeId = nodeId, ModuleId = moduleId, StationAddress = tempAD.ToString() });
                }
            }

            return true;
        }

        /// <summary>
        /// Raises the static AddEbusEvent before notifying observers. InsertAfterModuleNotify uses
        /// the reverse order, and InsertBeforeModuleNotify raises no static event.
        /// </summary>
        public void AddModuleNotify(int nodeId, int moduleId)
        {
            if (AddEbusEvent != null)
            {
                AddEbusEvent.Invoke(this, new CouplerNetworkObserver.AddEbusEventArgs() { NodeId = nodeId, ModuleId = moduleId });
            }
            
            NwEventArgs e = new NwEventArgs(NwEventArgs.Event.ECAT_ADD_COUPLER_EBUS, nodeId, moduleId);
            ((INetwork_Subjectcs)this).NotifyObservers_DataChange(e);
        }

        public void InsertAfterModuleNotify(int insertNodeId, int insertModuleId, int afterModuleId)
        {
            NwEventArgs e = new NwEventArgs(NwEventArgs.Event.ECAT_INSERT_AFTER_COUPLER_EBUS, insertNodeId, insertModuleId, afterModuleId);
            ((INetwork_Subjectcs)this).NotifyObservers_DataChange(e);
            if (InsertAfterEbusEvent != null)
            {
                InsertAfterEbusEvent.Invoke(this, new CouplerNetworkObserver.InsertAfterEbusEventArgs() { NodeId = insertNodeId, SrcModuleId = insertModuleId, DstModuleId = afterModuleId });
            }
        }

        public void InsertBeforeModuleNotify(int insertNodeId, int insertModuleId, int afterModuleId)
        {
            NwEventArgs e = new NwEventArgs(NwEventArgs.Event.ECAT_INSERT_BEFORE_COUPLER_EBUS, insertNodeId, insertModuleId, afterModuleId);
            ((INetwork_Subjectcs)this).NotifyObservers_DataChange(e);
        }

        /// <summary>
        /// Returns false when the node or module is missing. Tags are removed before the module,
        /// and notifications fire only when the removal reports success.
        /// </summary>
        public bool RemoveModuleByModuleId(int nodeId, bool isRight, int moduleId)
        {
            if (!this.Nodes.Exists(n => n.Id == nodeId))
            {
                return false;
            }

            NodeInfo Node = this.Nodes.Find(n => n.Id == nodeId);

            // 检查是否存在此ID
            if (Node.GetModuleFromModuleId(isRight, moduleId) == null)
            {
                return false;
            }

            ECATBuilder.TagForIsp.RemoveTag(nodeId, isRight, moduleId);
            bool ret = Node.RemoveModuleListByModuleId(isRight, moduleId);
            if (ret == true)
            {
                NwEventArgs e = new NwEventArgs(NwEventArgs.Event.ECAT_REMOVE_COUPLER_EBUS, nodeId, moduleId, isRight);
                ((INetwork_Subjectcs)this).NotifyObservers_DataChange(e);
                if (RemoveEbusEvent != null)
                {
                    RemoveEbusEvent.Invoke(this, new CouplerNetworkObserver.RemoveEbusEventArgs() { NodeId = nodeId, ModuleId = moduleId });
                }
            }
            return ret;
        }

        #endregion

        /// <summary>
        /// Copies the device physics, product code and revision number, and the vendor id and name,
        /// from the ESI ini copy into the module. Missing Device keys fall back to an empty string
        /// or 0, and integers are read as int and then cast to uint.
        /// </summary>
        public static void ESIDbToStruct(string dbPath, string iniPath, ModuleECAT moduleECAT)
        {
            var ini = (new Ini(iniPath));

            #region Device
            moduleECAT.Device.Physics = ini.ReadString("Device", "Physics", string.Empty);
            moduleECAT.Device.ProductCode = (uint)ini.ReadInteger("Device", "ProductCode", 0);
            moduleECAT.Device.RevisionNo = (uint)ini.ReadInteger("Device", "RevisionNo", 0);
            #endregion

            #region Vendor
            moduleECAT.Vendor.Id = (uint)ini.ReadInteger("Vendor", "Id", -1);
            moduleECAT.Vendor.Name = ini.ReadString("Vendor", "Name", "");
            #endregion
        }

        #region 构造函数
        public ECATOperator()
            : base(false)
        {

        }
        #endregion
    }
}
