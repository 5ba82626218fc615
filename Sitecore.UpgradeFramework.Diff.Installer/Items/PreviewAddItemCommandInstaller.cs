/*
 * Runs the add-item installation as a dry run. It keeps the flow of AddItemCommandInstaller but
 * overrides each step that writes to the database. New items are only registered as definitions in
 * the CommandInstallerContext, which GetItem consults before the database, so later commands in
 * the same run can find them. Moves, overwrites, version copies and logging do nothing, and
 * version and field changes go to preview processors. Contingency entries are still recorded, so
 * the collisions a real install would meet are reported.
 */
namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    using Sitecore.Data;
    using Sitecore.Data.Items;
    using Sitecore.Data.Serialization.ObjectModel;
    using Sitecore.Globalization;
    using Sitecore.UpgradeFramework.Diff.Installer.Utils;
    using Sitecore.UpgradeFramework.Diff.Interfaces;

    /// <summary>
    /// Installer for preview mode
    /// </summary>
    public class PreviewAddItemCommandInstaller : AddItemCommandInstaller
    {
        /// <summary>
        /// Items registered earlier in this preview are found in the context first; only other
        /// items come from the database.
        /// </summary>
        protected override Item GetItem(ID id, Database database, CommandInstallerContext context)
        {
            Item item;
            if (context.GetItem(id, database, out item))
            {
                return item;
            }

            return base.GetItem(id, database, context);
        }

        protected override void CopyVersions(Item masterItem, int count)
        {
            // do nothing
        }

        /// <summary>
        /// Returning null means preview creates no parent items. The overridden
        /// CreateLightweightItem ignores its destination, so a missing parent does not throw.
        /// </summary>
        protected override Item GetParentItem(string path, Database database, SyncItem item, ICommand command, CommandInstallerContext context)
        {
            return null;
        }

        protected override void Log(LogLevel level, string text)
        {
            // do nothing, because logging new items is not necessary for preview
        }

        protected override Item CreateLightweightItem(Item destination, SyncItem item, Database database, ICommand command, string path, CommandInstallerContext context)
        {
            //// destination not used

            if (!this.EnsureTemplateExists(item, database, command, context))
            {
                return null;
            }

            // The new item is kept only in the context, and null is returned so that Put skips its
            // versions and shared fields.
            context.AddItem(new ItemDefinition(ID.Parse(item.ID), item.Name, ID.Parse(item.TemplateID), ID.Parse(item.MasterID)), database);

            return null;
        }

        protected override Item OverwriteItem(Item installedItem, SyncItem item, Database database, ICommand command, CommandInstallerContext context)
        {
            // do nothing
            return null;
        }

        /// <summary>
        /// Existing items stay where they are. The base class still returns them, so their versions
        /// and shared fields go through the preview processors.
        /// </summary>
        protected override void MoveItem(Item installedItem, SyncItem item, ICommand command, CommandInstallerContext context)
        {
            // do nothing
        }

        protected override ItemFieldChangedProcessor GetFieldProcessor()
        {
            return new PreviewItemFieldChangedProcessor();
        }

        /// <summary>
        /// Makes the same choice as the base class: standard values with an existing version are
        /// merged under '&lt;command key&gt;_&lt;language&gt;_&lt;version&gt;', and anything else
        /// is installed. Both paths use the preview version processor.
        /// </summary>
        protected override void InstallVersion(string commandKey, SyncVersion version, SyncItem item, Item newItem, CommandInstallerContext context)
        {
            if (InstallerUtils.IsStandardValueItem(item, newItem.Database))
            {
                Item existingVersion = newItem.Database.GetItem(
                    newItem.ID,
                    Language.Parse(version.Language),
                    Sitecore.Data.Version.Parse(version.Version));

                if (existingVersion != null && existingVersion.Versions.Count > 0)
                {
                    string mergeKey = string.Format("{0}_{1}_{2}", commandKey, version.Language, version.Version);
                    new PreviewItemVersionAddedProcessor().MergeVersion(mergeKey, item, version, existingVersion, context);
                    return;
                }
            }

            new PreviewItemVersionAddedProcessor().InstallVersion(
                version,
                item.ID,
                item.Name,
                item.MasterID,
                newItem);
        }
    }
}
