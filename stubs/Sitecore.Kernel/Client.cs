// Stand-in for the CMS host's Sitecore.Client: the client's databases and items.
using System;
using Sitecore.Configuration;
using Sitecore.Data;
using Sitecore.Data.Items;

namespace Sitecore
{
  public static class Client
  {
    public static Database CoreDatabase
    {
      get { return Factory.GetDatabase("core"); }
    }

    public static Database GetDatabaseNotNull(string name)
    {
      Database database = Factory.GetDatabase(name);
      if (database == null)
      {
        throw new InvalidOperationException("Could not find database: " + name);
      }
      return database;
    }

    public static Item GetItemNotNull(string path, Database database)
    {
      Item item = database.GetItem(path);
      if (item == null)
      {
        throw new InvalidOperationException("Could not find item: " + path);
      }
      return item;
    }
  }
}
