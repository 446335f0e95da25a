/*
 * Wraps XmlSerializer for files and strings, opening and closing any file within each call.
 * Writers serialize the object's runtime type, so reading back needs that same type.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Serialization;

namespace ALRITRA.Library.Helpers
{
    /// <summary>
    /// Reads and writes objects as XML with XmlSerializer, to files and to strings.
    /// </summary>
    public static class XmlHelper
    {
        public static object Read(string path, Type type)
        {
            using (FileStream stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                return new XmlSerializer(type).Deserialize(stream);
            }
        }

        public static void Write(string path, object value)
        {
            // False truncates any file already at the path.
            using (StreamWriter writer = new StreamWriter(path, false, Encoding.UTF8))
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
            }
        }

        public static string ToString(object value)
        {
            // Without this, the declaration would claim utf-16, the encoding of a StringBuilder
            // writer, while callers such as ASCIILengthPrefixXMLProtocolHandler send the text as
            // UTF-8.
            XmlWriterSettings settings = new XmlWriterSettings { OmitXmlDeclaration = true };
            StringBuilder builder = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(builder, settings))
            {
                new XmlSerializer(value.GetType()).Serialize(writer, value);
            }
            // The builder is read only after the writer is disposed, which flushes its last output
            // into the builder.
            return builder.ToString();
        }

        public static object FromString(string xml, Type type)
        {
            using (StringReader reader = new StringReader(xml))
            {
                return new XmlSerializer(type).Deserialize(reader);
            }
        }
    }
}
