// Stand-in for the CMS host's Sitecore.Data.BulkUpdateContext: switches off bulk-update optimisations while it lives; the stand-in has none, so it does nothing.
using System;

namespace Sitecore.Data
{
  public class BulkUpdateContext : IDisposable
  {
    public void Dispose()
    {
    }
  }
}
