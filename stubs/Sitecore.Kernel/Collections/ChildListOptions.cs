// Stand-in for the CMS host's Sitecore.Collections.ChildListOptions: how an item's children are listed.
namespace Sitecore.Collections
{
  public enum ChildListOptions
  {
    None
  }
}
