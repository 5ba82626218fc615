using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Install.Framework;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.UpgradeFramework.Diff.Interfaces;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  using Commands;

  using Sitecore.Globalization;

  /// <summary>
  /// The item version deleted processor.
  /// </summary>
  public class ItemVersionDeletedProcessor : BaseInstaller, IItemProcessor
  {
    /// <summary>
    /// Processes the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="command">The command.</param>
    /// <param name="context">The context.</param>
    /// <returns>The processed item.</returns>
    public Item Process(Item item, ICommand command, CommandInstallerContext context)
    {
      var delCommand = command as DeleteVersionCommand;
      Assert.IsNotNull(delCommand, "Command");

      var version = ItemUtils.GetItemVersion(item, Language.Parse(delCommand.Language), Version.Parse(delCommand.Version));
      var key = this.GetCommandKey(delCommand, null, null);
      if (version != null)
      {
        var behavior = CollisionBehavior.Proceed;
        if (string.Compare(version.Statistics.Revision, delCommand.Revision, true) != 0)
        {
          behavior = context.GetBehavior(key, command, string.Empty);
          this.HandleVersionChanged(key, item, delCommand, behavior, context);
        }

        Assert.IsTrue(behavior != CollisionBehavior.NotDefined, "Collision is not defined");
        if (behavior == CollisionBehavior.Proceed)
        {
          return this.DeleteVersion(version, item);
        }
      }

      return item;
    }

    /// <summary>
    /// Deletes the version.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <param name="item">The item.</param>
    /// <returns>The item after deletion.</returns>
    protected virtual Item DeleteVersion(Item version, Item item)
    {
      version.Versions.RemoveVersion();
      return item.Database.GetItem(item.ID);
    }

    /// <summary>
    /// Handles the item changed.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="item">The item.</param>
    /// <param name="command">The delete version command.</param>
    /// <param name="behavior">The behavior.</param>
    /// <param name="context">The context.</param>
    protected virtual void HandleVersionChanged(string key, Item item, DeleteVersionCommand command, CollisionBehavior behavior, CommandInstallerContext context)
    {
      var messageID = "VersionHasBeenChangedMessage";
      var message = MessageFactory.GetMessage(messageID, new[] { command.Version, item.ID.ToString(), item.Paths.FullPath, command.Language, command.DatabaseName });
      message.UniqueMessageID = key;
      if (behavior == CollisionBehavior.Skip)
      {
        message.Description += " Delete version operation will not be performed.";
      }
      else
      {
        message.Description += " In any case, version will be deleted.";
      }

      var entry = new ContingencyEntry(ContingencyLevel.Collision, command.DatabaseName, message);
      entry.Behavior = behavior;

      context.AddContingencyEntry(entry);
      this.Log(LogLevel.Warning, message.Description);
    }

    /// <summary>
    /// Gets the command key.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="entry">The entry.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns>
    /// The command key.
    /// </returns>
    protected override string GetCommandKey(ICommand command, PackageEntry entry, object[] parameters)
    {
      var delCommand = command as DeleteVersionCommand;
      Assert.IsNotNull(delCommand, "Command");

      return string.Format("{0}_{1}_{4}_{2}_{3}", command.EntityID, command.CommandPrefix, delCommand.Language, delCommand.Version, delCommand.DatabaseName);
    }
  }
}
