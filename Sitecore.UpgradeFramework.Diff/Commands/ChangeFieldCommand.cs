/*
 * Records a field present in both items whose public values differ. Its changes are named after the
 * field's properties (FieldValue, FieldName, ...); blob values stay base64 as serialized.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using Sitecore.Data.Serialization.ObjectModel;

using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
    public class ChangeFieldCommand : BaseFieldCommand
    {
        protected static string commandPrefix = "changedfields";

        /// <summary>
        /// One ChangeEntry per changed property of the field, as built by InitializeChanges or read
        /// back from XML.
        /// </summary>
        protected IList<ChangeEntry> changes;

        public ChangeFieldCommand() : base()
        {
            // Starts empty, so HasChanges is false until LoadFieldCommand reads a changes element.
            changes = new List<ChangeEntry>();
        }

        /// <summary>
        /// The base gets the target field, so names, IDs, language and version in Description are
        /// those of the updated field.
        /// </summary>
        public ChangeFieldCommand(ContentDataItem item, SyncField source, SyncField target)
            : base(item, target)
        {
            changes = InitializeChanges(source, target);
        }

        public bool HasChanges
        {
            // False when the two fields gave no differing values, so the command has nothing to
            // apply.
            get { return changes.Count > 0; }
        }

        public IList<ChangeEntry> Changes
        {
            get { return changes; }
        }

        public override string CommandPrefix
        {
            get { return commandPrefix; }
        }

        public override string Description
        {
            get
            {
                // Shared fields have no language or version, so only the unshared message names
                // them.
                if (IsShared)
                    return String.Format("Shared field '{0}' ('{1}') has been changed in item '{2}'('{3}')", FieldName, FieldID, ItemID, ItemPath);
                else
                    return String.Format("Field '{0}' ('{1}') has been changed in item '{2}'('{3}') language '{4}' version '{5}'", FieldName, FieldID, ItemID, ItemPath, Language, Version);
            }
        }

        public override void SerializeFieldCommand(XmlWriter writer, SerializationContext context)
        {
            XmlHelper.SerializeChanges(changes, writer, context);
        }

        public override void LoadFieldCommand(XmlReader reader, SerializationContext context)
        {
            // Only a "changes" element, in any case, replaces the list; any other element leaves
            // it unchanged.
            if (String.Compare(reader.Name, "changes", true) == 0)
            {
                changes = XmlHelper.ReadChanges(reader, context);
            }
        }
    }
}
