using Sitecore.Install.Framework;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  /// <summary>
  /// The preview add folder command installer.
  /// </summary>
  public class PreviewAddFolderCommandInstaller : AddFolderCommandInstaller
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
    /// Adds the folder.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="context">The context.</param>
    protected override void AddFolder(AddFolderCommand command, CommandInstallerContext context)
    {
      context.AddFolder(InstallerUtils.MapRelatedPath(command.FilePath));
    }

    /// <summary>
    /// Finishes this instance.
    /// </summary>
    public override void Finish()
    {
    }
  }
}
