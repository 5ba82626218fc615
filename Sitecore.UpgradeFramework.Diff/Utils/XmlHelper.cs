/*
 * XML form of the serialized item model carried by AddItem, AddVersion and AddField commands and of
 * the change lists of ChangeProperty and ChangeField commands. Each Read method starts on the
 * element its Serialize method writes and leaves the reader after that element's end.
 */
using System.Collections.Generic;
using System.Xml;

using Sitecore.Data.Serialization.ObjectModel;

using Sitecore.UpgradeFramework.Diff.Configuration;

namespace Sitecore.UpgradeFramework.Diff.Utils
{
    /// <summary>
    /// The writer and reader methods come in pairs and must change together: each Read method
    /// expects child elements by name, in exactly the order its Serialize method writes them.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Writes the seven identity values, then the shared fields, then each version with its own
        /// fields, all inside one item element.
        /// </summary>
        public static void SerializeItem(SyncItem item, XmlWriter writer, SerializationContext context)
        {
            writer.WriteStartElement("item");
            SerializationUtil.WriteElement("id", item.ID, writer);
            SerializationUtil.WriteElement("database", item.DatabaseName, writer);
            SerializationUtil.WriteElement("path", item.ItemPath, writer);
            SerializationUtil.WriteElement("parent", item.ParentID, writer);
            SerializationUtil.WriteElement("name", item.Name, writer);
            SerializationUtil.WriteElement("master", item.MasterID, writer);
            SerializationUtil.WriteElement("template", item.TemplateID, writer);

            // The wrapper is written even for an empty collection, and with a full end tag,
            // because ReadStartElement followed by ReadEndElement needs a separate end tag and
            // fails on a self-closed fields element.
            writer.WriteStartElement("fields");
            foreach (SyncField field in item.SharedFields)
            {
                SerializeField(field, writer, context);
            }
            writer.WriteFullEndElement();

            writer.WriteStartElement("versions");
            foreach (SyncVersion version in item.Versions)
            {
                SerializeVersion(version, writer, context);
            }
            writer.WriteFullEndElement();
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Builds a new SyncItem and fills it by appending to its SharedFields and Versions
        /// collections.
        /// </summary>
        public static SyncItem ReadItem(XmlReader reader, SerializationContext context)
        {
            SyncItem item = new SyncItem();
            reader.ReadStartElement("item");
            item.ID = SerializationUtil.ReadElement("id", reader);
            item.DatabaseName = SerializationUtil.ReadElement("database", reader);
            item.ItemPath = SerializationUtil.ReadElement("path", reader);
            item.ParentID = SerializationUtil.ReadElement("parent", reader);
            item.Name = SerializationUtil.ReadElement("name", reader);
            item.MasterID = SerializationUtil.ReadElement("master", reader);
            item.TemplateID = SerializationUtil.ReadElement("template", reader);

            reader.ReadStartElement("fields");
            // IsStartElement skips whitespace first, so indented output reads back; the loop ends
            // at the fields end tag, which leaves zero fields for an empty wrapper.
            while (reader.IsStartElement("field"))
            {
                item.SharedFields.Add(ReadField(reader, context));
            }
            reader.ReadEndElement();

            reader.ReadStartElement("versions");
            while (reader.IsStartElement("itemversion"))
            {
                item.Versions.Add(ReadVersion(reader, context));
            }
            // The first end tag closes versions and the next closes the item itself.
            reader.ReadEndElement();
            reader.ReadEndElement();
            return item;
        }

        public static void SerializeVersion(SyncVersion version, XmlWriter writer, SerializationContext context)
        {
            // Language, version and revision are written before the fields, the order that
            // ReadVersion requires.
            writer.WriteStartElement("itemversion");
            SerializationUtil.WriteElement("language", version.Language, writer);
            SerializationUtil.WriteElement("version", version.Version, writer);
            SerializationUtil.WriteElement("revision", version.Revision, writer);

            writer.WriteStartElement("fields");
            foreach (SyncField field in version.Fields)
            {
                SerializeField(field, writer, context);
            }
            writer.WriteFullEndElement();
            writer.WriteFullEndElement();
        }

        /// <summary>
        /// Used by ReadItem for each itemversion and also on its own; the fields read here go to
        /// the version's Fields, not to the item's shared fields.
        /// </summary>
        public static SyncVersion ReadVersion(XmlReader reader, SerializationContext context)
        {
            SyncVersion version = new SyncVersion();
            reader.ReadStartElement("itemversion");
            version.Language = SerializationUtil.ReadElement("language", reader);
            version.Version = SerializationUtil.ReadElement("version", reader);
            version.Revision = SerializationUtil.ReadElement("revision", reader);

            reader.ReadStartElement("fields");
            while (reader.IsStartElement("field"))
            {
                version.Fields.Add(ReadField(reader, context));
            }
            reader.ReadEndElement();
            reader.ReadEndElement();
            return version;
        }

        /// <summary>
        /// Values go through SerializationUtil.WriteElement, so a null id, name or value is written
        /// empty and reads back as an empty string.
        /// </summary>
        public static void SerializeField(SyncField field, XmlWriter writer, SerializationContext context)
        {
            writer.WriteStartElement("field");
            SerializationUtil.WriteElement("fieldid", field.FieldID, writer);
            SerializationUtil.WriteElement("fieldname", field.FieldName, writer);
            // Line breaks in a field value come back unchanged only with a writer that entitizes
            // them, such as SerializationUtil.GetWriter.
            SerializationUtil.WriteElement("value", field.FieldValue, writer);
            writer.WriteFullEndElement();
        }

        public static SyncField ReadField(XmlReader reader, SerializationContext context)
        {
            SyncField field = new SyncField();
            reader.ReadStartElement("field");
            field.FieldID = SerializationUtil.ReadElement("fieldid", reader);
            field.FieldName = SerializationUtil.ReadElement("fieldname", reader);
            field.FieldValue = SerializationUtil.ReadElement("value", reader);
            reader.ReadEndElement();
            return field;
        }

        /// <summary>
        /// An empty list still writes a full changes element, which ReadChanges reads back as an
        /// empty list.
        /// </summary>
        public static void SerializeChanges(IList<ChangeEntry> changes, XmlWriter writer, SerializationContext context)
        {
            writer.WriteStartElement("changes");
            foreach (ChangeEntry change in changes)
            {
                writer.WriteStartElement("change");
                SerializationUtil.WriteElement("name", change.Name, writer);
                SerializationUtil.WriteElement("oldvalue", change.OldValue, writer);
                SerializationUtil.WriteElement("newvalue", change.NewValue, writer);
                writer.WriteFullEndElement();
            }
            writer.WriteFullEndElement();
        }

        public static IList<ChangeEntry> ReadChanges(XmlReader reader, SerializationContext context)
        {
            List<ChangeEntry> changes = new List<ChangeEntry>();
            reader.ReadStartElement("changes");
            while (reader.IsStartElement("change"))
            {
                // Each change must hold name, oldvalue and newvalue in that order; ReadElement
                // throws on any other element.
                reader.ReadStartElement("change");
                string name = SerializationUtil.ReadElement("name", reader);
                string oldValue = SerializationUtil.ReadElement("oldvalue", reader);
                string newValue = SerializationUtil.ReadElement("newvalue", reader);
                reader.ReadEndElement();
                // The ChangeEntry is rebuilt from the three strings, so an old or new value that
                // was null when written comes back as an empty string.
                changes.Add(new ChangeEntry(name, oldValue, newValue));
            }
            reader.ReadEndElement();
            return changes;
        }
    }
}
