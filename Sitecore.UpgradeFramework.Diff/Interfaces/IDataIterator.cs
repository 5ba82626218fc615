/*
 * Yields data items one at a time through successive Next calls.
 */
namespace Sitecore.UpgradeFramework.Diff.Interfaces
{
  public interface IDataIterator
  {
    IDataItem Next();
  }
}
