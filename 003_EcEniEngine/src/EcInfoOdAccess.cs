/*
 * Groups an object's access mode with its read and write state restrictions, as parsed from
 * Flags/Access.
 */
using System.Xml.XPath;
using System.Xml.Serialization;

namespace EcEniEngine
{
  public class EcInfoOdAccess
  {
    public EcInfoOdAccessFlags AccessFlags { get; set; }
    public EcInfoOdAccessRestrictions ReadRestrictions { get; set; }
    public EcInfoOdAccessRestrictions WriteRestrictions { get; set; }
	}

}
