// Stand-in for the CMS host's Sitecore.Data.SQLite.SQLiteDataApi: the SqlDataApi of a SQLite file (System.Data.SQLite).
using System.Data;
using System.Data.SQLite;
using Sitecore.Data.DataProviders.Sql;

namespace Sitecore.Data.SQLite
{
  public class SQLiteDataApi : SqlDataApi
  {
    public SQLiteDataApi(string connectionString) : base(connectionString)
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
      return new SQLiteConnection(ConnectionString);
    }
  }
}
