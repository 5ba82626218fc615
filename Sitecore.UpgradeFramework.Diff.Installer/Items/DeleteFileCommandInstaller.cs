using Sitecore.Diagnostics;
using Sitecore.Install.Framework;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Utils;
using System;
using System.IO;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
  /// <summary>
  /// The delete file command installer.
  /// </summary>
  public class DeleteFileCommandInstaller : BaseFileCommandInstaller
  {
    /// <summary>
    /// Do install file.
    /// </summary>
    /// <param name="cmd">The command.</param>
    /// <param name="context">The context.</param>
    protected override void DoInstall(ICommand cmd, CommandInstallerContext context)
    {
      var fileCmd = cmd as DeleteFileCommand;
      Assert.IsNotNull(fileCmd, "Command");

      if (string.IsNullOrEmpty(fileCmd.FilePath))
      {
        throw new Exception("Path to the file to be deleted can't be empty");
      }

      var filePath = InstallerUtils.MapRelatedPath(fileCmd.FilePath);
      if (!this.FileExists(filePath, context))
      {
        this.HandleFileNotFound(fileCmd, context);
        return;
      }

      var behavior = CollisionBehavior.Proceed;
      if (!filePath.ToLower().EndsWith(".config"))
      {
        if (this.IsFileModified(fileCmd))
        {
          behavior = this.HandleFileModified(fileCmd, context);
        }
      }
      else
      {
        var messageID = "DeleteWebConfigMessage";
        var message = MessageFactory.GetMessage(messageID, new[] { filePath });
        message.UniqueMessageID = this.GetCommandKey(fileCmd, null, null) + "_deleteconfigfile";
        behavior = CollisionBehavior.Skip;

        var entry = new ContingencyEntry(ContingencyLevel.Error, InstallerUtils.FileDatabaseName, message);
        entry.Behavior = behavior;

        context.AddContingencyEntry(entry);
        this.Log(LogLevel.Info, message.Description);
      }

      if (behavior == CollisionBehavior.Proceed)
      {
        this.RemoveFile(fileCmd, context);
      }
    }

    /// <summary>
    /// Gets the command key.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="entry">The entry.</param>
    /// <param name="parameters">The parameters.</param>
    /// <returns>
    /// The command key.
    /// </returns>
    protected override string GetCommandKey(ICommand command, PackageEntry entry, object[] parameters)
    {
      if (command != null)
      {
        return string.Format("{0}_{1}", command.EntityID, command.CommandPrefix);
      }

      return string.Format("{0}_{1}", entry.Key, new DeleteFileCommand().CommandPrefix);
    }

    /// <summary>
    /// Returns true if post action is required.
    /// </summary>
    /// <param name="context">The context.</param>
    /// <returns>True if post action is required.</returns>
    protected override bool HasPostAction(CommandInstallerContext context)
    {
      return context.DeletedFiles.Count > 0;
    }

    /// <summary>
    /// Determines whether [is file exists] [the specified path].
    /// </summary>
    /// <param name="path">The path.</param>
    /// <param name="context">The context.</param>
    /// <returns><c>true</c> if [is file exists] [the specified path]; otherwise, <c>false</c>.</returns>
    protected virtual bool FileExists(string path, CommandInstallerContext context)
    {
      string storedPath;
      if (context.GetFilePath(path, out storedPath))
      {
        if (!string.IsNullOrEmpty(storedPath))
        {
          return true;
        }

        return false;
      }

      return File.Exists(path);
    }

    /// <summary>
    /// Handles the file not found.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="context">The context.</param>
    protected virtual void HandleFileNotFound(DeleteFileCommand command, CommandInstallerContext context)
    {
    }

    /// <summary>
    /// Handles the file modified.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="context">The context.</param>
    /// <returns>The collision behavior.</returns>
    protected virtual CollisionBehavior HandleFileModified(DeleteFileCommand command, CommandInstallerContext context)
    {
      var key = this.GetCommandKey(command, null, null);
      var behavior = context.GetBehavior(key, command, string.Empty);

      var messageID = "DeletedFileHasBeenModifiedMessage";
      var message = MessageFactory.GetMessage(messageID, new[] { InstallerUtils.MapRelatedPath(command.FilePath) });
      message.UniqueMessageID = key;

      if (behavior == CollisionBehavior.Skip)
      {
        message.Description += " The delete file operation will not be performed.";
      }
      else
      {
        message.Description += " In any case file will be deleted.";
      }

      this.Log(LogLevel.Warning, message.Description);

      var entry = new ContingencyEntry(ContingencyLevel.Collision, InstallerUtils.FileDatabaseName, message);
      entry.Behavior = behavior;

      context.AddContingencyEntry(entry);

      return behavior;
    }

    /// <summary>
    /// Determines whether [is file modified] [the specified command].
    /// </summary>
    /// <param name="command">The command.</param>
    /// <returns><c>true</c> if [is file modified] [the specified command]; otherwise, <c>false</c>.</returns>
    protected virtual bool IsFileModified(DeleteFileCommand command)
    {
      var currentHash = FileUtils.GetHashCode(InstallerUtils.MapRelatedPath(command.FilePath));
      return !(string.Compare(command.HashCode, currentHash, false) == 0);
    }

    /// <summary>
    /// Removes the file.
    /// </summary>
    /// <param name="command">The command.</param>
    /// <param name="context">The context.</param>
    protected virtual void RemoveFile(DeleteFileCommand command, CommandInstallerContext context)
    {
      var filePath = InstallerUtils.MapRelatedPath(command.FilePath);
      if (IsUnsafePath(filePath))
      {
        context.DeletedFiles.Add(filePath);
        context.DeleteFile(filePath);
        return;
      }

      FileUtils.BackupFile(context.DeletedRoot, context.AppPath, filePath, true);
    }
  }
}
