namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    using System;
    using System.IO;

    using Sitecore.Diagnostics;
    using Sitecore.Reflection;
    using Sitecore.UpgradeFramework.Diff.Commands;
    using Sitecore.UpgradeFramework.Diff.Installer.Messages;
    using Sitecore.UpgradeFramework.Diff.Installer.Utils;
    using Sitecore.Install.Framework;
    using Sitecore.UpgradeFramework.Diff.Interfaces;

    /// <summary>
    /// Implements installer for AddFolderCommand
    /// </summary>
    public class AddFolderCommandInstaller : BaseFileCommandInstaller
    {
        /// <summary>
        /// Get command key
        /// </summary>
        /// <param name="command">Command to construct key for</param>
        /// <param name="entry">Package entry</param>
        /// <param name="parameters">Other parameters</param>
        /// <returns>Command key</returns>
        protected override string GetCommandKey(ICommand command, PackageEntry entry, params object[] parameters)
        {
            if (command != null)
            {
                return string.Format("{0}_{1}", command.EntityID, command.CommandPrefix);
            }
            else
            {
                // cmd is null when exception occurred
                return string.Format("{0}_{1}", entry.Key, new AddFolderCommand().CommandPrefix);
            }
        }

        /// <summary>
        /// Process the command
        /// </summary>
        /// <param name="cmd">Comnmand to process</param>
        /// <param name="context">Installer context</param>
        protected override void DoInstall(ICommand cmd, CommandInstallerContext context)
        {
            AddFolderCommand command = cmd as AddFolderCommand;
            Assert.IsNotNull(command, "Command");

            if (string.IsNullOrEmpty(command.FilePath))
            {
                throw new Exception("Path to the folder to be added can't be empty");
            }

            string path = InstallerUtils.MapRelatedPath(command.FilePath);
            if (this.FolderExists(path, context))
            {
                this.HandleFolderExists(command, context);
            }
            else
            {
                this.AddFolder(command, context);
            }
        }

        /// <summary>
        /// Check whether to add postaction for the command
        /// </summary>
        /// <param name="context">Command installer context</param>
        /// <returns>True. add post action, false, otherwise</returns>
        protected override bool HasPostAction(CommandInstallerContext context)
        {
            return context.AddedFolders.Count > 0;
        }

        /// <summary>
        /// Check whether the folder to be added alredady exists
        /// </summary>
        /// <param name="path">Path to folder</param>
        /// <param name="context">Installer context</param>
        /// <returns>True. if folder exists, false otherwise</returns>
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
            else
            {
                return Directory.Exists(path);
            }
        }

        /// <summary>
        /// Handle the case when the folder is already there
        /// </summary>
        /// <param name="command">Command to handle</param>
        /// <param name="context">Installer context</param>
        protected void HandleFolderExists(AddFolderCommand command, CommandInstallerContext context)
        {
        }

        /// <summary>
        /// Add folder
        /// </summary>
        /// <param name="command">Command describing the operation</param>
        /// <param name="context">Installer  context</param>
        protected virtual void AddFolder(AddFolderCommand command, CommandInstallerContext context)
        {
            var path = InstallerUtils.MapRelatedPath(command.FilePath);

            if (this.IsUnsafePath(path))
            {
                context.AddedFolders.Add(path);
                context.AddFolder(path);
            }
            else
            {
                Directory.CreateDirectory(path);
            }
        }
    }
}
