/*
 * Parses sorting key strings into CommandSortingKey values, ranking the database and the path
 * through InstallerUtils.
 */
using System;

using Sitecore.Install.Framework;

using Sitecore.Data.Items;
using Sitecore.Data.Serialization;

using Sitecore.UpgradeFramework.Diff.Installer.Utils;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    public class AddChangeItemKeyProvider : ISortingKeyProvider
    {
        #region ISortingKeyProvider Members

        public virtual SortingKey GetKey(string key)
        {
            string prefix = key.Substring(0, key.IndexOf("/"));//command sort weight

            // Example: "x/master/sitecore/content/Home_{y}" gives prefix "x", database "master"
            // and path "/sitecore/content/Home". A key lacking "/" or "_{" makes Substring throw.
            key = key.Substring(prefix.Length);

            key = key.TrimStart('/');

            string database = key.Substring(0, key.IndexOf("/"));

            string path = key.Substring(key.IndexOf("/"));

            path = path.Substring(0, path.LastIndexOf("_{"));

            int databaseRank = GetDatabaseRank(database);

            int pathRank = GetPathRank(path);

            return new CommandSortingKey(prefix, databaseRank, pathRank, path);
        }

        protected virtual int GetPathRank(string path)
        {
            int ret = InstallerUtils.GetPathRank(path);
            // Standard values items under templates get one rank more than other paths with the
            // same base rank, so they compare after them unless the order is inverted.
            if (path.StartsWith("/sitecore/templates", StringComparison.InvariantCultureIgnoreCase) && path.IndexOf("__Standard Values", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                ret++;
            }
            return ret;
        }

        protected virtual int GetDatabaseRank(string databaseName)
        {
            return InstallerUtils.GetDatabaseRank(databaseName);
        }
        #endregion
    }
}
