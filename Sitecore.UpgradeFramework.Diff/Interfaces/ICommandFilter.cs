/*
 * Filters a command, returning the resulting command, and duplicates itself.
 */
namespace Sitecore.UpgradeFramework.Diff.Interfaces
{
  public interface ICommandFilter
  {
    ICommand FilterCommand(ICommand command);

    ICommandFilter Clone();
  }
}
