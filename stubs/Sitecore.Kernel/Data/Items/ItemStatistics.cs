// Stand-in for the CMS host's Sitecore.Data.Items.ItemStatistics: an item version's statistics fields.
namespace Sitecore.Data.Items
{
  public class ItemStatistics
  {
    private readonly Item item;

    internal ItemStatistics(Item item)
    {
      this.item = item;
    }

    public string Revision
    {
      get { return item[FieldIDs.Revision]; }
    }
  }
}
