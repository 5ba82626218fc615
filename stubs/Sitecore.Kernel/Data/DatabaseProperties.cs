// Stand-in for the CMS host's Sitecore.Data.DatabaseProperties: a database's properties (its Properties table).
namespace Sitecore.Data
{
  public class DatabaseProperties
  {
    private readonly Database database;

    internal DatabaseProperties(Database database)
    {
      this.database = database;
    }

    public string this[string name]
    {
      get { return database.DataManager.GetProperty(name); }
      set { database.DataManager.SetProperty(name, value); }
    }
  }
}
