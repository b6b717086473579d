/*
 * Public setting enums: seven comparison kinds for a check, add-or-edit modes for init and PDO
 * settings, and a port choice with a default.
 */
namespace ECATBuilder
{
    public enum CheckType
    {
        ENone,
        EEq,
        EEqOrG,
        ELwEq,
        ELwEqHwEqOrG,
        EHwEq,
        EHwEqLwEqOrG
    }

    public enum InitSettingMode
    {
        Add,
        Edit
    }

    public enum PdoSettingMode
    {
        Add,
        Edit
    }

    public enum Port
    {
        DEFAULT,
        A,
        B,
        C,
        D
    }
}
