using Sitecore.Data.Items;
using Sitecore.UpgradeFramework.Diff.Installer;

namespace Sitecore.UpgradeFramework.Diff.Interfaces
{
  /// <summary>
  /// Applies one sub-command of a changed item (a property, field or version change) to the item and gives the item as
  /// it is afterwards.
  /// </summary>
  public interface IItemProcessor
  {
    Item Process(Item item, ICommand command, CommandInstallerContext context);
  }
}
