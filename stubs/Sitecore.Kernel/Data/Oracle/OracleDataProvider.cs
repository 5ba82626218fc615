// Stand-in for the CMS host's Sitecore.Data.Oracle.OracleDataProvider: the SQL data provider of an Oracle schema
// (Oracle.DataAccess), created with its connection string.
using Sitecore.Data.DataProviders.Sql;

namespace Sitecore.Data.Oracle
{
  public class OracleDataProvider : SqlDataProvider
  {
    public OracleDataProvider(string connectionString) : base(new OracleDataApi(connectionString))
    {
    }
  }
}
