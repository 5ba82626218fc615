using System;
using System.IO;
using System.Web;
using Sitecore.IO;

namespace Sitecore.V6DBConversion.Helpers
{
  /// <summary>
  /// Turns a file path of the installer (physical) into a path of the site that the pages link to and FileUtil.MapPath
  /// maps back: a file under the site's folder keeps its place; one outside it is copied into the site's temp folder.
  /// </summary>
  public class GetPathToLogFileHelper
  {
    public static string LocalLogFilePath(string path)
    {
      if (String.IsNullOrEmpty(path))
      {
        return null;
      }

      var siteRoot = Path.GetFullPath(HttpRuntime.AppDomainAppPath);
      var fullPath = Path.GetFullPath(path);
      if (fullPath.StartsWith(siteRoot, StringComparison.OrdinalIgnoreCase))
      {
        return "/" + fullPath.Substring(siteRoot.Length).TrimStart('/', '\\').Replace('\\', '/');
      }

      if (!File.Exists(fullPath))
      {
        return null;
      }

      var localPath = Utils.GetUniqueFilename("/temp/" + Path.GetFileName(fullPath));
      Directory.CreateDirectory(FileUtil.MapPath("/temp"));
      File.Copy(fullPath, FileUtil.MapPath(localPath));
      return localPath;
    }
  }
}
