// Stand-in for the CMS host's Sitecore.Data.Proxies.ProxyDisabler: switches off proxies while it lives; the stand-in has none, so it does nothing.
using System;

namespace Sitecore.Data.Proxies
{
  public class ProxyDisabler : IDisposable
  {
    public void Dispose()
    {
    }
  }
}
