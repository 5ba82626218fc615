/*
 * Applies a serialized change-item command to an existing item by passing the item through one
 * processor per sub-command. If the item is missing, the change is recorded as a skipped
 * collision. Subclasses override GetCommandProcessor to choose upgrade or preview processors, and
 * the command key identifies the change in messages and behaviour lookups.
 */
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Install.Framework;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using System;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  /// <summary>
  /// The change item command installer.
  /// </summary>
  public class ChangeItemCommandInstaller : BaseItemCommandInstaller
  {
    /// <summary>
    /// Puts the specified entry.
    /// </summary>
    /// <param name="entry">The entry.</param>
    public override void Put(PackageEntry entry)
    {
      // The context is read before the try block, so a missing context throws to the caller
      // instead of going through HandleError.
      var context = CommandInstallerContext.GetContext(this.ProcessingContext);
      if (context == null)
      {
        throw new Exception("CommandInstallerContext is not set in current processing context.");
      }

      try
      {
        var reader = this.GetReader(entry);
        // A command of another type casts to null, which makes the assertion throw; HandleError
        // below then receives that failure.
        var command = SerializationCommandFactory.DeserializeCommand(reader, SerializationCommandFactory.GetSerializationContext()) as ChangeItemCommand;
        Assert.IsNotNull(command, "Command");

        var database = Factory.GetDatabase(command.DatabaseName);
        Assert.IsNotNull(database, "Database");
        var item = database.GetItem(command.ItemID);
        if (item == null)
        {
          // The item is not created here; the missing item is reported and none of its
          // sub-commands run.
          this.HandleItemNotFoundCollision(command, context);
        }

        if (item != null)
        {
          IItemProcessor handler;
          // Sub-commands run in their stored order. Each processor returns the item that the next
          // one receives, so later steps see the results of earlier ones.
          foreach (ICommand subCommand in command.Commands)
          {
            handler = GetCommandProcessor(subCommand);
            if (handler == null)
            {
              this.Log(LogLevel.Error, string.Format("Can't create processor for the command '{0}'", subCommand.CommandPrefix));
              // A sub-command with no processor is logged and skipped, and the remaining
              // sub-commands still run.
              continue;
            }

            item = handler.Process(item, subCommand, context);
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure while deserializing or processing stops the remaining sub-commands of this
        // entry and is passed to HandleError.
        this.HandleError(entry, ex, context);
      }
    }

    /// <summary>
    /// Handles the item not found collision.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="context">The context.</param>
    protected virtual void HandleItemNotFoundCollision(ChangeItemCommand command, CommandInstallerContext context)
    {
      var messageID = "ChangedItemNotFoundMessage";
      var message = MessageFactory.GetMessage(messageID, new[] { command.ItemID, command.ItemPath, command.DatabaseName });
      // Passing a command with null entry and parameters selects the command-based key format in
      // GetCommandKey.
      message.UniqueMessageID = GetCommandKey(command, null, null);

      var entry = new ContingencyEntry(ContingencyLevel.Collision, command.DatabaseName, message);
      entry.Behavior = CollisionBehavior.Skip;

      context.AddContingencyEntry(entry);
      this.Log(LogLevel.Warning, message.Description);
    }

    /// <summary>
    /// Gets the command processor.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <returns>The processor.</returns>
    protected virtual IItemProcessor GetCommandProcessor(ICommand command)
    {
      return SinkItemFactory.GetCommandProcessor(command.CommandPrefix, UpgradeAction.Upgrade);
    }

    /// <summary>
    /// Gets the command key.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="entry">The entry.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns>The command key.</returns>
    protected override string GetCommandKey(ICommand command, PackageEntry entry, object[] parameters)
    {
      if (command != null)
      {
        // The key combines entity ID, prefix and database, for example "{id}_prefix_master", so
        // the same item changed in two databases gets two keys. The command must be a
        // BaseItemCommand for the cast to succeed.
        return string.Format("{0}_{1}_{2}", command.EntityID, command.CommandPrefix, ((BaseItemCommand)command).DatabaseName);
      }

      // Without a command, the key is built from the package entry key and the ChangeItemCommand
      // prefix.
      return string.Format("{0}_{1}", entry.Key, new ChangeItemCommand().CommandPrefix);
    }
  }
}
