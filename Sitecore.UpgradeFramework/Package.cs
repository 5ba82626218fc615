namespace Sitecore.UpgradeFramework
{
    /// <summary>
    /// A package of the packages folder: its name relative to the folder ("sub/x.zip") and its path on disk.
    /// </summary>
    public class Package
    {
        public string Name { get; set; }

        public string Path { get; set; }
    }
}
