/*
 * A data processor that Factory hands out as clones from its cache.
 */
namespace Sitecore.UpgradeFramework.Diff.Data
{
  public interface IDataProvider : IDataProcessor
  {
    object Clone();
  }
}
