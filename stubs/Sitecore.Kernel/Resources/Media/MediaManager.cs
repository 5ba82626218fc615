// Stand-in for the CMS host's Sitecore.Resources.Media.MediaManager: a media URL is one under "~/media/".
namespace Sitecore.Resources.Media
{
  public static class MediaManager
  {
    public static bool IsMediaUrl(string url)
    {
      return url.Contains("~/media/");
    }
  }
}
