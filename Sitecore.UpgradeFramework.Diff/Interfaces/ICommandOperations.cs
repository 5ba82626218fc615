/*
 * Produces lists of add, delete or update commands for both ICommand and IDataItem.
 */
using System.Collections.Generic;

namespace Sitecore.UpgradeFramework.Diff.Interfaces
{
  public interface ICommandOperations
  {
    IList<ICommand> GenerateAddCommand();
    IList<ICommand> GenerateDeleteCommand();
    IList<ICommand> GenerateUpdateCommand(IDataItem dataItem);
  }
}
