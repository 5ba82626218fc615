/*
 * Installs a file carried by an add-file command and decides what to do when a file already exists
 * at the target path. A file whose hash matches the command's is left as it is. Any other existing
 * non-.config file goes through the context's collision behavior, and its old copy is backed up
 * under the deletion history before being overwritten. An existing, differing .config file is not
 * overwritten; the new content goes to a side file named after the package, and an info entry is
 * recorded. Files at unsafe paths are written to a safe location and queued in the context for a
 * later copy.
 */
using System;
using System.IO;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  using Sitecore.Data.Engines;
  using Sitecore.IO;
  using Sitecore.Install.Framework;
  using Sitecore.UpgradeFramework.Diff.Installer.Messages;
  using Sitecore.Data;
  using Sitecore.Diagnostics;
  using Sitecore.UpgradeFramework.Diff.Commands;
  using Sitecore.UpgradeFramework.Diff.Installer.Utils;
  using Sitecore.UpgradeFramework.Diff.Interfaces;

  public class AddFileCommandInstaller : BaseFileCommandInstaller
  {
    protected override void DoInstall(ICommand cmd, CommandInstallerContext context)
    {
      AddFileCommand command = cmd as AddFileCommand;
      Assert.IsNotNull(command, "Command");

      if (string.IsNullOrEmpty(command.FilePath))
      {
        throw new Exception("Path to the folder to be added can't be empty");
      }

      string filePath = InstallerUtils.MapRelatedPath(command.FilePath);
      // Overwrite is the default, so a file that does not exist yet is simply created.
      CollisionBehavior behavior = CollisionBehavior.Overwrite;

      if (File.Exists(filePath))
      {
        // The .config test is case-insensitive, so Web.CONFIG also takes the configuration branch.
        if (!filePath.ToLower().EndsWith(".config"))
        {
          behavior = HandleFileAlreadyExists(filePath, command, context);
          if (behavior == CollisionBehavior.Overwrite)
          {
            this.BackupFile(filePath, command, context);
          }
        }
        else {
          // filePath is passed by ref because the handler may redirect the write to a side file.
          behavior = this.HandleConfigurationFileAlreadyExists(ref filePath, command, context);
        }
      }

      if (behavior == CollisionBehavior.Overwrite)
      {
        this.AddFile(filePath, command, context);
      }
    }

    /// <summary>
    /// The key is the entity ID and the command prefix joined by an underscore. Without a command,
    /// the package entry key is paired with the prefix of a fresh AddFileCommand.
    /// </summary>
    protected override string GetCommandKey(ICommand command, PackageEntry entry, params object[] parameters)
    {
      if (command != null)
      {
        return string.Format("{0}_{1}", command.EntityID, command.CommandPrefix);
      }

      return string.Format("{0}_{1}", entry.Key, new AddFileCommand().CommandPrefix);
    }

    protected virtual void BackupFile(string path, AddFileCommand command, CommandInstallerContext context) 
    {
      FileUtils.BackupFile(context.DeletedRoot, context.AppPath, path, false);
    }

     /// <summary>
     /// When IsUnsafePath flags the target, the content is written to the path from GetSafePath. A
     /// FileCopyInfo from that safe path to the target is then queued in context.AddedFiles, which
     /// makes HasPostAction true.
     /// </summary>
     protected virtual void AddFile(string path, AddFileCommand command, CommandInstallerContext context)
     {
      if (this.IsUnsafePath(path))
      {
        string safePath = this.GetSafePath(path, context);
        FileUtils.CreateFile(safePath, command.File);
        context.AddedFiles.Add(new FileCopyInfo(safePath, path));
      }
      else
      {
        FileUtils.CreateFile(path, command.File);
      }
    }

     protected override bool HasPostAction(CommandInstallerContext context)
     {
       return context.AddedFiles.Count > 0;
     }

     /// <summary>
     /// An identical hash means the file already has this content, so nothing is written and no
     /// entry is recorded. Otherwise the context chooses between keep and overwrite, and the choice
     /// is appended to the message, logged as a warning and recorded as a collision entry.
     /// </summary>
     protected virtual CollisionBehavior HandleFileAlreadyExists(string path, AddFileCommand command, CommandInstallerContext context)
     {
      if (String.Compare(FileUtils.GetHashCode(path), command.HashCode, false) == 0)
      {
        return CollisionBehavior.Keep;
      }

      CollisionBehavior behavior = context.GetBehavior(this.GetCommandKey(command, null, null), command, string.Empty, null);

      string messageId = "FileModifiedMessage";
      Message message = MessageFactory.GetMessage(messageId, path);
      if (behavior == CollisionBehavior.Keep)
      {
        message.Description += " The add file operation will not be performed.";
      }
      else
      {
        message.Description += " The file will be overwritten.";
      }
      message.UniqueMessageID = this.GetCommandKey(command, null, null);
      this.Log(LogLevel.Warning, message.Description);
      var entry = new ContingencyEntry(ContingencyLevel.Collision, InstallerUtils.FileDatabaseName, message);
      entry.Behavior = behavior;
      context.AddContingencyEntry(entry);

      return behavior;
    }

    /// <summary>
    /// Example: with package name Pkg, an existing Web.config whose hash differs makes the command
    /// write Web.config.Pkg next to it. An info entry naming both files is recorded.
    /// </summary>
    protected virtual CollisionBehavior HandleConfigurationFileAlreadyExists(ref string mappedPath, AddFileCommand command, CommandInstallerContext context) 
    {
      CollisionBehavior behavior = CollisionBehavior.Overwrite;
      if (String.Compare(FileUtils.GetHashCode(mappedPath), command.HashCode, false) == 0)
      {
        return CollisionBehavior.Keep;
      }

      string fileName = Path.GetFileName(mappedPath);
      mappedPath = mappedPath + "." + context.PackageName;
      string newFileName = Path.GetFileName(mappedPath);

      string messageId = "AddConfigFileMessage";
      Message message = MessageFactory.GetMessage(messageId, fileName, newFileName);
      message.UniqueMessageID = this.GetCommandKey(command, null, null) + "_addconfigfile";
      var entry = new ContingencyEntry(ContingencyLevel.Info, InstallerUtils.FileDatabaseName, message);
      entry.Behavior = behavior;
      context.AddContingencyEntry(entry);
      this.Log(LogLevel.Info, message.Description);

      return behavior;
    }
  }
}
