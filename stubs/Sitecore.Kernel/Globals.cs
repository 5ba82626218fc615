// Stand-in for the CMS host's Sitecore.Globals: the host's shared services.
using Sitecore.Links;

namespace Sitecore
{
  public static class Globals
  {
    public static LinkDatabase LinkDatabase { get; } = new LinkDatabase();
  }
}
