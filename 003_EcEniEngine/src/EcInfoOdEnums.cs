namespace EcEniEngine
{
    /// <summary>
    /// Access of an OD object or sub item (ESI Flags/Access: ro, rw, wo)
    /// </summary>
    public enum EcInfoOdAccessFlags
    {
        ERo = 0,
        ERw,
        EWo
    }

    /// <summary>
    /// States in which an access is allowed (ESI Flags/Access@ReadRestrictions, @WriteRestrictions)
    /// </summary>
    public enum EcInfoOdAccessRestrictions
    {
        ENoRestrictions = 0,
        EPreOp,
        ESafeOp,
        EOp,
        EPreOpSafeOp,
        EPreOpOp,
        ESafeOpOp
    }

    /// <summary>
    /// Category of an OD object (ESI Flags/Category: m, o, c)
    /// </summary>
    public enum EcInfoOdCategory
    {
        EMandatory = 0,
        EOptional,
        EConditional
    }

    /// <summary>
    /// PDO mappability of an OD object (ESI Flags/PdoMapping: R, T, TR)
    /// </summary>
    public enum EcInfoOdPdoMapping
    {
        ENone = 0,
        ERxPdo,
        ETxPdo,
        ETxOrRxPdo
    }

    /// <summary>
    /// Device profile number (ESI Profile/ProfileNo)
    /// </summary>
    public enum EcInfoProfileId
    {
        ENoProfile = 0,
        ECia402,
        EMdp5001
    }
}
