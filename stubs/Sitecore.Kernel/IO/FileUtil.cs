// Stand-in for the CMS host's Sitecore.IO.FileUtil: path joins and mapping onto the site's folder: appSetting "WebRoot",
// relative to the program's folder; the program's folder itself by default.
using System;
using System.Configuration;
using System.IO;

namespace Sitecore.IO
{
  public static class FileUtil
  {
    public static string MakePath(string part1, string part2)
    {
      return MakePath(part1, part2, '/');
    }

    // Joins two parts with one separator; an empty part gives the other.
    public static string MakePath(string part1, string part2, char separator)
    {
      if (string.IsNullOrEmpty(part1))
      {
        return part2 ?? string.Empty;
      }
      if (string.IsNullOrEmpty(part2))
      {
        return part1;
      }
      return part1.TrimEnd(separator) + separator + part2.TrimStart(separator);
    }

    // A rooted path is kept; a virtual one ("/bin/x.dll", "~/x") lies below the site's folder.
    public static string MapPath(string path)
    {
      if (Path.IsPathRooted(path) && File.Exists(path))
      {
        return path;
      }
      string root = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["WebRoot"] ?? string.Empty);
      return Path.Combine(root, path.TrimStart('~', '/', '\\'));
    }
  }
}
