/*
 * Records a field removed from an item between two content trees, and keeps the value the field
 * had so the deletion can be described and serialized. The base class drives XML reading and
 * writing. It calls these overrides for the field-specific part (the old value) and for the
 * collision rule, which is stored as an optional clearNonEmpty flag. Shared fields are described
 * without a language and version.
 */
using System;

using System.Xml;
using Sitecore.Data.Serialization.ObjectModel;

using Sitecore.UpgradeFramework.Diff;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Configuration;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
    public class DeleteFieldCommand : BaseFieldCommand
    {
        protected static string commandPrefix = "deletedfields";

        /// <summary>
        /// Taken from the field at construction or read back from XML. On a default-constructed
        /// command it stays null until LoadFieldCommand finds an oldValue element.
        /// </summary>
        protected string oldValue;


        public DeleteFieldCommand() : base()
        {
            CollisionBehavior = CollisionBehavior.Undefined;
        }

        public DeleteFieldCommand(ContentDataItem item, SyncField field)
            : base(item, field)
        {
            CollisionBehavior = CollisionBehavior.Undefined;
            oldValue = field.FieldValue;
        }

        public override void LoadFieldCommand(XmlReader reader, SerializationContext context)
        {
            // The name match is case-sensitive. When the reader is on any other element, nothing
            // is read and the reader is left where it was.
            if (String.Compare(reader.Name, "oldValue", false) == 0)
            {
                reader.ReadStartElement("oldValue");
                oldValue = reader.ReadString();
                reader.ReadEndElement();
            }
        }

        public override void SerializeFieldCommand(XmlWriter writer, SerializationContext context)
        {
            writer.WriteStartElement("oldValue");
            writer.WriteValue(OldValue);
            writer.WriteFullEndElement();
        }


        protected override void LoadCollisionBehavior(XmlReader reader, SerializationContext context)
        {
            // "true" in any case maps to Force and any other text to Skip. A missing element means
            // Undefined, so the flag reads back to whatever SerializeCollisionBehavior wrote.
            if (String.Compare(reader.Name, "clearNonEmpty", true) == 0)
            {
                reader.ReadStartElement("clearNonEmpty");
                string value = reader.ReadString();
                if (String.Compare(value, "true", true) == 0)
                {
                    CollisionBehavior = CollisionBehavior.Force;
                }
                else
                {
                    CollisionBehavior = CollisionBehavior.Skip;
                }
                reader.ReadEndElement();
            }
            else
            {
                CollisionBehavior = CollisionBehavior.Undefined;
            }
        }

        protected override void SerializeCollisionBehavior(XmlWriter writer, SerializationContext context)
        {
            // Undefined writes no element, and LoadCollisionBehavior turns that absence back into
            // Undefined.
            if (CollisionBehavior != CollisionBehavior.Undefined)
            {
                writer.WriteStartElement("clearNonEmpty");
                writer.WriteValue(CollisionBehavior == CollisionBehavior.Force);
                writer.WriteFullEndElement();
            }
        }


        public override string CommandPrefix
        {
            get { return commandPrefix; }
        }

        public override string Description
        {
            get
            {
                if (IsShared)
                    return String.Format("Shared field '{0}' ('{1}') has been deleted from item '{2}'('{3}')", FieldName, FieldID, ItemID, ItemPath);
                else
                    return String.Format("Field '{0}' ('{1}') has been deleted from item '{2}'('{3}') language '{4}' version '{5}'", FieldName, FieldID, ItemID, ItemPath, Language, Version);
            }
        }
        public string OldValue
        {
            get { return oldValue; }
        }
    }
}
