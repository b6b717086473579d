/*
 * Describes where an EtherCAT slave is attached upstream: node, module, side and output port,
 * stored by ECATOperator in each slave's ModuleECAT.PreviousInfo.
 */
using System;
using ECATBuilder;

namespace EIPBuilder.NetworkNode
{
    [Serializable]
    public class EcatPreviousNodeInfo
    {
        public int NodeId { get; set; }

        /// <summary>
        /// 前级模块ID
        /// </summary>
        public int ModuleId { get; set; }

        /// <summary>
        /// 所在模块为前级模块右侧连接
        /// </summary>
        public bool IsRightModule { get; set; }

        /// <summary>
        /// 所连接的前级模块的端口
        /// </summary>
        public Port Port { get; set; }
    }
}
