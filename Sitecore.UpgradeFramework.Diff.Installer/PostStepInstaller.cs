using System;
using System.Collections.Generic;
using Sitecore.Install.Framework;
using Sitecore.UpgradeFramework.Diff.Installer.Exceptions;
using Sitecore.UpgradeFramework.Diff.Installer.Files;
using Sitecore.UpgradeFramework.Diff.Installer.Installer.Utils;

namespace Sitecore.UpgradeFramework.Diff.Installer
{
  /// <summary>
  /// The post action of a package's file commands: applies the file and folder operations they deferred (added folders,
  /// added and changed files from the transaction folder, deleted files, deleted folders), keeping what is deleted under
  /// the history folder. On failure it writes a batch file of what is left to do and throws PostStepInstallerException.
  /// </summary>
  public class PostStepInstaller : IProcessor<IProcessingContext>
  {
    public void Process(IProcessingContext entry, IProcessingContext context)
    {
      CommandInstallerContext installerContext = CommandInstallerContext.GetContext(context);
      if (installerContext == null)
      {
        throw new Exception("CommandInstallerContext is not set in current processing context.");
      }

      List<FileOperation> operations = new List<FileOperation>();
      foreach (string folder in installerContext.AddedFolders)
      {
        operations.Add(FileOperation.CreateFolder(folder));
      }

      foreach (FileCopyInfo file in installerContext.AddedFiles)
      {
        operations.Add(FileOperation.CopyFile(file.SourcePath, file.TargetPath));
      }

      foreach (FileCopyInfo file in installerContext.ChangedFiles)
      {
        operations.Add(FileOperation.CopyFile(file.SourcePath, file.TargetPath));
      }

      foreach (string file in installerContext.DeletedFiles)
      {
        operations.Add(FileOperation.DeleteFile(file, installerContext.DeletedRoot, installerContext.AppPath));
      }

      foreach (string folder in installerContext.DeletedFolders)
      {
        operations.Add(FileOperation.DeleteFolder(folder, installerContext.DeletedRoot, installerContext.AppPath));
      }

      int done = 0;
      try
      {
        // Writing to bin restarts the web application: the guard holds its shutdown until the operations are done.
        using (CreateGuard())
        {
          for (; done < operations.Count; done++)
          {
            operations[done].Run();
          }
        }
      }
      catch (Exception ex)
      {
        string batchPath = FileOperation.WriteBatch(installerContext.HistoryRoot, operations.GetRange(done, operations.Count - done));
        throw new PostStepInstallerException(ex, batchPath, installerContext.GetContingencyEntries(), installerContext.HistoryRoot);
      }
    }

    // Only in a web application: outside one, Mono's System.Web, once touched, takes over the program's configuration.
    private static IDisposable CreateGuard()
    {
      return AppDomain.CurrentDomain.GetData(".appVPath") == null ? null : new ShutdownGuard();
    }
  }
}
