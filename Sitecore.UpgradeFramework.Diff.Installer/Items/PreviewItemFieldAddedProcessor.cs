using Sitecore.Data.Items;
using Sitecore.UpgradeFramework.Diff.Commands;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  /// <summary>
  /// The preview item field added processor: reports collisions, sets no field.
  /// </summary>
  public class PreviewItemFieldAddedProcessor : ItemFieldAddedProcessor
  {
    protected override void Log(LogLevel level, string text)
    {
    }

    protected override void AddField(Item versionedItem, AddFieldCommand addCommand)
    {
    }
  }
}
