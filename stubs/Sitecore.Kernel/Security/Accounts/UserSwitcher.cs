// Stand-in for the CMS host's Sitecore.Security.Accounts.UserSwitcher: the stand-in checks no rights, so who the context
// user is changes nothing.
using System;

namespace Sitecore.Security.Accounts
{
  public class UserSwitcher : IDisposable
  {
    public UserSwitcher(string userName, bool isAuthenticated)
    {
    }

    public void Dispose()
    {
    }
  }
}
