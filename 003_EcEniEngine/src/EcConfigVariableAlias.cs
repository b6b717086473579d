/*
 * Plain data holder with no logic, naming a process variable by PDO index, entry index and
 * subindex, data type text, bit offset and size, plus the flags IsOutput and IsRelativeOffset;
 * nothing here validates or serializes it.
 */
namespace EcEniEngine
{
    internal class EcConfigVariableAlias
    {
        public uint PdoIndex
        {
            get; set;
        }

        public uint PdoEntryIndex
        {
            get; set;
        }

        public uint PdoEntrySubIndex
        {
            get; set;
        }

        public string DataType
        {
            get; set;
        }

        public uint BitOffset
        {
            get; set;
        }

        public uint BitSize
        {
            get; set;
        }

        public string Name
        {
            get; set;
        }

        public bool IsOutput
        {
            get; set;
        }

        public bool IsRelativeOffset
        {
            get;set;
        }
    }
}
