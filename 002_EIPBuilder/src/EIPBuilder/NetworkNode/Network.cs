/*
 * Keeps the network model as lists of nodes, lines and connections, and exposes a process-wide
 * Network through Instance. The parameterless constructor registers itself as that shared instance
 * and creates the observer list. The bool constructor builds a standalone copy with neither, and
 * TempInstance hands out such a copy on every access. ConnectionInfo ties a line to a node,
 * module, slot and port.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace EIPBuilder.NetworkNode
{
    public class Network
    {
        #region L.U.T.
        public List<NodeInfo> Nodes
        {
            get;
            set;
        }
        public List<LineInfo> Lines
        {
            get;
            set;
        }

        public List<ConnectionInfo> Connections
        {
            get;
            set;
        }

        public bool IsDisableAllStation { get; set; }
        #endregion

        #region 构造函数
        public Network()
        {
            this.Nodes = new List<NodeInfo>();
            this.Lines = new List<LineInfo>();
            this.Connections = new List<ConnectionInfo>();

            // Each parameterless construction replaces the shared instance, so Instance returns
            // the last one built.
            objInstance = this;

            this.Observers = new List<INetwork_Observer>();
        }
        
        public Network(bool TempInstance)
        {
            this.Nodes = new List<NodeInfo>();
            this.Lines = new List<LineInfo>();
            this.Connections = new List<ConnectionInfo>();
        }
        #endregion

        #region L.T.O.

        #region 变量
        private static Network objInstance;
        public List<INetwork_Observer> Observers;
        #endregion
        #region 方法
        public static Network Instance
        {
            get
            {
                // Built on first access only if no parameterless constructor has run before.
                if (objInstance == null) objInstance = new Network(); 

                return objInstance;
            }
        }
        public static Network TempInstance
        {
            get
            {
                // Returns a new object on every get, so two reads never share state.
                return new Network(true);
            }
        }
        #endregion

        #endregion

        #region L.M.V.

        /// <summary>
        /// These are public fields, so any holder of the Network can read or change the counters.
        /// </summary>
        public int _autoNodeId = -1;
        public int _autoLineId = -1;

        #endregion

    }

    [Serializable]
    public class ConnectionInfo
    {
        #region L.U.T.

        public int LineId { get; set; }
        public int NodeId { get; set; }				//在哪一个站点
        public ModuleType ModuleType { get; set; }	//左模块或有模块
        public int PortIdx { get; set; }			//在模块的哪一个Port
        public bool IsRightModule { get; set; }		//属于哪一个模块
        public int SlotIdx { get; set; }			//在哪一个插槽
        public UInt32 PortIPAddr { get; set;}

        /// <summary>
        /// Every index starts at -1 and the module type at UNUSED, so a fresh connection refers to
        /// no line, node, port or slot.
        /// </summary>
        public ConnectionInfo()
        {
            this.LineId = -1;
            this.NodeId = -1;
            this.ModuleType = NetworkNode.ModuleType.UNUSED;
            this.PortIdx = -1;
            this.IsRightModule = false;
            this.SlotIdx = -1;
            this.PortIPAddr = 0;
        }
        #endregion
    }

    [Serializable]
    public class LineInfo
    {
        #region L.U.T.
        public bool IsEnable{ get; set; }
        public int Id { get; set; }
        public int Color { get; set; }      // 此Id其实是配置文件用于保存Color用的，不是plc编号
        public int Protocol { get; set; }   // 通信协议类型
        public string Name { get; set; }
        #endregion
        #region 构造函数
        public LineInfo()
        {
        }
        #endregion
    }
}
