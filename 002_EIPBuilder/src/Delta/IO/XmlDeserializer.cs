using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace Delta.IO
{
    /// <summary>
    /// Reads back what XmlSerializer wrote. Objects are built through their parameterless
    /// constructor (of any visibility), or uninitialised when they have none, and then get the
    /// saved properties; properties missing from the file keep what the constructor set.
    /// </summary>
    public class XmlDeserializer : IDisposable
    {
        private Dictionary<string, object> objects;

        public object Deserialize(string fileName)
        {
            return FromXml(System.IO.File.ReadAllBytes(fileName));
        }

        public object DeserializeFromSecurityFile(string fileName)
        {
            return FromXml(XmlSecurityFile.Decrypt(System.IO.File.ReadAllBytes(fileName)));
        }

        private object FromXml(byte[] xml)
        {
            objects = new Dictionary<string, object>();
            XmlDocument document = new XmlDocument();
            document.Load(new MemoryStream(xml));
            return ReadValue(document.DocumentElement);
        }

        private object ReadValue(XmlElement element)
        {
            if (element.GetAttribute("null") == "true")
            {
                return null;
            }
            if (element.HasAttribute("ref"))
            {
                return objects[element.GetAttribute("ref")];
            }
            Type type = XmlSecurityFile.FindType(element.GetAttribute("type"));
            if (XmlSecurityFile.IsText(type))
            {
                return XmlSecurityFile.FromText(type, element.InnerText);
            }
            List<XmlElement> children = new List<XmlElement>();
            foreach (XmlNode node in element.ChildNodes)
            {
                if (node is XmlElement)
                {
                    children.Add((XmlElement)node);
                }
            }
            object obj;
            if (type.IsArray)
            {
                Array array = Array.CreateInstance(type.GetElementType(), children.Count);
                Remember(element, array);
                for (int i = 0; i < children.Count; i++)
                {
                    array.SetValue(ReadValue(children[i]), i);
                }
                return array;
            }
            obj = Create(type);
            Remember(element, obj);
            if (obj is IDictionary)
            {
                foreach (XmlElement item in children)
                {
                    ((IDictionary)obj).Add(ReadValue((XmlElement)item.SelectSingleNode("Key")), ReadValue((XmlElement)item.SelectSingleNode("Value")));
                }
            }
            else if (obj is IList)
            {
                foreach (XmlElement item in children)
                {
                    ((IList)obj).Add(ReadValue(item));
                }
            }
            else
            {
                Dictionary<string, PropertyInfo> properties = new Dictionary<string, PropertyInfo>();
                foreach (PropertyInfo property in XmlSecurityFile.Properties(type))
                {
                    properties[property.Name] = property;
                }
                foreach (XmlElement child in children)
                {
                    PropertyInfo property;
                    // Properties the type no longer has are skipped, so older files still load.
                    if (properties.TryGetValue(child.Name, out property))
                    {
                        property.SetValue(obj, ReadValue(child), null);
                    }
                }
            }
            return obj;
        }

        private void Remember(XmlElement element, object obj)
        {
            if (element.HasAttribute("id"))
            {
                objects[element.GetAttribute("id")] = obj;
            }
        }

        private static object Create(Type type)
        {
            ConstructorInfo constructor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (constructor == null)
            {
                return FormatterServices.GetUninitializedObject(type);
            }
            return constructor.Invoke(null);
        }

        public void Dispose()
        {
            objects = null;
        }
    }
}
