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

    // The ID of the application the accounts belong to ("sitecore").
    internal static System.Guid ApplicationId(string applicationName)
    {
      using (DataProviderReader reader = Api.CreateReader("SELECT {0}ApplicationId{1} FROM {0}aspnet_Applications{1} WHERE {0}LoweredApplicationName{1} = {2}name{3}",
        "name", applicationName.ToLowerInvariant()))
      {
        return reader.Read() ? Api.GetGuid(0, reader) : System.Guid.Empty;
      }
    }

    // The ID of the user or role (by its table, column of lowered names and name), Guid.Empty where there is none.
    internal static System.Guid GetId(string table, string loweredColumn, string idColumn, string name)
    {
      using (DataProviderReader reader = Api.CreateReader("SELECT {0}" + idColumn + "{1} FROM {0}" + table + "{1} WHERE {0}" + loweredColumn + "{1} = {2}name{3}",
        "name", name.ToLowerInvariant()))
      {
        return reader.Read() ? Api.GetGuid(0, reader) : System.Guid.Empty;
      }
    }
  }
}
