// Stand-in for the CMS host's Sitecore.Data.MasterRecords: a database's masters (branches) by ID.
using Sitecore.Data.Items;

namespace Sitecore.Data
{
  public class MasterRecords
  {
    private readonly Database database;

    internal MasterRecords(Database database)
    {
      this.database = database;
    }

    // The branch item, null where the ID names no branch.
    public Item this[ID id]
    {
      get
      {
        Item item = database.GetItem(id);
        return item != null && item.TemplateID == TemplateIDs.BranchTemplate ? item : null;
      }
    }
  }
}
