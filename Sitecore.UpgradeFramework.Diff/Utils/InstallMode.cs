/*
 * Install or upgrade, carried as PackageInstallationInfo.Mode for a package.
 */
namespace Sitecore.UpgradeFramework.Diff.Utils
{
  public enum InstallMode
  {
    Install,
    Upgrade
  }
}
