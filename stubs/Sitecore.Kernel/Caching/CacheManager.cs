// Stand-in for the CMS host's Sitecore.Caching.CacheManager: the stand-in reads items from its databases each time and
// keeps no caches to clear.
namespace Sitecore.Caching
{
  public static class CacheManager
  {
    public static void ClearAllCaches()
    {
    }
  }
}
