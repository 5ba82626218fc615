/*
 * Path filter whose matching is entirely inherited from Filter; only its type distinguishes it.
 */
using Sitecore.UpgradeFramework.Diff.Interfaces;

namespace Sitecore.UpgradeFramework.Diff.Filters
{
    public class AllowFilter:Filter
    {
        public AllowFilter(string rootPath, string path, FilterType type, bool useRegex) : base(rootPath, path, type, useRegex){}
    }
}
