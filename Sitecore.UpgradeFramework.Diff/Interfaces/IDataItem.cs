/*
 * Describes a comparable item with name and path properties that produces add, delete and update
 * commands, plus diff commands for a source and target pair.
 */
using System;
using System.Collections.Generic;

namespace Sitecore.UpgradeFramework.Diff.Interfaces
{
  public interface IDataItem : IComparable, ICommandOperations
  {
    string RelatedPath { get; }
    string ItemPath { get; }
    string RelatedFolderPath { get; }
    string Name { get; }
    string RootPath { get; }

    /// <param name="comparisonResult">source.CompareTo(target) == comparisonResult</param>
    IList<ICommand> GenerateDiff(IDataItem source, IDataItem target, int comparisonResult);
  }
}
