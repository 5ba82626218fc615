// Stand-in for the CMS host's Sitecore.Context: the per-request item bag (one per thread here).
using System.Collections;

namespace Sitecore
{
  public static class Context
  {
    [System.ThreadStatic]
    private static Hashtable items;

    public static IDictionary Items
    {
      get { return items ?? (items = new Hashtable()); }
    }

    [System.ThreadStatic]
    private static Sites.SiteContext site;

    public static Sites.SiteContext Site
    {
      get { return site; }
      set { site = value; }
    }
  }
}
