using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  /// <summary>
  /// The preview delete file command installer.
  /// </summary>
  public class PreviewDeleteFileCommandInstaller : DeleteFileCommandInstaller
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
    /// Removes the file.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="context">The context.</param>
    protected override void RemoveFile(DeleteFileCommand command, CommandInstallerContext context)
    {
      context.DeleteFile(InstallerUtils.MapRelatedPath(command.FilePath));
    }
  }
}
