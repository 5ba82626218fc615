/*
 * Records a folder that exists only in the source tree. It carries only the base file command's
 * path and has no serialization of its own.
 */
using Sitecore.UpgradeFramework.Diff.Data.Items;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
	public class DeleteFolderCommand : BaseFileCommand
	{
		#region Fields
		protected static string commandPrefix = "deletedfolders";
		#endregion

		#region Constructors
		public DeleteFolderCommand()
		{
		}

		public DeleteFolderCommand(FolderDataItem item)
			: base(item)
		{
		}
		#endregion

		#region Abstract Methods Overrided
		public override string CommandPrefix
		{
			get { return commandPrefix; }
		}

		public override string Description
		{
			get { return string.Format("The folder '{0}' has been deleted.", this.FilePath); }
		}
		#endregion
	}
}
