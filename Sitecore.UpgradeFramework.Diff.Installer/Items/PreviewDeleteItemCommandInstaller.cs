/*
 * Runs the delete-item installer as a preview. Logging is silenced, Flush only checks
 * initialization, and this DeleteItem override records deletions in the shared context rather than
 * removing items.
 */
namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  using Sitecore.Globalization;
  using Sitecore.Sites;
  using Sitecore.Diagnostics;
  using Sitecore.UpgradeFramework.Diff.Installer.Utils;
  using Sitecore.UpgradeFramework.Diff.Commands;
  using Sitecore.Collections;
  using Security.Accounts;
  using Sitecore.Data;
  using Sitecore.Data.Items;

  public class PreviewDeleteItemCommandInstaller : DeleteItemCommandInstaller
  {
    public override void Flush()
    {
      AssertInit();
    }

    protected override void Log(LogLevel level, string text)
    {
    }

    /// <summary>
    /// Children are handled first, with Overwrite behavior and keys extended by each child's ID.
    /// The item itself is recorded only if HasChildren then reports none left.
    /// </summary>
    protected override void DeleteItem(Item item, string commandKey, CommandInstallerContext context)
    {
      if (HasChildren(item, context))
      {
        foreach (Item child in GetChildren(item, context))
        {
          DoDeleteItem(commandKey + "_" + child.ID, child, CollisionBehavior.Overwrite, context);
        }
      }

      if (!HasChildren(item, context))
      {
        context.DeleteItem(new ItemDefinition(item.ID, item.Name, item.TemplateID, item.MasterID), item.Database);
      }
    }
  }
}
