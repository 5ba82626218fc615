// Stand-in for the CMS host's Sitecore.Data.ItemRecords: a database's items by path or ID.
namespace Sitecore.Data
{
  public class ItemRecords
  {
    private readonly Database database;

    internal ItemRecords(Database database)
    {
      this.database = database;
    }

    public Items.Item this[string path]
    {
      get { return database.GetItem(path); }
    }

    public Items.Item this[ID id]
    {
      get { return database.GetItem(id); }
    }
  }
}
