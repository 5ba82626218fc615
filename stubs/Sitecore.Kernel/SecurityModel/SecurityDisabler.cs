// Stand-in for the CMS host's Sitecore.SecurityModel.SecurityDisabler: turns access checks off while it lives. The
// stand-in checks no access rights, so there is nothing to turn off.
using System;

namespace Sitecore.SecurityModel
{
  public class SecurityDisabler : IDisposable
  {
    public void Dispose()
    {
    }
  }
}
