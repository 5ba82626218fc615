/*
 * Two merge modes, one keyed by ID, one by item.
 */
namespace Sitecore.V6DBConversion.Merging
{
  public enum MergeMode
  {
    ID,
    Item
  }
}
