// Stand-in for the role provider the CMS host configures in its web.config (<roleManager>): roles and the users in them
// in the aspnet_Roles and aspnet_UsersInRoles tables of the "core" database (AccountStore). A role or user that is not
// there is an error, as with the framework's SQL provider. Members nothing calls are not supported.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration.Provider;
using System.Web.Security;
using Sitecore.Data.DataProviders;

namespace Sitecore.Security.Accounts
{
  public class CoreRoleProvider : RoleProvider
  {
    public override string ApplicationName { get; set; }

    public override void Initialize(string name, NameValueCollection config)
    {
      base.Initialize(name, config);
      ApplicationName = config["applicationName"] ?? "sitecore";
    }

    public override void CreateRole(string roleName)
    {
      // Role names are not checked for commas here, unlike the framework's SQL provider, which
      // rejects such a name.
      if (RoleExists(roleName))
      {
        throw new ProviderException("The role '" + roleName + "' already exists.");
      }
      AccountStore.Api.Execute("INSERT INTO {0}aspnet_Roles{1} VALUES ({2}app{3}, {2}id{3}, {2}name{3}, {2}lowered{3}, NULL)",
        "app", AccountStore.ApplicationId(ApplicationName), "id", Guid.NewGuid(), "name", roleName, "lowered", roleName.ToLowerInvariant());
    }

    public override bool DeleteRole(string roleName, bool throwOnPopulatedRole)
    {
      Guid roleId = RoleId(roleName);
      if (throwOnPopulatedRole && GetUsersInRole(roleName).Length > 0)
      {
        throw new ProviderException("The role '" + roleName + "' has users.");
      }
      AccountStore.Api.Execute("DELETE FROM {0}aspnet_UsersInRoles{1} WHERE {0}RoleId{1} = {2}id{3}", "id", roleId);
      return AccountStore.Api.Execute("DELETE FROM {0}aspnet_Roles{1} WHERE {0}RoleId{1} = {2}id{3}", "id", roleId) > 0;
    }

    public override bool RoleExists(string roleName)
    {
      return Role.Exists(roleName);
    }

    public override string[] GetAllRoles()
    {
      // Roles of every application are listed, where the framework's SQL provider lists only those
      // of ApplicationName.
      return Names("SELECT {0}RoleName{1} FROM {0}aspnet_Roles{1} ORDER BY {0}RoleName{1}", null);
    }

    public override string[] GetRolesForUser(string username)
    {
      return Names("SELECT {0}r{1}.{0}RoleName{1} FROM {0}aspnet_Roles{1} {0}r{1} INNER JOIN {0}aspnet_UsersInRoles{1} {0}ur{1} ON {0}ur{1}.{0}RoleId{1} = {0}r{1}.{0}RoleId{1} " +
        "WHERE {0}ur{1}.{0}UserId{1} = {2}id{3} ORDER BY {0}r{1}.{0}RoleName{1}", UserId(username));
    }

    public override string[] GetUsersInRole(string roleName)
    {
      return Names("SELECT {0}u{1}.{0}UserName{1} FROM {0}aspnet_Users{1} {0}u{1} INNER JOIN {0}aspnet_UsersInRoles{1} {0}ur{1} ON {0}ur{1}.{0}UserId{1} = {0}u{1}.{0}UserId{1} " +
        "WHERE {0}ur{1}.{0}RoleId{1} = {2}id{3} ORDER BY {0}u{1}.{0}UserName{1}", RoleId(roleName));
    }

    public override bool IsUserInRole(string username, string roleName)
    {
      return Array.Exists(GetRolesForUser(username), role => string.Equals(role, roleName, StringComparison.OrdinalIgnoreCase));
    }

    public override void AddUsersToRoles(string[] usernames, string[] roleNames)
    {
      foreach (string roleName in roleNames)
      {
        Guid roleId = RoleId(roleName);
        foreach (string username in usernames)
        {
          // A user already in the role is skipped here; the framework's SQL provider throws a
          // ProviderException for it.
          if (!IsUserInRole(username, roleName))
          {
            AccountStore.Api.Execute("INSERT INTO {0}aspnet_UsersInRoles{1} VALUES ({2}user{3}, {2}role{3})", "user", UserId(username), "role", roleId);
          }
        }
      }
    }

    public override void RemoveUsersFromRoles(string[] usernames, string[] roleNames)
    {
      foreach (string roleName in roleNames)
      {
        Guid roleId = RoleId(roleName);
        foreach (string username in usernames)
        {
          // A user not in the role is passed over, where the framework's SQL provider throws a
          // ProviderException.
          AccountStore.Api.Execute("DELETE FROM {0}aspnet_UsersInRoles{1} WHERE {0}UserId{1} = {2}user{3} AND {0}RoleId{1} = {2}role{3}",
            "user", UserId(username), "role", roleId);
        }
      }
    }

    public override string[] FindUsersInRole(string roleName, string usernameToMatch)
    {
      throw new NotSupportedException();
    }

    private static Guid RoleId(string roleName)
    {
      Guid roleId = AccountStore.GetId("aspnet_Roles", "LoweredRoleName", "RoleId", roleName);
      if (roleId == Guid.Empty)
      {
        throw new ProviderException("The role '" + roleName + "' was not found.");
      }
      return roleId;
    }

    private static Guid UserId(string username)
    {
      Guid userId = AccountStore.GetId("aspnet_Users", "LoweredUserName", "UserId", username);
      if (userId == Guid.Empty)
      {
        throw new ProviderException("The user '" + username + "' was not found.");
      }
      return userId;
    }

    private static string[] Names(string sql, object id)
    {
      List<string> names = new List<string>();
      using (DataProviderReader reader = AccountStore.Api.CreateReader(sql, "id", id))
      {
        while (reader.Read())
        {
          names.Add(AccountStore.Api.GetString(0, reader));
        }
      }
      return names.ToArray();
    }
  }
}
