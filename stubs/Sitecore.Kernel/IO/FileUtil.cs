// Stand-in for the CMS host's Sitecore.IO.FileUtil: path joins and paths of the site. A path of the site ("/bin/x.dll", "~/x",
// "layouts/x.aspx") lies in the site's folder: under the web server its folder, else appSetting "WebRoot", relative to the
// program's folder (the program's folder itself by default); a path already in that folder, or an existing file of the
// machine, is kept (not a folder: "/" and "/bin" are paths of the site).
using System;
using System.Configuration;
using System.IO;
using System.Runtime.CompilerServices;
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
      // ASP.NET marks its application's domain with ".appPath"; outside it System.Web is left alone (under Mono it takes
      // over the configuration).
      bool hosted = AppDomain.CurrentDomain.GetData(".appPath") != null;
      string root = hosted ? HostedRoot()
        : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["WebRoot"] ?? string.Empty);
      if (path.StartsWith(root) || (Path.IsPathRooted(path) && File.Exists(path)))
      {
        return path;
      }
      return hosted && (path.StartsWith("/") || path.StartsWith("~")) ? HostedMapPath(path) : Path.Combine(root, path.TrimStart('~', '/', '\\'));
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string HostedRoot()
    {
      return HostingEnvironment.ApplicationPhysicalPath;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private static string HostedMapPath(string path)
    {
      return HostingEnvironment.MapPath(path);
    }

    // Creates the folder the file path lies in.
    public static void EnsureFolder(string filePath)
    {
      Directory.CreateDirectory(Path.GetDirectoryName(MapPath(filePath)));
    }

    public static string GetFileName(string path)
    {
      return Path.GetFileName(path);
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
