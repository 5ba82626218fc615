// Stand-in for the CMS host's Sitecore.Security.Accounts.User: a user, named with its domain.
namespace Sitecore.Security.Accounts
{
  public static class User
  {
    public static bool Exists(string userName)
    {
      return AccountStore.Exists("aspnet_Users", "LoweredUserName", userName);
    }
  }
}
