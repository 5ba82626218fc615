using Sitecore.Data.Fields;
using Sitecore.Data.Items;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  /// <summary>
  /// The preview item field deleted processor.
  /// </summary>
  public class PreviewItemFieldDeletedProcessor : ItemFieldDeletedProcessor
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
    /// Does nothing.
    /// </summary>
    /// <param name="field">The field.</param>
    /// <param name="versionedItem">The versioned item.</param>
    public override void DeleteField(Field field, Item versionedItem)
    {
    }
  }
}
