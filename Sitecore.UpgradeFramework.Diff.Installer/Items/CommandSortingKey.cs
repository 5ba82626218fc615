/*
 * Orders installation commands by database rank, then path rank, then path, with one switch that
 * reverses the whole order.
 */
using System;
using System.IO;

using Sitecore.Configuration;
using Sitecore.Diagnostics;

using Sitecore.Install.Framework;

using Sitecore.Data.Items;
using Sitecore.Data.Serialization;

using System.Globalization;

namespace Sitecore.UpgradeFramework.Diff.Installer.Items
{
    public class CommandSortingKey : SortingKey
    {
        private int databaseRank;
        private int contentRank;
        /// <summary>
        /// When set, all three comparisons change sign. The flag used is the one on the key where
        /// ComparePaths is called, not the flag of either argument.
        /// </summary>
        private bool invertResult;

        public CommandSortingKey(string prefix, int databaseRank, int contentRank, string path)
            : base(prefix, path)
        {
            this.databaseRank = databaseRank;
            this.contentRank = contentRank;
        }

        public bool InvertResult
        {
            get { return invertResult; }
            set { invertResult = value; }
        }


        protected override int ComparePaths(SortingKey left, SortingKey right)
        {
            // Example: database ranks 1 and 2 give -1, so left sorts first. Equal ranks fall
            // through to contentRank, then to a case-insensitive invariant-culture path
            // comparison.
            if (left is CommandSortingKey && right is CommandSortingKey)
            {
                CommandSortingKey cLeft = left as CommandSortingKey;
                CommandSortingKey cRight = right as CommandSortingKey;

                if (cLeft.databaseRank != cRight.databaseRank)
                {
                    return (invertResult ? -1 : 1) * cLeft.databaseRank.CompareTo(cRight.databaseRank);
                }
                else if(cLeft.contentRank != cRight.contentRank)
                {
                    return (invertResult ? -1 : 1) * cLeft.contentRank.CompareTo(cRight.contentRank);
                }

                return (invertResult ? -1 : 1) * String.Compare(left.Path, right.Path, true, CultureInfo.InvariantCulture);
            } 
            else
            {
                // When either key is of another type, the base ordering is used.
                return base.ComparePaths(left, right);
            }
        }
    }
}
