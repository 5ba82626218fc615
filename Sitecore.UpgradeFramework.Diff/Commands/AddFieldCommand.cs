/*
 * Records a field that exists only in the updated item (shared, or in one version when Language and
 * Version are set) and carries the whole field.
 */
using System;
using System.Xml;

using Sitecore.Data.Serialization.ObjectModel;

using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
    /// <summary>
    /// The base command gets the field for the identifying data used in Description, such as name,
    /// ID, language and version; this class keeps the whole field for installing it.
    /// </summary>
    public class AddFieldCommand : BaseFieldCommand
    {
        /// <summary>
        /// Returned by CommandPrefix, so every added-field command has the same prefix.
        /// </summary>
        protected static string commandPrefix = "addedfields";

        protected SyncField addedField;

        public AddFieldCommand() : base() { }

        /// <summary>
        /// The same SyncField goes to the base and to addedField, so the described field and the
        /// carried field are the same one.
        /// </summary>
        public AddFieldCommand(ContentDataItem item, SyncField field)
            : base(item, field)
        {
            addedField = field;
        }

        public SyncField AddedField
        {
            get { return addedField; }
        }

        public override string CommandPrefix
        {
            get { return commandPrefix; }
        }

        public override string Description
        {
            get
            {
                // A shared field belongs to no language or version, so only the unshared message
                // names them.
                if (IsShared)
                    return String.Format("Shared field '{0}' ('{1}') has been added to item '{2}'('{3}')", FieldName, FieldID, ItemID, ItemPath);
                else
                    return String.Format("Field '{0}' ('{1}') has been added to item '{2}'('{3}') language '{4}' version '{5}'", FieldName, FieldID, ItemID, ItemPath, Language, Version);
            }
        }

        /// <summary>
        /// Writes the complete field, value included, through XmlHelper.
        /// </summary>
        public override void SerializeFieldCommand(XmlWriter writer, SerializationContext context)
        {
            XmlHelper.SerializeField(addedField, writer, context);
        }

        public override void LoadFieldCommand(XmlReader reader, SerializationContext context)
        {
            // The element name is compared case-insensitively. On any other element nothing is
            // read, and addedField keeps its earlier value, which is null after the parameterless
            // constructor.
            if (String.Compare(reader.Name, "field", true) == 0)
            {
                addedField = XmlHelper.ReadField(reader, context);
            }
        }
    }
}
