/*
 * Declares serializable enums that name fixed value sets for access, PDO mapping and direction,
 * port types and transitions, with no logic or shared state.
 */
namespace Delta.ESIPaser
{
    using System;

    [Serializable]
    public enum Access
    {
        Ro,
        Rw,
        Wo
    }

    [Serializable]
    public enum PdoMapping
    {
        None,
        TxPdo,
        RxPdo,
        TxOrRxPdo
    }

    /// <summary>
    /// Ordinals differ from PdoMapping, where TxPdo is 1 but here it is 0, so convert between the
    /// two by name, not by integer cast.
    /// </summary>
    [Serializable]
    public enum PdoType
    {
        TxPdo,
        RxPdo
    }

    [Serializable]
    public enum PortType
    {
        MII,
        EBUS,
        NONE
    }

    [Serializable]
    public enum Trans
    {
        IP,
        PS,
        SO,
        SP,
        OS
    }
}
