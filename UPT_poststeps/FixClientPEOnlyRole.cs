namespace UPT_poststeps
{
  using Sitecore.SecurityModel;
  using Sitecore.Security.Accounts;

  public static class FixClientPEOnlyRole
  {
    public static void Run()
    {
      using (new SecurityDisabler())
      {
        // First find Client PE Only and get out if not there
        Role clientPERole = Role.FromName(@"sitecore\Sitecore Client Page Editor Only");
        if (clientPERole == null)
        {
          return;
        }

        // Second find employee role and get out if not there
        Role extranetEmployeeRole = Role.FromName(@"extranet\Employee");
        if (extranetEmployeeRole == null)
        {
          return;
        }

        RolesInRolesManager.RemoveRoleFromRole(extranetEmployeeRole, clientPERole);
      }
    }
  }
}
