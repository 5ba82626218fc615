using Sitecore.UpgradeFramework.Diff.Commands;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  /// <summary>
  /// The preview change file command installer: records the file as written, writes and backs up nothing.
  /// </summary>
  public class PreviewChangeFileCommandInstaller : ChangeFileCommandInstaller
  {
    /// <summary>
    /// Does not log.
    /// </summary>
    /// <param name="level">The level.</param>
    /// <param name="text">The text.</param>
    protected override void Log(LogLevel level, string text)
    {
    }

    protected override void BackupFile(string path, ChangeFileCommand command, CommandInstallerContext context)
    {
    }

    protected override void ReplaceFile(string path, ChangeFileCommand command, CommandInstallerContext context)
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
