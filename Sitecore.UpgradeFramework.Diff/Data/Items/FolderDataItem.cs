/*
 * Represents a folder whose addition or removal produces a single folder add or delete command. An
 * update always produces no commands, so only a folder's presence or absence is reported.
 */
using System.Collections.Generic;

using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Interfaces;

namespace Sitecore.UpgradeFramework.Diff.Data.Items
{
    public class FolderDataItem : FileSystemDataItem
    {
        public FolderDataItem(string rootPath, string relatedPath, string name)
            : base(rootPath, relatedPath, name)
        {
        }
        #region override methods
        public override IList<ICommand> GenerateAddCommand()
        {
            List<ICommand> list = new List<ICommand>();
            list.Add(new AddFolderCommand(this));
            return list;
        }

        public override IList<ICommand> GenerateDeleteCommand()
        {
            List<ICommand> list = new List<ICommand>();
            list.Add(new DeleteFolderCommand(this));
            return list;
        }

        /// <summary>
        /// The other item is not inspected, and the returned list is always empty.
        /// </summary>
        public override IList<ICommand> GenerateUpdateCommand(IDataItem dataItem)
        {
            return new List<ICommand>();
        }
        protected override bool IsDirectory
        {
            get
            {
                return true;
            }
        }
        #endregion
    }
}
