/*
 * Applies one field-value change from a change-field command to an item. It first resolves the
 * target: the item itself for a shared field, or the matching language version otherwise. It then
 * finds the field and the "fieldvalue" change. If the field's current value matches neither the
 * expected old value nor the new one, it asks the context for a collision behavior and records a
 * collision entry. A missing version or field becomes a Skip warning instead. The field is written
 * only under Overwrite, and the item is then re-read from its database.
 */
using System;
using System.Linq;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;
using Sitecore.Install.Framework;
using Sitecore.Data.Items;
using Sitecore.Globalization;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.Diagnostics;
using System.IO;
using Sitecore.Data.Fields;
using System.Diagnostics;
using Sitecore.Data.Managers;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    public class ItemFieldChangedProcessor : BaseInstaller, IItemProcessor
    {
        public Item Process(Item item, ICommand command, CommandInstallerContext context)
        {
            Commands.ChangeFieldCommand fieldCommand = command as Commands.ChangeFieldCommand;
            Assert.IsNotNull(fieldCommand, "Command");

            string commandKey = GetCommandKey(fieldCommand, null, null);

            // Shared fields hold the same value in every version, so the item passed in is used
            // directly.
            Item fieldItemVersion;
            if (fieldCommand.IsShared)
            {
                fieldItemVersion = item;
            }
            else
            {
                fieldItemVersion = ItemUtils.GetItemVersion(item, Language.Parse(fieldCommand.Language), Sitecore.Data.Version.Parse(fieldCommand.Version));
            }

            // A version that is not found is recorded as a warning, and the item is returned
            // unchanged.
            if (fieldItemVersion == null)
            {
                HandleVersionNotFound(commandKey, item, fieldCommand, context);
                return item;
            }

            Field field = fieldItemVersion.Fields[fieldCommand.FieldID];

            if (field == null)
            {
                HandleFieldNotFound(commandKey, fieldCommand, fieldItemVersion, context);
                return item;
            }

            ChangeEntry valueEntry = null;
            // The match on the name ignores case. If several entries match, the last one wins.
            foreach (ChangeEntry entry in fieldCommand.Changes)
            {
                if (String.Compare(entry.Name, "fieldvalue", true) == 0)
                {
                    valueEntry = entry;
                }
            }

            // A command with no value change leaves the item untouched and records nothing.
            if (valueEntry == null)
            {
                return item;
            }

            Process(commandKey, fieldItemVersion, field, valueEntry, fieldCommand, context);

            // The item is fetched again so that the caller sees the saved field value rather than
            // stale data.
            return item.Database.GetItem(item.ID);
        }

        /// <summary>
        /// Decides whether to write and then writes. It defaults to Overwrite and asks the context
        /// for a behavior only when there is a collision.
        /// </summary>
        protected internal void Process(string commandKey, Item versionedItem, Field field, ChangeEntry valueEntry, ICommand command, CommandInstallerContext context)
        {
            CollisionBehavior currentBehavior = CollisionBehavior.Overwrite;

            // A collision occurs when the current raw value differs from OldValue, compared with
            // case, and also from NewValue, compared without case. For example, with old "A" and
            // new "B", a current "C" collides, but a current "b" does not.
            if (String.Compare(field.GetValue(false, true), valueEntry.OldValue, false) != 0 && String.Compare(field.GetValue(false, true), valueEntry.NewValue, true) != 0)
            {
                // A null current value with an empty expected old value counts as a match, so it
                // is not a collision.
                if (!(valueEntry.OldValue == String.Empty && field.GetValue(false, true) == null))
                {
                    currentBehavior = context.GetBehavior(commandKey, command, string.Empty, null);

                    HandleFieldValueCollision(commandKey, currentBehavior, field, valueEntry, valueEntry, context);
                }
            }

            // The context must return a concrete behavior. Undefined fails this assertion before
            // any write happens.
            Assert.IsFalse(currentBehavior == CollisionBehavior.Undefined, "Collision behavior is not defined");

            if (currentBehavior == CollisionBehavior.Overwrite)
            {
                UpdateField(field, valueEntry);
            }
        }

        /// <summary>
        /// Builds and records a collision entry for a field, and appends the chosen outcome to its
        /// description.
        /// </summary>
        protected virtual void HandleFieldValueCollision(string key, CollisionBehavior behavior, Field field, ChangeEntry valueChange, ChangeEntry valueEntry, CommandInstallerContext context)
        {
            Message fieldMessage;
            // Blob values are not put in the message. InstallerUtils.BlobIdentificator is shown in
            // their place.
            bool singleValue = true;
            if (field != null && field.IsBlobField)
            {
                singleValue = false;
            }
            Assert.IsNotNull(field, "field");
            if (field.Shared)
            {
                // The shared message has no version or language. It shows a null current value as
                // "NULL".
                fieldMessage = MessageFactory.GetMessage("SharedFieldModifiedMessage",
                    new string[]
                {
                    field.ID.ToString(),
                    field.Name,
                    field.Item.ID.ToString(),
                    field.Item.Paths.FullPath,
                    singleValue ? valueChange.OldValue : InstallerUtils.BlobIdentificator,
                    singleValue ? field.Value ?? "NULL" : InstallerUtils.BlobIdentificator,
                    field.Database.Name
                });
            }
            else
            {
                // The versioned message includes the version number and the language, and it shows
                // a null current value as an empty string.
                fieldMessage = MessageFactory.GetMessage("FieldModifiedMessage",
                    new string[]
                    {
                        field.ID.ToString(),
                        field.Name,
                        field.Item.ID.ToString(),
                        field.Item.Paths.FullPath,
                        field.Item.Version.Number.ToString(),
                        field.Item.Language.ToString(),
                        singleValue ? valueChange.OldValue : InstallerUtils.BlobIdentificator,
                        singleValue ? (field.Value ?? string.Empty) : InstallerUtils.BlobIdentificator,
                        field.Database.Name
                    });
            }
            if (behavior == CollisionBehavior.Skip)
            {
                fieldMessage.Description += " Change command will not be performed.";
            }
            else
            {
                fieldMessage.Description += " Field value will be overwritten.";
            }
            // The message ID is the command key itself. This differs from the suffixed keys used
            // for a missing field or a missing version.
            fieldMessage.UniqueMessageID = key;

            ContingencyEntry entry = new ContingencyEntry(ContingencyLevel.Collision, field.Database.Name, fieldMessage);
            entry.Behavior = behavior;
            context.AddContingencyEntry(entry);

            Log(LogLevel.Warning, fieldMessage.Description);
        }

        /// <summary>
        /// Writes the value only when it differs from NewValue, compared with case. So in the "b"
        /// example above, "b" is still replaced by "B".
        /// </summary>
        protected virtual void UpdateField(Field field, ChangeEntry entry)
        {
          if (String.Compare(field.Value, entry.NewValue, false) != 0)
          {
            Item fieldItem = field.Item;

            fieldItem.Editing.BeginEdit();
            // This is set inside the edit, so saving the change does not update the item's
            // statistics fields.
            fieldItem.RuntimeSettings.ReadOnlyStatistics = true;
            if (field.IsBlobField)
            {
              // For a blob field, NewValue holds base64 text. It is decoded into a stream instead
              // of being stored as text.
              field.SetBlobStream(new System.IO.MemoryStream(Convert.FromBase64String(entry.NewValue)));
            }
            else
            {
              fieldItem[field.ID] = entry.NewValue;
            }
            fieldItem.Editing.EndEdit();
          }
        }

        protected virtual void HandleFieldNotFound(string key, Commands.ChangeFieldCommand command, Item item, CommandInstallerContext context)
        {
            Message message;
            if (command.IsShared)
            {
                message = MessageFactory.GetMessage("SharedFieldNotFound", new string[] { command.FieldID, command.FieldName, item.ID.ToString(), item.Paths.FullPath, command.DatabaseName });
            }
            else
            {
                message = MessageFactory.GetMessage("FieldNotFoundMessage", new string[] { command.FieldID, command.FieldName, item.ID.ToString(), item.Paths.FullPath, command.Version, command.Language, command.DatabaseName });
            }
            // The suffix keeps this key apart from the collision key of the same command.
            message.UniqueMessageID = key + "_field_not_found";

            ContingencyEntry entry = new ContingencyEntry(ContingencyLevel.Warning, command.DatabaseName, message);
            // A missing field is always recorded with the Skip behavior at the Warning level.
            entry.Behavior = CollisionBehavior.Skip;
            context.AddContingencyEntry(entry);

            Log(LogLevel.Warning, message.Description);
        }

        protected virtual void HandleVersionNotFound(string key, Item item, Commands.ChangeFieldCommand command, CommandInstallerContext context)
        {
            // Unlike a missing field, this message has no shared variant. It always names the
            // version and the language.
            Message message = MessageFactory.GetMessage("ChangeFieldVersionNotFoundMessage", new string[] { command.Version, item.ID.ToString(), item.Paths.FullPath, command.Language, command.FieldID, command.FieldName, command.DatabaseName });
            message.UniqueMessageID = key + "_version_not_found";

            ContingencyEntry entry = new ContingencyEntry(ContingencyLevel.Warning, command.DatabaseName, message);
            entry.Behavior = CollisionBehavior.Skip;
            context.AddContingencyEntry(entry);

            Log(LogLevel.Warning, message.Description);
        }

        /// <summary>
        /// The key is built from EntityID, CommandPrefix, DatabaseName, Language, Version and
        /// FieldID, in that order. For example, "E", "P", "master", "en", "1" and "F" give
        /// "E_P_master_en_1_F".
        /// </summary>
        protected override string GetCommandKey(ICommand command, PackageEntry entry, object[] parameters)
        {
            Commands.ChangeFieldCommand fieldCommand = command as Commands.ChangeFieldCommand;
            // Any command other than a field command fails this assertion.
            Assert.IsNotNull(fieldCommand, "Command");

            return String.Format("{0}_{1}_{5}_{2}_{3}_{4}",
                command.EntityID,
                command.CommandPrefix,
                fieldCommand.Language,
                fieldCommand.Version,
                fieldCommand.FieldID,
                fieldCommand.DatabaseName);
        }
    }
}
