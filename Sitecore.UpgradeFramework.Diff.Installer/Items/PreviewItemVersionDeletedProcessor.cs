using Sitecore.Data.Items;
using Sitecore.Install.Framework;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  using Commands;

  /// <summary>
  /// The preview item version deleted processor.
  /// </summary>
  public class PreviewItemVersionDeletedProcessor : ItemVersionDeletedProcessor
  {
    /// <summary>
    /// Does not log.
    /// </summary>
    /// <param name="level">The level.</param>
    /// <param name="text">The text.</param>
    protected override void Log(LogLevel level, string text)
    {
    }

    /// <summary>
    /// Deletes the version.
    /// </summary>
    /// <param name="version">The version.</param>
    /// <param name="item">The item.</param>
    /// <returns>
    /// The item after deletion.
    /// </returns>
    protected override Item DeleteVersion(Item version, Item item)
    {
      return item;
    }
  }
}
