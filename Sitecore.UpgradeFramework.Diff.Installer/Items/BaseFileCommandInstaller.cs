namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    using System;
    using System.Xml;

    using Sitecore.Configuration;
    using Sitecore.Data.Items;
    using Sitecore.Diagnostics;
    using Sitecore.Install.Framework;
    using Sitecore.Reflection;
    using Sitecore.UpgradeFramework.Diff.Commands;
    using Sitecore.UpgradeFramework.Diff.Interfaces;
    using Sitecore.UpgradeFramework.Diff.Installer.Messages;
    using Sitecore.UpgradeFramework.Diff.Utils;
    using Sitecore.UpgradeFramework.Diff.Installer.Utils;

    /// <summary>
    /// Represent installer for file commands (linked to the file system)
    /// </summary>
    public abstract class BaseFileCommandInstaller : BaseItemCommandInstaller
    {
        /// <summary>
        /// Paths that, if present in the package, needs post steps
        /// </summary>
        internal static readonly string[] unsafePaths = new[]
            {
                "bin", "App_GlobalResources", "App_LocalResources", "Global.asax", "App_Code", "App_WebReferences",
                "App_Browsers"
            };

        /// <summary>
        /// The suffix for unsafe files
        /// </summary>
        internal static readonly string safeSuffix = "_install";

        /// <summary>
        /// Process the command
        /// </summary>
        /// <param name="cmd">Command to process</param>
        /// <param name="context">Installer context</param>
        protected abstract void DoInstall(ICommand cmd, CommandInstallerContext context);

        /// <summary>
        /// Put handler implementation
        /// </summary>
        /// <param name="entry">PackageEntry object</param>
        public override void Put(PackageEntry entry)
        {
            this.AssertInit();

            CommandInstallerContext context = CommandInstallerContext.GetContext(this.ProcessingContext);
            if (context == null)
            {
                throw new Exception("CommandInstallerContext is not set in current processing context.");
            }

            try
            {
                XmlReader reader = this.GetReader(entry);
                ICommand cmd = SerializationCommandFactory.DeserializeCommand(reader, SerializationCommandFactory.GetSerializationContext());

                Assert.IsNotNull(cmd, "Command");

                this.DoInstall(cmd, context);
            }
            catch (Exception ex)
            {
                this.HandleError(entry, ex, context);
            }
        }

        public override void Finish()
        {
            this.AssertInit();
            if (!this.ProcessingContext.Data.ContainsKey("postAction"))
            {
                CommandInstallerContext context = CommandInstallerContext.GetContext(this.ProcessingContext);
                if (this.HasPostAction(context))
                {
                    this.ProcessingContext.Data["postAction"] = "started";
                    this.ProcessingContext.PostActions.Add(new PostStepInstaller());
                }
            }
        }

        /// <summary>
        /// Check whether to add postaction for the command
        /// </summary>
        /// <param name="context">Command installer context</param>
        /// <returns>True. add post action, false, otherwise</returns>
        protected virtual bool HasPostAction(CommandInstallerContext context)
        {
            return false;
        }

        /// <summary>
        /// Check whether path is unsafe
        /// </summary>
        /// <param name="path">Path to check</param>
        /// <returns>True, if unsafe, false otherwise</returns>
        protected virtual bool IsUnsafePath(string path)
        {
            string relativePath = path.Substring(InstallerUtils.MapRelatedPath("/").Length).TrimStart('\\', '/');
            string firstPart = relativePath.Split('\\', '/')[0];
            return Array.Exists(unsafePaths, unsafePath => string.Compare(unsafePath, firstPart, true) == 0);
        }

        /// <summary>
        /// Get safe path
        /// </summary>
        /// <param name="path">Non-safe path</param>
        /// <param name="context">Command installer context</param>
        /// <returns>Safe path</returns>
        protected virtual string GetSafePath(string path, CommandInstallerContext context)
        {
            return FileUtils.EnsureNewRoot(context.AppPath, context.TransactionRoot, path);
        }
    }
}
