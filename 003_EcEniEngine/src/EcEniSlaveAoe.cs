/*
 * Wraps one slave's AoE mailbox configuration for editing: init commands, NetId and the AoE
 * feature flag. Create builds the wrapper and flags the slave when its Information mailbox has an
 * AoE entry. Read fills InitCmds and Settings from the Dependency side of the slave configuration.
 * The write methods change the Information side, then call _slave.Device.UpdateDependencies. Each
 * InitCmd keeps the Information object it was read from in InfoCommand, and the edit, move and
 * remove methods find their target through it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using EcResources;

namespace EcEniEngine
{
    public class EcEniSlaveAoe
    {
        /// <summary>
        /// Exposes the init command list through EcListHelper.IItemList by index and count, without
        /// copying it.
        /// </summary>
        public class ItemListInitCmd : EcListHelper.IItemList
        {
            readonly ReadOnlyCollection<InitCmd> _list;
            public ItemListInitCmd(ReadOnlyCollection<InitCmd> list)
            {
                // Throws ArgumentNullException when the assertion reports that the list is
                // missing.
                if (Logger.InternalError.AssertListArgument(list, "EcEniSlaveAoe.ItemListInitCmd: list is null!")) throw new ArgumentNullException("list");
                _list = list;
            }

            public EcListHelper.IItem Get(int idx)
            {
                return _list[idx];
            }

            public int Size()
            {
                return _list.Count;
            }
        }

        /// <summary>
        /// AoE init command, plus a Fixed flag and a link back to the configuration entry it came
        /// from.
        /// </summary>
        public class InitCmd : EcEniSlaveInitCmd
        {
            /// <summary>
            /// Only real slaves can have fixed Init commands.
            /// </summary>
            public bool Fixed { get; set; }

            /// <summary>
            /// When the Init command has been read from the configuration, this is an EcInfoAoEInitCommand information object.
            /// </summary>
            public object InfoCommand { get; set; }

            public override string ToListItem()
            {
                // An empty or null Comment falls back to the base list text.
                return string.IsNullOrEmpty(Comment) ? base.ToListItem() : Comment;
            }

            public override int ToHashItem()
            {
                // Joins the base hash number and Fixed as text and hashes the string; a base hash
                // of 42 with Fixed true hashes "42True".
                var hash = "";
                hash += base.ToHashItem();
                hash += Fixed.ToString();
                return hash.GetHashCode();
            }
        }

        /// <summary>
        /// The updatable AOE ENI settings
        /// </summary>
        public class AoeSettings
        {
            /// <summary>
            /// Slave AoE netId. Only valid for the slave if UserdefinedNetId is true.
            /// </summary>
            public byte[] NetId { get; set; }

            /// <summary>
            /// User defined NetId flag of the slave.
            /// </summary>
            public bool UserdefinedNetId { get; set; }
        }

        readonly EcEniSlave _slave;

        /// <summary>
        /// A setup copy of all AoE Settings from this slave
        /// </summary>
        public AoeSettings Settings { get; private set; }
        public ReadOnlyCollection<InitCmd> InitCmds { get; set; }

        private EcEniSlaveAoe(EcEniSlave slave)
        {
            this._slave = slave;
            var list = new List<InitCmd>();
            // Starts with an empty list, so InitCmds is never null before Read runs.
            InitCmds = list.AsReadOnly();
            Settings = new AoeSettings();
        }

        /// <summary>
        /// Returns null instead of throwing when the assertion reports a null slave.
        /// </summary>
        public static EcEniSlaveAoe Create(EcEniSlave slave)
        {
            if (Logger.InternalError.AssertArgument(slave != null, "EcSlaveAoe: slave is null!")) return null;

            var ret = new EcEniSlaveAoe(slave);
            // Without an AoE entry in the Information mailbox, the wrapper is still returned, but
            // the slave does not get the EAoe feature.
            if (slave.SlaveConfig.Information.Mailbox == null) return ret;
            if (slave.SlaveConfig.Information.Mailbox.AoE == null) return ret;

            slave.Features.Add(EcEniSlave.EFeature.EAoe);
            return ret;
        }

        public void Read()
        {
            // When the Dependency side has no init command list, InitCmds keeps its previous
            // value.
            if (_slave.SlaveConfig.Dependency.Mailbox.AoE.AoEInitCommands != null)
            {
                var list = new List<InitCmd>();
                foreach (var dependencyInit in _slave.SlaveConfig.Dependency.Mailbox.AoE.AoEInitCommands)
                {
                    // Entries without Information are skipped, so InitCmds can hold fewer items
                    // than the dependency list.
                    if (dependencyInit.Information == null) continue;
                    var infoInit = dependencyInit.Information;
                    var initcmd = new InitCmd()
                    {
                        Data = infoInit.Data,
                        Comment = infoInit.Comment,
                        Fixed = infoInit.Fixed,
                        InfoCommand = infoInit,
                    };
                    foreach (var t in infoInit.Transition)
                    {
                        // Each transition value is cast across enum types, so the numeric values
                        // of both enums must match.
                        initcmd.Transition.Add((EcEniSlaveInitCmd.ETransition)t);
                    }
                    list.Add(initcmd);
                }
                InitCmds = list.AsReadOnly();
            }

            Settings.NetId = _slave.SlaveConfig.Dependency.Mailbox.AoE.NetId;
            Settings.UserdefinedNetId = _slave.SlaveConfig.Dependency.Mailbox.AoE.UserdefinedNetId;
            // Without a user-defined NetId, the stored value is replaced by a default derived from
            // the slave's physical address.
            if (!Settings.UserdefinedNetId)
            {
                Settings.NetId = EcAoEHelper.GenerateDefaultNetId(_slave.SlaveConfig.Information.Configuration.Settings.PhysAddr);
            }
        }

        public bool Write(AoeSettings aoe)
        {
            // Stores the NetId only when it is user-defined and clears it otherwise, matching
            // Read's regeneration of the default.
            _slave.SlaveConfig.Dependency.Mailbox.AoE.NetId = aoe.UserdefinedNetId ? aoe.NetId : null;
            _slave.SlaveConfig.Dependency.Mailbox.AoE.UserdefinedNetId = aoe.UserdefinedNetId;
            _slave.Device.UpdateDependencies();
            return true;
        }

        #region AddInitCmd

        public bool AddInitCmd(InitCmd initCmd)
        {
            // New commands go to the Information list; a null list means the slave has no AoE init
            // command list, so nothing is added.
            var list = _slave.SlaveConfig.Information.Mailbox.AoE.AoEInitCommands;
            if (list == null) return false;

            var info = new EcInfoAoEInitCommand
            {
                Fixed = initCmd.Fixed,
                Data = initCmd.Data,
                Comment = initCmd.Comment,
            };
            foreach (var t in initCmd.Transition)
            {
                info.Transition.Add((EcTransitionType)t);
            }
            list.Add(info);
            _slave.Device.UpdateDependencies();
            return true;
        }

        public bool EditInitCmd(InitCmd initCmd)
        {
            // Works only on commands read from the configuration; one built without InfoCommand
            // returns false.
            var info = initCmd.InfoCommand as EcInfoAoEInitCommand;
            if (info == null) return false;
            info.Fixed = initCmd.Fixed;
            info.Comment = initCmd.Comment;
            info.Data = initCmd.Data;
            // Transitions are rebuilt from scratch so removed ones do not linger.
            info.Transition.Clear();
            foreach (var t in initCmd.Transition)
            {
                info.Transition.Add((EcTransitionType)t);
            }
            _slave.Device.UpdateDependencies();
            return true;
        }

        public bool CanMoveInitCmd(InitCmd initCmd, int step)
        {
            var list = _slave.SlaveConfig.Information.Mailbox.AoE.AoEInitCommands;
            if (list == null) return false;
            if (initCmd.InfoCommand == null) return false;
            var info = initCmd.InfoCommand as EcInfoAoEInitCommand;
            if (info == null) return false;
            var idx = list.IndexOf(info);
            if (idx == -1) return false;
            // The target index must lie within the list, and the neighbour being swapped with must
            // not be Fixed. With three entries, idx 2 and step 1 gives 3, which is out of range,
            // so the result is false.
            if (idx + step >= 0 && idx + step < list.Count)
            {
                var move = list[idx + step];
                return !move.Fixed;
            }

            return false;
        }

        public bool MoveInitCmd(InitCmd initCmd, int step)
        {
            var list = _slave.SlaveConfig.Information.Mailbox.AoE.AoEInitCommands;
            if (list == null) return false;
            if (initCmd.InfoCommand == null) return false;
            var info = initCmd.InfoCommand as EcInfoAoEInitCommand;
            if (info == null) return false;
            var idx = list.IndexOf(info);
            if (idx == -1) return false;
            // Swaps the entry with the one at idx + step. That index must be in range, which
            // CanMoveInitCmd checks.
            var moveItem = list[idx];
            list[idx] = list[idx + step];
            list[idx + step] = moveItem;
            _slave.Device.UpdateDependencies();
            return true;
        }

        public bool RemoveInitCmd(InitCmd initCmd)
        {
            var info = initCmd.InfoCommand as EcInfoAoEInitCommand;
            if (info == null) return false;
            // Removal matches the exact Information object, so only the entry this command was
            // read from is removed.
            if (_slave.SlaveConfig.Information.Mailbox.AoE.AoEInitCommands.Remove(info))
            {
                _slave.Device.UpdateDependencies();
                return true;
            }
            return false;
        }

        /// <summary>
        /// True when no Information entry has the same Comment and Fixed value, meaning the command
        /// exists only on the generated Dependency side.
        /// </summary>
        public bool IsGeneratedOnlyInitCmd(InitCmd initCmd)
        {
            var list = _slave.SlaveConfig.Information.Mailbox.AoE.AoEInitCommands;
            if (list == null) return false;
            return !list.Any(i => i.Comment == initCmd.Comment && i.Fixed == initCmd.Fixed);
        }

        #endregion AddInitCmd
    }
}
