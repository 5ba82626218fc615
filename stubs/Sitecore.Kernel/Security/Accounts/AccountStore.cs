// The stand-in's own: where the security accounts are kept, as the host's membership keeps them: the tables
// aspnet_Users, aspnet_Roles and RolesInRoles of the "core" database, names with their domain ("extranet\Employee").
using System.Linq;
using Sitecore.Configuration;
using Sitecore.Data.DataProviders;
using Sitecore.Data.DataProviders.Sql;

namespace Sitecore.Security.Accounts
{
  internal static class AccountStore
  {
    internal static SqlDataApi Api
    {
      get { return Factory.GetDatabase("core").GetDataProviders().OfType<SqlDataProvider>().First().Api; }
    }

    // Whether the table holds the name (in any case) in its column of lowered names.
    internal static bool Exists(string table, string loweredColumn, string name)
    {
      using (DataProviderReader reader = Api.CreateReader("SELECT COUNT(*) FROM {0}" + table + "{1} WHERE {0}" + loweredColumn + "{1} = {2}name{3}",
        "name", name.ToLowerInvariant()))
      {
        return reader.Read() && Api.GetInt(0, reader) > 0;
      }
    }
  }
}
