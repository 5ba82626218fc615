using System.IO;
using System.Text;
using System.Xml;

namespace Sitecore.UpgradeFramework.Diff.Utils
{
    public static class SerializationUtil
    {
        /// <summary>
        /// An indented UTF-8 writer that leaves the stream open. Line breaks inside values are written
        /// as character references, so they read back unchanged.
        /// </summary>
        public static XmlWriter GetWriter(Stream stream)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Encoding = new UTF8Encoding(false);
            settings.Indent = true;
            settings.NewLineHandling = NewLineHandling.Entitize;
            return XmlWriter.Create(stream, settings);
        }

        public static void WriteElement(string name, string value, XmlWriter writer)
        {
            writer.WriteStartElement(name);
            writer.WriteString(value ?? string.Empty);
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Reads the text of the element the reader is on, which must be named name, and moves past it.
        /// </summary>
        public static string ReadElement(string name, XmlReader reader)
        {
            reader.ReadStartElement(name);
            string value = reader.ReadString();
            reader.ReadEndElement();
            return value;
        }
    }
}
