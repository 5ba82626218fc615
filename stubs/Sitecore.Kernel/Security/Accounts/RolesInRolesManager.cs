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
  }
}
