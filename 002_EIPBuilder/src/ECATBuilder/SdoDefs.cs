/*
 * Internal enums for a two-value access level and for the kinds of field in an init-command entry.
 */
namespace ECATBuilder
{
    internal enum Access
    {
        Ro,
        Rw
    }

    internal enum InitCmd
    {
        SecName,
        Symbol,
        Trans,
        Index,
        SubIdx,
        Type,
        Data,
        MyNative,
        Ccs,
        Comment,
        CA
    }
}
