/*
 * Applies the property changes in a change-property command to one content item: parent, name,
 * master and template. Each change entry compares the item's current value with the entry's old
 * and new values. When the current value matches neither, the item was changed independently, so a
 * collision behavior is fetched from the context under a suffixed command key and recorded as a
 * Collision contingency entry. Skip leaves the property alone; otherwise the edit is applied and
 * the item reloaded, and that reloaded item feeds the next entry. Missing or malformed target IDs
 * become Error contingency entries instead of edits.
 */
using System;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Install.Framework;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.UpgradeFramework.Diff.Interfaces;


namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
	public class ItemPropertyChangedProcessor : BaseInstaller, IItemProcessor
	{
		/// <summary>
		/// Returns the item as it stands after all entries; it is a fresh instance from the
		/// database whenever any edit was made, otherwise the item passed in.
		/// </summary>
		public Item Process(Item item, ICommand command, CommandInstallerContext context)
		{
			var cmd = command as ChangePropertyCommand;
			Assert.IsNotNull(cmd, "Command");
			var resultItem = item;

			foreach (ChangeEntry entry in cmd.Changes)
			{
				// Key ends with the entry's raw name, e.g. "E_master_P_name"; the cases below add
				// their own suffixes.
				string key = GetCommandKey(command, null, new object[] { entry });
				// Replace is the default, so an entry without a collision is applied unless it is
				// already in effect.
				CollisionBehavior collisionBehavior = CollisionBehavior.Replace;

				// Names are matched trimmed and case-insensitively; entries with any other name
				// fall through and change nothing.
				switch (entry.Name.Trim().ToLower())
				{
					case "id":
						//not supported
						Error.Assert(false, "Incorrect change entry. Item has been recreated, not changed");
						break;
					case "parentid":
						// Compares against the ParentID of the item passed in, ignoring case: an
						// old value "{A}", a new value "{B}" and a current parent "{C}" make a
						// collision.
						if (string.Compare(entry.OldValue, item.ParentID.ToString(), true) != 0 && 
							string.Compare(entry.NewValue, item.ParentID.ToString(), true) != 0)
						{
							collisionBehavior = context.GetBehavior(key + "_parent_changed", command, string.Empty, null);
							HandleParentChangedCollision(item, entry, key, collisionBehavior, context);
						}

						Assert.IsFalse(collisionBehavior == CollisionBehavior.None, "Collision is not defined");
						// Nothing to do when skipped, when the item already sits under the new
						// parent, or when the new value is not an ID.
						if (collisionBehavior == CollisionBehavior.Skip || 
							string.Compare(entry.NewValue, item.ParentID.ToString(), true) == 0 || !ID.IsID(entry.NewValue))
						{
							break;
						}

						var parent = this.GetItem(ID.Parse(entry.NewValue), resultItem.Database, context);
						if (parent == null)
						{
							// Behavior key and message ID for the missing-parent case share this
							// "_parent_not_found" suffix.
							var parentKey = key + ("_parent_not_found");
							collisionBehavior = context.GetBehavior(parentKey, command, string.Empty, null);
							if (collisionBehavior == CollisionBehavior.Skip)
							{
								HandleParenNotFoud(item, entry, key, context);
								break;
							}

							// Any behavior but Skip rebuilds the parent from the command's item
							// path; a null result is reported like a skipped lookup.
							parent = CreateParent(resultItem, item.Database, cmd.ItemPath);
							if (parent == null)
							{
								HandleParenNotFoud(item, entry, key, context);
								break;
							}

							// Recorded as a Warning with Replace, since the move still proceeds
							// under the created parent.
							HandleParentCreation(cmd, entry, parentKey, context);
						}

						resultItem = MoveItem(resultItem, parent);
						break;
					case "name":
						// Name comparisons ignore case, so a rename that only changes letter case
						// is treated as already done and skipped.
						if (string.Compare(resultItem.Name, entry.OldValue, true) != 0 && 
							string.Compare(resultItem.Name, entry.NewValue, true) != 0)
						{
							collisionBehavior = context.GetBehavior(key + "_name_changed", command, string.Empty, null);
							HandleNameChangedCollision(item, entry, key, collisionBehavior, context);
						}

						Assert.IsFalse(collisionBehavior == CollisionBehavior.None, "Collision is not defined");
						if (collisionBehavior == CollisionBehavior.Skip || string.Compare(resultItem.Name, entry.NewValue, true) == 0)
						{
							break;
						}

						resultItem = RenameItem(entry.NewValue, resultItem);
						break;
					case "masterid":
						if (string.Compare(resultItem.MasterID.ToString(), entry.OldValue, true) != 0 && 
							string.Compare(resultItem.MasterID.ToString(), entry.NewValue, true) != 0)
						{
							// Unlike the other cases, the master collision uses the plain key with
							// no suffix.
							collisionBehavior = context.GetBehavior(key, command, string.Empty, null);
							HandleMasterChangedCollision(item, entry, key, collisionBehavior, context);
						}

						Assert.IsFalse(collisionBehavior == CollisionBehavior.None, "Collision is not defined");
						if (collisionBehavior == CollisionBehavior.Skip || 
							string.Compare(resultItem.MasterID.ToString(), entry.NewValue, true) == 0)
						{
							break;
						}

						//Examine whether the new value is valid
						if (ID.IsID(entry.NewValue))
						{
							BranchItem branch = null;
							// A null ID clears the master without a lookup; any other ID must name
							// an existing branch in the database's masters.
							var isNull = ID.Parse(entry.NewValue).IsNull;
							if (!isNull)
							{
								branch = (BranchItem)this.GetMaster(ID.Parse(entry.NewValue), resultItem.Database, context);
							}

							if (branch != null || isNull)
							{
								resultItem = ChangeMaster(entry.NewValue, resultItem);
							}
							else
							{
								// Not-found handlers take the key before the database name and use
								// the item's database; HandleIncorrectMasterID takes the command's
								// database name before the key.
								this.HandleMasterNotFound(entry.NewValue, cmd.ItemID, key, resultItem.Database.Name, context);
							}
						}
						else
						{
							this.HandleIncorrectMasterID(entry.NewValue, cmd.ItemID, cmd.DatabaseName, key, context);
						}

						break;
					case "templateid":
						// This case has no None assertion; only Skip blocks the template change.
						if (string.Compare(entry.OldValue, resultItem.TemplateID.ToString(), true) != 0 && 
							string.Compare(entry.NewValue, resultItem.TemplateID.ToString(), true) != 0)
						{
							collisionBehavior = context.GetBehavior(key + "_template_collision", command, string.Empty, null);
							HandleTemplateChangedCollision(item, entry, key, collisionBehavior, context);
						}

						if (collisionBehavior != CollisionBehavior.Skip && string.Compare(resultItem.TemplateID.ToString(), entry.NewValue, true) != 0)
						{
							if (ID.IsID(entry.NewValue))
							{
								var template = (TemplateItem)this.GetTemplate(ID.Parse(entry.NewValue), resultItem.Database, context);
								if (template != null)
								{
									resultItem = this.ChangeTemplate(entry.NewValue, resultItem);
								}
								else
								{
									this.HandleTemplateNotFound(entry.NewValue, cmd.ItemID, key, resultItem.Database.Name, context);
								}
							}
							else
							{
								HandleIncorrectTemplateID(entry.NewValue, cmd.ItemID, cmd.DatabaseName, key, context);
							}
						}

						break;
				}
			}

			return resultItem;
		}

		/// <summary>
		/// Builds missing ancestors from the command's path; the item argument is not used.
		/// </summary>
		protected virtual Item CreateParent(Item item, Database database, string itemPath)
		{
			return ItemUtils.CreateParentFromPath(database, itemPath);
		}

		protected virtual Item GetItem(ID id, Database database, CommandInstallerContext context)
		{
			return database.GetItem(id);
		}

		protected virtual Item GetMaster(ID id, Database database, CommandInstallerContext context)
		{
			return database.Masters[id];
		}

		protected virtual Item GetTemplate(ID id, Database database, CommandInstallerContext context)
		{
			return database.Templates[id];
		}

		protected virtual Item ChangeTemplate(string templateID, Item item)
		{
			// ReadOnlyStatistics keeps EndEdit from rewriting the item's statistics fields, so the
			// upgrade leaves update stamps as they were. The item is then re-read so callers get
			// an instance that reflects the saved change.
			item.Editing.BeginEdit();
			item.RuntimeSettings.ReadOnlyStatistics = true;
			item.TemplateID = ID.Parse(templateID);
			item.Editing.EndEdit();

			return item.Database.GetItem(item.ID);
		}

		protected virtual Item ChangeMaster(string masterID, Item item)
		{
			item.Editing.BeginEdit();
			item.RuntimeSettings.ReadOnlyStatistics = true;
			item.MasterID = ID.Parse(masterID);
			item.Editing.EndEdit();

			return item.Database.GetItem(item.ID);
		}

		protected virtual Item RenameItem(string name, Item item)
		{
			item.Editing.BeginEdit();
			item.RuntimeSettings.ReadOnlyStatistics = true;
			item.Name = name;
			item.Editing.EndEdit();

			return item.Database.GetItem(item.ID);
		}

		protected virtual Item MoveItem(Item item, Item parent)
		{
			// Re-read after the move so later entries see the new parent and path.
			item.MoveTo(parent);
			return item.Database.GetItem(item.ID);
		}

		/// <summary>
		/// Error entry with Undefined behavior and no database name; the new value was not an ID at
		/// all.
		/// </summary>
		protected virtual void HandleIncorrectMasterID(string masterID, string itemID, string databaseName, string key, CommandInstallerContext context)
		{
			const string messageId = "MasterIDIsNotSupportedMessage";
			var message = MessageFactory.GetMessage(messageId, masterID, itemID, databaseName);
			message.UniqueMessageID = key + "_incorrect_master_id";
			var entry = new ContingencyEntry(ContingencyLevel.Error, string.Empty, message);
			entry.Behavior = CollisionBehavior.Undefined;
			context.AddContingencyEntry(entry);

			this.Log(LogLevel.Error, message.Description);
		}

		protected virtual void HandleIncorrectTemplateID(string templateID, string itemID, string databaseName, string key, CommandInstallerContext context)
		{
			const string messageId = "TemplateIDIsNotSupportedMessage";
			var message = MessageFactory.GetMessage(messageId, templateID, itemID, databaseName);
			message.UniqueMessageID = key + "_incorrect_template_id";
			var entry = new ContingencyEntry(ContingencyLevel.Error, string.Empty, message);
			entry.Behavior = CollisionBehavior.Undefined;
			context.AddContingencyEntry(entry);

			this.Log(LogLevel.Error, message.Description);
		}

		protected virtual void HandleTemplateNotFound(string templateID, string itemID, string key, string databaseName, CommandInstallerContext context)
		{
			const string messageId = "TemplateIDNotFoundMessage";
			// Message arguments are ordered ID, database, item ID, unlike the incorrect-ID
			// handlers, which pass item ID before database.
			var message = MessageFactory.GetMessage(messageId, templateID, databaseName, itemID);
			message.UniqueMessageID = key + "_template_not_found";
			var entry = new ContingencyEntry(ContingencyLevel.Error, databaseName, message);
			entry.Behavior = CollisionBehavior.Undefined;
			context.AddContingencyEntry(entry);

			this.Log(LogLevel.Error, message.Description);
		}

		protected virtual void HandleMasterNotFound(string masterID, string itemID, string key, string databaseName, CommandInstallerContext context)
		{
			const string messageId = "MasterIDNotFoundMessage";
			var message = MessageFactory.GetMessage(messageId, masterID, databaseName, itemID);
			message.UniqueMessageID = key + "_master_not_found";
			var entry = new ContingencyEntry(ContingencyLevel.Error, databaseName, message);
			entry.Behavior = CollisionBehavior.Undefined;
			context.AddContingencyEntry(entry);

			this.Log(LogLevel.Error, message.Description);
		}

		protected virtual void HandleParenNotFoud(Item item, ChangeEntry entry, string key, CommandInstallerContext context)
		{
			const string messageId = "ChangeParentNotFoundMessage";
			// Reports the item's ID, full path, the wanted parent ID and the database.
			var message = MessageFactory.GetMessage(messageId, item.ID.ToString(), item.Paths.FullPath, entry.NewValue, item.Database.Name);
			message.UniqueMessageID = key + "_parent_not_found";
			var warning = new ContingencyEntry(ContingencyLevel.Error, item.Database.Name, message);
			warning.Behavior = CollisionBehavior.Undefined;
			context.AddContingencyEntry(warning);

			this.Log(LogLevel.Error, message.Description);
		}

		protected virtual void HandleParentCreation(BaseItemCommand command, ChangeEntry changeEntry, string key, CommandInstallerContext context)
		{
			const string messageId = "ParentNotFoundMessage";
			var message = MessageFactory.GetMessage(
				messageId, 
				changeEntry.NewValue,
				command.ItemID,
				command.ItemPath,
				command.DatabaseName);

			// Uses the same parentKey as the behavior lookup that allowed the creation.
			message.UniqueMessageID = key;
			var warning = new ContingencyEntry(ContingencyLevel.Warning, command.DatabaseName, message);
			warning.Behavior = CollisionBehavior.Replace;
			context.AddContingencyEntry(warning);

			this.Log(LogLevel.Warning, message.Description);
		}

		protected virtual void HandleMasterChangedCollision(Item item, ChangeEntry changeEntry, string key, CollisionBehavior behavior, CommandInstallerContext context)
		{
			const string messageId = "MasterHasBeenChangedMessage";
			var errorMessageObject = MessageFactory.GetMessage(
				messageId,
				item.ID.ToString(),
				item.Paths.FullPath,
				changeEntry.OldValue,
				item.MasterID.ToString(),
				item.Database.Name);
			// Each collision handler's message ID equals the key Process passed to GetBehavior,
			// tying the report to that decision. Message arguments are ID, path, expected old
			// value, actual current value and database.
			errorMessageObject.UniqueMessageID = key;

			// Only Skip is treated as declining; any other behavior gets the "In any case"
			// sentence, matching Process, which checks only for Skip.
			if (behavior == CollisionBehavior.Skip)
			{
				errorMessageObject.Description += " Change master operation will not be performed.";
			}
			else
			{
				errorMessageObject.Description += string.Format(" In any case, Master will be changed to '{0}'.", changeEntry.NewValue);
			}

			var error = new ContingencyEntry(ContingencyLevel.Collision, item.Database.Name, errorMessageObject);
			error.Behavior = behavior;

			context.AddContingencyEntry(error);

			this.Log(LogLevel.Warning, errorMessageObject.Description);
		}

		protected virtual void HandleTemplateChangedCollision(Item item, ChangeEntry changeEntry, string key, CollisionBehavior behavior, CommandInstallerContext context)
		{
			const string messageId = "TemplateHasBeenChangedMessage";
			var errorMessageObject = MessageFactory.GetMessage(
				messageId,
				item.ID.ToString(),
				item.Paths.FullPath,
				changeEntry.OldValue,
				item.TemplateID.ToString(),
				item.Database.Name);
			errorMessageObject.UniqueMessageID = key + "_template_collision";

			if (behavior == CollisionBehavior.Skip)
			{
				errorMessageObject.Description += " Change template operation will not be performed.";
			}
			else
			{
				errorMessageObject.Description += string.Format(" In any case, Template will be changed to '{0}'.", changeEntry.NewValue);
			}

			var error = new ContingencyEntry(ContingencyLevel.Collision, item.Database.Name, errorMessageObject);
			error.Behavior = behavior;

			context.AddContingencyEntry(error);
			
			this.Log(LogLevel.Warning, errorMessageObject.Description);
		}

		protected virtual void HandleNameChangedCollision(Item item, ChangeEntry changeEntry, string key, CollisionBehavior behavior, CommandInstallerContext context)
		{
			const string messageId = "NameHasBeenChangedMessage";
			var errorMessageObject = MessageFactory.GetMessage(
				messageId,
				item.ID.ToString(),
				item.Paths.FullPath,
				changeEntry.OldValue,
				item.Name,
				item.Database.Name);
			errorMessageObject.UniqueMessageID = key + "_name_changed";

			if (behavior == CollisionBehavior.Skip)
			{
				errorMessageObject.Description += " Change name operation will not be performed.";
			}
			else
			{
				errorMessageObject.Description += string.Format(" In any case, Name will be changed to '{0}'.", changeEntry.NewValue);
			}

			var error = new ContingencyEntry(ContingencyLevel.Collision, item.Database.Name, errorMessageObject);
			error.Behavior = behavior;
			context.AddContingencyEntry(error);

			this.Log(LogLevel.Warning, errorMessageObject.Description);
		}

		protected virtual void HandleParentChangedCollision(Item item, ChangeEntry changeEntry, string key, CollisionBehavior behavior, CommandInstallerContext context)
		{
			const string messageId = "ParentHasBeenChangedMessage";
			var errorMessageObject = MessageFactory.GetMessage(
				messageId,
				item.ID.ToString(),
				item.Paths.FullPath,
				changeEntry.OldValue,
				item.ParentID.ToString(),
				item.Database.Name);
			errorMessageObject.UniqueMessageID = key + "_parent_changed";
			if (behavior == CollisionBehavior.Skip)
			{
				errorMessageObject.Description += " Change parent operation will not be performed.";
			}
			else
			{
				errorMessageObject.Description += string.Format(" In any case, Parent will be changed to '{0}'.", changeEntry.NewValue);
			}

			var error = new ContingencyEntry(ContingencyLevel.Collision, item.Database.Name, errorMessageObject);
			error.Behavior = behavior;

			context.AddContingencyEntry(error);

			this.Log(LogLevel.Warning, errorMessageObject.Description);
		}

		/// <summary>
		/// Format orders entity ID, database name, then command prefix, e.g. "E_master_P". Without
		/// parameters the key has no entry-name suffix. The first parameter, when given, must be
		/// the ChangeEntry.
		/// </summary>
		protected override string GetCommandKey(ICommand command, PackageEntry entry, object[] parameters)
		{
			ChangeEntry changeEntry = null;
			if (parameters != null)
			{
				changeEntry = parameters[0] as ChangeEntry;
			}

			var cmd = command as ChangePropertyCommand;
			Assert.IsNotNull(cmd, "Command");
			string result = string.Format("{0}_{2}_{1}", command.EntityID, command.CommandPrefix, cmd.DatabaseName);
			if (changeEntry != null)
			{
				result += "_" + changeEntry.Name;
			}

			return result;
		}
	}
}
