// Stand-in for the CMS host's Sitecore.Resources.Media.MediaManager.
using System;

namespace Sitecore.Resources.Media
{
  public static class MediaManager
  {
    public static bool IsMediaUrl(string url)
    {
      throw new NotImplementedException("Media URLs are not in the stand-in yet.");
    }
  }
}
