/*
 * Converts the OD flag enums to and from their short XML text forms with extension methods. Each
 * GetName maps an enum value to its token, and each Parse maps a token back. Parse ignores the
 * value it is called on, which only selects the overload, and returns a fallback member for text
 * it does not know. Only PdoMapping parsing ignores case and accepts two spellings for the
 * combined mapping.
 */
using System;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace EcEniEngine
{
  public static class EcInfoOdFlagsHelper
  {
    public static string GetName(this EcInfoOdAccessFlags input)
    {
      switch (input)
      {
        case EcInfoOdAccessFlags.EWo:
          return "wo";
        case EcInfoOdAccessFlags.ERw:
          return "rw";
        case EcInfoOdAccessFlags.ERo:
          return "ro";
        default:
          // An undefined enum value gives "??", which Parse would read back as ERo.
          return "??";
      }
    }

    public static EcInfoOdAccessFlags Parse(this EcInfoOdAccessFlags input, string value)
    {
      switch (value)
      {
        case "wo":
          return EcInfoOdAccessFlags.EWo;
        case "rw":
          return EcInfoOdAccessFlags.ERw;
        default:
          // Any other text, including null or different casing such as "RW", becomes read-only.
          return EcInfoOdAccessFlags.ERo;
      }
    }

    public static string GetName(this EcInfoOdCategory input)
    {
      switch (input)
      {
        case EcInfoOdCategory.EConditional:
          return "c";
        case EcInfoOdCategory.EMandatory:
          return "m";
        case EcInfoOdCategory.EOptional:
          return "o";
        default:
          return "??";
      }
    }

    public static EcInfoOdCategory Parse(this EcInfoOdCategory input, string value)
    {
      switch (value)
      {
        case "c":
          return EcInfoOdCategory.EConditional;
        case "m":
          return EcInfoOdCategory.EMandatory;
        default:
          // Unknown or null text becomes optional, e.g. "M" since the match is case-sensitive.
          return EcInfoOdCategory.EOptional;
      }
    }

    public static string GetName(this EcInfoOdPdoMapping input)
    {
      switch (input)
      {
        case EcInfoOdPdoMapping.ETxOrRxPdo:
          return "tr";
        case EcInfoOdPdoMapping.ERxPdo:
          return "r";
        case EcInfoOdPdoMapping.ETxPdo:
          return "t";
        default:
          // ENone and undefined values both give an empty string.
          return "";
      }
    }

    public static EcInfoOdPdoMapping Parse(this EcInfoOdPdoMapping input, string value)
    {
      if (value == null)
        return EcInfoOdPdoMapping.ENone;

      // Lower-casing makes "TR", "Rt" and "tr" all map to ETxOrRxPdo; a null value was handled
      // above so ToLower is never called on it.
      switch (value.ToLower())
      {
        case "tr":
          return EcInfoOdPdoMapping.ETxOrRxPdo;
        case "rt":
          return EcInfoOdPdoMapping.ETxOrRxPdo;
        case "r":
          return EcInfoOdPdoMapping.ERxPdo;
        case "t":
          return EcInfoOdPdoMapping.ETxPdo;
        default:
          return EcInfoOdPdoMapping.ENone;
      }
    }

    public static string GetName(this EcInfoOdAccessRestrictions input)
    {
      switch (input)
      {
        case EcInfoOdAccessRestrictions.EPreOp:
          return "PreOP";
        case EcInfoOdAccessRestrictions.EPreOpSafeOp:
          return "PreOP_SafeOP";
        case EcInfoOdAccessRestrictions.EPreOpOp:
          return "PreOP_OP";
        case EcInfoOdAccessRestrictions.ESafeOp:
          return "SafeOP";
        case EcInfoOdAccessRestrictions.ESafeOpOp:
          return "SafeOP_OP";
        case EcInfoOdAccessRestrictions.EOp:
          return "OP";
        default:
          // "No Restrictions" is not a Parse token, but Parse's fallback returns ENoRestrictions
          // anyway, so the value still round-trips.
          return "No Restrictions";
      }
    }

    public static EcInfoOdAccessRestrictions Parse(this EcInfoOdAccessRestrictions input, string value)
    {
      // Matching is case-sensitive: "preop" falls through to ENoRestrictions.
      switch (value)
      {
        case "PreOP":
          return EcInfoOdAccessRestrictions.EPreOp;
        case "PreOP_SafeOP":
          return EcInfoOdAccessRestrictions.EPreOpSafeOp;
        case "PreOP_OP":
          return EcInfoOdAccessRestrictions.EPreOpOp;
        case "SafeOP":
          return EcInfoOdAccessRestrictions.ESafeOp;
        case "SafeOP_OP":
          return EcInfoOdAccessRestrictions.ESafeOpOp;
        case "OP":
          return EcInfoOdAccessRestrictions.EOp;
        default:
          return EcInfoOdAccessRestrictions.ENoRestrictions;
      }
    }
  }

}
