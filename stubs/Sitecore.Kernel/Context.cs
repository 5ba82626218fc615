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

    [System.ThreadStatic]
    private static Security.Domains.Domain domain;

    // The domain accounts are looked up in: "sitecore" unless a DomainSwitcher says otherwise.
    public static Security.Domains.Domain Domain
    {
      get { return domain ?? Configuration.Factory.GetDomain("sitecore"); }
      set { domain = value; }
    }

    public static Globalization.Language Language
    {
      get { return Globalization.Language.Parse("en"); }
    }

    public static Layouts.PageContext Page
    {
      get { return new Layouts.PageContext(); }
    }
  }
}
