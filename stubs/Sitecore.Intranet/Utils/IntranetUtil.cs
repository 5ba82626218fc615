// Stand-in for the intranet module's Sitecore.Intranet.Utils.IntranetUtil.
using Sitecore.Sites;

namespace Sitecore.Intranet.Utils
{
  public static class IntranetUtil
  {
    // The site of the current request (Context.Site).
    public static SiteContext CurrentIntranetSite
    {
      get { return Context.Site; }
    }
  }
}
