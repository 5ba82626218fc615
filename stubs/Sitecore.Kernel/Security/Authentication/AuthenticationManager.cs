// Stand-in for the CMS host's Sitecore.Security.Authentication.AuthenticationManager: checks a user's name ("domain\\name")
// and password against the accounts kept in core's aspnet tables (passwords stored in clear, format 0).
using Sitecore.Data.DataProviders;
using Sitecore.Security.Accounts;

namespace Sitecore.Security.Authentication
{
  public static class AuthenticationManager
  {
    public static bool Login(string userName, string password)
    {
      using (DataProviderReader reader = AccountStore.Api.CreateReader(
        "SELECT {0}m{1}.{0}Password{1} FROM {0}aspnet_Users{1} {0}u{1} INNER JOIN {0}aspnet_Membership{1} {0}m{1} ON {0}m{1}.{0}UserId{1} = {0}u{1}.{0}UserId{1} " +
        "WHERE {0}u{1}.{0}LoweredUserName{1} = {2}name{3} AND {0}m{1}.{0}PasswordFormat{1} = 0 AND {0}m{1}.{0}IsApproved{1} = 1 AND {0}m{1}.{0}IsLockedOut{1} = 0",
        "name", userName.ToLowerInvariant()))
      {
        return reader.Read() && AccountStore.Api.GetString(0, reader) == password;
      }
    }
  }
}
