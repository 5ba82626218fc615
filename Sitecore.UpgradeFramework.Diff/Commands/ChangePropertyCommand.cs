/*
 * Records the item properties (name, parent, template, master, ...) that differ between the source
 * and the updated item, one change entry per property.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
    /// <summary>
    /// Built from the source and the updated item; an empty change list after construction means
    /// the two items' properties match.
    /// </summary>
    public class ChangePropertyCommand : BaseItemCommand
    {
        protected static string commandPrefix = "changedproperties";

        protected IList<ChangeEntry> changes;

        public ChangePropertyCommand() : base()
        {
            changes = new List<ChangeEntry>();
        }

        /// <summary>
        /// The base gets the updated item, so ItemID and ItemPath in Description are those of the
        /// target.
        /// </summary>
        public ChangePropertyCommand(ContentDataItem source, ContentDataItem target)
            : base(target)
        {
            changes = InitializeChanges(source.Item, target.Item);
        }

        public bool HasChanges
        {
            // False when no property differed, so there is nothing to apply.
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
                // For one entry with name "Name", old value "a" and new value "b", the message is
                // the header followed by " Name 'a' -> 'b';". With no entries, only the header is
                // returned.
                StringBuilder message = new StringBuilder();
                message.AppendFormat("Properties of the item '{0}' ('{1}') have been changed:", ItemID, ItemPath);
                foreach (ChangeEntry change in changes)
                {
                    message.AppendFormat(" {0} '{1}' -> '{2}';", change.Name, change.OldValue, change.NewValue);
                }
                return message.ToString();
            }
        }

        public override void SerializeCommand(XmlWriter writer, SerializationContext context)
        {
            // Writes the entries through XmlHelper, in the same format ChangeFieldCommand uses for
            // field changes.
            XmlHelper.SerializeChanges(changes, writer, context);
        }

        public override void LoadCommand(XmlReader reader, SerializationContext context)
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
