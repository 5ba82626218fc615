// Stand-in for the CMS host's Sitecore.Links.LinkDisabler: switches off link updating while it lives; the stand-in has none, so it does nothing.
using System;

namespace Sitecore.Links
{
  public class LinkDisabler : IDisposable
  {
    public void Dispose()
    {
    }
  }
}
