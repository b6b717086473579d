using System;
using System.Collections.Generic;
using System.Linq;

namespace EcEniEngine
{
    /// <summary>
    /// What the CoE, SoE, AoE and register init commands of a slave share: the state transitions
    /// they run in, their data and a comment.
    /// </summary>
    public class EcEniSlaveInitCmd : EcListHelper.IItem
    {
        /// <summary>The state transitions; same numbers as EcTransitionType.</summary>
        public enum ETransition
        {
            None = 0,
            EIp = EcTransitionType.EIp,
            EPs = EcTransitionType.EPs,
            EPi = EcTransitionType.EPi,
            ESp = EcTransitionType.ESp,
            ESo = EcTransitionType.ESo,
            ESi = EcTransitionType.ESi,
            EOs = EcTransitionType.EOs,
            EOp = EcTransitionType.EOp,
            EOi = EcTransitionType.EOi,
            EIb = EcTransitionType.EIb,
            EBi = EcTransitionType.EBi,
            EIi = EcTransitionType.EIi,
            EPp = EcTransitionType.EPp,
            ESs = EcTransitionType.ESs
        }

        public static class ETransitionHelper
        {
            /// <summary>The transition of a two-letter name ("PS", "ip"...); None for any other text.</summary>
            public static ETransition Parse(string name)
            {
                var transition = EcTransitionTypeHelper.Parse(name);
                return transition.HasValue ? (ETransition)transition.Value : ETransition.None;
            }

            public static string GetName(ETransition transition)
            {
                return transition == ETransition.None ? "" : EcTransitionTypeHelper.GetName((EcTransitionType)transition);
            }
        }

        public EcEniSlaveInitCmd()
        {
            Transition = new List<ETransition>();
        }

        public List<ETransition> Transition { get; private set; }
        public byte[] Data { get; set; }
        public string Comment { get; set; }

        /// <summary>The text of the command in a list: its transitions, e.g. "PS, SO".</summary>
        public virtual string ToListItem()
        {
            return string.Join(", ", Transition.Select(ETransitionHelper.GetName));
        }

        /// <summary>A hash of the command's content, to see whether it was changed.</summary>
        public virtual int ToHashItem()
        {
            var text = string.Join(";", Transition) + "|" + Comment + "|" + (Data == null ? "" : BitConverter.ToString(Data));
            return text.GetHashCode();
        }
    }
}
