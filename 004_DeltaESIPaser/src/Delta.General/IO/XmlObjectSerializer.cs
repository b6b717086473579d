namespace Delta.General.IO
{
    using System.IO;
    using System.Text;
    using System.Xml.Serialization;

    /// <summary>
    /// 物件與XML字串互轉(XmlSerializer)
    /// </summary>
    public static class XmlObjectSerializer
    {
        /// <summary>
        /// The declaration says utf-8, because callers store the text with File.WriteAllText
        /// (UTF-8) and read it back with XmlTextReader.
        /// </summary>
        public static string Serialize(object obj)
        {
            using (var writer = new Utf8StringWriter())
            {
                new XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static T Deserialize<T>(string xml)
        {
            using (var reader = new StringReader(xml))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }

        private class Utf8StringWriter : StringWriter
        {
            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }
        }
    }
}
