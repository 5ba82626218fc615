/*
 * Deletes a content item described by a serialized delete command, after checking it against the
 * target database and the per-run CommandInstallerContext, which overlays pending item changes and
 * collects collision and warning entries. ProcessEntry deserializes the command, finds the item,
 * and checks three things: edits made since the package was built, children that remain, and a
 * moved path. For each problem it asks the context for a CollisionBehavior. DoDeleteItem keeps
 * templates that items still use, asks again when other items link to the target, and deletes
 * subtrees depth-first through DeleteItem. Flush later recycles or deletes whatever the context
 * holds in ItemsToBeDeleted.
 */
using System;
using System.Collections.Generic;
using Sitecore.Collections;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Data.Managers;
using Sitecore.Diagnostics;
using Sitecore.Install.Framework;
using Sitecore.Links;
using Sitecore.SecurityModel;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Settings = Sitecore.Configuration.Settings;
using System.Xml;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    public class DeleteItemCommandInstaller : BaseItemCommandInstaller
    {
        /// <summary>
        /// Entry point for each package entry. Any exception thrown while processing, including
        /// failed assertions for a wrong command type or an unknown database, goes to HandleError
        /// instead of propagating from here.
        /// </summary>
        public override void Put(PackageEntry entry)
        {
            var context = CommandInstallerContext.GetContext(ProcessingContext);
            // This check sits outside the try block, so a missing context is thrown to the caller
            // rather than routed to HandleError.
            if (context == null)
            {
                throw new Exception("CommandInstallerContext is not set in current processing context.");
            }
            try
            {
                ProcessEntry(entry, context);
            }
            catch (Exception ex)
            {
                HandleError(entry, ex, context);
            }
        }

        /// <summary>
        /// Builds the key under which the context stores and looks up behaviors for this command.
        /// With a command, the key joins EntityID, prefix and database name with underscores: "E",
        /// "P" and "master" give "E_P_master". The cast throws if the command is not a
        /// BaseItemCommand. Without a command, the key is the package entry key plus the prefix of
        /// a fresh DeleteItemCommand.
        /// </summary>
        protected override string GetCommandKey(ICommand command, PackageEntry entry, object[] parameters)
        {
            if (command != null)
            {
                return string.Format("{0}_{1}_{2}", command.EntityID, command.CommandPrefix, ((BaseItemCommand)command).DatabaseName);
            }
            else
            {
                return string.Format("{0}_{1}", entry.Key, new DeleteItemCommand().CommandPrefix);
            }
        }

        protected virtual void ProcessEntry(PackageEntry entry, CommandInstallerContext context)
        {
            XmlReader reader = GetReader(entry);

            // The factory result is cast with as, so an entry holding another kind of command
            // yields null. That null fails the assertion below, which Put then reports through
            // HandleError.
            DeleteItemCommand command = SerializationCommandFactory.DeserializeCommand(reader,
                    SerializationCommandFactory.GetSerializationContext()) as DeleteItemCommand;

            Assert.IsNotNull(command, "Command");

            Database database = Factory.GetDatabase(command.DatabaseName);
            Assert.IsNotNull(database, "Database");

            // The lookup goes through the context first, so an item that an earlier command in
            // this run removed or replaced is seen in that state rather than as stored in the
            // database.
            Item deletedItem = GetItem(ID.Parse(command.ItemID), database, context);

            // There is nothing to delete. The default HandleItemNotFound does nothing, so a
            // missing item is ignored unless a subclass overrides the hook.
            if (deletedItem == null)
            {
                HandleItemNotFound(command, entry, context);
                return;
            }

            // Computed once here so that DeleteItem can extend it with child IDs for nested keys.
            string commandKey = GetCommandKey(command, null, null);
            // Overwrite is the default, so an item with no edits, no children and no move goes
            // straight to DoDeleteItem.
            var behavior = CollisionBehavior.Overwrite;

            // A Skip answer to the modified-item question ends processing here. Any other answer
            // continues to the children and path checks, which may ask again.
            if (HasBeenModified(deletedItem, command, context))
            {
                behavior = HandleItemHasBeenChanged(deletedItem, command, context);
                if (behavior == CollisionBehavior.Skip)
                {
                    return;
                }
            }

            // Children that the context reports as removed do not count. The path test ignores
            // letter case, so a case-only rename is not a collision, while an item moved or
            // renamed since the package was built is.
            if (HasChildren(deletedItem, context) ||
                string.Compare(command.ItemPath, deletedItem.Paths.FullPath, true) != 0)
            {
                // The command is not null, so this produces the same key as commandKey; the entry
                // is passed to the context together with the command.
                behavior = context.GetBehavior(GetCommandKey(command, entry, null), command, string.Empty, entry);
                Assert.IsFalse(behavior == CollisionBehavior.Unknown, "Behavior is not defined");

                // Only Skip and Overwrite are reported here. Any other defined behavior falls
                // through to DoDeleteItem with that value.
                switch (behavior)
                {
                    case CollisionBehavior.Skip:
                        HandleItemHasCollision(false, command, deletedItem, entry, context, behavior);
                        return;
                    case CollisionBehavior.Overwrite:
                        HandleItemHasCollision(true, command, deletedItem, entry, context, behavior);
                        break;
                }
            }
            DoDeleteItem(commandKey, deletedItem, behavior, context);
        }

        /// <summary>
        /// Performs the deletions the context queued during Put. The installer must be initialized
        /// and a context must be set. Items go to the recycle bin when it is active.
        /// </summary>
        public override void Flush()
        {
            AssertInit();
            var context = CommandInstallerContext.GetContext(ProcessingContext);
            if (context == null)
            {
                throw new Exception("CommandInstallerContext is not set in current processing context.");
            }

            foreach (var item in context.ItemsToBeDeleted)
            {      
                if(Sitecore.Configuration.Settings.RecycleBinActive)
                    item.Recycle();
                else
                    item.Delete();
            }
        }

        /// <summary>
        /// Deletes one item unless the behavior is Skip. A template still used by existing items is
        /// reported as an error and kept; otherwise the reference check below can still veto the
        /// delete. Every path that keeps the item ends in RemoveContextReferers.
        /// </summary>
        protected virtual void DoDeleteItem(string commandKey, Item deletedItem, CollisionBehavior behavior, CommandInstallerContext context)
        {
            if (behavior == CollisionBehavior.Skip)
            {
                return;
            }

            // HandleTemplateHasBasedItems records Skip, and this branch never deletes, so a
            // template with live referers survives whatever behavior was passed in.
            if (HasBasedItems(deletedItem, context))
            {
                HandleTemplateHasBasedItems(deletedItem, commandKey, context);
            }
            else
            {
                // Returns Overwrite directly when nothing links to the item, so only items with
                // live referers trigger a behavior lookup.
                behavior = HandleHasReferences(deletedItem, commandKey, context);
                if (behavior == CollisionBehavior.Overwrite)
                {
                    DeleteItem(deletedItem, commandKey, context);
                    return;
                }
            }

            // Reached when the item stays. For a template this clears pending context operations
            // on its descendants.
            RemoveContextReferers(deletedItem, context);
        }

        /// <summary>
        /// Treats the item as changed when its versions across all languages differ from those
        /// recorded in the command. Counts are compared first, then the revision strings are sorted
        /// and compared without regard to case, so order does not matter: recorded {"b","A"} and
        /// current {"a","B"} both sort to a/A, b/B and match.
        /// </summary>
        protected virtual bool HasBeenModified(Item item, DeleteItemCommand command, CommandInstallerContext context)
        {
            var versions = item.Versions.GetVersions(true);

            // Ensures both lists have equal length, which keeps the index loop below in range.
            if (versions.Length != command.Versions.Count)
            {
                return true;
            }

            var syncVersions = new List<string>();
            var sitecoreversions = new List<string>();

            foreach (var version in command.Versions)
            {
                syncVersions.Add(version.Revision);
            }
            syncVersions.Sort(StringComparer.InvariantCultureIgnoreCase);
            
            foreach (var version in versions)
            {
                sitecoreversions.Add(version.Statistics.Revision);
            }
            sitecoreversions.Sort(StringComparer.InvariantCultureIgnoreCase);
            for (int i = 0; i < syncVersions.Count; i++)
            {
                if (string.Compare(syncVersions[i], sitecoreversions[i], true) != 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True only for a template that has at least one referer whose source item still resolves
        /// through GetItem. A non-template returns false.
        /// </summary>
        protected virtual bool HasBasedItems(Item item, CommandInstallerContext context)
        {
            if (TemplateManager.IsTemplate(item))
            {
                var links = GetReferers(item, context);
                if (links != null)
                {
                    return EnsureReferers(links, item, context);
                }
            }
            return false;
        }

        /// <summary>
        /// An empty array means no based items. Sources are resolved again through the context, so
        /// links from items removed earlier in the run are ignored.
        /// </summary>
        protected virtual bool EnsureReferers(ItemLink[] links, Item item, CommandInstallerContext context)
        {
            if (links.Length == 0)
            {
                return false;
            }
            for (int i = 0; i < links.Length; i++)
            {
                if (GetItem(links[i].SourceItemID, item.Database, context) != null)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Counts children as the context sees them. A child known to the context counts only if
        /// its context item is not null; a child unknown to the context counts as it is in the
        /// database. Three database children, one removed in the context, give a count of two and
        /// true.
        /// </summary>
        protected virtual bool HasChildren(Item item, CommandInstallerContext context)
        {
            int childCount = 0;
            if (item.HasChildren)
            {
                foreach (Item child in item.GetChildren(ChildListOptions.None))
                {
                    Item contextItem;
                    if (context.GetItem(child.ID, item.Database, out contextItem))
                    {
                        if (contextItem != null)
                        {
                            childCount++;
                        }
                    }

                    else
                        childCount++;
                }
            }

            if (childCount > 0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The context's answer wins whenever it has one, even a null that marks a removed item.
        /// Only ids the context does not know fall back to the database.
        /// </summary>
        protected virtual Item GetItem(ID id, Database database, CommandInstallerContext context)
        {
            Item item;
            if(context.GetItem(id, database, out item))
            {
                return item;
            }               
            return database.GetItem(id);
        }

        /// <summary>
        /// Uses the same filtering as HasChildren but returns the context's copy of each child, so
        /// later steps work on its pending state.
        /// </summary>
        protected virtual Item[] GetChildren(Item item, CommandInstallerContext context)
        {
            var children = new List<Item>();
            if (item.HasChildren)
            {
                foreach (Item child in item.GetChildren(ChildListOptions.None))
                {
                    Item contextItem;
                    if (context.GetItem(child.ID, item.Database, out contextItem))
                    {
                        if (contextItem != null)
                        {
                            children.Add(contextItem);
                        }
                    }
                    else
                    {
                        children.Add(child);
                    }
                }
            }

            return children.ToArray();
        }

        /// <summary>
        /// Deletes depth-first. Each effective child goes through DoDeleteItem with Overwrite and a
        /// key extended by the child ID, so reference and based-item checks still apply, and
        /// answers are stored, per child.
        /// </summary>
        protected virtual void DeleteItem(Item item, string commandKey, CommandInstallerContext context)
        {
            if (HasChildren(item, context))
            {
                foreach (Item childItem in GetChildren(item, context))
                {
                    DoDeleteItem(commandKey + "_" + childItem.ID, childItem, CollisionBehavior.Overwrite, context);
                }
            }

            // Checked again because a child kept by a reference or template check leaves the
            // parent with children, and then the parent is kept too.
            if (!HasChildren(item, context))
            {
                // Ordinary items are removed at once. Items for which
                // TemplateManager.IsTemplatePart is true are handed to the context as an
                // ItemDefinition instead.
                if (!Sitecore.Data.Managers.TemplateManager.IsTemplatePart(item))
                {
                    RemoveContextReferers(item, context);
                    if (Sitecore.Configuration.Settings.RecycleBinActive)
                        item.Recycle();
                    else
                        item.Delete();
                }
                else
                {
                    context.DeleteItem(new ItemDefinition(item.ID, item.Name, item.TemplateID, item.MasterID), item.Database);
                }
            }
        }

        /// <summary>
        /// Acts only on templates: it clears any operation the context has pending for each
        /// descendant, identified by ID, name, template and master ID. Other items are left alone.
        /// </summary>
        private void RemoveContextReferers(Item item, CommandInstallerContext context)
        {
            if (TemplateManager.IsTemplate(item))
            {
                foreach (Item subItem in item.Axes.GetDescendants())
                {
                    context.ClearItemOperation(new ItemDefinition(subItem.ID, subItem.Name, subItem.TemplateID, subItem.MasterID),
                                               subItem.Database);
                }
            }

        }

        /// <summary>
        /// Asks the link database for every item linking to the target, then drops links whose
        /// source does not resolve through GetItem. It walks the list backwards so RemoveAt does
        /// not shift entries not yet visited.
        /// </summary>
        protected virtual ItemLink[] GetReferers(Item deleteItem, CommandInstallerContext context)
        {
            LinkDatabase linkDb = Globals.LinkDatabase;

            var references = new List<ItemLink>(linkDb.GetReferers(deleteItem));

            for (int i = references.Count - 1; i >= 0; i--)
            {
                if (GetItem(references[i].SourceItemID, deleteItem.Database, context) == null)
                {
                    references.RemoveAt(i);
                }
            }

            return references.ToArray();
        }

        /// <summary>
        /// When live referers remain, asks the context for a behavior under commandKey plus
        /// "_has_referers" and records a Warning entry with the referer count. DoDeleteItem deletes
        /// only when this returns Overwrite.
        /// </summary>
        protected virtual CollisionBehavior HandleHasReferences(Item deleteItem, string commandKey, CommandInstallerContext context)
        {
            CollisionBehavior behavior = CollisionBehavior.Overwrite;

            ItemLink[] references = GetReferers(deleteItem, context);

            if (references.Length == 0)
            {
                return CollisionBehavior.Overwrite;
            }
                
            behavior = context.GetBehavior(commandKey + "_has_referers", null, string.Empty);
            Message message = MessageFactory.GetMessage("ItemHasReferersMessage", deleteItem.ID.ToString(), deleteItem.Paths.FullPath, deleteItem.Database.Name, references.Length.ToString());
            message.UniqueMessageID = commandKey + "_has_referers";
            if (behavior == CollisionBehavior.Skip)
            {
                message.Description += " The Delete item operation will not be performed.";
            }else
            {
                message.Description += " The item will be deleted.";
            }
            
            var entry = new ContingencyEntry(ContingencyLevel.Warning, deleteItem.Database.Name, message);
            entry.Behavior = behavior;
            context.AddContingencyEntry(entry);
            Log(LogLevel.Warning, message.Description);

            return behavior;
        }

        /// <summary>
        /// Records an Error entry with Skip as its behavior, which matches DoDeleteItem keeping the
        /// template.
        /// </summary>
        protected virtual void HandleTemplateHasBasedItems(Item deletedItem, string commandKey, CommandInstallerContext context)
        {            
            Message message = MessageFactory.GetMessage("TemplateIsInUseMessage", deletedItem.ID.ToString(), deletedItem.Paths.FullPath, deletedItem.Database.Name);
            message.UniqueMessageID = commandKey + "_has_based_items";
            var entry = new ContingencyEntry(ContingencyLevel.Error, deletedItem.Database.Name, message);
            entry.Behavior = CollisionBehavior.Skip;
            context.AddContingencyEntry(entry);
            Log(LogLevel.Error, message.Description);
         }

        /// <summary>
        /// Chooses the message from the behavior and the check that fired. With Overwrite, children
        /// give DeleteChildrenMessage and a moved item gives DeleteItemMessage. With Skip, children
        /// give DeleteSkipMessage and a moved item gives SkipMovedItemMessage. The unique ID equals
        /// the behavior key, which ties the report to the stored answer.
        /// </summary>
        protected virtual void HandleItemHasCollision(bool deleted, DeleteItemCommand command, Item deletedItem, PackageEntry entry,
                                               CommandInstallerContext context, CollisionBehavior behavior)
        {            
            Message message;

            if (deleted)
            {
                if (HasChildren(deletedItem, context))
                {
                    message = MessageFactory.GetMessage("DeleteChildrenMessage",
                                command.ItemID, command.ItemPath, command.DatabaseName);
                }
                else
                {
                    message = MessageFactory.GetMessage("DeleteItemMessage", command.ItemID,
                            command.ItemPath, command.DatabaseName);
                }
            }
            else
            {
                if (HasChildren(deletedItem, context))
                {
                    message = MessageFactory.GetMessage("DeleteSkipMessage", command.ItemID,
                            command.ItemPath, command.DatabaseName);
                }
                else
                {
                    message = MessageFactory.GetMessage("SkipMovedItemMessage", command.ItemID,
                            command.ItemPath, command.DatabaseName);
                }
            }

            message.UniqueMessageID = GetCommandKey(command, entry, null);            
            var contingencyEntry = new ContingencyEntry(ContingencyLevel.Collision, command.DatabaseName, message);
            contingencyEntry.Behavior = behavior;
            context.AddContingencyEntry(contingencyEntry);
            Log(LogLevel.Warning, message.Description);
        }

        /// <summary>
        /// Hook for items absent from both the context and the database. It is empty here, so such
        /// commands have no effect.
        /// </summary>
        protected virtual void HandleItemNotFound(DeleteItemCommand command, PackageEntry entry, CommandInstallerContext context)
        {
        }
        
        /// <summary>
        /// Asks for a behavior under the command key plus "_item_has_been_modified" and records a
        /// Warning entry whose text says whether the delete goes ahead. Returns the answer for
        /// ProcessEntry to act on.
        /// </summary>
        protected virtual CollisionBehavior HandleItemHasBeenChanged(Item deletedItem, DeleteItemCommand command, CommandInstallerContext context)
        {
            CollisionBehavior behavior = context.GetBehavior(GetCommandKey(command, null, null) + "_item_has_been_modified", null, string.Empty);
            Message message = MessageFactory.GetMessage("ItemHasBeenModifiedMessage", deletedItem.ID.ToString(), deletedItem.Paths.FullPath, deletedItem.Database.Name);
            message.UniqueMessageID = GetCommandKey(command, null, null) + "_item_has_been_modified";
            if (behavior == CollisionBehavior.Skip)
            {
                message.Description += " The Delete operation will not be performed.";
            }
            else
            {
                message.Description += " In any case item will be deleted.";
            }

            var entry = new ContingencyEntry(ContingencyLevel.Warning, command.DatabaseName, message);
            entry.Behavior = behavior;
            context.AddContingencyEntry(entry);
            Log(LogLevel.Warning, message.Description);
            return behavior;
        }
    }
}
