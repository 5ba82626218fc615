// Stand-in for the CMS host's Sitecore.Data.Events.EventDisabler: switches off item events while it lives; the stand-in has none, so it does nothing.
using System;

namespace Sitecore.Data.Events
{
  public class EventDisabler : IDisposable
  {
    public void Dispose()
    {
    }
  }
}
