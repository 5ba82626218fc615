// Stand-in for the CMS host's Sitecore.Security.Accounts.Role: a role, named with its domain.
namespace Sitecore.Security.Accounts
{
  public class Role
  {
    internal Role(string name)
    {
      Name = name;
    }

    public string Name { get; }

    // The role, null where there is none of that name.
    public static Role FromName(string roleName)
    {
      return AccountStore.Exists("aspnet_Roles", "LoweredRoleName", roleName) ? new Role(roleName) : null;
    }

    public static bool Exists(string roleName)
    {
      return AccountStore.Exists("aspnet_Roles", "LoweredRoleName", roleName);
    }
  }
}
