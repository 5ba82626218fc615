using System;
using System.Collections.Generic;
using System.IO;

using Sitecore.UpgradeFramework.Diff.Interfaces;

namespace Sitecore.UpgradeFramework.Diff.Data.Items
{
    /// <summary>
    /// A file, folder or serialized item below a tree's root. relatedPath is the folder that holds it,
    /// relative to the root.
    /// </summary>
    public abstract class DataItem : IDataItem
    {
        #region Fields
        protected string rootPath;
        protected string relatedFolderPath;
        protected string name;
        #endregion

        #region Constructors
        public DataItem(string rootPath, string relatedPath, string name)
        {
            this.rootPath = rootPath;
            this.relatedFolderPath = relatedPath ?? string.Empty;
            this.name = name;
        }
        #endregion

        #region Properties
        public string RootPath
        {
            get { return this.rootPath; }
        }

        public string RelatedFolderPath
        {
            get { return this.relatedFolderPath; }
        }

        public string Name
        {
            get { return this.name; }
        }

        public string RelatedPath
        {
            get { return Path.Combine(this.relatedFolderPath.TrimStart('\\', '/'), this.name); }
        }

        public string ItemPath
        {
            get { return Path.Combine(this.rootPath, this.RelatedPath); }
        }

        protected abstract bool IsDirectory
        {
            get;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Both trees are walked in this order: by related path, ignoring case, and a folder before a
        /// file of the same path.
        /// </summary>
        public virtual int CompareTo(object obj)
        {
            DataItem item = obj as DataItem;
            if (item == null)
            {
                return 1;
            }
            int result = string.Compare(this.RelatedPath, item.RelatedPath, StringComparison.OrdinalIgnoreCase);
            if (result == 0)
            {
                result = item.IsDirectory.CompareTo(this.IsDirectory);
            }
            return result;
        }

        /// <summary>
        /// Below zero the source has no counterpart and is deleted, above zero the target has none and
        /// is added, zero compares the two.
        /// </summary>
        public virtual IList<ICommand> GenerateDiff(IDataItem source, IDataItem target, int comparisonResult)
        {
            if (comparisonResult < 0)
            {
                return source.GenerateDeleteCommand();
            }
            if (comparisonResult > 0)
            {
                return target.GenerateAddCommand();
            }
            return source.GenerateUpdateCommand(target);
        }

        public abstract IList<ICommand> GenerateAddCommand();

        public abstract IList<ICommand> GenerateDeleteCommand();

        public abstract IList<ICommand> GenerateUpdateCommand(IDataItem dataItem);
        #endregion
    }
}
