/*
 * Applies a change-file command, which carries the old and new hashes of the file and its new
 * content. The current file's hash decides the outcome. Matching the new hash means the change is
 * already present and nothing is written; matching the old hash means the file is unmodified and
 * is replaced. Anything else is a local modification. A locally modified non-.config file follows
 * the context's collision behavior and is backed up under the modified-files history before
 * replacement. A modified .config file is left in place, and the new content is written beside it
 * under a package-named suffix. A missing target is passed to HandleFileNotExists and then
 * created.
 */
using System;
using System.IO;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  using Sitecore.UpgradeFramework.Diff.Installer.Messages;
  using Sitecore.Data;
  using Sitecore.Diagnostics;
  using Sitecore.Install.Framework;
  using Sitecore.IO;
  using Sitecore.UpgradeFramework.Diff.Commands;
  using Sitecore.UpgradeFramework.Diff.Installer.Utils;
  using Sitecore.UpgradeFramework.Diff.Interfaces;

  public class ChangeFileCommandInstaller : BaseFileCommandInstaller
  {
    protected override void DoInstall(ICommand cmd, CommandInstallerContext context)
    {
      ChangeFileCommand command = cmd as ChangeFileCommand;
      Assert.IsNotNull(command, "Command");

      if (string.IsNullOrEmpty(command.FilePath))
      {
        throw new Exception("Path to the folder to be added can't be empty");
      }

      string filePath = InstallerUtils.MapRelatedPath(command.FilePath);
      // Overwrite is the default, so a missing file is written once HandleFileNotExists returns.
      CollisionBehavior behavior = CollisionBehavior.Overwrite;


      if (File.Exists(filePath))
      {
        if (!filePath.ToLower().EndsWith(".config"))
        {
          behavior = HandleFileExists(filePath, command, context);
          if (behavior == CollisionBehavior.Overwrite)
          {
            this.BackupFile(filePath, command, context);
          }
        }
        else {
          // filePath is passed by ref so the handler can redirect the write to a side file.
          behavior = this.HandleConfigurationFileAlreadyExists(ref filePath, command, context);
        }
      }
      else
      {
        HandleFileNotExists(filePath, command, context);
      }

      if (behavior == CollisionBehavior.Overwrite)
      {
        this.ReplaceFile(filePath, command, context);
      }
    }

    /// <summary>
    /// The key is the entity ID and the command prefix joined by an underscore. Without a command,
    /// the package entry key is paired with the prefix of a fresh ChangeFileCommand.
    /// </summary>
    protected override string GetCommandKey(ICommand command, PackageEntry entry, params object[] parameters)
    {
      if (command != null)
      {
        return string.Format("{0}_{1}", command.EntityID, command.CommandPrefix);
      }

      return string.Format("{0}_{1}", entry.Key, new ChangeFileCommand().CommandPrefix);
    }

    /// <summary>
    /// True when ReplaceFile has queued copies from safe paths.
    /// </summary>
    protected override bool HasPostAction(CommandInstallerContext context)
    {
      return context.ChangedFiles.Count > 0;
    }

    /// <summary>
    /// Hook for a missing target. Here it records nothing, and DoInstall goes on to create the
    /// file.
    /// </summary>
    protected virtual void HandleFileNotExists(string path, ChangeFileCommand command, CommandInstallerContext context)
    {
    }

    /// <summary>
    /// The hash checks come first, and neither records a contingency entry: the new hash means
    /// already applied (Keep), and the old hash means unmodified (Overwrite). Only a file matching
    /// neither is a collision, and the context supplies its behavior.
    /// </summary>
    protected virtual CollisionBehavior HandleFileExists(string path, ChangeFileCommand command, CommandInstallerContext context)
    {
      if (String.Compare(FileUtils.GetHashCode(path), command.NewHashCode, false) == 0)
      {
        return CollisionBehavior.Keep;
      }

      if (String.Compare(FileUtils.GetHashCode(path), command.OldHashCode, false) == 0)
      {
        return CollisionBehavior.Overwrite;
      }

      string messageId = "FileHasBeenModifiedMessage";
      Message message = MessageFactory.GetMessage(messageId, path);
      message.UniqueMessageID = this.GetCommandKey(command, null, null);
      CollisionBehavior behavior = context.GetBehavior(this.GetCommandKey(command, null, null), command, string.Empty, null);

      if (behavior == CollisionBehavior.Keep)
      {
        message.Description += " The change operation will not be performed.";
      }
      else
      {
        message.Description += " The file will be replaced.";
      }

      this.Log(LogLevel.Warning, message.Description);
      var entry = new ContingencyEntry(ContingencyLevel.Collision, InstallerUtils.FileDatabaseName, message);
      entry.Behavior = behavior;
      context.AddContingencyEntry(entry);

      return behavior;
    }

    /// <summary>
    /// Same hash checks as HandleFileExists, but with the old hash first. A match on either leaves
    /// mappedPath unchanged, so an unmodified config is replaced in place. For a modified config,
    /// mappedPath is redirected to path.package (App.config becomes App.config.Pkg), and an info
    /// entry names both files.
    /// </summary>
    protected virtual CollisionBehavior HandleConfigurationFileAlreadyExists(ref string mappedPath, ChangeFileCommand command, CommandInstallerContext context) 
    {
      CollisionBehavior behavior = CollisionBehavior.Overwrite;
      if (String.Compare(FileUtils.GetHashCode(mappedPath), command.OldHashCode, false) == 0)
      {
        return CollisionBehavior.Overwrite;
      }

      if (String.Compare(FileUtils.GetHashCode(mappedPath), command.NewHashCode, false) == 0)
      {
        return CollisionBehavior.Keep;
      }

      string fileName = Path.GetFileName(mappedPath);
      mappedPath = mappedPath + "." + context.PackageName;
      string newFileName = Path.GetFileName(mappedPath);

      string messageId = "ReplaceConfigFileMessage";
      Message message = MessageFactory.GetMessage(messageId, fileName, newFileName);
      message.UniqueMessageID = this.GetCommandKey(command, null, null) + "_changeconfigfile";
      behavior = CollisionBehavior.Overwrite;
      var entry = new ContingencyEntry(ContingencyLevel.Info, InstallerUtils.FileDatabaseName, message);
      entry.Behavior = behavior;
      context.AddContingencyEntry(entry);
      this.Log(LogLevel.Info, message.Description);

      return behavior;
    }

    /// <summary>
    /// The previous content is copied under ModifiedRoot before replacement;
    /// AddFileCommandInstaller backs up under DeletedRoot instead.
    /// </summary>
    protected virtual void BackupFile(string path, ChangeFileCommand command, CommandInstallerContext context)
    {
      FileUtils.BackupFile(context.ModifiedRoot, context.AppPath, path, false);
    }

    /// <summary>
    /// Unsafe targets are written to a safe path and queued in context.ChangedFiles for a later
    /// copy, which makes HasPostAction true.
    /// </summary>
    protected virtual void ReplaceFile(string path, ChangeFileCommand command, CommandInstallerContext context)
    {
      if (this.IsUnsafePath(path))
      {
        string safePath = this.GetSafePath(path, context);
        FileUtils.CreateFile(safePath, command.File);
        context.ChangedFiles.Add(new FileCopyInfo(safePath, path));
      }
      else
      {
        FileUtils.CreateFile(path, command.File);
      }
    }
  }
}
