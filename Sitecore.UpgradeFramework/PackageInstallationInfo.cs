using Sitecore.UpgradeFramework.Diff.Installer.Utils;

namespace Sitecore.UpgradeFramework
{
    /// <summary>
    /// What the admin page asks to do with a package: the action (check for conflicts or install), the package's path and the
    /// install mode.
    /// </summary>
    public class PackageInstallationInfo
    {
        public UpgradeAction Action { get; set; }

        public string Path { get; set; }

        public Diff.Utils.InstallMode Mode { get; set; }
    }
}
