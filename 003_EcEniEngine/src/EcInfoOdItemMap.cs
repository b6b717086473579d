/*
 * Keeps OD objects ordered by unsigned index in a SortedDictionary. The copy constructor shares
 * the object instances, while DepthCopy stores each object's own DepthCopy result under the same
 * key.
 */
using System.Collections.Generic;
using System.Xml.XPath;
using System.Xml.Serialization;

namespace EcEniEngine
{
  public class EcInfoOdItemMap : SortedDictionary<uint, EcInfoOdObject>
  {
    public EcInfoOdItemMap() { }
    public EcInfoOdItemMap(EcInfoOdItemMap copy) : base(copy) { }

    public EcInfoOdItemMap DepthCopy()
    {
      EcInfoOdItemMap newList = new EcInfoOdItemMap();

      foreach (KeyValuePair<uint, EcInfoOdObject> kvp in this)
      {
        EcInfoOdObject obj = kvp.Value.DepthCopy();
        newList.Add(kvp.Key, obj);
      }

      return newList;
    }

  } //class EcInfoOdItemMap
} // namespace
