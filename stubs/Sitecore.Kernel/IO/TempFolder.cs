// Stand-in for the CMS host's Sitecore.IO.TempFolder: copies a file into the site's /temp folder and gives its URL.
using System.IO;

namespace Sitecore.IO
{
  public static class TempFolder
  {
    public static string CreateTempFile(string filePath)
    {
      string url = "/temp/" + Path.GetFileName(FileUtil.MapPath(filePath));
      Directory.CreateDirectory(FileUtil.MapPath("/temp"));
      File.Copy(FileUtil.MapPath(filePath), FileUtil.MapPath(url), true);
      return url;
    }
  }
}
