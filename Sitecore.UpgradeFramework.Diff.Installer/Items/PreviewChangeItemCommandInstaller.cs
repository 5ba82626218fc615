using Sitecore.UpgradeFramework.Diff.Installer.Utils;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  /// <summary>
  /// The preview change item command installer.
  /// </summary>
  public class PreviewChangeItemCommandInstaller : ChangeItemCommandInstaller
  {
    /// <summary>
    /// Gets the command processor.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <returns>The processor.</returns>
    protected override Interfaces.IItemProcessor GetCommandProcessor(Interfaces.ICommand command)
    {
      return SinkItemFactory.GetCommandProcessor(command.CommandPrefix, UpgradeAction.Preview);
    }

    /// <summary>
    /// Does not log.
    /// </summary>
    /// <param name="level">The level.</param>
    /// <param name="text">The text.</param>
    protected override void Log(LogLevel level, string text)
    {
    }
  }
}
