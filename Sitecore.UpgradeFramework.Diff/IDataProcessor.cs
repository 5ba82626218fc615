/*
 * Gives a processor a name; GetDataProvider matches it ignoring case.
 */
namespace Sitecore.UpgradeFramework.Diff
{
  public interface IDataProcessor
  {
    string Name { get; }
  }
}
