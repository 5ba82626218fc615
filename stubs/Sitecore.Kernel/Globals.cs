// Stand-in for the CMS host's Sitecore.Globals: the host's shared services: the site's server utility and the link database.
using System.Web;
using Sitecore.Links;

namespace Sitecore
{
  public static class Globals
  {
    public static HttpServerUtility Server
    {
      get { return HttpContext.Current.Server; }
    }

    public static LinkDatabase LinkDatabase { get; } = new LinkDatabase();
  }
}
