/*
 * Holds the record kept for each module of a node: identity, placement, description-file path,
 * creation timestamp and the protocol-specific ModuleBase object. SetModuleBaseInstance picks the
 * ModuleBase subtype from the protocol. The constructor stamps each instance with a millisecond
 * timestamp, which ECATOperator uses to name the module's ini copy.
 */
using System;
using System.Windows.Forms;
using System.Xml.Serialization;
using ECATBuilder;
using EIPBuilder.Utility;

namespace EIPBuilder.NetworkNode
{
    /// <summary>
    /// 模块信息类
    /// </summary>
    [Serializable]
	public class ModuleInfo
	{
		#region L.S.V.
        /// <summary>
        /// -1 identifies a node's CPU module wherever a module id is passed, as in ECATOperator's
        /// previous-node links and station addressing.
        /// </summary>
        public static readonly int CPU_MOUDLE_ID = -1;
		#endregion

        #region L.U.T.
        public int Id { get; set; }
		public ModuleType Type { get; set; }
		public int IndexOfNode { get; set; }
		public string DeltaModuleId { get; set; }
        public string CommModuleId { get; set; }
		public bool IsConnect { get; set; }
        public bool IsEnable { get; set; }
		public string Name { get; set; }
		public string DescFilePath { get; set; }
        public string CreateTime { get; set; }
		public int Rack { get; set; }
		public int Slot { get; set; }
		public int SynchId { get; set; }	//插入模块时使用,用来决定此模块前几个模块ID(即Distance));插入删除完成后(IndexOfNode改变时)初始化
        public NodeProtocol Protocol { get; set; }
        public ModuleBase ModuleBase { get; set; }

		private int _portNum;           // Ebus模块可用端口数量
		/// <summary>
		/// Negative values are clamped, so setting -3 stores 0.
		/// </summary>
		public int PortNum
		{
			get
			{
				return _portNum;
			}
			set
			{
				if (value < 0)
				{
					_portNum = 0;
					return;
				}

				_portNum = value;
			}
		}
        #endregion

        #region 方法
        /// <summary>
        /// 供模块工厂调用
        /// </summary>
        /// <param name="protocol">协议类型</param>
        public void SetModuleBaseInstance(NodeProtocol protocol)
        {
            this.Protocol = protocol;
            // EIP leaves ModuleBase as it was, which is null on a fresh instance; BASE and unknown
            // protocols get a plain ModuleBase.
            switch (protocol)
            {
                case NodeProtocol.BASE:
                    this.ModuleBase = new ModuleBase();
                    break;
                case NodeProtocol.ECAT:
                    this.ModuleBase = new ModuleECAT();
                    break;
                case NodeProtocol.EIP:
                    break;
                default:
                    this.ModuleBase = new ModuleBase();
                    break;
            }
        }
        #endregion
        #region 构造函数
        public ModuleInfo()
        {
            this.IsEnable = true;
            System.Threading.Thread.Sleep(1);
            // ECATOperator builds the temporary ini path ~<CreateTime>.ini from this 17-digit
            // value.
            this.CreateTime = DateTime.Now.ToString("yyyyMMddHHmmssfff");
            this.SynchId = -1;
        }
        #endregion
	}

    /// <summary>
    /// 线上编辑等标志
    /// </summary>
    public class OnlineEdit
    {
        public bool onlineEdit { get; set; }
        public byte index { get; set; }
    }

}
