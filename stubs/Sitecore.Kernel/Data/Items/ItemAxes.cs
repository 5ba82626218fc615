// Stand-in for the CMS host's Sitecore.Data.Items.ItemAxes: items found from an item.
namespace Sitecore.Data.Items
{
  public class ItemAxes
  {
    private readonly Item item;

    internal ItemAxes(Item item)
    {
      this.item = item;
    }

    // A query that is an item's path, read in this item's language.
    public Item SelectSingleItem(string query)
    {
      return item.Database.GetItem(query, item.Language);
    }

    // The item's children, their children and so on.
    public Item[] GetDescendants()
    {
      System.Collections.Generic.List<Item> descendants = new System.Collections.Generic.List<Item>();
      foreach (Item child in item.Children)
      {
        descendants.Add(child);
        descendants.AddRange(child.Axes.GetDescendants());
      }
      return descendants.ToArray();
    }

    public bool IsAncestorOf(Item other)
    {
      for (Item parent = other.Parent; parent != null; parent = parent.Parent)
      {
        if (parent.ID == item.ID)
        {
          return true;
        }
      }
      return false;
    }
  }
}
