using System;
using System.Collections.Generic;
using System.IO;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Installer.Files
{
  /// <summary>
  /// One file system operation of the post step, and the line of a batch file that does it by hand.
  /// </summary>
  public class FileOperation
  {
    private static readonly bool Windows = Path.DirectorySeparatorChar == '\\';

    private readonly string line;
    private readonly Action action;

    private FileOperation(string windowsLine, string unixLine, Action action, params string[] paths)
    {
      this.line = string.Format(Windows ? windowsLine : unixLine, paths);
      this.action = action;
    }

    public static FileOperation CreateFolder(string path)
    {
      return new FileOperation("md \"{0}\"", "mkdir -p '{0}'", () => Directory.CreateDirectory(path), path);
    }

    public static FileOperation CopyFile(string source, string target)
    {
      return new FileOperation("copy /Y \"{0}\" \"{1}\"", "mkdir -p \"$(dirname '{1}')\" && cp -f '{0}' '{1}'", () =>
      {
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.Copy(source, target, true);
      }, source, target);
    }

    /// <summary>
    /// Deletes the file, moving it to the backup folder.
    /// </summary>
    public static FileOperation DeleteFile(string path, string backupRoot, string appRoot)
    {
      return new FileOperation("move /Y \"{0}\" \"{1}\"", "mv -f '{0}' '{1}'", () =>
      {
        if (File.Exists(path))
        {
          FileUtils.BackupFile(backupRoot, appRoot, path, true);
        }
      }, path, FileUtils.EnsureNewRoot(appRoot, backupRoot, path));
    }

    /// <summary>
    /// Deletes the folder, moving the files still in it to the backup folder.
    /// </summary>
    public static FileOperation DeleteFolder(string path, string backupRoot, string appRoot)
    {
      return new FileOperation("rd /S /Q \"{0}\"", "rm -rf '{0}'", () =>
      {
        if (Directory.Exists(path))
        {
          foreach (string file in Directory.GetFiles(path, "*", SearchOption.AllDirectories))
          {
            FileUtils.BackupFile(backupRoot, appRoot, file, true);
          }

          Directory.Delete(path, true);
        }
      }, path);
    }

    /// <summary>
    /// Writes the operations into a batch file in the folder and gives its path.
    /// </summary>
    public static string WriteBatch(string folder, IEnumerable<FileOperation> operations)
    {
      string path = Path.Combine(folder, Windows ? "PostStepInstaller.bat" : "PostStepInstaller.sh");
      List<string> lines = new List<string>();
      foreach (FileOperation operation in operations)
      {
        lines.Add(operation.line);
      }

      Directory.CreateDirectory(folder);
      File.WriteAllLines(path, lines);
      return path;
    }

    public void Run()
    {
      this.action();
    }

    public override string ToString()
    {
      return this.line;
    }
  }
}
