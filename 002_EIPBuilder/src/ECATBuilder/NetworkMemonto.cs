/*
 * Records undo/redo snapshots of the network editor through a Memonto<NetworkState>. Push combines
 * the given network and ids with the current global IO mapping and slave tab settings, then stores
 * a copy. Undo and Redo return copies too, so the live network and the history share no node, line
 * or connection objects. Observers, however, stays shared.
 */
using System;
using EIPBuilder.NetworkNode;
using Delta.General.IO;

namespace ECATBuilder
{
    public class NetworkMemonto
    {
        private Memonto<NetworkState> _memento;
        public NetworkMemonto()
        {
            this._memento = new Memonto<NetworkState>();
        }

        /// <summary>
        /// 每個Network畫面上的改變要放入此方法記錄
        /// </summary>
        /// <param name="network"></param>
        /// <param name="nodeId"></param>
        /// <param name="moduleId"></param>
        /// <param name="isRight"></param>
        /// <param name="isBefore"></param>
        public void Push(Network network, int nodeId, int moduleId, bool isRight, bool isBefore = false)
        {
            // With isBefore set, IsNeedToPush may skip this snapshot or replace the top one;
            // otherwise every call adds an entry.
            if (isBefore)
            {
                if (!IsNeedToPush(EcatUtility.SlaveSettingTabState))
                {
                    return;
                }
            }

            NetworkState state = new NetworkState();
            state.Network = network;
            state.NodeId = nodeId;
            state.ModuleId = moduleId;
            state.IsRight = isRight;
            state.IoMappingDic = TagForIsp.IoMappingDic;
            state.SlaveSettingTabState = EcatUtility.SlaveSettingTabState;
            this._memento.Push(this.SetState(state));
        }

        /// <summary>
        /// True on an empty history. False when the tab has no INI path, or when path and INI text
        /// both match the top snapshot. In the remaining case the top snapshot is popped so the new
        /// one replaces it, so even a bare call changes the history.
        /// </summary>
        public bool IsNeedToPush(SlaveSettingTabState state)
        {

            if (this._memento.IsUndoStackEmpty())
            {
                return true;
            }

            NetworkState dassState = this._memento.Peek();

            if (string.IsNullOrWhiteSpace(state.DeviceIniPath))
            {
                return false;
            }

            if (string.Equals(state.DeviceIniPath, dassState.SlaveSettingTabState.DeviceIniPath)
                && string.Equals(state.DeviceIni, dassState.SlaveSettingTabState.DeviceIni))
            {
                return false;
            }
            else
            {
                this._memento.Pop();
                return true;
            }
        }

        /// <summary>
        /// Only the network, ids and IsRight come from the argument; IO mapping and tab state are
        /// read again from the globals.
        /// </summary>
        public void Push(NetworkState network)
        {
            this.Push(network.Network, network.NodeId, network.ModuleId, network.IsRight);
        }

        /// <summary>
        /// Returns null when no undo is possible, because SetState passes null through.
        /// </summary>
        public NetworkState Undo()
        {
            NetworkState state = this._memento.Undo();

            return this.SetState(state);
        }

        public NetworkState Redo()
        {
            NetworkState state = this._memento.Redo();

            return this.SetState(state);
        }

        public void RegisterNotifyChangeEvent(Action<EventArgs> notify)
        {
            this._memento.ChangedNofity += notify;
        }
        public void Clear()
        {
            this._memento.Clear();
        }
        public void UnRegisterNotifyChangeEvent(Action<EventArgs> notify)
        {
            this._memento.ChangedNofity -= notify;
        }

        /// <summary>
        /// Nodes, lines, connections, IO mapping and tab state are deep-cloned. Observers is shared
        /// by reference, and the two auto id counters are copied so that new ids continue from the
        /// saved values.
        /// </summary>
        private NetworkState SetState(NetworkState networkState)
        {
            if (networkState == null)
            {
                return null;
            }

            NetworkState result = new NetworkState();
            result.IsRight = networkState.IsRight;
            result.ModuleId = networkState.ModuleId;
            result.NodeId = networkState.NodeId;
            result.Network = new Network();
            result.Network.Nodes = DeepCloner.DeepClone(networkState.Network.Nodes);
            result.Network.Lines = DeepCloner.DeepClone(networkState.Network.Lines);
            result.Network.Connections = DeepCloner.DeepClone(networkState.Network.Connections);
            result.Network.Observers = networkState.Network.Observers;
            result.Network._autoNodeId = networkState.Network._autoNodeId;
            result.Network._autoLineId = networkState.Network._autoLineId;
            result.IoMappingDic = DeepCloner.DeepClone(networkState.IoMappingDic);
            result.SlaveSettingTabState = DeepCloner.DeepClone(networkState.SlaveSettingTabState);

            return result;
        }
        
        public bool IsUndoRedoStackEmpty()
        {
            if (this._memento.IsUndoStackEmpty() && this._memento.IsRedoStackEmpty())
            {
                return true;
            }

            return false;
        }
    }
}
