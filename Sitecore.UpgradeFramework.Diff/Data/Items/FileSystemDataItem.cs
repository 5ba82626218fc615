/*
 * Stands for a file in a compared tree. An addition or deletion becomes a single add or delete
 * file command. An update compares content hashes, each computed once from the file at ItemPath.
 */
using System.Collections.Generic;

using Sitecore.UpgradeFramework.Diff.Commands;
using Sitecore.UpgradeFramework.Diff.Interfaces;
using Sitecore.UpgradeFramework.Diff.Utils;

namespace Sitecore.UpgradeFramework.Diff.Data.Items
{
    public class FileSystemDataItem : DataItem
    {
        /// <summary>
        /// Null until HashCode first reads it; later changes to the file on disk are not picked up
        /// by the same instance.
        /// </summary>
        private string hashCode;

        public FileSystemDataItem(string rootPath, string relatedPath, string name)
            : base(rootPath, relatedPath, name)
        {
        }

        /// <summary>
        /// Base64 MD5 of the file's content, read once.
        /// </summary>
        public string HashCode
        {
            get
            {
                if (hashCode == null)
                {
                    hashCode = FileUtils.GetHashCode(ItemPath);
                }
                return hashCode;
            }
        }

        #region override methods
        public override IList<ICommand> GenerateAddCommand()
        {
            List<ICommand> list = new List<ICommand>();
            list.Add(new AddFileCommand(this));
            return list;
        }

        public override IList<ICommand> GenerateDeleteCommand()
        {
            List<ICommand> list = new List<ICommand>();
            list.Add(new DeleteFileCommand(this));
            return list;
        }

        /// <summary>
        /// A file whose content hash differs gives a change command.
        /// </summary>
        public override IList<ICommand> GenerateUpdateCommand(IDataItem dataItem)
        {
            List<ICommand> list = new List<ICommand>();
            FileSystemDataItem item = dataItem as FileSystemDataItem;
            // This item is the source and item the target, as DataItem.GenerateDiff calls it. A
            // counterpart that isn't a FileSystemDataItem yields an empty list, and the
            // case-sensitive comparison matters because Base64 text differs by case.
            if (item != null && string.Compare(this.HashCode, item.HashCode, false) != 0)
            {
                list.Add(new ChangeFileCommand(this, item));
            }
            return list;
        }

        /// <summary>
        /// False sorts a file after a folder of the same related path in CompareTo, since
        /// true.CompareTo(false) is 1.
        /// </summary>
        protected override bool IsDirectory
        {
            get { return false; }
        }
        #endregion
    }
}
