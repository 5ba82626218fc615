// Stand-in for the CMS host's Sitecore.Data.Engines.DataEngine: creates items and removes their data.
using Sitecore.Data.Items;
using Sitecore.Globalization;

namespace Sitecore.Data.Engines
{
  public class DataEngine
  {
    private readonly Database database;

    internal DataEngine(Database database)
    {
      this.database = database;
    }

    // Creates the item, with no versions, under the destination.
    public Item AddFromTemplate(string itemName, ID templateID, Item destination, ID newID)
    {
      database.DataManager.CreateItem(newID, itemName, templateID, destination.InnerData.Definition);
      return database.GetItem(newID, destination.Language);
    }

    // Removes the item's versions in the language (Language.Invariant: in all languages), with its shared values if asked.
    public void RemoveData(ID itemID, Language language, bool removeSharedData)
    {
      database.DataManager.RemoveVersions(new ItemDefinition(itemID, string.Empty, ID.Null, ID.Null), language, removeSharedData);
    }
  }
}
