// Stand-in for the CMS host's Sitecore.Security.AccessControl.AccessRule: the rights one account has on an item, as an
// access-rule string writes them: "au|" for a user or "ar|" for a role, the account's name, then its permissions, each
// followed by "|" ("pe|+item:read|pd|-item:write|": pe for the item itself, pd for its descendants).
using Sitecore.Security.Accounts;

namespace Sitecore.Security.AccessControl
{
  public class AccessRule
  {
    public Account Account { get; set; }

    internal string Permissions { get; set; }

    public override string ToString()
    {
      return (Account is User ? "au|" : "ar|") + Account.Name + "|" + Permissions;
    }
  }
}
