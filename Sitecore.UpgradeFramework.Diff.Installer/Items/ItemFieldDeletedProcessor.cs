/*
 * Clears one field on an item, either on the item itself for a shared field or on the version
 * named by language and version number. If the field's current value is non-empty and differs from
 * the value recorded in the command, it is a collision, and the context decides whether to proceed
 * or skip. Missing versions are reported as warnings, and a missing field is silently ignored.
 * After any change the item is reloaded from its database so the next processor works on fresh
 * data.
 */
using Sitecore.Data;
using Sitecore.Data.Fields;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.Install.Framework;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.UpgradeFramework.Diff.Interfaces;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  /// <summary>
  /// The item field deleted processor.
  /// </summary>
  public class ItemFieldDeletedProcessor : BaseInstaller, IItemProcessor
  {
    /// <summary>
    /// Processes the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="command">The command.</param>
    /// <param name="context">The context.</param>
    /// <returns>The item.</returns>
    public Item Process(Item item, ICommand command, CommandInstallerContext context)
    {
      var delCommand = command as DeleteFieldCommand;
      Assert.IsNotNull(delCommand, "Command");

      Item version;
      if (delCommand.IsShared)
      {
        // Shared fields hold one value for all versions, so no language or version lookup is
        // needed.
        version = item;
      }
      else
      {
        // Language and version arrive as strings in the command and are parsed here; a version
        // that is absent gives null.
        version = ItemUtils.GetItemVersion(item, Language.Parse(delCommand.Language), Version.Parse(delCommand.Version));
      }

      if (version == null)
      {
        this.HandleVersionNotFound(this.GetCommandKey(delCommand, null, null), item, delCommand, context);
        // The original item is returned unchanged so the chain of processors can continue.
        return item;
      }

      var behavior = CollisionBehavior.Proceed;
      var field = version.Fields[delCommand.FieldID];
      if (field == null)
      {
        // A field that is already gone needs no work; the item is still reloaded so every return
        // path gives a fresh instance.
        return item.Database.GetItem(item.ID);
      }

      // GetValue(false, true) excludes the standard value, so only a value set on this version is
      // compared.
      var fieldValue = field.GetValue(false, true);
      // This is a case-sensitive comparison against the recorded old value. An empty current value
      // is not a collision: with current "" or an unchanged value, the behaviour stays Proceed and
      // the field is reset.
      if (!string.IsNullOrEmpty(fieldValue) && string.Compare(fieldValue, delCommand.OldValue) != 0)
      {
        var key = this.GetCommandKey(delCommand, null, null);
        // The context supplies the behaviour chosen for this key, which lets a decision made for
        // one collision key be applied to it.
        behavior = context.GetBehavior(key, delCommand, string.Empty);
        this.HandleDeleteFieldCollision(version, delCommand, behavior, context);
      }

      // An undefined behaviour from the context stops the processing with an assertion failure,
      // which the caller's error handling receives.
      Assert.IsFalse(behavior == CollisionBehavior.NotDefined, "Collision bahavior is not defined");
      if (behavior == CollisionBehavior.Proceed)
      {
        this.DeleteField(field, version);
      }

      // The item is reloaded because the field edit changes stored data that the held instance
      // does not reflect.
      return item.Database.GetItem(item.ID);
    }

    /// <summary>
    /// Deletes the field.
    /// </summary>
    /// <param name="field">The field.</param>
    /// <param name="versionedItem">The versioned item.</param>
    public virtual void DeleteField(Field field, Item versionedItem)
    {
      versionedItem.Editing.BeginEdit();
      // Keeps the statistics fields, such as updated date and user, from changing during this
      // edit.
      versionedItem.RuntimeSettings.ReadOnlyStatistics = true;

      // Reset removes the field's own value, so afterwards the field falls back to its standard
      // value.
      field.Reset();

      versionedItem.Editing.EndEdit();
    }

    /// <summary>
    /// The handle version not found.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="item">The item.</param>
    /// <param name="command">The command.</param>
    /// <param name="context">The context.</param>
    protected virtual void HandleVersionNotFound(string key, Item item, DeleteFieldCommand command, CommandInstallerContext context)
    {
      var messageID = "DeletedFieldVersionNotFoundMessage";
      // The message arguments list version, item ID, path, language, field ID, field name and
      // database, in the order the message template receives them.
      var message = MessageFactory.GetMessage(messageID, new[] { command.Version, item.ID.ToString(), item.Paths.FullPath, command.Language, command.FieldID, command.FieldName, command.DatabaseName });
      // The suffix keeps this warning's ID separate from the collision message for the same field.
      message.UniqueMessageID = key + "_version_not_found";

      var entry = new ContingencyEntry(ContingencyLevel.Warning, command.DatabaseName, message);
      entry.Behavior = CollisionBehavior.Skip;

      context.AddContingencyEntry(entry);
      this.Log(LogLevel.Warning, message.Description);
    }

    /// <summary>
    /// Handles the delete field collision.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <param name="command">The command.</param>
    /// <param name="behavior">The behavior.</param>
    /// <param name="context">The context.</param>
    protected virtual void HandleDeleteFieldCollision(Item item, DeleteFieldCommand command, CollisionBehavior behavior, CommandInstallerContext context)
    {
      var showValue = true;
      var field = item.Fields[command.FieldID];
      // Blob field contents are not shown in the message; InstallerUtils.BlobIdentificator takes
      // their place.
      if (field != null && field.IsBlobField)
      {
        showValue = false;
      }

      Message message;
      if (command.IsShared)
      {
        var messageID = "SharedFieldNotEmptyMessage";
        // The shared variant leaves out version and language because the field does not depend on
        // them.
        var messageArgs = new[] { item.ID.ToString(), item.Paths.FullPath, showValue ? item[command.FieldID] : InstallerUtils.BlobIdentificator, command.FieldID, command.FieldName, command.DatabaseName };
        message = Messages.MessageFactory.GetMessage(messageID, messageArgs);
      }
      else
      {
        var messageID = "FieldNotEmptyMessage";
        var messageArgs = new[] { item.ID.ToString(), item.Paths.FullPath, showValue ? item[command.FieldID] : InstallerUtils.BlobIdentificator, command.Version, command.Language, command.FieldID, command.FieldName, command.DatabaseName };
        message = Messages.MessageFactory.GetMessage(messageID, messageArgs);
      }

      if (behavior == CollisionBehavior.Skip)
      {
        message.Description += " Delete field operation will not be performed";
      }
      else
      {
        message.Description += " Field will be cleared.";
      }

      message.UniqueMessageID = this.GetCommandKey(command, null, null);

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
    /// <returns>The command key.</returns>
    protected override string GetCommandKey(ICommand command, PackageEntry entry, object[] parameters)
    {
      var delCommand = command as DeleteFieldCommand;
      Assert.IsNotNull(delCommand, "Command");

      // Placeholder 5 is the database, so the order is entity, prefix, database, language,
      // version, field, for example "{id}_prefix_master_en_1_{field}". Each field of each version
      // therefore gets its own key.
      return string.Format("{0}_{1}_{5}_{2}_{3}_{4}", command.EntityID, command.CommandPrefix, delCommand.Language, delCommand.Version, delCommand.FieldID, delCommand.DatabaseName);
    }
  }
}
