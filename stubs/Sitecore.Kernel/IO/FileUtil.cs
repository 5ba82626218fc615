// Stand-in for the CMS host's Sitecore.IO.FileUtil: path joins and mapping onto the program's folder.
using System;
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

    // A rooted path is kept; a virtual one ("/bin/x.dll", "~/x") lies below the program's folder.
    public static string MapPath(string path)
    {
      if (Path.IsPathRooted(path) && File.Exists(path))
      {
        return path;
      }
      return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.TrimStart('~', '/', '\\'));
    }
  }
}
