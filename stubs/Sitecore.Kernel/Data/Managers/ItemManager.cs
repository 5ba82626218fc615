// Stand-in for the CMS host's Sitecore.Data.Managers.ItemManager.
using Sitecore.Data.Items;

namespace Sitecore.Data.Managers
{
  public static class ItemManager
  {
    public static ID ResolvePath(string path, Database database)
    {
      Item item = database.GetItem(path);
      return item == null ? null : item.ID;
    }

    public static Item AddFromTemplate(string itemName, ID templateID, Item destination, ID newID)
    {
      destination.Database.DataManager.CreateItem(newID, itemName, templateID, destination.InnerData.Definition);
      return destination.Database.GetItem(newID, destination.Language);
    }
  }
}
