/*
 * Adds a language version carried by an AddVersionCommand to an existing item, consulting the
 * CommandInstallerContext when that version number already exists. Process detects the clash and
 * reports it. Unless the answer is Skip, it clears the current version's fields, and
 * InstallVersion then writes the new version through a CoreItem builder before the item is
 * reloaded. MergeVersion is a separate path that feeds each synced field through an
 * ItemFieldChangedProcessor instead of writing the version wholesale.
 */
using System;
using Sitecore.Data.Fields;
using Sitecore.Data.Managers;
using Sitecore.Data.Serialization.ObjectModel;
using Sitecore.Data;
using Sitecore.Data.Items;
using Sitecore.Diagnostics;
using Sitecore.Globalization;
using Sitecore.Install;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.SecurityModel;
using Sitecore.UpgradeFramework.Diff.Interfaces;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    public class ItemVersionAddedProcessor : BaseInstaller, IItemProcessor
    {
        /// <summary>
        /// Returns the reloaded item after an install, or the unchanged item when the behavior is
        /// Skip.
        /// </summary>
        public Item Process(Item item, ICommand command, CommandInstallerContext context)
        {
            Assert.IsNotNull(item, "Item");
            var addVersion = command as AddVersionCommand;
            Assert.IsNotNull(addVersion, "Command");

            var language = Language.Parse(addVersion.AddedVersion.Language);
            var version = Sitecore.Data.Version.Parse(addVersion.AddedVersion.Version);

            // The item in the added version's language. If it is null or has no versions, no
            // collision is possible and Overwrite stands.
            var existVersionItem = item.Database.GetItem(item.ID, language);

            bool hasVersion = false;

            if (existVersionItem != null)
            {
                // Matching uses the version number within this language only: adding version 2
                // where the language holds versions 1 and 2 is a collision.
                var versions = existVersionItem.Versions.GetVersionNumbers(false);
                if (versions != null && versions.Length > 0)
                {
                    foreach (var itemVersion in versions)
                    {
                        if (itemVersion.Number == version.Number)
                        {
                            hasVersion = true;
                            break;
                        }
                    } 
                }
            }

            CollisionBehavior behavior = CollisionBehavior.Overwrite;

            if (hasVersion)
            {
                behavior = context.GetBehavior(GetCommandKey(addVersion, null, null), command, string.Empty, null);
                Assert.IsTrue(behavior != CollisionBehavior.Unknown, "Collision behavior in not defined");
                HandleCollision(item, addVersion, behavior, context);
            }

            // Runs both for new versions and for collisions answered with anything other than
            // Skip.
            if (behavior != CollisionBehavior.Skip)
            {
                // Empties the current version first, so its old field values do not survive
                // alongside the installed ones.
                ProcessExistingVersion(item, addVersion, context);
                InstallVersion(addVersion.AddedVersion, item.ID.ToString(), item.Name, item.MasterID.ToString(), item);
                return item.Database.GetItem(item.ID);
            }

            return item;
        }

        /// <summary>
        /// Sets every field of the existing version to null in a single edit. A failure cancels the
        /// edit and is recorded as a Collision entry with Overwrite behavior instead of being
        /// rethrown, so the new version is still installed.
        /// </summary>
        protected virtual void ProcessExistingVersion(Item item, AddVersionCommand command, CommandInstallerContext context)
        {
            var versionItem = item.Database.GetItem(item.ID, Language.Parse(command.Language),
                                          Sitecore.Data.Version.Parse(command.Version));

            if (versionItem == null)
            {
                return;
            }
            
            try
            {
                versionItem.Editing.BeginEdit();

                // ReadAll loads all fields, so the loop covers every field, not just those already
                // loaded.
                versionItem.Fields.ReadAll();
                foreach(Field field in versionItem.Fields)
                {
                    field.Value = null;    
                }

                versionItem.Editing.EndEdit();
            }catch(Exception ex)
            {
                versionItem.Editing.CancelEdit();
                Message message = MessageFactory.GetMessage("OverwriteVersionErrorMessage", command.Version,
                                                            command.Language, item.ID.ToString(),
                                                            item.Paths.FullPath, ex.ToString());
                message.UniqueMessageID = GetCommandKey(command, null, null) + "_overwrite_error";
                var entry = new ContingencyEntry(ContingencyLevel.Collision, command.DatabaseName, message);
                entry.Behavior = CollisionBehavior.Overwrite;
                context.AddContingencyEntry(entry);

                Log(LogLevel.Warning, message.Description);
            }         
        }

        /// <summary>
        /// Reports the clash as a Collision entry whose unique ID is the behavior key, with text
        /// saying whether the version will be skipped or overwritten.
        /// </summary>
        protected virtual void HandleCollision(Item item, AddVersionCommand command, CollisionBehavior behavior, CommandInstallerContext context)
        {
            Message message = MessageFactory.GetMessage("ItemHasVersionMessage", item.ID.ToString(), item.Paths.FullPath, command.Version, command.Language, command.DatabaseName);
            message.UniqueMessageID = GetCommandKey(command, null, null);
            if(behavior == CollisionBehavior.Skip)
            {
                message.Description += " Add version operation will not be performed";
            }
            else
            {
                message.Description += " Version will be overwritten.";
            }

            var entry = new ContingencyEntry(ContingencyLevel.Collision, command.DatabaseName, message);
            entry.Behavior = behavior;   
            context.AddContingencyEntry(entry);

            Log(LogLevel.Warning, message.Description);
        }

        /// <summary>
        /// The placeholders yield entity, prefix, database, language, version in that order: "E",
        /// "P", "master", "en", "1" give "E_P_master_en_1". Any command that is not an
        /// AddVersionCommand fails the assertion.
        /// </summary>
        protected override string GetCommandKey(ICommand command, Install.Framework.PackageEntry entry, object[] parameters)
        {
            AddVersionCommand addVersion = command as AddVersionCommand;
            Assert.IsNotNull(addVersion, "Command");

            return string.Format("{0}_{1}_{4}_{2}_{3}", command.EntityID, command.CommandPrefix, addVersion.Language, addVersion.Version, addVersion.DatabaseName);
        }

        /// <summary>
        /// For each synced field that exists on the target item, builds a change and passes it to a
        /// new field processor. The processor key is commandKey, the processor type's full name and
        /// the field ID. Fields the target lacks are skipped. When the synced value is empty and
        /// the synced item is a standard values item, the target's current value from
        /// GetValue(false, true) is used instead, or an empty string if the field is missing.
        /// </summary>
        public virtual Item MergeVersion(string commandKey, SyncItem item, SyncVersion version, Item sitecoreItem, CommandInstallerContext context)
        {
            foreach (SyncField field in version.Fields)
            {
                var fieldProcessor = GetFieldProcessor();
                
                ChangeEntry change;
                if (string.IsNullOrEmpty(field.FieldValue) && InstallerUtils.IsStandardValueItem(item, sitecoreItem.Database))
                {
                    var targetfield = sitecoreItem.Fields[field.FieldID];
                    string value = string.Empty;
                    if (targetfield != null)
                    {
                        value = targetfield.GetValue(false, true);
                    }
                    change = new ChangeEntry("fieldvalue", string.Empty, value);
                }
                else
                {
                    change = new ChangeEntry("fieldvalue", string.Empty, field.FieldValue);
                }

                var newfield = sitecoreItem.Fields[field.FieldID];

                if (newfield != null)
                {
                    fieldProcessor.Process(commandKey + "_" + typeof(ItemFieldChangedProcessor) + "_" + field.FieldID, sitecoreItem, newfield, change, null, context);
                }

            }
            
            // Reloaded from the database so the caller sees the values the processors wrote.
            return sitecoreItem.Database.GetItem(sitecoreItem.ID);
        }

        protected virtual ItemFieldChangedProcessor GetFieldProcessor()
        {
            return new ItemFieldChangedProcessor();
        }

        /// <summary>
        /// Builds the version from scratch: the package fields first, then every shared field of
        /// the current item that has a value, so shared values are carried into the new data.
        /// </summary>
        public virtual Item InstallVersion(SyncVersion version, string itemID, string itemName, string masterID, Item sitecoreItem)
        {
            var builder = new CoreItem.Builder(sitecoreItem.ID, itemName, sitecoreItem.TemplateID, sitecoreItem.Database.DataManager);
            Language language = Language.Parse(version.Language);
            builder.SetLanguage(language);
            builder.SetVersion(Sitecore.Data.Version.Parse(version.Version));
            builder.SetMasterID(ID.Parse(masterID));
            foreach (SyncField field in version.Fields)
            {
                BuildField(field, builder);
            }

            sitecoreItem.Fields.ReadAll();
            foreach(Field field in sitecoreItem.Fields)
            {
                if(field != null && field.Shared && field.GetValue(false, false) != null)
                {
                    builder.AddField(field.ID, field.GetValue(false, false));
                }
            }

            // ReadOnlyStatistics together with SaveAll makes the save keep the statistics fields
            // supplied by the package instead of stamping new ones.
            var item = new Item(builder.ItemData.Definition.ID, builder.ItemData, sitecoreItem.Database);
            item.Editing.BeginEdit();
            item.RuntimeSettings.ReadOnlyStatistics = true;            
            item.RuntimeSettings.SaveAll = true;
            item.Editing.EndEdit(false, true);
            // Reloaded by URI so a second edit can write the name, template and master ID from the
            // built definition.
            var resultItem = sitecoreItem.Database.GetItem(item.Uri.ToDataUri());
            resultItem.Editing.BeginEdit();
            resultItem.Name = item.InnerData.Definition.Name;
            resultItem.TemplateID = item.InnerData.Definition.TemplateID;
            resultItem.MasterID = item.InnerData.Definition.MasterID;
            resultItem.RuntimeSettings.ReadOnlyStatistics = true;
            resultItem.Editing.EndEdit();
            // Created and Updated values later than the current time are pulled back to now. Both
            // sides are ISO strings of the same fixed width, so an ordinal comparison orders them
            // chronologically.
            string now = DateUtil.IsoNow;

            bool created = string.Compare(resultItem[FieldIDs.Created], now, StringComparison.OrdinalIgnoreCase) > 0;
            bool updated = string.Compare(resultItem[FieldIDs.Updated], now, StringComparison.OrdinalIgnoreCase) > 0;

            if (created || updated)
            {
                resultItem.Editing.BeginEdit();
                resultItem.RuntimeSettings.ReadOnlyStatistics = true;
                if (created)
                {
                    resultItem[FieldIDs.Created] = now;
                }

                if (updated)
                {
                    resultItem[FieldIDs.Updated] = now;
                }
                resultItem.Editing.EndEdit();
            }

            // Returns the built item, not the reloaded resultItem.
            return item;
        }

        /// <summary>
        /// ID.Parse throws on a malformed field ID, which aborts the whole version install.
        /// </summary>
        private static void BuildField(SyncField field, CoreItem.Builder builder)
        {
            builder.AddField(ID.Parse(field.FieldID), field.FieldValue);
        }   
    }
}
