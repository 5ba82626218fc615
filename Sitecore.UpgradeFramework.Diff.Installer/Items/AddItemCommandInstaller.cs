/*
 * Installs one serialized add-item command per package entry into a Sitecore database. Put
 * deserializes the command, and InstallLightweightItem finds any existing item or template
 * standard values, asks the shared CommandInstallerContext how to resolve a collision, and then
 * creates, moves, recreates or skips the item. The stored item is then re-read, and its versions
 * and shared fields are written through the version and field processors, keyed by the command
 * key. Missing templates, missing parents and existing items become contingency entries on the
 * context and log messages, and exceptions go to HandleError. Virtual hooks let a subclass replace
 * the database reads and writes.
 */
namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    using System;
    using System.Collections.Generic;
    using System.Xml;

    using Sitecore.Configuration;
    using Sitecore.Data;
    using Sitecore.Data.Fields;
    using Sitecore.Data.Items;
    using Sitecore.Data.Serialization.ObjectModel;
    using Sitecore.Diagnostics;
    using Sitecore.Globalization;
    using Sitecore.Install.Framework;
    using Sitecore.Reflection;
    using Sitecore.UpgradeFramework.Diff.Commands;
    using Sitecore.UpgradeFramework.Diff.Interfaces;
    using Sitecore.UpgradeFramework.Diff.Installer.Messages;
    using Sitecore.UpgradeFramework.Diff.Installer.Utils;
    using Sitecore.Xml;

    /// <summary>
    /// Represent installer for AddItemCommand
    /// </summary>
    public class AddItemCommandInstaller : BaseItemCommandInstaller
    {
        /// <summary>
        /// Put handler implementation
        /// </summary>
        /// <param name="entry">PackageEntry object</param>
        public override void Put(PackageEntry entry)
        {
            this.AssertInit();

            // The context is fetched before the try block, so a missing context throws straight to
            // the caller instead of going through HandleError.
            CommandInstallerContext context = CommandInstallerContext.GetContext(this.ProcessingContext);
            if (context == null)
            {
                throw new Exception("CommandInstallerContext is not set in current processing context.");
            }

            try
            {
                XmlReader reader = this.GetReader(entry);
                // The cast yields null when the entry holds some other command type, and the
                // assert below turns that into an exception that HandleError receives.
                AddItemCommand cmd = SerializationCommandFactory.DeserializeCommand(
                    reader,
                    SerializationCommandFactory.GetSerializationContext()) as AddItemCommand;

                Assert.IsNotNull(cmd, "Command");

                SyncItem newItem = cmd.AddedItem;
                Assert.IsNotNull(newItem, "Invalid entry key encountered during installation: " + entry.Key);

                Item sitecoreItem;
                // Returns how a collision was resolved and the item to fill. The item comes back
                // null when the command is skipped, when the template is missing or when creation
                // only registers the item, and in those cases nothing below runs.
                CollisionBehavior behavior = this.InstallLightweightItem(entry, newItem, cmd, context, out sitecoreItem);
                Assert.IsFalse(behavior == CollisionBehavior.None, "The version Install mode is not defined");

                // For example, entity ID 'E', prefix 'P' and database 'master' give the key
                // 'E_P_master', which is the root of every version and field key below.
                string key = this.GetCommandKey(cmd, entry);

                if (sitecoreItem != null)
                {
                    // Re-reads the item so that the version and field steps see the definition
                    // written during creation or move, not an earlier instance.
                    sitecoreItem = sitecoreItem.Database.GetItem(sitecoreItem.ID);

                    // Shared fields are still updated when the command is skipped; only the
                    // versions are left out.
                    if (behavior != CollisionBehavior.SkipCommand)
                    {
                        // For standard values, the package's version numbers are first aligned
                        // with the versions already stored, and the item is read again so the new
                        // copies are visible.
                        if (InstallerUtils.IsStandardValueItem(newItem, sitecoreItem.Database))
                        {
                            this.PrepareItem(sitecoreItem, newItem);
                            sitecoreItem = sitecoreItem.Database.GetItem(sitecoreItem.ID);
                        }

                        foreach (SyncVersion version in newItem.Versions)
                        {
                            this.InstallVersion(key, version, newItem, sitecoreItem, context);
                        }
                    }

                    this.UpdateSharedFields(key, sitecoreItem, newItem, context);
                }
            }
            catch (Exception ex)
            {
                this.HandleError(entry, ex, context);
            }
        }

        /// <summary>
        /// Ordinary items always get the package version installed. For standard values, an
        /// existing version with the same language and number is merged under a key such as
        /// 'E_P_master_en_1', so each version can be resolved separately. A missing version is
        /// installed instead.
        /// </summary>
        protected virtual void InstallVersion(string commandKey, SyncVersion version, SyncItem item, Item newItem, CommandInstallerContext context)
        {
            if (!InstallerUtils.IsStandardValueItem(item, newItem.Database))
            {
                new ItemVersionAddedProcessor().InstallVersion(
                    version,
                    item.ID,
                    item.Name,
                    item.MasterID,
                    newItem);
            }
            else
            {
                Item stdVersion = newItem.Database.GetItem(newItem.ID, Language.Parse(version.Language), Sitecore.Data.Version.Parse(version.Version));
                if (stdVersion != null && stdVersion.Versions.Count > 0)
                {
                    new ItemVersionAddedProcessor().MergeVersion(
                        $"{commandKey}_{version.Language}_{version.Version}",
                        item,
                        version,
                        stdVersion,
                        context);
                }
                else
                {
                    new ItemVersionAddedProcessor().InstallVersion(
                        version,
                        item.ID,
                        item.Name,
                        item.MasterID,
                        newItem);
                }
            }
        }

        /// <summary>
        /// The key is built from the deserialized command when there is one, and the cast means any
        /// non-null command must be a BaseItemCommand. When command is null, as after a failed
        /// deserialization, the package entry key and a fresh AddItemCommand prefix are used, so
        /// the entry must then be non-null.
        /// </summary>
        protected override string GetCommandKey(ICommand command, PackageEntry entry, params object[] parameters)
        {
            if (command != null)
            {
                return string.Format("{0}_{1}_{2}", command.EntityID, command.CommandPrefix, ((BaseItemCommand)command).DatabaseName);
            }

            // cmd is null when exception occurred
            return string.Format("{0}_{1}", entry.Key, new AddItemCommand().CommandPrefix);
        }

        /// <summary>
        /// Decides the collision behavior and hands back, through sitecoreItem, the item that the
        /// later steps fill.
        /// </summary>
        protected virtual CollisionBehavior InstallLightweightItem(PackageEntry entry, SyncItem item, AddItemCommand command, CommandInstallerContext context, out Item sitecoreItem)
        {
            CollisionBehavior behavior;

            // The database named in the serialized item must exist. Otherwise the assert throws
            // and Put passes the error to HandleError.
            Database database = Factory.GetDatabase(item.DatabaseName);
            Assert.IsNotNull(database, "database");

            sitecoreItem = database.GetItem(item.ID);

            // A standard values item that is not found by ID is looked up through its parent,
            // which is the template, so an existing standard values item with a different ID still
            // matches.
            if (sitecoreItem == null && InstallerUtils.IsStandardValueItem(item, database))
            {
                Item parentItem = this.GetItem(ID.Parse(item.ParentID), database, context);
                if (parentItem != null)
                {
                    TemplateItem template = new TemplateItem(parentItem);
                    sitecoreItem = template.StandardValues;
                }
            }

            // With nothing to collide with, the item is created and reported as Overwrite, which
            // satisfies Put's assert against None.
            if (sitecoreItem == null)
            {
                behavior = CollisionBehavior.Overwrite;
                sitecoreItem = this.CreateLightweightItem(CollisionBehavior.Overwrite, null, item, database, command, context);
            }
            else
            {
                string prefix = InstallerUtils.GetPrefix(sitecoreItem.ID.ToString(), item.ID);
                // The context decides how a collision with an existing item is resolved, looked up
                // by this command's key.
                behavior = context.GetBehavior(
                    this.GetCommandKey(command, null, null),
                    command,
                    prefix,
                    entry);

                // Standard values always overwrite, whatever the context chose, so their versions
                // and fields are merged into the existing item.
                if (InstallerUtils.IsStandardValueItem(item, database))
                {
                    behavior = CollisionBehavior.Overwrite;
                }

                // Rewrites the serialized ID to the stored one, so the later version, field and
                // move steps address the item that already exists, such as standard values found
                // through the template.
                if (string.Compare(sitecoreItem.ID.ToString(), item.ID, true) != 0)
                {
                    item.ID = sitecoreItem.ID.ToString();
                }

                sitecoreItem = this.CreateLightweightItem(behavior, sitecoreItem, item, database, command, context);
            }

            return behavior;
        }

        /// <summary>
        /// Applies the chosen behavior to an existing item. Standard values are returned untouched.
        /// Overwrite records a collision entry and then either recreates the item or moves and
        /// redefines it in place. SkipCommand records a collision entry and returns null, so Put
        /// installs nothing for it.
        /// </summary>
        protected virtual Item CreateLightweightItem(CollisionBehavior behavior, Item installedItem, SyncItem item, Database database, AddItemCommand command, CommandInstallerContext context)
        {
            if (installedItem == null)
            {
                return this.CreateLightweightItem(item, database, command, context);
            }

            if (InstallerUtils.IsStandardValueItem(item, database))
            {
                return installedItem;
            }

            switch (behavior)
            {
                // None is not a valid resolution here, so the assertion fails.
                case CollisionBehavior.None:
                    Error.Assert(false, "Item Install mode is undefined");
                    return null;
                case CollisionBehavior.Overwrite:
                    this.HandleItemCreation(false, item, command, context);

                    // An existing item with a different ID is deleted and recreated, except for
                    // items based on the Language template, which are kept and reused in place.
                    if (string.Compare(installedItem.ID.ToString(), item.ID, true) != 0 && installedItem
                            .TemplateID != TemplateIDs.Language)
                    {
                        return this.OverwriteItem(installedItem, item, database, command, context);
                    }
                    else
                    {
                        this.MoveItem(installedItem, item, command, context);
                        return installedItem;
                    }

                case CollisionBehavior.SkipCommand:
                default:
                    this.HandleItemCreation(true, item, command, context);
                    return null;
            }
        }

        /// <summary>
        /// Reuses the existing item. It is moved when its parent ID differs (case-insensitive
        /// compare), its stored data is cleared including shared data, and its name, master and
        /// template are rewritten so the package's versions install onto an emptied item.
        /// </summary>
        protected virtual void MoveItem(Item installedItem, SyncItem item, ICommand command, CommandInstallerContext context)
        {
            if (string.Compare(installedItem.ParentID.ToString(), item.ParentID, true) != 0)
            {
                // The new parent comes from GetParentItem, which records a parent-not-found
                // warning and resolves the parent from the item path through
                // ItemUtils.CreateParentFromPath.
                installedItem.MoveTo(this.GetParentItem(item.ItemPath, installedItem.Database, item, command, context));
            }

            this.RemoveVersions(installedItem, true);

            this.UpdateItemDefinition(installedItem, item);
        }

        /// <summary>
        /// Removes the existing item, sending it to the recycle bin when the bin is active, and
        /// then creates a fresh item from the serialized definition.
        /// </summary>
        protected virtual Item OverwriteItem(Item installedItem, SyncItem item, Database database, ICommand command, CommandInstallerContext context)
        {
            if (Settings.RecycleBinActive)
            {
                installedItem.Recycle();
            }
            else
            {
                installedItem.Delete();
            }

            return this.CreateLightweightItem(item, database, command, context);
        }

        /// <summary>
        /// Reports a collision with an existing item. The message text states whether the item is
        /// overwritten or the command is skipped, the command key becomes the message ID, and the
        /// Collision-level entry carries the behavior that was applied. The message is also logged
        /// as a warning.
        /// </summary>
        protected virtual void HandleItemCreation(bool skipCommand, SyncItem item, AddItemCommand command, CommandInstallerContext context)
        {
            string messageKey = "ItemAlreadyExistsMessage";
            Message message = MessageFactory.GetMessage(messageKey, item.ID, command.ItemPath, command.DatabaseName);
            if (skipCommand)
            {
                message.Description += " Add item command will not be performed.";
            }
            else
            {
                message.Description += " Item will be overwritten.";
            }

            message.UniqueMessageID = this.GetCommandKey(command, null, null);
            var entry = new ContingencyEntry(ContingencyLevel.Collision, command.DatabaseName, message);
            if (skipCommand)
            {
                entry.Behavior = CollisionBehavior.SkipCommand;
            }
            else
            {
                entry.Behavior = CollisionBehavior.Overwrite;
            }

            context.AddContingencyEntry(entry);
            this.Log(LogLevel.Warning, message.Description);
        }

        /// <summary>
        /// Writes each shared field from the package through the field processor as a change from
        /// an empty value to the package value. Each change is keyed by the command key plus the
        /// processor type name and the field ID.
        /// </summary>
        protected virtual void UpdateSharedFields(string commandKey, Item sitecoreItem, SyncItem item, CommandInstallerContext context)
        {
            if (sitecoreItem != null)
            {
                foreach (SyncField field in item.SharedFields)
                {
                    ItemFieldChangedProcessor processor = this.GetFieldProcessor();
                    ChangeEntry change = null;
                    // On standard values, an empty shared value is replaced by the field's default
                    // value, read with standard values not allowed, instead of being written as
                    // empty.
                    if (string.IsNullOrEmpty(field.FieldValue) && InstallerUtils.IsStandardValueItem(item, sitecoreItem.Database))
                    {
                        Field standardField = sitecoreItem.Fields[field.FieldID];
                        string defaultValue = string.Empty;
                        if (standardField != null)
                        {
                            defaultValue = standardField.GetValue(false, true);
                        }

                        change = new ChangeEntry("fieldvalue", string.Empty, defaultValue);
                    }
                    else
                    {
                        change = new ChangeEntry("fieldvalue", string.Empty, field.FieldValue);
                    }

                    Field sitecoreField = sitecoreItem.Fields[field.FieldID];

                    // Fields that the stored item does not have are skipped.
                    if (sitecoreField != null)
                    {
                        processor.Process(
                            commandKey + "_" + typeof(ItemFieldChangedProcessor) + "_" + field.FieldID,
                            sitecoreItem,
                            sitecoreField,
                            change,
                            null,
                            context);
                    }
                }
            }
        }

        /// <summary>
        /// Factory hook that lets a subclass change how shared fields are applied. A new processor
        /// is created for each field.
        /// </summary>
        protected virtual ItemFieldChangedProcessor GetFieldProcessor()
        {
            return new ItemFieldChangedProcessor();
        }

        /// <summary>
        /// Creates a new item under its serialized parent. Returns null when the item path is empty
        /// or the database is null.
        /// </summary>
        protected virtual Item CreateLightweightItem(SyncItem item, Database database, ICommand command, CommandInstallerContext context)
        {
            string path = item.ItemPath;
            Item newItem = null;

            if (path.Length > 0 && database != null)
            {
                Item parent = this.GetItem(ID.Parse(item.ParentID), database, context);
                // A missing parent is created from the item path unless the context chose
                // SkipCommand for this command's '_parent_not_found' key. If the parent stays
                // null, the overload below throws and Put passes the error to HandleError.
                if (parent == null)
                {
                    string key = this.GetCommandKey(command, null, null);
                    key += "_parent_not_found";
                    CollisionBehavior parentCollision = context.GetBehavior(key);

                    if (parentCollision != CollisionBehavior.SkipCommand)
                    {
                        parent = this.GetParentItem(path, database, item, command, context);
                    }
                }

                newItem = this.CreateLightweightItem(parent, item, database, command, path, context);
            }

            return newItem;
        }

        /// <summary>
        /// Plain database lookup, kept virtual so a subclass can serve lookups from elsewhere.
        /// </summary>
        protected virtual Item GetItem(ID id, Database database, CommandInstallerContext context)
        {
            return database.GetItem(id);
        }

        /// <summary>
        /// Adds the item under the destination with the package's name, template and ID, strips its
        /// automatically created versions and sets its definition. Returns null when the template
        /// is missing.
        /// </summary>
        protected virtual Item CreateLightweightItem(Item destination, SyncItem item, Database database, ICommand command, string path, CommandInstallerContext context)
        {
            if (destination == null)
            {
                throw new Exception("Could not find target item for: " + path + " (db: " + database.Name + ")");
            }

            if (!this.EnsureTemplateExists(item, database, command, context))
            {
                return null;
            }

            // Passing the serialized ID keeps the item's ID the same as in the package, so later
            // commands that address that ID find it.
            Item newItem = destination.Database.Engines.DataEngine.AddFromTemplate(item.Name, ID.Parse(item.TemplateID), destination, ID.Parse(item.ID));

            // remove all versions that are created automatically with the item. Required in case of commands are not performed in the proper order
            newItem.Versions.RemoveAll(true);
            this.UpdateItemDefinition(newItem, item);

            return newItem;
        }

        /// <summary>
        /// A missing template becomes an Error contingency entry with SkipCommand under the key
        /// '&lt;command key&gt;_template_not_found'. It is logged, and it makes item creation
        /// return null.
        /// </summary>
        protected virtual bool EnsureTemplateExists(SyncItem item, Database database, ICommand command, CommandInstallerContext context)
        {
            Item template = this.GetItem(ID.Parse(item.TemplateID), database, context);
            if (template != null)
            {
                return true;
            }

            string messageKey = "AddedItemTemplateNotFoundMessage";
            Message message = MessageFactory.GetMessage(messageKey, item.TemplateID, database.Name, item.ID, item.ItemPath);

            string key = this.GetCommandKey(command, null, null);
            key += "_template_not_found";

            message.UniqueMessageID = key;

            var contingencyEntry = new ContingencyEntry(ContingencyLevel.Error, database.Name, message);
            contingencyEntry.Behavior = CollisionBehavior.SkipCommand;
            context.AddContingencyEntry(contingencyEntry);

            this.Log(LogLevel.Error, message.Description);

           return false;
        }

        /// <summary>
        /// Handles the parent creation.
        /// </summary>
        /// <param name="item">The item.</param>
        /// <param name="key">The key.</param>
        /// <param name="context">Command installer context</param>
        protected virtual void HandleParentCreation(SyncItem item, string key, CommandInstallerContext context)
        {
            // Records a Warning entry with behavior Overwrite under the key the caller passes, and
            // logs it.
            string messageKey = "ParentNotFoundMessage";
            Message message = MessageFactory.GetMessage(messageKey, item.ParentID, item.ID, item.ItemPath, item.DatabaseName);
            message.UniqueMessageID = key;

            var entry = new ContingencyEntry(ContingencyLevel.Warning, item.DatabaseName, message);
            entry.Behavior = CollisionBehavior.Overwrite;

            context.AddContingencyEntry(entry);

            this.Log(LogLevel.Warning, message.Description);
        }

        /// <summary>
        /// Removes the item's data through the data engine for Language.Invariant. When
        /// removeSharedData is true, shared data is cleared as well.
        /// </summary>
        protected virtual void RemoveVersions(Item targetItem, bool removeSharedData)
        {
            targetItem.Database.Engines.DataEngine.RemoveData(targetItem.ID, Language.Invariant, removeSharedData);
        }

        protected virtual void UpdateItemDefinition(Item targetItem, SyncItem item)
        {
            // Name, master and template are written in one edit. ReadOnlyStatistics is set so that
            // saving does not update the item's statistics fields.
            targetItem.Editing.BeginEdit();
            targetItem.Name = item.Name;
            targetItem.MasterID = ID.Parse(item.MasterID);
            targetItem.TemplateID = ID.Parse(item.TemplateID);
            targetItem.RuntimeSettings.ReadOnlyStatistics = true;
            targetItem.Editing.EndEdit();
        }

        /// <summary>
        /// Always records the parent-not-found warning before resolving the parent, so every parent
        /// resolved here is reported.
        /// </summary>
        protected virtual Item GetParentItem(string path, Database database, SyncItem item, ICommand command, CommandInstallerContext context)
        {
            string key = this.GetCommandKey(command, null, null);
            key += "_parent_not_found";
            this.HandleParentCreation(item, key, context);

            return ItemUtils.CreateParentFromPath(database, path);
        }

        /// <summary>
        /// Makes the package's version numbers match the versions stored on the standard values
        /// item, one language at a time. Languages with no stored versions are left unchanged.
        /// </summary>
        protected virtual Item PrepareItem(Item item, SyncItem syncItem)
        {
            // get list of versions for each language
            var versions = new Dictionary<string, List<SyncVersion>>();

            foreach (var version in syncItem.Versions)
            {
                if (!versions.ContainsKey(version.Language))
                {
                    versions.Add(version.Language, new List<SyncVersion>());
                }

                versions[version.Language].Add(version);
            }

            // check whether enough versions already exist or should be created
            foreach (var versionKey in versions.Keys)
            {
                var languageItem = item.Database.GetItem(item.ID, Language.Parse(versionKey));
                if (languageItem != null && languageItem.Versions.Count != 0)
                {
                    // When there are too few stored versions, the latest is copied until the
                    // counts match. Both lists are then sorted by number, and each package version
                    // takes the stored number at the same position. For example, package versions
                    // 1, 2 and 3 against one stored version produce two copies, and the three
                    // package versions are renumbered to the three stored numbers in order.
                    if (languageItem.Versions.Count < versions[versionKey].Count)
                    {
                        Item latestVersion = languageItem.Database.GetItem(languageItem.ID, languageItem.Language, Sitecore.Data.Version.Latest);
                        this.CopyVersions(latestVersion, versions[versionKey].Count - languageItem.Versions.Count);

                        // Retrieve the latest version number to synchronize version numbers
                        var latestAfterCopy = languageItem.Database.GetItem(languageItem.ID, languageItem.Language, Sitecore.Data.Version.Latest);
                        var catalog = new List<Item>(latestAfterCopy.Versions.GetVersions());
                        catalog.Sort(new SitecoreVersionComparer()); // Required due to the ambiguous retrieval order of item versions
                        versions[versionKey].Sort(new SyncVersionComparer()); // Required due to the ambiguous retrieval order of item versions

                        for (int i = 0; i < catalog.Count; i++)
                        {
                            versions[versionKey][i].Version = catalog[i].Version.Number.ToString();
                        }
                    }

                    // When there are too many stored versions, only the newest package version is
                    // renumbered, to the latest stored number. For example, with stored versions 1
                    // to 4 and package versions 1 and 2, package version 2 becomes 4.
                    if (languageItem.Versions.Count > versions[versionKey].Count)
                    {
                        // Obtain the latest item version number
                        var latestVersion = languageItem.Database.GetItem(languageItem.ID, languageItem.Language, Sitecore.Data.Version.Latest);

                        // Resolve the item version number of the last version
                        versions[versionKey].Sort(new SyncVersionComparer());
                        versions[versionKey][versions[versionKey].Count - 1].Version = latestVersion.Version.Number.ToString();
                    }
                }
            }

            // Returns a fresh read of the item; Put re-reads it as well.
            return item.Database.GetItem(item.ID);
        }

        /// <summary>
        /// Adds count new versions to masterItem, each holding a copy of masterItem's versioned
        /// field values. Shared and unversioned fields are left out, and a count of zero or less
        /// adds no versions.
        /// </summary>
        protected virtual void CopyVersions(Item masterItem, int count)
        {
            for (int i = 0; i < count; i++)
            {
                Item newVersion = masterItem.Versions.AddVersion();
                // Loads every field so that the loop below also sees fields that have no stored
                // value.
                masterItem.Fields.ReadAll();
                if (newVersion != null)
                {
                    newVersion.Editing.BeginEdit();
                    foreach (Field field in masterItem.Fields)
                    {
                        if (!field.Shared && !field.Unversioned)
                        {
                            newVersion[field.ID] = field.Value;
                        }
                    }

                    newVersion.Editing.EndEdit();
                }
            }
        }

        /// <summary>
        /// Compares a Sitecore Item object by its version number
        /// </summary>
        protected class SitecoreVersionComparer : IComparer<Item>
        {
            /// <summary>
            /// Orders stored versions by ascending version number, for the position-by-position
            /// pairing in PrepareItem.
            /// </summary>
            public int Compare(Item x, Item y)
            {
                return x.Version.Number.CompareTo(y.Version.Number);
            }
        }

        /// <summary>
        /// Compares a Synchronisation Version object by its version number
        /// </summary>
        protected class SyncVersionComparer : IComparer<SyncVersion>
        {
            public int Compare(SyncVersion x, SyncVersion y)
            {
                // Parsing the version number to an int makes it possible to compare for example 2 with 10. 
                // A string compare will interpret the value 2 bigger then 10 because string compare start comparing left with left.
                var xNr = int.Parse(x.Version);
                // A non-numeric version string makes the sort throw, and Put passes that exception
                // to HandleError.
                var yNr = int.Parse(y.Version);
                return xNr.CompareTo(yNr);
            }
        }
    }
}
