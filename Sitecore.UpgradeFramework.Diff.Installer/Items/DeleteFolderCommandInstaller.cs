/*
 * Deletes the folder a delete-folder command names, judging from the installer context and the
 * disk whether the folder exists and still holds content. DoInstall maps the command's relative
 * path, then checks existence, then content. A folder with content raises a collision whose
 * behavior, looked up by command key, decides whether removal goes ahead. Removed paths are
 * collected in the context's DeletedFolders, which makes HasPostAction report true.
 */
using System;
using System.IO;
using Sitecore.Diagnostics;
using Sitecore.Install.Framework;
using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Installer.Messages;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;
using Sitecore.UpgradeFramework.Diff.Interfaces;


namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
	public class DeleteFolderCommandInstaller : BaseFileCommandInstaller
	{
		/// <summary>
		/// Key for the collision-behavior lookup: entity ID and command prefix joined by an
		/// underscore, e.g. entity "F1" with prefix "DF" gives "F1_DF". Without a command, the
		/// package entry key is paired with a fresh DeleteFolderCommand's prefix.
		/// </summary>
		protected override string GetCommandKey(ICommand command, PackageEntry entry, object[] parameters)
		{
			if (command != null)
			{
				return string.Format("{0}_{1}", command.EntityID, command.CommandPrefix);
			}

			return string.Format("{0}_{1}", entry.Key, new DeleteFolderCommand().CommandPrefix);
		}

		protected override bool HasPostAction(CommandInstallerContext context)
		{
			return context.DeletedFolders.Count > 0;
		}

		protected override void DoInstall(ICommand cmd, CommandInstallerContext context)
		{
			var command = cmd as DeleteFolderCommand;
			Assert.IsNotNull(command, "Command");
			if (string.IsNullOrEmpty(command.FilePath))
			{
				throw new Exception("Path to the folder to be deleted can't be empty");
			}

			var filePath = InstallerUtils.MapRelatedPath(command.FilePath);
			// A missing folder goes to the HandleFolderNotFound hook, which does nothing here, so
			// the command is quietly dropped.
			if (!this.FolderExists(filePath, context))
			{
				HandleFolderNotFound(command, context);
				return;
			}

			// An empty folder needs no decision and is removed as under Replace; any other
			// returned behavior keeps the folder.
			var behavior = CollisionBehavior.Replace;
			if (HasChildren(filePath, command, context))
			{
				behavior = HandleFolderHasFiles(command, context);
			}

			if (behavior == CollisionBehavior.Replace)
			{
				RemoveFolder(command, context);
			}
		}

		/// <summary>
		/// The context's record wins over the disk: a tracked path with a non-empty stored path
		/// exists, one with a null or empty stored path counts as absent, and only an untracked
		/// path falls back to Directory.Exists.
		/// </summary>
		protected virtual bool FolderExists(string path, CommandInstallerContext context)
		{
			string storedPath;
			if (context.GetFolderPath(path, out storedPath))
			{
				if (!string.IsNullOrEmpty(storedPath))
				{
					return true;
				}

				return false;
			}

			return Directory.Exists(path);
		}

		/// <summary>
		/// An entry counts as a child when the context does not track it, or tracks it with a
		/// non-null stored path. Entries tracked with null are skipped, so a folder holding only
		/// those reports no children.
		/// </summary>
		protected virtual bool HasChildren(string path, DeleteFolderCommand command, CommandInstallerContext context)
		{
			var info = new DirectoryInfo(path);
			if (info.GetFileSystemInfos().Length > 0)
			{
				foreach (var f in info.GetFiles())
				{
					string storedPath;
					if (!context.GetFilePath(f.FullName, out storedPath))
					{
						return true;
					}

					if (storedPath == null)
					{
						continue;
					}

					return true;
				}

				foreach (var dir in info.GetDirectories())
				{
					string storedPath;
					if (!context.GetFolderPath(dir.FullName, out storedPath))
					{
						return true;
					}

					if (storedPath == null)
					{
						continue;
					}

					return true;
				}
			}

			return false;
		}

		protected virtual void RemoveFolder(DeleteFolderCommand command, CommandInstallerContext context)
		{
			// Recording the path before deleting makes HasPostAction true for the rest of the
			// install.
			context.DeletedFolders.Add(InstallerUtils.MapRelatedPath(command.FilePath));
			context.DeleteFolder(InstallerUtils.MapRelatedPath(command.FilePath));
		}

		/// <summary>
		/// Uses the same key GetCommandKey builds. It records a Collision entry with the chosen
		/// behavior under the file database name and returns that behavior to DoInstall.
		/// </summary>
		protected virtual CollisionBehavior HandleFolderHasFiles(DeleteFolderCommand command, CommandInstallerContext context)
		{
			var key = this.GetCommandKey(command, null, null);

			var behavior = context.GetBehavior(key, command, string.Empty, null);
			const string messageId = "FolderHasFilesMessage";
			var message = MessageFactory.GetMessage(
				messageId, InstallerUtils.MapRelatedPath(command.FilePath));
			message.UniqueMessageID = key;
			if (behavior != CollisionBehavior.Replace)
			{
				message.Description += " The delete folder operation will not be performed.";
			}
			else
			{
				message.Description += " In any case folder will be deleted.";
			}
			
			this.Log(BaseInstaller.LogLevel.Warning, message.Description);
			var warning = new ContingencyEntry(ContingencyLevel.Collision, InstallerUtils.FileDatabaseName, message);
			warning.Behavior = behavior;
			context.AddContingencyEntry(warning);

			return behavior;
		}

		protected virtual void HandleFolderNotFound(DeleteFolderCommand command, CommandInstallerContext context)
		{
		}
	}
}
