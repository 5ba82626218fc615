// Stand-in for the CMS host's Sitecore.Data.DataSource: a database's items by ID, through its DataManager.
using Sitecore.Collections;

namespace Sitecore.Data
{
  public class DataSource
  {
    private readonly DataManager manager;

    internal DataSource(DataManager manager)
    {
      this.manager = manager;
    }

    public IDList GetChildIDs(ID itemID)
    {
      ItemDefinition item = manager.GetItemDefinition(itemID);
      return item == null ? new IDList() : manager.GetChildIDs(item);
    }
  }
}
