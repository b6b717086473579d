using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.XPath;
using System.Xml.Serialization;
using System.Diagnostics;

namespace EcEniEngine
{
    /// <summary>
    /// a representation of SDO objects
    /// </summary>
    public class EcInfoOdObject
    {
        //Parent object
        public EcInfoOd Parent
        {
            get;
            private set;
        }

        /// <summary>
        /// index inside the OD, used as key when EcInfoOd.Objects list is constructed
        /// </summary>
        public uint Index { get; set; }
        /// <summary>
        /// information, wether the object is affected by slot or moduleList changes 
        /// and so needs recalculation of SlotElementInfo or ModuleList
        /// </summary>
        public bool DependOnSlot { get; set; }
        /// <summary>
        /// Group dependancy apparently can exist without slot dependancy
        ///	This has to be processed after slot dependancy is processed.
        ///	Set when Object has to be updated due to slot group change
        /// 
        /// </summary>
        public bool DependOnSlotGroup { get; set; }

        /// <summary>
        /// Which of the two dependencies above an entry follows
        /// </summary>
        public enum EDependOnSlot
        {
            Slot,
            Group
        }
        /// <summary>
        /// Indicates if the object is overwritten by a Module object
        /// </summary>
        public bool OverwrittenByModule { get; set; }
        /// <summary>
        /// object name
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// data type name
        /// </summary>
        public string TypeName { get; set; }
        /// <summary>
        /// size in bits
        /// </summary>
        public uint BitSize { get; set; }
        /// <summary>
        /// additional information
        /// </summary>
        public EcInfoOdObjectInfo Info { get; set; }
        /// <summary>
        /// ESI type flags
        /// </summary>
        public EcInfoOdFlags Flags { get; set; }
        /// <summary>
        /// Do we have complete access? (this and subobjects)
        /// </summary>
        public bool CompleteAccess { get; set; }
        /// <summary>
        /// additional properties (normaly for SOEs)
        /// </summary>
        public List<EcInfoOdProperty> Properties { get; private set; }


        #region CONSTRUCTION / DECONSTRUCTION

        /// <summary>
        /// Flags get defaults (optional, no PDO mapping, default access) so an object without a
        /// Flags node still serializes.
        /// </summary>
        public EcInfoOdObject(EcInfoOd parent)
        {
            Parent = parent;

            Properties = new List<EcInfoOdProperty>();
            Flags = new EcInfoOdFlags();
            Flags.InitDefaults();
        }

        #endregion CONSTRUCTION / DECONSTRUCTION

        public override string ToString()
        {
            return string.Format("0x{0:x}:{1}", Index, Name);
        }

        /// <summary>
        /// The copy gets its own Info, Flags and Properties; Parent is shared with the original.
        /// </summary>
        public EcInfoOdObject DepthCopy()
        {
            var copy = (EcInfoOdObject)this.MemberwiseClone();
            copy.Info = Info != null ? Info.Copy() : null;
            copy.Flags = Flags != null ? Flags.Copy() : null;
            copy.Properties = Properties.Select(p => p.Copy()).ToList();
            return copy;
        }

        public void DeserializeXml(EcSerializationInfo serInfo, XPathNavigator objNode)
        {
            if (EcResources.Logger.InternalError.AssertArgument(serInfo != null && objNode != null,
                  "DeserializeXml: serInfo or objNode is null!")) return;

            // Multi-language name is tried first; a null result falls back to the raw Name node
            // text.
            string name = EcXmlUtility.ParseMultiLangText(serInfo, objNode, "Name");

            XPathNavigator objNodeIndex = objNode.SelectSingleNode("Index");
            Debug.Assert(objNodeIndex != null);

            // The index becomes the key in EcInfoOd.Objects, so duplicates there are reported by
            // the parent.
            Index = EcXmlUtility.ParseHexInt(serInfo, objNodeIndex);
            
            string dependOnSlot = objNodeIndex.GetAttribute("DependOnSlot", "");
            // An absent attribute leaves the flag at its current value, false for a new object.
            if (dependOnSlot != String.Empty) DependOnSlot = EcXmlUtility.ParseBoolean(serInfo, dependOnSlot);

            string dependOnSlotGroup = objNodeIndex.GetAttribute("DependOnSlotGroup", "");
            if (dependOnSlotGroup != String.Empty) DependOnSlotGroup = EcXmlUtility.ParseBoolean(serInfo, dependOnSlotGroup);

            string overwrittenByModule = objNodeIndex.GetAttribute("OverwrittenByModule", "");
            if (overwrittenByModule != String.Empty) OverwrittenByModule = EcXmlUtility.ParseBoolean(serInfo, overwrittenByModule);

            XPathNavigator objNodeChild;

            if (name == null)
            {
                XPathNavigator nameNode = objNode.SelectSingleNode("Name");
                Debug.Assert(nameNode != null);
                
                Name = nameNode.Value;
            }
            else 
            {
                Name = name;
            }
            
            objNodeChild = objNode.SelectSingleNode("Type");
            Debug.Assert(objNodeChild != null);
            TypeName = objNodeChild.Value;

            objNodeChild = objNode.SelectSingleNode("BitSize");
            Debug.Assert(objNodeChild != null);
            BitSize = EcXmlUtility.ParseUint(serInfo, objNodeChild);

            
            objNodeChild = objNode.SelectSingleNode("Info");
            if (objNodeChild != null)
            {
                Info = new EcInfoOdObjectInfo();
                Info.DeserializeXml(serInfo, objNodeChild);
            }

            objNodeChild = objNode.SelectSingleNode("Flags");
            if (objNodeChild != null)
            {
                Flags.DeserializeXml(serInfo, objNodeChild);
            }
            
            // CompleteAccess is true only when SdoAccess text equals "CompleteAccess" exactly,
            // case included.
            objNodeChild = objNode.SelectSingleNode("Flags/SdoAccess");
            if (objNodeChild != null)
            {
                CompleteAccess = objNodeChild.Value.Equals("CompleteAccess");
            }

            XPathNodeIterator propertiesNodeIt = objNode.Select("Properties/Property");

            
            // Properties are appended, so deserializing twice into one object duplicates them.
            EcInfoOdProperty.DeserializeXml(serInfo, Properties, propertiesNodeIt);

        }

        #region XML_SERIALIZATION

        /// <summary>
        /// Serializes the OD to an *.xdc file. ESI-style is chosen to serialize object
        /// name, comments and flags.
        /// </summary>
        public void SerializeToXml(XmlWriter writer)
        {
            if (EcResources.Logger.InternalError.AssertArgument(writer != null, 
                        "SerializeToXml: writer is null!")) return;

            writer.WriteStartElement("Object");

            //<Index/>
            writer.WriteStartElement("Index");
            // Attributes are written only when true, so the "0" branch never occurs; on reading,
            // absence means false.
            if (this.DependOnSlot)
            {
                writer.WriteAttributeString("DependOnSlot", this.DependOnSlot ? "1" : "0");
            }
            if (this.DependOnSlotGroup)
            {
                writer.WriteAttributeString("DependOnSlotGroup", this.DependOnSlotGroup ? "1" : "0");
            }
            if (this.OverwrittenByModule)
            {
                writer.WriteAttributeString("OverwrittenByModule", this.OverwrittenByModule ? "1" : "0");
            }
            // The index is written after the attributes, because XmlWriter allows no attributes
            // once content is written.
            writer.WriteValue(EcXmlUtility.ToHexDec(this.Index));
            writer.WriteEndElement();

            //<Name/>
            writer.WriteElementString("Name", Name);
            //<Type/>
            writer.WriteElementString("Type", TypeName);
            //<BitSize/>
            writer.WriteElementString("BitSize", BitSize.ToString());
            // <Info/>
            if (Info != null)
            {
                Info.SerializeToXml(writer);
            }
            // <Flags/>
            if (Flags != null)
            {
                Flags.SerializeToXml(writer);
            }

            // Properties are emitted only when the list is non-empty.
            EcInfoOdDataTypeSimple.SerializeProperties(writer, this.Properties);

            writer.WriteEndElement();
        }

        #endregion XML_SERIALIZATION
    } //class EcInfoOdObject
} // namespace
