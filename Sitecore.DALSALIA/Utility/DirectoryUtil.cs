/*
 * Creates a folder in the system temp directory and returns its path.
 */
using System;
using System.IO;

namespace Sitecore.DALSALIA.Utility
{
  public class DirectoryUtil
  {
    public static string GetTemporaryFolder()
    {
      // GetTempFileName creates an empty file to reserve a unique name. That file is deleted and
      // its name reused for a folder with dots replaced by spaces; for example, tmp1A2B.tmp
      // becomes tmp1A2B tmp.
      var temporaryFile = Path.GetTempFileName();
      if (File.Exists(temporaryFile))
      {
        File.Delete(temporaryFile);
      }
      var path = Path.Combine(Path.GetDirectoryName(temporaryFile), Path.GetFileName(temporaryFile).Replace('.', ' '));
      if (!Directory.Exists(path))
      {
        Directory.CreateDirectory(path);
      }

      return path;
    }
  }
}
