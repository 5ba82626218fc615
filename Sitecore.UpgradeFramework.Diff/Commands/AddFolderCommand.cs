/*
 * Records a folder that exists only in the updated tree. It has no fields or serialization of its
 * own beyond the base file command and differs only by its prefix and description.
 */
using Sitecore.UpgradeFramework.Diff.Data.Items;

namespace Sitecore.UpgradeFramework.Diff.Commands
{
	public class AddFolderCommand : BaseFileCommand
	{
		#region Fields
		protected static string commandPrefix = "addedfolders";
		#endregion

		#region Constructors
		public AddFolderCommand()
		{
		}

		public AddFolderCommand(FolderDataItem item)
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
			get { return string.Format("The folder '{0}' has been added.", this.FilePath); }
		}
		#endregion
	}
}
