// Stand-in for the CMS host's Sitecore.Data.Items.BranchItem: a branch (master) item.
namespace Sitecore.Data.Items
{
  public class BranchItem
  {
    private readonly Item item;

    public BranchItem(Item item)
    {
      this.item = item;
    }

    public static explicit operator BranchItem(Item item)
    {
      return item == null ? null : new BranchItem(item);
    }
  }
}
