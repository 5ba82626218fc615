using Sitecore.UpgradeFramework.Diff.Commands;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  /// <summary>
  /// The preview add file command installer: records the file as added, writes and backs up nothing.
  /// </summary>
  public class PreviewAddFileCommandInstaller : AddFileCommandInstaller
  {
    /// <summary>
    /// Does not log.
    /// </summary>
    /// <param name="level">The level.</param>
    /// <param name="text">The text.</param>
    protected override void Log(LogLevel level, string text)
    {
    }

    protected override void BackupFile(string path, AddFileCommand command, CommandInstallerContext context)
    {
    }

    protected override void AddFile(string path, AddFileCommand command, CommandInstallerContext context)
    {
      context.AddFile(path);
    }

    /// <summary>
    /// Adds no post action.
    /// </summary>
    public override void Finish()
    {
      this.AssertInit();
    }
  }
}
