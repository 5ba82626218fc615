// Stand-in for the CMS host's Sitecore.Links.ItemLink: a link from a field of one item to another item.
using Sitecore.Data;

namespace Sitecore.Links
{
  public class ItemLink
  {
    public ItemLink(ID sourceItemID)
    {
      SourceItemID = sourceItemID;
    }

    public ID SourceItemID { get; }
  }
}
