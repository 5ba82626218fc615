// Stand-in for the CMS host's Sitecore.Security.AccessControl.AccessRule.
using Sitecore.Security.Accounts;

namespace Sitecore.Security.AccessControl
{
  public class AccessRule
  {
    public Account Account { get; set; }
  }
}
