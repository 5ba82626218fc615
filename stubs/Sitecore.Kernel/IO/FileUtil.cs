// Stand-in for the CMS host's Sitecore.IO.FileUtil: paths of the site. A path starting with "/" or "~" is a path of the
// site (its folder under the web server, else the program's folder), unless it already lies in that folder or is an
// existing file or folder of the machine.
using System;
using System.IO;
using System.Web.Hosting;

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

    public static string MapPath(string path)
    {
      string root = HostingEnvironment.IsHosted ? HostingEnvironment.ApplicationPhysicalPath : AppDomain.CurrentDomain.BaseDirectory;
      if (path.StartsWith(root) || !(path.StartsWith("/") || path.StartsWith("~")) || (Path.IsPathRooted(path) && (File.Exists(path) || Directory.Exists(path))))
      {
        return path;
      }
      return HostingEnvironment.IsHosted ? HostingEnvironment.MapPath(path) : Path.Combine(root, path.TrimStart('~', '/'));
    }

    public static string GetValidFilePath(string path)
    {
      return path;
    }

    public static bool FileExists(string path)
    {
      return File.Exists(MapPath(path));
    }

    public static string GetParentPath(string path)
    {
      int index = path.TrimEnd('/').LastIndexOf('/');
      return index < 0 ? string.Empty : path.Substring(0, index);
    }
  }
}
