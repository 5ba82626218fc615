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

    // Whether the tables keep IDs as text rather than as 16 bytes: appSetting "SQLite.GuidAsString".
    public static bool GuidAsString
    {
      get { return string.Equals(System.Configuration.ConfigurationManager.AppSettings["SQLite.GuidAsString"], "true", System.StringComparison.OrdinalIgnoreCase); }
    }
  }
}
