// Stand-in for the CMS host's Sitecore.Data.Managers.ItemManager.
using System;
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

    // Creates the item, with no field values, under the destination (through the first data provider that takes it).
    public static Item AddFromTemplate(string itemName, ID templateID, Item destination, ID newID)
    {
      Database database = destination.Database;
      database.Engines.TemplateEngine.Reset();
      Array.Find(database.GetDataProviders(), p => p.CreateItem(newID, itemName, templateID, destination.InnerData.Definition, new DataProviders.CallContext()));
      return database.GetItem(newID);
    }
  }
}
