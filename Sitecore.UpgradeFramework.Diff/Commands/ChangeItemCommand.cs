/*
 * Builds the diff for one item that exists in both trees by comparing a source item with an
 * updated item. Property changes, shared-field changes and per-version changes each become child
 * commands, collected in one list. Versions are paired by database, language and version number,
 * which yields change, delete or add commands. The child list is written to and read from a
 * commands element through SerializationCommandFactory. Filtering prunes the list recursively, so
 * an item whose children are all filtered out reports itself as empty.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

using Sitecore.Data;
using Sitecore.Data.Serialization.ObjectModel;

using Sitecore.UpgradeFramework.Diff;
using Sitecore.UpgradeFramework.Diff.Configuration;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Data.Items;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
    public class ChangeItemCommand : BaseItemCommand
    {
        protected static string commandPrefix = "changeditems";

        /// <summary>
        /// Child commands, in the order properties, shared fields, versions. ApplyFilter replaces
        /// the whole list.
        /// </summary>
        protected List<ICommand> changes;


        public ChangeItemCommand()
            : base()
        {
            changes = new List<ICommand>();
            // Collision behavior is never serialized for this command because both overrides are
            // empty, so after loading it stays at this Skip default.
            CollisionBehavior = CollisionBehavior.Skip;
        }
        public ChangeItemCommand(ContentDataItem source, ContentDataItem target) : base(target)
        {
            changes = new List<ICommand>();
            CollisionBehavior = CollisionBehavior.Skip;
            DoInitializeCommand(source, target);
        }

        #region Public properties

        public IList<ICommand> Commands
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
                StringBuilder message = new StringBuilder();
                message.AppendFormat("Item '{0}' ('{1}') has been changed:", ItemID, ItemPath);
                foreach (ICommand command in changes)
                {
                    message.Append("\n\t" + command.Description);
                }

                return message.ToString();
            }
        }
        #endregion

        #region Public methods
        /// <summary>
        /// The order of these calls sets the order of the child list, and so the order of
        /// Description and of the serialized commands element.
        /// </summary>
        protected void DoInitializeCommand(ContentDataItem source, ContentDataItem target)
        {
            //сreate childrens properties changes
            changes.AddRange(GetPropertyCommands(source, target));
            //create childrens fields changes
            changes.AddRange(GetSharedFieldCommands(source, target));
            //create childrens versions changes
            changes.AddRange(GetVersionCommands(source, target));
        }

        protected virtual IList<ICommand> GetVersionCommands(ContentDataItem sourceItem, ContentDataItem updatedItem)
        {
            List<ICommand> changes = new List<ICommand>();
            // Keyed by GetKey. If the updated item has two versions with the same key, the later
            // one overwrites the earlier.
            Dictionary<string, SyncVersion> newVersions = new Dictionary<string, SyncVersion>();

            foreach (SyncVersion version in updatedItem.Item.Versions)
            {
                string key = GetKey(version, updatedItem.Item.DatabaseName);
                if (newVersions.ContainsKey(key))
                {
                    newVersions[key] = version;
                }
                else
                {
                    newVersions.Add(key, version);
                }
            }

            List<string> processed = new List<string>();
            foreach (SyncVersion version in sourceItem.Item.Versions)
            {
                string key = GetKey(version, sourceItem.Item.DatabaseName);
                // Example: source versions en/1 and en/2 against updated versions en/1 and en/3
                // give a ChangeVersionCommand for en/1 only if it differs, a DeleteVersionCommand
                // for en/2 and, in the final loop, an AddVersionCommand for en/3.
                if (newVersions.ContainsKey(key))
                {
                    ChangeVersionCommand command = new ChangeVersionCommand(sourceItem, updatedItem, version, newVersions[key]);

                    if (command.HasChanges)
                    {
                        changes.Add(command);
                    }

                    // Removing the match keeps it out of the add loop. Remembering the key stops a
                    // later source version with the same key from being treated as deleted.
                    newVersions.Remove(key);
                    processed.Add(key);
                }
                else
                {
                    if (!processed.Contains(key))
                    {
                        changes.Add(new DeleteVersionCommand(sourceItem, version));
                    }
                }
            }

            // Whatever no source version matched exists only in the updated item.
            foreach (string key in newVersions.Keys)
            {
                changes.Add(new AddVersionCommand(updatedItem, newVersions[key]));
            }

            return changes;
        }

        protected override void SerializeCollisionBehavior(XmlWriter writer, SerializationContext context) { }

        protected override void LoadCollisionBehavior(XmlReader reader, SerializationContext context) { }

        protected virtual IList<ICommand> GetSharedFieldCommands(ContentDataItem sourceItem, ContentDataItem updatedItem)
        {
            return GetFieldCommands(sourceItem, updatedItem, sourceItem.Item.SharedFields, updatedItem.Item.SharedFields, string.Empty, string.Empty);
        }

        protected virtual IList<ICommand> GetPropertyCommands(ContentDataItem sourceItem, ContentDataItem updatedItem)
        {
            List<ICommand> commands = new List<ICommand>();

            ChangePropertyCommand propertyCommand = new ChangePropertyCommand(sourceItem, updatedItem);
            if (propertyCommand.HasChanges)
                commands.Add(propertyCommand);

            return commands;
        }
        #endregion

        private static string GetKey(SyncVersion version, string databaseName)
        {
            // Language and version are lower-cased and trimmed, so "EN " and "en" pair up. The
            // database name is used as is, so versions from items in differently named databases
            // never pair.
            return String.Format("database_{2}_lang_{0}_ver_{1}", version.Language.ToLower().Trim(), version.Version.ToLower().Trim(), databaseName);
        }

        public override void SerializeCommand(XmlWriter writer, SerializationContext context)
        {
            writer.WriteStartElement("commands");
            foreach (ICommand command in changes)
            {
                SerializationCommandFactory.SerializeCommand(command, writer, context);
            }
            writer.WriteFullEndElement();
        }

        public override void LoadCommand(XmlReader reader, SerializationContext context)
        {
            if (String.Compare(reader.Name, "commands", true) == 0)
            {
                // Reads children until it reaches the closing commands element. The factory
                // returns null for nodes it does not turn into a command, and those nodes are
                // skipped.
                while (reader.Read() && String.Compare(reader.Name, "commands", true) != 0)
                {
                    ICommand command = SerializationCommandFactory.DeserializeCommand(reader, context);
                    if(command != null)
                    {
                        changes.Add(command);
                    }
                }
                // Moves past the closing commands element so the caller continues with the next
                // node.
                reader.Read();
            }
        }
        public override void ApplyFilter(ICommandFilter filter)
        {
            List<ICommand> applied = new List<ICommand>();

            foreach (ICommand command in changes)
            {
                // The filter may return the same command, a different one, or null to drop it.
                // Each surviving command is filtered in turn and is dropped if that leaves it
                // empty.
                ICommand filtered = filter.FilterCommand(command);
                if (filtered != null)
                {
                    filtered.ApplyFilter(filter);
                    if (!filtered.IsEmpty)
                        applied.Add(filtered);
                }
            }

            changes = applied;
        }

        public override bool IsEmpty
        {
            get { return changes.Count == 0; }
        }
    }
}
