using System;

namespace EIPBuilder.NetworkNode
{
    public class NwEventArgs
    {
        /// <summary>
        /// New members must go at the end; values are numbered from 0 in order, so inserting one
        /// shifts every later value.
        /// </summary>
        public enum Event
        {
            DeletingStation = 0,
            DeletingNetwork,
            DeletingConnection,

            AddStation,
            AddNetwork,
            AddConnection,

            ModifyIPAddr,
            ModifyModuleName,
            ModifyNetworkName,
            ModifyStationRemark,
            MoveStation,
            ChangeDescFilePath,
            ECAT_ADD_COUPLER_EBUS,
            ECAT_INSERT_AFTER_COUPLER_MII,
            ECAT_INSERT_AFTER_COUPLER_EBUS,
            ECAT_INSERT_BEFORE_COUPLER_EBUS,
            ECAT_REMOVE_COUPLER_EBUS,
            ECAT_MODIFY_STATION_ADDRESS,
        };

        /// <summary>
        /// obj is the item acted on; newValue and oldValue hold the change and may be unused by
        /// some events.
        /// </summary>
        public NwEventArgs(Event eventType, int nodeId, object obj = null, object newValue = null, object oldValue = null)
        {
            EventType = eventType;
            NodeId = nodeId;
            Object = obj;
            NewValue = newValue;
            OldValue = oldValue;
        }
        public Event EventType { get; set; }        //  event type
        public int NodeId { get; set; }             //  node ID of the network node, ex: the station-id the station operated
        public Object Object { get; set; }          //  a pre-object operated
        public Object NewValue { get; set; }        //  new value of the pre-object
        public Object OldValue { get; set; }        //  original value of the pre-object

    }
}
