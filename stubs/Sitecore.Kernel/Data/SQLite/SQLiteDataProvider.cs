// Stand-in for the CMS host's Sitecore.Data.SQLite.SQLiteDataProvider: the SQL data provider of a SQLite file, created
// with its connection string.
using Sitecore.Data.DataProviders.Sql;

namespace Sitecore.Data.SQLite
{
  public class SQLiteDataProvider : SqlDataProvider
  {
    public SQLiteDataProvider(string connectionString) : base(new SQLiteDataApi(connectionString))
    {
    }
  }
}
