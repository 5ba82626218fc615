using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Installer.Utils;


namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
	public class PreviewDeleteFolderCommandInstaller : DeleteFolderCommandInstaller
	{
		protected override void Log(LogLevel level, string text)
		{
			//nothing to do: overridden to not log every message to the log file
		}

		protected override void RemoveFolder(DeleteFolderCommand command, CommandInstallerContext context)
		{
			context.DeleteFolder(InstallerUtils.MapRelatedPath(command.FilePath));
		}
		
		public override void Finish()
		{
			this.AssertInit();
		}
	}
}
