using System.IO;
using System.Xml;
using Sitecore.UpgradeFramework.Diff.Installer;

namespace Sitecore.UpgradeFramework
{
    /// <summary>
    /// Writes contingency entries to a stream as XML: &lt;entries&gt; holding one &lt;entry&gt; per entry (number, level,
    /// database, command key, message group and behavior as attributes; the descriptions as elements). Flush closes the list.
    /// </summary>
    public class XmlEntrySerializer
    {
        private readonly XmlWriter writer;

        public XmlEntrySerializer(Stream stream)
        {
            writer = XmlWriter.Create(stream, new XmlWriterSettings { Indent = true, CloseOutput = false });
            writer.WriteStartElement("entries");
        }

        public void Serialize(ContingencyEntry entry)
        {
            writer.WriteStartElement("entry");
            writer.WriteAttributeString("number", entry.Number.ToString());
            writer.WriteAttributeString("level", entry.Level.ToString());
            writer.WriteAttributeString("database", entry.Database);
            writer.WriteAttributeString("commandkey", entry.CommandKey);
            writer.WriteAttributeString("messagegroup", entry.MessageGroup);
            writer.WriteAttributeString("behavior", entry.Behavior.ToString());
            writer.WriteElementString("shortdescription", entry.ShortDescription);
            writer.WriteElementString("description", entry.LongDescription);
            writer.WriteElementString("messagegroupdescription", entry.MessageGroupDescription);
            writer.WriteEndElement();
        }

        public void Flush()
        {
            writer.WriteEndElement();
            writer.Flush();
        }
    }
}
