namespace ECATBuilder.Communication
{
    /// <summary>
    /// A module the PLC found in one slot of a modular (MDP) slave; ModuleIdent 0 is an empty slot.
    /// </summary>
    public class Module
    {
        public uint ModuleIdent { get; set; }
        public int SlotIndex { get; set; }
    }
}
