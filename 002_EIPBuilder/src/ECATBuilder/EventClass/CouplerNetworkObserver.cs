/*
 * Defines the EventArgs types that carry E-Bus changes. Each one names the node and the module
 * concerned. The insert event carries two module ids instead of one, and the station-address event
 * also carries the new address as text.
 */
using System;

namespace ECATBuilder.EventClass
{
    /// <summary>
    /// Event data of the E-Bus changes ECATOperator reports to the coupler diagram.
    /// </summary>
    public class CouplerNetworkObserver
    {
        public class AddEbusEventArgs : EventArgs
        {
            public int NodeId { get; set; }
            public int ModuleId { get; set; }
        }

        /// <summary>
        /// SrcModuleId and DstModuleId are both module ids within the node given by NodeId.
        /// </summary>
        public class InsertAfterEbusEventArgs : EventArgs
        {
            public int NodeId { get; set; }
            public int SrcModuleId { get; set; }
            public int DstModuleId { get; set; }
        }

        public class RemoveEbusEventArgs : EventArgs
        {
            public int NodeId { get; set; }
            public int ModuleId { get; set; }
        }

        public class ModifyStationAddressEventArgs : EventArgs
        {
            public int NodeId { get; set; }
            public int ModuleId { get; set; }
            public string StationAddress { get; set; }
        }
    }
}
