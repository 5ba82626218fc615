// Stand-in for the CMS host's Sitecore.Security.Accounts.RolesInRolesManager: which roles are members of which.
namespace Sitecore.Security.Accounts
{
  public static class RolesInRolesManager
  {
    // The member role is no longer a member of the target role.
    public static void RemoveRoleFromRole(Role memberRole, Role targetRole)
    {
      AccountStore.Api.Execute("DELETE FROM {0}RolesInRoles{1} WHERE LOWER({0}MemberRoleName{1}) = {2}member{3} AND LOWER({0}TargetRoleName{1}) = {2}target{3}",
        "member", memberRole.Name.ToLowerInvariant(), "target", targetRole.Name.ToLowerInvariant());
    }

    // Whether the member role is a member of the target role (directly, or also through other roles where asked).
    public static bool IsRoleInRole(Role memberRole, Role targetRole, bool includeIndirectMembership)
    {
      using (Data.DataProviders.DataProviderReader reader = AccountStore.Api.CreateReader(
        "SELECT {0}TargetRoleName{1} FROM {0}RolesInRoles{1} WHERE LOWER({0}MemberRoleName{1}) = {2}member{3}", "member", memberRole.Name.ToLowerInvariant()))
      {
        System.Collections.Generic.List<string> targets = new System.Collections.Generic.List<string>();
        while (reader.Read())
        {
          targets.Add(AccountStore.Api.GetString(0, reader));
        }
        return targets.Exists(t => string.Equals(t, targetRole.Name, System.StringComparison.OrdinalIgnoreCase))
          || includeIndirectMembership && targets.Exists(t => IsRoleInRole(new Role(t), targetRole, true));
      }
    }

    public static void AddRoleToRole(Role memberRole, Role targetRole)
    {
      AccountStore.Api.Execute("INSERT INTO {0}RolesInRoles{1} ({0}Id{1}, {0}MemberRoleName{1}, {0}TargetRoleName{1}, {0}ApplicationName{1}, {0}Created{1}) VALUES ({2}id{3}, {2}member{3}, {2}target{3}, {2}application{3}, {2}created{3})",
        "id", System.Guid.NewGuid(), "member", memberRole.Name, "target", targetRole.Name, "application", "sitecore", "created", System.DateTime.UtcNow);
    }
  }
}
