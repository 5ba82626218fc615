// Stand-in for the CMS host's Sitecore.SecurityModel.DomainManager: the security domains; here the domains the stored
// users and roles are named in ("extranet" of "extranet\Employee"), by name.
using System.Collections.Generic;
using Sitecore.Data.DataProviders;
using Sitecore.Data.DataProviders.Sql;
using Sitecore.Security.Accounts;

namespace Sitecore.SecurityModel
{
  public static class DomainManager
  {
    public static IEnumerable<string> GetDomainNames()
    {
      SortedSet<string> names = new SortedSet<string>(System.StringComparer.OrdinalIgnoreCase);
      SqlDataApi api = AccountStore.Api;
      using (DataProviderReader reader = api.CreateReader("SELECT {0}UserName{1} FROM {0}aspnet_Users{1} UNION SELECT {0}RoleName{1} FROM {0}aspnet_Roles{1}"))
      {
        while (reader.Read())
        {
          string name = api.GetString(0, reader);
          if (name.IndexOf('\\') > 0)
          {
            names.Add(name.Substring(0, name.IndexOf('\\')));
          }
        }
      }
      return names;
    }
  }
}
