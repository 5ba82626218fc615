 /*
  * Applies an add-field command to a Sitecore item during an upgrade. Process picks either the
  * item itself for a shared field or the named language version, and records a warning and stops
  * if that version is absent. An existing non-empty value that differs from the incoming one,
  * ignoring case, is a collision whose behavior comes from the installer context. The value is
  * written only when the behavior is Continue. Each warning or collision becomes a
  * ContingencyEntry in the context, keyed by GetCommandKey.
  */
 using System;
 using Sitecore.Data.Fields;
 using Sitecore.Data.Items;
 using Sitecore.Globalization;
 using Sitecore.UpgradeFramework.Diff.Commands;
 using Sitecore.UpgradeFramework.Diff.Installer.Messages;
 using Sitecore.UpgradeFramework.Diff.Installer.Utils;
 using Language = Sitecore.Globalization.Language;
 
 namespace Sitecore.UpgradeFramework.Diff.Installer.Items
 {
   public class ItemFieldAddedProcessor : BaseInstaller, Interfaces.IItemProcessor
   {
     public Item Process(Item item, Interfaces.ICommand command, CommandInstallerContext context)
     {
       var addCommand = command as AddFieldCommand;
       Diagnostics.Assert.IsNotNull(addCommand, "Command");
 
       // Stays Continue when no collision is found, so a missing, empty or equal field is simply
       // written.
       var collisionBehavior = CollisionBehavior.Continue;
 
       Item versionedItem;
       if (addCommand.IsShared)
       {
         // Shared field values do not vary by version, so the item as passed is edited directly.
         versionedItem = item;
       }
       else
       {
         versionedItem = item.GetItemVersion(Language.Parse(addCommand.Language), Sitecore.Data.Version.Parse(addCommand.Version));
       }
 
       if (versionedItem == null)
       {
         HandleVersionNotFound(GetCommandKey(command, null, null), item, addCommand, context);
         // Nothing is written and the item is returned as is; the warning entry already carries
         // Skip.
         return item;
       }
 
       // A collision needs all three conditions: the field exists, its value is non-empty, and
       // that value differs from the incoming one ignoring case; for example "Home" against "home"
       // is no collision and is overwritten with the package value.
       Field field = versionedItem.Fields[addCommand.FieldID];
 
       // check if field exist in target and if it has value
       if (field != null && !string.IsNullOrEmpty(field.GetValue(false, true)) && string.Compare(field.GetValue(false,true), addCommand.AddedField.FieldValue, true) != 0)
       {
         // collision
         collisionBehavior = context.GetBehavior(GetCommandKey(addCommand, null, null), addCommand, string.Empty, null);
         // The collision is recorded before acting on it, whichever behavior was chosen.
         HandleAddFieldCollision(versionedItem, addCommand, collisionBehavior, context);
       }
 
       // Stops processing if the context returned Undefined, which would otherwise skip the write
       // without a trace.
       Diagnostics.Assert.IsFalse(collisionBehavior == CollisionBehavior.Undefined, "Collision bahavior is not defined");
       if (collisionBehavior == CollisionBehavior.Continue)
       {
         AddField(versionedItem, addCommand);
       }
 
       // Re-reads the item from its database by ID so the caller gets the saved state rather than
       // the instance it passed in.
       return item.Database.GetItem(item.ID);
     }
 
     protected virtual void HandleVersionNotFound(string key, Item item, AddFieldCommand command, CommandInstallerContext context)
     {
       var messageID = "ChangeFieldVersionNotFoundMessage";
       var message = MessageFactory.GetMessage(messageID, new[] { command.Version, item.ID.ToString(), item.Paths.FullPath, command.Language, command.FieldID, command.FieldName, command.DatabaseName });
 
       // The suffix keeps this key apart from the collision key built for the same command.
       message.UniqueMessageID = key + "_version_not_found";
 
       var contingency = new ContingencyEntry(ContingencyLevel.Warning, command.DatabaseName, message);
       contingency.Behavior = CollisionBehavior.Skip;
       context.AddContingencyEntry(contingency);
 
       Log(LogLevel.Warning, message.Description);
     }
 
    
     protected virtual void AddField(Sitecore.Data.Items.Item versionedItem, AddFieldCommand addCommand)
     {
       versionedItem.Editing.BeginEdit();
       // Keeps the item's statistics fields from being updated by this edit.
       versionedItem.RuntimeSettings.ReadOnlyStatistics = true;
       versionedItem[addCommand.AddedField.FieldID] = addCommand.AddedField.FieldValue;
       versionedItem.Editing.EndEdit();
     }
 
     protected virtual void HandleAddFieldCollision(Item item, AddFieldCommand command, CollisionBehavior behavior, CommandInstallerContext context)
     {
       Message message;
       var field = item.Fields[command.FieldID];
       var showValue = true;
       // Blob field values are shown as InstallerUtils.BlobIdentificator instead of their raw
       // content.
       if (field != null && field.IsBlobField)
         showValue = false;
       // Shared fields use a message without version and language arguments; versioned fields add
       // both.
       if (command.IsShared)
       {
         message = MessageFactory.GetMessage("SharedFieldHasValueMessage", new[] { item.ID.ToString(), item.Paths.FullPath, showValue ? item[command.FieldID] : InstallerUtils.BlobIdentificator, command.FieldID, command.FieldName, command.DatabaseName });
       }
       else
       {
         message = MessageFactory.GetMessage("FieldHasValueMessage", new[] { item.ID.ToString(), item.Paths.FullPath, showValue ? item[command.FieldID] : InstallerUtils.BlobIdentificator, command.Version, command.Language, command.FieldID, command.FieldName, command.DatabaseName });
       }
 
       // Any behavior other than Skip is described as an overwrite.
       if (behavior == CollisionBehavior.Skip)
       {
         message.Description += " Add field operation will not be performed";
       }
       else
       {
         message.Description += " Field will be overwritten.";
       }
       // This is the same key Process passed to context.GetBehavior for this collision.
       message.UniqueMessageID = GetCommandKey(command, null, null);
       var contingencyEntry = new ContingencyEntry(ContingencyLevel.Collision, command.DatabaseName, message);
       contingencyEntry.Behavior = behavior;
       context.AddContingencyEntry(contingencyEntry);
 
       Log(LogLevel.Warning, message.Description);
     }
 
     protected override string GetCommandKey(Interfaces.ICommand command, Install.Framework.PackageEntry entry, object[] parameters)
     {
       var addCommand = command as AddFieldCommand;
       Diagnostics.Assert.IsNotNull(addCommand, "Command");
 
       // Yields EntityID_CommandPrefix_DatabaseName_Language_Version_FieldID, since {5} is placed
       // third; for example entity E, prefix P, database master, language en, version 1 and field
       // F give "E_P_master_en_1_F". The entry and parameters arguments are ignored.
       return string.Format("{0}_{1}_{5}_{2}_{3}_{4}",
         command.EntityID,
         command.CommandPrefix,
         addCommand.Language,
         addCommand.Version,
         addCommand.FieldID,
         addCommand.DatabaseName);
     }
   }
 }
