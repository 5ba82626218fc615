/*
 * Holds the source and target path of one file to copy, as a serializable pair.
 */
using System;

namespace Sitecore.UpgradeFramework.Diff.Installer
{
  [Serializable]
  public class FileCopyInfo
  {
    public readonly string SourcePath;
    public readonly string TargetPath;

    public FileCopyInfo(string sourcePath, string targetPath)
    {
      this.SourcePath = sourcePath;
      this.TargetPath = targetPath;
    }
  }
}
