/*
 * Turns off logging and every write of the base version-added processor. Installing a version
 * gives no item, an already existing version is left alone, and field changes go to the preview
 * field-changed processor.
 */
using Sitecore.Globalization;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  using Sitecore.Diagnostics;
  using Sitecore.UpgradeFramework.Diff.Commands;
  using Sitecore.UpgradeFramework.Diff.Installer.Utils;
  using Sitecore.UpgradeFramework.Diff.Interfaces;
  using Sitecore.Data.Items;
  using Sitecore.Data.Serialization.ObjectModel;

  public class PreviewItemVersionAddedProcessor : ItemVersionAddedProcessor
  {
    protected override void Log(LogLevel level, string text)
    {
    }

    /// <summary>
    /// Returns null rather than an item, so no version is created and the caller gets no item from
    /// this step.
    /// </summary>
    public override Item InstallVersion(SyncVersion version, string itemID, string itemName, string masterID,
      Item sitecoreItem)
    {
      return null;
    }

    /// <summary>
    /// Field changes met while versions are handled go through this preview processor rather than
    /// one that writes field values.
    /// </summary>
    protected override ItemFieldChangedProcessor GetFieldProcessor()
    {
      return new PreviewItemFieldChangedProcessor();
    }

    /// <summary>
    /// Empty, so a version that already exists is left exactly as it is.
    /// </summary>
    protected override void ProcessExistingVersion(Item item, AddVersionCommand command, CommandInstallerContext context)
    {
    }
  }
}
