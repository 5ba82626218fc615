// Stand-in for the CMS host's Sitecore.Data.SqlServer.SqlServerDataProvider: the SQL data provider of a SQL Server
// database, created with its connection string.
using Sitecore.Data.DataProviders.Sql;

namespace Sitecore.Data.SqlServer
{
  public class SqlServerDataProvider : SqlDataProvider
  {
    public SqlServerDataProvider(string connectionString) : base(new SqlServerDataApi(connectionString))
    {
    }
  }
}
