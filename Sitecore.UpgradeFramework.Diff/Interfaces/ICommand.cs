/*
 * Describes a command that generates further commands, applies filters and serializes to XML.
 */
using System.Collections.Generic;
using Sitecore.UpgradeFramework.Diff.Configuration;

namespace Sitecore.UpgradeFramework.Diff.Interfaces
{
  public interface ICommand : ICommandOperations, ISerializable
  {
    string CommandPrefix { get; }
    string Description { get; }
    string EntityID { get; }
    string EntityPath { get; }
    string Parent { get; }
    /// <summary>
    /// Overload taking a command, besides the data-item version inherited from ICommandOperations.
    /// </summary>
    IList<ICommand> GenerateUpdateCommand(ICommand command);
    void ApplyFilter(ICommandFilter filter);
    bool IsEmpty { get; }
    CollisionBehavior CollisionBehavior { get; set; }
  }
}
