/*
 * Applies a change-version command. It finds the item version for the command's language and
 * version number, then runs each nested command through a processor that the factory supplies for
 * that command's prefix. Each processor receives the item returned by the previous one, so later
 * changes work on the refreshed version. A version that is not found becomes a Skip entry at the
 * Collision level, and no nested command runs.
 */
using System;
using Sitecore.Data.Items;
using Sitecore.Data;
using Sitecore.Install.Framework;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.Diagnostics;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;
using Sitecore.Globalization;
using Sitecore.UpgradeFramework.Diff.Interfaces;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    public class ItemVersionChangedProcessor : BaseInstaller, IItemProcessor
    {
        /// <summary>
        /// Asks the factory for Upgrade processors. A subclass can override this to choose another
        /// action.
        /// </summary>
        protected virtual IItemProcessor GetCommandProcessor(ICommand command)
        {
            return SinkItemFactory.GetCommandProcessor(command.CommandPrefix, UpgradeAction.Upgrade);
        }

        public Item Process(Item item, ICommand command, CommandInstallerContext context)
        {
            Commands.ChangeVersionCommand versionCommand = command as Commands.ChangeVersionCommand;
            Assert.IsNotNull(versionCommand, "Command");

            Item sourceItem = item;
            Item itemVersion = ItemUtils.GetItemVersion(item, Language.Parse(versionCommand.Language), Sitecore.Data.Version.Parse(versionCommand.Version));
            if (itemVersion == null)
            {
                HandleVersionNotFound(item, versionCommand, context);
                return item;
            }

            // Nested commands run in their listed order. Each one is chained through itemVersion.
            foreach (ICommand operation in versionCommand.Changes)
            {
                IItemProcessor processor = GetCommandProcessor(operation);
                // A command whose prefix has no processor is only logged. The remaining commands
                // still run.
                if (processor == null)
                {
                    Log(LogLevel.Warning, String.Format("Can't create processor for the command '{0}'", operation.CommandPrefix));
                }
                else
                {
                    itemVersion = processor.Process(itemVersion, operation, context);
                }
            }

            // The original item is re-read from the database, so the caller does not receive the
            // version item or stale field data.
            return sourceItem.Database.GetItem(sourceItem.ID);
        }

        protected virtual void HandleVersionNotFound(Item item, Commands.ChangeVersionCommand command, CommandInstallerContext context)
        {
            // Unlike a missing version in the field processor, this is recorded at the Collision
            // level, and its ID has no suffix.
            Message message = MessageFactory.GetMessage("ChangeVersionNotFoundMessage", new string[] { command.Version, item.ID.ToString(), item.Paths.FullPath, command.Language, command.DatabaseName });
            message.UniqueMessageID = GetCommandKey(command, null, null);

            ContingencyEntry entry = new ContingencyEntry(ContingencyLevel.Collision, command.DatabaseName, message);
            entry.Behavior = CollisionBehavior.Skip;
            context.AddContingencyEntry(entry);

            Log(LogLevel.Warning, message.Description);
        }

        protected override string GetCommandKey(ICommand command, Sitecore.Install.Framework.PackageEntry entry, object[] parameters)
        {
            Commands.ChangeVersionCommand versionCommand = command as Commands.ChangeVersionCommand;
            Assert.IsNotNull(versionCommand, "Command");

            // The key is built as EntityID_CommandPrefix_DatabaseName_Language_Version. For
            // example, it gives "E_P_master_en_1".
            return String.Format("{0}_{1}_{4}_{2}_{3}", command.EntityID, command.CommandPrefix, versionCommand.Language, versionCommand.Version, versionCommand.DatabaseName);
        }
    }
}
