// Stand-in for the CMS host's Sitecore.Data.SqlServer.SqlServerDataApi: the SqlDataApi of a SQL Server database
// (System.Data.SqlClient): names in brackets, parameters "@name".
using System.Data;
using System.Data.SqlClient;
using Sitecore.Data.DataProviders.Sql;

namespace Sitecore.Data.SqlServer
{
  public class SqlServerDataApi : SqlDataApi
  {
    public SqlServerDataApi(string connectionString) : base(connectionString)
    {
    }

    public override string ParameterPrefix
    {
      get { return "@"; }
    }

    protected override string OpenQuote
    {
      get { return "["; }
    }

    protected override string CloseQuote
    {
      get { return "]"; }
    }

    protected override IDbConnection CreateConnection()
    {
      return new SqlConnection(ConnectionString);
    }
  }
}
